/*
 * Lets the user edit the exclusion list held in SettingsViewModel.ExcludeItems, one text box per
 * DataGrid row. A box enters edit mode on double click, or on load when it is empty. It commits
 * when it loses focus, on Escape, on a mouse up in the grid, or when the view model raises
 * RemoveFocusEvent. A commit rejects whole-drive roots, trims the text, renames the matching item
 * and reverts the box to its old text if the result is empty or a duplicate.
 * DeleteDuplicateOrEmptyRow then prunes the list. CurrentTextBox, CurrentTextBoxOldText and
 * currentBorder carry the edit between handlers, and vm is only set in UserControl_Loaded, so
 * handlers that use it rely on Loaded having run first.
 */
using BriveDor.ViewModels.Settings;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.Views.UserControls.Message_Popup;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BriveDor.Views.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for ExclusionsControl.xaml
    /// </summary>
    public partial class ExclusionsControl : UserControl
    {
        /// <summary>
        /// Border drawn around the box being edited. A non-null value means an edit is open:
        /// txtEdit_LostFocus and PartialGrid_MouseUp commit only while it is set, and the commit
        /// clears it.
        /// </summary>
        Border currentBorder;
        /// <summary>
        /// Attached property that UserControl_Loaded sets on this control with the control itself
        /// as the value.
        /// </summary>
        public static readonly DependencyProperty CurrentUserControlProperty =
        DependencyProperty.RegisterAttached(
        "CurrentUserControl", // The name of the attached property
        typeof(UserControl), // The type of the attached property
        typeof(ExclusionsControl), // The owner type of the attached property
        new PropertyMetadata(null));

        /// <summary>
        /// Last text box that entered edit mode. It is kept after the edit closes, so the
        /// popup-closed handler can still return focus to it.
        /// </summary>
        private TextBox CurrentTextBox;
        /// <summary>
        /// Text the box held when editing began. The commit uses it to find the item to rename and
        /// restores it when the new text is empty or duplicated.
        /// </summary>
        private string CurrentTextBoxOldText;
        bool isOkButtonClicked;
        /// <summary>
        /// Assigned from DataContext in UserControl_Loaded; every handler that dereferences it
        /// needs that to have happened first.
        /// </summary>
        SettingsViewModel vm;

        public ExclusionsControl()
        {
            InitializeComponent();
            PopupWithOkButton briveDorMessageBoxForm = new PopupWithOkButton();
            // The handler is attached through the type name rather than the instance created
            // above, so it listens to the type-level PopupClosed event.
            PopupWithOkButton.PopupClosed += BriveDorMessageBoxForm_PopupClosed;
        }

        /// <summary>
        /// Runs when the view model asks for focus removal: it commits the open edit exactly as a
        /// lost focus would (the null args are never read), then prunes rows.
        /// </summary>
        private void Vm_RemoveFocusEvent()
        {
            txtEdit_LostFocus(CurrentTextBox, null);
            DeleteDuplicateOrEmptyRow();
        }
        public static void SetCurrentUserControl(UIElement element, UserControl value)
        {
            element.SetValue(CurrentUserControlProperty, value);
        }
        public static UserControl GetCurrentUserControl(UIElement element)
        {
            return (UserControl)element.GetValue(CurrentUserControlProperty);
        }

        /// <summary>
        /// BriveDorMessageBoxForm_PopupClosed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BriveDorMessageBoxForm_PopupClosed(object sender, EventArgs e)
        {
            // Return the focus to the edited text box after the popup is closed
            if (CurrentTextBox != null)
            {
                // BeginInvoke queues the focus call on the dispatcher, so it runs after the close
                // handling returns rather than inside it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CurrentTextBox.Focus();
                }));
            }
        }

        /// <summary>
        /// Partial grid Preparing Cell For Edit event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PartialGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // The cast and the child lookups depend on the row template; any mismatch throws, and
            // the catch leaves the cell without focus or highlight.
            try
            {
                //Get the DataGridRow of the displayed row
                DependencyObject dRow = e.Row;

                //Get the Child of the displayed row
                while (dRow.GetType().Name != "StackPanel")
                {
                    // Follows the first-child chain down from the row until it reaches a
                    // StackPanel. If the chain ends first, GetChild throws and the catch below
                    // takes over.
                    dRow = VisualTreeHelper.GetChild(dRow, 0);
                }

                //Get the Child of the displayed row's child
                TextBox txtEdit = (TextBox)VisualTreeHelper.GetChild((StackPanel)dRow, 5);//Edit Textbox

                //Set the focus on it
                txtEdit.Focus();
                txtEdit.SelectAll();
                // The aquamarine background marks the cell that is being edited.
                txtEdit.Background = Brushes.Aquamarine;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops the context menu from opening and shows a popup when UtilDedup's IsDedupServerUser
        /// is true for the current user and the ongoing backup process is "ONLINE", compared
        /// case-insensitively.
        /// </summary>
        private void ContexMenuOpen(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username) && string.Equals(ViewModelService.Instance.OnGoingBackupProcess, "ONLINE", StringComparison.OrdinalIgnoreCase))
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("LBL_SETTINGS_VERIFYNOW_POPUP_BKP"),
                                                PopupType.OkButton,
                                                WindowType.mini,
                                                false);
                    // Marking the ContextMenuOpening event handled keeps the menu from appearing.
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DeleteDuplicateOrEmptyRow
        /// </summary>
        private void DeleteDuplicateOrEmptyRow()
        {
            // Any exception is swallowed and leaves the list as it was. Examples are an empty
            // list, where index Count - 1 is -1, or an item whose FileName is null.
            try
            {
                if (this.DataContext != null)
                {
                    // Records whether any row was removed; only then is the selection moved.
                    bool isCountGreater = false;
                    // Case one: if the last row is blank after trimming, only that row is removed
                    // and the earlier rows are not scanned in this call.
                    if (string.IsNullOrEmpty(vm.ExcludeItems[vm.ExcludeItems.Count - 1].FileName.Trim()))
                    {
                        vm.ExcludeItems.RemoveAt(vm.ExcludeItems.Count - 1);
                        isCountGreater = true;
                    }
                    else
                    {
                        // Case two: each earlier row is compared with the current last row. Count
                        // - 1 is re-read on every pass, so after a removal the scan continues
                        // against the new last row.
                        for (int i = 0; i < vm.ExcludeItems.Count - 1; i++)
                        {
                            if (string.IsNullOrEmpty(vm.ExcludeItems[i].FileName))
                            {
                                vm.ExcludeItems.RemoveAt(i);
                                isCountGreater = true;
                            }
                            else
                            {
                                // The match ignores case. Example: rows "D:\Data" and "d:\data"
                                // give "d:\data" for both sides when i = 0, so the last row is
                                // removed.
                                if (vm.ExcludeItems[i].FileName.ToLowerInvariant() == vm.ExcludeItems[vm.ExcludeItems.Count - 1].FileName.ToLowerInvariant())
                                {
                                    vm.ExcludeItems.RemoveAt(vm.ExcludeItems.Count - 1);
                                    isCountGreater = true;
                                }
                            }
                        }
                    }
                    // After a removal, the selection moves to whatever row is now last.
                    if (vm.ExcludeItems.Count > 0 & isCountGreater)
                    {
                        vm.SelectedExcludeItem = vm.ExcludeItems[vm.ExcludeItems.Count - 1];
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Partial Grid Mouse Up event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PartialGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse up in the grid first commits an open edit (currentBorder is only set while
            // editing), then prunes the list.
            if (currentBorder != null)
            {
                txtEdit_LostFocus(CurrentTextBox, null);
            }
            isOkButtonClicked = true;
            DeleteDuplicateOrEmptyRow();
        }

        /// <summary>
        /// Partial Grid KeyUp event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PartialGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter, Tab and Escape only prune rows here; the edit itself is committed by lost
            // focus or by txtEdit_KeyUp.
            if (e.Key == Key.Enter || e.Key == Key.Tab || e.Key == Key.Escape)
            {
                DeleteDuplicateOrEmptyRow();
            }
        }

        /// <summary>
        /// Text_MouseDoubleClick event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtEdit_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Checks the previously edited box, which is not necessarily the sender. If it holds a
            // whole-drive root, its text is cleared, a popup is shown, and no new edit starts.
            if (CurrentTextBox != null)
            {
                if (CurrentTextBox.Text != null && CurrentTextBox.Text != string.Empty)
                {
                    if (IsDriveLocation(CurrentTextBox.Text.Trim()))
                    {
                        CurrentTextBox.Text = string.Empty;
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("LBL_EXCLUSION_ENTIREDRIVE"),
                                                 PopupType.OkButton,
                                                 WindowType.mini,
                                                 false);
                        isOkButtonClicked = true;
                        return;
                    }
                    else
                    {
                        isOkButtonClicked = false;
                    }
                }
            }
            // While a backup is running, the view model shows its message and editing is refused.
            // e is null when this is called from txtEdit_Loaded, hence the guard.
            if (vm.CheckAndShowBackupRunningMessage())
            {
                if (e != null)
                {
                    e.Handled = true;
                }
                return;
            }
            if (sender is TextBox textBox)
            {
                textBox.Cursor = Cursors.IBeam;

                // Nearest Border ancestor in the visual tree. It is restyled for editing and
                // remembered so the commit can restore it.
                var parent = FindParent<Border>(textBox);

                if (parent != null)
                {
                    // Set background color to white when entering edit mode
                    parent.Background = (SolidColorBrush)this.FindResource("TextBoxBackgroundColor");
                    parent.BorderBrush = Brushes.Gray;
                }

                // Storing the border marks the edit as open for txtEdit_LostFocus and
                // PartialGrid_MouseUp.
                currentBorder = parent;

                // Editing is allowed only when IsExcludeLocked is false. When it is true, the box
                // stays read-only and its border is hidden.
                if (vm.prefLockSettings_Instance.IsExcludeLocked)
                {
                    parent.BorderBrush = Brushes.Transparent;
                    textBox.IsReadOnly = true;
                }
                else
                {
                    // Allow editing
                    textBox.IsReadOnly = false;
                }

                CurrentTextBox = textBox;
                CurrentTextBox.SelectAll();
                // Snapshot taken before any typing, so the commit can find the item by its
                // previous name.
                CurrentTextBoxOldText = CurrentTextBox.Text.ToString();
            }
        }

        /// <summary>
        /// txtedit_LostFocus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same whole-drive guard as on double click. It returns before currentBorder is
            // cleared, so the edit stays open with an empty box.
            if (CurrentTextBox != null)
            {
                if (CurrentTextBox.Text != null && CurrentTextBox.Text != string.Empty)
                {
                    if (IsDriveLocation(CurrentTextBox.Text.Trim()))
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("LBL_EXCLUSION_ENTIREDRIVE"),
                                                PopupType.OkButton,
                                                WindowType.mini,
                                                false);
                        isOkButtonClicked = true;
                        CurrentTextBox.Text = string.Empty;
                        return;
                    }
                    else
                    {
                        isOkButtonClicked = false;
                    }
                }
            }

            // Only an open edit is committed. Clearing currentBorder next turns a second call,
            // such as LostFocus followed by the view-model event, into a no-op.
            if (currentBorder != null)
            {
                // Restore the original background and border styles
                currentBorder.Background = Brushes.Transparent;
                currentBorder.BorderBrush = Brushes.Transparent;
                currentBorder = null;
                CurrentTextBox.IsReadOnly = true;
                CurrentTextBox.Select(0, 0);
                // Trimming here makes the rename and the duplicate check below see the trimmed
                // text.
                CurrentTextBox.Text = CurrentTextBox.Text.Trim();
                // A freshly added row has an empty FileName, so the typed text is written straight
                // into the last item.
                if (vm.ExcludeItems.Count > 0 && vm.ExcludeItems[vm.ExcludeItems.Count - 1].FileName == string.Empty)
                {
                    if (!string.IsNullOrEmpty(CurrentTextBox.Text))
                    {
                        vm.ExcludeItems[vm.ExcludeItems.Count - 1].FileName = CurrentTextBox.Text;
                    }
                }
                if (!string.IsNullOrEmpty(CurrentTextBox.Text.Trim()))
                {
                    // Rename: the first item whose FileName equals the old text exactly
                    // (case-sensitive) takes the new trimmed text.
                    var excludeObj = vm.ExcludeItems.FirstOrDefault(d => d.FileName == CurrentTextBoxOldText);
                    if (excludeObj != null)
                    {
                        excludeObj.FileName = CurrentTextBox.Text.Trim();
                    }
                }

                // The box is reverted if it is empty or its text now occurs more than once.
                // Example: rows "D:\a" and "D:\b"; editing "D:\b" to "D:\a" makes the count 2, so
                // the box shows "D:\b" again.
                if (string.IsNullOrEmpty(CurrentTextBox.Text) || vm.ExcludeItems.Where(path => path.FileName == CurrentTextBox.Text).Count() > 1)
                {
                    CurrentTextBox.Text = CurrentTextBoxOldText;
                }
                DeleteDuplicateOrEmptyRow();
            }
        }
        /// <summary>
        /// exclude entire drive
        /// </summary>
        /// <param name="excludeItem"></param>
        /// <returns></returns>
        private bool IsDriveLocation(string excludeItem)
        {
            // Returns true only when the path is its own root and that root equals a present
            // drive's Name, ignoring case. Example: "C:\" matches drive "C:\" and gives true.
            // "C:\Temp" has root "C:\", which is not the whole text, so false. "C:" has root "C:",
            // which differs from the drive name "C:\", so false. Exceptions give false.
            try
            {
                string root = Path.GetPathRoot(excludeItem);
                if (!string.Equals(root, excludeItem, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (string.Equals(drive.Name, root, StringComparison.OrdinalIgnoreCase))
                    {
                        return true; // The path refers to a complete drive
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void txtEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // A new, empty row opens straight into edit mode. Null args tell
            // txtEdit_MouseDoubleClick there is no event to mark handled.
            if (sender is TextBox textBox && string.IsNullOrEmpty(textBox.Text))
            {
                textBox.SelectAll();
                textBox.Focus();
                txtEdit_MouseDoubleClick(sender, null);
            }
        }

        /// <summary>
        /// FindParent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <returns></returns>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Climbs visual parents until it finds one of type T or reaches the root, in which
            // case it returns null.
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// ExcludeGridControl_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void excludeGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as DataGrid).SelectedIndex = 0;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only here does vm get assigned, and only here is the view model's RemoveFocusEvent
            // wired up.
            vm = this.DataContext as SettingsViewModel;
            vm.RemoveFocusEvent += Vm_RemoveFocusEvent;
            SetCurrentUserControl(this, this);
        }

        private void txtEdit_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape commits the edit through the lost-focus path; it does not cancel it.
            if (e.Key == Key.Escape)
            {
                txtEdit_LostFocus(sender, e);
            }
        }

        /// <summary>
        /// Ok_Button_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            isOkButtonClicked = false;
        }

        /// <summary>
        /// Exclusion grid Key down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void excludeGridControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key runs RemoveButton's command, but only when its CanExecute allows it.
            if (e.Key == Key.Delete)
            {
                if (RemoveButton.Command.CanExecute(null))
                {
                    RemoveButton.Command.Execute(null);
                }
            }
        }
    }
}
