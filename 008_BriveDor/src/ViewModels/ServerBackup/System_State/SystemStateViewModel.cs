using System;
using System.Collections.Generic;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.System_State
{
    /// <summary>
    /// System state backup and restore screens: the destination chosen in the selection view and
    /// the request that asks the service to back up the system state there.
    /// </summary>
    public class SystemStateViewModel : BaseViewModel
    {
        public const string SystemStateSetName = "SystemState";

        private static SystemStateViewModel instance;
        private bool isFullScreenExpand;
        private bool isLocalBackupOnly;
        private bool isBrivedorExpressCloudBackup;
        private string backupDestination = string.Empty;

        /// <summary>True hides the destination column, false shows it again.</summary>
        public event Action<bool> ChangeLeftGridSize;

        public SystemStateViewModel()
        {
            BackupNowCommand = new RelayCommand(o => BackupNow(), o => true);
        }

        /// <summary>Shared by the backup and restore controls; the backup control clears it on unload.</summary>
        public static SystemStateViewModel Instance
        {
            get { return instance ?? (instance = new SystemStateViewModel()); }
            set { instance = value; }
        }

        public RelayCommand BackupNowCommand { get; set; }

        public bool IsFullScreenExpand
        {
            get { return isFullScreenExpand; }
            set
            {
                isFullScreenExpand = value;
                RaisePropertyChanged("IsFullScreenExpand");
                ChangeLeftGridSize?.Invoke(value);
            }
        }

        public bool IsLocalBackupOnly
        {
            get { return isLocalBackupOnly; }
            set { isLocalBackupOnly = value; RaisePropertyChanged("IsLocalBackupOnly"); }
        }

        public bool IsBrivedorExpressCloudBackup
        {
            get { return isBrivedorExpressCloudBackup; }
            set { isBrivedorExpressCloudBackup = value; RaisePropertyChanged("IsBrivedorExpressCloudBackup"); }
        }

        /// <summary>Drive of a local or express backup; empty for an online backup.</summary>
        public string BackupDestination
        {
            get { return backupDestination; }
            set { backupDestination = value ?? string.Empty; RaisePropertyChanged("BackupDestination"); }
        }

        public void ConfigureOnlineBackupControls(object sender, EventArgs e)
        {
            (sender as OnlineLocalCloudDriveSelectionViewModel).IsLocalCloudBackup = false;
            (sender as OnlineLocalCloudDriveSelectionViewModel).IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = false;
            BackupDestination = string.Empty;
        }

        public void ConfigureBrivedorExpressBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsOnlineCloudBackup = false;
            selection.IsLocalCloudBackup = false;
            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = true;
            BackupDestination = selection.ExpressBackupDestination;
        }

        public void ConfigureLocalCloudDriveControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsOnlineCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = true;
            BackupDestination = selection.LocalBackupDestination;
        }

        /// <summary>A new drive chosen in the selection view becomes the destination of a local or express backup.</summary>
        public void ConfigureBackupLocation(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            if (IsLocalBackupOnly)
                BackupDestination = selection.LocalBackupDestination;
            else if (IsBrivedorExpressCloudBackup)
                BackupDestination = selection.ExpressBackupDestination;
        }

        /// <summary>
        /// Asks the service to back up the system state to the chosen destination. A local or
        /// express backup without a drive is refused.
        /// </summary>
        public bool BackupNow()
        {
            if ((IsLocalBackupOnly || IsBrivedorExpressCloudBackup) && string.IsNullOrEmpty(BackupDestination))
            {
                ObjUtil.Write_UITrace("SystemStateViewModel.BackupNow: no destination drive chosen");
                return false;
            }
            return ServerBackupViewModel.Instance.StartServerBackup(Util.CurrentUser(ObjUtil.APPDATA_PATH), SystemStateSetName, BackupSetType.SystemState,
                new List<string> { SystemStateSetName }, BackupDestination);
        }
    }
}
