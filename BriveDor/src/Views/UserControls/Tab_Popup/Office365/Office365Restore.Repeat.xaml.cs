/*
 * Binds the control to the singleton's restore view model. When that view model raises
 * selectedOffice365RestoreMail, the list's current selection is copied back into it.
 */
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Office365;
using System;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    /// <summary>
    /// Interaction logic for Office365Restore.xaml
    /// </summary>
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
            // The as cast gives null when nothing is selected or the item is a different type, so
            // the property is then cleared.
            office365RestoreVM.Office365RestoreSelectedMailBox = office365RestoreMailBoxes.SelectedItem as Office365MailBoxDetails;
        }
    }
}
