/*
 * Code-behind for the entire machine backup tab. Each instance builds its own
 * EntireMCBackupViewModel, passing in the view model of its embedded cloud drive selection view.
 * While the tab is visible, the backup view model's configure and location-change handlers listen
 * to that selection view model, and hiding the tab removes them. A help hyperlink opens its target
 * through a utility method.
 */
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    public partial class EntireMachineBackupTab : UserControl
    {
        private EntireMCBackupViewModel EMBViewModel;
        public EntireMachineBackupTab()
        {
            try
            {
                InitializeComponent();
                // The selection view model already exists here because InitializeComponent
                // constructs the child view, and that constructor creates it.
                EMBViewModel = new EntireMCBackupViewModel(onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM);
                this.DataContext = EMBViewModel;
            }
            catch (Exception ex) { }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.IsVisible)
                {
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += EMBViewModel.ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += EMBViewModel.ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += EMBViewModel.ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += EMBViewModel.BackupLocationChanged;
                    // Online cloud backup is switched on again each time the tab becomes visible.
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;

                }
                else
                {
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= EMBViewModel.ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= EMBViewModel.ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= EMBViewModel.ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= EMBViewModel.BackupLocationChanged;
                }
            }
            catch (Exception ex) { }

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link's absolute URI goes to the help opener. Failures are swallowed, so
                // nothing is shown to the user.
                IDComponent.Utility.Util.OpenHelpUrl(e.Uri.AbsoluteUri);
                return;
            }
            catch { }
        }
    }
}
