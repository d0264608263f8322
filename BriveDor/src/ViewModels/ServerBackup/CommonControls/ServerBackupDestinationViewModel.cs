using System;
using System.Collections.Generic;
using BriveDor.ViewModels.BaseViewModels;
using IDComponent.Utility;

namespace BriveDor.ViewModels.ServerBackup.CommonControls
{
    /// <summary>
    /// Base of a server backup tab whose destination is chosen in the OnlineLocalCloudDriveSelectionView:
    /// the handlers its view hooks to the selection's events, and the destination they leave.
    /// </summary>
    public abstract class ServerBackupDestinationViewModel : BaseViewModel
    {
        private bool isLocalBackupOnly;
        private bool isBrivedorExpressCloudBackup;
        private string backupDestination = string.Empty;
        private bool isProgressTabVisible;

        /// <summary>True collapses the left columns of the backup grid.</summary>
        public event Action<bool> ChangeLeftGridSize;

        public bool IsLocalBackupOnly
        {
            get { return isLocalBackupOnly; }
            set { SetProperty(ref isLocalBackupOnly, value); }
        }

        public bool IsBrivedorExpressCloudBackup
        {
            get { return isBrivedorExpressCloudBackup; }
            set { SetProperty(ref isBrivedorExpressCloudBackup, value); }
        }

        /// <summary>Drive of a local or express backup; empty for an online backup.</summary>
        public string BackupDestination
        {
            get { return backupDestination; }
            set { SetProperty(ref backupDestination, value ?? string.Empty); }
        }

        /// <summary>Set while the progress panel of the tab's running backup is shown.</summary>
        public bool IsProgressTabVisible
        {
            get { return isProgressTabVisible; }
            set { isProgressTabVisible = value; RaisePropertyChanged("IsProgressTabVisible"); }
        }

        /// <summary>The tab's selection view model, where its view or handlers keep it (null otherwise).</summary>
        public OnlineLocalCloudDriveSelectionViewModel OnlineLocalCloudDriveSelectionVM { get; set; }

        /// <summary>The signed-in user backs up to a dedup server (set for the Hyper-V and VMware tabs).</summary>
        public bool IsDedupUser { get; set; }

        /// <summary>"Online", "Local" or "Express": the destination last chosen.</summary>
        public string CurrentOnlineLocalCloudDriveSelection => IsLocalBackupOnly ? "Local" : IsBrivedorExpressCloudBackup ? "Express" : "Online";

        /// <summary>What follows the set name of a local ("[Local]") or express ("[Express]") backup; empty for an online one.</summary>
        protected string BackupSetSuffix => IsLocalBackupOnly ? "[Local]" : IsBrivedorExpressCloudBackup ? "[Express]" : string.Empty;

        /// <summary>False where choosing online backup leaves the grid's left columns as they are.</summary>
        protected virtual bool ShowsLeftGridForOnlineBackup => true;

        protected void RaiseChangeLeftGridSize(bool collapse) => ChangeLeftGridSize?.Invoke(collapse);

        /// <summary>The selection view model whose event is handled (the sender).</summary>
        protected virtual OnlineLocalCloudDriveSelectionViewModel SelectionOf(object sender) => sender as OnlineLocalCloudDriveSelectionViewModel;

        public void ConfigureOnlineBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = SelectionOf(sender);
            selection.IsLocalCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = IsBrivedorExpressCloudBackup = false;
            BackupDestination = string.Empty;
            if (ShowsLeftGridForOnlineBackup)
                RaiseChangeLeftGridSize(false);
        }

        public void ConfigureBrivedorExpressBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = SelectionOf(sender);
            selection.IsOnlineCloudBackup = false;
            selection.IsLocalCloudBackup = false;
            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = true;
            BackupDestination = selection.ExpressBackupDestination;
        }

        public void ConfigureLocalCloudDriveControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = SelectionOf(sender);
            selection.IsOnlineCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = true;
            BackupDestination = selection.LocalBackupDestination;
        }

        /// <summary>Names some views (Exchange; SharePoint and SQL) hook the express and local handlers under.</summary>
        public void ConfigureExpressCloudDriveControls(object sender, EventArgs e) => ConfigureBrivedorExpressBackupControls(sender, e);

        public void ConfigureLocalCloudBackupControls(object sender, EventArgs e) => ConfigureLocalCloudDriveControls(sender, e);

        /// <summary>A new drive chosen in the selection view becomes the destination of a local or express backup.</summary>
        public void ConfigureBackupLocation(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = SelectionOf(sender);
            if (IsLocalBackupOnly)
                BackupDestination = selection.LocalBackupDestination;
            else if (IsBrivedorExpressCloudBackup)
                BackupDestination = selection.ExpressBackupDestination;
        }

        /// <summary>Asks the service to back up items, in the set setName, to BackupDestination (empty: online); false where it can't be sent.</summary>
        protected bool StartBackup(string setName, BackupSetType setType, List<string> items) =>
            ServerBackupViewModel.Instance.StartServerBackup(SignedInUserName, setName, setType, items, BackupDestination);

        /// <summary>False (and noted in the trace) for a local or express backup that has no drive yet.</summary>
        protected bool HasDestination()
        {
            if ((IsLocalBackupOnly || IsBrivedorExpressCloudBackup) && string.IsNullOrEmpty(BackupDestination))
            {
                ObjUtil.Write_UITrace(GetType().Name + ".BackupNow: no destination drive chosen");
                return false;
            }
            return true;
        }
    }
}
