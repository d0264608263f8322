using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IxteZo.DiskImage;

namespace BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup
{
    /// <summary>
    /// Drive image (tab 1) and system image (tab 2) backup tabs: the volumes to image, the drive or
    /// network path the image goes to (DriveComboBox, "Network" opens the view's picker) and the
    /// request that asks the service to run the image backup.
    /// </summary>
    public class DriveImageBackupVieModel : DiskCloneTabViewModelBase
    {
        public const string DriveImageSetName = "DiskImage";
        public const string NetworkItem = "Network";

        public delegate bool NetworkDriveSeleted(SynchronizationContext syncContext);
        public delegate bool NetworkDriveDetailsSeleted(string sDriveLetter, string sUNCPath);

        /// <summary>The view stores the UI context it shows the network picker on.</summary>
        public event NetworkDriveSeleted NetworkDriveSelectedRaise;

        /// <summary>The view asks for the credentials of a mapped drive; true when given.</summary>
        public event NetworkDriveDetailsSeleted NetworkDriveDetailsSeletedRaise;

        private readonly OnlineLocalCloudDriveSelectionViewModel selectionVM;
        private ObservableCollection<string> driveComboBox = new ObservableCollection<string>();
        private ObservableCollection<DiskImgListViewDetails> driveList = new ObservableCollection<DiskImgListViewDetails>();
        private string driveSelectedItem;
        private string backupPath = string.Empty;
        private string driveImageBackupTempPath = string.Empty;
        private bool showNoDriveFoundLabel;
        private bool isMapDriveVerified;
        private bool isNetworkDestination;

        public DriveImageBackupVieModel(int tabIndex, OnlineLocalCloudDriveSelectionViewModel selectionVM)
        {
            selectedTabIndex = tabIndex;
            this.selectionVM = selectionVM;
            model = new DiskImageBackupModel(ObjUtil);
            BackupNowCommand = new RelayCommand(o => BackupNow(), o => true);
        }

        public RelayCommand BackupNowCommand { get; set; }

        /// <summary>Set while the network picker is open.</summary>
        public bool LoadDrive { get; set; }

        /// <summary>True for a local or express backup, false for the online account.</summary>
        public bool IsLocalBackupOnly { get; set; }

        public ObservableCollection<string> DriveComboBox
        {
            get { return driveComboBox; }
            set { driveComboBox = value; RaisePropertyChanged("DriveComboBox"); }
        }

        /// <summary>The volumes that can be imaged; the checked ones are backed up.</summary>
        public ObservableCollection<DiskImgListViewDetails> DriveList
        {
            get { return driveList; }
            set { driveList = value; RaisePropertyChanged("DriveList"); }
        }

        /// <summary>Destination drive; a drive sets the backup path to its root, "Network" waits for the picker.</summary>
        public string DriveSelectedItem
        {
            get { return driveSelectedItem; }
            set
            {
                driveSelectedItem = value;
                RaisePropertyChanged("DriveSelectedItem");
                isNetworkDestination = value == NetworkItem;
                if (!string.IsNullOrEmpty(value) && value != NetworkItem)
                {
                    // A mapped drive needs the credentials of its share, asked through the view.
                    string unc = ObjUtil.LetterToUNCPath(value.Substring(0, 1));
                    isNetworkDestination = !string.IsNullOrEmpty(unc);
                    IsMapDriveVerified = !string.IsNullOrEmpty(unc) && NetworkDriveDetailsSeletedRaise != null && NetworkDriveDetailsSeletedRaise(value.Substring(0, 1), unc);
                    BackupPath = value;
                }
            }
        }

        /// <summary>Folder the image is written to.</summary>
        public string BackupPath
        {
            get { return backupPath; }
            set { backupPath = value ?? string.Empty; RaisePropertyChanged("BackupPath"); }
        }

        /// <summary>Network path picked in the view's picker; it becomes the backup path.</summary>
        public string DriveImageBackupTempPath
        {
            get { return driveImageBackupTempPath; }
            set
            {
                driveImageBackupTempPath = value ?? string.Empty;
                RaisePropertyChanged("DriveImageBackupTempPath");
                BackupPath = driveImageBackupTempPath;
            }
        }

        public bool IsMapDriveVerified
        {
            get { return isMapDriveVerified; }
            set { isMapDriveVerified = value; RaisePropertyChanged("IsMapDriveVerified"); }
        }

        public bool ShowNoDriveFoundLabel
        {
            get { return showNoDriveFoundLabel; }
            set { showNoDriveFoundLabel = value; RaisePropertyChanged("ShowNoDriveFoundLabel"); }
        }

        /// <summary>
        /// Fills the destination list with the ready fixed and removable drives, then "Network";
        /// the selection is kept when its drive is still there.
        /// </summary>
        public void AddDrivesToCmbbox()
        {
            string selected = DriveSelectedItem;
            List<string> drives = DriveInfo.GetDrives()
                .Where(d => (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable || d.DriveType == DriveType.Network) && d.IsReady)
                .Select(d => d.Name).ToList();
            drives.Add(NetworkItem);
            DriveComboBox = new ObservableCollection<string>(drives);
            ShowNoDriveFoundLabel = drives.Count == 1;
            if (selected != null && drives.Contains(selected))
                driveSelectedItem = selected;
            else
                DriveSelectedItem = drives[0];
            NetworkDriveSelectedRaise?.Invoke(SynchronizationContext.Current);
        }

        /// <summary>Lists the volumes through the service (or a local scan when it is not running).</summary>
        public override void LoadBackupSet()
        {
            Task.Run(async () =>
            {
                List<DiskImgListViewDetails> drives = await model.GetDriveImageDetails().ConfigureAwait(false);
                DriveList = new ObservableCollection<DiskImgListViewDetails>(drives ?? new List<DiskImgListViewDetails>());
            });
        }

        public override void LoadInitalizations()
        {
            AddDrivesToCmbbox();
        }

        public void ConfigureOnlineBackupControls(object sender, EventArgs e)
        {
            selectionVM.IsLocalCloudBackup = false;
            selectionVM.IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = false;
        }

        public void ConfigureBrivedorExpressBackupControls(object sender, EventArgs e)
        {
            selectionVM.IsOnlineCloudBackup = false;
            selectionVM.IsLocalCloudBackup = false;
            IsLocalBackupOnly = true;
            if (!string.IsNullOrEmpty(selectionVM.ExpressBackupDestination))
                BackupPath = selectionVM.ExpressBackupDestination;
        }

        public void ConfigureLocalCloudDriveControls(object sender, EventArgs e)
        {
            selectionVM.IsOnlineCloudBackup = false;
            selectionVM.IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = true;
            if (!string.IsNullOrEmpty(selectionVM.LocalBackupDestination))
                BackupPath = selectionVM.LocalBackupDestination;
        }

        public void BackupLocationChanged(object sender, EventArgs e)
        {
            if (selectionVM.IsLocalCloudBackup && !string.IsNullOrEmpty(selectionVM.LocalBackupDestination))
                BackupPath = selectionVM.LocalBackupDestination;
            else if (selectionVM.IsBrivedorExpressCloudBackup && !string.IsNullOrEmpty(selectionVM.ExpressBackupDestination))
                BackupPath = selectionVM.ExpressBackupDestination;
        }

        /// <summary>
        /// Asks the service to image the checked volumes. Refused without a checked volume, and for
        /// a local backup without a destination or with a network path whose credentials were not
        /// verified (a picked network path or a mapped drive). The job type (Backup for drive image, BackupHDD for system image) is kept as
        /// DiskImageOpType, which the clone screen reads to reopen the tab of a running job.
        /// </summary>
        public bool BackupNow()
        {
            List<string> volumes = DriveList.Where(d => d.ItemSelected).Select(d => d.Name).ToList();
            if (volumes.Count == 0)
            {
                ObjUtil.Write_UITrace("DriveImageBackupVieModel.BackupNow: no drive checked");
                return false;
            }
            if (IsLocalBackupOnly && (string.IsNullOrEmpty(BackupPath) || (isNetworkDestination && !IsMapDriveVerified)))
            {
                ObjUtil.Write_UITrace("DriveImageBackupVieModel.BackupNow: no verified destination");
                return false;
            }
            ObjUtil.WriteUserProfile(Util.JoinPath(ObjUtil.APPDATA_PATH, ObjUtil.IBCOMMON), ObjUtil.IBWINIDRIVEINI, ObjUtil.ELMERAIDRIVE, "DiskImageOpType", selectedTabIndex == 2 ? "BackupHDD" : "Backup");
            return ServerBackupViewModel.Instance.StartServerBackup(SignedInUserName, DriveImageSetName, BackupSetType.DiskImage,
                volumes, IsLocalBackupOnly ? BackupPath : string.Empty);
        }
    }
}
