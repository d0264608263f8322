/*
 * Shows the Oracle server restore screen, using the OracleServerRestoreVM from the control
 * singleton as both its public property and its data context.
 */
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using System.Windows;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerRestore.xaml
    /// </summary>
    public partial class OracleServerRestore : UserControl
    {

        /// <summary>
        /// Set in the constructor to the singleton's shared restore view model.
        /// </summary>
        public OracleServerRestoreViewModel oracleServerRestoreViewModel { get; set; }
        public OracleServerRestore()
        {
            InitializeComponent();
            oracleServerRestoreViewModel = OracleServerControlViewModel.GetInstance.OracleServerRestoreVM;
            DataContext = oracleServerRestoreViewModel;

        }

        private void completeRecoveryRButton_Checked(object sender, RoutedEventArgs e)
        {
        }

    }

}
