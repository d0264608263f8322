/*
 * Shows the server backup main view bound to ServerBackupViewModel.Instance, not to a fresh view
 * model, the same way ServerPopup gets its data context.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for ServerBackupMainControl.xaml
    /// </summary>
    public partial class ServerBackupMainControl : UserControl
    {

        /// <summary>
        /// Holds a reference to the view model that the constructor sets as the data context.
        /// </summary>
        ServerBackupViewModel SBViewModel;

        public ServerBackupMainControl()
        {
            InitializeComponent();
            SBViewModel = ServerBackupViewModel.Instance;
            this.DataContext = SBViewModel;
        }
    }
}
