using System;
using System.Collections.ObjectModel;
using BriveDor.ViewModels.ServerBackup.CommonControls;

namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 backup tab: the mailboxes picked for backup and where the backup goes.</summary>
    public class Office365BackupViewModel : BaseViewModels.BaseViewModel
    {
        private bool isOffice365BackupVisible;

        /// <summary>True collapses the left columns of the backup grid.</summary>
        public event Action<bool> ChangeLeftGridSize;

        public ObservableCollection<Office365MailBoxDetails> Office365MailBoxes { get; } = new ObservableCollection<Office365MailBoxDetails>();

        public bool IsLocalBackupOnly { get; set; }
        public bool IsBrivedorExpressCloudBackup { get; set; }

        /// <summary>Drive of a local or express backup; empty for an online backup.</summary>
        public string BackupDestination { get; set; } = string.Empty;

        public bool IsOffice365BackupVisible
        {
            get { return isOffice365BackupVisible; }
            set { SetProperty(ref isOffice365BackupVisible, value); }
        }

        /// <summary>Ticks every listed mailbox (the header check box).</summary>
        public void SetOffice365SelectAllTrue()
        {
            foreach (Office365MailBoxDetails mailBox in Office365MailBoxes)
                mailBox.IsSelected = true;
        }

        public void ConfigureOnlineBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsLocalCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = IsBrivedorExpressCloudBackup = false;
            BackupDestination = string.Empty;
            ChangeLeftGridSize?.Invoke(false);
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

        public void ConfigureLocalCloudDriveBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsOnlineCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = true;
            BackupDestination = selection.LocalBackupDestination;
        }

        /// <summary>A new drive chosen in the selection view becomes the destination of a local or express backup.</summary>
        public void ConfigureEncryptedBackupLocation(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            if (IsLocalBackupOnly)
                BackupDestination = selection.LocalBackupDestination;
            else if (IsBrivedorExpressCloudBackup)
                BackupDestination = selection.ExpressBackupDestination;
        }
    }
}
