/*
 * Code-behind for a user control whose only logic binds it to the shared clone-backup view model
 * singleton, so it shows that singleton's state.
 */
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for EntireMachineControl.xaml
    /// </summary>
    public partial class EntireMachineControl : UserControl
    {
        public EntireMachineControl()
        {
            InitializeComponent();
            this.DataContext = CCBackupViewModel.Instance;
        }
    }
}
