/*
 * Code-behind for the drive image restore panel, which binds to one DriveImageRestoreVieModel kept
 * on CCBackupViewModel.Instance. It answers that view model's request for network drive
 * credentials with a modal dialog. The handler is attached only while the control is loaded, and
 * the log grid's column widths are adjusted on load and on refresh.
 */
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using System;
using System.Windows;
using System.Windows.Controls;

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

            // Created once with the DriveImage restore type and reused by later instances of the
            // control.
            if (CCBackupViewModel.Instance.driveImageRestoreVieModel == null)
            {
                CCBackupViewModel.Instance.driveImageRestoreVieModel = new DriveImageRestoreVieModel(DriveImageRestoreVieModel.RestoreType.DriveImage);
            }

            this.DataContext = CCBackupViewModel.Instance.driveImageRestoreVieModel;

            ((DriveImageRestoreVieModel)this.DataContext).NetworkDriveDetailsSeletedRaise += new DriveImageRestoreVieModel.NetworkDriveDetailsSeleted(DiskImageBackupUI_NetworkDriveDetailsSeletedRaise);

            DriveImageRestoreVieModel restoreVieModel = (DriveImageRestoreVieModel)this.DataContext;
            // Removing before adding leaves exactly one subscription: the constructor's add plus
            // this remove and add still counts one, and after Unloaded removes it the next Loaded
            // adds it back once. Delegates with the same method and target compare equal, so the
            // newly built delegates match.
            this.Loaded += (s, e) =>
            {
                restoreVieModel.NetworkDriveDetailsSeletedRaise -= new DriveImageRestoreVieModel.NetworkDriveDetailsSeleted(DiskImageBackupUI_NetworkDriveDetailsSeletedRaise);
                restoreVieModel.NetworkDriveDetailsSeletedRaise += new DriveImageRestoreVieModel.NetworkDriveDetailsSeleted(DiskImageBackupUI_NetworkDriveDetailsSeletedRaise);
            };
            this.Unloaded += (s, e) =>
            {
                restoreVieModel.NetworkDriveDetailsSeletedRaise -= new DriveImageRestoreVieModel.NetworkDriveDetailsSeleted(DiskImageBackupUI_NetworkDriveDetailsSeletedRaise);
            };
        }


        /// <summary>
        /// Same flow as the backup panel: shows the credentials dialog owned by the enclosing
        /// window, disables that window, and returns the dialog's status, or false on any
        /// exception.
        /// </summary>
        bool DiskImageBackupUI_NetworkDriveDetailsSeletedRaise(string sDriveLetter, string sUNCPat)
        {
            try
            {
                MapDriveAuthWindow mapDrvAuthWindow = new MapDriveAuthWindow(sDriveLetter, sUNCPat, true);
                mapDrvAuthWindow.Owner = Window.GetWindow(this);
                mapDrvAuthWindow.Owner.IsEnabled = false;
                mapDrvAuthWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mapDrvAuthWindow.ShowDialog();
                return mapDrvAuthWindow.status;
            }
            catch (Exception exc) { }
            return false;
        }

        /// <summary>
        /// Resets the first four columns to their minimum widths so the star-sized fifth column
        /// takes up the freed space.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double listWidth = this.logDataGrid.ActualWidth;
                this.logDataGrid.Columns[0].Width = this.logDataGrid.Columns[0].MinWidth;
                this.logDataGrid.Columns[1].Width = this.logDataGrid.Columns[1].MinWidth;
                this.logDataGrid.Columns[2].Width = this.logDataGrid.Columns[2].MinWidth;
                this.logDataGrid.Columns[3].Width = this.logDataGrid.Columns[3].MinWidth;
                this.logDataGrid.Columns[4].Width = this.logDataGrid.Columns[4].Width;

            }
            catch (Exception exc) { }
        }

        private void PopupUser_Closed(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception exc) { }
        }

        /// <summary>
        /// Disables the whole control while the user popup is open; the Closed handler above turns
        /// it back on.
        /// </summary>
        private void PopupUser_Opened(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = false;
            }
            catch (Exception exc) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Gives the fifth column one star so it fills the width left over by the other
                // columns.
                this.logDataGrid.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            }
            catch (Exception exc) { }
        }
    }
}
