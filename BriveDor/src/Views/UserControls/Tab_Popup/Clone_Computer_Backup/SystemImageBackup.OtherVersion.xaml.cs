/*
 * Code-behind for a system image backup panel that binds to one view model held on
 * CCBackupViewModel.Instance, creating it on first construction so later instances share its
 * state. The constructor subscribes to two view model callbacks. One hands over the
 * SynchronizationContext that OpenNetworkWnd later runs the network picker dialog on. The other
 * opens a credentials dialog for a mapped drive and returns its status. Choosing the Network entry
 * in the drive combo box clears the backup path and opens a network tree window, whose result
 * fills the view model's temporary path or resets the selection to the first combo item.
 * Visibility changes attach and detach the view model's handlers on the embedded location
 * selection control, so they fire only while the panel is shown.
 */
using BriveDor.ViewModels.Helpers;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using IDUserControlLib;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IDUserControlLib.ViewModels.Utility;
using BriveDor.ViewModels.Helpers.BriveDorPersonal;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for SystemImageBackup.xaml
    /// </summary>
    public partial class SystemImageBackup : UserControl
    {
        /// <summary>
        /// Context received from the view model's NetworkDriveSelectedRaise callback;
        /// OpenNetworkWnd sends the dialog work to it, so it must be set before the Network item is
        /// chosen.
        /// </summary>
        private SynchronizationContext _syncContext;
        public SystemImageBackup()
        {
            InitializeComponent();

            // The view model lives on the shared singleton, so it is created only once, and every
            // later construction of this control binds to the existing instance and its state.
            if (CCBackupViewModel.Instance.systemImageBackupVieModel == null)
            {
                // Built with the embedded location selection control's view model, which is
                // available here because InitializeComponent ran first.
                CCBackupViewModel.Instance.systemImageBackupVieModel = new DriveImageBackupVieModel(2, onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM);
            }
            DataContext = CCBackupViewModel.Instance.systemImageBackupVieModel;

            ((DriveImageBackupVieModel)DataContext).NetworkDriveSelectedRaise += DiskImageBackupUI_NetworkDriveSelectedRaise;
            ((DriveImageBackupVieModel)DataContext).NetworkDriveDetailsSeletedRaise += DiskImageBackupUI_NetworkDriveDetailsSeletedRaise;
        }

        /// <summary>
        /// Callback the view model raises to get credentials for a network drive; it returns the
        /// dialog's status, or false if creating or showing the window throws.
        /// </summary>
        private bool DiskImageBackupUI_NetworkDriveDetailsSeletedRaise(string sDriveLetter, string sUNCPat)
        {
            try
            {
                MapDriveAuthWindow NetDevicePasswordWindow = new MapDriveAuthWindow(sDriveLetter, sUNCPat, true);
                NetDevicePasswordWindow.Owner = Window.GetWindow(this);
                NetDevicePasswordWindow.Owner.IsEnabled = false;
                NetDevicePasswordWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                NetDevicePasswordWindow.ShowDialog();
                // ShowDialog blocks until the dialog closes, so status is read only after the user
                // has finished with it.
                return NetDevicePasswordWindow.status;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the context the view model passes in and reports true; OpenNetworkWnd later uses
        /// this stored context to run the picker dialog.
        /// </summary>
        private bool DiskImageBackupUI_NetworkDriveSelectedRaise(SynchronizationContext syncContext)
        {
            try
            {
                _syncContext = syncContext;
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Handles the Network combo choice: it sets LoadDrive and clears BackupPath, then opens
        /// the picker, so a new selection starts from an empty path.
        /// </summary>
        private void loadnetworkwindow()
        {
            ((DriveImageBackupVieModel)DataContext).LoadDrive = true;
            ((DriveImageBackupVieModel)DataContext).BackupPath = "";
            OpenNetworkWnd();
        }


        /// <summary>
        /// Opens the network window.
        /// </summary>
        private void OpenNetworkWnd()
        {
            try
            {
                // The window is created on the calling thread before the background hop and is
                // restricted to FolderSelectionType.NETWORK_DRIVES.
                TreeViewWindow treeViewWindow = new TreeViewWindow(LocalizationUtility.GetLocalizationString("HDR_SELECT_NW_CMP"), "", false, false, false, null, FolderSelectionType.NETWORK_DRIVES, true);
                treeViewWindow.Owner = Window.GetWindow(this);
                // The owner is disabled before the dialog shows, so the main window can't be used
                // while the picker is pending.
                treeViewWindow.Owner.IsEnabled = false;
                // Task.Run returns at once, so this method ends before the user picks anything;
                // Send runs the dialog on the stored context and blocks the worker thread until
                // the dialog and the result handling finish.
                Task.Run(() =>
                {
                    _syncContext.Send((x) =>
                    {
                        try
                        {
                            // A cancelled dialog (false) resets the combo to its first item,
                            // leaving Network unselected.
                            if (!treeViewWindow.ShowDialog().Value)
                            {
                                ((DriveImageBackupVieModel)DataContext).DriveSelectedItem = ((DriveImageBackupVieModel)DataContext).DriveComboBox[0];
                            }
                            else
                            {
                                ((DriveImageBackupVieModel)DataContext).IsMapDriveVerified = false;
                                // A mapped drive path takes priority over a tree selection; either
                                // one marks the drive verified and hides the no-drive label, and
                                // if neither is present the selection falls back to the first
                                // combo item, as on cancel.
                                if (!string.IsNullOrEmpty(treeViewWindow.NetworkMapDrivePath))
                                {
                                    ((DriveImageBackupVieModel)DataContext).DriveImageBackupTempPath = treeViewWindow.NetworkMapDrivePath;
                                    ((DriveImageBackupVieModel)DataContext).IsMapDriveVerified = true;
                                    ((DriveImageBackupVieModel)DataContext).ShowNoDriveFoundLabel = false;
                                }
                                else if ((treeViewWindow.CustomTree.SelectedTreeItem != null) && !string.IsNullOrEmpty(treeViewWindow.CustomTree.SelectedTreeItem.FullPath))
                                {
                                    ((DriveImageBackupVieModel)DataContext).DriveImageBackupTempPath = treeViewWindow.CustomTree.SelectedTreeItem.FullPath;
                                    ((DriveImageBackupVieModel)DataContext).IsMapDriveVerified = true;
                                    ((DriveImageBackupVieModel)DataContext).ShowNoDriveFoundLabel = false;
                                }
                                else
                                {
                                    ((DriveImageBackupVieModel)DataContext).DriveSelectedItem = ((DriveImageBackupVieModel)DataContext).DriveComboBox[0];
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

        /// <summary>
        /// Subscribing on show and unsubscribing on hide keeps each handler attached once per
        /// visible period, so repeated show/hide cycles do not stack duplicate handlers.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (IsVisible)
                {
                    ((DriveImageBackupVieModel)DataContext).ObjUtil.Write_UITrace("System Image backup Visible");

                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += ((DriveImageBackupVieModel)DataContext).ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += ((DriveImageBackupVieModel)DataContext).ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += ((DriveImageBackupVieModel)DataContext).ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += ((DriveImageBackupVieModel)DataContext).BackupLocationChanged;

                    // Sets the selection control's ServerType to DiskClone each time the panel
                    // becomes visible.
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ServerType = "DiskClone";
                }
                else
                {
                    // Removes the same four delegates; as method groups on the same DataContext
                    // instance, they match the ones added when the panel was shown.
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= ((DriveImageBackupVieModel)DataContext).ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= ((DriveImageBackupVieModel)DataContext).ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= ((DriveImageBackupVieModel)DataContext).ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= ((DriveImageBackupVieModel)DataContext).BackupLocationChanged;

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// event triggered after closing the combobox dropdown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                //if user selects the "network" item then to open a network wizard,
                if (((DriveImageBackupVieModel)DataContext).DriveSelectedItem.Equals("Network"))
                {
                    // Only the Network entry opens the picker; any other item is left as selected.
                    loadnetworkwindow();
                }

            }
            catch (Exception ex)
            {
                // Failures, including a null DriveSelectedItem, are logged through
                // ServerBackupViewModel's tracer rather than this control's view model.
                ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside SystemImageBackup.ComboBox_DropDownClosed" + ex.ToString());
            }
        }
        /// <summary>
        /// event triggered before opening the combobox dropdown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // AddDrivesToCmbbox is called each time the list opens, just before it is displayed.
            try
            {
                ((DriveImageBackupVieModel)DataContext).AddDrivesToCmbbox();
            }
            catch (Exception ex)
            {
                ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside SystemImageBackup.ComboBox_Drop" + ex.ToString());
            }
        }

        /// <summary>
        /// refresh button click event - resets the log grid columns to their minimum widths.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //headers are of type datagrid length. no need of pixel type defination for MinWidth
                logDataGrid.Columns[0].Width = logDataGrid.Columns[0].MinWidth;
                // Columns 0 to 2 are reset, so the grid needs at least three columns; otherwise
                // the index throws and the catch below takes it.
                logDataGrid.Columns[1].Width = logDataGrid.Columns[1].MinWidth;
                logDataGrid.Columns[2].Width = logDataGrid.Columns[2].MinWidth;
            }
            catch (Exception ex)
            {
               
            }
        }
    }
}
