/*
 * Hosts the Office 365 backup screen, with the shared backup view model from the
 * Office365ControlViewModel singleton as its data context. It routes the drive-selection view's
 * four events (online, express and local drive checked, and backup location changed) to matching
 * configure methods on that view model. These handlers are attached in the constructor, reattached
 * on each Loaded and removed on Unloaded, so a reloaded control does not call a handler twice. The
 * view model's ChangeLeftGridSize event hides or restores two grid columns, and the check-all
 * click is passed on to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Office365;
using System.Windows.Threading;
using System;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    /// <summary>
    /// Interaction logic for Office365Backup.xaml
    /// </summary>
    public partial class Office365Backup : UserControl
    {
        /// <summary>
        /// Registered with a default of Collapsed, so the value stays Collapsed until it is set or
        /// bound. As a dependency property it can take part in XAML binding and styling.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty = DependencyProperty.Register("FullScreenExpandVisibility", typeof(Visibility), typeof(Office365Backup), new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility FullScreenExpandVisibility
        {
            get { return (Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set { SetValue(FullScreenExpandVisibilityProperty, value); }
        }
        /// <summary>
        /// Taken from Office365ControlViewModel.GetInstance, so every Office365Backup that is
        /// created shares one view model and its state.
        /// </summary>
        public Office365BackupViewModel office365BackupViewModel;
        public Office365Backup()
        {
            InitializeComponent();
            office365BackupViewModel = Office365ControlViewModel.GetInstance.Office365BackupVM;
            DataContext = office365BackupViewModel;
            // These subscriptions need the drive-selection view that InitializeComponent builds
            // above. The same four pairs are removed in UserControl_Unloaded and added back in
            // Office365Backup_Loaded.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += office365BackupViewModel.ConfigureOnlineBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += office365BackupViewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += office365BackupViewModel.ConfigureLocalCloudDriveBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += office365BackupViewModel.ConfigureEncryptedBackupLocation;
            office365BackupViewModel.ChangeLeftGridSize += Office365BackupViewModel_ChangeLeftGridSize1;
            // Loaded also fires the first time the control is shown. Because the handler removes
            // each subscription before adding it, the constructor's subscriptions are not doubled.
            Loaded += Office365Backup_Loaded;
        }

        /// <summary>
        /// Reattaches the four drive-selection handlers after the control is loaded again.
        /// Detaching first keeps each handler attached only once.
        /// </summary>
        private void Office365Backup_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM;
                vm.OnlineCloudDriveChecked -= office365BackupViewModel.ConfigureOnlineBackupControls;
                vm.ExpressCloudDriveChecked -= office365BackupViewModel.ConfigureBrivedorExpressBackupControls;
                vm.LocalCloudDriveChecked -= office365BackupViewModel.ConfigureLocalCloudDriveBackupControls;
                vm.BackupLocationChanged -= office365BackupViewModel.ConfigureEncryptedBackupLocation;
                vm.OnlineCloudDriveChecked += office365BackupViewModel.ConfigureOnlineBackupControls;
                vm.ExpressCloudDriveChecked += office365BackupViewModel.ConfigureBrivedorExpressBackupControls;
                vm.LocalCloudDriveChecked += office365BackupViewModel.ConfigureLocalCloudDriveBackupControls;
                vm.BackupLocationChanged += office365BackupViewModel.ConfigureEncryptedBackupLocation;
            }
            catch (Exception ex)
            {
                office365BackupViewModel.ObjUtil.Write_UITrace("Exception inside Office365Backup.Office365Backup_Loaded" + ex.ToString());
            }
        }

        /// <summary>
        /// When true, columns 1 and 2 get zero width and are hidden; when false, they get 243 and
        /// 20 pixels. The grid needs at least three columns; otherwise the exception is caught and
        /// only traced.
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
            // The null-conditional call does nothing when the view model is null.
            office365BackupViewModel?.SetOffice365SelectAllTrue();
        }

        /// <summary>
        /// Detaches the four drive-selection handlers, so choices made in the drive-selection view
        /// no longer reach the shared backup view model while this control is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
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
