/*
 * Holds the schedule panel's state and moves a schedule record between the panel's controls and
 * the record. FillSchList parses the schedule text into the list of records that name both a set
 * and a user. Sch_ShowSelectedRecord puts one record into the controls and snapshots the shown
 * values as the unchanged baseline. Sch_Filldata builds the record back from the controls and gets
 * the next run from SchPresenter. m_LoadFlag is shared state: while it is set, SettingChanged does
 * not mark the settings changed, so filling controls from code is not counted as an edit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using IDComponent.Utility;
using UserControls.Utility;

namespace UserControls
{
    /// <summary>
    /// State of the schedule panel and the moves between a schedule record and the controls.
    /// </summary>
    public partial class SchControl : UserControl
    {
        /// <summary>
        /// Static, so every SchControl in the process shares it; FillSchList and Sch_Filldata read
        /// its paths and user name, so it must be set before either runs.
        /// </summary>
        public static SchGlobalOperation m_GlobalOp;
        public static string AppID = string.Empty;
        public static string IBCOMMON = "IBCOMMON";
        public static string IBWINIDRIVEINI = "ibwin.ini";
        public static string IBWINSERVERINI = "ibserver.ini";
        public static string ELMERAIDRIVE = "ELMERAIDRIVE";
        public static string SCHDATAFILE = "schdata.txt";
        public static string SCH_TERM_FILE = "sch_term.txt";
        public static string SCH_RESTORE_TERM_FILE = "sch_rest_term.txt";
        public static string RESTORE_SET = "Restore ItemSet";
        public static string DEFAULT_BKPSET = "Default BackupSet";
        public static string sBackupnowsetName = "BackupNow_";
        public static bool m_NoSchFlag;
        public static string m_NxtSchTime = string.Empty;
        public static string m_NextSch = string.Empty;

        /// <summary>
        /// The record returned by CurrentSchedule.
        /// </summary>
        private GlobalType.Scheduledval m_schstruct;
        /// <summary>
        /// Replaced with a new list on each FillSchList call rather than added to.
        /// </summary>
        private List<GlobalType.Scheduledval> m_schlist = new List<GlobalType.Scheduledval>();
        private IDComponent.Scheduler.SchBackup objWriteSch;
        private readonly SchPresenter m_SchPresenter = new SchPresenter();
        private readonly SchLockSettings schLockSettings_Instance = new SchLockSettings();
        /// <summary>
        /// Snapshot of the shown settings by key. Sch_ShowSelectedRecord refreshes SCHDATE,
        /// SCHEDULEDFORDAY, EMAILADDRESS, EMAIL, NOTIFYFAILURE and NOTIFYALWAYS; the other four
        /// keys are not written in this file.
        /// </summary>
        private readonly Dictionary<string, string> BriveDorInitSchData = new Dictionary<string, string>
        {
            { "SCHDATE", "" }, { "SCHEDULEDFORDAY", "" }, { "CUTOFFTIMEVAL", "" }, { "CUTOFFTIME", "" }, { "EMAILADDRESS", "" },
            { "EMAIL", "" }, { "NOTIFYFAILURE", "" }, { "NOTIFYALWAYS", "" }, { "MISSEDBACKUP", "" }, { "NOTIFYDESKTOP", "" }
        };
        private readonly List<string> meridienList = new List<string> { "AM", "PM" };
        private string _currentBkpSet = string.Empty;
        private bool _showlistview;
        private bool _blockkupdate;
        private int m_SelectedIndex;
        private int SelListIndex;
        private bool bSettingsChanged;
        private bool bsettingschanged;
        private bool bNeedUpdate;
        /// <summary>
        /// True while controls are being filled from code; SettingChanged ignores change events
        /// during that time.
        /// </summary>
        private bool m_LoadFlag;
        private bool m_NoUserNameFlag;
        private bool isEmailValid;
        private string strResourceValue = string.Empty;
        private timeSelector selectedTime = timeSelector.none;
        private timeFormat sysTimeFormat = timeFormat.h12;
        private timeFormat curTimeFormat = timeFormat.h12;
        private System.Timers.Timer schTimer;
        private int interval;
        private bool mouseClick;
        private bool isClick = true;
        private bool isSave;
        private Action<bool> mouseAction;
        private string name = string.Empty;

        /// <summary>
        /// Raised before (false) and after (true) a save, so the caller can block its own save.
        /// </summary>
        public event EventHandler<Util.UpdateStatusEventArgs> UpdateSaveStatus;

        /// <summary>
        /// Raised after a single-set save with the schedule view; the set name is passed when the
        /// set has no schedule any more.
        /// </summary>
        public event SchDataChanged ScheduleDataChanged;

        public string CurrentBackupsetName { get; set; }

        public bool ShowBackupsetCmbBox { get; set; }

        public bool ShowMultiBkpset { get; set; }

        public bool ShowSchListview
        {
            get { return _showlistview; }
            set { _showlistview = value; }
        }

        public bool MissedBackup
        {
            get { return chkMissedBackup_schctrl.Checked; }
            set { chkMissedBackup_schctrl.Checked = value; }
        }

        public bool DesktopNotify
        {
            get { return chkdesktop_schctrl.Checked; }
            set { chkdesktop_schctrl.Checked = value; }
        }

        public DateTime CutoffTime
        {
            get { return DTPCutoffTime.Value; }
        }

        /// <summary>
        /// The schedule record shown in the controls.
        /// </summary>
        public GlobalType.Scheduledval CurrentSchedule
        {
            get { return m_schstruct; }
        }

        private string GetSchedule()
        {
            return GetDayChkBoxCaption();
        }

        /// <summary>
        /// Indexer assignment adds a missing key or overwrites an existing one, so a repeated key
        /// never throws.
        /// </summary>
        private void AddToBriveDorSchInitSettings(string key, string value)
        {
            BriveDorInitSchData[key] = value;
        }

        /// <summary>
        /// Records of the schedule data file: one tagged record a line; lines without a set or
        /// user (the running-state line) are skipped.
        /// </summary>
        private void FillSchList(string schData)
        {
            Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
            m_schlist = new List<GlobalType.Scheduledval>();
            // Splitting on both CR and LF with RemoveEmptyEntries treats CRLF and LF endings alike
            // and skips blank lines; null text gives an empty list instead of an exception.
            foreach (string line in (schData ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                GlobalType.Scheduledval schVal = new GlobalType.Scheduledval();
                objUtil.LoadToSchedulerStruct(line, ref schVal);
                // A line is kept only when parsing yields both a set name and a user name.
                if (!string.IsNullOrEmpty(schVal.BackupsetName) && !string.IsNullOrEmpty(schVal.username))
                    m_schlist.Add(schVal);
            }
        }

        /// <summary>
        /// Refills the record from the controls: days, next run, e-mail settings.
        /// </summary>
        private void Sch_Filldata(ref GlobalType.Scheduledval schVal)
        {
            // User and set are filled only when missing, so a loaded record keeps its own owner
            // and set.
            if (string.IsNullOrEmpty(schVal.username))
                schVal.username = m_GlobalOp.sUsername;
            if (string.IsNullOrEmpty(schVal.BackupsetName))
                schVal.BackupsetName = _currentBkpSet;
            schVal.ProfileUser = Util.CurrentUser(m_GlobalOp.sAppPath);
            string days = GetDayChkBoxCaption();
            schVal.ScheduledForDay = days;
            // Immediate stamps the current time in SCH_TIME_FORMAT with the invariant culture.
            // Otherwise SchPresenter computes the next run: for days "2,4" (Monday, Wednesday) at
            // 20:00 on a Tuesday at 21:00, Tuesday 20:00 is already past, so the result is
            // Wednesday 20:00. Empty days give "".
            if (chkImmediate_schctrl.Checked)
                schVal.Nexttransfer = DateTime.Now.ToString(SchPresenter.SCH_TIME_FORMAT, CultureInfo.InvariantCulture);
            else
                schVal.Nexttransfer = m_SchPresenter.pSch_Build_Date(days, DTPMonthly.Value, GetTime());
            bool emailOn = ChkEmailNotification_schctrl.Checked;
            // Notification codes: "0" is off, "2" is failure only and "3" is always;
            // Sch_ShowSelectedRecord reads back the same codes.
            schVal.mailnoti = emailOn ? (rbnNotifyFailure_schctrl.Checked ? "2" : "3") : "0";
            // The grey example address is never saved as a recipient, and Mailto is empty whenever
            // e-mail is off.
            schVal.Mailto = emailOn && txtEmailNotification.Text != LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE_EMAIL") ? txtEmailNotification.Text.Trim() : string.Empty;
        }

        /// <summary>
        /// Shows a record in the controls and takes it as the unchanged state.
        /// </summary>
        private void Sch_ShowSelectedRecord(GlobalType.Scheduledval schVal)
        {
            // The previous flag is saved and then restored in finally, so an exception or a caller
            // that had already set the flag does not leave it in the wrong state.
            bool loadFlag = m_LoadFlag;
            m_LoadFlag = true;
            try
            {
                string days = (schVal.ScheduledForDay ?? string.Empty).Trim();
                // "Immediate" is matched case-sensitively, while Hourly and Monthly ignore case,
                // which matches SchPresenter.Build.
                chkImmediate_schctrl.Checked = days == "Immediate";
                optHourly_schctrl.Checked = days.Equals("Hourly", StringComparison.OrdinalIgnoreCase);
                optMonthly.Checked = days.Equals("Monthly", StringComparison.OrdinalIgnoreCase);
                // Codes "1" to "7" tick Sunday to Saturday by array index, so "1,7" ticks Sunday
                // and Saturday; "Hourly" or "Monthly" match no code and clear every day box.
                string[] codes = days.Split(',');
                CheckBox[] dayBoxes = { ChkBox_Sunday_schctrl, ChkBox_Monday_schctrl, ChkBox_Tuesday_schctrl, ChkBox_Wednesday_schctrl, ChkBox_Thursday_schctrl, ChkBox_Friday_schctrl, ChkBox_Saturday_schctrl };
                for (int i = 0; i < 7; i++)
                    dayBoxes[i].Checked = codes.Contains((i + 1).ToString());
                // Daily is ticked exactly when at least one day box is ticked.
                chkDaily_schctrl.Checked = dayBoxes.Any(b => b.Checked);
                // Next-run text that does not match the exact format, including empty text, leaves
                // the time pickers as they were.
                if (DateTime.TryParseExact(schVal.Nexttransfer ?? string.Empty, SchPresenter.SCH_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime next))
                {
                    SetTime(next);
                    DTPicker.Value = next;
                    DTPMonthly.Value = next;
                }
                lbl_Backupsetname_schctrl.Text = schVal.BackupsetName;
                ChkEmailNotification_schctrl.Checked = schVal.mailnoti == "2" || schVal.mailnoti == "3";
                rbnNotifyFailure_schctrl.Checked = schVal.mailnoti == "2";
                rbnNotifyAlways_schctrl.Checked = schVal.mailnoti == "3";
                rbnNotifyAlways_schctrl.Enabled = rbnNotifyFailure_schctrl.Enabled = txtEmailNotification.Enabled = ChkEmailNotification_schctrl.Checked;
                if (!string.IsNullOrEmpty(schVal.Mailto))
                {
                    txtEmailNotification.Text = schVal.Mailto;
                    txtEmailNotification.ForeColor = Color.Black;
                }
                else
                    txtEmailNotification_Leave(null, null);

                // The baseline is read back from the controls after they are filled, so it records
                // what is shown, including the example address.
                AddToBriveDorSchInitSettings("SCHDATE", GetTime().ToString());
                AddToBriveDorSchInitSettings("SCHEDULEDFORDAY", GetSchedule());
                AddToBriveDorSchInitSettings("EMAILADDRESS", txtEmailNotification.Text);
                AddToBriveDorSchInitSettings("EMAIL", ChkEmailNotification_schctrl.Checked ? "1" : "0");
                AddToBriveDorSchInitSettings("NOTIFYFAILURE", rbnNotifyFailure_schctrl.Checked ? "1" : "0");
                AddToBriveDorSchInitSettings("NOTIFYALWAYS", rbnNotifyAlways_schctrl.Checked ? "1" : "0");
                // Cleared last, so that change events raised while filling do not leave the
                // control marked as edited.
                bSettingsChanged = false;
            }
            finally
            {
                m_LoadFlag = loadFlag;
            }
        }

        /// <summary>
        /// Shows (true) or leaves the "no schedule" state: no run days and the time fields
        /// unusable.
        /// </summary>
        private void DisplayNoSchData(bool noSchedule)
        {
            bool loadFlag = m_LoadFlag;
            // The flag is set so that unticking the boxes below is not counted as an edit.
            m_LoadFlag = true;
            if (noSchedule)
            {
                foreach (Control ctrl in Panel_DaysCheckBox.Controls)
                    if (ctrl is CheckBox)
                        ((CheckBox)ctrl).Checked = false;
                chkDaily_schctrl.Checked = chkImmediate_schctrl.Checked = optHourly_schctrl.Checked = optMonthly.Checked = false;
            }
            // The time fields are usable only when a schedule exists and the time is not locked.
            // Passing false re-enables them but does not tick any option again.
            panel4.Enabled = DTPicker.Enabled = !noSchedule && !schLockSettings_Instance.IsTimeLocked;
            m_LoadFlag = loadFlag;
        }

        /// <summary>
        /// A restore set runs once or on days: hourly runs and missed-run catch-up are for backup
        /// sets only.
        /// </summary>
        private void ChangeScheduleType(bool isRestoreSet)
        {
            // These options are only hidden, not unticked, so a value already ticked stays in the
            // control.
            optHourly_schctrl.Visible = !isRestoreSet;
            chkMissedBackup_schctrl.Visible = !isRestoreSet;
            lbl_BkpsetType_schctrl.Text = isRestoreSet ? "Restore set" : "Backup set";
        }

        /// <summary>
        /// An empty e-mail box shows the example address in grey.
        /// </summary>
        private void txtEmailNotification_Leave(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty.
            if (string.IsNullOrWhiteSpace(txtEmailNotification.Text))
            {
                txtEmailNotification.Text = LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE_EMAIL");
                txtEmailNotification.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Re-reads the schedule data file and drops unsaved edits.
        /// </summary>
        private void mnu_Refresh_Click(object sender, EventArgs e)
        {
            Sch_list_lv.Items.Clear();
            ReadSchData(false, true);
            bSettingsChanged = false;
        }

        private void WriteData(GlobalType.Scheduledval schVal)
        {
            WriteSchData(schVal);
        }

        /// <summary>
        /// Keeps the notify options usable only while e-mail notification is on and usable.
        /// </summary>
        private void SchedulerEmailNotificationEnabledChanged(object sender, EventArgs e)
        {
            // Other senders are ignored. The notify options follow both Enabled and Checked, so a
            // disabled check box disables them even while it is ticked.
            if (sender == ChkEmailNotification_schctrl)
                rbnNotifyAlways_schctrl.Enabled = rbnNotifyFailure_schctrl.Enabled = txtEmailNotification.Enabled = ChkEmailNotification_schctrl.Enabled && ChkEmailNotification_schctrl.Checked;
        }

        private void SettingChanged(object sender, EventArgs e)
        {
            if (!m_LoadFlag)
                bSettingsChanged = true;
        }

        /// <summary>
        /// Daily is the run-on-days option: ticking it with no day ticks every day, unticking it
        /// clears the days, and a day box keeps it in step. The shown next run follows.
        /// </summary>
        private void ScheduleOption_Click(object sender, EventArgs e)
        {
            // Same Sunday-to-Saturday order as Sch_ShowSelectedRecord, so index i stands for day
            // code i+1.
            CheckBox[] dayBoxes = { ChkBox_Sunday_schctrl, ChkBox_Monday_schctrl, ChkBox_Tuesday_schctrl, ChkBox_Wednesday_schctrl, ChkBox_Thursday_schctrl, ChkBox_Friday_schctrl, ChkBox_Saturday_schctrl };
            if (sender == chkDaily_schctrl)
            {
                // Ticking Daily with no day ticked ticks all seven, and ticking it with some days
                // ticked leaves them as they are. Unticking Daily clears all seven.
                if (!chkDaily_schctrl.Checked || !dayBoxes.Any(b => b.Checked))
                    foreach (CheckBox day in dayBoxes)
                        day.Checked = chkDaily_schctrl.Checked;
            }
            else
                chkDaily_schctrl.Checked = dayBoxes.Any(b => b.Checked);
            // The change is marked before the list view and lock settings are refreshed.
            SettingChanged(sender, e);
            UpdateSchListView();
            UpdateSchedulerLockSettings();
        }
    }
}
