/*
 * Binds the VMware backup screen to the VMwareBackupViewModel held by VMWareViewModel.Instance.
 * The constructor connects the cloud-drive selection control's events to that view model and
 * restores the stored destination choice when the progress tab is visible. It also listens for the
 * view model's requests to set the tree model and to collapse the left columns. Unloading detaches
 * the TCP message handlers and two of the selection handlers. The remaining handlers run the help
 * popup and a search box that expands from a button and collapses again when left empty.
 */
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using IDComponent.Utility.GenaralUtilities;
using BriveDor.Localization;
using BriveDor.UserControls.ListView11;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Exchange;
using BriveDor.ViewModels.ServerBackup.HyperV;
using BriveDor.ViewModels.ServerBackup.Oracle;
using BriveDor.ViewModels.ServerBackup.Sharepoint;
using BriveDor.ViewModels.ServerBackup.SystemState;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.TCP;
using BriveDor.Views.UserControls.Tab_Popup.CommonControls;
using BriveDor.Views.UserControls.Tab_Popup.BrivedorGoogleDrive;
using BriveDor.Views.UserControls.Tab_Popup.ServerBackup;
using Newtonsoft.Json;
using Sync.ViewModels.TCP;
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    /// <summary>
    /// Interaction logic for VMWareBackup.xaml
    /// </summary>
    public partial class VMWareBackup : UserControl
    {
        #region "Private Variables"

        /// <summary>
        /// Taken from VMWareViewModel.Instance.VMwareBackupVM in the constructor and also used as
        /// the DataContext.
        /// </summary>
        VMwareBackupViewModel viewModel;
        int width;
        bool eventsub;
        #endregion

        #region "Constructor"
        public VMWareBackup()
        {
            InitializeComponent();
            ////BindEvent
            viewModel = VMWareViewModel.Instance.VMwareBackupVM;
            this.DataContext = viewModel;
            // The tree's Model is assigned only when the view model raises AddChildrenToTreeView,
            // not during construction.
            viewModel.AddChildrenToTreeView += SubscribeTreeEvent;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += viewModel.ConfigureOnlinebackupControls;
            // Online backup is selected after the OnlineCloudDriveChecked handler is attached but
            // before the other two, so any event this raises can reach only that handler.
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += viewModel.ConfigureLocalCloudbackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += viewModel.ConfigureBackupLocation;
            viewModel.ChangeLeftGridSize += SSViewModel_ChangeLeftGridSize;
            // When the progress tab is visible, the stored selection string overrides the default:
            // "Express" and "Local" select those destinations, and any other value selects online.
            // These writes go to the view model's own OnlineLocalCloudDriveSelectionVM, which the
            // null check guards.
            if (VMWareViewModel.Instance.VMwareBackupVM.IsProgressTabVisible && VMWareViewModel.Instance.VMwareBackupVM.OnlineLocalCloudDriveSelectionVM != null)
            {
                if (VMWareViewModel.Instance.VMwareBackupVM.CurrentOnlineLocalCloudDriveSelection.Equals("Express"))
                {
                    VMWareViewModel.Instance.VMwareBackupVM.OnlineLocalCloudDriveSelectionVM.IsBrivedorExpressCloudBackup = true;
                }
                else if (VMWareViewModel.Instance.VMwareBackupVM.CurrentOnlineLocalCloudDriveSelection.Equals("Local"))
                {
                    VMWareViewModel.Instance.VMwareBackupVM.OnlineLocalCloudDriveSelectionVM.IsLocalCloudBackup = true;
                }
                else
                {
                    VMWareViewModel.Instance.VMwareBackupVM.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;

                }
            }
            // Hides the Express option every time, even when the block above has just set
            // IsBrivedorExpressCloudBackup.
            this.viewModel.OnlineLocalCloudDriveSelectionVM.IsExpressOptionVisible = false;
        }

        /// <summary>
        /// When obj is true, columns 1 and 2 collapse to zero width and the rest of the grid takes
        /// their space; when false, their widths return to 243 and 20 units. The grid needs at
        /// least three column definitions, or the index throws and the exception is written to the
        /// UI trace.
        /// </summary>
        private void SSViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    BackupGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    BackupGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    BackupGrid.ColumnDefinitions[1].Width = new GridLength(243);
                    BackupGrid.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception ex)
            {
                viewModel.ObjUtil.Write_UITrace("Exception inside SSViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }

        #endregion
        #region "userControl Event"
        /// <summary>
        /// UserControl_Unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the VMWareViewModel message handler from both TCP sources, so messages stop
            // reaching it once this control is unloaded.
            TCPClientOperations.Instance.AdvanceBackupCommandMessageReceived -= VMWareViewModel.Instance.Instance_MessageReceived;
            TCPClientWrapper.Instance.MessageReceived -= VMWareViewModel.Instance.Instance_MessageReceived;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= viewModel.ConfigureOnlinebackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= viewModel.ConfigureLocalCloudbackupControls;
        }
        /// <summary>
        /// OnHelpButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles the help popup: one click opens it and the next closes it.
                if (!popup.IsOpen)
                {
                    popup.IsOpen = true;
                }
                else
                {
                    popup.IsOpen = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Moving the pointer off the popup closes it, separately from the toggle button.
        /// </summary>
        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                popup.IsOpen = false;
            }
            catch { }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the link through Util.OpenHelpUrl and not through WPF navigation, then
                // closes the popup; if opening throws, the popup stays open.
                Util.OpenHelpUrl(e.Uri.AbsoluteUri);
                popup.IsOpen = false;
            }
            catch { }
        }
        #endregion

        #region "Custom Event"
        private void SubscribeTreeEvent()
        {
            // Runs each time the view model raises AddChildrenToTreeView and sets the view model
            // again as the tree's model.
            this._tree1.Model = viewModel;
        }

        private void VMSearchCollapsedButton_Click(object sender, RoutedEventArgs e)
        {
            this.VMSearchCollapsedButton.Visibility = Visibility.Hidden;
            this.VMSearchExpandedBorder.Visibility = System.Windows.Visibility.Visible;
            // Focus is deferred through BeginInvoke so it runs after this handler returns and the
            // border is visible, because WPF does not give keyboard focus to a hidden element.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.VMSearchTextBox.Focus();
                Keyboard.Focus(this.VMSearchTextBox);
            }));
        }

        private void VMSearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The box collapses back to the button only when its text is empty, and
            // VMWareSearchCommand then runs with a null parameter if the command exists. Non-empty
            // text keeps the box open.
            if (string.IsNullOrEmpty(this.VMSearchTextBox.Text))
            {
                this.VMSearchExpandedBorder.Visibility = System.Windows.Visibility.Hidden;
                this.VMSearchCollapsedButton.Visibility = System.Windows.Visibility.Visible;
                this.viewModel.VMWareSearchCommand?.Execute(null);
            }

        }       
        #endregion
    }
}
