/*
 * Provides a time-of-day picker made of hour and minute text boxes, plus an AM/PM box in 12-hour
 * cultures. A toggle button per segment decides which box the up and down buttons and arrow keys
 * change. Stepping, typed digits and text changes each clamp and zero-pad the segment text, then
 * rebuild the DateTime Value from today's date, the shown hour and minute, and the current second.
 * The hour is converted from 12-hour form when AM/PM is shown. Setting Value from outside writes
 * the segments back through FormatTextBox, and the constructor fixes the width from the OS version
 * and the culture's time pattern.
 */
namespace BriveDor.Views.UserControls.Custom_Controls
{
    using BriveDor.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using IDComponent.Utility;
    using System.Linq;
    using System.Globalization;


    /// <summary>
    /// Interaction logic for SchedulerTimer.xaml
    /// </summary>
    public partial class SchedulerTimer : UserControl
    {
        /// <summary>
        /// Widths chosen in the constructor by bIsWin7. CheckForAMPMVisibility then takes 25 off
        /// when the AM/PM segment is hidden, e.g. 150 becomes 125.
        /// </summary>
        int Win7Width { get; set; } = 175;
        int Win11Width { get; set; } = 150;

        /// <summary>
        /// Hour bounds for stepping and clamping. MaxHrvalue becomes 12 in 12-hour cultures, while
        /// MinHrvalue stays 0, which TxtNum_TextChanged turns into 12 when AM/PM is shown.
        /// </summary>
        int MinHrvalue { get; set; }
        int MaxHrvalue { get; set; } = 23;
        /// <summary>
        /// Minute bounds, 0 to 59. Minvalue is also the text written into an empty or unparsable
        /// hour box.
        /// </summary>
        int Minvalue { get; set; }
        int Maxvalue { get; set; } = 59;

        /// <summary>
        /// Trace logger that the catch blocks write to. It is created in the constructor from
        /// GlobalOp's log and executable paths and the current profile name.
        /// </summary>
        private IDComponent.Utility.Util objUtil;
        private Client.Utility.GlobalOperation GlobalOp;
        /// <summary>
        /// Set by CheckforWin7 and read only in the constructor to pick a width.
        /// </summary>
        private bool bIsWin7;

        /// <summary>
        /// The default DateTime.Now is evaluated once, when the property is registered, so it is a
        /// fixed moment rather than each control's creation time. The change callback isn't raised
        /// for that default, so the boxes keep their XAML text until Value is set.
        /// </summary>
        public static readonly DependencyProperty
            ValueProperty = DependencyProperty.Register("Value",
            typeof(DateTime), typeof(SchedulerTimer), new PropertyMetadata(DateTime.Now, ValueChangedCallback));

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Order matters: InitializeComponent creates the named boxes and panel, the width is set
        /// before CheckForAMPMVisibility subtracts from it, and objUtil exists before that method's
        /// catch can log through it.
        /// </summary>
        public SchedulerTimer()
        {
            InitializeComponent();
            CheckforWin7();
            GlobalOp = new Client.Utility.GlobalOperation();
            this.objUtil = new IDComponent.Utility.Util(GlobalOp.sLogPath, GlobalOp.sEXEPath, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));
            if(this.bIsWin7){ 
                this.Width = this.Win7Width;
            }
            else{
                this.Width = this.Win11Width;
            }
            CheckForAMPMVisibility();
        }

        /// <summary>
        /// Writes each new Value into the segment boxes through FormatTextBox.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject d,
                        DependencyPropertyChangedEventArgs e)
        {
            SchedulerTimer userControl = d as SchedulerTimer;
            if (userControl != null && e.NewValue is DateTime)
            {
                userControl.FormatTextBox((DateTime)e.NewValue);
            } 
        }

        /// <summary>
        /// Writes the hour in 24-hour form, the minute, and AM/PM from the invariant "tt" pattern,
        /// then zero-pads both numbers; e.g. 14:05 gives "14", "05" and "PM".
        /// </summary>
        private void FormatTextBox(DateTime dec)
        {
            try
            {
                txtHr.Text = dec.Hour.ToString();
                txtMin.Text = dec.Minute.ToString();
                txtAMPM.Text = dec.ToString("tt", CultureInfo.InvariantCulture);
                UpdateTextFormat(txtHr);
                UpdateTextFormat(txtMin);
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.FormatTextBox: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets bIsWin7 true unless the major version is at least 6 and the minor at least 2; e.g.
        /// 6.1 gives true, while 6.2 and 6.3 give false.
        /// </summary>
        private void CheckforWin7()
        {
            if (Environment.OSVersion.Version.Major >= 6 && Environment.OSVersion.Version.Minor >= 2)
                this.bIsWin7 = false;
            else
                this.bIsWin7 = true;
        }

        /// <summary>
        /// A short time pattern starting with lowercase "h", as in "h:mm tt", sets the hour maximum
        /// to 12 and shows the AM/PM panel. Any other pattern, such as "HH:mm", keeps 23, hides the
        /// panel and narrows the control by 25.
        /// </summary>
        private void CheckForAMPMVisibility()
        {
            try
            {
                if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.StartsWith("h"))
                {
                    MaxHrvalue = 12;
                    pnlAMPM.Visibility = Visibility.Visible;
                }
                else
                {
                    MaxHrvalue = 23;
                    pnlAMPM.Visibility = Visibility.Collapsed;
                    this.Width -= 25;
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.CheckForAMPMVisibility: " + ex.ToString());
            }
        }
        #region CmdUp - UpArrow
        /// <summary>
        /// Steps whichever segment's toggle is checked, testing hour first, then AM/PM, with
        /// minutes as the fallback when neither is checked. Numbers stop at their maximum without
        /// wrapping.
        /// </summary>
        private void CmdUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iVal;
                if (btnHr.IsChecked == true)
                {
                    if (txtHr.Text != "") { iVal = System.Convert.ToInt32(txtHr.Text); } else { iVal = 0; }
                    if (iVal < MaxHrvalue)
                    {
                        txtHr.Text = System.Convert.ToString(iVal + 1);
                    }
                    UpdateTextFormat(txtHr);
                }
                else if (btnAMPM.IsChecked == true)
                {
                    // "a" or "am" becomes "PM", and "p" or "pm" becomes "AM", ignoring case. Empty
                    // text starts at "AM", and any other text is left unchanged.
                    if (txtAMPM.Text != "")
                    {
                        if (txtAMPM.Text.Equals("a", StringComparison.OrdinalIgnoreCase) ||
                            txtAMPM.Text.Equals("am", StringComparison.OrdinalIgnoreCase))
                        {
                            txtAMPM.Text = "PM";
                        }
                        else if (txtAMPM.Text.Equals("p", StringComparison.OrdinalIgnoreCase) ||
                                 txtAMPM.Text.Equals("pm", StringComparison.OrdinalIgnoreCase))
                        {
                            txtAMPM.Text = "AM";
                        }
                    }
                    else
                    {
                        txtAMPM.Text = "AM";
                    }
                    txtAMPM.SelectionStart = txtAMPM.Text.Length;
                }
                else
                {
                    if (txtMin.Text != "") { iVal = System.Convert.ToInt32(txtMin.Text); } else { iVal = 0; }
                    if (iVal < Maxvalue)
                    {
                        txtMin.Text = System.Convert.ToString(iVal + 1);
                    }
                    UpdateTextFormat(txtMin);
                }

                // Value is rebuilt only when both number boxes are non-empty, on today's date with
                // the current second; conversion failures land in the catch and are only logged.
                if (txtHr.Text != "" && txtMin.Text != "")
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        int iTIMEHR;
                        // 12-hour to 24-hour: "12" AM is hour 0 and "12" PM stays 12. Other PM
                        // hours add 12, e.g. "03" PM gives 3 % 12 + 12 = 15. The text must equal
                        // "AM" exactly, so any other text takes the PM path.
                        if (txtHr.Text == "12")
                        {
                            iTIMEHR = txtAMPM.Text.Equals("AM") ? System.Convert.ToInt32("00") : System.Convert.ToInt32(txtHr.Text);
                        }
                        else
                        {
                            iTIMEHR = txtAMPM.Text.Equals("AM") ? System.Convert.ToInt32(txtHr.Text) : System.Convert.ToInt32(txtHr.Text) % 12 + 12;
                        }
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, iTIMEHR, System.Convert.ToInt32(txtMin.Text), DateTime.Now.Second);
                    }
                    else
                    {
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, System.Convert.ToInt32(txtHr.Text), System.Convert.ToInt32(txtMin.Text), DateTime.Now.Second);
                    }
                }
            }
            catch (Exception exce)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.CmdUp_Click: " + exce.ToString());
            }
        }
        #endregion
        #region CmdDown - DownArrow
        /// <summary>
        /// Same as CmdUp_Click in the other direction: hours stop at MinHrvalue and minutes at
        /// Minvalue, both 0, and AM/PM flips exactly as when going up.
        /// </summary>
        private void CmdDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iVal;
                if (btnHr.IsChecked == true)
                {
                    if (txtHr.Text != "") { iVal = System.Convert.ToInt32(txtHr.Text); } else { iVal = 0; }
                    if (iVal > MinHrvalue)
                    {
                        txtHr.Text = System.Convert.ToString(iVal - 1);
                    }
                    UpdateTextFormat(txtHr);
                }
                else if (btnAMPM.IsChecked == true)
                {
                    if (txtAMPM.Text != "")
                    {
                        if (txtAMPM.Text.Equals("a", StringComparison.OrdinalIgnoreCase) ||
                            txtAMPM.Text.Equals("am", StringComparison.OrdinalIgnoreCase))
                        {
                            txtAMPM.Text = "PM";
                        }
                        else if (txtAMPM.Text.Equals("p", StringComparison.OrdinalIgnoreCase) ||
                                txtAMPM.Text.Equals("pm", StringComparison.OrdinalIgnoreCase))
                        {
                            txtAMPM.Text = "AM";
                        }

                    }
                    else
                    {
                        txtAMPM.Text = "AM";
                    }
                    txtAMPM.SelectionStart = txtAMPM.Text.Length;
                }
                else
                {
                    if (txtMin.Text != "") { iVal = System.Convert.ToInt32(txtMin.Text); } else { iVal = 0; }
                    if (iVal > Minvalue)
                    {
                        txtMin.Text = System.Convert.ToString(iVal - 1);
                    }
                    UpdateTextFormat(txtMin);
                }

                // Same Value rebuild and 12-hour conversion as in CmdUp_Click.
                if (txtHr.Text != "" && txtMin.Text != "")
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        int iTIMEHR;
                        if (txtHr.Text == "12")
                        {
                            iTIMEHR = txtAMPM.Text.Equals("AM") ? System.Convert.ToInt32("00") : System.Convert.ToInt32(txtHr.Text);
                        }
                        else
                        {
                            iTIMEHR = txtAMPM.Text.Equals("AM") ? System.Convert.ToInt32(txtHr.Text) : System.Convert.ToInt32(txtHr.Text) % 12 + 12;
                        }
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, iTIMEHR, System.Convert.ToInt32(txtMin.Text), DateTime.Now.Second);
                    }
                    else
                    {
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, System.Convert.ToInt32(txtHr.Text), System.Convert.ToInt32(txtMin.Text), DateTime.Now.Second);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.CmdDown_Click: " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Routes keys pressed in any segment. Tab, Left/Right and Up/Down are dealt with first and
        /// return. After that the AM/PM segment takes only A or P, and the hour and minute segments
        /// build two-digit values from digit keys.
        /// </summary>
        private void TxtNum_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab is swallowed when the last segment's toggle is checked (AM/PM if shown,
                // otherwise minutes), so the default Tab move doesn't happen from there.
                if (e.Key == Key.Tab)
                {
                    if (pnlAMPM.Visibility == Visibility.Visible && btnAMPM.IsChecked == true)
                    {
                        e.Handled = true;
                    }
                    else if (pnlAMPM.Visibility != Visibility.Visible && btnMin.IsChecked == true)
                    {
                        e.Handled = true;
                    }
                    return;
                }
                else if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    // Left and Right cycle focus across the boxes without marking the key handled.
                    var currTextBox = Keyboard.FocusedElement as TextBox;
                    if (e.Key == Key.Left)
                    {
                        MoveFocus(currTextBox, -1);
                    }
                    else if (e.Key == Key.Right)
                    {
                        MoveFocus(currTextBox, 1);
                    }
                    return;
                }
                else if (e.Key == Key.Up)
                {
                    CmdUp_Click(null, null);
                    return;
                }
                else if (e.Key == Key.Down)
                {
                    CmdDown_Click(null, null);
                    return;
                }
                // With the AM/PM toggle checked, A and P set the text directly and every other key
                // is swallowed.
                if (pnlAMPM.Visibility == Visibility.Visible && btnAMPM.IsChecked == true)
                {
                    if (e.Key == Key.A)
                    {
                        txtAMPM.Text = "AM";
                        e.Handled = true;
                    }
                    else if (e.Key == Key.P)
                    {
                        txtAMPM.Text = "PM";
                        e.Handled = true;
                    }
                    else
                        e.Handled = true;
                }

                // Digits from the number row or the numpad give 0–9 by their offset from D0 or
                // NumPad0. Any other key, Backspace included, is swallowed.
                if (btnHr.IsChecked == true || btnMin.IsChecked == true)
                {
                    TextBox senderBox = (TextBox)sender;
                    string newTime = senderBox.Text;
                    int newNumber = 0;
                    if (e.Key >= Key.D0 && e.Key <= Key.D9)
                    {
                        newNumber = e.Key - Key.D0;
                        //number row
                    }
                    else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    {
                        newNumber = e.Key - Key.NumPad0;
                        //numpad
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }

                    // Typing builds two digits: a leading "0" is dropped and the new digit
                    // appended, while a full two-digit text not starting with 0 is cleared to
                    // start again. E.g. minutes "05" then 3 gives "53"; a following 8 clears the
                    // box, and since the key isn't handled, the box inserts "8" itself.
                    if (senderBox.Text.Substring(0, 1).Equals("0"))
                    {
                        newTime = senderBox.Text.Substring(senderBox.Text.Length - 1);
                    }

                    if (newTime.Length < 2)
                    {
                        newTime += newNumber.ToString();
                    }
                    else if (newTime.Length == 2)
                    {
                        senderBox.Text = "";
                        newTime = newNumber.ToString();
                    }

                    // A two-digit result within the segment's maximum is written padded and the
                    // key is marked handled. Over the maximum only the second digit stays, e.g.
                    // hour "07" then 9 gives "79", above 23, so the box shows "9".
                    if (newTime.Length == 2)
                    {
                        int res;
                        if (Int32.TryParse(newTime, out res))
                        {
                            int maxValue = 0;
                            if (btnHr.IsChecked == true)
                            {
                                maxValue = MaxHrvalue;
                            }
                            else if (btnMin.IsChecked == true)
                            {
                                maxValue = Maxvalue;
                            }
                            if (res <= maxValue)
                            {
                                senderBox.Text = "";
                                senderBox.Text = res.ToString("00");
                            }
                            else
                            {
                                senderBox.Text = "";
                                senderBox.Text = newTime[1].ToString();
                            }
                        }
                        e.Handled = true;
                    }
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.TxtNum_PreviewKeyDown: " + ex.ToString());
            }
        }

        /// <summary>
        /// Moves focus dir places around the visible boxes, wrapping; e.g. Left from txtHr with
        /// three boxes gives (0 - 1 + 3) % 3 = 2, txtAMPM. A box not in the list has index -1, so
        /// Right lands on txtHr. Failures here are ignored without logging.
        /// </summary>
        private void MoveFocus(TextBox currTextBox, int dir)
        {
            try
            {
                TextBox[] textBoxes;
                if (txtAMPM.IsVisible)
                {
                    textBoxes = new TextBox[] { txtHr, txtMin, txtAMPM };
                }
                else
                {
                    textBoxes = new TextBox[] { txtHr, txtMin };
                }
                int index = (Array.IndexOf(textBoxes, currTextBox) + dir + textBoxes.Length) % textBoxes.Length;
                textBoxes[index].Focus();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Normalises the segment text after each change and rebuilds Value the same way as the
        /// step handlers.
        /// </summary>
        private void TxtNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int iVal = 0;
                // With AM/PM shown, a parsed hour above 12 has 12 subtracted and 0 becomes "12",
                // e.g. "14" becomes "2".
                if (pnlAMPM.Visibility == Visibility.Visible && txtHr.Text != "" && Int32.TryParse(txtHr.Text, out iVal))
                {
                    if (iVal > MaxHrvalue)
                        txtHr.Text = (iVal - MaxHrvalue).ToString();
                    if (iVal == 0)
                        txtHr.Text = 12.ToString();
                }
                if (btnAMPM.IsChecked == true)
                {
                    // AM/PM text longer than two characters becomes "AM". After that, text
                    // containing "a" gives "AM" and text containing "p" gives "PM", so "pm" ends
                    // as "PM".
                    if (txtAMPM.Text.Length > 2)
                    {
                        txtAMPM.Text = "AM";
                    }
                    if (txtAMPM.Text.ToLowerInvariant().Contains("a"))
                    {
                        txtAMPM.Text = "AM";
                    }
                    if (txtAMPM.Text.ToLowerInvariant().Contains("p"))
                    {
                        txtAMPM.Text = "PM";
                    }
                }

                // The hour branch runs only when its toggle is checked; otherwise the minute box
                // is checked, even when the AM/PM toggle is the checked one. Empty or unparsable
                // text becomes Minvalue, and parsed values are clamped to the range before the
                // caret moves to the end and the text is padded.
                if (btnHr.IsChecked == true)
                {
                    if (txtHr.Text == "")
                    {
                        txtHr.Text = Minvalue.ToString();
                    }
                    if (txtHr.Text != "" && !Int32.TryParse(txtHr.Text, out iVal))
                    {
                        txtHr.Text = Minvalue.ToString();
                    }
                    if (iVal > MaxHrvalue)
                    {
                        txtHr.Text = MaxHrvalue.ToString();
                    }
                    if (iVal < MinHrvalue)
                    {
                        txtHr.Text = MinHrvalue.ToString();
                    }
                    txtHr.SelectionStart = txtHr.Text.Length;
                    UpdateTextFormat(txtHr);
                }
                else
                {
                    if (txtMin.Text == "")
                    {
                        txtMin.Text = Minvalue.ToString();
                    }
                    if (txtMin.Text != "" && !Int32.TryParse(txtMin.Text, out iVal))
                    {
                        txtMin.Text = Minvalue.ToString();
                    }
                    if (iVal > Maxvalue)
                    {
                        txtMin.Text = Maxvalue.ToString();
                    }
                    if (iVal < Minvalue)
                    {
                        txtMin.Text = Minvalue.ToString();
                    }
                    txtMin.SelectionStart = txtMin.Text.Length;
                    UpdateTextFormat(txtMin);
                }
                if (txtHr.Text != "" && txtMin.Text != "")
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        int iTIMEHR;
                        if (txtHr.Text == "12")
                        {
                            iTIMEHR = txtAMPM.Text.Equals("AM") ? System.Convert.ToInt32("00") : System.Convert.ToInt32(txtHr.Text);
                        }
                        else
                        {
                            iTIMEHR = txtAMPM.Text.Equals("AM") ? System.Convert.ToInt32(txtHr.Text) : System.Convert.ToInt32(txtHr.Text) % 12 + 12;
                        }
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, iTIMEHR, System.Convert.ToInt32(txtMin.Text), DateTime.Now.Second);
                    }
                    else
                    {
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, System.Convert.ToInt32(txtHr.Text), System.Convert.ToInt32(txtMin.Text), DateTime.Now.Second);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.TxtNum_TextChanged: " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears all three toggles and then re-checks the sender, so the button losing focus is
        /// left as the only checked toggle of the three.
        /// </summary>
        private void BtnHr_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                btnHr.IsChecked = btnMin.IsChecked = btnAMPM.IsChecked = false;
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = true;
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.BtnHr_LostFocus: " + ex.ToString());
            }
        }

        /// <summary>
        /// Pads values below 10 to two digits, e.g. "7" becomes "07". Non-empty text that isn't an
        /// Int32 parses as 0 and becomes "00", and empty text is left alone.
        /// </summary>
        private void UpdateTextFormat(TextBox textBox)
        {
            try
            {
                int iVal = 0; string sVal = textBox.Text;
                if (textBox.Text != "")
                {
                    Int32.TryParse(sVal, out iVal);
                    if (iVal < 10)
                    { textBox.Text = "0" + iVal.ToString(); }
                    else
                    {
                        textBox.Text = iVal.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SchedulerTimer.UpdateTextFormat: " + ex.ToString());
            }
        }
    }
}
