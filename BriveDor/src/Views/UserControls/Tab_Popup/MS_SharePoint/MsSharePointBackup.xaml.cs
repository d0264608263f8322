/*
 * Hosts the SharePoint server backup view on the MSSharePointServerBackupViewModel held by
 * MSSharePointControlViewModel.GetInstance. It wires all four drive selection events into that
 * view model, and unload removes all four again. A flag lets Loaded reattach them only after such
 * a removal, so the first load does not subscribe them twice. The view model's ChangeLeftGridSize
 * event hides or restores the left columns.
 */
using BriveDor.Models;
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using BriveDor.Views.UserControls.Tab_Popup.CommonControls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Timers;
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
        /// <summary>
        /// Starts false because the constructor has already attached the handlers. Unload sets it
        /// to true after removing them, and Loaded sets it back to false after attaching them
        /// again.
        /// </summary>
        private bool driveSelectionHandlersDetached;

        public MsSharePointBackup()
        {
            InitializeComponent();
            viewModel = MSSharePointControlViewModel.GetInstance.MSSharePointServerBackupVM;
            this.DataContext = viewModel;

            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += this.viewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += this.viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += this.viewModel.ConfigureLocalCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += this.viewModel.ConfigureBackupLocation;

            viewModel.ChangeLeftGridSize += ViewModel_ChangeLeftGridSize;
            this.Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// Attaches the four drive selection handlers again when the control is loaded after an unload.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first load the handlers from the constructor are still attached, so adding
            // them again would make each event call the view model twice.
            if (!driveSelectionHandlersDetached)
                return;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += this.viewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += this.viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += this.viewModel.ConfigureLocalCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += this.viewModel.ConfigureBackupLocation;
            driveSelectionHandlersDetached = false;
        }

        private void ViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                // True hides columns 1 and 2 by giving them zero width, and false restores 243 and
                // 20 pixels. An index error on a smaller grid is only logged.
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
            try
            {
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -=  this.viewModel.ConfigureOnlineBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= this.viewModel.ConfigureBrivedorExpressBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= this.viewModel.ConfigureLocalCloudBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= this.viewModel.ConfigureBackupLocation;
                // Set only after all four removals succeed. If one throws, the flag stays false
                // and the next Loaded attaches nothing.
                driveSelectionHandlersDetached = true;
            }
            catch (Exception ex)
            {
                viewModel.ObjUtil.Write_UITrace("Exception inside MsSharePointBackup.UserControl_Unloaded" + ex.ToString());
            }
        }

    }
}
