/*
 * Takes the backup view model from MSSharePointControlViewModel.GetInstance and uses it as the
 * DataContext. The online, express, local and location events of the embedded drive-selection view
 * model are routed to its Configure methods, and its ChangeLeftGridSize event collapses or
 * restores the grid's left columns. When the control unloads, all four drive-selection handlers
 * are detached inside a try block, so a failure is traced and not thrown.
 */
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.MS_SharePoint
{
    /// <summary>
    /// Interaction logic for MsSharePointBackup.xaml
    /// </summary>
    public partial class MsSharePointBackup : UserControl
    {
        private MSSharePointServerBackupViewModel viewModel;
        public MsSharePointBackup()
        {
            InitializeComponent();

            viewModel = MSSharePointControlViewModel.GetInstance.MSSharePointServerBackupVM;
            this.DataContext = viewModel;
           
            // Every handler is bound to the cached viewModel field, which lets Unloaded remove
            // exactly these delegates later.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += viewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += viewModel.ConfigureLocalCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += viewModel.ConfigureBackupLocation;

            viewModel.ChangeLeftGridSize += ViewModel_ChangeLeftGridSize;
        }

        /// <summary>
        /// true collapses columns 1 and 2 of mSSharePointGrid to 0; false sets them back to 243 and
        /// 20 pixels. An index outside the grid's columns ends up in the catch block below.
        /// </summary>
        private void ViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    mSSharePointGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    mSSharePointGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    mSSharePointGrid.ColumnDefinitions[1].Width = new GridLength(243);
                    mSSharePointGrid.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception ex)
            {
                viewModel.ObjUtil.Write_UITrace("Exception inside MsSharePointBackup.Office365BackupViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching is wrapped so that an error during unload is written to the UI trace and
            // not thrown from the Unloaded handler.
            try
            {
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= viewModel.ConfigureOnlineBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= viewModel.ConfigureBrivedorExpressBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= viewModel.ConfigureLocalCloudBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= viewModel.ConfigureBackupLocation;
            }
            catch (Exception ex)
            {
                viewModel.ObjUtil.Write_UITrace("Exception inside MsSharePointBackup.UserControl_Unloaded" + ex.ToString());
            }
        }
    }
}
