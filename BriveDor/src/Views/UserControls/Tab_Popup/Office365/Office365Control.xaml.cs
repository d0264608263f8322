/*
 * Shows the Office 365 tab with the Office365ControlViewModel singleton as data context, and on
 * unload sets its backup and restore visibility flags to false.
 */
using BriveDor.ViewModels.ServerBackup.Office365;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    /// <summary>
    /// Interaction logic for Office365Control.xaml
    /// </summary>
    public partial class Office365Control : UserControl
    {
        public Office365Control()
        {
            InitializeComponent();
            DataContext = Office365ControlViewModel.GetInstance;
        }
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The singleton outlives this control, so both flags are reset here rather than kept
            // at their last value for the next time the tab is created.
            Office365ControlViewModel.GetInstance.Office365BackupVM.IsOffice365BackupVisible = false;
            Office365ControlViewModel.GetInstance.Office365RestoreVM.IsOffice365RestoreVisible = false;            
        }
    }
}
