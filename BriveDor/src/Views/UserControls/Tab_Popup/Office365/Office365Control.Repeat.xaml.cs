/*
 * Hosts the Office 365 tab bound to Office365ControlViewModel.GetInstance; when unloaded it clears
 * the backup and restore visibility flags, so both panels read as hidden until something sets them
 * again.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Office365;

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
            this.DataContext = Office365ControlViewModel.GetInstance;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Office365ControlViewModel.GetInstance.Office365BackupVM.IsOffice365BackupVisible = false;
            Office365ControlViewModel.GetInstance.Office365RestoreVM.IsOffice365RestoreVisible = false;
        }
    }
}
