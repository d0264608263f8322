/*
 * Shows the server popup, bound like ServerBackupMainControl to ServerBackupViewModel.Instance
 * instead of a view model of its own.
 */
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for ServerPopup.xaml
    /// </summary>
    public partial class ServerPopup : UserControl
    {

        ServerBackupViewModel SBViewModel;
        public ServerPopup()
        {
            InitializeComponent();
            SBViewModel = ServerBackupViewModel.Instance;
            this.DataContext = SBViewModel;
        }
    }
}
