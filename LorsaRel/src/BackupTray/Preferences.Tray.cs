/*
 * Keeps the tray's cached view of the backup service and reacts to it. Messages from the service
 * arrive through ProgressRecieved and RemoteLoadMethod. They write flags such as SCHJOBSTARTED,
 * PauseStatus, DisableAllSchdulers and ScheduleEmpty into the shared IniParams dictionary under a
 * lock, and the icon, the tray menu, the tooltip and the timers read those flags. A backup summary
 * waits in the nSummary fields until timer_NotificMsg_Tick finds no job running; it then refreshes
 * the quota and shows one desktop notification. The proxy panel writes its choice to the profile
 * and to the sync configuration, and the window helpers look up handles only among this process's
 * open forms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BackupTray.Properties;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using Sync;
using UserControls;
using UserControls.Utility;

namespace BackupTray
{
    /// <summary>
    /// The rest of the tray form: its state, the service's messages (progress, commands), the proxy
    /// panel's save, the menu handlers that InitializeComponent wires and the window helpers.
    /// </summary>
    public partial class Preferences
    {
        #region State
        private const int WM_NCLBUTTONDOWN = 161;
        private const int cCaption = 2;

        private static Mutex m_AppMutex;
        /// <summary>
        /// Every profile read, profile write and trace in this form goes through this one instance.
        /// </summary>
        private Util objUtil = new Util(Util.GetLocalPath(), string.Empty);
        private ManageScheduler frm_ManageSch;
        private DesktopNotify frmStatusNotify;
        /// <summary>
        /// Created up front because timer_NotificMsg_Tick passes it by ref to
        /// ShowBackupNotificationScreen.
        /// </summary>
        private DesktopNotify frmNotifyBackupStatus = new DesktopNotify();
        private DesktopNotify frmNotifyArea;
        private SendErrorReport frmSendReport;
        private UserControls.ViewLogs frmViewLogs;
        private UserControls.ShutDownPopup shutDownPopup;
        private UserControls.MessageBoxLinkClickedHandler RunDialogHandler;
        private FileSystemWatcher fw_CDPBkpset;
        private Icon trayIcon;
        private Icon trayIcon_dis;
        private bool isChangeLanguageLoading;
        private bool bOverQuotaIcon;
        private bool bFromMainUI;
        private bool IsSettingsCall;
        private bool ServiceStopped;
        private bool bBallonVisible;
        private bool bIsRSyncUser;
        /// <summary>
        /// Progress type of the last message, set before the message is classified, so interactive
        /// and stop messages also change it; ShowSchProgress passes it to the progress window's
        /// title.
        /// </summary>
        private int optype;
        /// <summary>
        /// Empty means no running job's name; notifyIconTray_MouseMove then shows the product name,
        /// and timer_ReadSchData_Tick refills it while no job runs.
        /// </summary>
        private string lorsaRelToolTipText = string.Empty;
        private string AUTO_UPDATE_MESSAGE = string.Empty;
        private DateTime ProcessRestartTimer;
        /// <summary>The last progress record of a scheduled job and the counts of its summary.</summary>
        private AttributeDetails lastProgress = new AttributeDetails();
        /// <summary>
        /// Counts from the last BACKUP_SUMMARY. They stay until the next summary overwrites them,
        /// so BackupNotification still reports them after the notification was shown.
        /// </summary>
        private long nSummaryTotal, nSummarySynced, nSummaryFailed, nSummaryBackedUp;
        private string sSummaryUser = string.Empty;
        /// <summary>
        /// Set when a summary arrives and cleared by the first timer_NotificMsg_Tick that finds no
        /// job running, so one summary yields at most one notification.
        /// </summary>
        private bool bSummaryPending;
        #endregion

        #region Service messages
        /// <summary>
        /// The handlers below reach controls through Invoke, so they can run off the UI thread
        /// while menu handlers read the same dictionary; every write is serialized here, and the
        /// indexer adds a missing key or replaces an existing one.
        /// </summary>
        private void AddToIniParams(string key, string value)
        {
            lock (IniParams)
            {
                IniParams[key] = value;
            }
        }

        /// <summary>
        /// Caches what the menu and icon show: the scheduler switch, the pause state, whether a job
        /// runs and whether any schedule exists; then asks the service for the user's schedule times.
        /// </summary>
        private void LoadIniDetails()
        {
            try
            {
                string value = string.Empty;
                // Only an exact "1" after trimming counts as set; a missing key, an empty value or
                // anything else is cached as "0".
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref value);
                AddToIniParams("DisableAllSchdulers", value.Trim() == "1" ? "1" : "0");
                value = string.Empty;
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref value);
                AddToIniParams("PauseStatus", value.Trim() == "1" ? "1" : "0");
                // The status tag is cached as read, and only when present, so an empty tag leaves
                // the earlier SCHJOBSTARTED value in place.
                string status = objUtil.CustomXMLReadTagValue(LOCALPATH + IBCOMMON + "\\", SCHDATAFILE, "status");
                if (!string.IsNullOrEmpty(status))
                    AddToIniParams("SCHJOBSTARTED", status);

                string contents = string.Empty;
                bool scheduled = false;
                // When the schedule file can't be read, scheduled stays false and the cache ends
                // up saying ScheduleEmpty.
                if (objUtil.Read_File(LOCALPATH + IBCOMMON + "\\", SCHDATAFILE, ref contents))
                {
                    foreach (string line in contents.Split('\n'))
                    {
                        if (line.Trim() == "")
                            continue;
                        GlobalType.Scheduledval sch = new GlobalType.Scheduledval();
                        objUtil.LoadToSchedulerStruct(line, ref sch);
                        // A line counts only when it names a backup set, a user and a day. With
                        // three lines where only the second has all three, scheduled becomes true
                        // on that line, and |= keeps it true.
                        scheduled |= !string.IsNullOrEmpty(sch.BackupsetName) && !string.IsNullOrEmpty(sch.username) && !string.IsNullOrEmpty(sch.ScheduledForDay);
                    }
                }
                // ScheduleEmpty is the inverse: "1" when no line qualified, "0" otherwise.
                AddToIniParams("ScheduleEmpty", scheduled ? "0" : "1");
                // Without a user name no schedule times are requested; the replies aren't awaited
                // here.
                if (!string.IsNullOrEmpty(sUserName))
                {
                    TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.CHECKSCHTIME, sUserName));
                    TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.CHECKINTERACTIVETIME, sUserName));
                }
                // Called last, so the icon reflects both flags written above.
                UpdateTrayIcon();
            }
            catch (Exception ex)
            {
                // A failure leaves the keys already written in place; nothing is rolled back.
                objUtil.Write_Trace("Error in LoadIniDetails, Reason: " + ex.Message);
            }
        }

        /// <summary>The disabled icon shows while every scheduler is off or nothing is scheduled.</summary>
        private void UpdateTrayIcon()
        {
            // A missing key counts as not set, so before LoadIniDetails has run the enabled icon
            // shows.
            bool disabled = (IniParams.ContainsKey("ScheduleEmpty") && IniParams["ScheduleEmpty"] == "1") || (IniParams.ContainsKey("DisableAllSchdulers") && IniParams["DisableAllSchdulers"] == "1");
            // Icons loaded into the fields take precedence; the embedded resources are the
            // fallback.
            Icon icon = disabled ? (trayIcon_dis ?? Resources.tray_icon_dis) : (trayIcon ?? Resources.tray_icon);
            // While quotatimer runs it drives the icon, so this leaves the icon alone;
            // RefreshQuota stops that timer before calling here.
            if (icon != null && !quotatimer.Enabled)
                notifyIconTray.Icon = icon;
        }

        /// <summary>
        /// A progress message is "&lt;progress type&gt;::&lt;item .../&gt;" (or "stop"). A running job
        /// marks SCHJOBSTARTED and feeds the progress window; a summary (BACKUP_SUMMARY) keeps the
        /// counts for the notification shown when the job ends.
        /// </summary>
        private void ProgressRecieved(ProgressResponse response)
        {
            try
            {
                // With no "::" the array has one element and strData is empty. A non-numeric type
                // makes int.Parse throw, and the catch drops the message.
                string[] result = response.Contents.Split(new string[] { "::" }, StringSplitOptions.None);
                optype = int.Parse(result[0]);
                string strData = result.Length > 1 ? result[1] : string.Empty;
                // Interactive requests and responses only mark InteractiveRunning; they never
                // touch the scheduled-job state or the progress window.
                if (response.OpType == OpType.Request || response.OpType == OpType.Response)
                {
                    AddToIniParams("InteractiveRunning", "1");
                    return;
                }
                // Case and surrounding spaces are ignored, so " Stop " also ends the job.
                if (strData.Trim().ToLowerInvariant() == "stop")
                {
                    AddToIniParams("SCHJOBSTARTED", "0");
                    lorsaRelToolTipText = string.Empty;
                    // Calling the tick directly shows a pending summary at once instead of waiting
                    // for the timer. SCHJOBSTARTED was cleared just before, so the tick's running
                    // check passes.
                    Invoke(new MethodInvoker(() => { frmProgress.ResetTimer(); frmProgress.Hide(); timer_NotificMsg_Tick(this, EventArgs.Empty); }));
                    return;
                }
                // A null user name becomes empty so the Length checks below can't throw.
                AttributeDetails attribs = new AttributeDetails { fUserName = response.UserName ?? string.Empty };
                new Parser().XMLParser(strData, ref attribs, optype);
                // A summary clears SCHJOBSTARTED but leaves lastProgress and the window alone; the
                // notification waits for the stop record or the next tick.
                if (optype == (int)IDComponent.TCP.ProgressType.BACKUP_SUMMARY)
                {
                    // A summary has the counts of the whole run in its item, named as in the session
                    // record of a finished operation (total, transferred, skipped, failed).
                    nSummaryTotal = ToLong(strData, "total");
                    // For an item with total="10" transferred="7" skipped="2" failed="1", the
                    // fields get total 10, backed up 7, synced 2 and failed 1.
                    nSummarySynced = ToLong(strData, "skipped");
                    nSummaryFailed = ToLong(strData, "failed");
                    nSummaryBackedUp = ToLong(strData, "transferred");
                    sSummaryUser = attribs.fUserName;
                    bSummaryPending = true;
                    AddToIniParams("SCHJOBSTARTED", "0");
                    return;
                }
                // Any other progress type means a scheduled job is running.
                AddToIniParams("SCHJOBSTARTED", "1");
                // Each user is recorded once, and an empty user is never added.
                if (!UserList.Contains(attribs.fUserName) && attribs.fUserName.Length > 0)
                    UserList.Add(attribs.fUserName);
                lastProgress = attribs;
                // The tooltip prefers the file name and falls back to the description.
                lorsaRelToolTipText = attribs.fName.Length > 0 ? attribs.fName : attribs.fDesc;
                // Controls are touched only through Invoke. attribs is a new object for each
                // message, so the closure sees this message's values.
                Invoke(new MethodInvoker(() =>
                {
                    frmProgress.UserName = attribs.fUserName;
                    frmProgress.UpdateProgressBar(attribs, optype);
                }));
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in ProgressRecieved, Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Any failure (bad XML, a missing attribute, a non-numeric or out-of-range value) yields
        /// 0, so a damaged summary reports zero counts instead of throwing.
        /// </summary>
        private static long ToLong(string item, string attribute)
        {
            try
            {
                // The explicit string conversion gives null for a missing attribute, which the
                // next line turns into 0.
                string value = (string)System.Xml.Linq.XElement.Parse(item).Attribute(attribute);
                return string.IsNullOrEmpty(value) ? 0 : long.Parse(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>Commands the service sends the tray.</summary>
        private void RemoteLoadMethod(TCPCommand command)
        {
            try
            {
                // Commands not listed here are ignored.
                switch (command.Command)
                {
                    case Commands.TestServerActive:
                        // A reply to a liveness probe removes its pending entry, keyed by the
                        // command's contents.
                        serveractivecalls.Remove(command.Contents);
                        break;
                    case Commands.SCHEDULER_DEACTIVATION:
                    case Commands.S_C_ENBL_DSBL_SCHDLRS:
                    case Commands.UPDATE_ENABLE_DISABLEALL_SCH:
                        // Three commands carry the same switch. Only "1" disables the schedulers;
                        // anything else enables them.
                        AddToIniParams("DisableAllSchdulers", command.Contents == "1" ? "1" : "0");
                        Invoke(new MethodInvoker(UpdateTrayIcon));
                        break;
                    case Commands.UPDATE_SCH_PAUSESTATUS:
                        // The pause status is cached exactly as sent, so readers compare it
                        // against "1".
                        AddToIniParams("PauseStatus", command.Contents);
                        frmProgress.SetRestPauseStatus(command.Contents == "1");
                        break;
                    case Commands.SCHEDULE_NOTIFICATION:
                        AddToIniParams("ScheduleEmpty", command.Contents);
                        Invoke(new MethodInvoker(UpdateTrayIcon));
                        break;
                    case Commands.ChangeApplicationLanuage:
                        Invoke(new MethodInvoker(() => ChangeApplicationLanguage(command.Contents, true)));
                        break;
                    case Commands.LOAD_USER_DETAILS:
                        // The user name is read again before LoadIniDetails so that the
                        // schedule-time requests go out for the current user.
                        objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                        Invoke(new MethodInvoker(LoadIniDetails));
                        break;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in RemoteLoadMethod, Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Counts of the last finished job and the current activity: the running job's file, else
        /// the next scheduled run. bLoginIDMissMatch: the summary belongs to another user than the
        /// one logged into the app.
        /// </summary>
        private void BackupNotification(bool bStatus, out long lBytesTransferred, out long lFilesTransfered, out long lFilesTotal, out long lBytesTotal, out string sActivity, out bool bLoginIDMissMatch)
        {
            // Byte counts stay zero unless a job runs; file counts come from the last summary
            // either way.
            lBytesTransferred = 0;
            lBytesTotal = 0;
            lFilesTransfered = nSummaryBackedUp;
            lFilesTotal = nSummaryTotal;
            string user = string.Empty;
            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref user);
            // The comparison is case-insensitive against the trimmed profile name. With no summary
            // yet the user is empty, which never counts as a mismatch.
            bLoginIDMissMatch = sSummaryUser.Length > 0 && !string.Equals(sSummaryUser, user.Trim(), StringComparison.OrdinalIgnoreCase);
            if (CheckforSchduleBackupStatus())
            {
                // TryParse leaves zero when the converted text isn't a number.
                long.TryParse(Util.ConvertToType("int64", lastProgress.fCumSize), out lBytesTransferred);
                long.TryParse(Util.ConvertToType("int64", lastProgress.fTottrfrate), out lBytesTotal);
                // For fDesc "Uploading", fName "a.doc" and fTotpercentage "40" the activity reads
                // "Uploading a.doc (40%)"; an empty part drops out with its separator.
                sActivity = lastProgress.fDesc + (lastProgress.fName.Length > 0 ? " " + lastProgress.fName : "") + (lastProgress.fTotpercentage.Length > 0 ? " (" + lastProgress.fTotpercentage + "%)" : "");
            }
            else
            {
                // With bStatus false and no job running, the activity is empty.
                sActivity = bStatus ? GetNextImmediateSchedulerData(user.Trim()) : string.Empty;
            }
        }

        private bool CheckforSchduleBackupStatus()
        {
            return IniParams.ContainsKey("SCHJOBSTARTED") && IniParams["SCHJOBSTARTED"] == "1";
        }

        /// <summary>True when the user's used space (USPACEBYTES) has reached the quota (TQUOTA).</summary>
        private bool CheckforQuotaExceed(string strUserName)
        {
            string used = string.Empty, total = string.Empty;
            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + strUserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref used);
            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + strUserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref total);
            long lUsed, lTotal;
            // Both values must parse and the quota must be positive. For example, used 5000
            // against a quota of 5000 counts as exceeded, while a quota of 0 or an unreadable
            // value never does.
            return long.TryParse(used.Trim(), out lUsed) && long.TryParse(total.Trim(), out lTotal) && lTotal > 0 && lUsed >= lTotal;
        }

        /// <summary>IsShowUpgrade for another user than the logged-in one; bShowControls is unused by the profile read.</summary>
        private bool IsShowUpgrade(string strUserName, bool bShowControls)
        {
            string plan = string.Empty;
            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + strUserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref plan);
            // Either an unpaid plan or a full quota offers the upgrade.
            return plan.Trim().ToLowerInvariant() == "unpaid" || CheckforQuotaExceed(strUserName);
        }
        #endregion

        #region Proxy panel
        /// <summary>
        /// Saves the proxy panel: no proxy, auto (system proxy) or manual (server, port and optional
        /// user and password). A manual proxy needs a server and a port from 1 to 65535; otherwise
        /// nothing is saved and the panel stays open.
        /// </summary>
        private void btnProxyOk_Click(object sender, EventArgs e)
        {
            try
            {
                int port;
                // Only a manual proxy is validated: a port of "8080" passes, while "0", "70000" or
                // "abc" fail.
                if (rbManual.Checked && (txtProxyServer.Text.Trim() == "" || !int.TryParse(txtProxyPort.Text.Trim(), out port) || port < 1 || port > 65535))
                {
                    MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_INVALID_PROXY"), "", MessageBoxFormButtons.OK);
                    txtProxyPort.Focus();
                    return;
                }
                string type = rbManual.Checked ? "Manual" : (rbAuto.Checked ? "Auto" : "NoProxy");
                // Credentials are kept only when a proxy is used, authentication is ticked and a
                // user name is given.
                bool auth = !rbNoProxy.Checked && chkProxyAuthenticate.Checked && txtProxyUsername.Text.Trim() != "";
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyType", type);
                // Server and port are written empty for no proxy, so earlier values don't remain
                // after switching to it.
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyName", rbNoProxy.Checked ? "" : txtProxyServer.Text.Trim());
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyPort", rbNoProxy.Checked ? "" : txtProxyPort.Text.Trim());
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyUser", auth ? txtProxyUsername.Text.Trim() : "");
                // The password is written encrypted to its own UTF-8 file, which is emptied when
                // no credentials are kept.
                objUtil.WriteintoUTF8file(LOCALPATH + IBCOMMON + "\\", "ibpwtemptxt", auth ? Util.EncryptPwd(txtProxyPassword.Text) : "", true);
                // The sync configuration gets the same choice right after the profile.
                SaveProxyDetailsForSync();
                notifyIconTray.Visible = true;
                Hide();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in Preferences.btnProxyOk_Click: " + ex.Message);
            }
        }

        /// <summary>Copies the panel's proxy into the sync configuration, which the sync web calls read.</summary>
        private void SaveProxyDetailsForSync()
        {
            // Nothing is written until InitializeSync has set the path.
            if (string.IsNullOrEmpty(strSyncConfigFile))
                return;
            ConfigurationValue type = rbManual.Checked ? ConfigurationValue.Manual : (rbAuto.Checked ? ConfigurationValue.AutoDetect : ConfigurationValue.NoProxy);
            // Server and port are copied as typed for every proxy type; only the credential fields
            // depend on auth.
            bool auth = chkProxyAuthenticate.Checked && txtProxyUsername.Text.Trim() != "";
            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFile, ConfigurationKey.ProxySettings, type.ToString());
            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFile, ConfigurationKey.ProxyServer, txtProxyServer.Text.Trim());
            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFile, ConfigurationKey.ProxyPort, txtProxyPort.Text.Trim());
            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFile, ConfigurationKey.ProxyrequiresPassword, auth ? "True" : "False");
            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFile, ConfigurationKey.UserIdforProxy, auth ? txtProxyUsername.Text.Trim() : "");
            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFile, ConfigurationKey.PasswordforProxy, auth ? txtProxyPassword.Text : "");
        }

        private void chkProxyAuthenticate_Click(object sender, EventArgs e)
        {
            // Unticking clears both credential boxes, so an OK afterwards saves no credentials.
            bool on = chkProxyAuthenticate.Checked;
            lblProxyUsername.Enabled = lblProxyPassword.Enabled = txtProxyUsername.Enabled = txtProxyPassword.Enabled = on;
            if (!on)
            {
                txtProxyUsername.Text = string.Empty;
                txtProxyPassword.Text = string.Empty;
            }
            ProxyFieldsChanged();
        }

        private void txtProxyServer_TextChanged(object sender, EventArgs e) { ProxyFieldsChanged(); }
        private void txtProxyPort_TextChanged(object sender, EventArgs e) { ProxyFieldsChanged(); }
        private void txtProxyUsername_TextChanged(object sender, EventArgs e) { ProxyFieldsChanged(); }
        private void txtProxyPassword_TextChanged(object sender, EventArgs e) { ProxyFieldsChanged(); }

        /// <summary>OK is offered once a manual proxy has server and port (and a user when authenticating).</summary>
        private void ProxyFieldsChanged()
        {
            // Manual with server "p" and an empty port disables OK, while any non-manual choice
            // enables it. The port range is checked on click, not here.
            btnProxyOk.Enabled = !rbManual.Checked || (txtProxyServer.Text.Trim() != "" && txtProxyPort.Text.Trim() != ""
                && (!chkProxyAuthenticate.Checked || txtProxyUsername.Text.Trim() != ""));
        }
        #endregion

        #region Form and menu events
        private void Preferences_Load(object sender, EventArgs e)
        {
            // LoadPreferences reads sUserName before RefreshQuota, which returns early while the
            // name is empty.
            BindLanguages();
            LoadPreferences();
            LoadProxyDetails();
            RefreshQuota();
            // The timers start only after the form's data is loaded.
            timer_ReadSchData.Start();
            timer_NotificMsg.Start();
        }

        private void Preferences_Shown(object sender, EventArgs e)
        {
            // A launch option starting with "min", or exactly "senderr", keeps the form hidden
            // once shown.
            if (m_Options.Trim().ToLowerInvariant() == "mininstall" || m_Options.Trim().ToLowerInvariant().StartsWith("min") || m_Options == "senderr")
                Hide();
        }

        /// <summary>Fills the header: the user name, the version and the upgrade offer.</summary>
        private void LoadPreferences()
        {
            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
            // Trimmed so the label, the profile paths and the comparisons use the bare name.
            sUserName = sUserName.Trim();
            lblAppUsername.Text = sUserName;
            lbl_Version_Pref.Text = "Version " + Util.GetAppVersion();
            IsShowUpgrade();
            AlignCommonControls();
        }

        private void Preferences_MouseMove(object sender, MouseEventArgs e) { Cursor = Cursors.Default; }
        private void Panel_MouseMove(object sender, MouseEventArgs e) { Cursor = Cursors.Default; }
        private void lblChangePswd_MouseMove(object sender, MouseEventArgs e) { Cursor = Cursors.Hand; }

        /// <summary>The form has no caption bar: dragging its header moves it.</summary>
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // Positions are in screen coordinates, so the offset stays correct while the form
            // moves under the cursor.
            Point start = Cursor.Position, origin = Location;
            Control source = (Control)sender;
            MouseEventHandler move = null;
            // The variable is declared before the lambda so that the MouseUp handler can
            // unsubscribe this same delegate.
            move = (s, a) => Location = new Point(origin.X + Cursor.Position.X - start.X, origin.Y + Cursor.Position.Y - start.Y);
            source.MouseMove += move;
            // Releasing the button detaches the move handler and ends the drag.
            source.MouseUp += (s, a) => source.MouseMove -= move;
        }

        private void lbl_BlueStrip_Paint(object sender, PaintEventArgs e) { PaintBorder((Control)sender, e, Color.FromArgb(28, 161, 217)); }
        private void lbl_TabControlPatch_Paint(object sender, PaintEventArgs e) { PaintBorder((Control)sender, e, SystemColors.ControlLight); }
        private void panelNetwork_Paint(object sender, PaintEventArgs e) { PaintBorder((Control)sender, e, SystemColors.ControlDark); }

        private static void PaintBorder(Control control, PaintEventArgs e, Color color)
        {
            // Width − 1 and Height − 1 keep the right and bottom edges inside the control.
            using (Pen pen = new Pen(color))
                e.Graphics.DrawRectangle(pen, 0, 0, control.Width - 1, control.Height - 1);
        }

        private void btnUpgrade_Click(object sender, EventArgs e) { mnuUpgradeAccount_Click(sender, e); }
        private void btnUpgrade_MouseHover(object sender, EventArgs e) { toolTip1.SetToolTip(btnUpgrade, ToolTips.GetLocalizationString("TT_UPGRADEHIGHSTORAGE")); }
        private void btnCheckUpdate_Click(object sender, EventArgs e) { CheckForUpdates(); }
        private void btnCheckUpdate_MouseHover(object sender, EventArgs e) { toolTip1.SetToolTip(btnCheckUpdate, ToolTips.GetLocalizationString("TT_CHECK_FOR_LATEST_VER")); }

        private void pictHelp_Click(object sender, EventArgs e) { mnuHelp_Click(sender, e); }
        private void pictHelp_MouseDown_1(object sender, MouseEventArgs e) { Cursor = Cursors.Hand; }
        private void pictHelp_MouseUp_1(object sender, MouseEventArgs e) { Cursor = Cursors.Default; }
        private void pictHelp_MouseHover_1(object sender, EventArgs e) { Cursor = Cursors.Hand; toolTips.SetToolTip(pictHelp, ToolTips.GetLocalizationString("MSG_ONLINE_HELP")); }
        private void pictHelp_MouseLeave_1(object sender, EventArgs e) { Cursor = Cursors.Default; }

        private void mnuHelp_Click(object sender, EventArgs e)
        {
            Util.OpenHelpUrl(Util.HelpURL);
        }

        private void mnuReferral_Click(object sender, EventArgs e)
        {
            // Only a logged-in user gets the referral link; otherwise the click does nothing.
            if (CheckforAppLogin())
                CallBriveDorWebLinks("referral", sUserName);
        }

        private void mnuViewLogs_Click(object sender, EventArgs e)
        {
            frmViewLogs.UserName = sUserName;
            frmViewLogs.Show();
            frmViewLogs.BringToFront();
        }

        private void mnu_ViewProgress_Click(object sender, EventArgs e) { ShowSchProgress(); }

        /// <summary>Before the menu opens, its items follow the cached state of the service.</summary>
        private void mnuTray_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool disabled = IniParams.ContainsKey("DisableAllSchdulers") && IniParams["DisableAllSchdulers"] == "1";
            // The item offers the opposite of the current state: enable when all schedulers are
            // off, disable otherwise.
            mnuDisableBackupSch.Text = LocalizationUtility.GetLocalizedMessage(disabled ? "MSG_ENBLE_JOBS" : "MSG_DISABLE_JOBS");
            mnuDisableBackupSch.Image = (Image)resourceManager.GetObject(ResourceDictionary.Resources.GetResource(disabled ? "IMG_TRAYMNU_ENABLE" : "IMG_TRAYMNU_DISABLE"));
            bool running = CheckforSchduleBackupStatus();
            // View progress, pause and stop are usable only while SCHJOBSTARTED is "1".
            mnu_ViewProgress.Enabled = mnu_ViewProgress_1.Enabled = running;
            mnuPauseBackup.Enabled = mnuStopSchBackup.Enabled = running;
            bool paused = IniParams.ContainsKey("PauseStatus") && IniParams["PauseStatus"] == "1";
            mnuPauseBackup.Text = LocalizationUtility.GetLocalizedMessage(paused ? "MSG_RESUME" : "MSG_PAUSE");
        }

        /// <summary>Pauses or resumes the running scheduled job through the service.</summary>
        private void mnuPauseBackup_Click(object sender, EventArgs e)
        {
            // Toggles the state: "1" becomes "0", and anything else, a missing key included,
            // becomes "1".
            string pause = IniParams.ContainsKey("PauseStatus") && IniParams["PauseStatus"] == "1" ? "0" : "1";
            // The new state is saved to the profile and cached, then sent twice: as an update not
            // tied to a profile and as a per-user pause command.
            objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", pause);
            AddToIniParams("PauseStatus", pause);
            TCPCommand command = new TCPCommand(Commands.UPDATE_SCH_PAUSESTATUS, pause) { IsProfileSpecific = false };
            TCPClientWrapper.Instance.SendMessage(command);
            TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseSchedulerBackup, sUserName, pause));
            frmProgress.SetRestPauseStatus(pause == "1");
        }

        private void frmProgress_SyncPauseUpdated()
        {
            // Sends the sync pause of the user shown in the progress window, "1" meaning paused.
            TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PC_Sync_Pause, frmProgress.UserName, frmProgress.PauseSync ? "1" : "0"));
        }

        private void notifyIconTray_BalloonTipClicked(object sender, EventArgs e)
        {
            // Clicking a balloon dismisses it; progress opens only if a job still runs.
            bBallonVisible = false;
            if (CheckforSchduleBackupStatus())
                ShowSchProgress();
        }

        private void notifyIconTray_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a left double-click launches; other buttons are ignored.
            if (e.Button == MouseButtons.Left)
                LaunchBriveDor();
        }

        /// <summary>The icon's tooltip: the running job's file, else the product name (at most 63 characters).</summary>
        private void notifyIconTray_MouseMove(object sender, MouseEventArgs e)
        {
            string text = string.IsNullOrEmpty(lorsaRelToolTipText) ? Util.ProductName : lorsaRelToolTipText;
            // NotifyIcon.Text rejects longer text, so a 70-character file name is cut to its first
            // 63 characters.
            notifyIconTray.Text = text.Length > 63 ? text.Substring(0, 63) : text;
        }

        /// <summary>Shows the progress of the user picked in the menu (displayusername).</summary>
        private void notifyIconTray_Progress(bool bShow)
        {
            // An empty selection keeps the user the window already shows.
            if (!string.IsNullOrEmpty(displayusername))
                frmProgress.UserName = displayusername;
            if (bShow)
                ShowSchProgress();
        }

        private void ShowSchProgress()
        {
            frmProgress.SetTitle(LocalizationUtility.GetLocalizationString("MSG_SCHBKP"), optype);
            frmProgress.Show();
            frmProgress.BringToFront();
        }

        /// <summary>On the job's end record ("stop") and every tick: when a job has just ended, refreshes the quota and shows its summary.</summary>
        private void timer_NotificMsg_Tick(object sender, EventArgs e)
        {
            // Nothing happens while a job still runs or when no summary is waiting.
            if (!bSummaryPending || CheckforSchduleBackupStatus())
                return;
            // Cleared before any work, so a failure below never repeats the notification.
            bSummaryPending = false;
            if (frmProgress.Visible)
                frmProgress.Hide();
            RefreshQuota();
            // The next run is looked up for the summary's user, not the logged-in one.
            string next = GetNextImmediateSchedulerData(sSummaryUser);
            if (bShowDesktopNotification)
                ShowBackupNotificationScreen(ref frmNotifyBackupStatus, sSummaryUser, nSummaryTotal, nSummarySynced, nSummaryFailed, nSummaryBackedUp, next, LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"), false);
        }

        /// <summary>
        /// The logged-in user's quota through the engine (written to the profile as USPACEBYTES);
        /// while it is full the tray icon flashes (quotatimer), else the icon follows the schedulers.
        /// </summary>
        private void RefreshQuota()
        {
            if (string.IsNullOrEmpty(sUserName))
                return;
            // The engine call comes first so the profile holds a fresh USPACEBYTES for the check.
            new Forms.EVSGetTrayQuota(sUserName, LOCALPATH, FILEPATHNAME).cont_GetQuota(true);
            if (CheckforQuotaExceed(sUserName))
            {
                quotatimer.Start();
            }
            else
            {
                quotatimer.Stop();
                // Stopping the timer ends the flash, and the icon goes back to following the
                // schedulers.
                bOverQuotaIcon = false;
                UpdateTrayIcon();
            }
        }

        private void timer_ReadSchData_Tick(object sender, EventArgs e)
        {
            // The next schedule is refreshed on every tick, but the tooltip only while no job
            // runs, because a running job supplies its own text.
            strNextTrfValue = GetNextImmediateSchedulerData(sUserName);
            if (!CheckforSchduleBackupStatus())
                lorsaRelToolTipText = string.IsNullOrEmpty(strNextTrfValue) ? GetSchedulejobStatus() : strNextTrfValue;
        }
        #endregion

        #region Helpers
        /// <summary>The sync settings live in the common sync configuration file.</summary>
        private void InitializeSync()
        {
            // Until this runs, SaveProxyDetailsForSync writes nothing.
            strSyncConfigFile = PathEngine.GetCommonConfigFullFilePath();
        }

        /// <summary>The service's updater checks for a newer version (update server stand-in in runs).</summary>
        private void CheckForUpdates()
        {
            // The service receives the request; this call only sends it.
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.updateManager, "CHECK"));
        }

        /// <summary>Starts the main application, or brings its window forward when it runs.</summary>
        private void LaunchBriveDor()
        {
            // The title is the product constant followed by "®"; the lookup covers only this
            // process's open forms.
            int hWnd = FindWindow(null, ELMERAIDRIVE + "®");
            // A window is raised only when it is found and the executable also runs; otherwise a
            // new instance is started if the file exists.
            if (hWnd != 0 && Util.IsExeRunning(BRIVEDOR_GUI_EXE_NAME, false))
            {
                ShowWindow(hWnd, 1);
                SetForegroundWindow(hWnd);
            }
            else if (File.Exists(FILEPATHNAME + BRIVEDOR_GUI_EXE_NAME))
            {
                // IsSettingsCall adds the "settings" argument.
                Process.Start(FILEPATHNAME + BRIVEDOR_GUI_EXE_NAME, IsSettingsCall ? "settings" : string.Empty);
            }
        }

        /// <summary>An operation on the account needs the user logged into the app; else the user is told so.</summary>
        private bool ProceedWithOperation()
        {
            if (CheckforAppLogin())
                return true;
            MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_LOGIN_TO_CONTINUE"), "", MessageBoxFormButtons.OK);
            return false;
        }

        /// <summary>The shell (notification area) must run for the tray icon to show: it is started when absent.</summary>
        private void CheckandRestartExplorer(string strUserName)
        {
            // Starts the shell only where the path separator is a backslash and no explorer.exe
            // process runs.
            if (Path.DirectorySeparatorChar == '\\' && !Util.IsExeRunning("explorer.exe", false))
                Process.Start("explorer.exe");
        }

        private void AlignCtrlDefault()
        {
            // The proxy panel sits directly under the title panel, and its OK button keeps a
            // 10-pixel right margin.
            panelNetwork.Location = new Point(0, pnl_Title.Bottom);
            btnProxyOk.Left = panelNetwork.Right - btnProxyOk.Width - 10;
        }

        private void AlignControlsByApplication()
        {
            // The sync menu item and its separator show only when IDRIVEAPPLICATION is 1.
            mnuBriveDorSync.Visible = IDRIVEAPPLICATION == 1;
            toolStripSeparator3.Visible = IDRIVEAPPLICATION == 1;
        }

        private void AlignCommonControls()
        {
            // Centers the proxy title within the title panel.
            lblTitleProxySettings.Left = (pnl_Title.Width - lblTitleProxySettings.Width) / 2;
            // The change-password link follows the user name with a 10-pixel gap, so it moves as
            // the name's width changes.
            lblChangePswd.Left = lblAppUsername.Right + 10;
        }

        /// <summary>Releases what the form holds on the system before it exits.</summary>
        private void pUnHook()
        {
            // Stops every timer and the watcher's events, then removes the icon from the
            // notification area.
            timer_NotificMsg.Stop();
            timer_ReadSchData.Stop();
            quotatimer.Stop();
            servicetestertimer.Stop();
            if (fw_CDPBkpset != null)
                fw_CDPBkpset.EnableRaisingEvents = false;
            notifyIconTray.Visible = false;
        }
        #endregion

        #region Windows of this process
        /// <summary>Handle of an open window of this process with that title, else 0.</summary>
        private static int FindWindow(string lpClassName, string lpWindowName)
        {
            // Only forms of this application are searched, matched by exact title.
            foreach (Form form in Application.OpenForms)
            {
                if (form.Text == lpWindowName)
                    return (int)form.Handle;
            }
            return 0;
        }

        /// <summary>nCmdShow 1 (normal) and 5 (show) show the window, 0 hides it.</summary>
        private static void ShowWindow(int hWnd, int nCmdShow)
        {
            // A handle that doesn't belong to a form of this process is ignored.
            Form form = Control.FromHandle((IntPtr)hWnd) as Form;
            if (form == null)
                return;
            if (nCmdShow == 0)
                form.Hide();
            else
            {
                // A minimized form is restored before showing, so nCmdShow 1 and 5 both bring it
                // back to normal size.
                if (form.WindowState == FormWindowState.Minimized)
                    form.WindowState = FormWindowState.Normal;
                form.Show();
            }
        }

        private static void SetForegroundWindow(int hWnd)
        {
            Form form = Control.FromHandle((IntPtr)hWnd) as Form;
            // Activate brings the form to the front only if the handle resolves to a form.
            if (form != null)
                form.Activate();
        }
        #endregion
    }
}
