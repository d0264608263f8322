/*
 * Hosts the OS system image restore screen, bound to a restore view model kept on the shared
 * clone-backup singleton and created on first use. When that view model raises its network-drive
 * event, the control shows a modal authentication window for the drive letter and UNC path and
 * returns the window's status. The handler is attached while the control is loaded and detached on
 * unload. Other handlers size the log grid's columns, open help links and disable the control
 * while a popup is open.
 */
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for OSsystemImageRestore.xaml
    /// </summary>
    public partial class OsSystemImageRestore : UserControl
    {
        public OsSystemImageRestore()
        {
            InitializeComponent();
            // The view model is created only once, so every instance of this control shares the
            // same view model and its state.
            if (CCBackupViewModel.Instance.systemImageRestoreVieModel == null)
            {
                CCBackupViewModel.Instance.systemImageRestoreVieModel = new DriveImageRestoreVieModel(DriveImageRestoreVieModel.RestoreType.OSSystemImage);
            }
            this.DataContext = CCBackupViewModel.Instance.systemImageRestoreVieModel;
            ((DriveImageRestoreVieModel)this.DataContext).NetworkDriveDetailsSeletedRaise += new DriveImageRestoreVieModel.NetworkDriveDetailsSeleted(DiskImageBackupUI_NetworkDriveDetailsSeletedRaise);
            DriveImageRestoreVieModel restoreVm = (DriveImageRestoreVieModel)this.DataContext;
            // The singleton outlives this control. Removing the handler before adding it keeps a
            // single subscription across repeated loads, and Unloaded detaches it so an unloaded
            // control opens no dialogs.
            this.Loaded += (s, args) => { restoreVm.NetworkDriveDetailsSeletedRaise -= DiskImageBackupUI_NetworkDriveDetailsSeletedRaise; restoreVm.NetworkDriveDetailsSeletedRaise += DiskImageBackupUI_NetworkDriveDetailsSeletedRaise; };
            this.Unloaded += (s, args) => restoreVm.NetworkDriveDetailsSeletedRaise -= DiskImageBackupUI_NetworkDriveDetailsSeletedRaise;
        }
        bool DiskImageBackupUI_NetworkDriveDetailsSeletedRaise(string sDriveLetter, string sUNCPat)
        {
            try
            {
                MapDriveAuthWindow mapDrvAuthWindow = new MapDriveAuthWindow(sDriveLetter, sUNCPat, true);
                // If the control is not inside a window, Owner is null and the next line throws,
                // so the handler returns false.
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
        /// Shrinks the first three columns to their minimum widths so they can resize. A grid with
        /// fewer than four columns throws here, and the exception is swallowed.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double listWidth = this.logDataGrid.ActualWidth;
                this.logDataGrid.Columns[0].Width = this.logDataGrid.Columns[0].MinWidth;
                this.logDataGrid.Columns[1].Width = this.logDataGrid.Columns[1].MinWidth;
                this.logDataGrid.Columns[2].Width = this.logDataGrid.Columns[2].MinWidth;
                this.logDataGrid.Columns[3].Width = this.logDataGrid.Columns[3].Width;
            }
            catch (Exception exc) { }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            IDComponent.Utility.Util.OpenHelpUrl(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void PopupUser_Opened(object sender, EventArgs e)
        {
            try
            {
                // Blocks input to the control while the popup is open; the Closed handler
                // re-enables it.
                this.IsEnabled = false;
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Star sizing lets the fourth column take whatever width the first three leave.
                this.logDataGrid.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            catch (Exception exc) { }
        }
    }
}
