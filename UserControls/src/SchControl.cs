/*
 * Drives the scheduling panel of a user control: click handlers for the schedule mode, cutoff-time
 * and email-notification boxes, plus the code that reads the schedule data file into `m_schstruct`
 * and `m_schlist`, builds the next run time and shows it in `Sch_list_lv`. `ReadSchData` parses
 * the file, picks the record for the current user and backup set, and adds rows through
 * `AddtoListView`. `UpdateSchListView` rebuilds the selected row from the live controls. When
 * `_blockkupdate` is set, it first asks whether to edit a job that is already running, using
 * `ShouldSchrestart` and `EditScheduledJob`. `m_NoSchFlag` records whether any schedule exists and
 * is written to the per-user profile by `SavePreference`. Most handlers swallow or trace their
 * exceptions instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Security;
using System.Globalization;
using System.Data.OleDb;
using IDComponent.Utility;
using UserControls.Utility;

namespace UserControls
{
    public partial class SchControl : UserControl
    {
        /// <summary>
        /// Switches the panel to immediate mode. Checking the box clears the daily, hourly and
        /// monthly modes, sets the time to now and locks the time picker and `panel4`. The list row
        /// is rebuilt whether the box ended up checked or unchecked. Any exception is dropped
        /// silently.
        /// </summary>
        private void chkImmediate_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the checked case changes the controls; unchecking leaves the other modes as
                // they are, and `UpdateSchListView` then finds no mode set and shows "Not
                // Scheduled".
                if ((sender as CheckBox).Checked)
                {
                    this.chkImmediate_schctrl.CheckState = CheckState.Checked;
                    this.chkDaily_schctrl.CheckState = CheckState.Unchecked;
                    this.optHourly_schctrl.CheckState = CheckState.Unchecked;
                    this.optMonthly.CheckState = CheckState.Unchecked;

                    bNeedUpdate = true;
                    // `SetTime` and `DTPicker` both get the current moment, so `GetTime()` later
                    // builds the immediate entry from now.
                    SetTime(DateTime.Now);
                    panel4.Enabled = false;
                    DTPicker.Value = DateTime.Now;
                    DTPicker.Enabled = false;                   

                }
                UpdateSchListView();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks for confirmation before a cutoff time is turned on. Declining, or unchecking the
        /// box, clears the "&lt;set&gt;_Cutoff" value in the user's server profile for
        /// `CurrentBackupsetName`.
        /// </summary>
        private void chkCutoffTime_Click(object sender, EventArgs e)
        {
            try
            {
                IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
                if ((sender as CheckBox).Checked)
                {
                    // The prompt shows the picker's current value as a long time string between
                    // two localized message parts. Only Yes keeps the box checked.
                    if (MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_UHAV_SET").ToString() + DTPCutoffTime.Value.ToLongTimeString() + LocalizationUtility.GetLocalizedMessage("MSG_CUT_OFF_SCHBKPOP").ToString(), "", MessageBoxFormButtons.YesNo) == DialogResult.Yes)
                    {
                        this.DTPCutoffTime.Enabled = true;
                    }
                    else
                    {
                        (sender as CheckBox).CheckState = CheckState.Unchecked;
                        objUtil.WriteUserServerProfile(CurrentBackupsetName + "_Cutoff", string.Empty, m_GlobalOp.sUsername);
                    }
                }
                else
                {
                    objUtil.WriteUserServerProfile(CurrentBackupsetName + "_Cutoff", string.Empty, m_GlobalOp.sUsername);
                }
                // `SavePreference` runs on every path that does not throw. It only persists the
                // no-schedule flag, not the cutoff setting.
                SavePreference();
            }
            catch
            {
            }
        }

        private void chkCutoffTime_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Turning email notification on enables both radio buttons and defaults to "notify
        /// always". Turning it off disables them but leaves their checked state alone. Either way,
        /// the no-schedule flag is saved and `m_schstruct` is passed by reference to
        /// `Sch_Filldata`.
        /// </summary>
        private void ChkEmailNotification_Click(object sender, EventArgs e)
        {
            try
            {
                if ((sender as CheckBox).Checked)
                {
                    this.rbnNotifyFailure_schctrl.Enabled = true;
                    this.rbnNotifyAlways_schctrl.Enabled = true;
                    this.rbnNotifyAlways_schctrl.Checked = true;
                    this.txtEmailNotification.Enabled = true;
                    // The text keeps its existing colour while it still holds the localized
                    // example placeholder. Only real input is switched to black.
                    if (this.txtEmailNotification.Text != LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE_EMAIL").ToString())
                    {
                        this.txtEmailNotification.ForeColor = Color.Black;
                    }
                }
                else
                {
                    this.rbnNotifyFailure_schctrl.Enabled = false;
                    this.rbnNotifyAlways_schctrl.Enabled = false;
                    this.txtEmailNotification.Enabled = false;
                }
                SavePreference();
                Sch_Filldata(ref m_schstruct);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the cutoff checkbox disabled while `IsCutoffTimeLocked` is set, whatever code
        /// tried to enable it.
        /// </summary>
        private void chkCutoffTime_EnabledChanged(object sender, EventArgs e)
        {
            // The handler is detached before `Enabled` is set to false, because that assignment
            // would raise `EnabledChanged` again and re-enter this method. It is attached again
            // afterwards.
            chkCutoffTime_schctrl.EnabledChanged -= chkCutoffTime_EnabledChanged;
            if (schLockSettings_Instance.IsCutoffTimeLocked)
                chkCutoffTime_schctrl.Enabled = false;
            chkCutoffTime_schctrl.EnabledChanged += chkCutoffTime_EnabledChanged;
        }

        /// <summary>
        /// Returns the next run as display text: a localized "Immediate" or "No Event" label, a
        /// formatted time, or the raw stored string if everything fails. The scheduler's immediate
        /// data is checked first. Only when that yields no time is the reloaded `m_schstruct` used.
        /// </summary>
        public string GetNextScheduleTime(bool IsLogin)
        {
            string NextSchTime = "";
            bool bImmediate = false;
            try
            {
                // Reloads `m_schstruct` from the schedule file without creating default data and
                // without touching the list view. It also resets `Nexttransfer` to "" when no
                // record matches the current user and set.
                ReadSchData(false, false);

                string sMode = string.Empty;
                string sParent = string.Empty;
                string sSchVal = "0";

                IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(m_GlobalOp.sAppPath,m_GlobalOp.sEXEPath);
                
                IDComponent.Scheduler.Scheduler objSchdler = new IDComponent.Scheduler.Scheduler(m_GlobalOp.sAppPath);
                // `NextSchTime`, `sMode`, `sParent`, `sSchVal` and `bImmediate` are all filled
                // through `ref` parameters. Only `NextSchTime` and `bImmediate` are read
                // afterwards.
                objSchdler.GetImmediateSchedulerData(m_GlobalOp.sUsername, objUtil, IBCOMMON, ref NextSchTime, ref sMode, ref sParent, ref sSchVal, ref bImmediate);
                if (NextSchTime != "")
                {
                    if (bImmediate)
                    {
                        strResourceValue = LocalizationUtility.GetLocalizationString("LBL_MAINUI_SCH_BKP_STAT_IMDTE");
                        // An empty or missing resource string falls back to the literal English
                        // label.
                        strResourceValue = string.IsNullOrEmpty(strResourceValue) ? "Immediate" : strResourceValue;
                        return strResourceValue;
                    }
                    try
                    {
                        // In the custom format, ":" is the culture's time separator, so parsing
                        // with the current culture can fail where that separator differs. The
                        // invariant fallback then parses the same text and formats it with the
                        // default `ToString()` instead of "g". "H" accepts a one- or two-digit
                        // hour, so a time part such as "9:05:00" parses.
                        NextSchTime = System.DateTime.ParseExact(NextSchTime, "MM-dd-yyyy H:mm:ss",
                                                                  CultureInfo.CurrentCulture).ToString("g");
                    }
                    catch
                    {
                        NextSchTime = System.DateTime.ParseExact(NextSchTime, "MM-dd-yyyy H:mm:ss",
                                                                  CultureInfo.InvariantCulture).ToString();
                    }
                    return NextSchTime;
                }
                else if (m_schstruct.Nexttransfer == "")
                {
                    // The no-schedule view is shown only outside the login path, and only when the
                    // no-schedule flag is already set.
                    if (!IsLogin && m_NoSchFlag)
                    {
                        DisplayNoSchData(true);
                    }
                    strResourceValue = LocalizationUtility.GetLocalizationString("LBL_MAINUI_SCH_BKP_STAT_NO_EVENT");
                    strResourceValue = string.IsNullOrEmpty(strResourceValue) ? "No Event" : strResourceValue;
                    return strResourceValue;
                }
                else if (m_schstruct.ScheduledForDay == "Immediate")
                {
                    strResourceValue = LocalizationUtility.GetLocalizationString("LBL_MAINUI_SCH_BKP_STAT_IMDTE");
                    strResourceValue = string.IsNullOrEmpty(strResourceValue) ? "Immediate" : strResourceValue;
                    return strResourceValue;
                }
                else
                {
                    try
                    {
                        NextSchTime = System.DateTime.ParseExact(m_schstruct.Nexttransfer, "MM-dd-yyyy H:mm:ss",
                                                                  CultureInfo.CurrentCulture).ToString("g");
                    }
                    catch
                    {
                        NextSchTime = System.DateTime.ParseExact(m_schstruct.Nexttransfer, "MM-dd-yyyy H:mm:ss",
                                                                  CultureInfo.InvariantCulture).ToString();
                    }
                    return NextSchTime;
                }
            }
            catch
            {
                // Reached when both parses throw or anything earlier fails. The unformatted stored
                // value is returned, which may be "".
                return m_schstruct.Nexttransfer;
            }
        }

        /// <summary>
        /// Rebuilds the selected list row from the live schedule controls and updates the
        /// no-schedule flag and its saved preference. When `_blockkupdate` is set and the time or
        /// day changed, it first asks whether to edit the job that is running. Answering No
        /// restores the displayed record and returns without applying anything. After the main
        /// body, including after a traced exception but not after an early return, it fills
        /// `m_schstruct` from the controls and reselects `m_SelectedIndex`.
        /// </summary>
        public void UpdateSchListView()
        {
            string schTime = "";
            string sCurrBksetName = string.Empty;
            ListViewItem listItem = null;

            IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                if (_blockkupdate)
                {
                    // If neither the schedule time nor the day differs from the snapshot, nothing
                    // is rebuilt: the method returns before `Sch_Filldata` and the reselect at the
                    // end.
                    if (!(ShouldSchrestart()))
                    {
                        return;
                    }
                    // This is the backup set of the record named by the file's "cur_rec" tag, or
                    // "" when no record matches.
                    sCurrBksetName = CurrentSchBkpsetName();
                    // For `AppID` "1", a running job whose set name contains the backup-now name
                    // is never interrupted. The match is case-insensitive.
                    if (AppID == "1")
                        if (sCurrBksetName.ToLowerInvariant().Contains(sBackupnowsetName.ToLowerInvariant()))
                            return;
                    // The prompt appears when the list view is shown, or when the running job
                    // belongs to this control's user and backup set. Both names are compared
                    // without regard to case.
                    if (Sch_list_lv.Visible || ((m_schstruct.BackupsetName).ToLowerInvariant() == sCurrBksetName.ToLowerInvariant() && string.Equals(CurrentSchUsername(), m_schstruct.username, StringComparison.OrdinalIgnoreCase)))
                    {
                        weekdayDescrcode(GetDayChkBoxCaption());
                        if (chkImmediate_schctrl.Checked)
                        {
                            schTime = "";
                        }
                        else if (optMonthly.Checked || optHourly_schctrl.Checked || chkDaily_schctrl.Checked)
                        {
                            // For the scheduled modes, the time comes from the day caption, the
                            // monthly date picker and the time field. With no mode checked,
                            // `schTime` stays "" and the no-job prompt below is used.
                            schTime = m_SchPresenter.pSch_Build_Date(GetDayChkBoxCaption(), DTPMonthly.Value, GetTime());
                        }

                        if (schTime.CompareTo("") != 0)
                        {
                            DialogResult result = MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SCH_IN_PROG_EDIT"), "", MessageBoxFormButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                EditScheduledJob(sCurrBksetName);
                            }
                            else if (result == DialogResult.No)
                            {
                                Sch_ShowSelectedRecord(m_schstruct);
                                return;
                            }
                        }
                        else if (chkImmediate_schctrl.Checked)
                        {
                            DialogResult result;
                            // The immediate prompt fills in "restore" or "backup" depending on
                            // whether the running set is the restore set.
                            if (sCurrBksetName.ToLowerInvariant() == RESTORE_SET.ToLowerInvariant())
                                result = MessageBoxForm.Show(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_SCH_IN_PROG_IMEDIATE"), "restore"), "", MessageBoxFormButtons.YesNo);
                            else
                                result = MessageBoxForm.Show(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_SCH_IN_PROG_IMEDIATE"), "backup"), "", MessageBoxFormButtons.YesNo);

                            if (result == DialogResult.Yes)
                            {
                                EditScheduledJob(sCurrBksetName);
                            }
                            else if (result == DialogResult.No)
                            {
                                Sch_ShowSelectedRecord(m_schstruct);
                                return;
                            }
                        }
                        else
                        {
                            DialogResult result = MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SCH_IN_PROG_NO_SCH_JOB"), "", MessageBoxFormButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                EditScheduledJob(sCurrBksetName);
                            }
                            else if (result == DialogResult.No)
                            {
                                Sch_ShowSelectedRecord(m_schstruct);
                                return;
                            }
                        }
                    }
                }
                // This second build is the one actually shown. Immediate mode uses now for both
                // the date and the time, while the prompt above treated immediate as having no
                // time.
                weekdayDescrcode(GetDayChkBoxCaption());
                if (chkImmediate_schctrl.Checked)
                {
                    schTime = m_SchPresenter.pSch_Build_Date(GetDayChkBoxCaption(), DateTime.Now, DateTime.Now);
                }
                else if (optMonthly.Checked || optHourly_schctrl.Checked || chkDaily_schctrl.Checked)
                {
                    schTime = m_SchPresenter.pSch_Build_Date(GetDayChkBoxCaption(), DTPMonthly.Value, GetTime());
                }
                if (schTime.CompareTo("") != 0)
                {
                    try
                    {
                        string strDateFormat = "MM-dd-yyyy H:mm:ss";
                        // `Convert.ToDateTime` parses with the current culture, and the result is
                        // written back in the fixed format and parsed exactly. If the culture's
                        // time separator is not ":", the exact parse throws and the catch shows
                        // the raw built string instead.
                        DateTime schTimeForDisplay = DateTime.ParseExact(Convert.ToDateTime(schTime).ToString(strDateFormat),
                                                                         strDateFormat, CultureInfo.InvariantCulture);
                        listItem = new ListViewItem(new string[] { schTimeForDisplay.ToString(), "", m_schstruct.username, m_schstruct.BackupsetName });
                    }
                    catch
                    {
                        listItem = new ListViewItem(new string[] { schTime, "", m_schstruct.username, m_schstruct.BackupsetName });
                    }
                    // The tag carries the backup set name, as `AddtoListView` does for the
                    // list-view layout.
                    listItem.Tag = m_schstruct.BackupsetName;
                    // In immediate mode the static next-time field holds the literal "Immediate"
                    // rather than the built time.
                    SchControl.m_NxtSchTime = chkImmediate_schctrl.Checked ? "Immediate" : schTime;
                    try
                    {
                        // An empty list gets an insert, which only succeeds when `SelListIndex` is
                        // 0. Otherwise the existing row at `SelListIndex` is replaced. An index
                        // out of range throws, and the empty catch leaves the list as it was.
                        if (Sch_list_lv.Items.Count == 0)
                            Sch_list_lv.Items.Insert(SelListIndex, listItem);
                        else
                            Sch_list_lv.Items[SelListIndex] = listItem;
                    }
                    catch
                    {
                    }
                    // The flag is cleared and saved only when it was set, so the profile is not
                    // rewritten for every edit of an existing schedule.
                    if (m_NoSchFlag)
                    {
                        DisplayNoSchData(false);
                        m_NoSchFlag = false;
                        SavePreference();
                    }
                    else
                    {
                        DisplayNoSchData(false);
                    }
                    SchControl.m_NextSch = schTime;
                }
                else
                {
                    // With no mode checked, the selected row is marked "Not Scheduled" rather than
                    // removed. For `AppID` "1", the backup-now set of the current user is also
                    // deleted when it is the loaded set.
                    if (ShowSchListview && Sch_list_lv.Items.Count > 0)
                    {
                        Sch_list_lv.Items[SelListIndex].SubItems[0].Text = "Not Scheduled";
                        if (SchControl.AppID == "1")
                        {
                            if (m_schstruct.BackupsetName.ToLowerInvariant() == (SchControl.sBackupnowsetName + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath)).ToLowerInvariant())
                            {
                                objUtil.RemoveBackupSet(SchControl.sBackupnowsetName + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath), IDComponent.Utility.BackupSetType.BackupNow, m_schstruct.username);
                            }
                        }
                    }
                    // The no-schedule view and the flag are updated even when the list view is
                    // hidden or empty.
                    DisplayNoSchData(true);
                    m_NoSchFlag = true;
                    SavePreference();
                }
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                Write_Trace("UpdateSchListView  " + error);
            }

            // `Sch_Filldata` runs after the catch, so the structure is refreshed even after a
            // traced failure.
            Sch_Filldata(ref m_schstruct);
            // The indexer throws if `m_SelectedIndex` is past the end. This check is outside the
            // try block.
            if (_showlistview && Sch_list_lv.Items.Count > 0 && Sch_list_lv.Items[m_SelectedIndex] != null)
            {
                Sch_list_lv.Focus();
                Sch_list_lv.Items[m_SelectedIndex].Selected = true;
            }
        }
        /// <summary>
        /// Compares the live controls with the snapshot in BriveDorInitSchData. Only a change of
        /// schedule time or schedule day returns true. Every other branch, and the case of no
        /// difference at all, returns false.
        /// </summary>
        private bool ShouldSchrestart()
        {
            // Both sides are strings. `GetTime()` is rendered with the default
            // `DateTime.ToString()` of the current culture, so an unchanged time only compares
            // equal when the snapshot holds that same text.
            if (BriveDorInitSchData["SCHDATE"] != GetTime().ToString())
            {
                return true;
            }
            if (BriveDorInitSchData["SCHEDULEDFORDAY"] != GetSchedule())
            {
                return true;
            }
            if (BriveDorInitSchData["CUTOFFTIMEVAL"] != DTPCutoffTime.Value.ToString())
            {
                return false;
            }
            if (BriveDorInitSchData["CUTOFFTIME"] != (chkCutoffTime_schctrl.Checked ? "1" : "0"))
            {
                return false;
            }
            if (BriveDorInitSchData["EMAILADDRESS"] != txtEmailNotification.Text)
            {
                return false;
            }
            if (BriveDorInitSchData["EMAIL"] != (ChkEmailNotification_schctrl.Checked ? "1" : "0"))
            {
                return false;
            }
            if (BriveDorInitSchData["NOTIFYFAILURE"] != (rbnNotifyFailure_schctrl.Checked ? "1" : "0"))
            {
                return false;
            }
            if (BriveDorInitSchData["NOTIFYALWAYS"] != (rbnNotifyAlways_schctrl.Checked ? "1" : "0"))
            {
                return false;
            }
            if (BriveDorInitSchData["MISSEDBACKUP"] != (chkMissedBackup_schctrl.Checked ? "1" : "0"))
            {
                return false;
            }
            if ((BriveDorInitSchData["NOTIFYDESKTOP"] != (chkdesktop_schctrl.Checked ? "1" : "0")))
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Ends the job that is running so the schedule can be rewritten. It writes "3" to the
        /// termination file (the restore set uses its own file), resets the schedule file data, and
        /// marks "&lt;set&gt;_Edited" as "1" in the user's server profile. Clearing `_blockkupdate`
        /// means later `UpdateSchListView` calls skip the running-job prompt.
        /// </summary>
        private void EditScheduledJob(string sCurrBksetName)
        {
            IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                // The set names are compared without regard to case. Every set other than the
                // restore set uses the backup termination file.
                if (sCurrBksetName.ToLowerInvariant() != RESTORE_SET.ToLowerInvariant())
                {
                    objUtil.WriteintoUTF8file(m_GlobalOp.sAppPath, SCH_TERM_FILE, "3", true);
                }
                else
                {
                    objUtil.WriteintoUTF8file(m_GlobalOp.sAppPath, SCH_RESTORE_TERM_FILE, "3", true);
                }

                objUtil.ChangeSchFileData("0", "");
                _blockkupdate = false;
                objUtil.WriteUserServerProfile(sCurrBksetName + "_Edited", "1", SchControl.m_GlobalOp.sUsername);
            }
            catch (Exception e)
            {
                Write_Trace("Error in SchedulerEdit" + e.Message);
            }
        }
        /// <summary>
        /// Encodes the selected mode as the day caption used by `pSch_Build_Date`. Monthly, hourly
        /// and immediate return their names, checked in that order. Otherwise the caption lists the
        /// checked weekdays as digits, Sunday=1 through Saturday=7. For example, Sunday, Tuesday
        /// and Saturday give "1,3,7," and then "1,3,7" after the trim. With no day checked, the
        /// result is "".
        /// </summary>
        private string GetDayChkBoxCaption()
        {
            string caption = "";
            try
            {
                if (optMonthly.Checked) { return "Monthly"; }
                if (optHourly_schctrl.Checked) { return "Hourly"; }
                if (chkImmediate_schctrl.Checked) { return "Immediate"; }
                if (ChkBox_Sunday_schctrl.Checked) { caption = "1,"; }
                if (ChkBox_Monday_schctrl.Checked) { caption += "2,"; }
                if (ChkBox_Tuesday_schctrl.Checked) { caption += "3,"; }
                if (ChkBox_Wednesday_schctrl.Checked) { caption += "4,"; }
                if (ChkBox_Thursday_schctrl.Checked) { caption += "5,"; }
                if (ChkBox_Friday_schctrl.Checked) { caption += "6,"; }
                if (ChkBox_Saturday_schctrl.Checked) { caption += "7,"; }
                return caption.TrimEnd(',');
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Turns a day caption from `GetDayChkBoxCaption` into weekday names. "Hourly" and
        /// "Monthly" match without regard to case, while "Immediate" must match exactly. Each
        /// character is read on its own, so commas and unknown digits are skipped: "1,3,7" gives
        /// "Sunday,Tuesday,Saturday", and "" gives "".
        /// </summary>
        private string weekdayDescrcode(string sdays)
        {
            string substr, sDesc;
            sDesc = ""; substr = "";
            try
            {
                if (sdays.ToLowerInvariant() == "Hourly".ToLowerInvariant()) { return "Hourly"; }
                if (sdays.ToLowerInvariant() == "Monthly".ToLowerInvariant()) { return "Monthly"; }
                if (sdays == "Immediate") { return "Immediate"; }
                for (int i = 0; i < (sdays.Length); i++)
                {
                    substr = sdays.Substring(i, 1);
                    switch (substr)
                    {
                        case "1":
                            sDesc = sDesc + "Sunday,";
                            break;
                        case "2":
                            sDesc = sDesc + "Monday,";
                            break;
                        case "3":
                            sDesc = sDesc + "Tuesday,";
                            break;
                        case "4":
                            sDesc = sDesc + "Wednesday,";
                            break;
                        case "5":
                            sDesc = sDesc + "Thursday,";
                            break;
                        case "6":
                            sDesc = sDesc + "Friday,";
                            break;
                        case "7":
                            sDesc = sDesc + "Saturday,";
                            break;
                    }
                }
                // Every name is appended with a trailing comma, so only the final comma is trimmed
                // here.
                return sDesc.TrimEnd(',');
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the no-schedule flag as "1" or "0" under the key "NoSchedule" in the user's own
        /// profile folder. Nothing is written for `AppID` "4". Failures are traced, not thrown.
        /// </summary>
        private void SavePreference()
        {
            try
            {
                IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
                if (SchControl.AppID != "4")
                {
                    objUtil.WriteUserProfile(SchControl.m_GlobalOp.sAppPath + "\\" + SchControl.IBCOMMON + "\\" + SchControl.m_GlobalOp.sUsername + "\\",
                                              SchControl.IBWINSERVERINI, SchControl.ELMERAIDRIVE, "NoSchedule", (SchControl.m_NoSchFlag ? "1" : "0"));
                }
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                Write_Trace("SavePreference  " + error);
            }
        }

        /// <summary>
        /// Loads the notification preferences into the controls and records the missed-backup and
        /// desktop-notify values in the snapshot that `ShouldSchrestart` compares against. These
        /// two values come from the shared profile, not the per-user folder. The email settings
        /// come from `m_schstruct`, so it must already be loaded.
        /// </summary>
        public void LoadPreference()
        {
            string sValue = "";
            try
            {
                IDComponent.Utility.Util u = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
                sValue = "";
                u.ReadUserProfile((m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\"), IBWINIDRIVEINI, ELMERAIDRIVE, "MISSEDBACKUP", ref sValue);
                // Only "1" enables missed-backup handling. Any other value, including "", disables
                // it.
                if (sValue == "1")
                {
                    MissedBackup = true;
                }
                else
                {
                    MissedBackup = false;
                }

                AddToBriveDorSchInitSettings("MISSEDBACKUP", MissedBackup ? "1" : "0");

                // `sValue` is reused from the previous read and passed by reference again.
                u.ReadUserProfile((m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\"), IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", ref sValue);
                // A missing or empty value defaults desktop notification to on. Only "0" turns it
                // off, and any other text counts as on.
                if (!string.IsNullOrEmpty(sValue))
                {
                    DesktopNotify = sValue == "0" ? false : true;
                }
                else
                {
                    DesktopNotify = true;
                }
                AddToBriveDorSchInitSettings("NOTIFYDESKTOP", DesktopNotify ? "1" : "0");
                // A null or empty `mailnoti` leaves all email controls untouched. "3" selects
                // notify-always, "2" selects notify-on-failure, and any other value turns email
                // notification off.
                if (m_schstruct.mailnoti != null && m_schstruct.mailnoti.CompareTo("") != 0)
                {
                    if (m_schstruct.mailnoti.CompareTo("3") == 0)
                    {
                        this.ChkEmailNotification_schctrl.CheckState = CheckState.Checked;
                        this.rbnNotifyFailure_schctrl.Enabled = true;
                        this.rbnNotifyAlways_schctrl.Enabled = true;
                        this.rbnNotifyAlways_schctrl.Checked = true;
                        // An empty stored address keeps whatever text the box already holds, such
                        // as the placeholder.
                        if (m_schstruct.Mailto != "")
                        {
                            this.txtEmailNotification.Text = m_schstruct.Mailto;
                        }
                        this.txtEmailNotification.Enabled = true;
                        this.txtEmailNotification.ForeColor = Color.Black;
                    }
                    else if (m_schstruct.mailnoti.CompareTo("2") == 0)
                    {
                        this.ChkEmailNotification_schctrl.CheckState = CheckState.Checked;
                        this.rbnNotifyFailure_schctrl.Enabled = true;
                        this.rbnNotifyAlways_schctrl.Enabled = true;
                        this.rbnNotifyFailure_schctrl.Checked = true;
                        if (m_schstruct.Mailto != "")
                        {
                            this.txtEmailNotification.Text = m_schstruct.Mailto;
                        }
                        this.txtEmailNotification.Enabled = true;
                    }
                    else
                    {
                        this.rbnNotifyFailure_schctrl.Checked = false;
                        this.rbnNotifyAlways_schctrl.Checked = false;
                        this.rbnNotifyFailure_schctrl.Enabled = false;
                        this.rbnNotifyAlways_schctrl.Enabled = false;
                        this.txtEmailNotification.Enabled = false;
                        this.ChkEmailNotification_schctrl.CheckState = CheckState.Unchecked;
                        // The address text is cleared only in the list-view layout. Otherwise the
                        // previous text stays in the disabled box.
                        if (_showlistview)
                        {
                            this.txtEmailNotification.Text = "";
                            this.txtEmailNotification.Enabled = false;
                        }
                    }
                }

                // Autocomplete failures are caught separately, so they do not skip the trace below
                // or undo the settings above.
                try
                {
                    string mailIdCollections = string.Empty;
                    txtEmailNotification.Invalidate();
                    u.ReadFromIni(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\", "AutoComp.ini",
                                  "Scheduler", "EmailId", ref mailIdCollections);
                    if (!string.IsNullOrEmpty(mailIdCollections))
                    {
                        // The stored value is one comma-separated string, and empty pieces are
                        // dropped. Three addresses with one doubled comma between them still give
                        // three suggestions.
                        string[] mailIds = mailIdCollections.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        System.Windows.Forms.AutoCompleteStringCollection source = new System.Windows.Forms.AutoCompleteStringCollection();
                        source.AddRange(mailIds);
                        txtEmailNotification.AutoCompleteCustomSource = source;

                    }
                }
                catch
                { }
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                Write_Trace("LoadPreference  " + error);
            }
        }

        /// <summary>
        /// Writes one schedule record through a new `SchBackup` that shares `m_schlist` by
        /// reference. Its `ScheduleListUpdated` event replaces `m_schlist` with the list it
        /// reports. Each call creates and subscribes a fresh writer held in `objWriteSch`.
        /// </summary>
        private void WriteSchData(IDComponent.Utility.GlobalType.Scheduledval wizsch)
        {
            objWriteSch = new IDComponent.Scheduler.SchBackup(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath, ref m_schlist);
            objWriteSch.ScheduleListUpdated += objWriteSch_ScheduleListUpdated;
            try
            {
                // The current no-schedule flag is passed along with the record and its user name.
                objWriteSch.WriteSchData(wizsch, wizsch.username, m_NoSchFlag, false, false);
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                // The trace adds both transfer times of the record, so a failed write can be
                // matched to the schedule it carried.
                error = error + "        Nexttransfer= " + wizsch.Nexttransfer + "        Actualtransfer=" +
                        wizsch.Actualtransfer;
                Write_Trace("WriteSchData  " + error);
            }
        }
        void objWriteSch_ScheduleListUpdated(List<GlobalType.Scheduledval> schlist)
        {
            m_schlist = schlist;
        }
        /// <summary>
        /// Removes one record through a new `SchBackup` built on `m_schlist`. Unlike
        /// `WriteSchData`, it does not subscribe to `ScheduleListUpdated`. Failures are traced and
        /// not rethrown.
        /// </summary>
        private void DeleteRecord(IDComponent.Utility.GlobalType.Scheduledval wizsch)
        {
            IDComponent.Scheduler.SchBackup objSchBackup;
            objSchBackup = new IDComponent.Scheduler.SchBackup(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath, ref m_schlist);
            try
            {
                objSchBackup.DeleteRecord(wizsch);
            }
            catch (Exception e)
            {
                Write_Trace("Error in DeleteRecord. Reason: " + e.Message);
            }
        }
        /// <summary>
        /// Reports whether the record named by the schedule file's "cur_rec" tag belongs to the
        /// given user. A record with an empty number never matches, and any exception gives false.
        /// </summary>
        public bool IsSchForCurrentUser(string sUsername)
        {
            string sType = string.Empty;
            IDComponent.Utility.Util u = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                sType = u.CustomXMLReadTagValue(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "cur_rec");
                // Fast path: when the loaded record is for this user and `AppID` is not "4", only
                // its record number is compared with "cur_rec".
                if (m_schstruct.username == sUsername && SchControl.AppID != "4")
                {
                    if (m_schstruct.recordno == sType && m_schstruct.recordno != "")
                        return true;
                    else
                        return false;
                }
                else
                {
                    // Otherwise the list is scanned for this user's record with the current
                    // number. The record must also be for the selected backup set when the combo
                    // box is shown, or for the restore set or the default set when it is hidden.
                    // All set names are compared without regard to case.
                    foreach (IDComponent.Utility.GlobalType.Scheduledval sch in m_schlist)
                    {
                        if (sch.username == sUsername && sch.recordno == sType && sch.recordno != "")
                        {
                            if ((ShowBackupsetCmbBox && sch.BackupsetName.ToLowerInvariant() == _currentBkpSet.ToLowerInvariant()) ||
                                ((ShowBackupsetCmbBox == false) && (sch.BackupsetName.ToLowerInvariant() == RESTORE_SET.ToLowerInvariant())) ||
                                ((ShowBackupsetCmbBox == false) && (sch.BackupsetName.ToLowerInvariant() == DEFAULT_BKPSET.ToLowerInvariant())))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the user of the first list record whose number equals the file's "cur_rec" tag.
        /// Returns "" when none matches, when the record number is empty, or when reading fails.
        /// </summary>
        public string CurrentSchUsername()
        {
            string sType = string.Empty;
            IDComponent.Utility.Util u = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                sType = u.CustomXMLReadTagValue(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "cur_rec");
                foreach (IDComponent.Utility.GlobalType.Scheduledval sch in m_schlist)
                {
                    if (sch.recordno == sType && sch.recordno != "")
                        return sch.username;
                }
                return "";
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                Write_Trace("IsSchForCurrentUser  " + error);
                return "";
            }
        }
        /// <summary>
        /// Same lookup as `CurrentSchUsername`, but returns the backup set name of the first
        /// matching record, or "".
        /// </summary>
        public string CurrentSchBkpsetName()
        {
            string sType = string.Empty;
            IDComponent.Utility.Util u = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                sType = u.CustomXMLReadTagValue(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "cur_rec");
                foreach (IDComponent.Utility.GlobalType.Scheduledval sch in m_schlist)
                {
                    if (sch.recordno == sType && sch.recordno != "")
                        return sch.BackupsetName;
                }
                return "";
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                Write_Trace("CurrentSchBkpsetName  " + error);
                return "";
            }
        }

        /// <summary>
        /// Parses the schedule file into `m_schlist` and loads into `m_schstruct` the record for
        /// the current user and `_currentBkpSet`. With `ToDisplay`, every record is also added to
        /// the list view and the match is shown. With `CreateTemp`, default schedule data is
        /// created when the file is empty or has no match.
        /// </summary>
        public void ReadSchData(bool CreateTemp, bool ToDisplay)
        {
            string readVal = "";
            bool bDirectMatch = false;

            IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                objUtil.Read_File(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, ref readVal);
                // The reset makes a missing match visible to callers: `GetNextScheduleTime` treats
                // an empty `Nexttransfer` as "No Event". Other fields of `m_schstruct` keep their
                // earlier values.
                m_schstruct.Nexttransfer = "";
                // When the file is empty and `CreateTemp` is false, the else branch runs with an
                // empty string, so no default data is created.
                if (string.IsNullOrEmpty(readVal) && CreateTemp != false)
                {
                    CreateTempData();
                }
                else
                {
                    FillSchList(readVal);
                    for (int i = 0; i < m_schlist.Count; i++)
                    {
                        if (ToDisplay)
                        {
                            AddtoListView(m_schlist[i]);
                        }
                        // User and set names are compared without regard to case. The loop does
                        // not stop at a match, so with duplicates the last matching record wins.
                        if (m_schlist[i].username.ToLowerInvariant() == m_GlobalOp.sUsername.ToLowerInvariant() && m_schlist[i].BackupsetName.ToLowerInvariant() == _currentBkpSet.ToLowerInvariant())
                        {
                            // For `AppID` "4", a match counts only while the backup-set combo box
                            // is shown. For any other `AppID` it always counts.
                            if (SchControl.AppID == "4" && ShowBackupsetCmbBox || SchControl.AppID != "4")
                            {
                                m_schstruct = m_schlist[i];
                                if (ToDisplay)
                                {
                                    Sch_ShowSelectedRecord(m_schstruct);
                                }
                                bDirectMatch = true;
                                m_NoUserNameFlag = false;
                            }
                        }
                    }

                    if (bDirectMatch == false && CreateTemp)
                    {
                        CreateTempData();
                    }

                    // With no match outside the list-view, restore-set and set-panel cases, the
                    // loaded structure is claimed for the current user with an empty record
                    // number. That number never matches "cur_rec" in the lookups above.
                    if (bDirectMatch == false && _showlistview == false && m_schstruct.BackupsetName != RESTORE_SET && pnl_BackupsetName.Visible == false)
                    {
                        m_schstruct.username = m_GlobalOp.sUsername;
                        m_schstruct.recordno = "";
                    }
                }
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                Write_Trace("ReadSchData  " + error);
            }
        }
        /// <summary>
        /// Creates a default daily schedule for a first login. It runs only while the no-schedule
        /// flag is clear, the "FirstLogin" profile value reads as "0" or empty, and the account is
        /// not mobile-only. The default checks every day box at the recommended time and turns on
        /// email when the profile user name contains "@". It then saves and rebuilds the list row.
        /// </summary>
        private void CreateTempData()
        {
            string readVal = "";
            // Set on every call, before any check, including when no default data is written.
            m_NoUserNameFlag = true;
            IDComponent.Utility.Util u = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            string sTextValue = "";
            try
            {
                // When the user has chosen no schedule, only the no-schedule view is shown and no
                // profile names are written.
                if (!m_NoSchFlag)
                {
                    if (u.ReadUserProfile(m_GlobalOp.sAppPath + "\\" + SchControl.IBCOMMON + "\\" + SchControl.m_GlobalOp.sUsername + "\\",
                                      SchControl.IBWINSERVERINI, SchControl.ELMERAIDRIVE,
                                      "FirstLogin", ref readVal) && !u.CheckforMobileOnlyAcc(m_GlobalOp.sUsername))
                    {
                        if (readVal == "0" || readVal == "")
                        {
                            m_schstruct.username = m_GlobalOp.sUsername;
                            bNeedUpdate = true;
                            DTPicker.Value = m_SchPresenter.RecommendedTimeDefault();
                            SetTime(m_SchPresenter.RecommendedTimeDefault());
                            u.ReadUserProfile(m_GlobalOp.sAppPath + "\\" + SchControl.IBCOMMON + "\\",
                                      SchControl.IBWINIDRIVEINI, SchControl.ELMERAIDRIVE, "EmailUserName", ref sTextValue);
                            if (sTextValue != "" && sTextValue.Contains("@"))
                            {
                                ChkEmailNotification_schctrl.CheckState = CheckState.Checked;
                                txtEmailNotification.Text = sTextValue;
                            }
                            foreach (Control cont in Panel_DaysCheckBox.Controls)
                            {
                                if (cont is CheckBox)
                                {
                                    ((CheckBox)cont).CheckState = CheckState.Checked;
                                }
                            }
                            chkDaily_schctrl.Checked = true;
                            // Saving comes before `UpdateSchListView`, which builds its row from
                            // these control values.
                            SaveScheduleData();
                            UpdateSchListView();
                        }
                    }
                    // Runs whenever the no-schedule flag is clear, even when the first-login
                    // checks skipped the default schedule.
                    u.WriteProfileNames();
                }
                else
                {
                    DisplayNoSchData(true);
                }
            }
            catch (Exception Err)
            {
                string error = Err.Message;
                Write_Trace("CreateTempData  " + error);
            }
        }

        /// <summary>
        /// Adds one record as the first list row, so rows end up in reverse of the order they are
        /// added. The stored time is parsed exactly in the fixed invariant format and shown with
        /// the current culture's default formatting. A record with a null or empty time is skipped,
        /// and a parse failure is traced and skips the record.
        /// </summary>
        private void AddtoListView(IDComponent.Utility.GlobalType.Scheduledval schdat)
        {
            ListViewItem listItem = null;
            string schTime = "";
            string sSchRecNo = string.Empty;
            IDComponent.Utility.Util u = new IDComponent.Utility.Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            try
            {
                sSchRecNo = u.CustomXMLReadTagValue(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "cur_rec");
                if (schdat.Nexttransfer != null && schdat.Nexttransfer != "")
                {
                    string strDateFormat = "MM-dd-yyyy H:mm:ss";
                    schTime = DateTime.ParseExact(schdat.Nexttransfer, strDateFormat, CultureInfo.InvariantCulture).ToString();
                    if (schTime != "")
                    {
                        // Without the list-view layout, the fourth column shows the weekday names
                        // of the record's day caption instead of its backup set, and no tag is
                        // set.
                        if (!_showlistview)
                        {
                            listItem = new ListViewItem(new string[] { schTime, "", schdat.username, weekdayDescrcode(schdat.ScheduledForDay.Trim()) });
                        }
                        else
                        {
                            // The record whose number equals the file's "cur_rec" tag is marked
                            // with the localized in-progress text.
                            if (schdat.recordno == sSchRecNo)
                            {
                                listItem = new ListViewItem(new string[] { schTime, LocalizationUtility.GetLocalizedMessage("MSG_INPRGS"), schdat.username, schdat.BackupsetName });
                            }
                            else
                            {
                                listItem = new ListViewItem(new string[] { schTime, "", schdat.username, schdat.BackupsetName });
                            }
                            listItem.Tag = schdat.BackupsetName;
                        }
                        // Like `UpdateSchListView`, the static next-time field follows the
                        // immediate checkbox, not the record's own mode.
                        SchControl.m_NxtSchTime = chkImmediate_schctrl.Checked ? "Immediate" : schTime;
                        Sch_list_lv.Items.Insert(0, listItem);
                        // Finding a dated record clears the no-schedule flag and saves it, but
                        // only in the list-view layout.
                        if (m_NoSchFlag && _showlistview)
                        {
                            DisplayNoSchData(false);
                            m_NoSchFlag = false;
                            SavePreference();
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Write_Trace("AddtoListView(Scheduledval)  " + Err.Message);
            }
        }

    }
}
