/*
 * Oracle restore panel code-behind that binds to the restore view model held by the shared
 * OracleServerControlViewModel instance.
 */
using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerRestore.xaml
    /// </summary>
    public partial class OracleServerRestore : UserControl
    {
        /// <summary>
        /// Assigned in the constructor from OracleServerRestoreVM and used as this control's
        /// DataContext; the public setter does not update DataContext.
        /// </summary>
        public OracleServerRestoreViewModel oracleServerRestoreViewModel { get; set; }

        public OracleServerRestore()
        {
            InitializeComponent();
            oracleServerRestoreViewModel = OracleServerControlViewModel.GetInstance.OracleServerRestoreVM;
            this.DataContext = oracleServerRestoreViewModel;
        }

        private void completeRecoveryRButton_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
