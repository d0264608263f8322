/*
 * Code-behind for the system image backup panel, which shares one DriveImageBackupVieModel held on
 * CCBackupViewModel.Instance across instances of the control. The view model calls back into this
 * control through two events: one hands over a SynchronizationContext, the other asks for
 * credentials for a mapped network drive. Choosing the "Network" entry in the drive combo box
 * opens a browse dialog, which is sent through that stored context, and its result writes the
 * chosen path back into the view model. Handlers on the drive-selection panel's view model are
 * attached while the control is visible and detached when it is hidden.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using IDUserControlLib.ViewModels.BaseViewModels;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for SystemImageBackup.xaml
    /// </summary>
    public partial class SystemImageBackup : UserControl
    {
        /// <summary>
        /// Captured from the view model's NetworkDriveSelectedRaise event; OpenNetworkWnd needs it
        /// set before it runs, since the browse dialog is sent through it.
        /// </summary>
        SynchronizationContext _syncContext;
        public SystemImageBackup()
        {
            InitializeComponent();

            // The view model is created once and kept on the singleton, so later instances reuse
            // it; it is built from the drive-selection panel's view model, which only exists after
            // InitializeComponent.
            if (CCBackupViewModel.Instance.systemImageBackupVieModel == null)
            {
                CCBackupViewModel.Instance.systemImageBackupVieModel = new DriveImageBackupVieModel(2, onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM);
            }
            DataContext = CCBackupViewModel.Instance.systemImageBackupVieModel;
            (DataContext as DriveImageBackupVieModel).NetworkDriveSelectedRaise += DiskImageBackupUI_NetworkDriveSelectedRaise;
            (DataContext as DriveImageBackupVieModel).NetworkDriveDetailsSeletedRaise += DiskImageBackupUI_NetworkDriveDetailsSeletedRaise;
        }

        /// <summary>
        /// Shows the map-drive credentials dialog for the given drive letter and UNC path and
        /// returns its status to the view model; any exception, such as having no owning window,
        /// yields false.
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
            } catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only records the context for later use by OpenNetworkWnd and always reports success.
        /// </summary>
        private bool DiskImageBackupUI_NetworkDriveSelectedRaise(SynchronizationContext syncContext)
        {
            _syncContext = syncContext;

            return true;
        }

        /// <summary>
        /// Marks the view model as loading a drive and clears the earlier backup path before the
        /// network browse dialog opens.
        /// </summary>
        private void loadnetworkwindow()
        {
            (DataContext as DriveImageBackupVieModel).LoadDrive = true;
            (DataContext as DriveImageBackupVieModel).BackupPath = "";
            OpenNetworkWnd();
        }

        /// <summary>
        /// Builds the network tree window on the calling thread, then returns at once while a pool
        /// task pushes ShowDialog through _syncContext; Send blocks that task, not the caller,
        /// until the dialog closes and its result is applied.
        /// </summary>
        private void OpenNetworkWnd()
        {
            IDUserControlLib.TreeViewWindow LocalNetworkWindow;
            try
            {
                LocalNetworkWindow = new IDUserControlLib.TreeViewWindow(IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HDR_SELECT_NW_CMP"), "")
                {
                    Owner = Window.GetWindow(this)
                };
                LocalNetworkWindow.Owner.IsEnabled = false;

                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    _syncContext.Send(x =>
                    {
                        try
                        {
                            // A mapped drive path wins, else a selected tree item with a full
                            // path; either one marks the drive verified and hides the no-drive
                            // label. If neither is present, or the dialog is cancelled, the
                            // selection falls back to DriveComboBox[0], so picking "Network" and
                            // then cancelling returns the combo box to its first entry.
                            if (LocalNetworkWindow.ShowDialog().Value)
                            {
                                (DataContext as DriveImageBackupVieModel).IsMapDriveVerified = false;

                                if (!String.IsNullOrEmpty(LocalNetworkWindow.NetworkMapDrivePath))
                                {
                                    //Drive Map
                                    (DataContext as DriveImageBackupVieModel).DriveImageBackupTempPath = LocalNetworkWindow.NetworkMapDrivePath;
                                    (DataContext as DriveImageBackupVieModel).IsMapDriveVerified = true;
                                    (DataContext as DriveImageBackupVieModel).ShowNoDriveFoundLabel = false;

                                }
                                else if (LocalNetworkWindow.CustomTree.SelectedTreeItem != null && !String.IsNullOrEmpty(LocalNetworkWindow.CustomTree.SelectedTreeItem.FullPath))
                                {
                                    (DataContext as DriveImageBackupVieModel).DriveImageBackupTempPath = LocalNetworkWindow.CustomTree.SelectedTreeItem.FullPath;
                                    (DataContext as DriveImageBackupVieModel).IsMapDriveVerified = true;
                                    (DataContext as DriveImageBackupVieModel).ShowNoDriveFoundLabel = false;

                                }
                                else
                                {
                                    (DataContext as DriveImageBackupVieModel).DriveSelectedItem = (DataContext as DriveImageBackupVieModel).DriveComboBox[0];
                                }

                            }
                            else
                            {
                                (DataContext as DriveImageBackupVieModel).DriveSelectedItem = (DataContext as DriveImageBackupVieModel).DriveComboBox[0];
                            }
                        }
                        catch (Exception) { }
                    }, null);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Subscribes the view model's configuration handlers to the drive-selection panel while
        /// visible and removes the same four when hidden, so repeated show and hide cycles do not
        /// stack handlers; a failed cast or trace call skips the rest of the branch through the
        /// catch.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.IsVisible)
                {
                    (DataContext as CommonProperties).ObjUtil.Write_UITrace("System Image backup Visible");

                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += (DataContext as DriveImageBackupVieModel).ConfigureOnlineBackupControls;
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += (DataContext as DriveImageBackupVieModel).ConfigureBrivedorExpressBackupControls;
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += (DataContext as DriveImageBackupVieModel).ConfigureLocalCloudDriveControls;
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += (DataContext as DriveImageBackupVieModel).BackupLocationChanged;
                    // Tells the shared drive-selection view model which kind of backup it is
                    // serving, each time the panel is shown.
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ServerType = "DiskClone";
                }
                else
                {
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= (DataContext as DriveImageBackupVieModel).ConfigureOnlineBackupControls;
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= (DataContext as DriveImageBackupVieModel).ConfigureBrivedorExpressBackupControls;
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= (DataContext as DriveImageBackupVieModel).ConfigureLocalCloudDriveControls;
                    this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= (DataContext as DriveImageBackupVieModel).BackupLocationChanged;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts the network browse flow only when the selection equals "Network" once the
        /// drop-down closes; any other choice needs nothing here.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                if ((DataContext as DriveImageBackupVieModel).DriveSelectedItem.Equals("Network"))
                {
                    loadnetworkwindow();
                }
            }
            catch (Exception ex)
            {
                ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside SystemImageBackup.ComboBox_DropDownClosed" + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the view model to refill the drive entries every time the drop-down opens; failures
        /// are only traced.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                (DataContext as DriveImageBackupVieModel).AddDrivesToCmbbox();
            }
            catch (Exception ex)
            {
                ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside SystemImageBackup.ComboBox_Drop" + ex.ToString());
            }
        }

        /// <summary>
        /// Shrinks the first three log grid columns back to their minimum widths; if the grid has
        /// fewer columns, the index error ends the reset in the catch.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double _width = this.logDataGrid.ActualWidth;
                this.logDataGrid.Columns[0].Width = this.logDataGrid.Columns[0].MinWidth;
                this.logDataGrid.Columns[1].Width = this.logDataGrid.Columns[1].MinWidth;
                this.logDataGrid.Columns[2].Width = this.logDataGrid.Columns[2].MinWidth;
            }
            catch (Exception) { }
        }
    }
}
