using System;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.ServerBackup.CommonControls
{
    /// <summary>
    /// Destination choice of a server backup screen: online (cloud), express or local drive. The
    /// host view model subscribes to the Checked events to set up its own controls, and to
    /// BackupLocationChanged to read the chosen drive.
    /// </summary>
    public partial class OnlineLocalCloudDriveSelectionViewModel : BaseViewModel
    {
        private bool isOnlineCloudBackup;
        private bool isLocalCloudBackup;
        private bool isBrivedorExpressCloudBackup;
        private bool isExpressOptionVisible = true;
        private string localBackupDestination = string.Empty;
        private string expressBackupDestination = string.Empty;

        public event EventHandler OnlineCloudDriveChecked;
        public event EventHandler ExpressCloudDriveChecked;
        public event EventHandler LocalCloudDriveChecked;
        public event EventHandler BackupLocationChanged;

        /// <summary>Made by the OnlineLocalCloudDriveSelectionView that shows it (passed as view).</summary>
        public OnlineLocalCloudDriveSelectionViewModel(object view)
        {
        }

        /// <summary>The server backup type of the host screen, copied from the view on Loaded.</summary>
        public int ServerBackup { get; set; }

        /// <summary>Name of the host screen's backup kind, e.g. "DiskClone".</summary>
        public string ServerType { get; set; }

        /// <summary>Checking a choice raises its event; the host clears the other two.</summary>
        public bool IsOnlineCloudBackup
        {
            get { return isOnlineCloudBackup; }
            set
            {
                isOnlineCloudBackup = value;
                RaisePropertyChanged("IsOnlineCloudBackup");
                if (value)
                    OnlineCloudDriveChecked?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsLocalCloudBackup
        {
            get { return isLocalCloudBackup; }
            set
            {
                isLocalCloudBackup = value;
                RaisePropertyChanged("IsLocalCloudBackup");
                if (value)
                    LocalCloudDriveChecked?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsBrivedorExpressCloudBackup
        {
            get { return isBrivedorExpressCloudBackup; }
            set
            {
                isBrivedorExpressCloudBackup = value;
                RaisePropertyChanged("IsBrivedorExpressCloudBackup");
                if (value)
                    ExpressCloudDriveChecked?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsExpressOptionVisible
        {
            get { return isExpressOptionVisible; }
            set { isExpressOptionVisible = value; RaisePropertyChanged("IsExpressOptionVisible"); }
        }

        /// <summary>Drive of a local backup; a change is reported through BackupLocationChanged.</summary>
        public string LocalBackupDestination
        {
            get { return localBackupDestination; }
            set
            {
                localBackupDestination = value;
                RaisePropertyChanged("LocalBackupDestination");
                BackupLocationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Drive of an express backup; a change is reported through BackupLocationChanged.</summary>
        public string ExpressBackupDestination
        {
            get { return expressBackupDestination; }
            set
            {
                expressBackupDestination = value;
                RaisePropertyChanged("ExpressBackupDestination");
                BackupLocationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the event of the current choice again, so the host (subscribed by now) sets up
        /// its controls for it; with no choice, online backup is chosen.
        /// </summary>
        public void PopulateBackupInfo()
        {
            if (IsLocalCloudBackup)
                IsLocalCloudBackup = true;
            else if (IsBrivedorExpressCloudBackup)
                IsBrivedorExpressCloudBackup = true;
            else
                IsOnlineCloudBackup = true;
        }
    }
}
