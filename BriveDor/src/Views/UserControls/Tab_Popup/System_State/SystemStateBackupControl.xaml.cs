/*
 * Code-behind for the system state backup view, bound to SystemStateViewModel.Instance. The
 * constructor subscribes the view model's configure methods to the drive-selection view's online,
 * express, local and location-changed events. It also connects the view model's ChangeLeftGridSize
 * event to a handler that collapses or restores two grid columns. On unload it clears the
 * DataContext, sets the shared Instance to null and removes the four drive-selection
 * subscriptions. The ChangeLeftGridSize subscription is not removed there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IDComponent.Utility;
using BriveDor.ViewModels.ServerBackup.System_State;

namespace BriveDor.Views.UserControls.Tab_Popup.System_State
{
    /// <summary>
    /// Interaction logic for SystemStateBackupControl.xaml
    /// </summary>
    public partial class SystemStateBackupControl : UserControl
    {
        #region Init

        /// <summary>
        /// Taken from the singleton at construction. It still refers to that object after unload
        /// sets Instance to null, which lets the unsubscribes in UserControl_Unloaded reach the
        /// same handlers.
        /// </summary>
        private SystemStateViewModel SSViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SystemStateBackupControl()
        {
            InitializeComponent();
            SSViewModel = SystemStateViewModel.Instance;
            this.DataContext = SSViewModel;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += SSViewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += SSViewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += SSViewModel.ConfigureLocalCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += SSViewModel.ConfigureBackupLocation;
            SSViewModel.ChangeLeftGridSize += SSViewModel_ChangeLeftGridSize;
        }

        /// <summary>
        /// true sets columns 1 and 2 to zero width. false restores them to 243 and 20.
        /// </summary>
        private void SSViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    this.SystemStateBackupGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    this.SystemStateBackupGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    this.SystemStateBackupGrid.ColumnDefinitions[1].Width = new GridLength(243);
                    this.SystemStateBackupGrid.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception ex)
            {
                // Errors such as a missing column are written to the UI trace instead of being
                // thrown.
                this.SSViewModel.ObjUtil.Write_UITrace("Exception inside OracleServerBackup.OracleServerViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = null;
            // Drops the shared instance. The handlers below are removed through the SSViewModel
            // field, which still holds it.
            BriveDor.ViewModels.ServerBackup.System_State.SystemStateViewModel.Instance = null;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= SSViewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= SSViewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= SSViewModel.ConfigureLocalCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= SSViewModel.ConfigureBackupLocation;
        }
        #endregion
    }
}
