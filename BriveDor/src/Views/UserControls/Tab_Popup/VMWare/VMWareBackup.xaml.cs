/*
 * Code-behind for a WPF VMware backup view that is bound to a view model taken from the
 * VMWareViewModel singleton. The constructor connects the view model's events to local handlers
 * and connects the embedded drive-selection control's events to view-model methods. When a
 * progress tab is visible, it then restores the saved backup destination. Loaded re-attaches the
 * same handlers after first removing them, and Unloaded removes the tree, grid and check-box
 * handlers along with the TCP message handlers. The remaining handlers toggle a help popup, swap a
 * collapsed search button for a search box, and resize grid columns and list headers.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    using IDComponent.Utility;
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using TreeControls.Tree;

    /// <summary>
    /// Interaction logic for VMWareBackup.xaml
    /// </summary>
    public partial class VMWareBackup : UserControl
    {
        /// <summary>
        /// Shared VMwareBackupVM instance; the same object is also handed to the tree control as
        /// its Model.
        /// </summary>
        private VMwareBackupViewModel viewModel;
        private int width;
        private bool eventsub;

        public VMWareBackup()
        {
            this.InitializeComponent();
            this.viewModel = VMWareViewModel.Instance.VMwareBackupVM;
            this.DataContext = this.viewModel;
            // Subscribing here as well as in Loaded still leaves one handler, because Loaded
            // removes the handler before adding it again.
            this.viewModel.AddChildrenToTreeView += this.SubscribeTreeEvent;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += this.viewModel.ConfigureOnlinebackupControls;
            // Online backup is the default; the block below can replace it with the destination
            // saved for a backup in progress.
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;

            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += this.viewModel.ConfigureLocalCloudbackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += this.viewModel.ConfigureBackupLocation;

            this.viewModel.ChangeLeftGridSize += this.SSViewModel_ChangeLeftGridSize;
            this.Loaded += this.VMWareBackup_Loaded;
            // "Express" and "Local" map to their own flags, and any other saved value falls back
            // to online backup.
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

            // Runs after the restore, so the express option is hidden whichever destination was
            // restored.
            this.viewModel.OnlineLocalCloudDriveSelectionVM.IsExpressOptionVisible = false;
        }

        /// <summary>
        /// True collapses the left panel by setting columns 1 and 2 to zero width; false restores
        /// them to 243 and 20 pixels. Errors such as indexing a grid with fewer than three columns
        /// are logged through ObjUtil instead of thrown.
        /// </summary>
        private void SSViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    this.BackupGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                    this.BackupGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(0);
                }
                else
                {
                    this.BackupGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(243);
                    this.BackupGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(20);
                }
            }
            catch (Exception e1)
            {
                this.viewModel.ObjUtil.Write_UITrace("Exception inside SSViewModel_ChangeLeftGridSize" + e1.ToString());
            }
        }

        /// <summary>
        /// The view models are singletons that outlive this control, so handlers left attached
        /// would keep the control reachable and keep calling into it after it leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            BriveDor.ViewModels.TCP.TCPClientOperations.Instance.AdvanceBackupCommandMessageReceived -= VMWareViewModel.Instance.Instance_MessageReceived;
            IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived -= VMWareViewModel.Instance.Instance_MessageReceived;

            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= this.viewModel.ConfigureOnlinebackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= this.viewModel.ConfigureLocalCloudbackupControls;
            this.viewModel.AddChildrenToTreeView -= this.SubscribeTreeEvent;
            this.viewModel.ChangeLeftGridSize -= this.SSViewModel_ChangeLeftGridSize;
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription, whether the
        /// constructor has just added it or Unloaded has removed it. A plain += would make the
        /// handlers fire twice after every reload.
        /// </summary>
        private void VMWareBackup_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.viewModel.AddChildrenToTreeView -= this.SubscribeTreeEvent;
            this.viewModel.AddChildrenToTreeView += this.SubscribeTreeEvent;
            this.viewModel.ChangeLeftGridSize -= this.SSViewModel_ChangeLeftGridSize;
            this.viewModel.ChangeLeftGridSize += this.SSViewModel_ChangeLeftGridSize;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= this.viewModel.ConfigureOnlinebackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += this.viewModel.ConfigureOnlinebackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= this.viewModel.ConfigureLocalCloudbackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += this.viewModel.ConfigureLocalCloudbackupControls;
        }

        /// <summary>
        /// Toggles the help popup; any exception is swallowed so the click has no other effect.
        /// </summary>
        private void OnHelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!this.popup.IsOpen)
                {
                    this.popup.IsOpen = true;
                }
                else
                {
                    this.popup.IsOpen = false;
                }
            }
            catch
            {
            }
        }

        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                this.popup.IsOpen = false;
            }
            catch
            {
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                Util.OpenHelpUrl(e.Uri.AbsoluteUri);
                // Closing the popup after the link opens keeps it from staying over the view.
                this.popup.IsOpen = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when the view model raises AddChildrenToTreeView.
        /// </summary>
        private void SubscribeTreeEvent()
        {
            _tree1.Model = this.viewModel;
        }

        private void VMSearchCollapsedButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.VMSearchCollapsedButton.Visibility = System.Windows.Visibility.Hidden;
            this.VMSearchExpandedBorder.Visibility = System.Windows.Visibility.Visible;
            // Focus is deferred through the dispatcher because the border has only just become
            // visible, and the text box may not take focus until layout has run.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.VMSearchTextBox.Focus();
                Keyboard.Focus(this.VMSearchTextBox);
            }));
        }

        private void VMSearchTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only an empty box collapses back to the button; the search command then runs again
            // with a null parameter.
            if (string.IsNullOrEmpty(this.VMSearchTextBox.Text))
            {
                this.VMSearchExpandedBorder.Visibility = System.Windows.Visibility.Hidden;
                this.VMSearchCollapsedButton.Visibility = System.Windows.Visibility.Visible;
                this.viewModel.VMWareSearchCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Walks up from the dragged gripper to its GridViewColumnHeader and sets the column width
        /// to the current width plus the drag offset. For example, with ActualWidth 120 and
        /// MinWidth 100, a change of -30 gives 90, so the drag is marked handled and ignored, while
        /// -15 sets the width to 105.
        /// </summary>
        private void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DependencyObject dependencyObject = sender as DependencyObject;
            try
            {
                do
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
                while (dependencyObject != null && dependencyObject.GetType() != typeof(System.Windows.Controls.GridViewColumnHeader));
                if (dependencyObject == null)
                {
                    return;
                }

                System.Windows.Controls.GridViewColumnHeader header = dependencyObject as System.Windows.Controls.GridViewColumnHeader;
                if (header == null || header.Column == null)
                {
                    return;
                }

                if (header.ActualWidth + e.HorizontalChange < header.MinWidth)
                {
                    // send handled event
                    e.Handled = true;
                    return;
                }

                // Handled is set so the header's default resize logic doesn't also apply the drag.
                header.Column.Width = header.ActualWidth + e.HorizontalChange;
                // send handled event
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
