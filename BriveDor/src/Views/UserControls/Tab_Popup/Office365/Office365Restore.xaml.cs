/*
 * Binds the Office 365 restore view to Office365RestoreVM. Each selectedOffice365RestoreMail event
 * from the view model copies the mailbox list's current selection into it.
 */
using System;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Office365;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    public partial class Office365Restore : UserControl
    {
        public Office365RestoreViewModel office365RestoreVM;
        public Office365Restore()
        {
            InitializeComponent();
            office365RestoreVM = Office365ControlViewModel.GetInstance.Office365RestoreVM;
            this.DataContext = office365RestoreVM;
            office365RestoreVM.selectedOffice365RestoreMail += Office365RestoreVM_selectedOffice365RestoreMail;
        }

        private void Office365RestoreVM_selectedOffice365RestoreMail(object sender, EventArgs e)
        {
            // The as cast stores null when no mailbox is selected or the item is not an
            // Office365MailBoxDetails.
            office365RestoreVM.Office365RestoreSelectedMailBox = office365RestoreMailBoxes.SelectedItem as Office365MailBoxDetails;
        }
    }
}
