/*
 * Hosts the Hyper-V backup view on the view model read from HyperVControlViewModel.Instance. The
 * constructor makes that view model the DataContext and routes the drive selection control's
 * online, express, local and location events into it. When the progress tab is showing, it also
 * restores the earlier target choice. The view model talks back through two events: one gives it
 * to the tree as its model, the other hides or shows the left columns. Loaded reattaches three of
 * the drive handlers, and the rest of the code toggles the VM search box and keeps tree columns
 * above minimum widths.
 */
using BriveDor.Models;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.Views.UserControls.Tab_Popup.CommonControls;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;
using BriveDor.Views.UserControls;
using System.Windows.Controls.Primitives;
using TreeControls.Tree;
using TreeControls;


namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    /// <summary>
    /// Interaction logic for HypervBackup.xaml
    /// </summary>
    public partial class HypervBackup : UserControl
    {
        private HyperVBackupViewModel viewModel;

        public HypervBackup()
        {
            InitializeComponent();
            // The view model is not created here but read from the shared instance, so the
            // selection restore below works from whatever target choice and progress tab state it
            // already holds.
            viewModel = HyperVControlViewModel.Instance.HyperVBackupVM;
            this.DataContext = viewModel;

            viewModel.AddChildrenToTreeView += SubscribeTreeEvent;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += this.viewModel.ConfigureOnlineCloudDriveBackupControls;
            // Online is the default choice. At this point only OnlineCloudDriveChecked has been
            // subscribed; the Express and Local handlers are added after it.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += this.viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += this.viewModel.ConfigureLocalCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += this.viewModel.ConfigureBackupLocation;

            // The job's result, which brings the columns back, arrives on the service connection's thread.
            viewModel.ChangeLeftGridSize += collapse => this.Dispatcher.BeginInvoke(new Action(() => SSViewModel_ChangeLeftGridSize(collapse)));
            // Restores the target from the saved CurrentOnlineLocalCloudDriveSelection string:
            // "Express" picks express and "Local" picks local. Any other value, for example
            // "Online", falls to the online choice.
            if (HyperVControlViewModel.Instance.HyperVBackupVM.IsProgressTabVisible && HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM != null)
            {
                if (HyperVControlViewModel.Instance.HyperVBackupVM.CurrentOnlineLocalCloudDriveSelection.Equals("Express"))
                {
                    HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM.IsBrivedorExpressCloudBackup = true;
                }
                else if (HyperVControlViewModel.Instance.HyperVBackupVM.CurrentOnlineLocalCloudDriveSelection.Equals("Local"))
                {
                    HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM.IsLocalCloudBackup = true;
                }
                else
                {
                    HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
                }
            }
            // Passing true for handledEventsToo makes ColumnHeader_DragDelta run even after the
            // column header's own thumb handling has marked DragDelta handled; a plain event
            // subscription would never see those drags.
            this._tree1.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ColumnHeader_DragDelta), true);
            this.Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// True collapses grid columns 1 and 2 to zero width, and false restores them to 243 and 20
        /// pixels. If the grid has fewer than three columns, the index throws and the exception is
        /// only logged.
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

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= this.viewModel.ConfigureOnlineCloudDriveBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= this.viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= this.viewModel.ConfigureLocalCloudDriveControls;
        }

        /// <summary>
        /// Attaches again the three target handlers after an unload; removing them first keeps
        /// each attached once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first makes the adds below leave each handler attached once. A removal of a
            // handler that isn't attached does nothing. BackupLocationChanged is neither removed
            // nor re-added here, so it keeps its subscription from the constructor.
            UserControl_Unloaded(sender, e);
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += this.viewModel.ConfigureOnlineCloudDriveBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += this.viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += this.viewModel.ConfigureLocalCloudDriveControls;
        }

        private void SubscribeTreeEvent()
        {
            // Each time the view model raises AddChildrenToTreeView, the tree's Model is assigned
            // to it again.
            _tree1.Model = viewModel;
        }

        /// <summary>
        /// Search button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VMSearchCollapsedButton_Click(object sender, RoutedEventArgs e)
        {
            VMSearchCollapsedButton.Visibility = Visibility.Collapsed;
            VMSearchExpandedBorder.Visibility = Visibility.Visible;

            // Focus is queued on the dispatcher so it runs after the visibility change has been
            // processed. An element that is still collapsed can't take keyboard focus.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                VMSearchTextBox.Focus();
                Keyboard.Focus(VMSearchTextBox);
            }));
        }

        /// <summary>
        /// Textbox Lost Focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VMSearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The box collapses back to the button only when it loses focus with empty text. The
            // search command then runs with a null parameter, if the command is set.
            if (string.IsNullOrEmpty(VMSearchTextBox.Text))
            {
                VMSearchExpandedBorder.Visibility = Visibility.Collapsed;
                VMSearchCollapsedButton.Visibility = Visibility.Visible;
                viewModel.HyperVSearchCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Search textbox Text Changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VMSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This only expands the box, for example when text arrives while it is collapsed.
            // Empty text does not collapse it here; that happens on focus loss.
            if (!string.IsNullOrEmpty(VMSearchTextBox.Text))
            {
                VMSearchExpandedBorder.Visibility = Visibility.Visible;
                VMSearchCollapsedButton.Visibility = Visibility.Collapsed;
            }
        }

        private void ColumnHeader_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb t = e.OriginalSource as Thumb;
            if (t != null)
            {
                GridViewColumnHeader gvch = t.TemplatedParent as GridViewColumnHeader;
                if (gvch != null && gvch.Column != null)
                {
                    double min;
                    // The minimum width comes from the header's CommandParameter: "name" 150,
                    // "state" and "size" 80, anything else or a non-string 60. Dragging the name
                    // column to 120 snaps it back to 150.
                    if (gvch.CommandParameter as string == "name")
                        min = 150;
                    else if (gvch.CommandParameter as string == "state")
                        min = 80;
                    else if (gvch.CommandParameter as string == "size")
                        min = 80;
                    else
                        min = 60;
                    if (gvch.Column.Width < min)
                    {
                        gvch.Column.Width = min;
                    }
                }
            }
        }
    }
}
