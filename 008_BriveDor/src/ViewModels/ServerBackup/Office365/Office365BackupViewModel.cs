using System;
using System.Collections.ObjectModel;
using BriveDor.ViewModels.ServerBackup.CommonControls;

namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 backup tab: the mailboxes picked for backup and where the backup goes.</summary>
    public class Office365BackupViewModel : ServerBackupDestinationViewModel
    {
        private bool isOffice365BackupVisible;

        public ObservableCollection<Office365MailBoxDetails> Office365MailBoxes { get; } = new ObservableCollection<Office365MailBoxDetails>();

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

        public void ConfigureLocalCloudDriveBackupControls(object sender, EventArgs e) => ConfigureLocalCloudDriveControls(sender, e);

        public void ConfigureEncryptedBackupLocation(object sender, EventArgs e) => ConfigureBackupLocation(sender, e);
    }
}
