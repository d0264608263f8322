/*
 * Drives the save button and the time selector of the schedule editor. Saving raises
 * UpdateSaveStatus(false), checks the notification address, and writes the pending list entry or
 * all schedule data, then the INI-backed settings and the address list. The time selector keeps
 * hour, minute and AM/PM in three labels, with selectedTime recording which one the up and down
 * buttons or arrow keys change. Holding a button or arrow key starts schTimer, which repeats
 * mouseAction at a shrinking interval; mouse-up or key-up stops it. Lock flags in
 * schLockSettings_Instance keep locked controls disabled by undoing any enable in their
 * EnabledChanged handlers.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;

using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

using IDComponent;
using IDComponent.Utility;

using UserControls.Utility;
using UserControls.Custom;
using Microsoft.Win32;
using System.Linq;
#endregion

namespace UserControls
{
    public partial class SchControl : UserControl
    {
        /// <summary>
        /// Reports saving as blocked first, then saves only if IfEmailValid passes. The true status
        /// is raised only inside that branch, so with an invalid address the last status reported
        /// stays false.
        /// </summary>
        private void cstbtnSaveChanges_Click(object sender, EventArgs e)
        {
            #region block save action
            if (UpdateSaveStatus != null)
            {
				UpdateSaveStatus(this, new Util.UpdateStatusEventArgs(false));
			}
            #endregion

            if (IfEmailValid())
            {
                // A selected list row whose first column reads "Not Scheduled" is saved alone and
                // removed. This reads Items[m_SelectedIndex], so m_SelectedIndex must index a real
                // row whenever the list is not empty.
                if (_showlistview && Sch_list_lv.Items.Count > 0 && Sch_list_lv.Items[m_SelectedIndex].SubItems[0].Text == "Not Scheduled")
                {
                    WriteSchData(m_schstruct);
                    Sch_list_lv.Items.RemoveAt(m_SelectedIndex);
                    if (Sch_list_lv.Items.Count > 0)
                    {
                        // Resets the index and the changed flag before selecting row 0 and calling
                        // the click handler, so that row loads as a fresh selection.
                        m_SelectedIndex = -1;
                        bSettingsChanged = false;
                        Sch_list_lv.Items[0].Selected = true;
                        Sch_list_lv_Click(Sch_list_lv, null);
                    }
                }
                else
                {
                    SaveScheduleData();
                    try
                    {
                        if (ChkEmailNotification_schctrl.Checked)
                        {
                            Util objutil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
                            string Emailid = string.Empty;
                            // Merges the addresses typed in the box into the comma list stored
                            // under Scheduler/EmailId. Example: stored "a,b" and typed "b;c" give
                            // "a,b,c". With nothing stored, the result ",c" is trimmed to "c". Any
                            // failure here is ignored after the schedule itself has already been
                            // saved.
                            objutil.ReadFromIni(m_GlobalOp.sAppPath + @"\" + IBCOMMON + @"\", "AutoComp.ini", "Scheduler", "EmailId", ref Emailid);
                            List<string> emaillist = new List<string>(Emailid.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                            foreach (var id in txtEmailNotification.Text.Replace(';', ',').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (!emaillist.Contains(id))
                                {
                                    Emailid = Emailid + ',' + id;
                                }
                            }
                            objutil.WriteIntoIni(m_GlobalOp.sAppPath + @"\" + IBCOMMON + @"\", "AutoComp.ini", "Scheduler", "EmailId", Emailid.Trim(','));
                            emaillist.Clear();
                        }
                    }
                    catch { }
                }

                #region change backup settings after saving
                if (UpdateSaveStatus != null)
                {
				    UpdateSaveStatus(this, new Util.UpdateStatusEventArgs(true));
			    }
                #endregion
            }

            // Runs whether or not the save went ahead, so the delete label stays hidden while any
            // setting is locked.
            if(IsAnySettingLocked())
            {
                lbl_SchDelete_schctrl.Visible = false;
            }
        }

        /// <summary>
        /// The address is validated and isEmailValid updated on every call. It blocks saving only
        /// when e-mail notification is checked: then a localized message is shown and false
        /// returned.
        /// </summary>
        public bool IfEmailValid()
        {
            string txtTo = txtEmailNotification.Text;
            isEmailValid = m_SchPresenter.ValidateMailid(txtTo);

            if (ChkEmailNotification_schctrl.Checked && !isEmailValid)
            {
                MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_INVALID_EMAIL_ADDRESS"));
                return false;
            }
            return true;
        }

        #region " SaveScheduleData "


        /// <summary>
        /// This API will write Scheduled Information to INI file
        /// </summary>
        public void SaveScheduleData()
        {
            // The time shown in the selector is pushed through DatePickerUpdation before the data
            // is written, and any error from that step is ignored.
            DatePickerUpdation(upButton);
            SaveScheduledData();
        }

        /// <summary>
        /// With the list view shown, each entry in m_schlist is written as it is. Otherwise
        /// m_schstruct is first filled from the controls, written, and turned into a view string
        /// for ScheduleDataChanged. SaveSettings runs in both cases.
        /// </summary>
        private void SaveScheduledData()
        {
            if (_showlistview)
            {
                foreach (GlobalType.Scheduledval objval in m_schlist)
                {
                    WriteSchData(objval);
                }
            }
            else
            {
                Sch_Filldata(ref m_schstruct);
                WriteSchData(m_schstruct);

                string schstringschedule = string.Empty;
                string schstringschView = string.Empty;

                Util.BuildRemoteManageXMLOutput(m_schstruct, ref schstringschView);
                if (ScheduleDataChanged != null)
                {
                    // The backup set name is passed to listeners only when m_NoSchFlag is set;
                    // otherwise an empty name goes out. The first argument is always an empty
                    // string here.
                    if (m_NoSchFlag)
                    {
                        ScheduleDataChanged(schstringschedule, schstringschView, m_schstruct.BackupsetName);
                    }
                    else
                    {
                        ScheduleDataChanged(schstringschedule, schstringschView, string.Empty);
                    }
                }
            }
            SaveSettings();
        }
        #endregion

        /// <summary>
        /// Copies the current control state into BriveDorInitSchData, with check boxes stored as
        /// "1" or "0" and the time taken from GetTime, which reads the selector labels. It then
        /// writes three values to the drive INI through WriteUserProfile.
        /// </summary>
        private void SaveSettings()
        {
            Util objutil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);

            BriveDorInitSchData["SCHDATE"] = GetTime().ToString();
            BriveDorInitSchData["SCHEDULEDFORDAY"] = GetSchedule();
            BriveDorInitSchData["CUTOFFTIMEVAL"] = DTPCutoffTime.Value.ToString();
            BriveDorInitSchData["CUTOFFTIME"] = chkCutoffTime_schctrl.Checked ? "1" : "0";
            BriveDorInitSchData["EMAILADDRESS"] = txtEmailNotification.Text;
            BriveDorInitSchData["EMAIL"] = ChkEmailNotification_schctrl.Checked ? "1" : "0";
            BriveDorInitSchData["NOTIFYFAILURE"] = rbnNotifyFailure_schctrl.Checked ? "1" : "0";
            BriveDorInitSchData["NOTIFYALWAYS"] = rbnNotifyAlways_schctrl.Checked ? "1" : "0";
            BriveDorInitSchData["MISSEDBACKUP"] = chkMissedBackup_schctrl.Checked ? "1" : "0";
            BriveDorInitSchData["NOTIFYDESKTOP"] = chkdesktop_schctrl.Checked ? "1" : "0";

            // When the cutoff is enabled the INI gets the cutoff as a long time string; otherwise
            // it gets "0".
            objutil.WriteUserProfile(m_GlobalOp.sAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "CUTOFFTIME", chkCutoffTime_schctrl.Checked ? CutoffTime.ToLongTimeString() : "0");
            objutil.WriteUserProfile(m_GlobalOp.sAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "MISSEDBACKUP", chkMissedBackup_schctrl.Checked ? "1" : "0");
            objutil.WriteUserProfile(m_GlobalOp.sAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", chkdesktop_schctrl.Checked ? "1" : "0");

            bsettingschanged = false;
        }

        /// <summary>
        /// Setting Enabled inside an EnabledChanged handler raises the event again. Each lock
        /// handler below therefore detaches itself, forces the control off if its lock flag is set,
        /// and reattaches, so a lock wins over any outside attempt to enable the control.
        /// </summary>
        private void flowPnlDays_EnabledChanged(object sender, EventArgs e)
        {

            flowPnlDays.EnabledChanged -= new EventHandler(flowPnlDays_EnabledChanged);
            if (schLockSettings_Instance.IsDaysLocked)
            {
                ChangeEnableStatus(flowPnlDays, false);
                pictSchFreqDis.Visible = true;
            }
            flowPnlDays.EnabledChanged += new EventHandler(flowPnlDays_EnabledChanged);

        }
        private void chkImmediate_schctrl_EnabledChanged(object sender, EventArgs e)
        {
            chkImmediate_schctrl.EnabledChanged -= new EventHandler(chkImmediate_schctrl_EnabledChanged);
            if (schLockSettings_Instance.IsDaysLocked)
            {
                chkImmediate_schctrl.Enabled = false;
            }
            chkImmediate_schctrl.EnabledChanged += new EventHandler(chkImmediate_schctrl_EnabledChanged);
        }
        private void optHourly_schctrl_EnabledChanged(object sender, EventArgs e)
        {
            optHourly_schctrl.EnabledChanged -= new EventHandler(optHourly_schctrl_EnabledChanged);
            if (schLockSettings_Instance.IsDaysLocked)
            {
                optHourly_schctrl.Enabled = false;
            }
            optHourly_schctrl.EnabledChanged += new EventHandler(optHourly_schctrl_EnabledChanged);
        }
        private void pnlEmailNotification_EnabledChanged(object sender, EventArgs e)
        {
            pnlEmailNotification.EnabledChanged -= new EventHandler(pnlEmailNotification_EnabledChanged);
            if (schLockSettings_Instance.IsEMailNotificationLocked)
            {
                ChangeEnableStatus(pnlEmailNotification, false);
                // The lock icon follows the panel's actual state after ChangeEnableStatus, not
                // just the lock flag.
                pictEmailDis.Visible = !pnlEmailNotification.Enabled;
            }
            pnlEmailNotification.EnabledChanged += new EventHandler(pnlEmailNotification_EnabledChanged);
        }
        private void chkdesktop_schctrl_EnabledChanged(object sender, EventArgs e)
        {
            chkdesktop_schctrl.EnabledChanged -= new EventHandler(chkdesktop_schctrl_EnabledChanged);
            if (schLockSettings_Instance.IsNotifyMeOnDesktopLocked)
            {
                chkdesktop_schctrl.Enabled = false;
                pictDeskNotiDis.Visible = !chkdesktop_schctrl.Enabled;
            }
            chkdesktop_schctrl.EnabledChanged += new EventHandler(chkdesktop_schctrl_EnabledChanged);
        }
        private void chkMissedBackup_schctrl_EnabledChanged(object sender, EventArgs e)
        {
            chkMissedBackup_schctrl.EnabledChanged -= new EventHandler(chkMissedBackup_schctrl_EnabledChanged);
            if (schLockSettings_Instance.IsStartMissedSchBkpLocked)
            {
                chkMissedBackup_schctrl.Enabled = false;
            }
            chkMissedBackup_schctrl.EnabledChanged += new EventHandler(chkMissedBackup_schctrl_EnabledChanged);
        }
        /// <summary>
        /// Sender must be a PictureBox. It gets a balloon tooltip with the localized lock-help
        /// text, nothing is set when that text is empty, and any error is ignored.
        /// </summary>
        private void LockIconsClickOrHover(object sender, EventArgs e)
        {
            try
            {
                if (sender is PictureBox)
                {
                    string strAddStr = string.Empty;
                    PictureBox ActnowTooltip = sender as PictureBox;
                    strAddStr = IDComponent.AppResource.ToolTips.GetLocalizationString("MSG_LOCKICON_HELP");

                    if (!string.IsNullOrEmpty(strAddStr))
                    {
                        schToolTip.IsBalloon = true;
                        schToolTip.SetToolTip(ActnowTooltip, strAddStr);
                    }
                }
            }
            catch
            {


            }
        }

        /// <summary>
        /// Draws a 2-pixel border at flowLayoutPanel1's bounds. It uses a Graphics created from
        /// this control rather than e.Graphics, and any drawing error is ignored.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = this.CreateGraphics();
                Pen pen = new Pen(Color.FromArgb(143, 172, 187), 2);
                g.DrawRectangle(pen, flowLayoutPanel1.Location.X, flowLayoutPanel1.Location.Y, flowLayoutPanel1.Width, flowLayoutPanel1.Height);
                g.Dispose();

            }
            catch { }
        }

        public void DisableCommonPanel()
        {
            pnl_BackupsetName.Visible = false;
        }

        #region Add Blue Strip panel Repositioning

        /// <summary>
        /// This API will Add the blue strip to the main header panel
        /// </summary>
        public void AddBlueStrip(BufferedPanel pnl_BlueStrip)
        {
            // Moves the strip into MainHeader so that it fills the header, then moves
            // pnl_BackupsetName into the strip.
            pnl_BlueStrip.Parent = this.MainHeader;
            pnl_BlueStrip.Size = this.MainHeader.Size;
            pnl_BlueStrip.Dock = DockStyle.Fill;
            pnl_BlueStrip.Location = this.MainHeader.Location;
            pnl_BlueStrip.AutoSize = true;

            //Get the Font and Fore Color
            Font currentFont = this.lbl_Backupsetname_schctrl.Font;
            // The fonts and colors are read before reparenting and set back afterwards. Properties
            // that are not set explicitly are inherited from the new parent, so without this the
            // labels could change look once moved.
            Font MachineFont = this.lbl_BkpsetType_schctrl.Font;
            Font stripFont = this.pnl_BackupsetName.Font;

            Color currentForeColor = this.lbl_Backupsetname_schctrl.ForeColor;
            Color MachineForeColor = this.lbl_BkpsetType_schctrl.ForeColor;

            //Set the Font and Fore Color to Add Strip
            this.pnl_BackupsetName.Parent = pnl_BlueStrip;

            this.pnl_BackupsetName.Font = stripFont;

            this.lbl_Backupsetname_schctrl.Font = currentFont;
            this.lbl_Backupsetname_schctrl.ForeColor = currentForeColor;

            this.lbl_BkpsetType_schctrl.Font = MachineFont;
            this.lbl_BkpsetType_schctrl.ForeColor = MachineForeColor;

            //Make the Strip Panel visible true
            this.pnl_BackupsetName.Visible = true;
            // Keeps the panel 30 pixels in from the strip's right edge and 10 from its top.
            // Example: strip width 800 and panel width 250 give x = 520.
            this.pnl_BackupsetName.Location = new Point(pnl_BlueStrip.Width - pnl_BackupsetName.Width - 30, 10);
        }

        #endregion

        #region Time Selector
        /// <summary>
        /// Each label click records the field in selectedTime and marks only that label with the
        /// highlight color. The arrow buttons and keys act on whichever field is recorded.
        /// </summary>
        private void HourLabel_Click(object sender, EventArgs e)
        {
            selectedTime = timeSelector.hour;
            SetBackgroundToDefault();
            hourLabel.Select();
            hourLabel.BackColor = Color.FromArgb(0, 113, 188); // change blue color
        }

        private void SetBackgroundToDefault()
        {
            hourLabel.BackColor = Color.FromArgb(102, 147, 177);
            minLabel.BackColor = Color.FromArgb(102, 147, 177);
            meridienLabel.BackColor = Color.FromArgb(102, 147, 177);
        }
        private void MinLabel_Click(object sender, EventArgs e)
        {
            selectedTime = timeSelector.minute;
            SetBackgroundToDefault();
            minLabel.Select();
            minLabel.BackColor = Color.FromArgb(0, 113, 188);
        }

        private void MeridienLabel_Click(object sender, EventArgs e)
        {
            selectedTime = timeSelector.meridien;
            SetBackgroundToDefault();
            meridienLabel.Select();
            meridienLabel.BackColor = Color.FromArgb(0, 113, 188);
        }

        /// <summary>
        /// With nothing selected, the minute field is selected and incremented, so a bare click on
        /// up always does something.
        /// </summary>
        private void UpButton_Click(object sender, EventArgs e)
        {
            CheckTimeFormat();
            switch (selectedTime)
            {
                case timeSelector.hour:
                    ChangeHour(true);
                    break;
                case timeSelector.minute:
                    ChangeMin(true);
                    break;
                case timeSelector.meridien:
                    ChangeMeridien();
                    break;
                default:
                    MinLabel_Click(sender, e);
                    ChangeMin(true);
                    break;
            }
        }

        /// <summary>
        /// Wraps within the clock range. In 12-hour mode 12 + 1 = 13 becomes 1, and 1 - 1 = 0
        /// becomes 12. In 24-hour mode 23 + 1 = 24 becomes 0, and 0 - 1 = -1 becomes 23. The wrap
        /// handles only one cycle, which is enough for a step of 1. The result is written with a
        /// leading zero below 10.
        /// </summary>
        private void ChangeHour(bool increment, int changeBy = 1)
        {
            int hr = int.Parse(hourLabel.Text.Trim());

            if (increment)
            {
                hr += changeBy;

                if (sysTimeFormat == timeFormat.h12)
                {
                    if (hr > 12)
                    {
                        hr -= 12;
                    }
                }
                else
                {
                    if (hr == 24)
                    {
                        hr = 0;
                    }
                }
            }
            else
            {
                hr -= changeBy;

                if (sysTimeFormat == timeFormat.h12)
                {
                    if (hr <= 0)
                    {
                        hr = 12;
                    }
                }
                else
                {
                    if (hr <= -1)
                    {
                        hr = 23;
                    }
                }
            }

            if (hr < 10)
            {
                hourLabel.Text = "0" + hr;
            }
            else
            {
                hourLabel.Text = hr.ToString();
            }
        }

        /// <summary>
        /// Converts a 24-hour value for display: in 12-hour mode hour 0 shows as 12 AM and hour 13
        /// as 01 PM. Meridien visibility is also set here, and that visibility is what
        /// CheckTimeFormat later reads as the current format.
        /// </summary>
        public void SetTime(DateTime dateTime)
        {
            int hr = dateTime.Hour;
            if (sysTimeFormat == timeFormat.h12)
            {
                if (hr == 0)
                {
                    hr = 12;
                }
                else if (hr > 12)
                {
                    hr -= 12;
                }
                meridienLabel.Show();
            }
            else
            {
                meridienLabel.Hide();
            }

            hourLabel.Text = hr < 10 ? "0" + hr : hr.ToString();
            minLabel.Text = dateTime.Minute < 10 ? "0" + dateTime.Minute : dateTime.Minute.ToString();
            meridienLabel.Text = dateTime.Hour >= 12 ? "PM" : "AM";
        }

        /// <summary>
        /// This API will get the Scheduled time
        /// </summary>
        public DateTime GetTime()
        {
            // Builds today's date with the label time and seconds zeroed. It decodes with
            // curTimeFormat, the format the labels are shown in, not the system one.
            DateTime now = DateTime.Now;
            short hr = short.Parse(hourLabel.Text);
            short min = short.Parse(minLabel.Text);

            if (curTimeFormat == timeFormat.h12)
            {
                // 12 AM maps to hour 0 and 3 PM to 15. For 12 PM, 12 + 12 = 24, which the
                // constructor call below turns back into 12.
                if (meridienLabel.Text == "PM")
                {
                    hr += 12;
                }
                else if (hr == 12)
                {
                    hr = 0;
                }
                return new DateTime(now.Year, now.Month, now.Day, hr != 24 ? hr : 12, min, 0);
            }
            else
            {
                return new DateTime(now.Year, now.Month, now.Day, hr, min, 0);
            }
        }

        private void ChangeMin(bool increment)
        {
            int min = short.Parse(minLabel.Text);

            if (increment)
            {
                min = (min + 1) % 60;
            }
            else
            {
                // Adding 59 modulo 60 steps back one minute without going negative: 0 becomes 59,
                // and 15 becomes 14.
                min = (min + 59) % 60;
            }

            if (min < 10)
            {
                minLabel.Text = "0" + min;
            }
            else
            {
                minLabel.Text = min.ToString();
            }
        }

        private void ChangeMeridien()
        {
            // Moves to the next entry of meridienList, wrapping at the end. Text not found in the
            // list gives IndexOf -1, so the first entry is chosen.
            meridienLabel.Text = meridienList[(meridienList.IndexOf(meridienLabel.Text) + 1) % meridienList.Count];
        }

        /// <summary>
        /// A true flag comes from a held mouse button and acts even with no field selected, since
        /// the click handler then selects minutes. The keyboard path passes false, so it acts only
        /// when a field is selected.
        /// </summary>
        private void KeyDownPressed(bool mouseEvent = false)
        {
            if (mouseEvent || selectedTime != timeSelector.none)
            {
                DownButton_Click(null, null);
            }
        }

        private void KeyUpPressed(bool mouseEvent = false)
        {
            if (mouseEvent || selectedTime != timeSelector.none)
            {
                UpButton_Click(null, null);
            }
        }

        private void ArrowKeyPressed(object sender, KeyEventArgs e)
        {
            CheckTimeFormat();
            // Key value 38 is the Up arrow and 40 the Down arrow. Other keys return early and
            // leave the date picker untouched.
            if (e.KeyValue == 38)
            {
                KeyUpPressed();
            }
            else if (e.KeyValue == 40)
            {
                KeyDownPressed();
            }
            else
            {
                return;
            }
            DatePickerUpdation(sender);
        }

        private void DatePickerUpdation(object sender)
        {
            try
            {
                DTPicker_Update(sender);
            }
            catch { }
        }

        private void upButton_MouseHover(object sender, EventArgs e)
        {
            upButton.Image = UserControls.Properties.Resources.set_time_up_arrow_hover;
        }

        private void downButton_MouseHover(object sender, EventArgs e)
        {
            downButton.Image = UserControls.Properties.Resources.set_time_down_arrow_hover;
        }

        private void downButton_MouseLeave(object sender, EventArgs e)
        {
            downButton.Image = UserControls.Properties.Resources.set_time_down_arrow_normal;
        }

        private void upButton_MouseLeave(object sender, EventArgs e)
        {
            upButton.Image = UserControls.Properties.Resources.set_time_up_arrow_normal;
        }

        private void DownButton_Click(object sender, EventArgs e)
        {
            CheckTimeFormat();
            switch (selectedTime)
            {
                case timeSelector.hour:
                    ChangeHour(false);
                    break;
                case timeSelector.minute:
                    ChangeMin(false);
                    break;
                case timeSelector.meridien:
                    ChangeMeridien();
                    break;
                default:
                    MinLabel_Click(sender, e);
                    ChangeMin(false);
                    break;
            }
        }

        private void MainHeader_VisibleChanged(object sender, EventArgs e)
        {
        }
        #endregion

        private void lbl_Backupsetname_schctrl_VisibleChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each press sets the step action and starts the repeat timer. The step for a short click
        /// comes later from PerformMouseUp.
        /// </summary>
        private void UpButton_MouseDown(object sender, MouseEventArgs e)
        {
            mouseAction = KeyUpPressed;
            mouseClick = true;
            StartSchTimer();
        }

        private void UpButton_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                PerformMouseUp(sender);
                // After the timer stops, focus goes back to the selected label so arrow keys keep
                // working on that field.
                FocusTime();
            }
            catch { }
        }

        private void DownButton_MouseDown(object sender, MouseEventArgs e)
        {
            mouseAction = KeyDownPressed;
            mouseClick = true;
            StartSchTimer();
        }

        private void DownButton_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                PerformMouseUp(sender);
                FocusTime();
            }
            catch { }
        }

        /// <summary>
        /// Each press restarts at 200 ms. The timer is created once and reused afterwards. It
        /// starts only for a mouse press or while a field is selected.
        /// </summary>
        private void StartSchTimer()
        {
            interval = 200;
            if (schTimer == null)
            {
                schTimer = new System.Timers.Timer(interval);
                schTimer.Elapsed += SchTimerElapsed;
            }
            else
            {
                schTimer.Interval = interval;
            }
            if (mouseClick || selectedTime != timeSelector.none)
            {
                schTimer.Start();
            }
        }

        /// <summary>
        /// Marks the press as a hold, so PerformMouseUp will not add an extra step. Elapsed is
        /// raised off the UI thread, hence the Invoke.
        /// </summary>
        private void SchTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            isClick = false;

            upButton.Invoke(new MethodInvoker(delegate
                                    {
                                        mouseAction(mouseClick);
                                    }));
            // Speeds up by 10% each tick with a floor of 70 ms: 200, 180, 162, 145, 130, 117, 105,
            // 94, 84, 75, and then 70, since 67 is below the floor.
            interval = (int)(interval * 0.9);
            if (interval >= 70)
            {
                schTimer.Interval = interval;
            }
            else
            {
                schTimer.Interval = 70;
            }
        }

        /// <summary>
        /// A release before the first tick, while isClick is still true, performs exactly one step.
        /// A longer hold has already stepped on each tick. The flags are then reset for the next
        /// press.
        /// </summary>
        private void PerformMouseUp(object sender)
        {
            DisposeSchTimer();
            if (isClick)
            {
                mouseAction(mouseClick);
            }
            isClick = true;
            mouseClick = false;
        }

        /// <summary>
        /// Only stops the timer; the instance is kept for StartSchTimer to reuse.
        /// </summary>
        private void DisposeSchTimer()
        {
            if (schTimer != null)
            {
                schTimer.Stop();
            }
        }

        private void panel4_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                // A disabled time panel loses its field highlight. On OS major version 5 or lower,
                // one picture box's background is also switched between control color and white.
                if (panel4.Enabled == false)
                {
                    SetBackgroundToDefault();

                    if (System.Environment.OSVersion.Version.Major <= 5)
                    {
                        pictureBox1_ToHide.BackColor = SystemColors.Control;
                    }
                }
                else
                {
                    if (System.Environment.OSVersion.Version.Major <= 5)
                    {
                        pictureBox1_ToHide.BackColor = Color.White;
                    }
                }

                // Same detach, lock and reattach pattern as the other EnabledChanged handlers,
                // driven here by IsTimeLocked.
                panel4.EnabledChanged -= new EventHandler(panel4_EnabledChanged);
                if (schLockSettings_Instance.IsTimeLocked)
                {
                    panel4.Enabled = false;
                    pictJobTimeDis.Visible = true;
                }
                panel4.EnabledChanged += new EventHandler(panel4_EnabledChanged);
            }
            catch { }
        }

        private void panel4_MouseEnter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A click on any of these surrounding panels clears the time selection and commits the
        /// typed values through UnselectTime.
        /// </summary>
        private void flowLayoutPanel1_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void flowPnlDays_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void panelSch3_schctrl_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void pnlEmailNotification_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void flowPnlNotifyMeOnDesktop_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void flowPnlStartMissedBkp_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void flowLayoutPanel4_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void panelSch5_schctrl_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void bufferedFlowLayoutPanel2_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void flowPanelDailySchedule_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void panel3_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void panel5_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void panel4_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        private void panel6_MouseClick(object sender, MouseEventArgs e)
        {
            UnselectTime();
        }

        /// <summary>
        /// selectedTime is set to none before the LostFocus calls. Those calls then only validate
        /// and pad the labels, and cannot call back into UnselectTime. The date picker is updated
        /// directly, without DatePickerUpdation's error guard.
        /// </summary>
        private void UnselectTime()
        {
            SetBackgroundToDefault();
            selectedTime = timeSelector.none;
            DisposeSchTimer();
            TimeLabel_LostFocus(hourLabel, null);
            TimeLabel_LostFocus(minLabel, null);
            DTPicker_Update(null);
        }

        public void CheckTimeFormat()
        {
            // In .NET patterns a lowercase "h" means a 12-hour clock: "h:mm tt" gives h12, while
            // "HH:mm" gives h24. The current format is read from whether the meridien label is
            // visible.
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.StartsWith("h"))
            {
                sysTimeFormat = timeFormat.h12;
            }
            else
            {
                sysTimeFormat = timeFormat.h24;
            }

            if (meridienLabel.Visible == true)
            {
                curTimeFormat = timeFormat.h12;
            }
            else
            {
                curTimeFormat = timeFormat.h24;
            }

            if (curTimeFormat != sysTimeFormat)
            {
                ChangeTimeFormat();
            }
        }

        private void ChangeTimeFormat()
        {
            try
            {
                // The shown time is captured in the old format before the meridien label is shown
                // or hidden, then rewritten by SetTime in the new one.
                DateTime shownTime = GetTime();
                if (sysTimeFormat == timeFormat.h12)
                {
                    meridienLabel.Show();
                }
                else
                {
                    meridienLabel.Hide();
                }
                curTimeFormat = sysTimeFormat;

                // GetTime reads the hour using the old curTimeFormat, before the format is
                // switched, while the label text still holds the old values.
                SetTime(shownTime);
                // A step of zero re-parses the hour label and rewrites it through ChangeHour's
                // padding and wrap rules without changing the value.
                ChangeHour(true, 0);
            }
            catch { }
        }

        /// <summary>
        /// Focus that enters either arrow button moves straight to keypressBtn.
        /// </summary>
        private void upButton_Enter(object sender, EventArgs e)
        {
            keypressBtn.Select();
        }

        private void downButton_Enter(object sender, EventArgs e)
        {
            keypressBtn.Select();
        }

        /// <summary>
        /// Validates the label, then pads one digit with a zero: " 5" becomes "05". The selection
        /// is cleared only if this is the selected label and focus has not moved to an arrow
        /// button.
        /// </summary>
        private void TimeLabel_LostFocus(object sender, EventArgs e)
        {
            CustomLabel time = sender as CustomLabel;
            if (time != null)
            {
                ValidateLabel(time);

                if (time.Text.Trim().Length == 1)
                {
                    time.Text = "0" + time.Text.Trim();
                }
                if (time.Equals(hourLabel) && selectedTime == timeSelector.hour)
                {
                    if (!upButton.Focused && !downButton.Focused)
                    {
                        UnselectTime();
                    }
                }
                else if (time.Equals(minLabel) && selectedTime == timeSelector.minute)
                {
                    if (!upButton.Focused && !downButton.Focused)
                    {
                        UnselectTime();
                    }
                }
                else if (time.Equals(meridienLabel) && selectedTime == timeSelector.meridien)
                {
                    if (!upButton.Focused && !downButton.Focused)
                    {
                        UnselectTime();
                    }
                }
            }
        }

        /// <summary>
        /// Matches on the controls' Name values "hourTextBox" and "minTextBox". The meridien label
        /// or any other name passes through unchanged.
        /// </summary>
        private void ValidateLabel(CustomLabel lbl)
        {
            if (lbl != null)
            {
                if (lbl.Name.Equals("hourTextBox"))
                {
                    if (curTimeFormat == timeFormat.h12)
                    {
                        ValidateTime(lbl, 1, 12);
                    }
                    else
                    {
                        ValidateTime(lbl, 0, 23);
                    }
                }
                else if (lbl.Name.Equals("minTextBox"))
                {
                    ValidateTime(lbl, 0, 59);
                }
            }
        }

        /// <summary>
        /// Only digits are taken, and only into the label that is currently selected. The hour
        /// range depends on curTimeFormat.
        /// </summary>
        private void UpdateLabel(CustomLabel lbl, char key)
        {
            if (lbl != null && Char.IsDigit(key))
            {
                if (lbl.Name.Equals("hourTextBox") && selectedTime == timeSelector.hour)
                {
                    if (curTimeFormat == timeFormat.h12)
                    {
                        ValidateInput(lbl, key, 1, 12);
                    }
                    else
                    {
                        ValidateInput(lbl, key, 0, 23);
                    }
                }
                else if (lbl.Name.Equals("minTextBox") && selectedTime == timeSelector.minute)
                {
                    ValidateInput(lbl, key, 0, 59);
                }
            }
        }

        /// <summary>
        /// Appends the digit while the label holds one character, or starts over once it holds two.
        /// In 12-hour mode, "1" followed by '2' gives "12". "1" followed by '5' gives 15, which is
        /// out of range, so the label shows " 5". The leading space is later replaced by a zero on
        /// lost focus.
        /// </summary>
        private void ValidateInput(CustomLabel lbl, char key, int lowerBound, int upperBound)
        {
            string finalVal = string.Empty;

            if (lbl.Text.Trim().Length >= 2)
            {
                finalVal = key.ToString();
            }
            else
            {
                finalVal = lbl.Text.Trim() + key.ToString();
            }

            int inputVal = Convert.ToInt32(finalVal);

            if (inputVal >= lowerBound && inputVal <= upperBound)
            {
                if (finalVal.Length == 2)
                {
                    lbl.Text = finalVal;
                }
                else
                {
                    lbl.Text = " " + finalVal;
                }
            }
            else
            {
                lbl.Text = " " + key.ToString();
            }
        }

        /// <summary>
        /// Out-of-range values are replaced by the upper bound. A 12-hour hour of " 0" becomes
        /// "12", and a minute of 75 would become "59".
        /// </summary>
        private void ValidateTime(CustomLabel lbl, int lowerBound, int upperBound)
        {
            int inputVal = Convert.ToInt32(lbl.Text.Trim());
            if (inputVal < lowerBound || inputVal > upperBound)
            {
                lbl.Text = upperBound.ToString();
            }
        }

        private void TimeLabel_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Keyboard input clears mouseClick, so repeated steps need a selected field. Alt+S
            // while a field is selected only sets isSave, which lets ProcessCmdKey pass that key
            // on.
            mouseClick = false;
            isSave = false;

            if (selectedTime != timeSelector.none && e.Alt && e.KeyCode == Keys.S)
            {
                isSave = true;
                return;
            }

            if (e.KeyValue == 38)
            {
                mouseAction = KeyUpPressed;
            }
            else if (e.KeyValue == 40)
            {
                mouseAction = KeyDownPressed;
            }
            else if (((int)e.KeyData >= 48 && (int)e.KeyData <= 57) || ((int)e.KeyData >= 96 && (int)e.KeyData <= 105))
            {
                if (e.KeyValue >= 96)
                {
                    // Subtracting 48 maps a keypad code to its character: NumPad7 is 103, and 103
                    // - 48 = 55 = '7'.
                    UpdateLabel(sender as CustomLabel, (char)(e.KeyValue - 48));
                }
                else
                {
                    UpdateLabel(sender as CustomLabel, (char)e.KeyValue);
                }
                return;
            }
            else
            {
                return;
            }

            // Key auto-repeat raises PreviewKeyDown again while the key is held. The timer is
            // started only when it is not already running, so held keys do not restart its
            // speed-up.
            if (schTimer == null || !schTimer.Enabled)
            {
                StartSchTimer();
            }
        }

        /// <summary>
        /// Releasing an arrow key ends a keyboard hold the same way a mouse-up does. A quick tap
        /// before the first tick gives a single step.
        /// </summary>
        private void TimeLabel_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyValue == 38 || e.KeyValue == 40)
                {
                    PerformMouseUp(sender);
                }
            }
            catch { }
        }

        private void Listview_SchControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyValue == 38 || e.KeyValue == 40)
                {
                    FocusTime();
                    PerformMouseUp(sender);
                }
            }
            catch { }
        }

        /// <summary>
        /// Focus goes to whichever field is selected. With none selected, focus is left where it
        /// is.
        /// </summary>
        private void FocusTime()
        {
            switch (selectedTime)
            {
                case timeSelector.hour:
                    hourLabel.Focus();
                    break;
                case timeSelector.minute:
                    minLabel.Focus();
                    break;
                case timeSelector.meridien:
                    meridienLabel.Focus();
                    break;
            }
        }

        private void MeridienTextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            isSave = false;
            if (selectedTime != timeSelector.none && e.Alt && e.KeyCode == Keys.S)
            {
                isSave = true;
                return;
            }

            // Unlike the hour and minute labels, arrow keys here step once per key event without
            // the repeat timer.
            if (e.KeyValue == 38)
            {
                KeyUpPressed();
            }
            else if (e.KeyValue == 40)
            {
                KeyDownPressed();
            }
            else if (e.KeyValue == 80 || e.KeyValue == 112)
            {
                meridienLabel.Text = "PM";
            }
            else if (e.KeyValue == 65 || e.KeyValue == 97)
            {
                meridienLabel.Text = "AM";
            }
        }

        /// <summary>
        /// Walks the whole control tree recursively and stores the Name of a focused control in
        /// name.
        /// </summary>
        private void Test(Control control)
        {
            foreach (Control item in control.Controls)
            {
                if (item.Focused)
                {
                    name = item.Name;
                }
                if (item.Controls.Count > 0)
                {
                    Test(item);
                }
            }
        }

        #region ShowFocus
        private void ShowFocus()
        {
            // Writes the focus state of the three time labels and both keypress buttons into
            // label1.
            label1.Text = "H:" + hourLabel.Focused + ",Mi:" + minLabel.Focused + ",Me:" + meridienLabel.Focused + "K:" + keypressBtn.Focused + ",Dk:" + dummyKeypressBtn.Focused;
        }
        #endregion

        #region Time Selector
        /// <summary>
        /// Returning true marks a key as handled. With dummyKeypressBtn focused, all four arrows
        /// are consumed. With a field selected, Up and Down are consumed, since the PreviewKeyDown
        /// handlers and timer step the value instead.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (dummyKeypressBtn.Focused)
            {
                switch (keyData)
                {
                    case Keys.Up:
                    case Keys.Down:
                    case Keys.Left:
                    case Keys.Right:
                        return true;
                }
            }

            if (selectedTime != timeSelector.none)
            {
                if (keyData == Keys.Up || keyData == Keys.Down)
                {
                    return true;
                }
            }

            // Tab with a field selected first commits and clears the selection, then moves focus
            // forward itself.
            if (selectedTime != timeSelector.none && keyData == Keys.Tab)
            {
                UnselectTime();
                ProcessTabKey(true);
                return true;
            }

            // The Alt+S flagged in PreviewKeyDown gets one pass through normal processing, and the
            // flag is reset so it applies once.
            if (selectedTime != timeSelector.none && isSave == true)
            {
                isSave = false;
                return base.ProcessCmdKey(ref msg, keyData);
            }

            // If the FocusTime overload taking the key reports it handled the key, processing
            // stops here.
            if (FocusTime(keyData))
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion
    }
}
