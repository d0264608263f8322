using System;
using System.Collections.ObjectModel;

namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 restore tab: the backed-up mailboxes and the one picked for restore.</summary>
    public class Office365RestoreViewModel : BaseViewModels.BaseViewModel
    {
        private bool isOffice365RestoreVisible;
        private Office365MailBoxDetails office365RestoreSelectedMailBox;

        /// <summary>Tells the restore view to take the mailbox selected in its list.</summary>
        public event EventHandler selectedOffice365RestoreMail;

        public ObservableCollection<Office365MailBoxDetails> Office365RestoreMailBoxes { get; } = new ObservableCollection<Office365MailBoxDetails>();

        public bool IsOffice365RestoreVisible
        {
            get { return isOffice365RestoreVisible; }
            set { SetProperty(ref isOffice365RestoreVisible, value); }
        }

        public Office365MailBoxDetails Office365RestoreSelectedMailBox
        {
            get { return office365RestoreSelectedMailBox; }
            set { SetProperty(ref office365RestoreSelectedMailBox, value); }
        }
    }
}
