using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using BrivedorI18n;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for RestoreDriveImageData.xaml
    /// </summary>
    public partial class RestoreDriveImageData : UserControl
    {
        public RestoreDriveImageData()
        {
            InitializeComponent();

            // The view model lives on the shared CCBackupViewModel instance and is created only
            // when absent, so reopening this control keeps the earlier restore state.
            if (CCBackupViewModel.Instance.driveImageRestoreVieModel == null)
            {
                CCBackupViewModel.Instance.driveImageRestoreVieModel = new DriveImageRestoreVieModel(3);
            }
            DataContext = CCBackupViewModel.Instance.driveImageRestoreVieModel;

            DriveImageRestoreVieModel restoreViewModel = DataContext as DriveImageRestoreVieModel;
            restoreViewModel.NetworkDriveDetailsSeletedRaise += DiskImageBackupUI_NetworkDriveDetailsSeletedRaise;
            Loaded += (s, e) => { restoreViewModel.NetworkDriveDetailsSeletedRaise -= DiskImageBackupUI_NetworkDriveDetailsSeletedRaise; restoreViewModel.NetworkDriveDetailsSeletedRaise += DiskImageBackupUI_NetworkDriveDetailsSeletedRaise; };
            Unloaded += (s, e) => restoreViewModel.NetworkDriveDetailsSeletedRaise -= DiskImageBackupUI_NetworkDriveDetailsSeletedRaise;
        }

        /// <summary>
        /// Shows the map-drive credential dialog modally over this window and returns its status.
        /// Any exception yields false, so the caller treats the drive as not authenticated.
        /// </summary>
        private bool DiskImageBackupUI_NetworkDriveDetailsSeletedRaise(string sDriveLetter, string sUNCPat)
        {
            try
            {
                IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow MapDriveAuthWindow = new IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow(sDriveLetter, sUNCPat, true);
                MapDriveAuthWindow.Owner = Window.GetWindow(this);
                MapDriveAuthWindow.Owner.IsEnabled = false;
                MapDriveAuthWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                MapDriveAuthWindow.ShowDialog();

                return MapDriveAuthWindow.status;
            }
            catch (Exception)
            {
                return false;
            }
        }


        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double _width = this.logDataGrid.ActualWidth;
                this.logDataGrid.Columns[0].Width = this.logDataGrid.Columns[0].MinWidth;
                this.logDataGrid.Columns[1].Width = this.logDataGrid.Columns[1].MinWidth;
                this.logDataGrid.Columns[2].Width = this.logDataGrid.Columns[2].MinWidth;
                this.logDataGrid.Columns[3].Width = this.logDataGrid.Columns[3].MinWidth;
                this.logDataGrid.Columns[4].Width = this.logDataGrid.Columns[4].Width;
            }
            catch (Exception) { }
        }


        private void PopupUser_Closed(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opening the popup disables this control; PopupUser_Closed enables it again.
        /// </summary>
        private void PopupUser_Opened(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = false;
            }
            catch (Exception) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Column 4 takes the remaining width as a star column. This is set on Loaded, once
                // the grid's columns exist.
                logDataGrid.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            catch { }
        }
    }
}
