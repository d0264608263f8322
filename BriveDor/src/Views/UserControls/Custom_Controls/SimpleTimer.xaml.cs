using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Globalization;
using Newtonsoft.Json;
using Client.Utility;
using BriveDor.Views.Windows;
using Newtonsoft.Json.Linq;
using TreeControls;

namespace BriveDor.Views.UserControls.Custom_Controls
{
    public partial class SimpleTimer : UserControl
    {
        #region value dependcy property

        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime), typeof(SimpleTimer), new PropertyMetadata(DateTime.Now, new PropertyChangedCallback(ValueChangedCallback)));

        #endregion

        private int MinHrvalue { get; set; }

        private int Minvalue { get; set; }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleTimer monthYearUC = d as SimpleTimer;

            if (monthYearUC != null && e.NewValue is DateTime)
            {
                monthYearUC.FormatTextBox((DateTime)e.NewValue);
            }
        }

        private void FormatTextBox(DateTime dec)
        {
            txtHr.Text = dec.Hour.ToString();
            txtMin.Text = dec.Minute.ToString();
            txtSec.Text = dec.Second.ToString();
            txtAMPM.Text = dec.ToString("tt", CultureInfo.InvariantCulture);
            UpdateTextFormat(txtHr);
            UpdateTextFormat(txtMin);
            UpdateTextFormat(txtSec);
        }

        private IDComponent.Utility.Util objUtil;
        private Client.Utility.GlobalOperation GlobalOp;
        private bool bIsWin7;

        private int Win7Width { get; set; } = 150;
        private int Win11Width { get; set; } = 120;
        private int MaxHrvalue { get ; set ; } = 23;
        private int Maxvalue { get ; set ; } = 59;
        public SimpleTimer()
        {
            InitializeComponent();
            CheckforWin7();
            GlobalOp = new Client.Utility.GlobalOperation();
            objUtil = new IDComponent.Utility.Util(GlobalOp.sLogPath, GlobalOp.sEXEPath, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));

            if(bIsWin7)
            {
                Width = Win7Width;
            }
            else
            {
                Width = Win11Width;
            }
#if !APSS
            CheckForAMPMVisibility();
#endif

        }

        private void CheckforWin7()
        {
            if (Environment.OSVersion.Version.Major >= 6 && Environment.OSVersion.Version.Minor >= 2)
            {
                bIsWin7 = false;
            }
            else
            {
                bIsWin7 = true;
            }
        }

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
                    Width = Width - 20;

                }
            }
            catch (Exception)
            {
            }
        }

        private void CmdUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iValue;
                if (btnHr.IsChecked == true)   //if hour is checked
                {
                    //if hour is not empty get it else set 0 for calculation
                    if (txtHr.Text != "")
                        iValue = Convert.ToInt32(txtHr.Text);
                    else
                        iValue = 0;

                    if (iValue < MaxHrvalue)
                        txtHr.Text = Convert.ToString(iValue + 1);

                    UpdateTextFormat(txtHr);
                }
                else if (btnMin.IsChecked == true)  //if minut is checked
                {
                    //if minut is not empty get it else set 0 for calculation
                    if (txtMin.Text != "")
                        iValue = Convert.ToInt32(txtMin.Text);
                    else
                        iValue = 0;

                    if (iValue < Maxvalue)
                        txtMin.Text = Convert.ToString(iValue + 1);

                    UpdateTextFormat(txtMin);
                }
                else if (btnAMPM.IsChecked == true)
                {
                    if (txtAMPM.Text != "")
                    {
                        if (txtAMPM.Text.ToLower().Equals("a") || txtAMPM.Text.ToLower().Equals("am"))
                            txtAMPM.Text = "PM";
                        else if (txtAMPM.Text.ToLower().Equals("p") || txtAMPM.Text.ToLower().Equals("pm"))
                            txtAMPM.Text = "AM";
                    }
                    else
                        txtAMPM.Text = "AM";

                    txtAMPM.SelectionStart = txtAMPM.Text.Length;
                }
                else
                {
                    //if second is not empty get it else set 0 for calculation
                    if (txtSec.Text != "")
                        iValue = Convert.ToInt32(txtSec.Text);
                    else
                        iValue = 0;

                    if (iValue < Maxvalue)
                        txtSec.Text = Convert.ToString(iValue + 1);

                    UpdateTextFormat(txtSec);
                }

                if (txtHr.Text != "" && txtMin.Text != "" && txtSec.Text != "")
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        var hr = txtHr.Text == "12" ? 
                            (txtAMPM.Text.Equals("AM") ? Convert.ToInt32("00") : Convert.ToInt32(txtHr.Text)) : 
                            (txtAMPM.Text.Equals("AM") ? Convert.ToInt32(txtHr.Text) : (Convert.ToInt32(txtHr.Text) % 12) + 12);
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hr, Convert.ToInt32(txtMin.Text), Convert.ToInt32(txtSec.Text));
                    }
                    else
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(txtHr.Text), Convert.ToInt32(txtMin.Text), Convert.ToInt32(txtSec.Text));
                }
            }
            catch(Exception)
            {
            }
        }

        private void CmdDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iValue;
                if (btnHr.IsChecked == true) //if hour is checked
                {
                    //if hour is not empty get it else set 0 for calculation
                    if (txtHr.Text != "")
                        iValue = Convert.ToInt32(txtHr.Text);
                    else
                        iValue = 0;

                    if (iValue > MinHrvalue)
                        txtHr.Text = Convert.ToString(iValue - 1);

                    UpdateTextFormat(txtHr);
                }
                else if (btnMin.IsChecked == true) //if minut is checked
                {
                    //if minut is not empty get it else set 0 for calculation
                    if (txtMin.Text != "")
                        iValue = Convert.ToInt32(txtMin.Text);
                    else
                        iValue = 0;

                    if (iValue > Minvalue)
                        txtMin.Text = Convert.ToString(iValue - 1);

                    UpdateTextFormat(txtMin);
                }
                else if (btnAMPM.IsChecked == true)
                {
                    if (txtAMPM.Text != "")
                    {
                        if (txtAMPM.Text.ToLower().Equals("a") || txtAMPM.Text.ToLower().Equals("am"))
                            txtAMPM.Text = "PM";
                        else if (txtAMPM.Text.ToLower().Equals("p") || txtAMPM.Text.ToLower().Equals("pm"))
                            txtAMPM.Text = "AM";
                    }
                    else

                        txtAMPM.Text = "AM";

                    txtAMPM.SelectionStart = txtAMPM.Text.Length;
                }
                else
                {
                    //if second is not empty get it else set 0 for calculation
                    if (txtSec.Text != "")
                        iValue = Convert.ToInt32(txtSec.Text);
                    else
                        iValue = 0;

                    if (iValue > Minvalue)
                        txtSec.Text = Convert.ToString(iValue - 1);

                    UpdateTextFormat(txtSec);
                }

                if (txtHr.Text != "" && txtMin.Text != "" && txtSec.Text != "")
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        var hr = txtHr.Text == "12" ? 
                            (txtAMPM.Text.Equals("AM") ? Convert.ToInt32("00") : Convert.ToInt32(txtHr.Text)) : 
                            (txtAMPM.Text.Equals("AM") ? Convert.ToInt32(txtHr.Text) : (Convert.ToInt32(txtHr.Text) % 12) + 12);
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hr, Convert.ToInt32(txtMin.Text), Convert.ToInt32(txtSec.Text));
                    }
                    else
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(txtHr.Text), Convert.ToInt32(txtMin.Text), Convert.ToInt32(txtSec.Text));
                }
            }
            catch (Exception)
            {
            }
        }

        private void TxtNum_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        if (btnAMPM.IsChecked == true)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    else if (pnlAMPM.Visibility != Visibility.Visible)
                    {
                        if (btnSec.IsChecked == true)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else if (e.Key == Key.Left || e.Key == Key.Right)
                {

                    // When arrow key is pressed, get current textbox and focus to next(left/right) textbox.
                    TextBox currTextBox = Keyboard.FocusedElement as TextBox;

                    if (e.Key == Key.Left)
                    {
                        MoveFocus(currTextBox, -1);
                    }
                    else if (e.Key == Key.Right)
                    {
                        MoveFocus(currTextBox, +1);
                    }
                }
                else
                {
                    if (e.Key == Key.Up)
                    {
                        CmdUp_Click(null, null);
                        return;
                    }

                    if (e.Key == Key.Down)
                    {
                        CmdDown_Click(null, null);
                        return;
                    }

                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        if (btnAMPM.IsChecked == true)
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
                            else e.Handled = true;

                        }

                    }
                    if (btnHr.IsChecked == true || btnMin.IsChecked == true || btnSec.IsChecked == true)
                    {
                        TextBox textbox = (TextBox)sender;

                        string sholder = textbox.Text;
                        int keyvalue = 0;

                        if (e.Key >= Key.D0 && e.Key <= Key.D9)
                            keyvalue = (e.Key - Key.D0);
                        else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                            keyvalue = (e.Key - Key.NumPad0);
                        else
                            return;

                        if (textbox.Text.Substring(0, 1).Equals("0"))
                            sholder = textbox.Text.Substring(textbox.Text.Length - 1);

                        //check for second digit is empty
                        if (sholder.Length < 2)
                            sholder = sholder + keyvalue.ToString();
                        else if (sholder.Length == 2)
                        //if more than 2 then the condition executring is becoz 2 no's are entered and now current no is the third no
                        //so we need to remove first no and combine the remaining n check
                        {
                            textbox.Text = "";
                            sholder = keyvalue.ToString();
                        }
                        if (sholder.Length == 2)
                        {
                            int iValue;
                            if (int.TryParse(sholder, out iValue)) //check only if numbers are entered
                            {
                                int maxCount = 0;
                                if (btnHr.IsChecked == true)
                                    maxCount = MaxHrvalue;
                                else if (btnMin.IsChecked == true || btnSec.IsChecked == true)
                                    maxCount = Maxvalue;

                                if (iValue <= maxCount)
                                {
                                    //first reset the text and then set the text as weird behaviour in damn event
                                    textbox.Text = "";
                                    textbox.Text = iValue.ToString("00");
                                }

                                else
                                {
                                    //set last entered no as text as the correct no is the current no entered as the previous no 
                                    //is greater than max count
                                    textbox.Text = "";
                                    textbox.Text = sholder[1].ToString();
                                }
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void MoveFocus(TextBox currTextBox, int dir)
        {
            // Get all text boxes(in order) in a collection, get current TBox index in the collection, depending on direction.
            try
            {
                TextBox[] timeBoxes;
                if (txtAMPM.IsVisible)
                    timeBoxes = new[] { txtHr, txtMin, txtSec, txtAMPM };
                else
                    timeBoxes = new[] { txtHr, txtMin, txtSec, txtAMPM }.AsEnumerable().Reverse().Skip(1).Reverse().ToArray();

                var currIndex = Array.IndexOf(timeBoxes, currTextBox);
                var newIndex = (currIndex + dir + timeBoxes.Length) % timeBoxes.Length;
                timeBoxes[newIndex].Focus();
            }
            catch (Exception)
            {
            }
        }

        private void TxtNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int iValue = 0;

                if (pnlAMPM.Visibility == Visibility.Visible)
                {
                    if (txtHr.Text != "" && int.TryParse(txtHr.Text, out iValue))
                    {
                        if (iValue > MaxHrvalue)
                        {
                            txtHr.Text = (iValue - MaxHrvalue).ToString();
                        }
                        if (iValue == 0)
                        {
                            txtHr.Text = "12";
                        }
                    }
                }

                if (btnHr.IsChecked == true)
                {
                    //if the text is empty then set the min value else mainitan the same value present on the text box
                    if (txtHr.Text == "")
                        txtHr.Text = Minvalue.ToString();
                    if (txtHr.Text != "" && !int.TryParse(txtHr.Text, out iValue)) //if characters entered then reset to old value
                        txtHr.Text = Minvalue.ToString();

                    //if enter value is greater than 23 then set it to 23
                    if (iValue > MaxHrvalue)
                        txtHr.Text = MaxHrvalue.ToString();

                    //if enter value is less than 0 then set it to 0
                    if (iValue < MinHrvalue)
                        txtHr.Text = MinHrvalue.ToString();

                    txtHr.SelectionStart = txtHr.Text.Length;
                    UpdateTextFormat(txtHr);
                }
                else if (btnMin.IsChecked == true)
                {
                    //if the text is empty then set the min value else mainitan the same value present on the text box
                    if (txtMin.Text == "")
                        txtMin.Text = Minvalue.ToString();
                    if (txtMin.Text != "" && !int.TryParse(txtMin.Text, out iValue)) //if characters entered then reset to old value
                        txtMin.Text = Minvalue.ToString();

                    //if enter value is greater than 59 then set it to 59
                    if (iValue > Maxvalue)
                        txtMin.Text = Maxvalue.ToString();

                    //if enter value is less than 0 then set it to 0
                    if (iValue < Minvalue)
                        txtMin.Text = Minvalue.ToString();

                    txtMin.SelectionStart = txtMin.Text.Length;
                    UpdateTextFormat(txtMin);
                }
                else if (btnAMPM.IsChecked == true)
                {
                    if (txtAMPM.Text.Length > 2)
                    {
                        txtAMPM.Text = "AM";
                    }
                    if(txtAMPM.Text.ToLowerInvariant().Contains("a"))
                    {
                        txtAMPM.Text = "AM";
                    }
                    if (txtAMPM.Text.ToLowerInvariant().Contains("p"))
                    {
                        txtAMPM.Text = "PM";
                    }
                }
                else if (btnSec.IsChecked == true)
                {
                    //if the text is empty then set the min value else mainitan the same value present on the text box
                    if (txtSec.Text == "")
                        txtSec.Text = Minvalue.ToString();
                    if (txtSec.Text != "" && !int.TryParse(txtSec.Text, out iValue)) //if characters entered then reset to old value
                        txtSec.Text = Minvalue.ToString();

                    //if enter value is greater than 59 then set it to 59
                    if (iValue > Maxvalue)
                        txtSec.Text = Maxvalue.ToString();

                    //if enter value is less than 0 then set it to 0
                    if (iValue < Minvalue)
                        txtSec.Text = Minvalue.ToString();

                    txtSec.SelectionStart = txtSec.Text.Length;
                    UpdateTextFormat(txtSec);
                }
                if (txtHr.Text != "" && txtMin.Text != "" && txtSec.Text != "")
                {
                    if (pnlAMPM.Visibility == Visibility.Visible)
                    {
                        var hr = txtHr.Text == "12" ? 
                            (txtAMPM.Text.Equals("AM") ? Convert.ToInt32("00") : Convert.ToInt32(txtHr.Text)) : 
                            (txtAMPM.Text.Equals("AM") ? Convert.ToInt32(txtHr.Text) : (Convert.ToInt32(txtHr.Text) % 12) + 12);
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hr, Convert.ToInt32(txtMin.Text), Convert.ToInt32(txtSec.Text));
                    }
                    else
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(txtHr.Text), Convert.ToInt32(txtMin.Text), Convert.ToInt32(txtSec.Text));
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnHr_LostFocus(object sender, RoutedEventArgs e)
        {
            btnHr.IsChecked = btnMin.IsChecked = btnSec.IsChecked = btnAMPM.IsChecked = false;
            ((ToggleButton)sender).IsChecked = true;
        }

        private void UpdateTextFormat(TextBox textBox)
        {
            int iValue = 0;
            string sHolder = textBox.Text;
            if (textBox.Text != "")
            {
                int.TryParse(sHolder, out iValue);
                if (iValue < 10)
                    textBox.Text = "0" + iValue.ToString();
                else
                    textBox.Text = iValue.ToString();
            }
        }
    }
}
