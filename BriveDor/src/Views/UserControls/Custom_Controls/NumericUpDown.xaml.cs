/*
 * Provides an integer spinner: a text box holding a whole number between Minvalue and Maxvalue,
 * with up and down buttons and arrow keys that step it by StepValue. PreviewTextInput screens
 * typed characters and paste is cancelled. TextChanged pushes each in-range integer into the
 * decimal Value dependency property, whose change callback writes the value back into the box.
 * SavedValue is the fallback text restored when the box holds a non-integer, is empty on losing
 * focus, or is below Minvalue. SavedValue is refreshed when the control becomes visible and when
 * the view-model service raises ShowSavedMessage.
 */
namespace BriveDor.Views.UserControls.Custom_Controls
{
    using BriveDor.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using BriveDor.ViewModels.ViewModelServices;


    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// Inclusive bounds for the integer in the box. Both default to 0, so a host has to set
        /// Maxvalue before the up button or typed digits can raise the value.
        /// </summary>
        public int Minvalue { get; set; }
        public int Maxvalue { get; set; }
        /// <summary>
        /// Amount one up or down press adds or subtracts; e.g. text 4 with StepValue 5 becomes 9.
        /// </summary>
        public int StepValue { get; set; } = 1;
        /// <summary>
        /// Copied into the text box's IsReadOnly only in UserControl_Loaded, so later changes don't
        /// reach the box. PreviewTextInput also reads it to skip its selection-replacing branch.
        /// </summary>
        public bool TextBoxIsReadOnly { get; set; } = false;

        /// <summary>
        /// QC-8512
        /// </summary>
        public decimal SavedValue { get; set; } = 0;
        /// <summary>
        /// The default is 1. The change callback isn't raised for the default, so the box keeps its
        /// XAML text until Value is first set to a different number.
        /// </summary>
        private static readonly DependencyProperty
            ValueProperty = DependencyProperty.Register("Value",
            typeof(decimal), typeof(NumericUpDown), new PropertyMetadata(decimal.One, ValueChangedCallback));
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Mirrors every Value change into the text box as decimal.ToString() text in the current
        /// culture.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject d,
                        DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown userControl = d as NumericUpDown;
            if (userControl != null && e.NewValue is decimal)
            {
                userControl.FormatTextBox((decimal)e.NewValue);
            } 
        }

        private void FormatTextBox(decimal dec)
        {
            txtNum.Text = dec.ToString();
        }
        #region CmdUp - UpArrow
        /// <summary>
        /// Reads the box as an integer, with empty text counting as 0, and steps up only while it
        /// is below Maxvalue; e.g. text 7, Maxvalue 10 and StepValue 1 give 8, while text 10 stays
        /// 10.
        /// </summary>
        private void CmdUp_Click(object sender, RoutedEventArgs e)
        {
            int iVal;
            if (txtNum.Text != "") { iVal = System.Convert.ToInt32(txtNum.Text); } else { iVal = 0; }
            if (iVal < Maxvalue)
            {
                // Replacing Text resets the caret, so its position is taken before the step and
                // put back after.
                int iCaretIndex = txtNum.SelectionStart;
                txtNum.Text = System.Convert.ToString(iVal + StepValue);
                Value = System.Convert.ToDecimal(txtNum.Text);
                txtNum.SelectionStart = iCaretIndex;
            }
        }
        #endregion
        #region CmdDown - DownArrow
        /// <summary>
        /// Mirror of CmdUp_Click: steps down by StepValue only while the integer is above Minvalue,
        /// with empty text counting as 0.
        /// </summary>
        private void CmdDown_Click(object sender, RoutedEventArgs e)
        {
            int iVal;
            if (txtNum.Text != "") { iVal = System.Convert.ToInt32(txtNum.Text); } else { iVal = 0; }
            if (iVal > Minvalue)
            {
                int iCaretIndex = txtNum.SelectionStart;
                txtNum.Text = System.Convert.ToString(iVal - StepValue);
                Value = System.Convert.ToDecimal(txtNum.Text);
                txtNum.SelectionStart = iCaretIndex;
            }
        }
        #endregion

        /// <summary>
        /// Arrow keys in the text box drive the same stepping as the buttons. The step handlers
        /// ignore their arguments, so null is passed. The key isn't marked handled here, unlike in
        /// cmdUp_KeyDown.
        /// </summary>
        private void TxtNum_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {
                CmdUp_Click(null, null);
            }
            if (e.Key == System.Windows.Input.Key.Down)
            {
                CmdDown_Click(null, null);
            }
        }

        /// <summary>
        /// Validates each text change and copies in-range integers into Value. Rejected edits are
        /// undone by writing new text, which raises TextChanged again for the corrected text.
        /// </summary>
        private void TxtNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int iVal = 0;
                if (txtNum.Text != "")
                {
                    if (txtNum.Text.Contains(" "))
                    {
                        // Spaces are stripped and the caret is pulled back one place to sit where
                        // the space was. The handler returns because the Text assignment raises
                        // TextChanged again with the cleaned text.
                        var caretIndex = txtNum.CaretIndex;
                        txtNum.Text = txtNum.Text.Replace(" ", "");
                        txtNum.CaretIndex = Math.Max(0, caretIndex - 1);
                        return;
                    }
                    else if (!Int32.TryParse(txtNum.Text, out iVal)) //bypass check if empty (QC-8512)
                    {
                        // Text that isn't an Int32, such as "1.5" or a number beyond int.MaxValue,
                        // is replaced by the SavedValue text, with the caret at its end.
                        txtNum.Text = SavedValue.ToString();
                        txtNum.CaretIndex = txtNum.Text.Length;
                        return;
                    }
                }
                // Empty text leaves iVal at 0; if 0 is in range, Convert.ToDecimal("") throws and
                // the catch leaves Value unchanged. Out-of-range integers stay in the box without
                // updating Value.
                if (iVal <= Maxvalue && iVal >= Minvalue)
                {
                    Value = System.Convert.ToDecimal(txtNum.Text);
                }
            }
            catch (Exception)
            {
                //though, do nothing.
            }
        }

        public NumericUpDown()
        {
            InitializeComponent();

            // Subscribes to the shared ViewModelService instance, so SavedValue is refreshed
            // whenever that service raises ShowSavedMessage.
            ViewModelService.Instance.ShowSavedMessage += Instance_ShowSavedMessage;
        }

        /// <summary>
        /// Takes the current text as the new SavedValue when it parses as a decimal; empty or
        /// unparsable text keeps the old one.
        /// </summary>
        private void Instance_ShowSavedMessage()
        {
            if (!decimal.TryParse(txtNum.Text, out decimal dValue))
            {
                return;
            }
            if (dValue != SavedValue)
            {
                SavedValue = dValue;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtNum.IsReadOnly = TextBoxIsReadOnly;
        }

        /// <summary>
        /// Screens each typed string before the box inserts it; setting e.Handled drops the input.
        /// The candidate is the current text with the input inserted at the selection start, and it
        /// must parse as an Int32 that is not above Maxvalue.
        /// </summary>
        private void txtNum_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (e.Text.Contains(" "))
                {
                    e.Handled = true;
                    return;
                }
                int caretIndex = txtNum.SelectionStart;
                string newText = txtNum.Text.Insert(caretIndex, e.Text);
                if (txtNum.SelectionLength == 0)
                {
                    // With no selection, the candidate may be no longer than Maxvalue's digit
                    // count; e.g. Maxvalue 100 allows 3 characters, so typing after "100" is
                    // refused.
                    int maxLength = Maxvalue.ToString().Length;
                    if ((newText.Length > maxLength) || (!Int32.TryParse(newText, out int parsedInt)))
                    {
                        e.Handled = true;
                    }
                }
                // When digits are typed over a selection in an editable box, the check uses the
                // text with the selection removed. E.g. "250" with "5" selected and "3" typed
                // gives "230", which is accepted if Maxvalue is at least 230.
                bool ok = Int32.TryParse(e.Text, out int valueToCheck);
                if (txtNum.SelectedText.Length > 0 && ok && !TextBoxIsReadOnly)
                {
                    //Handle Highlighting
                    int numSelStart = txtNum.SelectionStart;
                    if (!Int32.TryParse(txtNum.Text.Remove(numSelStart, txtNum.SelectionLength).Insert(numSelStart,
                            e.Text),
                            out valueToCheck)
                        || valueToCheck > Maxvalue)
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        // An accepted replacement is written through SelectedText, then the
                        // selection start is put back where the selection began.
                        txtNum.SelectedText = e.Text;
                        txtNum.SelectionStart = numSelStart;
                    }
                }
                else if (!Int32.TryParse(newText, out valueToCheck)
                        || valueToCheck > Maxvalue)
                {
                    // Here there is no selection, the input is not digits, or the box is
                    // read-only, so the plain insertion must parse and stay within Maxvalue.
                    // Minvalue isn't checked while typing; txtNum_LostFocus applies it.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                //though, do nothing.
            }
        }

        /// <summary>
        /// On Enter, leading zeros are trimmed unless the text is exactly "0", and the whole text
        /// is selected so the next digit replaces it; e.g. "007" becomes "7", while "00" becomes
        /// empty.
        /// </summary>
        private void txtNum_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox senderBox = sender as TextBox;
            if (senderBox != null)
            {
                if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return) //return //QC11168
                {
                    if (txtNum.Text != "0")
                    {
                        senderBox.Text = senderBox.Text.TrimStart(new char[] { '0' });
                    }
                    senderBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// On leaving the box, empty text or an integer below Minvalue reverts to SavedValue, and
        /// text that isn't an Int32 counts as 0 for that test. There is no upper-bound check here.
        /// </summary>
        private void txtNum_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNum.Text)) //bypass check if empty (QC-8512)
            {
                txtNum.Text = SavedValue.ToString();
            }

            int intValue = 0;
            Int32.TryParse(txtNum.Text, out intValue);

            if (intValue < Minvalue)
            {
                txtNum.Text = SavedValue.ToString();
            }
        }

        /// <summary>
        /// Cancels the Paste command so text can only arrive through typing, which PreviewTextInput
        /// screens.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Up and Down step the value like clicks. Marking them handled stops the default arrow-key
        /// handling, such as moving focus.
        /// </summary>
        private void cmdUp_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {
                CmdUp_Click(null, null);
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Down)
            {
                CmdDown_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each time the control becomes visible, the current Value becomes the SavedValue
        /// fallback, so later invalid entries revert to what was shown then.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown userControl = sender as NumericUpDown;
            if (userControl != null && userControl.IsVisible)
            {
                SavedValue = Value;
            }
        }
    }
}
