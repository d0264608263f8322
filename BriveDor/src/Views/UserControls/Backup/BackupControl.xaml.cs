/*
 * Backup item grid with a header, an expander and a context menu; the host sets the header text
 * and the visibility of the expand, collapse and archive cleanup features through dependency
 * properties. The context menu is built on each opening from the grid's state, the clipboard, the
 * lock flag of the BackupGridViewModel in the data source, and whether the user is a dedup server
 * user. Left clicks toggle rows in and out of the selection without Ctrl or Shift. A request
 * raised through ViewModelService opens the archive cleanup dialog only when archive cleanup is
 * enabled for this control.
 */
using IDComponent.Utility;
using BriveDor.ViewModels.Backup;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;


namespace BriveDor.Views.UserControls.Backup
{
    /// <summary>
    /// Interaction logic for BackupControl.xaml
    /// </summary>
    public partial class BackupControl : UserControl
    {
        public BackupControl()
        {
            InitializeComponent();
            // The handler is added to the shared ViewModelService instance, so every BackupControl
            // that has been built receives each archive cleanup request.
            ViewModelService.Instance.LoadArchiveCleanupWindow += Instance_LoadArchiveCleanupWindow;
        }

        private void Instance_LoadArchiveCleanupWindow(List<string> selectedBackupSetItems)
        {
            // Controls that leave ArchiveCleanupVisibility at its Collapsed default ignore the
            // request.
            if (this.ArchiveCleanupVisibility == System.Windows.Visibility.Visible)
            {
                ArchiveCleanupWindow dailog = new ArchiveCleanupWindow(selectedBackupSetItems);
                dailog.Owner = Window.GetWindow(this);
                // The owning window is disabled before ShowDialog, which blocks here until the
                // dialog closes.
                dailog.Owner.IsEnabled = false;
                dailog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dailog.ShowDialog();
            }
        }


        public string GridHeaderTextBlock
        {
            get { return (string)GetValue(GridHeaderTextBlockProperty); }
            set { SetValue(GridHeaderTextBlockProperty, value); }
        }

        public System.Windows.Visibility FullScreenExpandVisibility
        {
            get { return (System.Windows.Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set { SetValue(FullScreenExpandVisibilityProperty, value); }
        }

        public System.Windows.Visibility CollapseButtonVisibility
        {
            get { return (System.Windows.Visibility)GetValue(CollapseButtonVisibilityProperty); }
            set { SetValue(CollapseButtonVisibilityProperty, value); }
        }

        public Visibility ArchiveCleanupVisibility
        {
            get { return (Visibility)GetValue(ArchiveCleanupVisibilityProperty); }
            set { SetValue(ArchiveCleanupVisibilityProperty, value); }

        }


        /// <summary>
        /// No metadata is given, so the header text defaults to null until the host sets it.
        /// </summary>
        public static readonly DependencyProperty GridHeaderTextBlockProperty =
            DependencyProperty.Register("GridHeaderTextBlock",
                                        typeof(string),
                                        typeof(BackupControl));

        public static readonly DependencyProperty FullScreenExpandVisibilityProperty =
            DependencyProperty.Register("FullScreenExpandVisibility",
                                        typeof(System.Windows.Visibility),
                                        typeof(BackupControl),
                                        new FrameworkPropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty CollapseButtonVisibilityProperty =
            DependencyProperty.Register("CollapseButtonVisibility",
                                        typeof(System.Windows.Visibility),
                                        typeof(BackupControl),
                                        new FrameworkPropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Collapsed by default, which keeps both the archive cleanup menu item and the cleanup
        /// dialog off unless the host sets this to Visible.
        /// </summary>
        public static readonly DependencyProperty ArchiveCleanupVisibilityProperty =
         DependencyProperty.Register("ArchiveCleanupVisibility",
                                     typeof(Visibility),
                                     typeof(BackupControl),
                                     new FrameworkPropertyMetadata(Visibility.Collapsed));
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Setting Handled cancels the menu, so no menu appears while the modify button is
                // hidden.
                if (!modifyButton.IsVisible)
                {
                    e.Handled = true;
                    return;
                }
                // The DataContext is expected to be a DataSourceProvider whose Data is a
                // BackupGridViewModel.
                bool isLocked = ((BackupGridViewModel)((DataSourceProvider)DataContext).Data).IsBackupContentLocked;
                archiveCleanup.Visibility = ArchiveCleanupVisibility;
                // Paste is offered only when the clipboard yields at least one entry and the
                // backup content is not locked.
                bool canPaste = Util.CopyFromClipboard().Count > 0 && !isLocked;
                refreshItem.Visibility = !UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Remove all, copy all and remove selected all need rows, so they share one
                // visibility taken from the grid.
                removeAllItem.Visibility = copyAllItem.Visibility = removeSelectedItem.Visibility = backupGrid.HasItems ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                pasteItem.Visibility = canPaste ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // An empty grid hides archive cleanup even when the host allows it.
                if (!backupGrid.HasItems && this.archiveCleanup.Visibility == System.Windows.Visibility.Visible)
                {
                    this.archiveCleanup.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The menu is cancelled when no row, paste or cleanup entry would show; for
                // example, an empty grid with an empty clipboard gives no menu even if the refresh
                // item is visible.
                if (!backupGrid.HasItems && !canPaste && this.archiveCleanup.Visibility == System.Windows.Visibility.Collapsed)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A header click can only collapse the expander, and only when the collapse button is
            // shown.
            if (this.CollapseButtonVisibility == System.Windows.Visibility.Visible)
            {
                if (this.expander.IsChecked == true)
                {
                    this.expander.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Replaces plain-click selection with toggling. Clicks on a scrollbar, or with Ctrl or
        /// Shift held, are left to the grid's default handling. A click outside any row keeps only
        /// the last selected item, so with A, B and C selected only C stays. A click on a row
        /// removes its item if it is selected and adds it otherwise.
        /// </summary>
        private void BackupItemsOuterGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (IsMouseOverScrollbar(backupGrid, e) || IsModifierKeyPressed())
                    return;
                var dependencyObj = TryFindParent<DataGridRow>(e.OriginalSource as DependencyObject);
                if (dependencyObj == null)
                {
                    if (backupGrid.SelectedItems.Count > 0)
                    {
                        var lastSelectedItem = backupGrid.SelectedItems[backupGrid.SelectedItems.Count - 1];
                        backupGrid.SelectedItems.Clear();
                        backupGrid.SelectedItem = lastSelectedItem;
                    }
                }
                else
                {
                    // Despite its name this is a bool that is true when the clicked row's item is
                    // already selected.
                    var selectedIndex = backupGrid.SelectedItems.Contains(dependencyObj.Item);
                    if (selectedIndex)
                        backupGrid.SelectedItems.Remove(dependencyObj.Item);
                    else
                        backupGrid.SelectedItems.Add(dependencyObj.Item);
                }
                // Handled stays false so the event goes on to the controls under the pointer.
                e.Handled = false;
            }
            catch (Exception ex)
            {
            }
        }

        private bool IsModifierKeyPressed()
        {
            // Only Ctrl and Shift count; a click with Alt held is still handled as a toggle.
            return Keyboard.IsKeyDown(Key.LeftCtrl) ||
                   Keyboard.IsKeyDown(Key.RightCtrl) ||
                   Keyboard.IsKeyDown(Key.LeftShift) ||
                   Keyboard.IsKeyDown(Key.RightShift);
        }
        /// <summary>
        /// Walks up the visual tree by recursion, starting at the child's parent, so the child
        /// itself is never returned; yields the nearest ancestor of type T, or null once the root
        /// is passed.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
                return null;
            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return TryFindParent<T>(parentObject);
        }

        private bool IsMouseOverScrollbar(DataGrid dataGrid, MouseEventArgs e)
        {
            try
            {

                // Hit-tests at the pointer position relative to the grid, then walks up from the
                // hit visual; a hit inside any ScrollBar gives true.
                HitTestResult result = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));

                if (result == null)
                {
                    return false;
                }

                DependencyObject obj = result.VisualHit;

                while (obj != null)
                {
                    if (obj is System.Windows.Controls.Primitives.ScrollBar)
                    {
                        return true;
                    }

                    obj = VisualTreeHelper.GetParent(obj);
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure while testing is read as "not over a scrollbar", so the click goes
                // on to selection handling.
                return false;
            }
            }


        }
    }
