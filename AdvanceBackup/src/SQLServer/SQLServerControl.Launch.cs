/*
 * Prepares the SQL Server backup and restore view each time it is opened. Launch takes connection
 * details from the login dialog or, when a sqlbkp.txt or sqlrst.txt marker exists under IBCOMMON,
 * from saved backup-set data through LoadLoginDetails. It then lays out and fills the backup or
 * restore panel. Saved logins are checked by sending a login command over the shared
 * TCPClientWrapper and pumping UI messages until the handler sets bTcpRespRecvd,
 * Instance_ServerStopped sets bLoginWaitAborted, or two minutes pass. For restore,
 * LoadRestoreDetails rebuilds an earlier session from two binary files, with RestoreDataBinder
 * limiting which types they may hold; otherwise the user picks a backup folder and its .dmp files
 * are listed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using IDComponent.TCP;
using IDComponent.Utility;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using UserControls.Utility;
using UserControls;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AdvanceBackup.SQLServer
{
    /// <summary>
    /// SQLServerControl user control class
    /// </summary>
    public partial class SQLServerControl : UserControl
    {
        #region Launch Function 

        /// <summary>
        /// Entry point method for SQL operations
        /// </summary>
        public bool Launch(bool isBackup, bool IsFromLocalBackup)
        {
            // util is created before the try so that the catch block can still write the trace.
            util = new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath);
            bool bLoadRestore = false;
            try
            {
                // The save and delete buttons start hidden on every launch, and nothing in this
                // method shows them again.
                this.btnSaveBkpset.Visible = false;
                this.btnDeleteBkpset.Visible = false;

                SQLLogin sqlLogin = null;
                List<DatabaseDetail> dbDetailList = new List<DatabaseDetail>();
                lblBkpSizeValue.Text = "0 B";
                IsRestoreInProgress = false;

                sqlLogin = new SQLLogin();
                // While the login dialog is open, its polling event is passed on through
                // sqlLogin_StopServicePolling as this control's own StopServicePolling event.
                sqlLogin.StopServicePolling +=
                    new EventHandler<Util.StatusEventArgs>(sqlLogin_StopServicePolling);
                sqlLogin.ApplicationDetails = ApplicationDetails;

                DialogResult _dialogResult = DialogResult.None;

                // A marker file, sqlbkp.txt for backup or sqlrst.txt for restore, in
                // AppDataPath\IBCOMMON skips the dialog. The result is forced to OK, and
                // bLoadRestore records that the credentials must come from saved data.
                if (isBackup)
                {
                    if (File.Exists(ApplicationDetails.AppDataPath + "IBCOMMON\\sqlbkp.txt"))
                    { _dialogResult = DialogResult.OK; bLoadRestore = true; }
                    else
                        _dialogResult = sqlLogin.ShowDialog();

                }
                else
                {
                    if (File.Exists(ApplicationDetails.AppDataPath + "IBCOMMON\\sqlrst.txt"))
                    { _dialogResult = DialogResult.OK; bLoadRestore = true; }
                    else
                        _dialogResult = sqlLogin.ShowDialog();
                }

                if (_dialogResult == DialogResult.OK)
                {
                    // Without a marker the dialog supplies the details. With one, LoadLoginDetails
                    // rebuilds them, and the dialog appears only when that fails: no saved data, a
                    // missing key, a service stop, a timeout or an exception. Cancelling the
                    // fallback dialog makes Launch return false.
                    if (!bLoadRestore)
                    {
                        dbDetailList = sqlLogin.Databases;
                        m_strServerName = sqlLogin.ServerName;
                        m_strUserName = sqlLogin.UserName;
                        m_strPassword = sqlLogin.Password;
                        SimpleDbList = new List<string>();
                        SimpleDbList = sqlLogin.SimpleDbList;
                    }
                    else
                    {
                        if (!LoadLoginDetails(ref dbDetailList))
                        {
                            _dialogResult = sqlLogin.ShowDialog();

                            if (_dialogResult == DialogResult.OK)
                            {
                                dbDetailList = sqlLogin.Databases;
                                m_strServerName = sqlLogin.ServerName;
                                m_strUserName = sqlLogin.UserName;
                                m_strPassword = sqlLogin.Password;
                                SimpleDbList = new List<string>();
                                SimpleDbList = sqlLogin.SimpleDbList;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }

                    // Setting HideSelection to false keeps the selected restore row highlighted
                    // after the list loses focus.
                    lvwRstDatabases.m_ListViewControl.HideSelection = false;


                    // The dialog's polling event is detached only on this OK path, once the login
                    // details are settled.
                    sqlLogin.StopServicePolling -=
                    new EventHandler<Util.StatusEventArgs>(sqlLogin_StopServicePolling);


                    // The backup list gets checkboxes and two columns from localization keys:
                    // database name at 417 px and size at 250 px.
                    lvwBkpDatabases.chk_Selectall.Visible = true;
                    lvwBkpDatabases.m_ListViewControl.CheckBoxes = true;
                    lvwBkpDatabases.m_ListViewControl.Columns.Clear();
                    lvwBkpDatabases.m_ListViewControl.Columns.Add(LocalizationUtility.GetLocalizationString("LVW_COL_DBNAME"), 417);
                    lvwBkpDatabases.m_ListViewControl.Columns.Add(LocalizationUtility.GetLocalizationString("MAINUI_BCKUPSET_HEADER_SIZE"), 250);
                    // The ItemCheck handler is removed before it is added, so a second Launch does
                    // not make m_ListViewControl_ItemCheck run twice for each check. Removing a
                    // handler that is not attached has no effect in .NET.
                    try
                    {
                        lvwBkpDatabases.m_ListViewControl.ItemCheck -= new ItemCheckEventHandler(m_ListViewControl_ItemCheck);
                    }
                    catch
                    {

                    }
                    lvwBkpDatabases.m_ListViewControl.ItemCheck += new ItemCheckEventHandler(m_ListViewControl_ItemCheck);

                    // The restore list has four columns in this order: file, size, modified date,
                    // status. LoadRestoreDetails relies on that order when it writes the status
                    // into SubItems[3].
                    lvwRstDatabases.m_ListViewControl.Columns.Clear();
                    lvwRstDatabases.m_ListViewControl.CheckBoxes = true;
                    lvwRstDatabases.chk_Selectall.Visible = true;
                    lvwRstDatabases.m_ListViewControl.Columns.Add(LocalizationUtility.GetLocalizationString("LVW_COL_DB_BKPFILE"), 317);
                    lvwRstDatabases.m_ListViewControl.Columns.Add(LocalizationUtility.GetLocalizationString("MAINUI_BCKUPSET_HEADER_SIZE"), 112);
                    lvwRstDatabases.m_ListViewControl.Columns.Add(LocalizationUtility.GetLocalizationString("LVW_COL_MOD_DATE"), 143);
                    lvwRstDatabases.m_ListViewControl.Columns.Add(LocalizationUtility.GetLocalizationString("LV_STATUS"), 119);
                    lvwRstDatabases.m_ListViewControl.SelectedIndexChanged += new EventHandler(m_ListViewControl_SelectedIndexChanged);
                    lvwRstDatabases.m_ListViewControl.KeyDown -= new KeyEventHandler(m_ListViewControl_KeyDown);
                    lvwRstDatabases.m_ListViewControl.KeyDown += new KeyEventHandler(m_ListViewControl_KeyDown);
                    // Only one restore row can be selected at a time.
                    lvwRstDatabases.m_ListViewControl.MultiSelect = false;

                    // The TCP handlers are bound here whichever path supplied the login, detaching
                    // first so the shared singleton does not hold duplicates. A failure is
                    // swallowed so the view still loads.
                    try
                    {
                        TCPClientWrapper.Instance.MessageReceived -= new MessageReceivedEventHandler(Instance_MessageReceived);
                        TCPClientWrapper.Instance.MessageReceived += new MessageReceivedEventHandler(Instance_MessageReceived);

                        TCPClientWrapper.Instance.ServerStopped -= new EventHandler<EventArgs>(Instance_ServerStopped);
                        TCPClientWrapper.Instance.ServerStopped += new EventHandler<EventArgs>(Instance_ServerStopped);
                    }
                    catch { }

                    // When the elapsed-time timer is stopped and the backup marker exists, the
                    // service is asked for the elapsed time, keyed by the trimmed lower-case user
                    // name. The request is sent only when CheckSchBkpStatus returns code 1 or 2.
                    if (!backupElapsed_Timer.Enabled && File.Exists(ApplicationDetails.AppDataPath + "IBCOMMON\\sqlbkp.txt"))
                    {
                        Int32 result = CheckSchBkpStatus();
                        if ((result == 1) || (result == 2))
                        {
                            //Send request to update the time elapsed
                            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.SQL_TIMEELAPSED, this.ApplicationDetails.UserName.Trim().ToLowerInvariant()));
                        }
                    }

                    if (isBackup)
                    {
                        string sAccType = string.Empty;
                        // ACCTYPE and DATACENTER are read from IBWINSERVERINI in the per-user
                        // folder AppDataPath\IBCOMMON\<user name>\.
                        util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\" + ApplicationDetails.UserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", ref sAccType);

                        string sDataCenter = string.Empty;
                        util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\" + ApplicationDetails.UserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sDataCenter);

                        // ACCTYPE must equal IBWIN exactly, while DATACENTER is compared to
                        // privatecloud without regard to case. Either match hides the options
                        // panel and sets bIsRSyncUser.
                        if ((sAccType == "IBWIN") || (sDataCenter.ToLowerInvariant() =="privatecloud"))
                        {
                            //It is a rsync user based on his user/admin settings so dont show it
                            bIsRSyncUser = true;
                            this.pnlBackupOptions.Hide();
                        }
                        else
                        {
                            bIsRSyncUser = false;
                            this.pnlBackupOptions.Show();
                        }

                        // Layout is chained: each control is placed from the edges of a control
                        // positioned just before it, so reordering these lines would use stale
                        // positions. For example, the schedule button sits 30 px below the
                        // destination box, and the options panel sits 10 px below the top label.
                        this.btnSqlBkpSchNow.Top = (this.txtBackupDest.Bottom) + 30;
                        this.lblTopMessage.Top = 15;
                        this.pnlBackupOptions.Top = lblTopMessage.Bottom + 10;
                        this.pnlSqlBackup.BringToFront();
                        this.pnlSqlBackup.Visible = true;
                        this.pnlSqlRestore.Visible = false;

                        this.pictOnlineBkpHelp.Left = this.rbOnlineBkp.Right + 4;
                        this.rbLocalBkp.Left = this.pictOnlineBkpHelp.Right + 80;
                        this.cmbLocalEncrypt.Left = this.rbLocalBkp.Right + 4;
                        this.pictLocalBkpHelp.Left = this.cmbLocalEncrypt.Right + 4;
                        // The second entry of the local encryption combo is selected on every
                        // backup launch, replacing any earlier choice.
                        this.cmbLocalEncrypt.SelectedIndex = 1;

                        this.txtBackupDest.Left = this.lblSQLLocalBkpPath.Right + 5;
                        this.btnBrowsePath.Top = this.txtBackupDest.Top - 1;
                        this.btnBrowsePath.Left = this.lvwBkpDatabases.Right - this.btnBrowsePath.Width;
                        // The destination box stretches from its left edge to 5 px before the
                        // browse button, which is right-aligned with the backup list. Example:
                        // list Right 700, button width 30, so the button's Left is 670; with the
                        // box's Left at 200 its width is 465.
                        this.txtBackupDest.Width = this.btnBrowsePath.Left - this.txtBackupDest.Left - 5;
                        this.lblBkpSizeValue.Left = this.lblBkpSize.Right + 5;

                        this.btnDeleteBkpset.Left = this.btnSaveBkpset.Right + 5;
                        // The chained assignment gives the save, delete and schedule buttons the
                        // same Top.
                        this.btnSaveBkpset.Top = this.btnDeleteBkpset.Top = this.btnSqlBkpSchNow.Top;

                        // This placement replaces the Left set a few lines above. It right-aligns
                        // the size value with the backup list and places its caption 5 px to the
                        // left.
                        this.lblBkpSizeValue.Left = this.lvwBkpDatabases.Right - this.lblBkpSizeValue.Width;
                        this.lblBkpSize.Left = this.lblBkpSizeValue.Left - this.lblBkpSize.Width - 5;


                        // The backup-type panel sits 5 px below the list and 4 px left of it; the
                        // progress panel sits 12 px below the list and aligned with it.
                        this.pnlBackupType.Location = new Point(lvwBkpDatabases.Left - 4, lvwBkpDatabases.Bottom + 5);
                        this.pnlProgress.Location = new Point(lvwBkpDatabases.Left, lvwBkpDatabases.Bottom + 12);

                        // The flag is cleared on each backup launch, as Instance_ServerStopped
                        // also does.
                        this.bProgresRadioButtonSet = false;
                    }
                    else
                    {
                        // Restore starts with an empty dmpDetailsList, which LoadRestoreDetails
                        // replaces when a saved session is found.
                        dmpDetailsList = new List<DMPDetails>();
                        bool bStatus = false;
                        string dmpBackupPath = string.Empty;
                        List<string> dmpFile = new List<string>();

                        string sqlrstFileName = ApplicationDetails.AppDataPath + this.IBCOMMON + "\\sqlrst.txt";
                        string dmpDetailsListFile = ApplicationDetails.AppDataPath + "\\IBCOMMON\\dmpDetailsList.bin";

                        // A saved session needs both sqlrst.txt and dmpDetailsList.bin.
                        // LoadRestoreDetails also reads DbCollection.bin and returns false if any
                        // stage fails.
                        if (File.Exists(sqlrstFileName) && File.Exists(dmpDetailsListFile))
                        {
                            bStatus = LoadRestoreDetails(dmpDetailsListFile);

                        }

                        // After a successful reload the controls are disabled;
                        // Instance_ServerStopped calls EnableDisableCtrl(true) to enable them
                        // again.
                        if (bStatus)
                        {
                            EnableDisableCtrl(false);
                        }
                        else
                        {
                            #region New Sql Backup Location Support for restore
                            try
                            {
                                // The browse dialog reopens until the last segment of the chosen
                                // path equals Constants.SQL_BKP_FOLDER. LastIndexOfAny gives -1
                                // when there is no separator, so the whole path is compared.
                                // Cancelling returns false, and the finally block still resets the
                                // cursor.
                                do
                                {
                                    LocalFolderBrowseDialog browseDialog = new LocalFolderBrowseDialog();
                                    browseDialog.IncludeNetworkDrive = true;

                                    browseDialog.Caption = string.Format(LocalizationUtility.GetLocalizationString("MSG_SQL_SEL_BKP_DIR"), Constants.SQL_BKP_FOLDER);
                                    #region UI Changes
                                    browseDialog.Refresh();
                                    #endregion
                                    if (browseDialog.ShowDialog() == DialogResult.OK)
                                    {
                                        dmpBackupPath = browseDialog.SelectedFolder.Trim();
                                        if (! dmpBackupPath.EndsWith(Constants.SQL_BKP_FOLDER))
                                        {
                                            MessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SQL_SEL_BKP_DIR"),Constants.SQL_BKP_FOLDER));
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                while (dmpBackupPath.Substring(dmpBackupPath.LastIndexOfAny(new[] { '\\', '/' }) + 1) != Constants.SQL_BKP_FOLDER);
                            }
                            catch { }
                            #endregion
                        }

                        // With Sqlbackup.ini present, the dump list comes from it. Key Instance in
                        // section BackupInstance lists instance names, and each instance's section
                        // lists its databases under BackupDB. Both lists are split on the
                        // backspace character '\b', and empty entries are dropped.
                        if (File.Exists(dmpBackupPath + "\\Sqlbackup.ini"))
                        {
                            string sInstance = "";
                            string dbInstance = "";
                            util.ReadUserProfile(dmpBackupPath + "\\", "Sqlbackup.ini", "BackupInstance", "Instance", ref  sInstance);
                            if (!string.IsNullOrEmpty(sInstance))
                            {
                                string[] sInstanceBks = sInstance.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < sInstanceBks.Length; i++)
                                {
                                    string sInstByIndex = sInstanceBks[i];
                                    // sInstance is reused to receive each instance's database
                                    // list, which does not disturb the loop because the instance
                                    // names were already split into sInstanceBks.
                                    util.ReadUserProfile(dmpBackupPath + "\\", "Sqlbackup.ini", sInstByIndex, "BackupDB", ref  sInstance);
                                    if (!string.IsNullOrEmpty(sInstance))
                                    {
                                        string[] sBkDbs = sInstance.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                                        foreach (string db in sBkDbs)
                                        {
                                            // Path separators in the instance name become spaces.
                                            // Example: instance HOST\SQLEXPRESS with database
                                            // Sales is looked for at <folder>\HOST
                                            // SQLEXPRESS\Sales\[Sales].dmp, and a missing file is
                                            // skipped.
                                            dbInstance = sInstByIndex.Replace("\\", " ");
                                            dbInstance = dbInstance.Replace("/", " ");

                                            if (File.Exists(dmpBackupPath + "\\" + dbInstance + "\\" + db + "\\" + "[" + db + "]" + ".dmp"))
                                            {
                                                dmpFile.Add(dmpBackupPath + "\\" + dbInstance + "\\" + db + "\\" + "[" + db + "]" + ".dmp");
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without the ini file, only files directly in the chosen folder whose
                            // names end in "].dmp" are taken, and subfolders are not searched.
                            // Example: "[Sales].dmp" matches, "Sales.dmp" does not.
                            string[] dmps = Directory.GetFiles(dmpBackupPath + "\\");

                            for (int d = 0; d < dmps.Length; d++)
                            {
                                if (dmps[d].EndsWith("].dmp"))
                                    dmpFile.Add(dmps[d]);
                            }
                        }

                        // The collected paths are passed on even when none were found.
                        LoadSelectedDMPFiles(dmpFile.ToArray());

                        this.pnlSqlRestore.BringToFront();
                        this.pnlSqlRestore.Visible = true;
                        this.pnlSqlBackup.Visible = false;

                        // The browse button goes 5 px below the restore list; the progress label
                        // and panel go 10 px and 5 px below tableLayoutPanel1.
                        this.btnBrowseDMP.Top = this.lvwRstDatabases.Bottom + 5;
                        this.lblRestoreProgress.Top = this.tableLayoutPanel1.Bottom + 10;
                        this.pnlProgressRestore.Top = this.tableLayoutPanel1.Bottom + 5;
                    }

                    this.BringToFront();

                    #region Load Databases Details, if it exists
                    // The backup list is cleared and refilled from dbDetailList on each launch.
                    // tempdb is left out, compared after trimming and without regard to case.
                    if (isBackup)
                    {
                        this.lvwBkpDatabases.m_ListViewControl.Items.Clear();
                        if (dbDetailList != null && dbDetailList.Count > 0)
                        {
                            dbDetailList.ForEach(delegate(DatabaseDetail database)
                            {
                                if (database.Name.Trim().ToLowerInvariant() != "tempdb")
                                {
                                    ListViewItem listitem = new ListViewItem();
                                    listitem.Text = database.Name;

                                    // Size text is parsed as a long and multiplied by 1024 before
                                    // formatting; text that is not a number gives 0. Example:
                                    // "2048" becomes 2,097,152 bytes passed to Util.FormatSize.
                                    long size = 0;
                                    long.TryParse(database.Size, out size);
                                    listitem.SubItems.Add(Util.FormatSize(size * 1024));

                                    this.lvwBkpDatabases.m_ListViewControl.Items.Add(listitem);
                                }
                            });

                            // The backup-set name joins Constants.SQL_BKPSET with the server name
                            // in parentheses, with "\" replaced by "##". Example: server
                            // HOST\SQLEXPRESS gives SQL_BKPSET followed by "(HOST##SQLEXPRESS)".
                            // This runs only when at least one database was returned.
                            LoadSQLBkpSetContent(string.Format("{0}({1})", Constants.SQL_BKPSET, m_strServerName.Replace("\\", "##")));
                        }
                    }

                    //Set backup location (local or online)
                    this.rbOnlineBkp_CheckedChanged(null, null);
                    // Both radio handlers run on restore launches too, called with a null sender
                    // and null event data.
                    this.rbLocalBkp_CheckedChanged(null, null);
                    #endregion

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Any exception is traced with its full text and gives false. The finally block
                // resets the parent's cursor on every exit, including the early returns after a
                // cancelled dialog.
                util.Write_Trace("Error in SQL Launch. Reason : " + ex.ToString());
                return false;
            }
            finally
            {
                //Set cursor to default             
                this.Parent.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Function to load login details from data file
        /// </summary>
        private bool LoadLoginDetails(ref List<DatabaseDetail> databaseList)
        {
            // The result starts true and is set false only by an exception; the explicit early
            // returns give false for missing data or no reply.
            bool isDetailsLoaded = true;

            try
            {
                string server = string.Empty;
                string user = string.Empty;
                string password = string.Empty;

                string sqlTaskId = string.Empty; string sUserName = string.Empty;

                // The current backup-set name and user name come from IBWINIDRIVEINI in the shared
                // IBCOMMON folder and select the saved content returned by GetSQLBackupsetContent.
                util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLCurrBackupSetName", ref sqlTaskId);
                util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);

                Hashtable sqlBackUpsetContents = util.GetSQLBackupsetContent(sUserName, sqlTaskId);
                if ((sqlBackUpsetContents == null) || (sqlBackUpsetContents.Count == 0))
                {
                    return false;
                }
                // All four keys, Server, Username, Password and LocalPath, must be present, though
                // LocalPath is not read here.
                if (sqlBackUpsetContents["Server"] == null || sqlBackUpsetContents["Username"] == null ||
                  sqlBackUpsetContents["Password"] == null || sqlBackUpsetContents["LocalPath"] == null)
                {
                    return false;
                }

                server = sqlBackUpsetContents["Server"].ToString();
                user = sqlBackUpsetContents["Username"].ToString();
                password = sqlBackUpsetContents["Password"].ToString();

                // The fields are set before the service replies. If the wait later fails they keep
                // these values, and Launch's fallback dialog overwrites them only on OK.
                m_strServerName = server;
                m_strUserName = user;
                m_strPassword = password;

                try
                {
                    // The handlers are attached before the command is sent so the reply reaches
                    // Instance_MessageReceived.
                    TCPClientWrapper.Instance.MessageReceived -= new MessageReceivedEventHandler(Instance_MessageReceived);
                    TCPClientWrapper.Instance.MessageReceived += new MessageReceivedEventHandler(Instance_MessageReceived);

                    TCPClientWrapper.Instance.ServerStopped -= new EventHandler<EventArgs>(Instance_ServerStopped);
                    TCPClientWrapper.Instance.ServerStopped += new EventHandler<EventArgs>(Instance_ServerStopped);
                }
                catch { }

                // Databases is replaced with an empty list before the request. After the reply,
                // whatever it holds at that time is handed back.
                Databases = new List<DatabaseDetail>();
                TCPClientWrapper.Instance.SendMessage(new SQLLoginCommand(user, password, server));

                //Set wait cursor
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                // Waits on the UI thread until the message handler sets bTcpRespRecvd, pumping
                // messages every 500 ms so the reply can be handled. The wait also ends if the
                // service stops first or gives no reply within two minutes, and the saved details
                // are then treated as not loaded.
                bTcpRespRecvd = false;
                // The abort flag is a field that an earlier ServerStopped may have left true;
                // clearing it lets this wait run.
                bLoginWaitAborted = false;
                // The deadline is checked only between 500 ms pauses, so a reply or timeout is
                // noticed up to one pause late. Example: a reply at 0.7 s is seen after the second
                // pause, at about 1.0 s.
                DateTime replyDeadline = DateTime.Now.AddMinutes(2);
                do
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(500);
                } while (bTcpRespRecvd == false && !bLoginWaitAborted && DateTime.Now < replyDeadline);

                // If there is no reply because of a timeout or a service stop, the cursor is reset
                // and false is returned, so Launch shows the login dialog.
                if (!bTcpRespRecvd)
                {
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                    return false;
                }

                // The caller's list is replaced by the Databases reference itself.
                databaseList = Databases;

                //Set cursor to default             
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                // Any exception while loading or waiting is traced and reported as not loaded.
                isDetailsLoaded = false;
                util.Write_Trace("Error in SQLServerControl.LoadLoginDetails: " + ex.ToString());
            }

            return isDetailsLoaded;
        }

        /// <summary>
        /// Maps the scheduler files to a BACKUP_SCHEDULER code. A status tag of "1" in SCHDATAFILE
        /// means running, or paused if PAUSEBACKUP_SCH is "1". Otherwise DisableAllSchdulers "1"
        /// gives disabled, and anything else gives not running.
        /// </summary>
        private Int32 CheckSchBkpStatus()
        {
            string sStatus = "";
            EVSGlobals _mGlobalVar = new EVSGlobals();
            try
            {
                if (util.CustomXMLReadTagValue(ApplicationDetails.AppDataPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "status") == "1")
                {
                    util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref sStatus);
                    // Only the exact string "1" counts; values such as " 1" or "01" do not.
                    if (sStatus != "" && sStatus == "1")
                    {
                        return (int)Constants.BACKUP_SCHEDULER.SCH_PAUSED;
                    }
                    else
                    {
                        return (int)Constants.BACKUP_SCHEDULER.SCH_RUNNING;
                    }
                }
                else
                {
                    util.ReadUserProfile(ApplicationDetails.AppDataPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref sStatus);
                    if (sStatus != "" && sStatus == "1")
                    {
                        return (int)Constants.BACKUP_SCHEDULER.SCH_DISABLED;
                    }
                    else
                    {
                        return (int)Constants.BACKUP_SCHEDULER.SCH_NOT_RUNNING;
                    }
                }
            }
            catch (Exception _mex)
            {
                // Any read failure reports not running, so Launch sends no elapsed-time request.
                return (int)Constants.BACKUP_SCHEDULER.SCH_NOT_RUNNING;
            }
        }

        /// <summary>
        /// Load restore related details from folder
        /// </summary>
        private bool LoadRestoreDetails(string dmpDetailsListFile)
        {
            // Runs three stages, each only if the earlier ones succeeded. Any failure returns
            // false, and Launch then falls back to the folder prompt.
            bool isRecoverySuccess = true;
            List<SQLRestoreStatus> srcInfo = new List<SQLRestoreStatus>();

            try
            {
                // DbCollection.bin, at a fixed path under AppDataPath\IBCOMMON, holds the saved
                // SQLRestoreStatus records. FileMode.Open throws when the file is missing, which
                // gives false.
                using (Stream stream = File.Open(ApplicationDetails.AppDataPath + "\\IBCOMMON\\DbCollection.bin", FileMode.Open))
                {
                    var bformatter = new BinaryFormatter();
                    // The binder is set before Deserialize so that every type named in the stream
                    // passes through RestoreDataBinder.
                    bformatter.Binder = new RestoreDataBinder();
                    srcInfo = new List<SQLRestoreStatus>((List<SQLRestoreStatus>)bformatter.Deserialize(stream));
                }
            }
            catch (Exception ex)
            {
                isRecoverySuccess = false;
                util.Write_Trace("Error in SQLServerControl.LoadRestoreDetails DeSerialize dmpDetailsList ex1. Reason: " + ex.ToString());
            }

            try
            {
                if (isRecoverySuccess)
                {
                    // The list and the view are cleared before the read, so they stay empty if
                    // deserialization fails.
                    dmpDetailsList.Clear();
                    this.lvwRstDatabases.m_ListViewControl.Items.Clear();

                    using (Stream stream = File.Open(dmpDetailsListFile, FileMode.Open))
                    {
                        var bformatter = new BinaryFormatter();
                        bformatter.Binder = new RestoreDataBinder();
                        List<DMPDetails> dmpStream = (List<DMPDetails>)bformatter.Deserialize(stream);
                        dmpDetailsList = new List<DMPDetails>((List<DMPDetails>)dmpStream);
                    }
                }
            }
            catch (Exception ex)
            {
                isRecoverySuccess = false;
                util.Write_Trace("Error in SQLServerControl.LoadRestoreDetails DeSerialize dmpDetailsList ex2. Reason: " + ex.ToString());
            }

            try
            {
                if (isRecoverySuccess && dmpDetailsList.Count > 0)
                {
                    foreach (DMPDetails dmp in dmpDetailsList)
                    {
                        // Every row gets exactly three subitems, so the status cell at index 3
                        // exists even when the dump file is missing.
                        ListViewItem item = new ListViewItem();
                        item.Text = dmp.sDMPName;

                        if (File.Exists(dmp.sDMPName))
                        {
                            FileInfo file = new FileInfo(dmp.sDMPName);
                            // Size and modified date are read from the file on disk at load time,
                            // and the date is formatted with the current culture.
                            string fileSize = Util.FormatSize(Convert.ToInt64(file.Length));
                            string modifiedDate = File.GetLastWriteTime(dmp.sDMPName).ToString();

                            item.SubItems.Add(fileSize);
                            item.SubItems.Add(modifiedDate);
                            item.SubItems.Add(string.Empty);
                        }
                        else
                        {
                            item.SubItems.Add(string.Empty);
                            item.SubItems.Add(string.Empty);
                            item.SubItems.Add(string.Empty);
                        }

                        this.lvwRstDatabases.m_ListViewControl.Items.Insert(this.lvwRstDatabases.m_ListViewControl.Items.Count, item);

                        if (this.lvwRstDatabases.m_ListViewControl.Items.Count > 0)
                        {
                            SQLRestoreStatus status = new SQLRestoreStatus();

                            // A status record matches only when its DBName equals the dump path
                            // exactly, with case counted. Unmatched rows keep an empty status and
                            // stay unchecked.
                            status = srcInfo.Find(x => x.DBName == dmp.sDMPName);

                            if (status != null)
                            {
                                string dmpfile = status.DBName;

                                // The row for this path was just inserted, so the search finds it;
                                // FirstOrDefault takes the first row with that text.
                                int index = this.lvwRstDatabases.m_ListViewControl.Items
                                    .Cast<ListViewItem>()
                                    .Where(proj => proj.Text.Equals(dmpfile))
                                    .Select(item1 => this.lvwRstDatabases.m_ListViewControl.Items.IndexOf(item1)).FirstOrDefault();

                                this.lvwRstDatabases.m_ListViewControl.Items[index].SubItems[3].Text = status.Status;
                                // Rows with a saved status are checked.
                                this.lvwRstDatabases.m_ListViewControl.Items[index].Checked = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isRecoverySuccess = false;
                util.Write_Trace("Error in SQLServerControl.LoadRestoreDetails. Reason: " + ex.ToString());
            }

            return isRecoverySuccess;
        }

        /// <summary>
        /// Restricts restore data deserialization to the expected data types
        /// </summary>
        private sealed class RestoreDataBinder : SerializationBinder
        {
            /// <summary>
            /// With throwOnError set to false, an unknown type yields null. The
            /// SerializationException thrown here is turned into a false result by the stage's
            /// catch in LoadRestoreDetails.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in restore data: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type. Generic types pass only as List&lt;T&gt;
            /// whose arguments pass in turn; other types pass when listed here or defined in the
            /// assembly of DMPDetails. Example: List&lt;DMPDetails&gt; passes, while
            /// Dictionary&lt;string,string&gt; and Hashtable do not.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsAllowed);
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) ||
                    type == typeof(decimal) || type == typeof(Guid) || type == typeof(TimeSpan) ||
                    type.Assembly == typeof(DMPDetails).Assembly;
            }
        }

        #endregion Launch Function 

        #region Form Events

        /// <summary>
        /// This flag is written by Instance_ServerStopped and read by the wait loop in
        /// LoadLoginDetails. volatile makes each loop check read its current value.
        /// </summary>
        private volatile bool bLoginWaitAborted = false;

        /// <summary>
        /// Event handler for "SQLLogin Stop Service Polling" event.
        /// </summary>
        private void sqlLogin_StopServicePolling(object sender, Util.StatusEventArgs e)
        {
            // The event is passed on with this control as sender; with no subscribers nothing
            // happens.
            if (this.StopServicePolling != null)
            {
                // Passing on the event
                this.StopServicePolling(this, e);
            }
        }

        private void Instance_ServerStopped(object sender, EventArgs e)
        {
            // The abort flag is set first so that a pending login wait ends at its next check. The
            // restore view is then returned to its idle state.
            bLoginWaitAborted = true;
            EnableDisableCtrl(true);
            lblRestoreProgress.Visible = false;
            pnlProgressRestore.Visible = false;
            bProgresRadioButtonSet = false;
            IsRestoreInProgress = false;
        }

        #endregion Form Events
    }
}
