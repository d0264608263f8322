using System;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Oracle_Server;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerBackup.xaml
    /// </summary>
    public partial class OracleServerBackup : UserControl
    {
        /// <summary>
        /// Taken from OracleServerControlViewModel.GetInstance in the constructor and used by every
        /// handler below without a null check.
        /// </summary>
        private OracleServerViewModel oracleServerViewModel;
        /// <summary>
        /// Oracle backup panel code-behind that follows the same wiring as the Office 365 panel:
        /// the shared Oracle view model becomes the DataContext, and the drive-selection child
        /// view's online, express, local and location events call its configure methods.
        /// ChangeLeftGridSize from the view model hides or restores two grid columns, and Unloaded
        /// detaches the four drive-selection handlers.
        /// </summary>
        public OracleServerBackup()
        {
            InitializeComponent();
            oracleServerViewModel = OracleServerControlViewModel.GetInstance.OracleServerVM;
            this.DataContext = oracleServerViewModel;
            // Each event maps to the matching configure method; location changes go to
            // ConfigureDriveLocation.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += oracleServerViewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += oracleServerViewModel.ConfigureExpressCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += oracleServerViewModel.ConfigureLocalCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += oracleServerViewModel.ConfigureDriveLocation;
            // The view model raises this with a bool that chooses between hiding and restoring the
            // left columns.
            oracleServerViewModel.ChangeLeftGridSize += OracleServerViewModel_ChangeLeftGridSize;
        }
        /// <summary>
        /// true sets columns 1 and 2 of oracleServerBackupGrid to zero width; false restores 243
        /// and 20 pixels. Exceptions are written to the UI trace rather than thrown.
        /// </summary>
        private void OracleServerViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    oracleServerBackupGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    oracleServerBackupGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    oracleServerBackupGrid.ColumnDefinitions[1].Width = new GridLength(243);
                    oracleServerBackupGrid.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception ex)
            {
                oracleServerViewModel.ObjUtil.Write_UITrace("Exception inside OracleServerBackup.OracleServerViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each removal must name the same method as in the constructor, or the delegate
                // will not match and stays attached.
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= oracleServerViewModel.ConfigureOnlineBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= oracleServerViewModel.ConfigureExpressCloudDriveControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= oracleServerViewModel.ConfigureLocalCloudDriveControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= oracleServerViewModel.ConfigureDriveLocation;  

            }
            catch (Exception ex)
            {
                oracleServerViewModel.ObjUtil.Write_UITrace("Exception inside OracleServerBackup.UserControl_Unloaded" + ex.ToString());
            }
        }
    }
}
