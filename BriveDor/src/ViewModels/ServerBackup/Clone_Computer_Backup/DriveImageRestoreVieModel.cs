using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IxteZo.DiskImage;

namespace BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup
{
    /// <summary>
    /// Drive image (tab 3) and OS system image (tab 4) restore tabs: the image to restore, the
    /// volume it goes to, and the request that asks the service to restore it.
    /// </summary>
    public class DriveImageRestoreVieModel : DiskCloneTabViewModelBase
    {
        /// <summary>The kind of restore; the value is the tab index of the clone screen.</summary>
        public enum RestoreType
        {
            DriveImage = 3,
            OSSystemImage = 4
        }

        public delegate bool NetworkDriveDetailsSeleted(string sDriveLetter, string sUNCPath);

        /// <summary>The view asks for the credentials of a mapped drive holding the image; true when given.</summary>
        public event NetworkDriveDetailsSeleted NetworkDriveDetailsSeletedRaise;

        private readonly RestoreType restoreType;
        private ObservableCollection<DiskImgListViewDetails> driveList = new ObservableCollection<DiskImgListViewDetails>();
        private string restoreImagePath = string.Empty;
        private DiskImgListViewDetails restoreDrive;

        public DriveImageRestoreVieModel(RestoreType restoreType)
        {
            this.restoreType = restoreType;
            selectedTabIndex = (int)restoreType;
            model = new DiskImageBackupModel(ObjUtil);
            RestoreNowCommand = new RelayCommand(o => RestoreNow(), o => true);
        }

        public RelayCommand RestoreNowCommand { get; set; }

        /// <summary>The volumes an image can be restored to.</summary>
        public ObservableCollection<DiskImgListViewDetails> DriveList
        {
            get { return driveList; }
            set { driveList = value; RaisePropertyChanged("DriveList"); }
        }

        /// <summary>Image file (or folder of the image backup) to restore.</summary>
        public string RestoreImagePath
        {
            get { return restoreImagePath; }
            set { restoreImagePath = value ?? string.Empty; RaisePropertyChanged("RestoreImagePath"); }
        }

        public DiskImgListViewDetails RestoreDrive
        {
            get { return restoreDrive; }
            set { restoreDrive = value; RaisePropertyChanged("RestoreDrive"); }
        }

        private string IniFolder
        {
            get { return Util.JoinPath(ObjUtil.APPDATA_PATH, ObjUtil.IBCOMMON); }
        }

        /// <summary>Lists the target volumes through the service (or a local scan when it is not running).</summary>
        public override void LoadBackupSet()
        {
            Task.Run(async () =>
            {
                List<DiskImgListViewDetails> drives = await model.GetDriveImageDetails().ConfigureAwait(false);
                DriveList = new ObservableCollection<DiskImgListViewDetails>(drives ?? new List<DiskImgListViewDetails>());
            });
        }

        /// <summary>The image path of the last restore is offered again.</summary>
        public override void LoadInitalizations()
        {
            string sPath = string.Empty;
            ObjUtil.ReadUserProfile(IniFolder, ObjUtil.IBWINIDRIVEINI, ObjUtil.ELMERAIDRIVE, "DiskImageRestoreImagePath", ref sPath);
            RestoreImagePath = sPath;
        }

        /// <summary>
        /// Asks the service to restore the image to the chosen volume. Refused without an image or a
        /// volume, and when the image sits on a mapped drive whose credentials are not given. The
        /// job type (Restore or RestoreHDD) and image path are kept for the clone screen.
        /// </summary>
        public bool RestoreNow()
        {
            try
            {
                if (string.IsNullOrEmpty(RestoreImagePath) || RestoreDrive == null)
                {
                    ObjUtil.Write_UITrace("DriveImageRestoreVieModel.RestoreNow: no image or no target volume");
                    return false;
                }
                if (RestoreImagePath.Length > 1 && RestoreImagePath[1] == ':')
                {
                    string unc = ObjUtil.LetterToUNCPath(RestoreImagePath.Substring(0, 1));
                    if (!string.IsNullOrEmpty(unc) && (NetworkDriveDetailsSeletedRaise == null || !NetworkDriveDetailsSeletedRaise(RestoreImagePath.Substring(0, 1), unc)))
                        return false;
                }
                ObjUtil.WriteUserProfile(IniFolder, ObjUtil.IBWINIDRIVEINI, ObjUtil.ELMERAIDRIVE, "DiskImageOpType", restoreType == RestoreType.OSSystemImage ? "RestoreHDD" : "Restore");
                ObjUtil.WriteUserProfile(IniFolder, ObjUtil.IBWINIDRIVEINI, ObjUtil.ELMERAIDRIVE, "DiskImageRestoreImagePath", RestoreImagePath);
                GlobalType.StructParams sp = new GlobalType.StructParams();
                sp.sUsername = SignedInUserName;
                sp.sBksetName = DriveImageBackupVieModel.DriveImageSetName;
                sp.sSourcePath = RestoreImagePath;
                sp.sDestination = RestoreDrive.Name;
                sp.sProfileUser = Util.GetCurrentProfilename();
                TCPClientWrapper.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_RESTORE, new CommandBuilder(sp).ToString(),
                    Process.GetCurrentProcess().Id, Environment.UserName, sp.sBksetName));
                return true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in DriveImageRestoreVieModel.RestoreNow: " + ex.Message);
                return false;
            }
        }
    }
}
