using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BriveDor.Views.CustomControls.TimerControl
{
    /// <summary>
    /// Interaction logic for CustomDateTimePicker.xaml
    /// </summary>
    public partial class CustomDateTimePicker : UserControl
    {
        /// <summary>
        /// Minimumm and maximum values for the Custom DateTime Picker.
        /// </summary>
        private int MinHrvalue { get; set; } = 0;
        private int MaxHrvalue { get; set; } = 23;
        private int Minvalue { get; set; } = 00;
        private int Maxvalue { get; set; } = 59;
        private int MinDateValue { get; set; } = 0;
        private int MaxDateValue { get; set; } = 31;
        private int MinMonthValue { get; set; } = 0;
        private int MaxMonthValue { get; set; } = 12;
        /// <summary>
        /// This is read once, when the control is constructed. An instance kept open across a new
        /// year still uses the year it was created in.
        /// </summary>
        private int MaxYearValue { get; set; } = System.DateTime.Now.Year;
        private int MinYearValue { get; set; } = 1980;
        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime), typeof(CustomDateTimePicker),
            new PropertyMetadata(DateTime.Now, new PropertyChangedCallback(ValueChangedCallback)));

        //Custom DataTimePicker Time Value.
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        //Custom DataTimePicker Value callback.
        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomDateTimePicker snpDateTimePicker = d as CustomDateTimePicker;
            if (snpDateTimePicker != null)
            {
                // A PropertyChangedCallback is not run for the default value, so the text boxes
                // stay empty until Value is first set to a different value.
                if (e.NewValue is DateTime)
                {
                    //set Time values to the TextBox fields.
                    snpDateTimePicker.FormatTextBox((DateTime)e.NewValue);
                }
            }
        }
        /// <summary>
        /// Constructor for the Custom DateTime Picker.
        /// </summary>
        public CustomDateTimePicker()
        {
            // The named elements only exist after InitializeComponent, so the AM/PM check must
            // come after it.
            InitializeComponent();
            //Check for AM PM visibilty.
            CheckForAMPMVisibility();        
        }
        /// <summary>
        /// Format TextBoxes.
        /// </summary>
        /// <param name="dec">Current date setting.</param>
        /// <param name="isCalled">Called from where.</param>
        private void FormatTextBox(DateTime dec, bool isCalled = false)
        {
            // Any exception while writing the boxes is swallowed, so fields may be left partly
            // updated.
            try
            {
                if (isCalled)
                {
                    // Only the date boxes are rewritten, so a calendar pick keeps the hour, minute
                    // and second already entered.
                    txtYearSnp.Text = dec.Year.ToString();
                    txtMonthSnp.Text = dec.Month.ToString();
                    txtDateSnp.Text = dec.Day.ToString();
                }
                else
                {
                    txtYearSnp.Text = dec.Year.ToString();
                    txtMonthSnp.Text = dec.Month.ToString();
                    txtDateSnp.Text = dec.Day.ToString();
                    txtHrSnp.Text = dec.Hour.ToString();
                    txtMinSnp.Text = dec.Minute.ToString();
                    txtSecSnp.Text = dec.Second.ToString();
                    // Invariant culture keeps the designator as "AM" or "PM", the exact text the
                    // hour conversion compares against, whatever the user's region.
                    txtAMPMSnp.Text = dec.ToString("tt", CultureInfo.InvariantCulture);
                    // Only the time fields are padded to two digits; the day and month boxes show
                    // plain numbers such as "5".
                    UpdateTextFormat(txtHrSnp);
                    UpdateTextFormat(txtMinSnp);
                    UpdateTextFormat(txtSecSnp);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Update time textbox with leading zero
        /// </summary>
        /// <param name="textBox"></param>
        private void UpdateTextFormat(TextBox textBox)
        {
            try
            {
                int intVal = 0;
                string orgStr = textBox.Text;
                //Update TextBox with Leading zero.
                if (textBox.Text != "")
                {
                    // A parse failure leaves intVal at 0, so non-numeric text is shown as "00".
                    Int32.TryParse(orgStr, out intVal);
                    if (intVal < 10)
                    {
                        textBox.Text = "0" + intVal.ToString();
                    }
                    else
                    {
                        textBox.Text = intVal.ToString();
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Check if am pm is allowed for this culture.
        /// </summary>
        private void CheckForAMPMVisibility()
        {
            try
            {
                //Check for am pm visibilty.If any country doesn't support am pm,'ShortTimePattern should start with 'h'. Show AM PM for that.
                string timeformat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                // A short time pattern starting with lower-case 'h' uses a 12-hour clock; 'H'
                // means 24-hour. This choice sets both the hour limit and whether the AM/PM field
                // is shown.
                if (timeformat.StartsWith("h"))
                {
                    // In 12-hour mode the hour range becomes 0 to 12, not 1 to 12.
                    this.MaxHrvalue = 12;
                    this.pnlAMPMSnp.Visibility = Visibility.Visible;
                }
                else
                {
                    this.MaxHrvalue = 23;
                    //If AM PM Panel is not needed set visibility to collapsed.
                    this.pnlAMPMSnp.Visibility = Visibility.Collapsed;
                    //To adjust the padding for time part after AM PM hide.
                    this.Width -= 20;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// To increase values in the Custom DateTime Picker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmdUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int intVal;
                //Increase date value.
                if (btnDateSnp.IsChecked == true)
                {
                    //parse the text box value.
                    if (txtDateSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtDateSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the maximum value
                    if (intVal < MaxDateValue)
                    {
                        //Increment counter and update text box value.
                        txtDateSnp.Text = Convert.ToString(intVal + 1);
                    }
                }
                //Increase month value.
                else if (btnMonthSnp.IsChecked == true)
                {
                    //parse the text box value.
                    if (txtMonthSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtMonthSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the maximum value
                    if (intVal < MaxMonthValue)
                    {
                        //Increment counter and update text box value.
                        txtMonthSnp.Text = Convert.ToString(intVal + 1);
                    }
                }
                //Increase year value.
                else if (btnYearSnp.IsChecked == true)
                {
                    //parse the text box value.
                    if (txtYearSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtYearSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the maximum value
                    if (intVal < MaxYearValue)
                    {
                        //Increment counter and update text box value.
                        txtYearSnp.Text = Convert.ToString(intVal + 1);
                    }
                }
                //Increase hour value.
                else if (btnHrSnp.IsChecked == true)
                {
                    //parse the text box value.
                    if (txtHrSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtHrSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the maximum value
                    if (intVal < MaxHrvalue)
                    {
                        //Increment counter and update text box value.
                        txtHrSnp.Text = Convert.ToString(intVal + 1);
                    }
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtHrSnp);
                }
                //Increase minute value.
                else if (btnMinSnp.IsChecked == true)
                {
                    //parse the text box value.
                    if (txtMinSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtMinSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the maximum value
                    if (intVal < this.Maxvalue)
                    {
                        //Increment counter and update text box value.
                        txtMinSnp.Text = Convert.ToString(intVal + 1);
                    }
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtMinSnp);
                }
                //Increase AM PM.
                else if (btnAMPMSnp.IsChecked == true)
                {
                    if (txtAMPMSnp.Text != "")
                    {
                        // The AM/PM field simply toggles, so the up and down arrows have the same
                        // effect. Unrecognised text is left as it is.
                        if (txtAMPMSnp.Text.ToLower().Equals("a") || txtAMPMSnp.Text.ToLower().Equals("am"))
                        {
                            txtAMPMSnp.Text = "PM";
                        }
                        else if (txtAMPMSnp.Text.ToLower().Equals("p") || txtAMPMSnp.Text.ToLower().Equals("pm"))
                        {
                            txtAMPMSnp.Text = "AM";
                        }
                    }
                    else
                    {
                        // An empty AM/PM field starts at "AM".
                        txtAMPMSnp.Text = "AM";
                    }
                    //To move the cursor at the end of the text.
                    txtAMPMSnp.SelectionStart = txtAMPMSnp.Text.Length;
                }
                //Increase Second value.
                else
                {
                    //parse the text box value.
                    if (txtSecSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtSecSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the maximum value
                    if (intVal < this.Maxvalue)
                    {
                        //Increment counter and update text box value.
                        txtSecSnp.Text = Convert.ToString(intVal + 1);
                    }
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtSecSnp);
                }
                //Check for Null value.
                if ((txtDateSnp.Text != "") && (txtMonthSnp.Text != "") && (txtYearSnp.Text != ""))
                {
                    //Check if Date is valid or not.
                    if (ValidateDate())
                    {
                        //Check for Null value.
                        if ((txtHrSnp.Text != "") && (txtMinSnp.Text != "") && (txtSecSnp.Text != ""))
                        {
                            //Check if time is shown in 12 hours clock or 24 hours clock.
                            if (pnlAMPMSnp.Visibility == Visibility.Visible)
                            {
                                int inthr;
                                //If hours value is 12.
                                if (txtHrSnp.Text == "12")
                                {
                                    //Check if the value is am or pm and assign it as int.
                                    inthr = (txtAMPMSnp.Text.Equals("AM")) ? Convert.ToInt32("00") : Convert.ToInt32(txtHrSnp.Text);
                                }
                                else
                                {
                                    //Check if the value is am or we should add 12h to pm.
                                    inthr = (txtAMPMSnp.Text.Equals("AM")) ? Convert.ToInt32(txtHrSnp.Text) : ((Convert.ToInt32(txtHrSnp.Text)) % 12 + 12);

                                }
                                //Update Time values to the Value property.
                                Value = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text),
                                    Convert.ToInt32(txtDateSnp.Text), inthr, Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                            }
                            else
                            {
                                //Update Time values to the Value property.
                                Value = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text),
                                    Convert.ToInt32(txtDateSnp.Text), Convert.ToInt32(txtHrSnp.Text), Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                            }
                        }
                    }
                    else
                    {
                        // When the day, month and year form an invalid or future date, the date
                        // resets to today and the typed time is kept. If any time field is empty
                        // or non-numeric, the conversion throws and the catch leaves Value
                        // unchanged.
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(txtHrSnp.Text), Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                        // Rewriting these boxes raises TextChanged, which rebuilds Value again
                        // from the corrected fields.
                        txtYearSnp.Text = DateTime.Now.Year.ToString();
                        txtMonthSnp.Text = DateTime.Now.Month.ToString();
                        txtDateSnp.Text = DateTime.Now.Day.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To decrease values in the Custom DateTime Picker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmdDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int intVal;
                if (btnDateSnp.IsChecked == true)
                {
                    if (txtDateSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtDateSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the minimum value
                    if (intVal > (MinDateValue + 1))
                    {
                        //Decrement counter and update text box value.
                        txtDateSnp.Text = Convert.ToString(intVal - 1);
                    }
                }
                else if (btnMonthSnp.IsChecked == true)
                {
                    if (txtMonthSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtMonthSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the minimum value
                    if (intVal > (MinMonthValue + 1))
                    {
                        //Decrement counter and update text box value.
                        txtMonthSnp.Text = Convert.ToString(intVal - 1);
                    }
                }
                else if (btnYearSnp.IsChecked == true)
                {
                    if (txtYearSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtYearSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the minimum value
                    if (intVal > MinYearValue)
                    {
                        //Decrement counter and update text box value.
                        txtYearSnp.Text = Convert.ToString(intVal - 1);
                    }
                }
                //Decrease hour value.
                else if (btnHrSnp.IsChecked == true)
                {
                    //parse the text box value.
                    if (txtHrSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtHrSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the minimum value
                    if (intVal > this.MinHrvalue)
                    {
                        //Decrement counter and update text box value.
                        txtHrSnp.Text = Convert.ToString(intVal - 1);
                    }
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtHrSnp);
                }
                //Decrease minute value.
                else if (btnMinSnp.IsChecked == true)
                {
                    if (txtMinSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtMinSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the minimum value
                    if (intVal > Minvalue)
                    {
                        //Decrement counter and update text box value.
                        txtMinSnp.Text = Convert.ToString(intVal - 1);
                    }
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtMinSnp);
                }
                //Decrease AM PM.
                else if (btnAMPMSnp.IsChecked == true)
                {
                    if (txtAMPMSnp.Text != "")
                    {
                        if (txtAMPMSnp.Text.ToLower().Equals("a") || txtAMPMSnp.Text.ToLower().Equals("am"))
                        {
                            txtAMPMSnp.Text = "PM";
                        }
                        else if (txtAMPMSnp.Text.ToLower().Equals("p") || txtAMPMSnp.Text.ToLower().Equals("pm"))
                        {
                            txtAMPMSnp.Text = "AM";
                        }
                    }
                    else
                    {
                        txtAMPMSnp.Text = "AM";
                    }
                    //To move the cursor at the end of the text.
                    txtAMPMSnp.SelectionStart = txtAMPMSnp.Text.Length;
                }
                //Decrease second value.
                else
                {
                    if (txtSecSnp.Text != "")
                    {
                        intVal = Convert.ToInt32(txtSecSnp.Text);
                    }
                    else
                    {
                        intVal = 0;
                    }
                    //Stop at the minimum value
                    if (intVal > this.Minvalue)
                    {
                        //Decrement counter and update text box value.
                        txtSecSnp.Text = Convert.ToString(intVal - 1);
                    }
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtSecSnp);
                }
                //Check for Null value.
                if ((txtDateSnp.Text != "") && (txtMonthSnp.Text != "") && (txtYearSnp.Text != ""))
                {
                    //Check if Date is valid or not.
                    if (ValidateDate())
                    {
                        //Check for Null value.
                        if ((txtHrSnp.Text != "") && (txtMinSnp.Text != "") && (txtSecSnp.Text != ""))
                        {
                            //Check if time is shown in 12 hours clock or 24 hours clock.
                            if (pnlAMPMSnp.Visibility == Visibility.Visible)
                            {
                                int inthr;
                                //If hour value is 12.
                                if (txtHrSnp.Text == "12")
                                {
                                    inthr = (txtAMPMSnp.Text.Equals("AM")) ? Convert.ToInt32("00") : Convert.ToInt32(txtHrSnp.Text);
                                }
                                else
                                {
                                    // Same conversion as for the up arrow: a PM hour h becomes h %
                                    // 12 + 12, so 7 PM gives 19.
                                    inthr = (txtAMPMSnp.Text.Equals("AM")) ? Convert.ToInt32(txtHrSnp.Text) : ((Convert.ToInt32(txtHrSnp.Text)) % 12 + 12);

                                }
                                //Update Time values to the Value property.
                                Value = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text),
                                    Convert.ToInt32(txtDateSnp.Text), inthr, Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                            }
                            else
                            {
                                //Update Time values to the Value property.
                                Value = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text),
                                    Convert.ToInt32(txtDateSnp.Text), Convert.ToInt32(txtHrSnp.Text), Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                            }
                        }
                    }
                    else
                    {
                        // Same reset to today as for the up arrow, keeping the time from the
                        // boxes.
                        Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(txtHrSnp.Text), Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                        txtYearSnp.Text = DateTime.Now.Year.ToString();
                        txtMonthSnp.Text = DateTime.Now.Month.ToString();
                        txtDateSnp.Text = DateTime.Now.Day.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To check if the date is valid or not.
        /// </summary>
        /// <returns></returns>
        private bool ValidateDate()
        {
            //An invalid day, month or year throws while building the date, so that is caught and treated as invalid.
            try
            {
                // An impossible date, such as day 31 in a 30-day month, day 0 or month 13, makes
                // the constructor throw, and the catch below returns false.
                DateTime currDate = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text), Convert.ToInt32(txtDateSnp.Text));
                //If backup will be on future date.
                if (currDate.Year > DateTime.Now.Year) return false;
                //If backup will be this year
                if ((currDate.Year == DateTime.Now.Year))
                {
                    //If backup will be on upcomming month..
                    if (currDate.Month > DateTime.Now.Month) return false;
                    //if it will be this month.
                    if (currDate.Month == DateTime.Now.Month)
                    {
                        //If it will be today.
                        if (currDate.Day > DateTime.Now.Day) return false;
                        return true;
                    }
                    return true;
                }
                // Any year before the current one is accepted here; the 1980 floor is applied by
                // the year input paths, not by this method.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// To check if we are exceding our min or max values when typing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtNumSnp_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int intVal = 0;
                //Check if am pm is shown
                if (pnlAMPMSnp.Visibility == Visibility.Visible)
                {
                    //Check if hour value is greater than the allowed limit.
                    if (!txtHrSnp.Text.Equals("") && Int32.TryParse(txtHrSnp.Text, out intVal))
                    {
                        //Safety condition
                        if (intVal > MaxHrvalue)
                        {
                            // In 12-hour mode an hour above 12 is wrapped by subtracting 12 rather
                            // than clamped, so a typed 13 becomes 1 and 23 becomes 11. This runs
                            // before the per-field clamping below.
                            txtHrSnp.Text = (intVal - MaxHrvalue).ToString();

                        }
                    }
                }
                //Check if hour text is active.
                if (btnHrSnp.IsChecked == true)
                {
                    //To allow user to clear the text without resetting it back to default.
                    if (txtHrSnp.Text == "")
                    {
                        // An emptied field is refilled with 0 straight away; UpdateTextFormat then
                        // shows it as "00".
                        txtHrSnp.Text = this.Minvalue.ToString();
                    }
                    //To make sure just numeric value is allowed.
                    if (txtHrSnp.Text != "" && !Int32.TryParse(txtHrSnp.Text, out intVal))
                    {
                        // Non-numeric text is also reset to 0. Because intVal is left at 0 by the
                        // failed parse, the clamps below do not fire.
                        txtHrSnp.Text = this.Minvalue.ToString();
                    }
                    //Limiting the value based on max and min value.
                    if (intVal > this.MaxHrvalue)
                    {
                        // In 24-hour mode this caps the hour at 23. In 12-hour mode values above
                        // 12 were already wrapped above.
                        txtHrSnp.Text = this.MaxHrvalue.ToString();
                    }
                    if (intVal < this.MinHrvalue)
                    {
                        txtHrSnp.Text = this.MinHrvalue.ToString();
                    }
                    //To move the cursor at the end of the text.
                    txtHrSnp.SelectionStart = txtHrSnp.Text.Length;
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtHrSnp);
                }
                //Check if minute text is active.
                else if (btnMinSnp.IsChecked == true)
                {
                    //To allow user to clear the text without resetting it back to default.
                    if (txtMinSnp.Text == "")
                    {
                        txtMinSnp.Text = this.Minvalue.ToString();
                    }
                    //To make sure just numeric value is allowed.
                    if (txtMinSnp.Text != "" && !Int32.TryParse(txtMinSnp.Text, out intVal))
                    {
                        txtMinSnp.Text = this.Minvalue.ToString();
                    }
                    //Limiting the value based on max and min value.
                    if (intVal > this.Maxvalue)
                    {
                        txtMinSnp.Text = this.Maxvalue.ToString();
                    }
                    if (intVal < this.Minvalue)
                    {
                        txtMinSnp.Text = this.Minvalue.ToString();
                    }
                    //To move the cursor at the end of the text.
                    txtMinSnp.SelectionStart = txtMinSnp.Text.Length;
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtMinSnp);
                }
                //Check if am pm text is active.
                else if (btnAMPMSnp.IsChecked == true)
                {
                    //checking if user is typing more than required amount of text.
                    if (txtAMPMSnp.Text.Length > 2)
                    {
                        // Text longer than two characters is reset to "AM" before the letter
                        // checks. Those checks still run, so a "p" anywhere later wins and gives
                        // "PM".
                        txtAMPMSnp.Text = "AM";
                    }
                    //checking if user is typing a.
                    if (txtAMPMSnp.Text.ToLowerInvariant().Contains("a"))
                    {
                        txtAMPMSnp.Text = "AM";
                    }
                    //checking if user is typing p.
                    if (txtAMPMSnp.Text.ToLowerInvariant().Contains("p"))
                    {
                        // This check comes after the "a" check, so text holding both letters ends
                        // as "PM".
                        txtAMPMSnp.Text = "PM";
                    }
                }
                //Check if second text is active.
                else if (btnSecSnp.IsChecked == true)
                {
                    //To allow user to clear the text without resetting it back to default.
                    if (txtSecSnp.Text == "")
                    {
                        txtSecSnp.Text = this.Minvalue.ToString();
                    }
                    //To make sure just numeric value is allowed.
                    if (txtSecSnp.Text != "" && !Int32.TryParse(txtSecSnp.Text, out intVal))
                    {
                        txtSecSnp.Text = this.Minvalue.ToString();
                    }
                    //Limiting the value based on max and min value.
                    if (intVal > this.Maxvalue)
                    {
                        txtSecSnp.Text = this.Maxvalue.ToString();
                    }
                    if (intVal < this.Minvalue)
                    {
                        txtSecSnp.Text = this.Minvalue.ToString();
                    }
                    //To move the cursor at the end of the text.
                    txtSecSnp.SelectionStart = txtSecSnp.Text.Length;
                    //Update TextBox with Leading zero.
                    UpdateTextFormat(txtSecSnp);
                }
                //Check for Null value.
                if ((txtDateSnp.Text != "") && (txtMonthSnp.Text != "") && (txtYearSnp.Text != ""))
                {
                    //Check if Date is valid or not.
                    if (ValidateDate())
                    {
                        //Check for Null value.
                        if ((txtHrSnp.Text != "") && (txtMinSnp.Text != "") && (txtSecSnp.Text != ""))
                        {
                            //Check if time is shown in 12 hours clock or 24 hours clock.
                            if (pnlAMPMSnp.Visibility == Visibility.Visible)
                            {
                                int inthr;
                                //Check if hour value is 12.
                                if (txtHrSnp.Text == "12")
                                {
                                    inthr = (txtAMPMSnp.Text.Equals("AM")) ? Convert.ToInt32("00") : Convert.ToInt32(txtHrSnp.Text);
                                }
                                else
                                {
                                    // Same 12-hour to 24-hour conversion as for the arrow keys.
                                    // The comparison is against the exact text "AM", so any other
                                    // text counts as PM.
                                    inthr = (txtAMPMSnp.Text.Equals("AM")) ? Convert.ToInt32(txtHrSnp.Text) : ((Convert.ToInt32(txtHrSnp.Text)) % 12 + 12);

                                }
                                //Update Time values to the Value property.
                                Value = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text),
                                    Convert.ToInt32(txtDateSnp.Text), inthr, Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                            }
                            else
                            {
                                //Update Time values to the Value property.
                                Value = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text),
                                    Convert.ToInt32(txtDateSnp.Text), Convert.ToInt32(txtHrSnp.Text), Convert.ToInt32(txtMinSnp.Text), Convert.ToInt32(txtSecSnp.Text));
                            }
                        }
                    }
                    else
                    {
                        // Unlike the arrow paths, Value is not assigned here. Rewriting the three
                        // boxes re-enters this handler, which then builds Value from the corrected
                        // date.
                        txtYearSnp.Text = DateTime.Now.Year.ToString();
                        txtMonthSnp.Text = DateTime.Now.Month.ToString();
                        txtDateSnp.Text = DateTime.Now.Day.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Custom Key and Keyboard events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtNumSnp_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                //Check if the key is Tab key.
                if (e.Key == Key.Tab)
                {
                    //Check if am pm is shown
                    if (pnlAMPMSnp.Visibility == Visibility.Visible)
                    {
                        //Check if am pm is active.
                        if (btnAMPMSnp.IsChecked == true)
                        {
                            //Setting Handled property to avoid near clock app tab and shift+tab events.
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        //Check if second is active.
                        if (btnSecSnp.IsChecked == true)
                        {
                            //Setting Handled property to avoid near clock app tab and shift+tab events.
                            e.Handled = true;
                        }
                    }
                }
                //Checking for left and right arrow key presses and process accordingly. 
                else if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    //To get the focus TextBox using focused element.
                    TextBox currTextBox = Keyboard.FocusedElement as TextBox;
                    //left arrow key
                    if (e.Key == Key.Left)
                    {
                        MoveFocus(currTextBox, -1);
                    }
                    //right arrow key
                    else if (e.Key == Key.Right)
                    {
                        MoveFocus(currTextBox, 1);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    // The click handlers do not use their arguments, so null is passed for both.
                    this.CmdUp_Click(null, null);
                }
                else if (e.Key == Key.Down)
                {
                    this.CmdDown_Click(null, null);
                }

                else
                {
                    //Check if am pm is visible
                    if (pnlAMPMSnp.Visibility == Visibility.Visible)
                    {
                        //Check if am pm is active.
                        if (btnAMPMSnp.IsChecked == true)
                        {
                            //Check key for value a.
                            if (e.Key == Key.A)
                            {
                                txtAMPMSnp.Text = "AM";
                                //Handled property will be used when we want to avoid default behaviour of a key
                                //setting it as true will avoid the typing of a.
                                e.Handled = true;
                            }
                            //Check key for value p.
                            else if (e.Key == Key.P)
                            {
                                txtAMPMSnp.Text = "PM";
                                //Handled property will be used when we want to avoid default behaviour of a key
                                //setting it as true will avoid the typing of p.
                                e.Handled = true;
                            }
                            else
                            {
                                //Setting Handled property to avoid near clock app keyboard events.
                                e.Handled = true;
                            }
                        }
                    }
                    //Check if hour or minute or second or day or month is Active.
                    if ((btnHrSnp.IsChecked == true) || (btnMinSnp.IsChecked == true) || (btnSecSnp.IsChecked == true) || (btnDateSnp.IsChecked == true) || (btnMonthSnp.IsChecked == true))
                    {
                        TextBox txtBox = (TextBox)sender;
                        //Get the current Text in the textbox and add the new input value to the textbox.
                        string finalKey = txtBox.Text;
                        int intKeyVal = 0;
                        //We need to check key index's for number as they are different for numbers in the Top bar (0,1,2,3,4,5,6,7,8,9) and keypad numbers.
                        //Checking if the top bar number keys are pressed and assigning the number value to a variable.
                        if (e.Key >= Key.D0 && e.Key <= Key.D9)
                        {
                            // Key.D0 to Key.D9 are consecutive in the Key enumeration, so the
                            // offset from D0 is the digit; for example, D7 minus D0 gives 7.
                            intKeyVal = (int)e.Key - (int)Key.D0;
                        }
                        //Checking if the keypad keys are pressed and assigning the number value to a variable.
                        else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                        {
                            // The keypad digits are a separate consecutive block, so they get
                            // their own base value.
                            intKeyVal = (int)e.Key - (int)Key.NumPad0;
                        }
                        else
                        {
                            // Every non-digit key in a numeric field is swallowed here, including
                            // Backspace and Delete. Arrow keys and Tab never reach this point.
                            e.Handled = true;
                            return;
                        }
                        //If it is hour or minute or second we have to remove leading zeros.
                        if (btnHrSnp.IsChecked == true || btnMinSnp.IsChecked == true || btnSecSnp.IsChecked == true)
                        {
                            //Remove Leading Zero(0) if the textbox first char is zero.
                            if (txtBox.Text.Substring(0, 1).Equals("0"))
                            {
                                // A leading zero is dropped by keeping only the last character.
                                // For example, "05" becomes "5", so typing 3 next gives "53"
                                // rather than a three-character string.
                                finalKey = txtBox.Text.Substring(txtBox.Text.Length - 1);
                            }
                        }
                        //Check if the length of the Textbox text is less than 2 to allow new numbers to be added.
                        if (finalKey.Length < 2)
                        {
                            //Append the new value when the Textbox text is less than 2 length.
                            finalKey += intKeyVal.ToString();
                        }
                        else if (finalKey.Length == 2)
                        {
                            // With two digits already present, the next digit starts a fresh entry
                            // instead of extending it. For example, "12" followed by 4 leaves "4".
                            txtBox.Text = "";
                            //In case when the textbox contains a value of 2 digits after adding the new value reset the textbox value and add the new value.
                            finalKey = intKeyVal.ToString();
                        }
                        //For Hh, Mm and Ss
                        if (finalKey.Length == 2)
                        {
                            //Let's validate the date we selected based on the max and min values such as max value for Minute is 59 DD etc.
                            //parse the Textbox value to in and compare with our global constants.
                            int newvalue;
                            if (Int32.TryParse(finalKey, out newvalue))
                            {
                                int maxValue = 0;
                                //Based on the button checked set the max values.
                                if (btnHrSnp.IsChecked == true)
                                {
                                    // The hour limit depends on the clock mode, 12 or 23, as set
                                    // by CheckForAMPMVisibility.
                                    maxValue = MaxHrvalue;
                                }
                                else if (btnMinSnp.IsChecked == true || btnSecSnp.IsChecked == true)
                                {
                                    maxValue = Maxvalue;
                                }
                                else if (btnDateSnp.IsChecked == true)
                                {
                                    maxValue = MaxDateValue;
                                }
                                else if (btnMonthSnp.IsChecked == true)
                                {
                                    maxValue = MaxMonthValue;
                                }
                                //If in the specified range then set the 2 digit number.
                                if (newvalue <= maxValue)
                                {
                                    txtBox.Text = "";
                                    //If less than 10 add 0.
                                    txtBox.Text = newvalue.ToString("00");
                                }
                                //If not add the last number alone to the textbox because that is the latest number typed by the user.like if user types 61 we need to save 1 in the textbox.
                                else
                                {
                                    txtBox.Text = "";
                                    // An out-of-range pair keeps only the digit just typed. For
                                    // example, typing 6 then 1 in minutes gives 61, which exceeds
                                    // 59, so "1" is kept.
                                    txtBox.Text = finalKey[1].ToString();
                                }
                            }
                            // The text has already been written, so the key is marked handled to
                            // stop the TextBox inserting the digit a second time. When fewer than
                            // two digits result, the key is not handled and the TextBox inserts it
                            // itself.
                            e.Handled = true;
                        }
                    }
                    //Check if year is set for update.
                    if (btnYearSnp.IsChecked == true)
                    {
                        TextBox txtBox = (TextBox)sender;
                        //Get the current Text in the textbox and add the new input value to the textbox.
                        string finalKey = txtBox.Text;
                        int intKeyVal = 0;
                        //We need to check key index's for number as they are different for numbers in the Top bar (0,1,2,3,4,5,6,7,8,9) and keypad numbers.
                        //Checking if the top bar number keys are pressed and assigning the number value to a variable.
                        if (e.Key >= Key.D0 && e.Key <= Key.D9)
                        {
                            intKeyVal = (int)e.Key - (int)Key.D0;
                        }
                        //Checking if the keypad keys are pressed and assigning the number value to a variable.
                        else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                        {
                            intKeyVal = (int)e.Key - (int)Key.NumPad0;
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                        //Check if the length of the Textbox text is less than 4 to allow new numbers to be added.
                        if (finalKey.Length < 4)
                        {
                            //Append the new value when the Textbox text is less than 4 length.
                            finalKey += intKeyVal.ToString();
                        }
                        else if (finalKey.Length == 4)
                        {
                            // A fifth digit restarts the year entry with just that digit, in the
                            // same way as the two-digit fields.
                            txtBox.Text = "";
                            //In case when the textbox contains a value of 4 digits after adding the new value reset the textbox value and add the new value.
                            finalKey = intKeyVal.ToString();
                        }
                        //For yyyy
                        if (finalKey.Length == 4)
                        {
                            //Let's validate the date we selected based on the max and min values for the year.
                            //parse the Textbox value to in and compare with our global constants.
                            int newvalue;
                            if (Int32.TryParse(finalKey, out newvalue))
                            {
                                int maxValue = Convert.ToInt32(DateTime.Now.Year);
                                // Typed years are accepted only from 1980 up to the current year.
                                // This matches MinYearValue and MaxYearValue, but uses its own
                                // literals.
                                int minValue = 1980;
                                //If in the specified range then set the 4 digit number.
                                if (newvalue >= minValue && newvalue <= maxValue)
                                {
                                    txtBox.Text = "";
                                    //If less than 1000 add 0.
                                    txtBox.Text = newvalue.ToString("0000");
                                }
                                //If not add the current year to the textbox.
                                else
                                {
                                    txtBox.Text = "";
                                    // A complete four-digit year outside the range is replaced by
                                    // the current year rather than rejected.
                                    txtBox.Text = DateTime.Today.Year.ToString();
                                }
                            }
                            // The key is handled only once four digits are reached; shorter
                            // entries let the TextBox insert the digit itself.
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// When focus moves to next or previous text in the Custom DateTimePicker.
        /// </summary>
        /// <param name="currTextBox"></param>
        /// <param name="dir"></param>
        private void MoveFocus(TextBox currTextBox, int dir)
        {
            try
            {
                var items = new[] { txtDateSnp, txtMonthSnp, txtYearSnp, txtHrSnp, txtMinSnp, txtSecSnp, txtAMPMSnp };
                //Check if am pm is not visible.
                if (txtAMPMSnp.IsVisible == false)
                {
                    //Remove unnessesary textboxes in an array list from the collection.
                    items = items.AsEnumerable().Reverse().Skip(1).Reverse().ToArray();
                }
                //Get the index of the current focused text
                var index = (Array.IndexOf(items, currTextBox) + dir + items.Length) % items.Length;
                //Move focus to the new text index.
                items[index].Focus();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Event to assign the values of the Custom DateTimePicker date based on the selected date of the DatePicker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dateTimeValue_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Set the date values to the textbox of the Custom DateTimePicker.
                FormatTextBox((DateTime)dateTimeValue.SelectedDate, true);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Event to assign the values of the Custom DateTimePicker date based on the selected date of the DatePicker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dateTimeValue_CalendarOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                //Set the date on calendar opened.Because when the Custom DateTime picker is renewed with latest value of the date the datepicker is not updating with the latest value.
                dateTimeValue.SelectedDate = new DateTime(Convert.ToInt32(txtYearSnp.Text), Convert.ToInt32(txtMonthSnp.Text), Convert.ToInt32(txtDateSnp.Text));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Custom DateTimePicker focus event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus starts on the day field, the first entry in the order used by MoveFocus.
                txtDateSnp.Focus();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// When the user focus out of the button then set the default time for the button data if the data is left blank.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSnp_FocusLost(object sender, RoutedEventArgs e)
        {
            try
            {
                //Check if date is active and is 00 then initialize to 01.
                if (btnDateSnp.IsChecked == true && txtDateSnp.Text == "00")
                {
                    // Only the exact text "00" becomes "01"; a single "0" is left as it is.
                    txtDateSnp.Text = "01";
                }
                //Check if month is active and is 00 then initialize to 01.
                else if (btnMonthSnp.IsChecked == true && txtMonthSnp.Text == "00")
                {
                    txtMonthSnp.Text = "01";
                }
                //Check if year is active and is blank or 1980 or earlier then initialize to current year.
                else if (btnYearSnp.IsChecked == true)
                {
                    // A blank year, or any year of 1980 or earlier, is replaced by the current
                    // year when focus leaves the field. Non-numeric text throws in the conversion,
                    // and the catch leaves it unchanged.
                    if (string.IsNullOrEmpty(txtYearSnp.Text.Trim()) || Convert.ToInt32(txtYearSnp.Text) <= 1980)
                    {
                        txtYearSnp.Text = DateTime.Now.Year.ToString();
                    }
                }

            }
            catch (Exception) { }
        }
    }
}
