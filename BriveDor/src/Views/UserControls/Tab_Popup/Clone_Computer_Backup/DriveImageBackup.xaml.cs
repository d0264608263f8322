/*
 * Code-behind for the drive image backup settings control, which lets the user pick a local or
 * network destination for a drive image. Its view model lives on the CCBackupViewModel singleton,
 * so every instance of the control binds to the same one. The view model raises two events that
 * the control answers: one hands over a SynchronizationContext, and the other asks for a map-drive
 * credential dialog. Closing the drive combo box on "Network" clears the backup path and opens a
 * folder tree window through that context. The result goes back into the view model as a temp path
 * and a verified flag. Visibility changes attach or detach the view model's handlers on the
 * embedded cloud drive selection view.
 */
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    public partial class DriveImageBackup : UserControl
    {
        /// <summary>
        /// Held in a field so the callback queued in OpenNetworkWnd can read the chosen paths after
        /// the dialog closes.
        /// </summary>
        IDUserControlLib.TreeViewWindow treeViewWindow;
        /// <summary>
        /// Set only by DiskImageBackupUI_NetworkDriveSelectedRaise, and OpenNetworkWnd sends its
        /// dialog through it, so that event has to fire before a network pick can show anything.
        /// </summary>
        private System.Threading.SynchronizationContext _syncContext;
        public DriveImageBackup()
        {
            InitializeComponent();

            // Only the first construction creates the view model, passing in this instance's
            // selection view model; later instances reuse the stored one as it is.
            if (CCBackupViewModel.Instance.driveImageBackupVieModel == null)
                CCBackupViewModel.Instance.driveImageBackupVieModel = new DriveImageBackupVieModel(1, onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM);

            this.DataContext = CCBackupViewModel.Instance.driveImageBackupVieModel;
            (DataContext as DriveImageBackupVieModel).NetworkDriveSelectedRaise += DiskImageBackupUI_NetworkDriveSelectedRaise;
            (DataContext as DriveImageBackupVieModel).NetworkDriveDetailsSeletedRaise += DiskImageBackupUI_NetworkDriveDetailsSeletedRaise;
           
        }

        /// <summary>
        /// Shows the map-drive credential window modally for the given drive letter and UNC path
        /// and returns the window's status. Any exception is returned as false.
        /// </summary>
        private bool DiskImageBackupUI_NetworkDriveDetailsSeletedRaise(string sDriveLetter, string sUNCPat)
        {
           try
            {
                IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow LW=new IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow(sDriveLetter, sUNCPat, true);
                LW.Owner = Window.GetWindow(this);
                if (LW.Owner != null)
                {
                    // The owner window is disabled before the modal dialog opens.
                    LW.Owner.IsEnabled = false;
                    LW.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    LW.ShowDialog();
                }
                // If the control has no host window, the dialog is skipped and whatever status the
                // window started with is returned.
                return LW.status;
                  

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Only stores the context the view model provides, for later use by OpenNetworkWnd, and
        /// reports true.
        /// </summary>
        private bool DiskImageBackupUI_NetworkDriveSelectedRaise(System.Threading.SynchronizationContext syncContext)
        {
            try
            {
                _syncContext = syncContext;
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets LoadDrive and empties BackupPath before opening the picker, so no earlier path is
        /// left in place while the user chooses.
        /// </summary>
        private void loadnetworkwindow()
        {
            try
            {
                (this.DataContext as DriveImageBackupVieModel).LoadDrive = true;
                (DataContext as DriveImageBackupVieModel).BackupPath = "";
                OpenNetworkWnd();
            }
            catch (Exception ex) { }
        }

        private void OpenNetworkWnd()
        {
            try
            {
                // The title comes from a localization key, and the tree offers computer and
                // network folders with file selection turned off.
                treeViewWindow = new IDUserControlLib.TreeViewWindow
                    (IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HDR_SELECT_NW_CMP"),
                    "", false, false, false, null, IDUserControlLib.ViewModels.FolderSelection.FolderSelectionType.ComputerFolderAndNetworkFolder, true, null,
                    IDUserControlLib.ViewModels.FolderSelection.FileSelectionType.None, true, "");

                treeViewWindow.Owner = Window.GetWindow(this);
                treeViewWindow.Owner.IsEnabled = false;

                // The worker task only sends the work to the stored context. The dialog and result
                // handling run there, and this method returns without waiting for them.
                System.Threading.Tasks.Task.Run(() =>
                {
                    _syncContext.Send(x =>
                    {
                        try
                        {
                            // A cancelled dialog puts the combo box back on its first entry,
                            // DriveComboBox[0].
                            if (treeViewWindow.ShowDialog().Value.Equals(false))
                            {
                                (DataContext as DriveImageBackupVieModel).DriveSelectedItem = (DataContext as DriveImageBackupVieModel).DriveComboBox[0];
                            }
                            else
                            {
                                (DataContext as DriveImageBackupVieModel).IsMapDriveVerified = false;
                                // A mapped network drive path wins over the tree selection's full
                                // path. If neither is present, the combo box falls back to its
                                // first entry. IsMapDriveVerified is cleared first, so it ends up
                                // true only when one of the two paths was stored.
                                if (!string.IsNullOrEmpty(treeViewWindow.NetworkMapDrivePath))
                                {
                                    (DataContext as DriveImageBackupVieModel).DriveImageBackupTempPath = treeViewWindow.NetworkMapDrivePath;
                                    (DataContext as DriveImageBackupVieModel).IsMapDriveVerified = true;
                                }
                                else if (treeViewWindow.CustomTree.SelectedTreeItem != null && !string.IsNullOrEmpty(treeViewWindow.CustomTree.SelectedTreeItem.FullPath))
                                {
                                    (DataContext as DriveImageBackupVieModel).DriveImageBackupTempPath = treeViewWindow.CustomTree.SelectedTreeItem.FullPath;
                                    (DataContext as DriveImageBackupVieModel).IsMapDriveVerified = true;
                                }
                                else
                                {
                                    (DataContext as DriveImageBackupVieModel).DriveSelectedItem = (DataContext as DriveImageBackupVieModel).DriveComboBox[0];
                                }
                            }

                        }
                        catch (Exception ex)
                        {

                        }
                    }, null);
                });

            }
            catch (Exception ex)
            {
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var totwidth = logDataGrid.ActualWidth;
                // Shrinks the first four columns to their minimum widths. A grid with fewer than
                // four columns throws partway through, and the catch keeps the columns already
                // shrunk.
                logDataGrid.Columns[0].Width = logDataGrid.Columns[0].MinWidth;
                logDataGrid.Columns[1].Width = logDataGrid.Columns[1].MinWidth;
                logDataGrid.Columns[2].Width = logDataGrid.Columns[2].MinWidth;
                logDataGrid.Columns[3].Width = logDataGrid.Columns[3].MinWidth;

            }
            catch (Exception ex) { }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.IsVisible)
                {
                    (DataContext as DriveImageBackupVieModel).ObjUtil.Write_UITrace("Drive Image backup Visible");

                    // Handlers are added when the control becomes visible and removed when it is
                    // hidden, so the selection view's checks and location changes reach the view
                    // model only while this control is visible.
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += (DataContext as DriveImageBackupVieModel).ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += (DataContext as DriveImageBackupVieModel).ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += (DataContext as DriveImageBackupVieModel).ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += (DataContext as DriveImageBackupVieModel).BackupLocationChanged;
                    // ServerType is set to "DiskClone" again each time the control becomes
                    // visible.
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ServerType = "DiskClone";

                }
                else
                {
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= (DataContext as DriveImageBackupVieModel).ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= (DataContext as DriveImageBackupVieModel).ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= (DataContext as DriveImageBackupVieModel).ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= (DataContext as DriveImageBackupVieModel).BackupLocationChanged;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                // Only a closing selection equal to the string "Network" opens the network picker;
                // other choices need no extra step here.
                if ((DataContext as DriveImageBackupVieModel).DriveSelectedItem.Equals("Network"))
                {
                    loadnetworkwindow();
                }
               
            }
            catch (Exception ex)
            {
                // Errors are logged through the ServerBackupViewModel singleton's utility.
                BriveDor.ViewModels.ServerBackup.ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside DriveImageBackup.ComboBox_DropDownClosed" + ex.ToString());
            }
        }

        /// <summary>
        /// The drive list is rebuilt each time the drop-down opens, so drives added since the last
        /// opening show up.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                (DataContext as DriveImageBackupVieModel).AddDrivesToCmbbox();
            }
            catch (Exception ex)
            {
                BriveDor.ViewModels.ServerBackup.ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside DriveImageBackup.ComboBox_Drop" + ex.ToString());

            }
        }
    }
}
