using System;
using System.Collections.Generic;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup
{
    /// <summary>
    /// Entire machine backup tab: the destination chosen in the selection view and the request
    /// that asks the service for a backup of the whole machine (the service's MachineBackup job).
    /// </summary>
    public class EntireMCBackupViewModel : BaseViewModel
    {
        public const string MachineBackupSetName = "MachineBackup";

        private readonly OnlineLocalCloudDriveSelectionViewModel selectionVM;
        private bool isLocalBackupOnly;
        private bool isBrivedorExpressCloudBackup;
        private string backupDestination = string.Empty;

        public EntireMCBackupViewModel(OnlineLocalCloudDriveSelectionViewModel selectionVM)
        {
            this.selectionVM = selectionVM;
            BackupNowCommand = new RelayCommand(o => BackupNow(), o => true);
        }

        public RelayCommand BackupNowCommand { get; set; }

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
            selectionVM.IsLocalCloudBackup = false;
            selectionVM.IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = false;
            BackupDestination = string.Empty;
        }

        public void ConfigureBrivedorExpressBackupControls(object sender, EventArgs e)
        {
            selectionVM.IsOnlineCloudBackup = false;
            selectionVM.IsLocalCloudBackup = false;
            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = true;
            BackupDestination = selectionVM.ExpressBackupDestination;
        }

        public void ConfigureLocalCloudDriveControls(object sender, EventArgs e)
        {
            selectionVM.IsOnlineCloudBackup = false;
            selectionVM.IsBrivedorExpressCloudBackup = false;
            IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = true;
            BackupDestination = selectionVM.LocalBackupDestination;
        }

        public void BackupLocationChanged(object sender, EventArgs e)
        {
            if (IsLocalBackupOnly)
                BackupDestination = selectionVM.LocalBackupDestination;
            else if (IsBrivedorExpressCloudBackup)
                BackupDestination = selectionVM.ExpressBackupDestination;
        }

        /// <summary>
        /// Asks the service to back up the whole machine to the chosen destination. A local or
        /// express backup without a drive is refused.
        /// </summary>
        public bool BackupNow()
        {
            if ((IsLocalBackupOnly || IsBrivedorExpressCloudBackup) && string.IsNullOrEmpty(BackupDestination))
            {
                ObjUtil.Write_UITrace("EntireMCBackupViewModel.BackupNow: no destination drive chosen");
                return false;
            }
            return ServerBackupViewModel.Instance.StartServerBackup(Util.CurrentUser(ObjUtil.APPDATA_PATH), MachineBackupSetName, BackupSetType.IDMachineBkset,
                new List<string> { MachineBackupSetName }, BackupDestination);
        }
    }
}
