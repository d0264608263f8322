/*
 * Code-behind for the Office 365 backup panel: it takes its backup view model from the shared
 * Office365ControlViewModel.GetInstance, makes it the DataContext, and routes the drive-selection
 * child view's four events into that view model's configure methods. It also reacts to the view
 * model's ChangeLeftGridSize event by resizing two grid columns. Handlers are attached in the
 * constructor and the four drive-selection ones are removed again on Unloaded.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Office365;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    /// <summary>
    /// Interaction logic for Office365Backup.xaml
    /// </summary>
    public partial class Office365Backup : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read by every handler below; only CheckAll_Click guards
        /// against it being null.
        /// </summary>
        public Office365BackupViewModel office365BackupViewModel;
        /// <summary>
        /// Defaults to Collapsed, so the expand affordance stays hidden unless a binding or caller
        /// sets this property to Visible.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty = DependencyProperty.Register("FullScreenExpandVisibility", typeof(Visibility), typeof(Office365Backup), new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility FullScreenExpandVisibility
        {
            get { return (Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set { SetValue(FullScreenExpandVisibilityProperty, value); }
        }
        public Office365Backup()
        {
            InitializeComponent();
            // The view model is fetched from the shared control view model rather than constructed
            // here, so it is not owned by this control.
            office365BackupViewModel = Office365ControlViewModel.GetInstance.Office365BackupVM;
            this.DataContext = office365BackupViewModel;
            // Here the express choice maps to ConfigureBrivedorExpressBackupControls and location
            // changes map to ConfigureEncryptedBackupLocation. UserControl_Unloaded detaches the
            // same four pairs.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += office365BackupViewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += office365BackupViewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += office365BackupViewModel.ConfigureLocalCloudDriveBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += office365BackupViewModel.ConfigureEncryptedBackupLocation;
            // Lets the view model drive the layout; the bool decides whether the left columns are
            // hidden (see the handler below).
            office365BackupViewModel.ChangeLeftGridSize += Office365BackupViewModel_ChangeLeftGridSize1;
        }
        /// <summary>
        /// true collapses columns 1 and 2 to zero width; false restores them to 243 and 20 pixels.
        /// Any exception, for example from a grid with fewer than three columns, is written to the
        /// UI trace instead of being thrown.
        /// </summary>
        private void Office365BackupViewModel_ChangeLeftGridSize1(bool obj)
        {
            try
            {
                if (obj)
                {
                    office365Backup.ColumnDefinitions[1].Width = new GridLength(0);
                    office365Backup.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    office365Backup.ColumnDefinitions[1].Width = new GridLength(243);
                    office365Backup.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception ex)
            {
                office365BackupViewModel.ObjUtil.Write_UITrace("Exception inside Office365Backup.Office365BackupViewModel_ChangeLeftGridSize1" + ex.ToString());
            }
        }
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call makes a click with no view model do nothing.
            office365BackupViewModel?.SetOffice365SelectAllTrue();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removal only matches if the same view model instance and method are given as in
                // the constructor; otherwise -= leaves the handler attached without error.
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= office365BackupViewModel.ConfigureOnlineBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= office365BackupViewModel.ConfigureBrivedorExpressBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= office365BackupViewModel.ConfigureLocalCloudDriveBackupControls;
                onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= office365BackupViewModel.ConfigureEncryptedBackupLocation;
            }
            catch (Exception ex)
            {
                office365BackupViewModel.ObjUtil.Write_UITrace("Exception inside Office365Backup.UserControl_Unloaded" + ex.ToString());
            }
        }
    }
}
