/*
 * Drives a restore page that shows a backup tree (_tree1) with a four-column grid, a search-result
 * list and a non-dedup trash list, all bound to one RestoreGridViewModel taken from DataContext.
 * UserControl_Loaded must run first: it sets the tree's model, picks the drive watcher and
 * subscribes to the view model's column-width, reset and load-completed events. Column widths are
 * set as fractions of each list's width on resize, the last column fills leftover space after a
 * header drag, and the name column grows by 30 per tree level as deeper nodes expand, tracked in
 * maxlvl and maxlvlp. Search headers sort through the view model with an asc/desc marker kept in
 * lastHeader and sortDir. Dragging a tree node writes an empty temp file for a file drop and, once
 * the pointer leaves the tree, hands the node to the drive watcher.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Timers;


using TreeControls.Tree;

using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.Utility;
using IxteZo.RestoreModel;
using System.Windows.Controls.Primitives;
using System.IO;
using BriveDor.ViewModels.ViewModelServices;

namespace BriveDor.Views.UserControls.Restore
{
	/// <summary>
	/// Interaction logic for RestoreMainPage.xaml
	/// </summary>
	public partial class RestoreOnlineMainPage : UserControl
	{
		/// <summary>
		/// Taken from RestoreViewModelService in UserControl_Loaded; receives the dragged node and
		/// has its file watchers created or disabled by the drag handlers.
		/// </summary>
		private WatcherSystem Drivewatcher;

		private LinearGradientBrush transparent;
		ListViewItem lastItem = null;
		private GridViewColumnHeader lastHeader;
		/// <summary>
		/// Holds the direction of the current sort on the search list: true is ascending.
		/// IdentifySortDir sets it before every PerformSort.
		/// </summary>
		private bool sortDir;// = true: ASC
		/// <summary>
		/// Pointer position at the last left press on the tree, relative to the window, so
		/// _tree1_MouseMove can measure how far the pointer has moved.
		/// </summary>
		Point StartPosition = new Point(0, 0);
		private bool bDoDragDropRestore = false;
		/// <summary>
		/// Set when a tree drag starts. It is cleared when the drop ends with no effect, or when
		/// _tree1_MouseLeave has passed the node to the watcher. While set, no new drag starts.
		/// </summary>
		private bool bIsDragDropRestore = false;
		IDComponent.Utility.Util objUtil;
		GridView gView;
		/// <summary>
		/// Level of the node being handled, written by each caller just before NameCloumnAdjust,
		/// which reads it instead of t.Level.
		/// </summary>
		int lvl;
		/// <summary>
		/// Deepest tree level the name column has been sized for; -1 means none. GridViewReset and
		/// header drags reset it so the next expansion is measured again.
		/// </summary>
		int maxlvl = -1;
		/// <summary>
		/// Highest level reached so far. NameCloumnAdjust uses it to restore the name column width
		/// when maxlvl has been reset below it.
		/// </summary>
		int maxlvlp;
		/// <summary>
		/// Set when the left press landed on a scroll bar, so dragging the thumb does not start a
		/// file drag.
		/// </summary>
		bool isClickOnScrollbar = false;
		// For updating Restore tree focus on select row
		TreeListItem focusPendingItem = null;
		/// <summary>
		/// Pair with focusPendingItem: set on a Right key press and consumed once the tree reports
		/// that loading is done.
		/// </summary>
		TreeNode focusPendingNode = null;
		/// <summary>
		/// Anchor for a Shift range selection in the search list; cleared after a range is applied.
		/// </summary>
		private SearchResultModel _firstSelectedItem = null;
		/// <summary>
		/// Divisor of BusyIndiactor's width that gives the base name-column width: 3 below 600
		/// pixels, otherwise 5. On a 1000-pixel control the base is 1000 / 5 = 200.
		/// </summary>
		private double sizefactor = 5;

		public RestoreOnlineMainPage()
		{
			// The InitializeComponent() call is required for XAML-related initializations.
			InitializeComponent();

			// Cached tree grid used by GridViewReset and NameCloumnAdjust; the resize and drag
			// handlers use their own local gView.
			this.gView = _tree1.View as GridView;

			lastHeader = null;

			Client.Utility.GlobalOperation op = new Client.Utility.GlobalOperation();
			// The logger every catch block writes to, built from the log and exe paths and the
			// current profile name with special characters stripped.
			objUtil = new IDComponent.Utility.Util(op.sLogPath, op.sEXEPath, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));
		}

		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The tree model is taken from DataContext only once. A DataContext of another
				// type makes the cast throw, and that is logged below.
				if (_tree1.Model == null)
				{
					_tree1.Model = (BriveDor.ViewModels.Restore.RestoreGridViewModel)this.DataContext;
				}
				if(BusyIndiactor.ActualWidth < 600)
				{
					sizefactor = 3 ;
				}
				else
				{
					sizefactor = 5;
				}
				// Each view-model event below is removed before it is added, so running Loaded
				// again leaves exactly one handler per event.
				Drivewatcher = RestoreViewModelService.Instance.RestoreVM.DragDropDriveWatcher;

				(this.DataContext as RestoreGridViewModel).GridViewColumnWidth -= this.RestoreOnlineMainPage_GridViewColumnWidth;
				(this.DataContext as RestoreGridViewModel).GridViewColumnWidth += this.RestoreOnlineMainPage_GridViewColumnWidth;

				(this.DataContext as RestoreGridViewModel).GridViewReset -= this.RestoreOnlineMainPage_GridViewReset;
				(this.DataContext as RestoreGridViewModel).GridViewReset += this.RestoreOnlineMainPage_GridViewReset;

				(this.DataContext as RestoreGridViewModel).IsRestoreTreeLoadCompleted -= this.RestoreOnlineMainPage_IsRestoreTreeLoadCompleted;
				(this.DataContext as RestoreGridViewModel).IsRestoreTreeLoadCompleted += this.RestoreOnlineMainPage_IsRestoreTreeLoadCompleted;
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.UserControl_Loaded: " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the view model's reset. It clears the last checked node and the level tracking,
		/// then sets the name column to 40% of BusyIndiactor's width, or 200 before layout. Column
		/// 3 takes the rest of the tree width, less 8. Example: BusyIndiactor 1000 gives a name
		/// column of 400; with a 1000-wide tree and columns of 150 and 120, column 3 becomes 1000 −
		/// 400 − 150 − 120 − 8 = 322.
		/// </summary>
		void RestoreOnlineMainPage_GridViewReset()
		{
			_tree1.LastCheckedNode = null;
			maxlvl = -1;
			this.maxlvlp = -1;
			if (BusyIndiactor.ActualWidth > 0)
				this.gView.Columns[0].Width = BusyIndiactor.ActualWidth / 2.5;
			else
				this.gView.Columns[0].Width = 200;
			this.gView.Columns[3].Width = _tree1.ActualWidth - this.gView.Columns[0].Width - this.gView.Columns[1].Width - this.gView.Columns[2].Width - 8;
		}

		/// <summary>
		/// Sizes the tree columns as fixed shares of the tree width and refreshes sizefactor. On a
		/// 1000-pixel tree with the version column shown, the columns are 440, 150, 120 and 260.
		/// With it hidden, they are 570, 150, 0 and 250, so column 2 collapses to zero width.
		/// </summary>
		void TreeListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (BusyIndiactor.ActualWidth < 600)
				{
					sizefactor = 3;
				}
				else
				{
					sizefactor = 5;
				}
				System.Windows.Controls.ListView lstView = sender as System.Windows.Controls.ListView;
				GridView gView = lstView.View as GridView;
				var wid = lstView.ActualWidth;
				double zero_width = 0.44;
				double one_width = 0.15;
				double two_width = 0.12;
				double three_width = 0.26;

				// Without a DataContext the widths are left untouched.
				if (this.DataContext != null)
				{
					RestoreGridViewModel gridViewVM = this.DataContext as RestoreGridViewModel;
					if (gridViewVM != null && gridViewVM.IsVersionColumnVisible)
					{
						gView.Columns[0].Width = wid*zero_width;
						gView.Columns[1].Width = wid*one_width;
						gView.Columns[2].Width = wid*two_width;
						gView.Columns[3].Width = wid*three_width;
					}
					else
					{
						gView.Columns[0].Width = wid*0.570;
						gView.Columns[1].Width = wid * 0.150;
						gView.Columns[2].Width = wid * 0.000;
						gView.Columns[3].Width = wid * 0.250;
					}

				}

			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.TreeListView_SizeChanged: " + ex.ToString());
			}
		}


		/// <summary>
		/// Tells the service the menu comes from the tree (false) and cancels the opening when no
		/// MenuItem in the menu is visible, so an empty menu never appears.
		/// </summary>
		private void TreeViewItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				RestoreViewModelService.Instance.IsTreeContextMenuOpeningRaised(false);
				if (!((sender as TreeListItem).ContextMenu.Items.OfType<MenuItem>()).Any(item => item.Visibility == Visibility.Visible))
				{
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.Contxtmnu_Opened: " + ex.ToString());
			}

		}



		/// <summary>
		/// Column 0 stays at 30 pixels and the other columns share the remaining width. With a
		/// 1030-pixel list and versions shown, wid is 1000, giving 350, 200, 200 and 200. Column 4
		/// never drops below 150, which applies when wid is 750 or less. With versions hidden, the
		/// shares are 32%, 0, 32% and 36%.
		/// </summary>
		private void SearchResultView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				GridView gView = SearchResultView.View as GridView;

				var wid = SearchResultView.ActualWidth - 30;
				double one_width = 0.35;
				double two_width = 0.20;
				double three_width = 0.20;
				double four_width = 0.20;

				if (this.DataContext != null)
				{
					gView.Columns.ElementAt(0).Width = 30;
					RestoreGridViewModel gridViewVM = this.DataContext as RestoreGridViewModel;
					if (gridViewVM != null && gridViewVM.IsVersionColumnVisible)
					{
						gView.Columns.ElementAt(1).Width = wid * one_width;
						gView.Columns.ElementAt(2).Width = wid * two_width;
						gView.Columns.ElementAt(3).Width = wid * three_width;
						gView.Columns.ElementAt(4).Width = wid * four_width > 150 ? wid * four_width : 150;

					}
					else
					{
						gView.Columns.ElementAt(1).Width = wid * 0.32;
						gView.Columns.ElementAt(2).Width = wid * 0.00;
						gView.Columns.ElementAt(3).Width = wid * 0.32;
						gView.Columns.ElementAt(4).Width = wid * 0.36;
					}
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.SearchResultView_SizeChanged: " + ex.ToString());
			}
		}

		private void SearchResultView_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
		}

		/// <summary>
		/// Marks right presses on the search list as handled so they never reach the list or its
		/// items.
		/// </summary>
		private void SearchResultView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Resets the previously right-clicked row's background and remembers this row. It passes
		/// the row's content to SetSelectedItem so the menu acts on the clicked row even when it is
		/// not selected. It reports a list menu (true) to the service and cancels the menu when no
		/// item in it is visible.
		/// </summary>
		private void ListViewItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				if (lastItem != null && !lastItem.IsSelected)
				{
					lastItem.Background = transparent;
				}
				ListViewItem item = sender as ListViewItem;

				if (item != null)
				{
					lastItem = item;

					if (!item.IsSelected)
					{
						item.Background = transparent;
					}
					(SearchResultView.DataContext as RestoreGridViewModel).SetSelectedItem(item.Content);
				}

				RestoreViewModelService.Instance.IsTreeContextMenuOpeningRaised(true);
				if (!((sender as ListViewItem).ContextMenu.Items.OfType<MenuItem>()).Any(items => items.Visibility == Visibility.Visible))
				{
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.Contxtmnu_Opened: " + ex.ToString());
			}
		}

		/// <summary>
		/// Resets the background of a row that is not selected once its menu closes.
		/// </summary>
		private void ListViewItem_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			ListViewItem item = sender as ListViewItem;
			if (item != null && !item.IsSelected)
			{
				item.Background = transparent;
			}
		}

		private void ListViewItem_Selected(object sender, RoutedEventArgs e)
		{
			ListViewItem item = sender as ListViewItem;
			if (item != null && item.IsSelected)
				item.Background = transparent;
		}

		private void ListViewItem_Unselected(object sender, RoutedEventArgs e)
		{
			ListViewItem item = sender as ListViewItem;
			if (item != null)
				item.Background = transparent;
		}

		private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
		{
			if (sender is ListViewItem)
			{
				ListViewItem item = (ListViewItem)sender;
				if (!item.IsSelected)
					item.Background = transparent;
			}
		}

		private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
				if (sender is ListViewItem)
				{
					ListViewItem item = (ListViewItem)sender;
					if (!item.IsSelected)
						item.Background = transparent;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.ListViewItem_MouseLeave: " + ex.ToString());
			}
		}

		/// <summary>
		/// Sorts the search list when a header is clicked. The column's Header is itself a
		/// GridViewColumnHeader whose Tag holds the sort key; headers with a null or empty Tag are
		/// not sortable and are ignored.
		/// </summary>
		private void SearchResultView_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var gridVM = (this.DataContext as RestoreGridViewModel);
				if (gridVM != null)
				{
					var article = e.OriginalSource as GridViewColumnHeader;
					if (article != null)
					{
						var headerClicked = (article.Column.Header as GridViewColumnHeader);
						if (headerClicked != null)
						{
							if (headerClicked.Tag == null || string.IsNullOrEmpty(headerClicked.Tag.ToString()))
								return ;
							IdentifySortDir(headerClicked);
							PerformSort(gridVM, headerClicked);
						}
					}
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.SearchResultView_Click: " + ex.ToString());
			}
		}

		/// <summary>
		/// Header text changes only when the view model reports that the sort ran. The old header's
		/// marker is cleared, and the clicked header then shows "asc" or "desc".
		/// </summary>
		private void PerformSort(RestoreGridViewModel gridVM, GridViewColumnHeader header)
		{
			if (gridVM.Sort(header.Tag.ToString(), sortDir))
			{
				if (lastHeader != null)
					lastHeader.Content = "";

				lastHeader = header;
				if (sortDir)
					lastHeader.Content = "asc";
				else
					lastHeader.Content = "desc";
			}
		}

		/// <summary>
		/// A different column starts ascending, and the same column flips direction. Example: Name
		/// gives asc, Name again gives desc, then Size gives asc.
		/// </summary>
		private void IdentifySortDir(GridViewColumnHeader header)
		{
			if (lastHeader != header)
				sortDir = true;
			else
				sortDir = !sortDir;
		}

		/// <summary>
		/// Any show or hide of the search list clears the sort marker and forgets the last header.
		/// </summary>
		private void SearchResultView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ResetHeader();
		}

		/// <summary>
		/// The marker is also cleared when the enabled state changes while the list is empty.
		/// </summary>
		private void SearchResultView_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var list = sender as System.Windows.Controls.ListView;
			if (list != null && list.Items.Count == 0)
				ResetHeader();
		}

		private void ResetHeader()
		{
			if (lastHeader != null)
				lastHeader.Content = "";
			lastHeader = null;
		}

		/// <summary>
		/// After moving to another result page, ResetHeader removes the marker. The next header
		/// click then starts ascending, because lastHeader is null.
		/// </summary>
		private void PrevButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				(SearchResultView.DataContext as RestoreGridViewModel).SearchPrev();
				ResetHeader();
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.PrevButton_Click: " + ex.ToString());
			}
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				(SearchResultView.DataContext as RestoreGridViewModel).SearchNext();
				ResetHeader();
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.NextButton_Click: " + ex.ToString());
			}
		}

		/// <summary>
		/// Sorts the tree by the clicked header's text in lower case. Headers with empty content
		/// are ignored, and nothing happens when the header's DataContext is not the grid view
		/// model.
		/// </summary>
		private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				GridViewColumnHeader objGridViewColumnHeader = e.OriginalSource as GridViewColumnHeader;

				if (objGridViewColumnHeader != null && !String.IsNullOrEmpty(objGridViewColumnHeader.Content.ToString()))
				{
					var gridViewModel = objGridViewColumnHeader.DataContext as RestoreGridViewModel;
					if (gridViewModel == null)
						return;

					gridViewModel.SortByColumnName = objGridViewColumnHeader.Content.ToString().ToLowerInvariant();
					gridViewModel.SortRestoreTree();
				}
			} 
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.GridViewColumnHeader_Click: " + ex.ToString());
			}
		}
		/// <summary>
		/// Walks up from the gripper to its column header, then stops the drag step when it would
		/// shrink the column below MinWidth. When the columns are narrower than the tree, column 3
		/// widens to fill the gap. Example: with a 1000-pixel tree and columns of 400, 150, 120 and
		/// 200 (870 in total), column 3 becomes 1000 − 670 = 330 with versions shown, or 1000 − 550
		/// = 450 with them hidden, since column 2 is then left out.
		/// </summary>
		private void PART_HeaderGripper_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			var source = sender as DependencyObject;
			try
			{
				do
				{
					source = System.Windows.Media.VisualTreeHelper.GetParent(source);
				} while (source.GetType() != typeof(System.Windows.Controls.GridViewColumnHeader));

				var h = source as System.Windows.Controls.GridViewColumnHeader;
				if (h.ActualWidth + e.HorizontalChange < h.MinWidth)
					e.Handled = true;

				TreeList boundCtrl = this._tree1;
				GridView gView = boundCtrl.View as GridView;
				var wid = boundCtrl.ActualWidth;

				// The name column may have been resized by hand, so the level tracking restarts
				// and the next expansion re-checks its width.
				maxlvl = -1;
				if (this.DataContext != null)
				{
					RestoreGridViewModel gridViewVM = this.DataContext as RestoreGridViewModel;

					if (wid > (gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width + gView.Columns[3].Width))
					{
						if (gridViewVM != null && gridViewVM.IsVersionColumnVisible)
							gView.Columns[3].Width = wid - (gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width);
						else
							gView.Columns[3].Width = wid - (gView.Columns[0].Width + gView.Columns[1].Width);
					}
				}

			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.PART_HeaderGripper_DragDelta: " + ex.ToString());
			}
		}

		private void SearchResultView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}
		/// <summary>
		/// A press on a scroll bar is flagged and no start position is recorded, so the following
		/// mouse moves cannot start a drag.
		/// </summary>
		private void _tree1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (IsMouseOverScrollbar(sender as TreeList, e))
			{
				// If click is on the scroll bar, do not start drag
				isClickOnScrollbar = true;
				return;
			}
			isClickOnScrollbar = false;
			StartPosition = e.GetPosition(null);
		}

		/// <summary>
		/// A drag starts only while the left button is held and the pointer has moved past the
		/// system minimum on both axes. Example: a 10-pixel horizontal move with a 1-pixel vertical
		/// move does not start one.
		/// </summary>
		private void _tree1_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (isClickOnScrollbar)
					return;
				Vector diff = StartPosition - e.GetPosition(null);

				if (e.LeftButton == MouseButtonState.Pressed && Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance &&
					Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					FileStream fileTemp = null;
					TreeNode draggedItem = (sender as TreeList).SelectedNode;
					// The node named "my brivedor" (any case) is never dragged. No new drag starts
					// while one is pending.
					if (draggedItem == null || draggedItem.Tag.Name.ToLowerInvariant() == "my brivedor" || bIsDragDropRestore == true)
					{
						return;
					}
					// The path is the temp folder, then "__DragNDrop__Temp__", then the node name,
					// then ".tmp"; the node name is used as it is.
					string tmpFilePath = string.Format("{0}{1}{2}.tmp", System.IO.Path.GetTempPath(), "__DragNDrop__Temp__", draggedItem.Tag.Name);
					bIsDragDropRestore = true;

					try
					{
						// An empty file is created and closed before the drag, so the file-drop
						// data names a file that exists. If creating it fails, the failure is
						// logged and the drag still goes ahead.
						fileTemp = new FileStream(tmpFilePath, FileMode.Create);
					}
					catch (Exception ex)
					{
						objUtil.Write_UITrace("_tree1_MouseMove stream: " + ex.Message);
					}

					if (fileTemp != null)
					{
						fileTemp.Flush();
						fileTemp.Close();
						fileTemp.Dispose();
					}

					string[] fileForDragDrop = { tmpFilePath };
					DataObject dragData = new DataObject(DataFormats.FileDrop, fileForDragDrop);

					try
					{
						// DoDragDrop returns only when the drop ends. A result of None means
						// nothing took the file, so the flags are cleared and the watchers are
						// switched off. For any other result the flag stays set for
						// _tree1_MouseLeave.
						if (DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move) == DragDropEffects.None)
						{
							bDoDragDropRestore = false;
							bIsDragDropRestore = false;
							Drivewatcher.EnableFileWatchers(false);
						}
					}
					catch (Exception)
					{
						objUtil.Write_UITrace("DoDragDrop failed");
					}

					// The temp file is removed after the drag whatever the drop result was.
					if (System.IO.File.Exists(tmpFilePath))
						System.IO.File.Delete(tmpFilePath);
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in _tree1_MouseMove : " + ex.Message);

			}
		}

		/// <summary>
		/// Hit-tests the pointer on the tree and walks up the visual parents from the hit element.
		/// It returns true as soon as one is a ScrollBar, and false when nothing is hit or the walk
		/// fails.
		/// </summary>
		private bool IsMouseOverScrollbar(TreeList treeList, MouseEventArgs e)
		{
			try
			{
				HitTestResult hitTestResult = VisualTreeHelper.HitTest(treeList, e.GetPosition(treeList));
				if (hitTestResult == null)
					return false;
				DependencyObject dependencyObject = hitTestResult.VisualHit;
				while (dependencyObject != null)
				{
					if(dependencyObject is System.Windows.Controls.Primitives.ScrollBar)
					{
						return true;
					}
					dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
				}
				return false;

			} catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.IsMouseOverScrollbar : " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Leaving the tree always clears the scroll-bar flag. Only while a drag is pending does it
		/// give the selected node's TreeDetails to the watcher and create its file watchers. The
		/// pending flag is cleared only when a node is selected.
		/// </summary>
		private void _tree1_MouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
				isClickOnScrollbar = false;
				if (bIsDragDropRestore == false)
				{
					return;
				}

				TreeNode draggedItem = (sender as TreeList).SelectedNode;
				if (draggedItem != null)
				{
					TreeDetails tagDetail = draggedItem.Tag;
					Drivewatcher.objDragItem = tagDetail;

					Drivewatcher.CreateFileWatchers();

					bIsDragDropRestore = false;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in _tree1_MouseLeave : " + ex.Message);
			}
		}

		/// <summary>
		/// Behaves like the tree gripper handler but for the search list: after the MinWidth check,
		/// column 4 takes the width left after columns 0 to 2, and only when the list is wider than
		/// columns 0 to 3 together.
		/// </summary>
		private void PART_HeaderGripper_DragDelta_forSearch(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			var source = sender as DependencyObject;
			
			do
			{
				source = System.Windows.Media.VisualTreeHelper.GetParent(source);
			} while (source.GetType() != typeof(System.Windows.Controls.GridViewColumnHeader));

			var h = source as System.Windows.Controls.GridViewColumnHeader;
			if (h.ActualWidth + e.HorizontalChange < h.MinWidth)
				e.Handled = true;

			System.Windows.Controls.ListView boundCtrl = this.SearchResultView;
			GridView gView = boundCtrl.View as GridView;
			
			var wid = boundCtrl.ActualWidth;

			if (this.DataContext != null)
			{
				if (wid > (gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width + gView.Columns[3].Width))
				{
					gView.Columns[4].Width = wid - (gView.Columns[0].Width + gView.Columns[1].Width+ gView.Columns[2].Width);
				}
			}
		}
		
		/// <summary>
		/// Passes the header checkbox's nullable state, which may be null for a three-state box, to
		/// the trash select-all command.
		/// </summary>
		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			var gridViewVM = this.DataContext as RestoreGridViewModel;
			var SelectAllcheckbox = sender as System.Windows.Controls.CheckBox;
			gridViewVM.NonDedupTrashSelectAllCommandExecute(SelectAllcheckbox.IsChecked);
		}

		private void GridViewColumnHeader_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Unchecking any single item clears the header checkbox state; checking an item leaves it
		/// unchanged.
		/// </summary>
		private void ItemsCheckBox_Click(object sender, RoutedEventArgs e)
		{
			if ((sender as System.Windows.Controls.CheckBox).IsChecked == false)
				(this.DataContext as RestoreGridViewModel).ToggleHeaderCheckboxState = false;
		}

		private void NonDedupSelectCB_unchecked(object sender, RoutedEventArgs e)
		{
			(this.DataContext as RestoreGridViewModel).ToggleHeaderCheckboxState = false;
		}

		private void NonDedupSelectCB_Checked(object sender, RoutedEventArgs e)
		{
			(this.DataContext as RestoreGridViewModel).NonDedupTrashUnSelectAllCommandExecute();
		}

		/// <summary>
		/// Swallows double-clicks so they never reach the header gripper.
		/// </summary>
		private void PART_HeaderGripper_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Uses the same shares as the search list, but without taking 30 off for the fixed first
		/// column. On a 1000-pixel list with versions shown, the columns are 30, 350, 200, 200 and
		/// 200.
		/// </summary>
		private void NondedupTrash_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				GridView gView = NonDedupTrashView.View as GridView;
				var wid = NonDedupTrashView.ActualWidth;
				double one_width = 0.35;
				double two_width = 0.20;
				double three_width = 0.20;
				double four_width = 0.20;

				if (this.DataContext != null)
				{
					gView.Columns.ElementAt(0).Width = 30;
					RestoreGridViewModel gridViewVM = this.DataContext as RestoreGridViewModel;
					if (gridViewVM != null && gridViewVM.IsVersionColumnVisible)
					{
						gView.Columns.ElementAt(1).Width = wid * one_width;
						gView.Columns.ElementAt(2).Width = wid * two_width;
						gView.Columns.ElementAt(3).Width = wid * three_width;
						gView.Columns.ElementAt(4).Width = wid * four_width > 150 ? wid * four_width : 150;
					}
					else
					{
						gView.Columns.ElementAt(1).Width = wid * 0.32;
						gView.Columns.ElementAt(2).Width = wid * 0.00;
						gView.Columns.ElementAt(3).Width = wid * 0.32;
						gView.Columns.ElementAt(4).Width = wid * 0.36;
					}

				}

			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.SearchResultView_SizeChanged: " + ex.ToString());
			}
		}

		/// <summary>
		/// Same fill rule as the search gripper handler, for the trash list; it also resets maxlvl.
		/// </summary>
		private void PART_HeaderGripper_DragDelta_Nondedup(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			var source = sender as DependencyObject;

			do
			{
				source = System.Windows.Media.VisualTreeHelper.GetParent(source);
			} while (source.GetType() != typeof(System.Windows.Controls.GridViewColumnHeader));

			var h = source as System.Windows.Controls.GridViewColumnHeader;
			if (h.ActualWidth + e.HorizontalChange < h.MinWidth)
				e.Handled = true;

			System.Windows.Controls.ListView boundCtrl = this.NonDedupTrashView;
			GridView gView = boundCtrl.View as GridView;
			
			maxlvl = -1;
			var wid = boundCtrl.ActualWidth;
			if (this.DataContext != null)
			{
				if (wid > (gView.Columns[0].Width + gView.Columns[1].Width + gView.Columns[2].Width + gView.Columns[3].Width))
				{
					gView.Columns[4].Width = wid - (gView.Columns[0].Width + gView.Columns[1].Width+ gView.Columns[2].Width);
				}
			}
		}

		/// <summary>
		/// Alt combinations (Key.System) stay unhandled so they keep their normal handling. Every
		/// other key goes to the view model's HandleKeyPressed and is marked handled.
		/// </summary>
		void _tree1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.System)
			{
				e.Handled = false; // alt button pressed : handle left-right button in accessibility
				return;
			}
			FrameworkElement sdr = sender as FrameworkElement;
			if (sdr != null)
			{
				RestoreGridViewModel gVM = sdr.DataContext as RestoreGridViewModel;
				if (gVM != null)
				{
					gVM.HandleKeyPressed(e.Key);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// The expander's Tag is its node. The press arrives before the node expands, so only a
		/// collapsed, expandable node deeper than maxlvl widens the name column.
		/// </summary>
		private void RowExpander_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				TreeNode t = (sender as FrameworkElement).Tag as TreeNode;
				lvl = t.Level;
				if (lvl > maxlvl && t.IsExpandable && !t.IsExpanded)
				{
					NameCloumnAdjust(t);
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("error in RestoreonlineMainPage.RowExpander_PreviewMouseLeftButtonDown " + ex.ToString());
			}
		}

		/// <summary>
		/// Raised by the view model with a node that is already expanded, so here the check is
		/// IsExpanded, unlike in the expander handler.
		/// </summary>
		void RestoreOnlineMainPage_GridViewColumnWidth(TreeNode t)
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
		/// Space is handled on key up, after the node's check state has toggled, so with Shift the
		/// nodes in between get the node's current state. Right arrow stores the item and the
		/// selected node so focus can be restored after a load, and widens the name column for an
		/// expanded node deeper than maxlvl.
		/// </summary>
		private void TreeListItem_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == System.Windows.Input.Key.Space)
				{
					if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
					{
						TreeNode t = (sender as TreeListItem).Node;
						_tree1.SetIsCheckedNodesInBetween(t, t.IsChecked);
					}
					_tree1.LastCheckedNode = (sender as TreeListItem).Node;
				}
				else if (e.Key == Key.Right)
				{
					focusPendingItem = sender as TreeListItem;
					TreeNode t = focusPendingNode = _tree1.SelectedNode;
					lvl = t.Level;
					if (t.IsExpanded && lvl > maxlvl)
					{
						NameCloumnAdjust(t);
					}
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("error in RestoreonlineMainPage.TreeListItem_KeyUp " + ex.ToString());
			}
		}

		/// <summary>
		/// When loading stops and a focus request from the Right key is pending, the node is
		/// brought into focus on the UI dispatcher and the request is cleared, so it is applied
		/// only once.
		/// </summary>
		void RestoreOnlineMainPage_IsRestoreTreeLoadCompleted(bool IsTreeLoading)
		{
			try
			{
				if (!IsTreeLoading && focusPendingItem != null && focusPendingNode != null)
				{
					System.Windows.Application.Current.Dispatcher.Invoke(new Action(()=>
						{
						focusPendingItem.BringToFocus(focusPendingNode);
					}));
					focusPendingItem = null;
					focusPendingNode = null;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("error in RestoreonlineMainPage.RestoreOnlineMainPage_IsRestoreTreeLoadCompleted " + ex.ToString());
			}
		}

		/// <summary>
		/// The base width is BusyIndiactor width / sizefactor. If an earlier peak (maxlvlp) is
		/// deeper than the new level, the width is reset to base + maxlvlp × 30; otherwise the peak
		/// is raised to the new level. Example: base 200, maxlvlp 3 and a level-1 expansion give
		/// 200 + 90 = 290. The column then grows by at most 30 per call while it is below base +
		/// maxlvl × 30.
		/// </summary>
		private void NameCloumnAdjust(TreeNode t)
		{
			maxlvl = lvl;
			if (this.maxlvlp > this.maxlvl)
			{
				this.gView.Columns[0].Width = (BusyIndiactor.ActualWidth / sizefactor) + (this.maxlvlp * 30);
			}
			else
			{
				this.maxlvlp = maxlvl;
			}
			if (this.gView.Columns[0].Width < ((BusyIndiactor.ActualWidth / sizefactor) + (this.maxlvl * 30)))
			{
				this.gView.Columns[0].Width = this.gView.Columns[0].Width + 30;
				// For a collapsed node that was expanded before and sits above the peak, the peak
				// drops by one level, and maxlvl is set to match.
				if (this.maxlvlp > lvl && !t.IsExpanded && t.IsExpandedOnce)
				{
					this.maxlvl = this.maxlvlp = --this.maxlvlp;
				}
			}
		}

		/// <summary>
		/// The preview fires before the checkbox toggles, so Shift-clicking sets the nodes in
		/// between to the state the node is about to take. The node then becomes the anchor for the
		/// next range.
		/// </summary>
		private void NodeChkBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				TreeNode t = (sender as System.Windows.Controls.CheckBox).Tag as TreeNode;
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					_tree1.SetIsCheckedNodesInBetween(t, !t.IsChecked);
				}
				_tree1.LastCheckedNode = t;
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.NodeChkBox_PreviewMouseUp: " + ex.ToString());
			}
		}

		/// <summary>
		/// Finds the SubMenuBorder part in the menu's template and gives it rounded corners, a
		/// white background and a border color parsed from a hex string. Nothing changes when the
		/// template has no such part.
		/// </summary>
		private void RestoreVersionsMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			MenuItem menu = sender as MenuItem;
			Border submenuBorder = menu.Template.FindName("SubMenuBorder", menu) as Border;
			if (submenuBorder != null)
			{
				submenuBorder.CornerRadius = new CornerRadius(5, 5, 5, 5);
				submenuBorder.Background = System.Windows.Media.Brushes.White;
				submenuBorder.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF45648C"));
			}
		}

		/// <summary>
		/// These locals hide the focus-pending fields. Selecting a row brings its node into focus
		/// at once and stores nothing.
		/// </summary>
		private void TreeListItem_Selected(object sender, RoutedEventArgs e)
		{
			try
			{
				TreeListItem focusPendingItem = sender as TreeListItem;
				TreeNode focusPendingNode = (sender as TreeListItem).Node;
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
					{
					focusPendingItem.BringToFocus(focusPendingNode);
				}));
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.TreeListItem_Selected: " + ex.ToString());
			}
		}

		/// <summary>
		/// Clicking a node's checkbox also selects the node held in the checkbox's Tag.
		/// </summary>
		private void CheckBox_Click_ForSelection(object sender, RoutedEventArgs e)
		{
			try
			{
				_tree1.SelectedItem = (sender as System.Windows.Controls.CheckBox).Tag;

			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in RestoreOnlineMainPage.CheckBox_Click_ForSelection: " + ex.ToString());
			}
		}

        /// <summary>
        /// The first checkbox click sets the anchor. A later click with Shift selects the range,
        /// and a later click without it leaves the anchor as it was. Example: click row 2, click
        /// row 5, then Shift-click row 7, and rows 2 to 7 are selected.
        /// </summary>
        private void CheckBox_Select(object sender, RoutedEventArgs  e)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as SearchResultModel;
                if (_firstSelectedItem == null)
                {
                    _firstSelectedItem = selectedItem;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    SelectRange(_firstSelectedItem , selectedItem);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.CheckBox_Select: " + ex.ToString());
            }
        } 

        private void SelectRange(SearchResultModel first, SearchResultModel last)
        {
            try
            {
                // Indexes come from the list's current order, so the range follows the rows as
                // displayed. Swapping the indexes lets the range run in either direction.
                int firstIndex = SearchResultView.Items.IndexOf(first);
                int lastIndex = SearchResultView.Items.IndexOf(last);
                if (firstIndex>lastIndex)
                {
                    // Swap values bet firstIndex & lastIndex
                    int temp = firstIndex ; 
                    firstIndex = lastIndex ; 
                    lastIndex = temp ; 
                }
                // Each row in the range is added to the list selection and also marked IsSelected
                // on its model.
                for (int i=firstIndex;i<=lastIndex;i++)
                {
                    SearchResultView.SelectedItems.Add(SearchResultView.Items[i]);
                    (SearchResultView.Items[i] as SearchResultModel).IsSelected = true;
                }
                _firstSelectedItem = null;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreOnlineMainPage.SelectRange: " + ex.ToString());
            }
          }

		/// <summary>
		/// Enter in the search box runs the view model's search command with no parameter.
		/// </summary>
		private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				(this.DataContext as RestoreGridViewModel).ContextMenuSearchCommand.Execute(null);
			}
		}
	}
}
