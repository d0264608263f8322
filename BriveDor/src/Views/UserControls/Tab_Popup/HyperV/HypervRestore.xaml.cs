/*
 * Code-behind for a Hyper-V restore view that shows a restore tree (_tree2) in a four-column grid,
 * next to a device combo box that can be searched. The view model comes from a shared HyperV
 * control instance; it becomes the DataContext and, on load, the tree model. The view model raises
 * column-width, reset and tree-load-complete events, which this control handles to widen the name
 * column as deeper levels expand and to put focus back after a load. The fields lvl, maxlvl and
 * maxlvlp carry expansion depth between those handlers. Column resizing, shift-range checking,
 * drag detection and a debounced combo filter are also handled here.
 */
using IDComponent.Utility;
using BriveDor.ViewModels;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.ViewModels.Utility;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TreeControls.Tree;
using static BriveDor.ViewModels.ServerBackup.Hyperv.HyperVRestoreViewModel;

namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    /// <summary>
    /// Interaction logic for HypervRestore.xaml
    /// </summary>
    public partial class HypervRestore : UserControl
    {
        /// <summary>
        /// Shared view model instance; the event subscriptions made in UserControl_Loaded hang off
        /// it, so they outlive this control's visual lifetime.
        /// </summary>
        HyperVRestoreViewModel _viewModel;
        /// <summary>
        /// The tree's GridView, captured once in the constructor; column indexes 0 to 3 are read as
        /// name, size, modification and version throughout.
        /// </summary>
        GridView gView;
        WatcherSystem Drivewatcher;
        IDComponent.Utility.Util objUtil;
        /// <summary>
        /// Level of the node currently being handled; NameCloumnAdjust reads it, so callers set it
        /// before calling.
        /// </summary>
        int lvl;
        /// <summary>
        /// Peak level the name column has been sized for; -1 after a reset, and decremented in
        /// NameCloumnAdjust when a node at a shallower level is collapsed.
        /// </summary>
        int maxlvlp;
        /// <summary>
        /// Deepest level already handled since the last reset; callers only adjust the name column
        /// for a node whose level is above this, and -1 lets any level through.
        /// </summary>
        int maxlvl = -1;
        /// <summary>
        /// Divisor of BusyIndiactor's width that gives the name column's base width;
        /// TreeListView_SizeChanged switches it between 5 and 3.
        /// </summary>
        double sizefactor = 5;
        /// <summary>
        /// Set when a drag starts in _tree1_MouseMove and cleared in _tree1_MouseLeave once a
        /// selected node is handed to the drive watcher; while set, further drags are ignored.
        /// </summary>
        private bool bIsDragDropRestore;
        /// <summary>
        /// Debounce timer for the combo search box: each keystroke restarts it, so ApplyFilter runs
        /// once typing pauses for 150 ms.
        /// </summary>
        private DispatcherTimer _searchTimer;
        private TextBox _currentSearchBox;
        /// <summary>
        /// Item and node recorded on a Right-arrow key, refocused once the view model reports that
        /// the tree load has finished.
        /// </summary>
        private TreeListItem focusPendingItem;
        private TreeNode focusPendingNode;
        /// <summary>
        /// True while the left button went down on a scrollbar, so a thumb drag is not mistaken for
        /// a drag of a tree item.
        /// </summary>
        private bool isClickOnScrollbar = false;

        /// <summary>
        /// Window-relative point where the left button last went down outside a scrollbar;
        /// MouseMove measures drag distance from here.
        /// </summary>
        Point StartPosition = new Point(0, 0);

        public HypervRestore()
        {
            this.InitializeComponent();
            _searchTimer = new DispatcherTimer();
            _searchTimer.Interval = TimeSpan.FromMilliseconds(150);

            // The tick stops the timer before filtering, so the timer acts as one-shot and fires
            // only once per pause in typing.
            _searchTimer.Tick += (s, e) =>
            {
                _searchTimer.Stop();
                ApplyFilter(_currentSearchBox);
            };
            // Must run after InitializeComponent, because _tree2 is created by the XAML.
            this.gView = this._tree2.View as GridView;
            Client.Utility.GlobalOperation envConfig = new Client.Utility.GlobalOperation();
            // Logger used by every catch block below to write UI trace messages.
            objUtil = new IDComponent.Utility.Util(envConfig.sLogPath, envConfig.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
            _viewModel = HyperVControlViewModel.Instance.HyperVRestoreVM;
            this.DataContext = _viewModel;
        }

        private void Online_Restore_Checked(object sender, RoutedEventArgs e)
        {
            // The pattern match also guards against a DataContext that is not the Hyper-V restore
            // view model.
            if (this.DataContext is HyperVRestoreViewModel hypervVM)
            {
                // Skip while the view model is still initializing, so the restore list refresh is not re-entered.
                if (hypervVM.IsInitializing)
                {
                    return;
                }

                // Runs the cloud restore command only when it can execute; nothing else happens
                // when it cannot.
                if (hypervVM.CloudRestoreCommand.CanExecute(null))
                {
                    hypervVM.CloudRestoreCommand.Execute(null);
                    Console.WriteLine(hypervVM.StreamingRestoreMachineList);
                }
            }
        }
        /// <summary>
        /// Handler for the view model's GridViewReset event: it clears the shift-range anchor and
        /// the depth tracking, so the next expansion starts from level -1, and then re-lays out the
        /// columns.
        /// </summary>
        private void RestoreOnlineMainPage_GridViewReset()
        {
            _tree2.LastCheckedNode = null;
            maxlvl = -1;
            maxlvlp = -1;
            // Before layout ActualWidth is 0, so a fixed 200 is used; otherwise the name column
            // takes 40% of the width, e.g. 1000 / 2.5 = 400.
            if (BusyIndiactor.ActualWidth > 0)
            {
                gView.Columns[0].Width = BusyIndiactor.ActualWidth / 2.5;
            }
            else
            {
                gView.Columns[0].Width = 200;
            }

            // Column 3 takes whatever the tree width leaves after the first three columns, minus
            // 8; e.g. tree 1000, columns 400, 150 and 120 give 322.
            gView.Columns[3].Width = _tree2.ActualWidth - gView.Columns[0].Width - gView.Columns[1].Width - gView.Columns[2].Width - 8;
        }

        #region events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The model is only assigned when it is null, so a reload after
            // ViewModel_PropertyChanged cleared it picks up the view model again.
            if (_tree2.Model == null)
            {
                _tree2.Model = _viewModel;
            }

            // Each subscription is removed before it is added, because Loaded can fire again when
            // the control re-enters the visual tree, and a double subscription would run every
            // handler twice.
            this._viewModel.GridViewColumnWidth -= new HyperVRestoreViewModel.GridViewColumnWidthHandler(RestoreOnlineMainPage_GridViewColumnWidth);
            this._viewModel.GridViewColumnWidth += new HyperVRestoreViewModel.GridViewColumnWidthHandler(RestoreOnlineMainPage_GridViewColumnWidth);

            this._viewModel.GridViewReset -= new HyperVRestoreViewModel.GridViewResetHandler(RestoreOnlineMainPage_GridViewReset);
            this._viewModel.GridViewReset += new HyperVRestoreViewModel.GridViewResetHandler(RestoreOnlineMainPage_GridViewReset);

            this._viewModel.IsRestoreTreeLoadCompleted -= new HyperVRestoreViewModel.IsRestoreTreeLoadComplete(RestoreOnlineMainPage_IsRestoreTreeLoadCompleted);
            this._viewModel.IsRestoreTreeLoadCompleted += new HyperVRestoreViewModel.IsRestoreTreeLoadComplete(RestoreOnlineMainPage_IsRestoreTreeLoadCompleted);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clearing the model on a switch of restore source drops the old tree;
            // UserControl_Loaded sets it back on the next load.
            if (e.PropertyName == "IsRestoreFromCloud")
            {
                _tree2.Model = null;
            }
        }

        private void CheckBox_Click_ForSelection(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox's Tag carries the row's item, so clicking a checkbox also selects
                // its row.
                _tree2.SelectedItem = (sender as CheckBox).Tag;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.CheckBox_Click_ForSelection: " + ex.ToString());
            }
        }

        private void TreeListItem_KeyUp(object sender, KeyEventArgs e)
        {

            try
            {
                // Space with Shift down checks or unchecks every node between the last checked
                // node and this one, using this node's current check state; any Space press then
                // makes this node the new anchor.
                if (e.Key == Key.Space)
                {
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        TreeNode node = (sender as TreeListItem).Node;
                        _tree2.SetIsCheckedNodesInBetween(node, node.IsChecked);
                    }
                    _tree2.LastCheckedNode = (sender as TreeListItem).Node;
                }
                else if (e.Key == Key.Right)
                {
                    // Right arrow may start an expansion whose children load later, so the item
                    // and node are stored for RestoreOnlineMainPage_IsRestoreTreeLoadCompleted to
                    // refocus.
                    focusPendingItem = (sender as TreeListItem);
                    var treeNode = focusPendingNode = _tree2.SelectedNode;

                    lvl = treeNode.Level;
                    // The name column is only adjusted for an expanded node deeper than any level
                    // already handled since the last reset.
                    if (treeNode.IsExpanded && lvl > maxlvl)
                    {
                        NameCloumnAdjust(treeNode);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.TreeListItem_KeyUp " + ex.ToString());
            }
        }

        private void TreeListItem_Selected(object sender, RoutedEventArgs e)
        {
            // These locals hide the fields of the same names, so selecting an item focuses it at
            // once and leaves the pending-focus fields alone.
            TreeControls.Tree.TreeListItem focusPendingItem;
            TreeControls.Tree.TreeNode focusPendingNode;
            try
            {
                focusPendingItem = (sender as TreeControls.Tree.TreeListItem);
                focusPendingNode = (sender as TreeControls.Tree.TreeListItem).Node;
                Application.Current.Dispatcher.Invoke(new Action(() => { focusPendingItem.BringToFocus(focusPendingNode); }));
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.TreeListItem_Selected: " + ex.ToString());
            }
        }

        /// <summary>
        /// Forwards the key to a RestoreGridViewModel DataContext and marks it handled so it stops
        /// routing; with any other DataContext the key passes through untouched.
        /// </summary>
        private void _tree1_KeyDown(object sender, KeyEventArgs e)
        {
            var tree = sender as FrameworkElement;
            if (tree == null) return;

            var vm = tree.DataContext as RestoreGridViewModel;
            if (vm == null) return;

            vm.HandleKeyPressed(e.Key);
            e.Handled = true;
        }

        private void _tree1_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Leaving the tree ends any scrollbar press, so the next move inside is judged as
                // a fresh drag.
                isClickOnScrollbar = false;
                if (!bIsDragDropRestore) return;

                // The selected node's TreeDetails is handed to the drive watcher, which then
                // creates its file watchers.
                var selectedNode = (sender as TreeControls.Tree.TreeList).SelectedNode;
                if (selectedNode != null)
                {
                    var treeDetails = selectedNode.Tag as TreeControls.Tree.TreeDetails;
                    // Cleared only once a selected node is found; with no selection the
                    // drag flag stays set.
                    bIsDragDropRestore = false;
                    if (Drivewatcher != null)
                    {
                        Drivewatcher.objDragItem = treeDetails;
                        Drivewatcher.CreateFileWatchers();
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in _tree1_MouseLeave : " + ex.Message);
            }
        }

        /// <summary>
        /// This runs in the preview phase, before the expander toggles, so "not expanded" here
        /// means the node is about to expand.
        /// </summary>
        private void RowExpander_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeControls.Tree.TreeNode treeNode = (sender as FrameworkElement).Tag as TreeControls.Tree.TreeNode;
                lvl = treeNode.Level;
                if (lvl > maxlvl && treeNode.IsExpandable && !treeNode.IsExpanded)
                {
                    NameCloumnAdjust(treeNode);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.RowExpander_PreviewMouseLeftButtonDown " + ex.ToString());
            }
        }
        #endregion

        #region Base method functions

        /// <summary>
        /// Handler for the view model's GridViewColumnWidth event, raised with a node; it applies
        /// the same depth check as the Right-arrow path.
        /// </summary>
        private void RestoreOnlineMainPage_GridViewColumnWidth(TreeControls.Tree.TreeNode t)
        {
            try
            {
                lvl = t.Level;
                if (t.IsExpanded && lvl > maxlvl)
                {
                    NameCloumnAdjust(t);

                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.RestoreOnlineMainPage_GridViewColumnWidth " + ex.ToString());
            }
        }

        /// <summary>
        /// Widens the name column by 30 pixels per new depth level, over a base of
        /// BusyIndiactor.ActualWidth / sizefactor. For example, with a width of 1000 and factor 5
        /// the base is 200: expanding to level 1 from a 200-wide column gives a target of 230, so
        /// the column grows to 230, while a column already 400 wide is left as it is.
        /// </summary>
        private void NameCloumnAdjust(TreeNode t)
        {
            // The current level becomes the handled maximum, so the caller's check "lvl > maxlvl"
            // blocks repeats at this depth.
            maxlvl = lvl;
            if (maxlvlp > maxlvl)
            {
                // When a deeper level was reached before, the column is reset to fit that peak
                // depth instead of the current one.
                gView.Columns[0].Width = BusyIndiactor.ActualWidth / sizefactor + (maxlvlp * 30);
            }
            else
            {
                maxlvlp = maxlvl;
            }
            // No change is made once the column already fits the current depth; this is what stops
            // a column the user widened from being shrunk.
            if (gView.Columns[0].Width >= BusyIndiactor.ActualWidth / sizefactor + maxlvl * 30)
            {
                return;
            }

            gView.Columns[0].Width += 30;

            // When a previously expanded node at a shallower level is now collapsed, the peak
            // drops by one level, so later widths follow the reduced depth.
            if (maxlvlp > lvl && !t.IsExpanded && t.IsExpandedOnce)
            {
                maxlvlp = maxlvl = (maxlvlp - 1);
            }
        }

        /// <summary>
        /// Handler for the view model's load-state event: when loading ends, it focuses the item
        /// stored by the Right-arrow key and clears the stored pair so the focus is restored only
        /// once.
        /// </summary>
        private void RestoreOnlineMainPage_IsRestoreTreeLoadCompleted(bool IsTreeLoading)
        {
            try
            {
                if (!IsTreeLoading)
                {
                    if (focusPendingItem != null && focusPendingNode != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => { focusPendingItem.BringToFocus(focusPendingNode); }));
                        focusPendingItem = null;
                        focusPendingNode = null;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.RestoreOnlineMainPage_IsRestoreTreeLoadCompleted " + ex.ToString());
            }
        }
        private void _tree1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a scrollbar is flagged and no start position is recorded, so MouseMove
            // ignores the thumb drag that follows.
            if (IsMouseOverScrollbar(sender as TreeControls.Tree.TreeList, e))
            {
                isClickOnScrollbar = true;
                return;
            }

            isClickOnScrollbar = false;
            // Recorded relative to the window (null), matching the coordinates used in MouseMove.
            this.StartPosition = e.GetPosition(null);
        }
        private void _tree1_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (isClickOnScrollbar) return;

                Point mousePos = e.GetPosition(null);
                Vector diff = this.StartPosition - mousePos;

                // A drag needs the left button held and movement beyond the system minimum on both
                // axes; movement along only one axis does not count.
                if (e.LeftButton == MouseButtonState.Pressed &&
                    System.Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance &&
                    System.Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    FileStream fStream = null;
                    var selectedNode = (sender as TreeControls.Tree.TreeList).SelectedNode;
                    // Drags of the node named "my brivedor" (compared lowercase), or while a drag
                    // is already flagged, are ignored.
                    if (selectedNode == null || selectedNode.Tag.Name.ToLowerInvariant() == "my brivedor" || bIsDragDropRestore) return;

                    // The temp file name is built from the temp folder, a fixed prefix, the node
                    // name and ".tmp".
                    var tempFileName = Path.GetTempPath() + "__DragNDrop__Temp__" + selectedNode.Tag.Name + ".tmp";
                    // The flag is set before the file work, so a failure to create the file still
                    // leaves the drag recorded for _tree1_MouseLeave.
                    bIsDragDropRestore = true;
                    // FileMode.Create makes an empty file or truncates an existing one; a failure
                    // is only logged.
                    try { fStream = new FileStream(tempFileName, FileMode.Create); }
                    catch (Exception ex) { this.objUtil.Write_UITrace("_tree1_MouseMove stream: " + ex.Message); }
                    if (fStream != null) { fStream.Flush(); fStream.Close(); fStream.Dispose(); }

                    var fileArray = new string[1] { tempFileName };
                    var dragDropData = new System.Windows.DataObject(DataFormats.FileDrop, fileArray);

                    if (File.Exists(tempFileName)) File.Delete(tempFileName);
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in _tree1_MouseMove : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the point under the mouse is a ScrollBar or lies inside one, found by
        /// walking the hit element's visual parents up to the root; no hit, or an exception, gives
        /// false.
        /// </summary>
        private bool IsMouseOverScrollbar(TreeControls.Tree.TreeList treeList, MouseEventArgs e)
        {
            try
            {
                HitTestResult hitResult = System.Windows.Media.VisualTreeHelper.HitTest(treeList, e.GetPosition(treeList));
                if (hitResult == null) return false;

                DependencyObject hitObject = hitResult.VisualHit;
                while (hitObject != null)
                {
                    if (hitObject is System.Windows.Controls.Primitives.ScrollBar) return true;
                    hitObject = System.Windows.Media.VisualTreeHelper.GetParent(hitObject);
                }
                return false;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.IsMouseOverScrollbar : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reached from a gripper inside a column header; it walks up the visual parents until it
        /// finds the GridViewColumnHeader.
        /// </summary>
        private void NameColumnGripper_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            DependencyObject dpSender = sender as DependencyObject;
            try
            {
                do
                {
                    dpSender = VisualTreeHelper.GetParent(dpSender);
                }
                while (dpSender.GetType() != typeof(GridViewColumnHeader));

                GridViewColumnHeader header = dpSender as GridViewColumnHeader;
                // A drag that would take the header below its MinWidth is marked handled.
                if ((header.ActualWidth + e.HorizontalChange) < header.MinWidth)
                {
                    e.Handled = true;
                }

                TreeControls.Tree.TreeList sectorMigrationList = this._tree2;
                GridView gView = sectorMigrationList.View as GridView;
                double actualWidthOfControl = sectorMigrationList.ActualWidth;

                // Resetting the depth tracking lets the next expansion widen the name column again
                // after a manual resize.
                maxlvl = -1;

                if (this.DataContext != null)
                {
                    RestoreGridViewModel restoreVm = this.DataContext as RestoreGridViewModel;

                    // Column 3 is grown only when the four columns together are narrower than the
                    // control; it then takes the remaining width, e.g. control 1000, columns 300,
                    // 150 and 120 give 430 when the version column is visible.
                    if (actualWidthOfControl > gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width + gView.Columns[3].Width)
                    {
                        // version column width should be changed if it is visible
                        if (restoreVm != null && restoreVm.IsVersionColumnVisible)
                        {
                            gView.Columns[3].Width = actualWidthOfControl - (gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width);
                        }
                        // size column width should be changed
                        else
                        {
                            // When the version column is not visible, only columns 0 and 1 are
                            // subtracted.
                            gView.Columns[3].Width = actualWidthOfControl - (gView.Columns[0].Width + gView.Columns[1].Width);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreOnlineMainPage.PART_HeaderGripper_DragDelta: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sizes the columns as fixed shares of the list width (0.44, 0.15, 0.12 and 0.26, which
        /// together leave 3% free), then keeps the name column at least 200 wide.
        /// </summary>
        private void TreeListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Change the sizefactor to accomodate temp text in namecolumn when windows width is smaller.
                if (this.BusyIndiactor.ActualWidth < 600)
                {
                    this.sizefactor = 3;
                }
                else
                {
                    this.sizefactor = 5;
                }

                ListView listView = sender as ListView;
                GridView gView = listView.View as GridView;

                // Fewer than four columns would make the index accesses below fail, so such a
                // layout is left alone.
                if (gView == null || gView.Columns.Count < 4)
                    return;

                double actualWidthOfControl = listView.ActualWidth;

                double nameColumnWidthPercentage = 0.44;
                double sizeColumnWidthPercentage = 0.150;
                double modificationColumnWidthPercentage = 0.12;
                double versionColumnWidthPercentage = 0.26;

                // Verify if user interface object model is initialized
                if (this.DataContext != null)
                {
                    // The percentage layout is applied only for the Hyper-V restore view model;
                    // the 200 minimum below applies to any non-null DataContext.
                    if (this.DataContext is HyperVRestoreViewModel)
                    {
                        gView.Columns[0].Width = actualWidthOfControl * nameColumnWidthPercentage;
                        gView.Columns[1].Width = actualWidthOfControl * sizeColumnWidthPercentage;
                        gView.Columns[2].Width = actualWidthOfControl * modificationColumnWidthPercentage;
                        gView.Columns[3].Width = actualWidthOfControl * versionColumnWidthPercentage;
                    }

                    // check namecolumn width is smaller than 200, in that case set it to 200 and re-adjust remaining columns widths
                    if (gView.Columns[0].Width < 200)
                    {
                        // The shortfall is taken from the other columns in proportion, e.g. width
                        // 400 gives name 176, so 24 is missing: size 60 - 3.6 = 56.4, modification
                        // 48 - 3.6 = 44.4 and version 104 - 6.24 = 97.76.
                        double widthToBeReducedForRemainingColumns = 200 - gView.Columns[0].Width;

                        // set min width 200 for name column bcz of temp text
                        gView.Columns[0].Width = 200;

                        gView.Columns[1].Width -= widthToBeReducedForRemainingColumns * sizeColumnWidthPercentage;
                        gView.Columns[2].Width -= widthToBeReducedForRemainingColumns * (modificationColumnWidthPercentage + 0.03);
                        gView.Columns[3].Width -= widthToBeReducedForRemainingColumns * versionColumnWidthPercentage;
                    }
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreOnlineMainPage.TreeListView_SizeChanged: " + ex.ToString());
            }
        }
        /// <summary>
        /// Same header-resize logic as NameColumnGripper_DragDelta, attached to the standard header
        /// gripper.
        /// </summary>
        private void PART_HeaderGripper_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            DependencyObject dpSender = sender as DependencyObject;
            try
            {
                do
                {
                    dpSender = VisualTreeHelper.GetParent(dpSender);
                }
                while (dpSender.GetType() != typeof(GridViewColumnHeader));

                GridViewColumnHeader header = dpSender as GridViewColumnHeader;
                if ((header.ActualWidth + e.HorizontalChange) < header.MinWidth)
                {
                    e.Handled = true;
                }

                TreeControls.Tree.TreeList sectorMigrationList = this._tree2;
                GridView gView = sectorMigrationList.View as GridView;
                double actualWidthOfControl = sectorMigrationList.ActualWidth;

                maxlvl = -1;

                if (this.DataContext != null)
                {
                    RestoreGridViewModel restoreVm = this.DataContext as RestoreGridViewModel;

                    if (actualWidthOfControl > gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width + gView.Columns[3].Width)
                    {
                        // version column width should be changed if it is visible
                        if (restoreVm != null && restoreVm.IsVersionColumnVisible)
                        {
                            gView.Columns[3].Width = actualWidthOfControl - (gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width);
                        }
                        // size column width should be changed
                        else
                        {
                            gView.Columns[3].Width = actualWidthOfControl - (gView.Columns[0].Width + gView.Columns[1].Width);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreOnlineMainPage.PART_HeaderGripper_DragDelta: " + ex.ToString());
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;

                // The header's text, lowercased, becomes the sort key passed to the view model;
                // headers without text do nothing.
                if (header != null && !string.IsNullOrEmpty(header.Content.ToString()))
                {
                    RestoreGridViewModel restoreVm = header.DataContext as RestoreGridViewModel;

                    if (restoreVm == null)
                        return;

                    restoreVm.SortByColumnName = header.Content.ToString().ToLowerInvariant();
                    restoreVm.SortRestoreTree();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shift-click on a node checkbox checks or unchecks every node between the last anchor and
        /// this one.
        /// </summary>
        private void NodeChkBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeControls.Tree.TreeNode node = ((sender as CheckBox).Tag as TreeControls.Tree.TreeNode);

                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // This runs in the preview phase, before the checkbox toggles itself, so the
                    // negated value is the state the box is about to take.
                    _tree2.SetIsCheckedNodesInBetween(node, !node.IsChecked);
                }
                // Every click, with or without Shift, moves the range anchor to this node.
                _tree2.LastCheckedNode = node;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.NodeChkBox_PreviewMouseUp: " + ex.ToString());
            }
        }
        /// <summary>
        /// Wires the search box, clear button and placeholder in the combo's template each time the
        /// dropdown opens, then shows the full list again.
        /// </summary>
        private void DeviceCombo_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                var combo = sender as ComboBox;
                if (combo == null) return;

                // ApplyTemplate makes sure the template parts exist before FindName looks them up.
                combo.ApplyTemplate();

                var search = combo.Template.FindName("SearchBox", combo) as TextBox;
                if (search == null) return;

                // Remove-then-add keeps a single TextChanged handler however often the dropdown
                // opens.
                search.TextChanged -= Search_TextChanged;
                search.TextChanged += Search_TextChanged;

                // The search box's Tag points back to its combo, which is how ApplyFilter and
                // Search_TextChanged find the items.
                search.Tag = combo;

                var clearBtn = combo.Template.FindName("SearchBoxClear", combo) as Button;
                if (clearBtn == null) return;
                // The clear button's Tag holds the search box it clears.
                clearBtn.Tag = search;
                clearBtn.Click -= ClearSearchBox_PreviewMoseDown;
                clearBtn.Click += ClearSearchBox_PreviewMoseDown;

                // Emptying the text also triggers Search_TextChanged, which shows the clear button
                // only when there is text and restarts the debounce timer.
                search.Text = "";

                var placeholder = combo.Template.FindName("SearchPlaceholder", combo) as TextBlock;
                if (placeholder != null)
                {
                    placeholder.Visibility = string.IsNullOrEmpty(search.Text) ? Visibility.Visible : Visibility.Collapsed;
                    search.TextChanged += (_, __) =>
                        placeholder.Visibility = string.IsNullOrEmpty(search.Text) ? Visibility.Visible : Visibility.Collapsed;
                }

                // RESET the filter/view every open
                var view = CollectionViewSource.GetDefaultView(combo.ItemsSource);
                // The default view is shared by the combo's ItemsSource, so the reset here also
                // undoes any filter left from the previous opening.
                if (view != null)
                {
                    view.Filter = null;
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                objUtil?.Write_UITrace("Error in HypervRestore.DeviceCombo_DropDownOpened: " + ex);
            }
        }
        /// <summary>
        /// Filters the combo's devices by a case-insensitive substring of NickName, with a null
        /// nickname treated as empty; an empty or blank query removes the filter.
        /// </summary>
        private void ApplyFilter(TextBox tb)
        {
            try
            {
                var combo = tb?.Tag as ComboBox;
                if (combo == null) return;

                string query = (tb.Text ?? "").Trim();
                var view = CollectionViewSource.GetDefaultView(combo.ItemsSource);
                if (view == null) return;

                var selectedItem = combo.SelectedItem;
                // Checks the whole source collection, not the filtered view, so the result does
                // not depend on the filter from the previous keystroke.
                bool hasAnyMatch = string.IsNullOrEmpty(query)
                    || view.SourceCollection.Cast<ComboBoxItemDeviceID>()
                           .Any(d => (d.NickName ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);

                if (string.IsNullOrEmpty(query))
                {
                    view.Filter = null;
                }
                else
                {
                    view.Filter = obj =>
                    {
                        var nick = (obj as ComboBoxItemDeviceID)?.NickName ?? "";
                        // Always show selected item
                        if (selectedItem != null && obj == selectedItem)
                            return true;
                        return nick.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
                    };
                }
                view.Refresh();

                // The combo's Tag is replaced with whether any nickname matches (true for an empty
                // query); from here on the search box keeps the combo reference.
                combo.Tag = hasAnyMatch;

                if (selectedItem is ComboBoxItemDeviceID selDevice)
                {
                    string nickname = selDevice.NickName ?? "";
                    bool shouldBeVisible = string.IsNullOrEmpty(query)
                                           || (nickname.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
                    // A selected device that does not match stays in the view but its container is
                    // collapsed; e.g. query "db" with selected "web01" hides that row.
                    var container = combo.ItemContainerGenerator.ContainerFromItem(selDevice) as ComboBoxItem;
                    if (container != null)
                        container.Visibility = shouldBeVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                objUtil?.Write_UITrace("Error in HypervRestore.ApplyFilter: " + ex);
            }
        }
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var tb = sender as TextBox;
                if (tb == null)
                    return;

                // The combo comes from the search box's Tag, set when the dropdown opened; without
                // it the clear button lookup is skipped.
                var combo = tb.Tag as ComboBox;
                var clearBtn = combo?.Template.FindName("SearchBoxClear", combo) as Button;

                // Show or hide clear button depending on content
                if (clearBtn != null)
                    clearBtn.Visibility = string.IsNullOrEmpty(tb.Text) ? Visibility.Collapsed : Visibility.Visible;

                // The latest box is remembered for the timer's tick, and stopping and starting the
                // timer pushes the filter back to 150 ms after this keystroke.
                _currentSearchBox = tb;
                _searchTimer.Stop();
                _searchTimer.Start();
            }
            catch (Exception ex)
            {
                objUtil?.Write_UITrace("Error in HypervRestore.Search_TextChanged: " + ex);
            }
        }
        /// <summary>
        /// Handles "Clear" button in search: clears text and resets filter.
        /// </summary>
        private void ClearSearchBox_PreviewMoseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                if (button == null) return;

                // The button's Tag, set when the dropdown opened, names the search box to clear.
                var tb = button.Tag as TextBox;
                if (tb == null) return;

                // Clear the search box
                tb.Text = string.Empty;

                // Focus the TextBox
                tb.Focus();

                // Do NOT close the popup!
                e.Handled = true;
            }
            catch (Exception ex)
            {
                objUtil?.Write_UITrace("Error in HypervRestore.ClearSearchBox_PreviewMoseDown: " + ex);
            }
        }
        /// <summary>
        /// Marking the double-click handled keeps the name column gripper from reacting to
        /// double-clicks.
        /// </summary>
        private void NameColumnGripper_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
    }
}
