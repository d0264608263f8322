/*
 * Backs the Oracle server backup screen, using the OracleServerVM held by the
 * OracleServerControlViewModel singleton as data context. Its drive-selection view raises four
 * events (online, express and local drive checked, and location changed), and each one calls a
 * configure method on that view model. The handlers are attached in the constructor, removed on
 * Unloaded and reattached on Loaded. The view model's ChangeLeftGridSize event collapses or
 * restores two columns of the backup grid.
 */
using System;
using System.Windows;
using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using System.Windows.Threading;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerBackup.xaml
    /// </summary>
    public partial class OracleServerBackup
    {

        /// <summary>
        /// Taken from OracleServerControlViewModel.GetInstance, so every OracleServerBackup
        /// instance shares this view model.
        /// </summary>
        private OracleServerViewModel oracleServerViewModel;
        public OracleServerBackup()
        {
            InitializeComponent();
            oracleServerViewModel = OracleServerControlViewModel.GetInstance.OracleServerVM;
            DataContext = oracleServerViewModel;
            // Relies on InitializeComponent having built onlineLocalCloudDriveSelectionView. Each
            // choice made in that view then reconfigures the backup view model.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += oracleServerViewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += oracleServerViewModel.ConfigureExpressCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += oracleServerViewModel.ConfigureLocalCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += oracleServerViewModel.ConfigureDriveLocation;
            oracleServerViewModel.ChangeLeftGridSize += OracleServerViewModel_ChangeLeftGridSize;
            // The Loaded handler also runs on the first display. Its remove-then-add order leaves
            // one subscription per event, not two, whether or not an unload came first.
            Loaded += OracleServerBackup_Loaded;
        }

        /// <summary>
        /// Adds the four drive-selection handlers again when the control is loaded after an unload,
        /// removing any existing ones first so each is attached once.
        /// </summary>
        private void OracleServerBackup_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read once into a local, so all eight subscription changes below act on the same
                // drive-selection view model.
                var driveSelectionVM = onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM;
                driveSelectionVM.OnlineCloudDriveChecked -= oracleServerViewModel.ConfigureOnlineBackupControls;
                driveSelectionVM.ExpressCloudDriveChecked -= oracleServerViewModel.ConfigureExpressCloudDriveControls;
                driveSelectionVM.LocalCloudDriveChecked -= oracleServerViewModel.ConfigureLocalCloudDriveControls;
                driveSelectionVM.BackupLocationChanged -= oracleServerViewModel.ConfigureDriveLocation;
                driveSelectionVM.OnlineCloudDriveChecked += oracleServerViewModel.ConfigureOnlineBackupControls;
                driveSelectionVM.ExpressCloudDriveChecked += oracleServerViewModel.ConfigureExpressCloudDriveControls;
                driveSelectionVM.LocalCloudDriveChecked += oracleServerViewModel.ConfigureLocalCloudDriveControls;
                driveSelectionVM.BackupLocationChanged += oracleServerViewModel.ConfigureDriveLocation;
            }
            catch (Exception ex)
            {
                oracleServerViewModel.ObjUtil.Write_UITrace("Exception inside OracleServerBackup.OracleServerBackup_Loaded" + ex.ToString());
            }
        }

        /// <summary>
        /// Driven by the view model's ChangeLeftGridSize event. When true, columns 1 and 2 get zero
        /// width and are hidden; when false, they are restored to 243 and 20 pixels. The grid must
        /// have at least three columns; an out-of-range index is caught and traced.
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
                oracleServerViewModel.ObjUtil.Write_UITrace("Exception inside OracleServerBackup.OracleServerViewModel_ChangeLeftGridSize"+ex.ToString());
            }
            
        }

        /// <summary>
        /// Pairs with OracleServerBackup_Loaded. While the control is unloaded, drive-selection
        /// events no longer reach the shared OracleServerVM.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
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
