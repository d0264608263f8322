/*
 * Applies input rules on the general settings view. One text box is held to 64 characters of
 * letters, digits, control characters, underscores and hyphens; typing is checked in
 * TextBox_PreviewTextInput and pasting in HandlePreviewExecuted. HandleCanExecute enables copy and
 * cut only with a selection, always enables paste and leaves undo disabled. The backup location
 * box is forced to upper case and is refilled with the machine name when left empty. Caught
 * exceptions are written to a trace through objUtil.
 */
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for GeneralSettingsControl.xaml
    /// </summary>
    public partial class GeneralSettingsControl : UserControl
    {
        /// <summary>
        /// Backing store for FullScreenExpandVisibility, which defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty = DependencyProperty.Register(
            nameof(FullScreenExpandVisibility),
            typeof(Visibility),
            typeof(GeneralSettingsControl),
            new FrameworkPropertyMetadata(Visibility.Visible));

        Util objUtil;

        public GeneralSettingsControl()
        {
            InitializeComponent();

            Client.Utility.GlobalOperation GlobalOperationObj = new Client.Utility.GlobalOperation();
            // Util is built from GlobalOperation's log and exe paths plus the current profile name
            // with special characters stripped. Here it is only used to trace caught errors.
            objUtil = new Util(GlobalOperationObj.sLogPath, GlobalOperationObj.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }

        private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview mouse down stops the click from reaching the checkbox, so the
            // mouse cannot toggle it.
            e.Handled = true;
        }

        private void LanguageCombo_DropDownOpened(object sender, EventArgs e)
        {
            ComboBoxSearchHelper.Combo_DropDownOpened((sender as ComboBox));
        }

        /// <summary>
        /// Length is checked before characters. Example: 62 existing characters plus input "abc"
        /// gives 65, which exceeds 64, so the whole input is rejected rather than cut short.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                var textBox = (TextBox)sender;
                var currentLength = textBox.Text.Length;
                var maxLength = 64;

                // If current text length + new input exceeds max, block it
                if ((currentLength + e.Text.Length) > maxLength)
                {
                    e.Handled = true;
                }
                else
                {
                    // Allow letters, digits, control characters, underscore, and hyphen
                    bool isValid = e.Text.All(i => char.IsLetterOrDigit(i) || char.IsControl(i) || i == '_' || i == '-');
                    // A single disallowed character rejects the entire input string.
                    e.Handled = !isValid;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in GeneralSettings.TextBox_PreviewTextInput: " + ex.ToString());
            }
        }

        private void txtbackuplocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textBox = (TextBox)sender;
                // Setting Text moves the caret, so its position is saved here and put back
                // afterwards.
                int caretIndex = textBox.CaretIndex; // Store caret position

                string text = textBox.Text;

                // Only convert to uppercase if the text contains lowercase letters
                if (text.Any(i => char.IsLower(i)))
                {
                    txtbackuplocation.Text = text.ToUpperInvariant();
                    textBox.CaretIndex = caretIndex; // Restore caret position
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in GeneralSettings.txtbackuplocation_TextChanged: " + ex.ToString());
            }
        }

        /// <summary>
        /// FullScreenExpandVisibility
        /// </summary>
        public Visibility FullScreenExpandVisibility
        {
            get
            {
                return (Visibility)GetValue(FullScreenExpandVisibilityProperty);
            }
            set
            {
                SetValue(FullScreenExpandVisibilityProperty, value);
            }
        }

        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Prefers the text box where the command originated and falls back to the sender.
            TextBox target = e.OriginalSource as TextBox ?? sender as TextBox;

            if (e.Command == ApplicationCommands.Copy)
            {
                e.CanExecute = target != null && target.SelectionLength > 0;
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Paste)
            {
                // Paste is always allowed here because HandlePreviewExecuted filters and trims the
                // clipboard text itself.
                e.CanExecute = true;
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Cut)
            {
                e.CanExecute = target != null && target.SelectionLength > 0;
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Undo)
            {
                // 🔒 Prevent Ctrl+Z from working
                e.Handled = true;
            }
        }

        void HandlePreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only paste is taken over; all other commands continue normally.
            if (e.Command != ApplicationCommands.Paste)
                return;

            try
            {
                TextBox target = e.OriginalSource as TextBox;
                if (target == null || !Clipboard.ContainsText())
                {
                    e.Handled = true;
                    return;
                }

                string clipboardText = Clipboard.GetText();

                int selectionStart = target.SelectionStart;
                int selectionLength = target.SelectionLength;

                string textAfterRemoval = target.Text.Remove(selectionStart, selectionLength);
                // Room left is 64 minus the text that remains once the selection is removed.
                // Example: 60 characters with 5 selected leaves 55, so the room is 9; a clipboard
                // of "ab c!d" filters to "abcd" and is inserted at the selection start.
                int maxLength = 64 - textAfterRemoval.Length;

                if (maxLength <= 0)
                {
                    e.Handled = true;
                    return;
                }

                // Filtering happens before truncation, so disallowed characters do not use up the
                // room.
                string allowedPaste = new string(clipboardText.Where(i => char.IsLetterOrDigit(i) || char.IsControl(i) || i == '_' || i == '-').ToArray());
                string filteredPaste = allowedPaste.Length > maxLength
                    ? allowedPaste.Substring(0, maxLength) : allowedPaste;

                target.Text = textAfterRemoval.Insert(selectionStart, filteredPaste);
                target.CaretIndex = selectionStart + filteredPaste.Length;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in GeneralSettings.HandlePreviewExecuted: " + ex.ToString());
            }
            finally
            {
                // The paste is always marked handled, even after an error, so the default paste
                // never inserts unfiltered text.
                e.Handled = true;
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the S key is tested and modifiers are not checked. It passes through when a
            // TextBox has focus and is swallowed otherwise.
            if (e.Key == Key.S && Keyboard.FocusedElement is TextBox)
            {
                // Let the TextBox handle Ctrl+S
                e.Handled = false;
                return;
            }

            // Prevent Ctrl+S from propagating anywhere else
            if (e.Key == Key.S)
            {
                e.Handled = true; // Block it from MainControl or other handlers
            }
        }

        private void txtbackuplocation_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box is refilled with the machine name in upper case; that assignment raises
            // TextChanged, which finds nothing to convert.
            if (((TextBox)sender).Text == "")
            {
                txtbackuplocation.Text = Environment.MachineName.ToUpperInvariant();
            }
        }
    }
}
