/*
 * Code-behind for the backup items grid. It opens the archive cleanup dialog when the view model
 * service raises its request, and it exposes dependency properties that show or hide parts of the
 * control. It also adjusts the grid's context menu and mouse selection. ArchiveCleanupVisibility
 * gates both the dialog and the menu's cleanup entry, and CollapseButtonVisibility gates the
 * header click that unchecks the expander. Left clicks are intercepted in the preview phase so
 * that a plain click toggles a row in or out of the selection, with visual tree walks that find
 * the clicked row and skip scrollbar clicks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BriveDor.Models.DataGrid.Backup;
using BriveDor.ViewModels.Backup;
using BriveDor.ViewModels.Base;
using BriveDor.Views.CustomControls.DataGrid; 
using BriveDor.Views.Windows;
using IDComponent.Utility;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.Utility;
namespace BriveDor.Views.UserControls.Backup
{
    public partial class BackupControl : UserControl
    {
        #region 
        public BackupControl()
        {
            InitializeComponent();
            // Every constructed control subscribes, so each live instance receives the request,
            // but only instances whose ArchiveCleanupVisibility is Visible react to it.
            ViewModelService.Instance.LoadArchiveCleanupWindow += Instance_LoadArchiveCleanupWindow;
        }
        #endregion
        private void Instance_LoadArchiveCleanupWindow(List<string> selectedBackupSetItems)
        {
            if (ArchiveCleanupVisibility == Visibility.Visible)
            {
                ArchiveCleanupWindow archiveCleanupWindow = new ArchiveCleanupWindow(selectedBackupSetItems);
                // The owning window is disabled and the dialog is shown modally, centered on it.
                // ShowDialog blocks until the dialog closes.
                archiveCleanupWindow.Owner = Window.GetWindow(this);
                archiveCleanupWindow.Owner.IsEnabled = false;
                archiveCleanupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                archiveCleanupWindow.ShowDialog();
            }
        }
        #region Dependency Properties
        /// <summary>
        /// No metadata is given, so the header text defaults to null.
        /// </summary>
        public static readonly DependencyProperty GridHeaderTextBlockProperty
            = DependencyProperty.Register("GridHeaderTextBlock", typeof(string), typeof(BackupControl));

        public string GridHeaderTextBlock
        {
            get { return (string)GetValue(GridHeaderTextBlockProperty); }
            set { SetValue(GridHeaderTextBlockProperty, value); }
        }


        /// <summary>
        /// This property and the two below default to Collapsed, so the parts they gate stay hidden
        /// or inactive until a parent sets them to Visible.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty
            = DependencyProperty.Register(nameof(FullScreenExpandVisibility),
                typeof(Visibility), typeof(BackupControl),
                new FrameworkPropertyMetadata(Visibility.Collapsed)
                );
        public Visibility FullScreenExpandVisibility
        {
            get { return (Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set { SetValue(FullScreenExpandVisibilityProperty, value); }
        }


        public static readonly DependencyProperty CollapseButtonVisibilityProperty
            = DependencyProperty.Register(nameof(CollapseButtonVisibility),
                typeof(Visibility), typeof(BackupControl),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility CollapseButtonVisibility
        {
            get { return (Visibility)GetValue(CollapseButtonVisibilityProperty); }
            set { SetValue(CollapseButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ArchiveCleanupVisibilityProperty
           = DependencyProperty.Register(nameof(ArchiveCleanupVisibility),
               typeof(Visibility), typeof(BackupControl),
               new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility ArchiveCleanupVisibility
        {
            get { return (Visibility)GetValue(ArchiveCleanupVisibilityProperty); }
            set { SetValue(ArchiveCleanupVisibilityProperty, value); }
        }
        #endregion
        #region Copy/Paste handlers

        /// <summary>
        /// Recomputes item visibilities each time the menu opens. It sets Handled to stop the menu
        /// from opening when modifyButton is hidden or when there would be nothing useful to show.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (modifyButton.IsVisible == false)
                {
                    e.Handled = true;
                    return;
                }

                // Assumes DataContext is a DataSourceProvider whose Data is a BackupGridViewModel.
                // If not, the cast throws, and the empty catch lets the menu open with whatever
                // visibilities were already set.
                var viewModel = (BackupGridViewModel)((DataSourceProvider)DataContext).Data;
                var archiveCleanupContent = viewModel.IsBackupContentLocked;

                archiveCleanup.Visibility = ArchiveCleanupVisibility;
                
                // Paste is offered only when the clipboard helper returns at least one entry and
                // the backup content is not locked.
                var canPaste = (IDComponent.Utility.Util.CopyFromClipboard().Count > 0) && !archiveCleanupContent;

                // Refresh is hidden for users that the dedup helper reports as dedup server users.
                refreshItem.Visibility = !UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username) ? Visibility.Visible : Visibility.Collapsed;

                removeAllItem.Visibility = copyAllItem.Visibility = removeSelectedItem.Visibility = backupGrid.HasItems ? Visibility.Visible : Visibility.Collapsed;

                pasteItem.Visibility = canPaste ? Visibility.Visible : Visibility.Collapsed;

                // An empty grid hides archive cleanup even when ArchiveCleanupVisibility allows
                // it.
                if (!backupGrid.HasItems && archiveCleanup.Visibility == Visibility.Visible)
                {
                    archiveCleanup.Visibility = Visibility.Collapsed;
                }

                // With no rows, nothing to paste and no cleanup entry, the menu is cancelled even
                // if the refresh item would be visible.
                if (!backupGrid.HasItems && canPaste == false && archiveCleanup.Visibility == Visibility.Collapsed)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
               
            }
        }
        #endregion
        //Unchecks the collapse toggle when "Backup Items" is clicked
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Has no effect while CollapseButtonVisibility is anything other than Visible.
            if (CollapseButtonVisibility == Visibility.Visible)
            {
                if (expander.IsChecked == true)
                    expander.IsChecked = false;
            }
        }

        /// <summary>
        /// Runs in the tunnelling phase, before the grid handles the click. A plain left click on a
        /// row toggles that row's selection, and a click outside any row reduces the selection to a
        /// single item.
        /// </summary>
        private void BackupItemsOuterGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //if clicked on scrollbar then just scroll and completely avoid selection handling
                if (IsMouseOverScrollbar(backupGrid, e))
                {
                    return;
                }

                // Ctrl and Shift clicks return early so that the grid's own modifier-key selection
                // handling applies unchanged.
                if (IsModifierKeyPressed())
                {
                    return;
                }

                // OriginalSource is the element actually hit, such as a cell's text, so the row is
                // found by walking up its visual ancestors. A failing cast, or GetParent throwing
                // on a non-visual element, is swallowed by the empty catch.
                DataGridRow row = TryFindParent<DataGridRow>((DependencyObject)e.OriginalSource);
                if (row is null)
                {
                    if (backupGrid.SelectedItems.Count > 0)
                    {
                        // Keeps only the last entry of SelectedItems. With three rows selected,
                        // the third one added stays selected and the other two are dropped.
                        object SelectedItem = backupGrid.SelectedItems[backupGrid.SelectedItems.Count - 1];
                        backupGrid.SelectedItems.Clear();
                        backupGrid.SelectedItem = SelectedItem;
                    }
                }
                else
                {
                    // Toggles membership: a selected row is removed and an unselected row is
                    // added, so plain clicks build up a multi-row selection.
                    if (backupGrid.SelectedItems.Contains(row.Item))
                    {
                        backupGrid.SelectedItems.Remove(row.Item);
                    }
                    else
                    {
                        backupGrid.SelectedItems.Add(row.Item);
                    }
                }
                // Left unhandled so the event keeps routing to the grid and to other handlers.
                e.Handled = false;
            }
            catch (Exception)
            {
            }
        }

        private bool IsModifierKeyPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)
                || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        /// <summary>
        /// Climbs one visual parent per recursive call and returns the nearest ancestor of type T,
        /// never the child itself. It returns null on reaching the root. VisualTreeHelper.GetParent
        /// throws for elements that are not visuals, so callers need their own catch.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (ReferenceEquals(parentObject, null))
            {
                return null;
            }

            T parent = parentObject as T;
            if (ReferenceEquals(parent, null))
            {
                return TryFindParent<T>(parentObject);
            }
            return parent;
        }

        /// <summary>
        /// Hit-tests the grid at the mouse position and climbs from the hit visual toward the root,
        /// returning true if any ancestor is a ScrollBar. The climb does not stop at the grid, and
        /// a miss or any exception yields false.
        /// </summary>
        private bool IsMouseOverScrollbar(DataGrid dataGrid, MouseEventArgs e)
        {
            try
            {
                HitTestResult hit = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));
                if (hit is null)
                {
                    return false;
                }

                DependencyObject objectHit;
                for (objectHit = hit.VisualHit; objectHit != null; objectHit = VisualTreeHelper.GetParent(objectHit))
                {
                    if (objectHit is System.Windows.Controls.Primitives.ScrollBar)
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
