using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 backup tab: the mailboxes picked for backup and where the backup goes.</summary>
    public class Office365BackupViewModel : ServerBackupDestinationViewModel
    {
        private bool isOffice365BackupVisible;
        // the thread the tab was made on (the UI's), where the list is changed
        private readonly System.Threading.SynchronizationContext uiContext = System.Threading.SynchronizationContext.Current;

        /// <summary>Lists the mailboxes that the service sends in answer to the login page's Office365LoginCommand.</summary>
        public Office365BackupViewModel()
        {
            Office365BackupNowCommand = new RelayCommand(o => BackupNow(), o => Office365MailBoxes.Count > 0);
            TCPClientWrapper.Instance.MessageReceived += OnServiceMessage;
        }

        public RelayCommand Office365BackupNowCommand { get; set; }

        public ObservableCollection<Office365MailBoxDetails> Office365MailBoxes { get; } = new ObservableCollection<Office365MailBoxDetails>();

        public bool IsOffice365BackupVisible
        {
            get { return isOffice365BackupVisible; }
            set { SetProperty(ref isOffice365BackupVisible, value); }
        }

        /// <summary>The tenant's mailboxes (GetOffice365MailBoxList) replace the list, on the tab's thread.</summary>
        public void OnServiceMessage(object sender, TCPMessage message)
        {
            AdvanceBackupResponse response = message as AdvanceBackupResponse;
            if (response == null || response.CommandType != AdvanceCommands.GetOffice365MailBoxList)
                return;
            Action fill = () =>
            {
                Office365MailBoxes.Clear();
                foreach (string mailBox in response.Response as List<string> ?? new List<string>())
                    Office365MailBoxes.Add(new Office365MailBoxDetails { MailBox = mailBox });
                IsOffice365BackupVisible = Office365MailBoxes.Count > 0;
            };
            if (uiContext != null)
                uiContext.Send(_ => fill(), null);
            else
                fill();
        }

        /// <summary>Ticks every listed mailbox (the header check box).</summary>
        public void SetOffice365SelectAllTrue()
        {
            foreach (Office365MailBoxDetails mailBox in Office365MailBoxes)
                mailBox.IsSelected = true;
        }

        /// <summary>
        /// Asks the service to back up the ticked mailboxes. Nothing ticked, or a local or express
        /// backup without a drive, is refused.
        /// </summary>
        public bool BackupNow()
        {
            List<string> mailBoxes = Office365MailBoxes.Where(m => m.IsSelected).Select(m => m.MailBox).ToList();
            if (mailBoxes.Count == 0 || !HasDestination())
            {
                ObjUtil.Write_UITrace("Office365BackupViewModel.BackupNow: no mailbox ticked or no destination drive chosen");
                return false;
            }
            IsProgressTabVisible = StartBackup(Constants.OFFICE365_BKPSET + BackupSetSuffix, BackupSetType.Office365, mailBoxes);
            return IsProgressTabVisible;
        }

        public void ConfigureLocalCloudDriveBackupControls(object sender, EventArgs e) => ConfigureLocalCloudDriveControls(sender, e);

        public void ConfigureEncryptedBackupLocation(object sender, EventArgs e) => ConfigureBackupLocation(sender, e);
    }
}
