/*
 * Lets the user choose where a drive image backup goes, including a network location. The control
 * binds to one DriveImageBackupVieModel kept on CCBackupViewModel, and that view model calls back
 * through two events: one hands over the synchronization context, the other asks for a network
 * drive's credentials. Choosing "Network" in the drive combo box clears the backup path and opens
 * a folder tree window; its result is written back to the view model, or the combo box returns to
 * its first item. While the control is visible, its view model listens to the location selection
 * view's events, and hiding the control removes those handlers.
 */
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using BriveDor.ViewModels.ServerBackup.HyperVBackup;
using BriveDor.ViewModels.ServerBackup.VMBackup;
using BriveDor.ViewModels.Schedule;
using BriveDor.Views.Windows;
using IDUserControlLib;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BriveDor.ViewModels;
using System.Threading;
using System.Threading.Tasks;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for DriveImageBackup.xaml
    /// </summary>
    public partial class DriveImageBackup : UserControl 
    {
        /// <summary>
        /// The network folder window is kept in a field so the callback posted in OpenNetworkWnd
        /// can read its results after ShowDialog returns.
        /// </summary>
        TreeViewWindow treeViewWindow = null;
        /// <summary>
        /// The view model sets this through NetworkDriveSelectedRaise, and OpenNetworkWnd shows the
        /// dialog through it, so it has to be set before "Network" is chosen.
        /// </summary>
        private SynchronizationContext _syncContext;
        public DriveImageBackup()
        {
            InitializeComponent();
            // The view model is created only once and kept on CCBackupViewModel.Instance, so a
            // later instance of this control binds to the same state. The selection view's view
            // model is passed in so both share the backup location choice.
            if (CCBackupViewModel.Instance.driveImageBackupVieModel == null)
            {
                CCBackupViewModel.Instance.driveImageBackupVieModel = new ViewModels.ServerBackup.Clone_Computer_Backup.DriveImageBackupVieModel(1,this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM);
            }
            this.DataContext = CCBackupViewModel.Instance.driveImageBackupVieModel;
            (this.DataContext as DriveImageBackupVieModel).NetworkDriveSelectedRaise += new DriveImageBackupVieModel.NetworkDriveSeleted(DiskImageBackupUI_NetworkDriveSelectedRaise);
            (this.DataContext as DriveImageBackupVieModel).NetworkDriveDetailsSeletedRaise += new DriveImageBackupVieModel.NetworkDriveDetailsSeleted(DiskImageBackupUI_NetworkDriveDetailsSeletedRaise);
        }

        /// <summary>
        /// Asks for the credentials of a network drive (drive letter and UNC path) in a modal
        /// window and returns the window's status; returns false when anything throws.
        /// </summary>
        bool DiskImageBackupUI_NetworkDriveDetailsSeletedRaise(string sDriveLetter, string sUNCPat)
        {
            try
            {
                MapDriveAuthWindow authPopup = new MapDriveAuthWindow(sDriveLetter, sUNCPat, true);
                authPopup.Owner = Window.GetWindow(this);
                // Without an owner window the dialog is not shown, and the window's status is
                // returned as it was when created.
                if (authPopup.Owner != null)
                {
                    authPopup.Owner.IsEnabled = false;
                    authPopup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    authPopup.ShowDialog();
                }
                return authPopup.status;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only stores the context passed by the view model for later use by OpenNetworkWnd, then
        /// returns true.
        /// </summary>
        bool DiskImageBackupUI_NetworkDriveSelectedRaise(SynchronizationContext syncContext)
        {
            try
            {
                this._syncContext = syncContext;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs when "Network" is picked. LoadDrive is set and the backup path emptied before the
        /// folder window opens, so no earlier path stays behind.
        /// </summary>
        void loadnetworkwindow()
        {
            try
            {
                    (this.DataContext as DriveImageBackupVieModel).LoadDrive = true;

                    (this.DataContext as DriveImageBackupVieModel).BackupPath = "";
                   OpenNetworkWnd();
            }
            catch (Exception )
            {
            }
        }
        
        private void OpenNetworkWnd()
        {
            try
            {
                // Opens a folder tree window in map-network mode, titled with the localized
                // HDR_SELECT_NW_CMP string.
                treeViewWindow = new TreeViewWindow(LocalizationUtility.GetLocalizationString("HDR_SELECT_NW_CMP"), "", false, false, false, (DirectoryNodeViewModel)null, FolderSelectionType.MapNetwork, true, (List<string>)null, FileSelectionType.All, true, "");
                treeViewWindow.Owner = Window.GetWindow(this);
                treeViewWindow.Owner.IsEnabled = false;
                // Task.Run lets this method and the combo box handler return at once. Send then
                // runs the modal dialog and the result handling on the context's thread, blocking
                // the worker until the dialog closes.
                Task.Run(() =>
                {
                    _syncContext.Send(x =>
                    {
                        try
                        {
                            // If the window is cancelled or closed, the combo box goes back to its
                            // first item, DriveComboBox[0].
                            if (!treeViewWindow.ShowDialog().Value)
                            {
                                (this.DataContext as DriveImageBackupVieModel).DriveSelectedItem = (this.DataContext as DriveImageBackupVieModel).DriveComboBox[0];
                                return;
                            }
                            (this.DataContext as DriveImageBackupVieModel).IsMapDriveVerified = false;
                            // A mapped drive path from the window wins over the tree selection:
                            // when both are set, the mapped path becomes DriveImageBackupTempPath.
                            if (!string.IsNullOrEmpty(treeViewWindow.NetworkMapDrivePath))
                            {
                                (this.DataContext as DriveImageBackupVieModel).DriveImageBackupTempPath = treeViewWindow.NetworkMapDrivePath;
                                (this.DataContext as DriveImageBackupVieModel).IsMapDriveVerified = true;
                            }
                            else
                            {
                                // With neither a mapped path nor a selected item that has a full
                                // path, the combo box returns to its first item.
                                if (treeViewWindow.CustomTree.SelectedTreeItem != null && !string.IsNullOrEmpty(treeViewWindow.CustomTree.SelectedTreeItem.FullPath))
                                {
                                    (this.DataContext as DriveImageBackupVieModel).DriveImageBackupTempPath = treeViewWindow.CustomTree.SelectedTreeItem.FullPath;
                                    (this.DataContext as DriveImageBackupVieModel).IsMapDriveVerified = true;
                                }
                                else
                                {
                                    (this.DataContext as DriveImageBackupVieModel).DriveSelectedItem = (this.DataContext as DriveImageBackupVieModel).DriveComboBox[0];
                                }
                            }

                        }
                        catch (Exception)
                        {
                        }

                    }, null);
                });

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the first four log grid columns to their minimum widths; any error, such as the
        /// grid having fewer than four columns, is ignored.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var totWidth = logDataGrid.ActualWidth;
                logDataGrid.Columns[0].Width = logDataGrid.Columns[0].MinWidth;
                logDataGrid.Columns[1].Width = logDataGrid.Columns[1].MinWidth;
                logDataGrid.Columns[2].Width = logDataGrid.Columns[2].MinWidth;
                logDataGrid.Columns[3].Width = logDataGrid.Columns[3].MinWidth;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Handlers are added each time the control shows and removed each time it hides. The view
        /// model therefore acts on the shared selection view's Online, Express and local checks and
        /// location changes only while this screen is visible, and showing it again does not stack
        /// them.
        /// </summary>
        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)

        {
            try
            {
                if (this.IsVisible)
                {
                    (this.DataContext as DriveImageBackupVieModel).ObjUtil.Write_UITrace("Drive Image backup Visible");

                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += (this.DataContext as DriveImageBackupVieModel).ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += (this.DataContext as DriveImageBackupVieModel).ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += (this.DataContext as DriveImageBackupVieModel).ConfigureLocalCloudDriveControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += (this.DataContext as DriveImageBackupVieModel).BackupLocationChanged;
                    // Tells the shared selection view which kind of backup screen is using it.
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ServerType = "DiskClone";

                }
                else
                {
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= (this.DataContext as DriveImageBackupVieModel).ConfigureOnlineBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= (this.DataContext as DriveImageBackupVieModel).ConfigureBrivedorExpressBackupControls;
                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= (this.DataContext as DriveImageBackupVieModel).ConfigureLocalCloudDriveControls;

                    onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged -= (this.DataContext as DriveImageBackupVieModel).BackupLocationChanged;
                }
            }
            catch (Exception)
            {
            }
        }

       /// <summary>
       /// Opens the network window only when the chosen item is the "Network" entry; errors are
       /// written to the UI trace.
       /// </summary>
       private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                if ((this.DataContext as DriveImageBackupVieModel).DriveSelectedItem.Equals("Network"))
                {
                    loadnetworkwindow();                
                }
            }
            catch (Exception ex)
            {
                ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside DriveImageBackup.ComboBox_DropDownClosed" + ex.ToString());
            }
        }

       /// <summary>
       /// The view model rebuilds the drive list each time the drop-down opens.
       /// </summary>
       private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                (this.DataContext as DriveImageBackupVieModel).AddDrivesToCmbbox();
            }
            catch (Exception ex)
            {
                ServerBackupViewModel.Instance.ObjUtil.Write_UITrace("Exception inside DriveImageBackup.ComboBox_Drop" + ex.ToString());
            }
           
        }
    }
}
