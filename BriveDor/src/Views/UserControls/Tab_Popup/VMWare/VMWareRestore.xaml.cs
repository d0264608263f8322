/*
 * Code-behind for a VMware restore view that shows restore items in a tree list (Name, Property,
 * Size, Last Modified columns) and device combo boxes that carry a search box. The shared restore
 * view model becomes both the DataContext and the tree's model, and its GridViewColumnWidth,
 * GridViewReset and IsRestoreTreeLoadCompleted events drive the Name column width and delayed
 * focus. Expansion handlers and NameCloumnAdjust share the level counters lvl, maxlvl and maxlvlp,
 * and widen the Name column 30 pixels at a time for deeper levels. Mouse handlers record where a
 * drag starts, and device search typing is debounced through a 150 ms timer before ApplyFilter
 * runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Client.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.Utility;
using TreeControls.Tree;
using Binding = System.Windows.Data.Binding;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    public partial class VMWareRestore : UserControl
    {
        private VMwareRestoreViewModel _viewModel;
        /// <summary>
        /// The search box whose text changed last; the timer's Tick handler reads it, because the
        /// tick itself carries no sender information about the box.
        /// </summary>
        private TextBox _currentSearchBox;
        private System.Windows.Threading.DispatcherTimer _searchTimer;

        /// <summary>
        /// The tree list's GridView, cached once in the constructor; column indexes 0 to 3 are used
        /// throughout.
        /// </summary>
        private GridView gView;
        private WatcherSystem Drivewatcher;
        private Util objUtil;
        readonly VMWareViewModel SSBViewModel;
        /// <summary>
        /// Scratch tree level shared between handlers: each caller sets it from the node before
        /// calling NameCloumnAdjust, which reads it.
        /// </summary>
        int lvl;
        /// <summary>
        /// Deepest level the Name column has been widened for; -1 means none, so any level 0 or
        /// higher counts as deeper.
        /// </summary>
        int maxlvl = -1;
        /// <summary>
        /// Highest level reached so far, used by NameCloumnAdjust to recompute the Name width from
        /// a base value.
        /// </summary>
        int maxlvlp = -1;
        bool bIsDragDropRestore;
        /// <summary>
        /// Divisor applied to BusyIndiactor's width to get the base Name column width, e.g. 1000 /
        /// 5 = 200 pixels.
        /// </summary>
        double sizefactor = 5;

        /// <summary>
        /// Item and node remembered by the Right key handler and consumed when the view model
        /// reports that tree loading has finished.
        /// </summary>
        TreeListItem focusPendingItem = null;
        TreeNode focusPendingNode = null;

        public VMWareRestore()
        {
            InitializeComponent();

            // Every keystroke restarts this timer, so the filter runs once typing has paused for
            // 150 ms.
            _searchTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(150)
            };
            _searchTimer.Tick += (s, e) =>
            {
                // The timer is stopped first so each pause triggers a single filter pass, not a
                // repeating one.
                _searchTimer.Stop();
                ApplyFilter(_currentSearchBox);
            };

            gView = (_tree2.View as GridView);

            GlobalOperation globalOperation = new GlobalOperation();
            objUtil = new Util(globalOperation.sLogPath,
                globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));

            // The view model comes from the shared VMWareViewModel instance, so it outlives this
            // control and keeps its subscribers across loads.
            _viewModel = VMWareViewModel.Instance.VMwareRestoreVM;
            this.DataContext = _viewModel;
        }

        private void Online_Restore_Checked(object sender, RoutedEventArgs e)
        {
            // CloudRestoreCommand runs only when the DataContext is the restore view model and the
            // command reports it can execute.
            var viewModel = this.DataContext as VMwareRestoreViewModel;
            if (viewModel != null && viewModel.CloudRestoreCommand.CanExecute(null))
            {
                viewModel.CloudRestoreCommand.Execute(null);
                Console.WriteLine(viewModel.StreamingRestoreMachineList);
            }
        }

        /// <summary>
        /// Resets the level counters and sizes the Name column from BusyIndiactor's width, or 200
        /// when that is not measured yet; column 3 takes the rest. Example: busy width 1000 gives
        /// Name 400, and with a tree 1000 wide and columns 1 and 2 at 80 and 90, column 3 becomes
        /// 1000 - 400 - 80 - 90 - 8 = 422.
        /// </summary>
        void RestoreOnlineMainPage_GridViewReset()
        {
            // Clearing the anchor means the next Shift+check has no earlier node to extend a range
            // from.
            _tree2.LastCheckedNode = null;
            maxlvl = -1;
            maxlvlp = -1;
            if (BusyIndiactor.ActualWidth > 0)
            { gView.Columns[0].Width = (BusyIndiactor.ActualWidth) / 2.5; }
            else
            { gView.Columns[0].Width = 200; }
            gView.Columns[3].Width = _tree2.ActualWidth - gView.Columns[0].Width - gView.Columns[1].Width - gView.Columns[2].Width - 8;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The model is assigned only when empty, so a model cleared by
            // ViewModel_PropertyChanged is restored on the next load.
            if (_tree2.Model == null)
            {
                _tree2.Model = _viewModel;
            }
            // Because the view model is shared and Loaded can run more than once, each handler is
            // removed before being added so it is attached once.
            _viewModel.GridViewColumnWidth -= RestoreOnlineMainPage_GridViewColumnWidth;
            _viewModel.GridViewColumnWidth += RestoreOnlineMainPage_GridViewColumnWidth;
            _viewModel.GridViewReset -= RestoreOnlineMainPage_GridViewReset;                //avoid duplicate event handler
            _viewModel.GridViewReset += RestoreOnlineMainPage_GridViewReset;

            _viewModel.IsRestoreTreeLoadCompleted -= RestoreOnlineMainPage_IsRestoreTreeLoadCompleted;
            _viewModel.IsRestoreTreeLoadCompleted += RestoreOnlineMainPage_IsRestoreTreeLoadCompleted;
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
           // Unchecking the radio button on unload means checking it again later raises Checked
           // anew and reruns the cloud restore command.
           rbtnOnlineVmware.IsChecked = false;
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the restore source drops the tree's model so stale rows are not shown.
            if (e.PropertyName == "IsRestoreFromCloud")
            {
                _tree2.Model = null;
            }
        }
        private void CheckBox_Click_ForSelection(object sender, RoutedEventArgs e)
        {
            try
            {
               // The check box Tag holds its row's item, so clicking a box also selects that row.
               _tree2.SelectedItem = ((CheckBox)sender).Tag;
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.CheckBox_Click_ForSelection: " + ex.ToString());
            }
        }

        private void TreeListItem_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    // Shift+Space sets every node between the last checked node and this one to
                    // this node's checked state.
                    if (Keyboard.IsKeyDown(Key.LeftShift) ||
                                     Keyboard.IsKeyDown(Key.RightShift))
                    {
                        TreeNode Node = (sender as TreeListItem).Node;
                        _tree2.SetIsCheckedNodesInBetween(Node, Node.IsChecked);
                    }
                    // This node becomes the anchor for the next Shift range operation.
                    _tree2.LastCheckedNode = (sender as TreeListItem).Node;
                }
                else if (e.Key == Key.Right)
                {
                    TreeNode tn = _tree2.SelectedNode;
                    // The current item and node are kept so focus can be restored after the
                    // expanded children finish loading.
                    focusPendingItem = (sender as TreeListItem);
                    focusPendingNode = _tree2.SelectedNode;
                    lvl = tn.Level;
                    // The Name column widens only for an expanded node deeper than any level
                    // already widened for.
                    if (tn.IsExpanded && lvl > maxlvl)
                    {
                        NameCloumnAdjust(tn);
                    }
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.TreeListItem_KeyUp " + ex.ToString());
            }
        }

        private void TreeListItem_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // These locals take the sender's own item and node; the pending focus fields are
                // left untouched here.
                TreeListItem focusPendingItem = (sender as TreeListItem);
                TreeNode focusPendingNode = (sender as TreeListItem).Node;
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    focusPendingItem.BringToFocus(focusPendingNode);
                }));
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.TreeListItem_Selected: " + ex.ToString());
            }
        }

        /// <summary>
        /// Keys are passed to the DataContext only when it is a RestoreGridViewModel, and then
        /// marked handled so the tree does not process them too.
        /// </summary>
        private void _tree1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null)
            {
                var viewModel = frameworkElement.DataContext as RestoreGridViewModel;
                if (viewModel != null)
                {
                    viewModel.HandleKeyPressed(e.Key);
                    e.Handled = true;
                }
            }
        }

        private bool isClickOnScrollbar = false;
        /// <summary>
        /// Leaving the tree ends any scrollbar press; if a drag had started, the selected node's
        /// details go to the drive watcher once, and the flag is cleared so later leaves do
        /// nothing.
        /// </summary>
        private void _tree1_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                isClickOnScrollbar = false;
                if (!bIsDragDropRestore)
                    return;

                TreeControls.Tree.TreeNode selNode = (this._tree2 as TreeControls.Tree.TreeList).SelectedNode;
                if (selNode != null)
                {
                    TreeDetails detail = (TreeDetails)selNode.Tag;
                    bIsDragDropRestore = false;
                    if (Drivewatcher != null)
                    {
                        Drivewatcher.objDragItem = detail;
                        Drivewatcher.CreateFileWatchers();
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in _tree1_MouseLeave : " + ex.Message);
            }
        }
        private void RowExpander_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeNode tn = (sender as FrameworkElement).Tag as TreeNode;
                lvl = tn.Level;
                // Widening happens before the click expands the node, so only an expandable node
                // that is still collapsed and deeper than maxlvl counts.
                if (lvl > maxlvl && tn.IsExpandable && !tn.IsExpanded)
                {
                    NameCloumnAdjust(tn);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.RowExpander_PreviewMouseLeftButtonDown " + ex.ToString());
            }
        }
        /// <summary>
        /// Handler for the view model's GridViewColumnWidth event, applying the same depth rule as
        /// the keyboard path to a node it reports.
        /// </summary>
        private void RestoreOnlineMainPage_GridViewColumnWidth(TreeNode t)
        {
            try
            {
                lvl = t.Level;
                if (t.IsExpanded && lvl > maxlvl)
                {
                    NameCloumnAdjust(t);
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.RestoreOnlineMainPage_GridViewColumnWidth " + ex.ToString());
            }
        }
        /// <summary>
        /// Sets maxlvl from lvl, then grows the Name column by one 30-pixel step when it is
        /// narrower than the base width plus 30 per level. Example with BusyIndiactor 1000 wide,
        /// first call at level 2: maxlvlp becomes 2, the target is 200 + 60 = 260, and a 200-wide
        /// column grows to 230.
        /// </summary>
        void NameCloumnAdjust(TreeNode t)
        {
            maxlvl = lvl;
            // When a deeper level was reached before, the width is reset to base plus 30 per that
            // level, e.g. maxlvlp 3 gives 200 + 90 = 290.
            if (maxlvlp > maxlvl)
            {
                gView.Columns[0].Width = (BusyIndiactor.ActualWidth / (sizefactor)) + (maxlvlp * 30);
            }
            else
            {
                maxlvlp = maxlvl;
            }

            if (gView.Columns[0].Width < (BusyIndiactor.ActualWidth / (sizefactor)) + (maxlvl * 30))
            {
                gView.Columns[0].Width += 30;
                // For a node that was expanded before but is now collapsed and shallower than
                // maxlvlp, both counters step back one level.
                if (maxlvlp > lvl && !t.IsExpanded && t.IsExpandedOnce)
                {
                    maxlvl = --maxlvlp;
                }
            }
        }
        void RestoreOnlineMainPage_IsRestoreTreeLoadCompleted(bool IsTreeLoading)
        {
            try
            {
                // Focus is restored only once loading has finished and a Right-key expansion left
                // a pending item and node; both are cleared so it happens once.
                if (!IsTreeLoading && focusPendingItem != null && focusPendingNode != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        focusPendingItem.BringToFocus(focusPendingNode);
                    }));
                    focusPendingItem = null;
                    focusPendingNode = null;
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("error in RestoreonlineMainPage.RestoreOnlineMainPage_IsRestoreTreeLoadCompleted " + ex.ToString());
            }
        }

        /// <summary>
        /// Drag start point, relative to the window root because GetPosition is given null.
        /// </summary>
        Point StartPosition = new Point(0, 0);
        private void _tree1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the scrollbar sets a flag that makes MouseMove ignore the gesture, so
            // dragging the thumb is not taken as an item drag.
            if (IsMouseOverScrollbar(sender as TreeList, e))
            {
                isClickOnScrollbar = true;
                return;
            }
            isClickOnScrollbar = false;
            StartPosition = e.GetPosition(null);
        }

        private void _tree1_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
              if(isClickOnScrollbar)
                    return;

              Point currentPosition = e.GetPosition(null);
              Vector diff = StartPosition - currentPosition;

              // Both the horizontal and the vertical distance must pass the system minimums, so a
              // purely horizontal movement does not qualify.
              if (e.LeftButton == MouseButtonState.Pressed &&
                  (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance &&
                   Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
              {
                      FileStream sfile = null;
                      TreeControls.Tree.TreeNode selNode = (this._tree2 as TreeControls.Tree.TreeList).SelectedNode;
                      // The item named "my brivedor" is compared case-insensitively and never
                      // dragged. A drag already in progress blocks a new one.
                      if (selNode == null || (selNode.Tag.Name.ToLowerInvariant() == "my brivedor") || bIsDragDropRestore)
                          return;

                      // Builds a temp path from the node name, e.g. a node named VM1 gives the
                      // temp folder followed by __DragNDrop__Temp__VM1.tmp.
                      var sourceFilepath =
                          string.Format("{0}{1}{2}.tmp", Path.GetTempPath(), @"__DragNDrop__Temp__", selNode.Tag.Name);
                      // The flag is set before the file work so later mouse moves return early,
                      // and MouseLeave later hands the selection to the drive watcher.
                      bIsDragDropRestore = true;

                      try
                      {
                          // A failure to create the file is logged and the method continues with a
                          // null stream.
                          sfile = new FileStream(sourceFilepath, FileMode.Create);
                      }
                      catch (Exception ex)
                      {
                          objUtil.Write_UITrace("_tree1_MouseMove stream: " + ex.Message);
                      }

                      // The created file is empty; it is flushed and closed at once.
                      if (sfile != null)
                      {
                          sfile.Flush();
                          sfile.Close();
                          sfile.Dispose();
                      }

                      string[] filecollection = { sourceFilepath };
                      // The data object holds the temp path in FileDrop format; afterwards the
                      // temp file is deleted with SecureFile when it exists.
                      var data = new DataObject(DataFormats.FileDrop, filecollection);

                      if (File.Exists(sourceFilepath))
                      {
                          SecureFile.Delete(sourceFilepath);
                      }
              }
                    
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in _tree1_MouseMove : " + ex.Message);
            }
            
        }

        /// <summary>
        /// Hit-tests at the mouse point and walks up the visual parents; a ScrollBar anywhere on
        /// that chain means the press is on a scrollbar. No hit or any exception returns false.
        /// </summary>
        private bool IsMouseOverScrollbar(TreeList treeList, MouseEventArgs e)
        {
            try
            {
                var hitTestResult = VisualTreeHelper.HitTest(treeList, e.GetPosition(treeList));
                if (hitTestResult == null)
                    return false;

                // Traverse up the visual tree to see if the hit test is within a ScrollBar
                DependencyObject visual = hitTestResult.VisualHit;
                while (visual != null)
                {
                    if (visual is System.Windows.Controls.Primitives.ScrollBar)
                        return true;

                    visual = VisualTreeHelper.GetParent(visual);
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
        /// Auto-adjusts the Name column to fill the available width of the TreeListView
        /// while keeping the narrow columns (Property, Size, Last Modified) at fixed widths.
        /// Re-applies on every resize.
        /// </summary>
        private void TreeListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var lv = sender as ListView;
                if (lv == null)
                    return;

                var gv = lv.View as GridView;
                if (gv == null || gv.Columns.Count < 4)
                    return;

                // Example: a width of 800 gives Name 800 - 90 - 80 - 120 - 4 = 506; a width of 400
                // gives 106, which is raised to the 200 minimum.
                double totalAvailable = lv.ActualWidth;
                if (totalAvailable <= 0)
                    return;

                const double sizeColWidth = 90;      // Size — fixed
                const double propColWidth = 80;      // Property — fixed
                const double lmdColWidth = 120;      // Last Modified — fixed
                const double scrollBarWidth = 4;     // Scrollbar clearance

                double nameColWidth = totalAvailable - sizeColWidth - propColWidth - lmdColWidth - scrollBarWidth;

                const double minNameWidth = 200;
                if (nameColWidth < minNameWidth)
                    nameColWidth = minNameWidth;

                gv.Columns[0].Width = nameColWidth;     // Name
                gv.Columns[1].Width = propColWidth;     // Property
                gv.Columns[2].Width = sizeColWidth;     // Size
                gv.Columns[3].Width = lmdColWidth;      // Last Modified
                
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.TreeListView_SizeChanged: " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds the header that owns the dragged gripper, blocks a drag below its MinWidth, then
        /// lets column 3 absorb any spare width of the tree.
        /// </summary>
        private void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as System.Windows.DependencyObject;

            try
            {
                // The walk stops at the first GridViewColumnHeader; if none exists, GetParent
                // reaches null and the resulting exception is logged.
                do
                {
                    thumb = VisualTreeHelper.GetParent(thumb);
                } while (thumb.GetType() != typeof(GridViewColumnHeader));

                GridViewColumnHeader thumbHeader = thumb as GridViewColumnHeader;
                if (thumbHeader.ActualWidth + e.HorizontalChange < thumbHeader.MinWidth)
                {
                    e.Handled = true;
                }

                var lv = _tree2;
                var gridView = (lv.View as GridView);
                var width = lv.ActualWidth;
                // Resetting maxlvl makes the next expansion recompute the Name width after a
                // manual resize.
                maxlvl = -1;

                if (this.DataContext != null)
                {
                    RestoreGridViewModel rvm = this.DataContext as RestoreGridViewModel;

                    // Example: a tree 900 wide with columns 300, 80, 90, 120 has spare width, so
                    // column 3 becomes 900 - 470 = 430 with the version column shown, or 900 - 380
                    // = 520 without it.
                    if (width > (gridView.Columns[0].Width +
                                gridView.Columns[1].Width +
                                gridView.Columns[2].Width +
                                gridView.Columns[3].Width))
                    {
                        if (rvm != null && rvm.IsVersionColumnVisible)
                        {
                            gridView.Columns[3].Width = width - (gridView.Columns[0].Width
                                                  + gridView.Columns[1].Width +
                                                      gridView.Columns[2].Width);
                        }
                        else
                        {
                            gridView.Columns[3].Width = width - (gridView.Columns[0].Width
                                                  + gridView.Columns[1].Width);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.PART_HeaderGripper_DragDelta: " + ex.ToString());
            }
        }


        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader gridViewColumnHeader = e.OriginalSource as GridViewColumnHeader;
                // Headers with empty content are ignored; the header text, lowercased, becomes the
                // sort key, e.g. Size becomes size.
                if (gridViewColumnHeader != null && !string.IsNullOrEmpty(gridViewColumnHeader.Content.ToString()))
                {
                    //Click on the Header colum 
                    RestoreGridViewModel rgridView = gridViewColumnHeader.DataContext as RestoreGridViewModel;
                    if (rgridView == null)
                        return;

                    rgridView.SortByColumnName = gridViewColumnHeader.Content.ToString().ToLowerInvariant();

                    //Update the TreeList items according to Sorting order
                    rgridView.SortRestoreTree();
                }
            }
            catch (Exception)
            { }
        }

        private void NodeChkBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // At preview time the check box has not toggled yet, so the range is set to the
                // inverse of the current state, which is the state the click will produce.
                TreeNode tn = (sender as CheckBox).Tag as TreeNode;
                if (Keyboard.IsKeyDown(Key.LeftShift) ||
                                 Keyboard.IsKeyDown(Key.RightShift))
                {
                    _tree2.SetIsCheckedNodesInBetween(tn, !tn.IsChecked);
                }
                _tree2.LastCheckedNode = tn;
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.NodeChkBox_PreviewMouseUp: " + ex.ToString());
            }
        }


        #region Search Functionality

        /// <summary>
        /// The button's Tag holds its search box, set in DeviceCombo_DropDownOpened; emptying the
        /// text raises TextChanged, which schedules a filter that shows all items.
        /// </summary>
        private void ClearSearchBox_PreviewMoseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as System.Windows.Controls.Button;
                if (btn == null) return;

                var search = btn.Tag as System.Windows.Controls.TextBox;
                if (search == null) return;

                search.Text = string.Empty;
                search.Focus();
                e.Handled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Filters the combo box's default view by case-insensitive substring match on NickName; an
        /// empty or blank query removes the filter. The search box's Tag must hold its combo box.
        /// </summary>
        private void ApplyFilter(TextBox tb)
        {
            try
            {
                var query    = (tb?.Text ?? "").Trim();
                var comboBox = tb?.Tag as ComboBox;
                if (comboBox == null) return;              

                var view = CollectionViewSource.GetDefaultView(comboBox.ItemsSource);
                if (view == null) return;

                var selectedItem = comboBox.SelectedItem;
                // Whether any device matches is computed before filtering, because the selected
                // item is always kept in the filtered view and would hide an empty result.
                bool hasResults  = string.IsNullOrEmpty(query) ||
                                   view.SourceCollection.Cast<ComboBoxItemDeviceID>()
                                       .Any(d => (d.NickName ?? "")
                                           .IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);

                // Apply filter to the view
                if (string.IsNullOrEmpty(query))
                    view.Filter = null;
                else
                    view.Filter = obj =>
                    {
                        var nick = (obj as ComboBoxItemDeviceID)?.NickName ?? "";
                        // Always keep the selected item visible
                        if (selectedItem != null && obj == selectedItem) return true;
                        return nick.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
                    };

                view.Refresh();
                // The combo box Tag is replaced by the bool match result from here on.
                comboBox.Tag = hasResults;

                // Also directly update the container visibility of the selected item
                var selected = selectedItem as ComboBoxItemDeviceID;
                // The selected item stays in the view, but its row container is collapsed when it
                // does not match, so it is not shown in the list.
                if (selected != null)
                {
                    var nick    = selected.NickName ?? "";
                    bool match  = string.IsNullOrEmpty(query)
                                  || nick.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
                    var container = comboBox.ItemContainerGenerator.ContainerFromItem(selected) as ComboBoxItem;
                    if (container != null)
                        container.Visibility = match ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }

        private void DeviceCombo_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                var comboBox = sender as ComboBox;
                if (comboBox == null) return;

                // Applying the template first makes sure the named parts inside it can be found.
                comboBox.ApplyTemplate();

                var search = comboBox.Template.FindName("SearchBox", comboBox) as TextBox;
                if (search == null) return;

                // Wire live-filter handler (unsubscribe first to avoid duplicates)
                search.TextChanged -= Search_TextChanged;
                search.TextChanged += Search_TextChanged;
                // Linking the search box to its combo box lets ApplyFilter and Search_TextChanged
                // find the list to filter.
                search.Tag = comboBox;

                // Wire ✕ clear button
                var clearBtn = comboBox.Template.FindName("SearchBoxClear", comboBox) as System.Windows.Controls.Button;
                if (clearBtn == null) return;

                clearBtn.Tag = search;
                clearBtn.Click -= ClearSearchBox_PreviewMoseDown;
                // Without the clear button the method returns here, so the text, placeholder and
                // filter resets below do not run.
                clearBtn.Click += ClearSearchBox_PreviewMoseDown;

                // Always clear state when dropdown opens
                search.Text = "";

                // Wire the TextBlock placeholder to search text
                var placeholder = comboBox.Template.FindName("SearchPlaceholder", comboBox) as System.Windows.Controls.TextBlock;
                if (placeholder != null)
                {
                    // The placeholder shows only while the search text is empty, and a TextChanged
                    // handler keeps it in step.
                    placeholder.Visibility = string.IsNullOrEmpty(search.Text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    search.TextChanged += (_, __) =>
                        placeholder.Visibility = string.IsNullOrEmpty(search.Text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }

                // Always reset filter on open so all items are visible
                var view = CollectionViewSource.GetDefaultView(comboBox.ItemsSource);
                if (view != null)
                {
                    view.Filter = null;
                    view.Refresh();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Debounces search input — restarts the 150 ms DispatcherTimer on every keystroke
        /// so the filter fires once, after typing stops.
        /// </summary>
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var tb = sender as TextBox;
                if (tb == null) return;

                // The clear button is visible only while there is text to clear.
                var comboBox = tb.Tag as ComboBox;
                var clearBtn = comboBox?.Template.FindName("SearchBoxClear", comboBox) as System.Windows.Controls.Button;
                if (clearBtn != null)
                    clearBtn.Visibility = string.IsNullOrEmpty(tb.Text)
                        ? System.Windows.Visibility.Collapsed
                        : System.Windows.Visibility.Visible;

                _currentSearchBox = tb;
                _searchTimer.Stop();
                _searchTimer.Start();
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Marking the double-click handled keeps it from reaching the header, so the Name column
        /// keeps its width instead of auto-sizing.
        /// </summary>
        private void NameColumnGripper_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
