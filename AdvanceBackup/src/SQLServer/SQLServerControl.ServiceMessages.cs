/*
 * Turns messages from the backup service into updates of the SQL Server backup and restore screen.
 * Instance_MessageReceived first moves itself onto the UI thread, then branches on the message
 * type. Progress messages go through CheckProperRadioButton and UpdateSQLProgress, results
 * re-enable controls, advance-backup replies fill the database list and restore fields, and busy
 * and pause commands change the cursor and pause state. Pause state lives in the bPauseBackup
 * field, in two INI keys read and written through util, and in the pause icon, which
 * pic_PauseResume_Click and PauseResumeClicked keep in step. Elapsed time is StartMillisecond,
 * seeded from the service's reported time, plus a stopwatch that runs only while not paused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UserControls.Utility;
using IDComponent.Utility;
using IDComponent.TCP;
using System.Security;
using System.IO;
using System.Xml.XPath;
using System.Data.SqlClient;

namespace AdvanceBackup.SQLServer
{
    public partial class SQLServerControl : UserControl
    {
        #region Private Methods

        #region MessageReceived Methods

        /// <summary>
        /// Entry point for every TCPMessage. The type checks below are separate if statements, so a
        /// message passes through each block whose type it matches, unless a return inside an
        /// earlier block ends the handler first. Any exception outside the inner try is written to
        /// the trace and dropped.
        /// </summary>
        private void Instance_MessageReceived(object sender, IDComponent.TCP.TCPMessage message)
        {
            try
            {

                // Messages may arrive on a non-UI thread. Invoke re-enters this same handler on
                // the control's thread with the same two arguments and blocks the sender until it
                // has run, so all control access below happens on the UI thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new SQLLogin.ParameterizedMethodInvoker(Instance_MessageReceived), new object[2] { sender, message });
                }
                else
                {
                    //Backup progress response
                    if (message is ProgressResponse)
                    {
                        try
                        {
                            // Raised with status "0" whenever a progress message arrives, before
                            // its contents are checked at all.
                            if (StopServicePolling != null)
                            {
                                StopServicePolling(this, new Util.StatusEventArgs("0"));
                            }
                            string strlocalbkpencval = string.Empty;
                            ProgressResponse response = message as ProgressResponse;
                            //Disk Online Backup Job Errored.So reset the Backup button
                            if (response.sCalledFrom.Equals("SQLBackupFailed"))
                            {
                                // A failed job hides the progress panel and re-enables the
                                // controls. It also clears the radio-button flag so the next
                                // backup detects its type again. The return ends the whole
                                // handler, not just this block.
                                pnlProgress.Hide();
                                bProgresRadioButtonSet = false;
                                EnableDisableCtrl(true);
                                return;
                            }
                            string strMsgArr = response.Contents;
                            // Contents is a '::'-separated record: element 0 names a ProgressType
                            // value and element 1 carries the progress payload passed on below.
                            // Without a separator there is no element 1, so the later arr[1] read
                            // throws and the catch below traces it.
                            string[] arr = strMsgArr.Split(new string[] { "::" }, StringSplitOptions.None);
                            //Check if the msg arr length is greater than zero, else log entry and return.
                            if (arr.Length == 0)
                            {
                                util.Write_Trace("ERROR: SQLServerControl-Instance_MessageReceived()-Array empty. Contents value:" + strMsgArr);
                                return;
                            }
                            // Enum.Parse throws for a name that is not a ProgressType member, and
                            // that exception lands in the catch below and is traced.
                            ProgressType progresstype = (ProgressType)Enum.Parse(typeof(ProgressType), arr[0]);
                            // Only SQL-related progress continues: a PrecopySQL type, or a
                            // disk-image type whose Contents mentions the SQL backup set marker or
                            // the SQL progress message key. Every other progress message is
                            // ignored here.
                            if (progresstype == ProgressType.PrecopySQL ||
                                (progresstype == ProgressType.IDDiskImageBkset && (((TCPMessage)response).Contents.Contains("IDSQLServerBkset") || ((TCPMessage)response).Contents.Contains("MSG_ADV_SQL_BKPPROG"))) ||
                                (progresstype == ProgressType.PrecopyDiskImage && (((TCPMessage)response).Contents.Contains("IDSQLServerBkset") || ((TCPMessage)response).Contents.Contains("MSG_ADV_SQL_BKPPROG"))))
                            {
                                // islocalprogress records whether this is a local pre-copy.
                                // pic_PauseResume_Click uses it to send PauseLocalBackup instead
                                // of PauseBackup.
                                if (progresstype == ProgressType.PrecopyDiskImage)
                                {
                                    islocalprogress = true;
                                }
                                else
                                {
                                    islocalprogress = false;
                                }
                                // True means UpdateSQLProgress shows the percentage as one half of
                                // a two-phase job. It is true for any set whose name does not end
                                // in "[local]", and for a local set only when SQLServerLocalEnc is
                                // "1". For example, "Daily [Local]" with encryption off gives
                                // false, so the bar shows the raw percentage.
                                bool m_blnisOnlineOrExpress = false;
                                strlocalbkpencval = string.Empty;
                                util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLCurrBackupSetName", ref strlocalbkpencval);
                                if (strlocalbkpencval.Trim().ToLowerInvariant().EndsWith("[local]"))
                                {
                                    string strsqllocalbkpencval = string.Empty;
                                    util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLServerLocalEnc", ref strsqllocalbkpencval);
                                    if (strsqllocalbkpencval.Trim() == "1")
                                    {
                                        m_blnisOnlineOrExpress = true;
                                    }
                                    else
                                    {
                                        m_blnisOnlineOrExpress = false;
                                    }
                                }
                                else
                                {
                                    m_blnisOnlineOrExpress = true;
                                }
                                // Backup progress is handled for the normal backup op. Scheduled
                                // backups are handled only when Contents mentions neither a disk
                                // image nor a system image backup. Restore progress goes to the
                                // branch below.
                                if (response.OpType == OpType.BkpBriveDor ||
                                    (response.OpType == OpType.BkpScheduled && !((TCPMessage)response).Contents.Contains("IDDiskImageBkset") &&
                                    !((TCPMessage)response).Contents.Contains("IDSystemImageBkset") && !((TCPMessage)response).Contents.Contains("Disk Image local backup is in progress")))
                                {
                                    // The radio buttons are matched to the running set once per
                                    // backup. The flag is cleared again when a backup fails or a
                                    // scheduled backup result arrives.
                                    if (!bProgresRadioButtonSet)
                                    {
                                        CheckProperRadioButton(strlocalbkpencval, response);
                                        bProgresRadioButtonSet = true;
                                    }
                                    string strpausebkp = "";
                                    string strpausebkpsch = "";
                                    // Pause can be recorded in either of two keys: the per-user
                                    // PAUSEBACKUP in the server INI or the shared PAUSEBACKUP_SCH.
                                    // pic_PauseResume_Click writes both, and either one set to "1"
                                    // puts the UI into paused state before progress is drawn.
                                    util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\" + ApplicationDetails.UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", ref strpausebkp);
                                    util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref strpausebkpsch);
                                    if (strpausebkp == "1" || strpausebkpsch == "1")
                                    {
                                        bPauseBackup = true;
                                        PauseResumeClicked(true);
                                    }
                                    // Passes on the payload, the two-phase flag, the operation
                                    // type and the set name. arr[1] exists only when Contents held
                                    // at least one '::' separator.
                                    UpdateSQLProgress(response, arr[1], m_blnisOnlineOrExpress, response.OpType, strlocalbkpencval);
                                }
                                else if (response.OpType == OpType.RestoreBrivedor)
                                {
                                    // For restore progress, arr[1] is parsed into a dump-file name
                                    // and a status. The list row whose text equals the dump name
                                    // gets the status in sub-item 3, the fourth column, which the
                                    // GetDMPDetails handler leaves empty when it adds the row.
                                    string strmsgarr = string.Empty;
                                    if (arr.Length >= 2)
                                    {
                                        strmsgarr = arr[1];
                                        if (!string.IsNullOrEmpty(strmsgarr))
                                        {
                                            SQLParserResponseRestore SQLParserRestorePercent = new SQLParserResponseRestore();
                                            SQLParserRestorePercent = ParseRestore(strmsgarr);
                                            string dmpfile = SQLParserRestorePercent.mDmpName;
                                            string percent = SQLParserRestorePercent.sStatus;
                                            if (!string.IsNullOrEmpty(dmpfile) && !string.IsNullOrEmpty(percent))
                                            {
                                                int index = lvwRstDatabases.m_ListViewControl.Items.Cast<ListViewItem>().Where(item => item.Text.Equals(dmpfile)).Select(item => lvwRstDatabases.m_ListViewControl.Items.IndexOf(item)).FirstOrDefault();
                                                lvwRstDatabases.m_ListViewControl.Items[index].SubItems[3].Text = percent;
                                            }
                                        }
                                    }
                                    // Called with the raw payload after the per-row update,
                                    // whether or not a dump name and status were found in it.
                                    UpdateSQLRestoreProgress(arr[1], "0");
                                }
                            }
                        }
                        catch (System.ObjectDisposedException) { }
                        catch (Exception ex)
                        {
                            // A disposed-control exception is ignored silently. Every other error
                            // is traced, but only when util exists.
                            if (util != null)
                            {
                                util.Write_Trace("Error on receiving SQL backup progress response " + ex.ToString());
                            }
                        }
                    }
                    if (message is BackupRestoreResult)
                    {
                        BackupRestoreResult response = message as BackupRestoreResult;
                        string CurrUserName = "";
                        // Any result clears the cached progress response that UpdateSQLProgress
                        // stores when a progress message is marked IsCached.
                        cachedresponse = null;
                        // AppProfileUser is the profile name stored in the shared INI. It is
                        // compared below with the current profile name, so only the matching
                        // profile reacts to a busy reply.
                        util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref CurrUserName);
                        
                        // Here OpType is a string rather than the enum, so it is compared with the
                        // enum member's name text.
                        if (response.OpType == OpType.BackupStatus.ToString())
                        {
                            // BKP_UNDERWAY reports that another backup is running. BACKUPTYPE in
                            // the responding user's server INI says which kind.
                            if (response.Errors == "BKP_UNDERWAY")
                            {
                                string strbkptype = "";
                                util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\" + response.UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "BACKUPTYPE", ref strbkptype);
                                // Acts only when the stored profile name equals the current
                                // profile name with special characters stripped. The response user
                                // must also equal this user, ignoring case, after the current user
                                // name is trimmed.
                                if ((CurrUserName == Util.StripSpecialChars(Util.GetCurrentProfilename())) && (string.Compare(response.UserName, ApplicationDetails.UserName.Trim(), true) == 0))
                                {
                                    if (strbkptype == "ONLINE_INT")
                                    {
                                        util.Write_Trace("Unable to proceed as the backup operation is underway");
                                    }
                                    else if (strbkptype == "CDP_UNDERWAY")
                                    {
                                        // For a CDP backup underway, "3" is written to the
                                        // schedule termination file in the app data path.
                                        util.WriteintoUTF8file(ApplicationDetails.AppDataPath, SCH_TERM_FILE, "3", true);
                                    }
                                    else if (((strbkptype == "LOCAL_INT") || (strbkptype == "LOCAL_SCH")) || (strbkptype == "ONLINE_SCH"))
                                    {
                                        // Local types and the scheduled online type only produce a
                                        // localized trace line. The first format argument names
                                        // the backup kind and the second the disk-image backup
                                        // text.
                                        string strlabel = string.Empty;
                                        if (strbkptype == "LOCAL_SCH" || strbkptype == "LOCAL_INT")
                                        {
                                            strlabel = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_BKP_IN_PRGRS_STOP_START"), LocalizationUtility.GetLocalizedMessage("BACKUPTYPE_LOCAL"), LocalizationUtility.GetLocalizedMessage("MSG_DSKIMAGE_BKP"));
                                        }
                                        else if (strbkptype == "ONLINE_SCH")
                                        {
                                            strlabel = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_BKP_IN_PRGRS_STOP_START"), LocalizationUtility.GetLocalizedMessage("BACKUPTYPE_ONLINE"), LocalizationUtility.GetLocalizedMessage("MSG_DSKIMAGE_BKP"));
                                        }
                                        util.Write_Trace(strlabel);
                                    }
                                }
                                // The schedule-now button is re-enabled for every busy reply,
                                // whether the profile matched or not, and the handler ends.
                                btnSqlBkpSchNow.Enabled = true;
                                return;
                            }
                        }
                        else if (string.Compare(response.OpType, "Backup", true) == 0)
                        {
                            // Completion of a scheduled backup resets the progress UI: the panel
                            // is hidden, controls are re-enabled, and the elapsed stopwatch and
                            // timer are stopped and cleared. The next backup therefore seeds its
                            // elapsed time afresh in UpdateSQLProgress.
                            if (response.IsSchedule)
                            {
                                pnlProgress.Visible = false;
                                bProgresRadioButtonSet = false;
                                EnableDisableCtrl(true);
                                backupElapsed_Stopwatch.Stop();
                                backupElapsed_Stopwatch.Reset();
                                backupElapsed_Timer.Stop();
                            }
                        }
                    }
                    if (message is AdvanceBackupResponse)
                    {
                        AdvanceBackupResponse response = message as AdvanceBackupResponse;
                        if (response.CommandType == AdvanceCommands.GetDatabaseList)
                        {
                            // The received flag is set before the success check, so a failed reply
                            // still counts as an answer having arrived.
                            bTcpRespRecvd = true;
                            // A failed reply ends the handler, which also skips the second
                            // AdvanceBackupResponse block below and its StopServicePolling call.
                            if (!response.IsSuccess)
                                return;
                            if (response.Response != null)
                            {
                                // The as cast gives null when Response is not a DatabaseDetail
                                // list. The empty check below then ends the handler.
                                List<IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail> list = response.Response as List<IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail>;
                                Databases = new List<IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail>();
                                Databases = list;

                                // SimpleDbList is replaced by whatever list the response carries,
                                // which may be null.
                                SimpleDbList = new List<string>();
                                SimpleDbList = response.SimpleDBList;
                            }

                            // Returning here also skips the second AdvanceBackupResponse block.
                            // With databases present, that block runs but no case in its switch
                            // matches GetDatabaseList.
                            if (Databases == null || Databases.Count <= 0)
                                return;
                        }
                    }

                    if (message is AdvanceBackupResponse)
                    {
                        // Raised for every AdvanceBackupResponse that gets this far, before its
                        // command type is examined.
                        if (StopServicePolling != null)
                        {
                            StopServicePolling(this, new Util.StatusEventArgs("0"));
                        }
                        AdvanceBackupResponse response = message as AdvanceBackupResponse;
                        AdvanceCommands command = response.CommandType;

                        switch (command)
                        {
                            case AdvanceCommands.GetDMPDetails:
                                // Each GetDMPDetails reply describes one dump file and appends one
                                // list row. The detail is also kept in dmpDetailsList in arrival
                                // order.
                                if (response.Response is IDComponent.AdvanceBackup.SQLUserDefinedTypes.DMPDetails)
                                {
                                    IDComponent.AdvanceBackup.SQLUserDefinedTypes.DMPDetails dmpdetails = (IDComponent.AdvanceBackup.SQLUserDefinedTypes.DMPDetails)response.Response;
                                    dmpDetailsList.Add(dmpdetails);
                                    if (!string.IsNullOrEmpty(dmpdetails.sDMPName))
                                    {
                                        // Keeps the text after the last backslash or slash, so
                                        // "D:\Bk\Sales.dmp" shows as "Sales.dmp". With neither
                                        // separator the whole name is kept, because LastIndexOfAny
                                        // returns -1 and the substring starts at 0.
                                        lblDMPFileName.Text = dmpdetails.sDMPName.Substring(dmpdetails.sDMPName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                                    }
                                    txtDataFileName.Text = dmpdetails.sDMPDataPath;
                                    txtLogFileName.Text = dmpdetails.sDMPLogPath;
                                    // The name must be at least two characters long, or Substring
                                    // throws and the outer catch traces the error.
                                    if (dmpdetails.sRstDataBaseName != null)
                                    {
                                        // The database name is assumed to be wrapped in one
                                        // delimiter on each side, which is stripped off.
                                        txtDatabaseName.Text = (dmpdetails.sRstDataBaseName).Substring(1, dmpdetails.sRstDataBaseName.Length - 2);
                                    }
                                    if (dmpdetails.sRstDataPath != null)
                                    {
                                        // Cuts the file name off the restore data path, leaving
                                        // its folder: "E:\Data\Sales.mdf" gives "E:\Data". A file
                                        // at a drive root gives "E:", length 2, so a backslash is
                                        // appended to make "E:\" before the existence check. A
                                        // folder that does not exist leaves the field blank.
                                        string BackupFileName = (dmpdetails.sRstDataPath).Substring(0, dmpdetails.sRstDataPath.LastIndexOfAny(new[] { '\\', '/' }));
                                        if (BackupFileName.Trim().Length == 2)
                                            BackupFileName += "\\";
                                        if (Directory.Exists(BackupFileName))
                                        {
                                            txtRstDataFileName.Text = BackupFileName;
                                        }
                                        else
                                        {
                                            txtRstDataFileName.Text = string.Empty;
                                        }
                                    }
                                    if (dmpdetails.sRstLogPath != null)
                                    {
                                        // Same folder extraction and drive-root handling as above,
                                        // applied to the restore log path.
                                        string BackupFileName = (dmpdetails.sRstLogPath).Substring(0, dmpdetails.sRstLogPath.LastIndexOfAny(new[] { '\\', '/' }));
                                        if (BackupFileName.Trim().Length == 2)
                                            BackupFileName += "\\";
                                        if (Directory.Exists(BackupFileName))
                                        {
                                            txtRstLogFileName.Text = BackupFileName;
                                        }
                                        else
                                        {
                                            txtRstLogFileName.Text = string.Empty;
                                        }
                                    }
                                    // Counts the GetDMPDetails replies handled so far.
                                    nGlobalindex++;

                                    // Row layout: the text is the dump path, then size, last-write
                                    // time and an empty status column that restore progress fills
                                    // in. A dump file not found locally gets three empty
                                    // sub-items, so the column count stays the same.
                                    ListViewItem lstViewItem = new ListViewItem();
                                    lstViewItem.Text = dmpdetails.sDMPName;
                                    if (System.IO.File.Exists(dmpdetails.sDMPName)) //For displaying File Size, LastModified Date
                                    {
                                        System.IO.FileInfo fi = new System.IO.FileInfo(dmpdetails.sDMPName);
                                        string filesize = Util.FormatSize(Convert.ToInt64(fi.Length));
                                        string filemdate = System.IO.File.GetLastWriteTime(dmpdetails.sDMPName).ToString();
                                        lstViewItem.SubItems.Add(filesize);
                                        lstViewItem.SubItems.Add(filemdate);
                                        lstViewItem.SubItems.Add(string.Empty);
                                    }
                                    else
                                    {
                                        lstViewItem.SubItems.Add(string.Empty);
                                        lstViewItem.SubItems.Add(string.Empty);
                                        lstViewItem.SubItems.Add(string.Empty);
                                    }
                                    // Inserting at Count appends the row. The new last row is then
                                    // checked and the list focused, so each added dump starts out
                                    // selected.
                                    lvwRstDatabases.m_ListViewControl.Items.Insert(lvwRstDatabases.m_ListViewControl.Items.Count, lstViewItem);
                                    if (lvwRstDatabases.m_ListViewControl.Items.Count > 0)
                                    {
                                        lvwRstDatabases.m_ListViewControl.Items[lvwRstDatabases.m_ListViewControl.Items.Count - 1].Checked = true;
                                        lvwRstDatabases.m_ListViewControl.Focus();
                                    }
                                }
                                break;
                            case AdvanceCommands.ProductKeyValidation:
                                // A ProductKeyValidation reply finishes the restore flow by
                                // calling the worker-completed handler directly.
                                bgWorkerRestore_RunWorkerCompleted();
                                break;
                        }
                    }
                    else if (message is TCPCommand)
                    {
                        TCPCommand response = message as TCPCommand;
                        if (response != null)
                        {
                            // BusyIndicator with content "1" shows the wait cursor; any other
                            // content restores the default cursor.
                            if (response.Command == Commands.BusyIndicator)
                            {
                                if (response.Contents == "1")
                                {
                                    this.Cursor = Cursors.WaitCursor;
                                }
                                else
                                {
                                    this.Cursor = Cursors.Default;
                                }
                            }
                        }
                    }
                    else if (message is PauseCommand)
                    {
                        PauseCommand response = message as PauseCommand;
                        // Contents "0" means resume, and any other value means pause. Online types
                        // set bPauseBackup here, while local types pass a local value.
                        // PauseResumeClicked stores its argument in bPauseBackup as well, so both
                        // paths end with the field, icon and stopwatch updated.
                        switch (response.Pausetype)
                        {
                            case PauseType.PauseBackup:
                            case PauseType.PauseONLINE_INT:
                                if (response.Contents == "0")
                                {
                                    bPauseBackup = false;
                                }
                                else
                                {
                                    bPauseBackup = true;
                                }
                                PauseResumeClicked(bPauseBackup);
                                break;

                            case PauseType.PauseLOCAL_INT:
                            case PauseType.PauseLocalBackup:
                                bool bLclPause = false;
                                if (response.Contents == "0")
                                {
                                    bLclPause = false;
                                }
                                else
                                {
                                    bLclPause = true;
                                }
                                PauseResumeClicked(bLclPause);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                util.Write_Trace("Error in SQLServerControl.Instance_MessageReceived: " + ex.ToString());
            }
        }

        /// <summary>
        /// Toggles pause for the running backup. Both pause keys are written first, so later
        /// progress messages read the same state. The service is then told through a PauseCommand,
        /// whose type depends on islocalprogress and whose content is "1" to pause or "0" to
        /// resume. Last, the icon and stopwatch are updated. Exceptions are swallowed.
        /// </summary>
        private void pic_PauseResume_Click(object sender, EventArgs e)
        {
            //Backup progress pause
            try
            {
                if (bPauseBackup)
                {
                    util.WriteUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
                    util.WriteUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + @"\" + ApplicationDetails.UserName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "0");
                    bPauseBackup = false;
                    if (!islocalprogress)
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseBackup, ApplicationDetails.UserName, "0"));
                    }
                    else
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseLocalBackup, ApplicationDetails.UserName, "0"));
                    }
                }
                else
                {
                    util.WriteUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + @"\" + ApplicationDetails.UserName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "1");
                    util.WriteUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "1");
                    bPauseBackup = true;
                    if (!islocalprogress)
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseBackup, ApplicationDetails.UserName, "1"));
                    }
                    else
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseLocalBackup, ApplicationDetails.UserName, "1"));
                    }
                }
                PauseResumeClicked(bPauseBackup);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the play icon while paused and the pause icon while running. Stopwatch Stop and
        /// Start do not reset it, so time spent paused is left out of the elapsed display. Resuming
        /// also re-enables the elapsed timer.
        /// </summary>
        public void PauseResumeClicked(bool bpause)
        {
            try
            {
                bPauseBackup = bpause;
                if (bPauseBackup)
                {
                    pictpauseresume.Image = Properties.Resources.play_btn;
                    backupElapsed_Stopwatch.Stop();
                }
                else
                {
                    pictpauseresume.Image = Properties.Resources.pause_btn;
                    backupElapsed_Stopwatch.Start();
                    backupElapsed_Timer.Enabled = true;
                }
            }
            catch { }
        }

        #endregion

        #region Progress Timer Methods

        /// <summary>
        /// Selects the Local or Online radio button to match the running set. Local is chosen when
        /// the set name ends in "[local]" in any case, or when Contents contains "[Local]" exactly;
        /// Online is chosen otherwise. For a local set the encryption combo is set from
        /// SQLServerLocalEnc: index 1 for "1" and 0 otherwise. Errors are swallowed.
        /// </summary>
        private void CheckProperRadioButton(string strCurrBkpSetName, ProgressResponse response)
        {
            try
            {
                // When the set name is empty and Contents carries neither marker, nothing
                // identifies the set, so the buttons are left as they are.
                if (string.IsNullOrEmpty(strCurrBkpSetName) && !((TCPMessage)response).Contents.Contains("IDSQLServerBkset") && !((TCPMessage)response).Contents.Contains("[local]")) //If strCurr.. is null return function or else next condition may check null folder = invalid operation
                {
                    return;
                }
                System.Threading.Thread.Sleep(10);
                if (strCurrBkpSetName.Trim().ToLowerInvariant().EndsWith("[local]") || ((TCPMessage)response).Contents.Contains("[Local]"))
                {
                    rbLocalBkp.Checked = true;
                    string strLocalBkpEncVal = string.Empty;
                    util.ReadUserProfile(ApplicationDetails.AppDataPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLServerLocalEnc", ref strLocalBkpEncVal);
                    if (strLocalBkpEncVal.Trim() == "1")
                    {
                        cmbLocalEncrypt.SelectedIndex = 1;
                    }
                    else
                    {
                        cmbLocalEncrypt.SelectedIndex = 0;
                    }
                }
                else
                {
                    rbOnlineBkp.Checked = true;
                }
                System.Threading.Thread.Sleep(10);
            }
            catch { }
        }

        /// <summary>
        /// Draws backup progress for this user's SQL backup. The payload is parsed once. The
        /// normal-op branch shows the percentage directly or halved, and the scheduled branch shows
        /// it directly or moved into the upper half. Both then update elapsed and remaining time,
        /// file counts and sizes. Any exception, such as a non-numeric percentage, is swallowed and
        /// leaves earlier updates in place.
        /// </summary>
        private void UpdateSQLProgress(ProgressResponse response, string strMsgArr, bool bIsOnlineOrExpress, OpType opType, string strCurrBkpSetName)
        {
            try
            {
                if (opType == OpType.BkpBriveDor || opType == OpType.BkpScheduled)
                {
                    // MSG_ADV_SQL_BKPPROG marks the start of the SQL local phase. The counters are
                    // hidden, the bar and percentage are zeroed and StartMillisecond is cleared.
                    // The stopwatch restarts from 0 and the pause button is hidden.
                    if (((TCPMessage)response).Contents.Contains("MSG_ADV_SQL_BKPPROG"))
                    {
                        lblTimeElapsed_Val.Visible = false;
                        lblCompletedFiles_Val.Visible = false;
                        lblRemainingFiles_Val.Visible = false;
                        progressBarBkp.Value = 0;
                        lblBkpProgressPerc_BkpCtrl.Text = "0%";
                        backupElapsed_Stopwatch.Reset();
                        backupElapsed_Stopwatch.Start();
                        pictpauseresume.Visible = false;
                        lblDiskImgBkpProg.Text = "SQL Local backup is in progress...";
                        StartMillisecond = 0;
                        lblDiskImgFilePath.Text = string.Empty;
                        lblDiskImgFilePath.Visible = false;
                    }
                    // Progress for another user is ignored, apart from the reset above.
                    if (String.Compare(response.UserName, ApplicationDetails.UserName.Trim(), true) == 0)
                    {
                        // On the first progress of a backup, controls are disabled and the panel
                        // is shown. DoEvents lets the panel paint before the rest runs.
                        if (!pnlProgress.Visible)
                        {
                            EnableDisableCtrl(false);
                            pnlProgress.Show();
                            pnlProgress.BringToFront();
                            System.Windows.Forms.Application.DoEvents();
                        }
                        string m_sMsgArr = strMsgArr;
                        string progressPerc = string.Empty;
                        SQLParserResponse SQLParserPercent = Parse(m_sMsgArr);
                        bool m_bstatus = false;

                        if (!bProgresRadioButtonSet)
                        {
                            CheckProperRadioButton(strCurrBkpSetName, response);
                            bProgresRadioButtonSet = true;
                        }

                        // The start-marker message only resets. Timers and percentage are drawn
                        // for the messages that follow it.
                        if (!((TCPMessage)response).Contents.Contains("MSG_ADV_SQL_BKPPROG"))
                        {
                            if (response.OpType == OpType.BkpBriveDor)
                            {
                                pictpauseresume.Visible = false;
                                // Elapsed time is seeded only while the timer is off, which means
                                // on the first message after it was stopped. TotElapsedTime is
                                // "h:m:s": "01:02:03" gives 3,600,000 + 120,000 + 3,000 =
                                // 3,723,000 ms in StartMillisecond. The stopwatch, restarted from
                                // 0, adds time from here on. Fewer than three parts throws into
                                // the outer catch.
                                if (!backupElapsed_Timer.Enabled)
                                {
                                    if (SQLParserPercent != null && !string.IsNullOrEmpty(SQLParserPercent.TotElapsedTime))
                                    {
                                        String[] totalelapsedtime = SQLParserPercent.TotElapsedTime.Split(':');
                                        long hour = 0;
                                        long min = 0;
                                        long sec = 0;
                                        hour = long.Parse(totalelapsedtime[0]);
                                        min = long.Parse(totalelapsedtime[1]);
                                        sec = long.Parse(totalelapsedtime[2]);
                                        hour *= 3600000;
                                        min *= 60000;
                                        sec *= 1000;

                                        string strTempDiskImageTimeElapsed = "";
                                        util.ReadUserServerProfile(response.UserName, "DISKIMAGETIMEELAPSED", ref strTempDiskImageTimeElapsed);
                                        if (!String.IsNullOrEmpty(strTempDiskImageTimeElapsed))
                                        {
                                            String[] strDiskImageTimeElapsed = strTempDiskImageTimeElapsed.Split(':');
                                            long Dhour = long.Parse(strDiskImageTimeElapsed[0]);
                                            long Dmin = long.Parse(strDiskImageTimeElapsed[1]);
                                            long Dsec = long.Parse(strDiskImageTimeElapsed[2]);
                                        }
                                        StartMillisecond = hour + min + sec;
                                        backupElapsed_Timer.Start();
                                        backupElapsed_Stopwatch.Reset();
                                        backupElapsed_Stopwatch.Start();
                                    }
                                }
                                //For percentage calculation by Windows Task Status when schedular time happens.
                                if (response.OpType == OpType.BkpBriveDor)
                                {
                                    // For the normal backup op, a two-phase set shows only the
                                    // first half: a reported 80% displays as 40%.
                                    if (bIsOnlineOrExpress)
                                    {
                                        m_bstatus = true;
                                    }

                                }


                                // A cached response is kept and flagged as received. A later
                                // BackupRestoreResult clears the stored response.
                                if (response.IsCached)
                                {
                                    cachedresponse = response;
                                    bcachedresponserecieved = true;
                                }
                                if (m_bstatus)
                                {
                                    progressBarBkp.Value = int.Parse(SQLParserPercent.ProgressPercentage) / 2;
                                    progressPerc = ((int.Parse(SQLParserPercent.ProgressPercentage) / 2)).ToString() + "%";
                                }
                                else
                                {
                                    progressBarBkp.Value = int.Parse(SQLParserPercent.ProgressPercentage);
                                    progressPerc = (int.Parse(SQLParserPercent.ProgressPercentage)).ToString() + "%";
                                }
                                lblBkpProgressPerc_BkpCtrl.Left = progressBarBkp.Right + 10;
                                lblBkpProgressPerc_BkpCtrl.Text = progressPerc;
                                // The text x position is (Width - text length) / 2 in integer
                                // division: a 300-wide bar with "40%" gives (300 - 3) / 2 = 148.
                                progressBarBkp.ProgressTextLocation = new Point((progressBarBkp.Width - progressPerc.Length) / 2, 2);
                                lblDiskImgFilePath.Text = string.Empty;
                            }
                            else if (response.OpType == OpType.BkpScheduled && ((TCPMessage)response).Contents.Contains("IDSQLServerBkset"))
                            {
                                // Branch for the scheduled SQL set. PAUSEBACKUP_SCH is read first
                                // because its value decides below whether the timer may start.
                                string strbkppausesch = string.Empty;
                                util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref strbkppausesch);
                                if (!backupElapsed_Timer.Enabled)
                                {
                                    if (SQLParserPercent != null && !string.IsNullOrEmpty(SQLParserPercent.TotElapsedTime))
                                    {
                                        String[] totalelapsedtime = SQLParserPercent.TotElapsedTime.Split(':');
                                        long hour = 0;
                                        long min = 0;
                                        long sec = 0;
                                        long dhour = 0;
                                        long dmin = 0;
                                        long dsec = 0;
                                        hour = long.Parse(totalelapsedtime[0]);
                                        min = long.Parse(totalelapsedtime[1]);
                                        sec = long.Parse(totalelapsedtime[2]);
                                        hour *= 3600000;
                                        min *= 60000;
                                        sec *= 1000;
                                        string strTempDiskImageTimeElapsed = "";
                                        util.ReadUserServerProfile(response.UserName, "DISKIMAGETIMEELAPSED", ref strTempDiskImageTimeElapsed);
                                        if (!String.IsNullOrEmpty(strTempDiskImageTimeElapsed))
                                        {
                                            String[] strDiskImageTimeElapsed = strTempDiskImageTimeElapsed.Split(':');
                                            dhour = long.Parse(strDiskImageTimeElapsed[0]) * 3600000;
                                            dmin = long.Parse(strDiskImageTimeElapsed[1]) * 60000;
                                            dsec = long.Parse(strDiskImageTimeElapsed[2]) * 1000;
                                        }
                                        // While paused, the disk-image elapsed time from the
                                        // server INI is added to the seed. For example, "01:02:03"
                                        // plus "00:10:00" gives 3,723,000 + 600,000 = 4,323,000
                                        // ms. Otherwise only the reported time is used.
                                        if (bPauseBackup)
                                        {
                                            StartMillisecond = hour + min + sec + dhour + dmin + dsec;
                                        }
                                        else
                                        {
                                            StartMillisecond = hour + min + sec;
                                        }
                                        // When the shared pause key is "1", the seed is stored but
                                        // the timer and stopwatch stay stopped, so the display
                                        // does not advance until a resume.
                                        if (strbkppausesch != "1")
                                        {
                                            backupElapsed_Timer.Start();
                                            backupElapsed_Stopwatch.Reset();
                                            backupElapsed_Stopwatch.Start();
                                        }
                                    }
                                }
                                //For percentage calculation by Windows Task Status when schedular time happens.
                                pictpauseresume.Visible = true;
                                // A scheduled local set with encryption selected in the combo
                                // counts as two-phase, even if the caller passed false.
                                if (((TCPMessage)response).Contents.Contains("[Local]") && ((TCPMessage)response).Contents.Contains("IDSQLServerBkset") && cmbLocalEncrypt.SelectedIndex == 1)
                                {
                                    bIsOnlineOrExpress = true;
                                }
                                if (response.OpType == OpType.BkpScheduled)
                                {
                                    if (bIsOnlineOrExpress)
                                    {
                                        m_bstatus = true;

                                    }
                                }

                                if (response.IsCached)
                                {
                                    cachedresponse = response;
                                    bcachedresponserecieved = true;
                                }
                                if (m_bstatus)
                                {
                                    // The headline text depends on the selected radio button and
                                    // on whether Contents marks a local set with encryption
                                    // selected.
                                    if (rbLocalBkp.Checked)
                                    {
                                        if (cmbLocalEncrypt.SelectedIndex == 1)
                                        {
                                            lblDiskImgBkpProg.Text = "Local backup completed. Encryption is in progress...";
                                        }

                                    }
                                    else if (rbOnlineBkp.Checked)
                                    {
                                        if (cmbLocalEncrypt.SelectedIndex == 1 && ((TCPMessage)response).Contents.Contains("[Local]"))
                                        {
                                            lblDiskImgBkpProg.Text = "Local backup completed. Encryption is in progress...";
                                        }
                                        else
                                        {
                                            lblDiskImgBkpProg.Text = "Local backup completed. Cloud backup is in progress...";
                                        }
                                    }
                                    // Two-phase sets show the second half: a reported 80% displays
                                    // as 50 + 40 = 90%, and 100% reaches 100.
                                    progressBarBkp.Value = 50 + int.Parse(SQLParserPercent.ProgressPercentage) / 2;
                                    progressPerc = (50 + (int.Parse(SQLParserPercent.ProgressPercentage) / 2)).ToString() + "%";
                                }
                                else
                                {
                                    progressBarBkp.Value = int.Parse(SQLParserPercent.ProgressPercentage);
                                    progressPerc = (int.Parse(SQLParserPercent.ProgressPercentage)).ToString() + "%";
                                }
                                lblBkpProgressPerc_BkpCtrl.Left = progressBarBkp.Right + 10;
                                lblBkpProgressPerc_BkpCtrl.Text = progressPerc;
                                progressBarBkp.ProgressTextLocation = new Point((progressBarBkp.Width - progressPerc.Length) / 2, 2);
                                // Scheduled progress shows the current file name from the payload,
                                // while the normal-op branch clears it.
                                lblDiskImgFilePath.Text = SQLParserPercent.FileName;
                                lblDiskImgFilePath.Visible = true;
                            }
                            // Remaining time is shown only when the service reported it, but
                            // elapsed time is drawn either way. Elapsed is StartMillisecond plus
                            // stopwatch time, formatted hh:mm:ss from the Hours, Minutes and
                            // Seconds parts: 3,723,000 + 2,000 ms gives 01:02:05.
                            if (!string.IsNullOrEmpty(SQLParserPercent.TotTimeLeft))
                            {
                                lblTimeRemaining_Val.Visible = lblTimeRemaining_Val.Visible = true;
                                lblTimeRemaining_Val.Text = SQLParserPercent.TotTimeLeft;
                                /* time elapsed calc start */
                                lblTimeElapsed.Visible = lblTimeElapsed_Val.Visible = true;
                                TimeSpan t = TimeSpan.FromMilliseconds(StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds);
                                string ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
                                // uicontext.Send runs the label update synchronously through the
                                // stored synchronization context.
                                uicontext.Send(x => { this.lblTimeElapsed_Val.Text = ElapsedTime; }, null);
                                /* time elapsed calc end */
                            }
                            else
                            {
                                lblTimeRemaining.Visible = true;
                                lblTimeRemaining_Val.Visible = false;
                                /* time elapsed calc start */
                                lblTimeElapsed.Visible = lblTimeElapsed_Val.Visible = true;
                                TimeSpan t = TimeSpan.FromMilliseconds(StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds);
                                string ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
                                uicontext.Send(x => { this.lblTimeElapsed_Val.Text = ElapsedTime; }, null);
                                /* time elapsed calc end */
                            }
                            // The elapsed label is redrawn with the same computation when the
                            // service sent an elapsed time.
                            if (!string.IsNullOrEmpty(SQLParserPercent.TotElapsedTime))
                            {
                                lblTimeElapsed_Val.Visible = true; TimeSpan t = TimeSpan.FromMilliseconds(StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds);
                                string ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
                                uicontext.Send(x => { this.lblTimeElapsed_Val.Text = ElapsedTime; }, null);
                            }
                        }

                        // The headline depends on the operation. For scheduled backups, the text
                        // chosen in the branch above stays as it was.
                        if (response.OpType == OpType.RestoreBrivedor)
                        {
                            lblDiskImgBkpProg.Text = "SQL restore is in progress...";
                        }
                        else if (response.OpType == OpType.BkpBriveDor)
                        {
                            lblDiskImgBkpProg.Text = "SQL Local backup is in progress...";
                        }
                        lblCompletedFiles_Val.Visible = true;
                        lblRemainingFiles_Val.Visible = true;
                        // File name and remaining time are set here for every operation, replacing
                        // the values drawn above.
                        lblDiskImgFilePath.Text = SQLParserPercent.FileName;
                        lblTimeRemaining_Val.Text = SQLParserPercent.TotTimeLeft;
                        try
                        {//Bug fix for Total Data Processed,Total Data Remaining while doing backup
                            // fTottrfrate is used as the total size and fCumSize as the size done,
                            // so 1,000 and 400 leave 600 remaining. A conversion failure leaves
                            // both labels unchanged.
                            long RemainingFileSize = Convert.ToInt64(SQLParserPercent.fTottrfrate) - Convert.ToInt64(SQLParserPercent.fCumSize);
                            lblCompletedFiles_Val.Text = System.Convert.ToString(SQLParserPercent.CompletedFiles) + " (" + FormatSize(SQLParserPercent.fCumSize) + ")";
                            lblRemainingFiles_Val.Text = Convert.ToString(SQLParserPercent.RemainingFiles) + " (" + FormatSize(Convert.ToString(RemainingFileSize)) + ")";

                        }
                        catch
                        {
                        }
                        // At 100% the completed count is shown one higher, without a size, and
                        // remaining as "0": 9 completed shows as 10.
                        if (int.Parse(SQLParserPercent.ProgressPercentage) == 100)
                        {
                            lblCompletedFiles_Val.Text = System.Convert.ToString(int.Parse(SQLParserPercent.CompletedFiles) + 1);
                            lblRemainingFiles_Val.Text = "0";
                        }
                        flow_DiskImgProg_TimeElapsed.Show();
                        flow_DiskImgProg_TimeEstimated.Show();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Converts a byte count given as text into a formatted size through the IDComponent
        /// utilities. Any parse or conversion failure returns "0" instead of throwing.
        /// </summary>
        private string FormatSize(string bytes)
        {
            try
            {
                return IDComponent.Utility.Util.FormatSize(long.Parse(IDComponent.Utility.Util.ConvertToType("int64", bytes))).ToString();
            }
            catch
            {
                return "0";
            }
        }

        #endregion

        #endregion //Private Methods
    }
}
