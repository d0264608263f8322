/*
 * A Windows Forms control for SQL Server backup and restore, built around two lists. On the backup
 * side, checking or unchecking a database row adds or subtracts its size from a running byte total
 * held in a label. Radio buttons switch between online, local or both destinations, and scheduling
 * sets flags on ApplicationDetails and then hides the host form. On the restore side, each chosen
 * .dmp file is sent as a parse request over the shared TCP client. Per-file restore settings live
 * in dmpDetailsList, whose entries match the restore list rows by index, and selectedIndex links
 * the row shown in the text boxes to its entry. A one-second timer marshals the elapsed-time text
 * onto the UI thread through the SynchronizationContext captured at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using UserControls;
using IDComponent.TCP;
using IDComponent.Utility;
using UserControls.Utility;
using IDComponent.AppResource;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using System.Timers;

namespace AdvanceBackup.SQLServer
{
    public partial class SQLServerControl : UserControl
    {
        #region : Constructor

        /// <summary>
        /// Raised in LoadSelectedDMPFiles after each parse request is sent, carrying the status
        /// "1". It is null-checked first, so having no subscriber is allowed.
        /// </summary>
        public event EventHandler<Util.StatusEventArgs> StopServicePolling;

        /// <summary>
        /// These paths and names are filled from ResourceDictionary in the constructor. Of them,
        /// IBWINSERVERINI is the INI file that SaveServerDetails writes to.
        /// </summary>
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBWINSERVERINI = string.Empty;
        private string IBCOMMON = string.Empty;
        /// <summary>
        /// Only overwritten when the resource lookup returns a non-empty string; otherwise it keeps
        /// its empty initial value.
        /// </summary>
        private string SCHDATAFILE = string.Empty;
        private string SCH_TERM_FILE = string.Empty;

        private int nGlobalindex = 0;

        /// <summary>
        /// Row of the restore list whose details are in the text boxes. Savedatabasedetails writes
        /// to dmpDetailsList at this index, and the selection handler restores this row when a
        /// revert is requested.
        /// </summary>
        private int selectedIndex;

        #region Backup Progress
        private TimeSpan ts = TimeSpan.Zero;
        private TimeSpan tSp = TimeSpan.Zero;

        private string AppPath = string.Empty;

        private Util util;
        private LocalFolderBrowseDialog folderBrowserDialog1;

        
        private bool bLoading = false;
        /// <summary>
        /// When set, and no load is running, the selection handler moves the selection back to
        /// selectedIndex instead of loading the newly clicked row.
        /// </summary>
        private bool bRevertSelection = false;
        private bool bIsRSyncUser;

        private IDComponent.TCP.ProgressResponse cachedresponse = null;
        private bool bcachedresponserecieved = false;
        private string[] values;
        private bool bTcpRespRecvd = false;

        public bool bProgresRadioButtonSet { get; set; }

       

        /// <summary>
        /// Field initializers run before the constructor body, so these resource lookups happen as
        /// soon as the control is created.
        /// </summary>
        string IB_ID_SQLDBLISTEXE = ResourceDictionary.Resources.GetResource("IB_ID_SQLDBLISTEXE");
        string IB_ID_SQLBACKUPEXE = ResourceDictionary.Resources.GetResource("IB_ID_SQLBACKUPEXE");

        
        private BackupType BackupTypeValue = BackupType.None;
        string TraceFile = "SQLAttachTraceFile.txt";
        string OutputLog = "SQLAttachLog.txt";
        string ErrorLog = "SQLErrorAttachFile.txt";



        /// <summary>
        /// The timer ticks on a thread-pool thread, so its handler cannot touch labels directly and
        /// goes through uicontext instead. The shown time is StartMillisecond plus the stopwatch
        /// reading. For example, an offset of 60000 plus a reading of 5000 shows 00:01:05.
        /// </summary>
        System.Timers.Timer backupElapsed_Timer;
        Stopwatch backupElapsed_Stopwatch;
        public long StartMillisecond;
        /// <summary>
        /// Captured in the constructor. SynchronizationContext.Current is the WinForms UI context
        /// only when the control is created on the UI thread.
        /// </summary>
        SynchronizationContext uicontext;

        #endregion

        /// <summary>
        /// Connection credentials held in memory. SaveServerDetails trims all three and encrypts
        /// only the password before writing them.
        /// </summary>
        private string m_strServerName = string.Empty;
        private string m_strUserName = string.Empty;
        private string m_strPassword = string.Empty;
        public AppDetails ApplicationDetails { get; set; }

        public List<DatabaseDetail> Databases { get; set; }
        /// <summary>
        /// One entry per row of lvwRstDatabases, in the same order. Every lookup indexes this list
        /// with a list view row index, so adding or removing from one without the other breaks the
        /// pairing.
        /// </summary>
        List<DMPDetails> dmpDetailsList = new List<DMPDetails>();

        #region Restoring Progress

        private bool islocalprogress = true;
        #endregion

        public bool IsRestoreInProgress { get; set; }

        bool bPauseBackup = false;
        public List<string> SimpleDbList { get; set; }

        #region Controls
        private System.ComponentModel.IContainer components;
        private Panel pnlSqlServer;
        private Panel pnlSqlRestore;
        private TextBox txtRstLogFileName;
        private TextBox txtLogFileName;
        private TextBox txtDatabaseName;
        private TextBox txtRstDataFileName;
        private TextBox txtDataFileName;
        private ToolTip tooltipLocalBkp;
        private Label LBLTXNLOGLOC;
        private Label LBLDATAFILELOC;
        private Label LBLDATAFILE;
        private Label LBLDBNAME;
        private Label LBLFILENAME;
        private Label LBLRESTOREDBDETAILS;
        private Label LBLDBFILEDETAILS;
        private Label LBLSELDBFILE;
        private Panel pnlSqlBackup;
        private Label lblBkpSizeValue;
        private ListViewControl lvwBkpDatabases;
        public TextBox txtBackupDest;
        private Label lblSQLLocalBkpPath;
        private Label lblBkpSize;
        private Label lblInfo;
        private ListViewControl lvwRstDatabases;
        private Label lblDMPFileName;
        private BufferedPanel bufferedPanel1;
        private TableLayoutPanel tableLayoutPanel1;
        private BufferedPanel bufferedPanel2;
        private Label lblRestoreProgress;
        private ToolTip toolTip1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolTip txtBoxToolTip;
        private Label LBLLOGFILE;
        private BufferedPanel pnlBackupOptions;
        private RadioButton rbBothBackup;
        private RadioButton rbLocalBkp;
        private RadioButton rbOnlineBkp;
        private PictureBox pictOnlineBkpHelp;
        private PictureBox pictLocalBkpHelp;
        private CustomButton btnSqlBkpSchNow;
        private CustomButton btnRestore;
        private CustomButton BTNVIEWERRORLOG;
        private CustomButton btnSaveBkpset;
        private CustomButton btnDeleteBkpset;
        private CustomButton btnBrowseDMP;
        private CustomButton btnBrowsePath;
        private CustomButton btnDataBrowse;
        private CustomButton btnLogBrowse;
        private BufferedFlowLayoutPanel bufferedFlowLayoutPanel1;
        private ComboBox cmbLocalEncrypt;
        private Label lblTotalSize;
        private Panel pnlBackupType;
        private Label lblBkpType;
        private RadioButton rbDiff;
        private RadioButton rbInc;
        private PictureBox pictIncHelp;
        private PictureBox pictDiffHelp;
        private Label lblTopMessage;
        private BufferedPanel pnlProgress;
        private FlowLayoutPanel flow_DiskImgProg_TimeEstimated;
        private Label lblTimeRemaining;
        private Label lblTimeRemaining_Val;
        private FlowLayoutPanel flow_DiskImgProg_TimeElapsed;
        private Label lblTimeElapsed;
        private Label lblTimeElapsed_Val;
        private FlowLayoutPanel flow_DiskImgProg_CompletedFiles;
        private Label lblCompletedFiles;
        private Label lblCompletedFiles_Val;
        private FlowLayoutPanel flow_DiskImgProg_RemainingFiles;
        private Label lblRemainingFiles;
        private Label lblRemainingFiles_Val;
        private Label lblDiskImgBkpProg;
        private Label lblDiskImgFilePath;
        private PictureBox pictpauseresume;
        private CustomButton btnStop;
        private UserControls.ProgressBar progressBarBkp;
        private Label lblBkpProgressPerc_BkpCtrl;
        private BufferedPanel pnlProgressRestore;
        private FlowLayoutPanel flow_DiskImgRstProg_SizeRemaining;
        private Label label1;
        private Label lblSizeRemaining;
        private FlowLayoutPanel flow_DiskImgProg_TimeEstimated_Restore;
        private Label lblTimeRemaining_Restore;
        private Label lblTimeRemaining_Val_Restore;
        private FlowLayoutPanel flow_DiskImgProg_TimeElapsed_Restore;
        private Label lblTimeElapsed_Restore;
        private Label lblTimeElapsed_Val_Restore;
        private FlowLayoutPanel flow_DiskImgProg_CompletedFiles_Restore;
        private Label lblCompletedFiles_Restore;
        private Label lblCompletedFiles_Val_Restore;
        private FlowLayoutPanel flow_DiskImgProg_RemainingFiles_Restore;
        private Label lblRemainingFiles_Restore;
        private Label lblRemainingFiles_Val_Restore;
        private Label lblDiskImgFilePath_Restore;
        private UserControls.ProgressBar progressBarRestore;
        private Label lblResProgressPerc_BkpCtrl;
        #endregion

        #region SQLServer_Backup_ControlHelpersFunctions
        public SQLServerControl()
        {
            InitializeComponent();
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            SCH_TERM_FILE = ResourceDictionary.Resources.GetResource("scheduletermfile");

            // The resource is read twice: once to test its length and once to assign it.
            if (ResourceDictionary.Resources.GetResource("schDataFile").Length > 0)
            {
                SCHDATAFILE = ResourceDictionary.Resources.GetResource("schDataFile");
            }

            // A 1000 ms interval gives one label update per second. The timer is only created and
            // wired here; nothing in the constructor starts it.
            backupElapsed_Timer = new System.Timers.Timer();
            backupElapsed_Timer.Interval = 1000;
            backupElapsed_Timer.Elapsed += new System.Timers.ElapsedEventHandler(BackupElapsed_Timer_Elapsed); ;
            backupElapsed_Stopwatch = new Stopwatch();
            // A new stopwatch is already stopped at zero, so Reset leaves it as it is. Elapsed
            // time counts only once it is started elsewhere.
            backupElapsed_Stopwatch.Reset();
            StartMillisecond = 0;

            uicontext = SynchronizationContext.Current;

            #region Backup Databases
            // Single selection lets the handlers treat SelectedItems[0] and SelectedIndices[0] as
            // the one selected row.
            lvwBkpDatabases.m_ListViewControl.MultiSelect = false;
            #endregion

            #region Restore Databases
            lvwRstDatabases.m_ListViewControl.MultiSelect = false;
            #endregion
        }

        private void BackupElapsed_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            string ElapsedTime;
            try
            {
                // TimeSpan.Hours is the hour part within a day (0–23). For example,
                // StartMillisecond 3,600,000 plus 125,000 elapsed gives 01:02:05, while 25 hours
                // shows 01:00:00 because the day part is not printed.
                TimeSpan ts = TimeSpan.FromMilliseconds(StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds);
                ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);

                // Send blocks the timer thread until the UI thread has set the label. The empty
                // catch means a tick that throws simply skips that update.
                uicontext.Send(x =>
                {
                    lblTimeElapsed_Val.Text = ElapsedTime;

                }, null);

            }
            catch
            {
            }
        }


        private void m_ListViewControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                // Delete on the restore list removes the selected .dmp row together with its
                // details entry. Setting Handled keeps the key from being processed further.
                if (e.KeyData == Keys.Delete && lvwRstDatabases.m_ListViewControl.SelectedItems.Count > 0)
                {
                    if (lvwRstDatabases.m_ListViewControl.SelectedIndices.Count > 0)
                    {
                        int index = lvwRstDatabases.m_ListViewControl.SelectedIndices[0];
                        RemoveDMPFile(index);
                        e.Handled = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                util.Write_Trace(util.FormatExceptionData(ex));
            }
        }

        private void m_ListViewControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // With two or more rows, a change can fire first with nothing selected; that call
                // returns early. If the selected file's name already matches lblDMPFileName, that
                // row is already on screen and nothing is reloaded.
                if (lvwRstDatabases.m_ListViewControl.Items.Count > 1)
                {
                    if (lvwRstDatabases.m_ListViewControl.SelectedItems.Count == 0)
                    {
                        return;
                    }
                    string s1 = lvwRstDatabases.m_ListViewControl.SelectedItems[0].Text;
                    if (!string.IsNullOrEmpty(s1))
                    {
                        s1 = Path.GetFileName(s1);
                        if (s1 == lblDMPFileName.Text)
                        {
                            return;
                        }
                    }
                }
                // Reselecting the previous row raises this handler again. With more than one row,
                // the file-name check above then stops the second pass before it reloads anything.
                if (!bLoading && bRevertSelection)
                {
                    lvwRstDatabases.m_ListViewControl.Items[selectedIndex].Selected = true;
                    txtDatabaseName.Focus();
                    return;
                }
                // The list view row index is used directly as the dmpDetailsList index, which
                // relies on both being kept in the same order.
                string sDMPDataPath = dmpDetailsList[lvwRstDatabases.m_ListViewControl.SelectedItems[0].Index].sDMPDataPath;
                string sDMPLogPath = dmpDetailsList[lvwRstDatabases.m_ListViewControl.SelectedItems[0].Index].sDMPLogPath;
                string sRstDataBaseName = dmpDetailsList[lvwRstDatabases.m_ListViewControl.SelectedItems[0].Index].sRstDataBaseName;
                string sRstDataPath = dmpDetailsList[lvwRstDatabases.m_ListViewControl.SelectedItems[0].Index].sRstDataPath;
                string sRstLogPath = dmpDetailsList[lvwRstDatabases.m_ListViewControl.SelectedItems[0].Index].sRstLogPath;
                string sDMPName = dmpDetailsList[lvwRstDatabases.m_ListViewControl.SelectedItems[0].Index].sDMPName;

                txtDataFileName.Text = sDMPDataPath;
                txtLogFileName.Text = sDMPLogPath;

                // Square brackets around the stored name are stripped for display, so "[Sales]"
                // shows as "Sales".
                if (!string.IsNullOrEmpty(sRstDataBaseName))
                {
                    txtDatabaseName.Text = sRstDataBaseName.TrimStart('[').TrimEnd(']');
                }
                else
                {
                    txtDatabaseName.Text = string.Empty;
                }
                if (!string.IsNullOrEmpty(sRstDataPath))
                {
                    // Keeps only the folder part, e.g. "D:\Data\x.mdf" becomes "D:\Data".
                    // "D:\x.mdf" becomes "D:", which has length 2 and so gets a backslash added to
                    // make "D:\". A value with no separator makes Substring throw, and the catch
                    // below logs it.
                    txtRstDataFileName.Text = sRstDataPath.Substring(0, sRstDataPath.LastIndexOfAny(new[] { '\\', '/' }));
                    if (txtRstDataFileName.Text.Trim().Length == 2)
                        txtRstDataFileName.Text += "\\";
                }
                else
                {
                    txtRstDataFileName.Text = string.Empty;
                }
                if (!string.IsNullOrEmpty(sRstLogPath))
                {
                    txtRstLogFileName.Text = sRstLogPath.Substring(0, sRstLogPath.LastIndexOfAny(new[] { '\\', '/' }));
                    if (txtRstLogFileName.Text.Trim().Length == 2)
                        txtRstLogFileName.Text += "\\";
                }
                else
                {
                    txtRstLogFileName.Text = string.Empty;
                }
                // Shows only the file name after the last separator. A name with no separator
                // gives index -1 + 1 = 0, so the whole string is kept.
                lblDMPFileName.Text = sDMPName.Substring(sDMPName.LastIndexOfAny(new[] { '\\', '/' }) + 1);

                // Remembered so that Savedatabasedetails and the revert logic know which entry is
                // on screen.
                selectedIndex = lvwRstDatabases.m_ListViewControl.SelectedIndices[0];
            }
            catch (Exception ex)
            {
                // The log writer is built from ApplicationDetails on each failure rather than from
                // the util field.
                new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).Write_Trace("m_ListViewControl_SelectedIndexChanged. Reason : " + ex.ToString());
            }
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so CheckedItems still reflects the old
        /// state and e.NewValue gives the new one. The running byte total is kept as a raw number
        /// in lblTotalSize.
        /// </summary>
        private void m_ListViewControl_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                long Size = 0;
                long TotalSize = 0;

                // When lblTotalSize is empty or still holds the text "TotalSize", the total is
                // instead parsed back from the formatted size label.
                if (string.IsNullOrEmpty(lblTotalSize.Text.Trim()) || lblTotalSize.Text == "TotalSize")
                {
                    TotalSize = Util.GetSizeinBytes(lblBkpSizeValue.Text.Trim());
                }
                else
                {
                    TotalSize = (long)Convert.ToUInt64(lblTotalSize.Text.Trim());
                }
                // With no rows checked before this change, the total restarts at zero, so the
                // first check starts from that row's own size. For example, a total of 1,000 bytes
                // plus a checked row of 500 gives 1,500; unchecking that row afterwards gives
                // 1,000.
                if (lvwBkpDatabases.m_ListViewControl.CheckedItems.Count == 0)
                {
                    TotalSize = 0;
                }
                // Column 1 of the backup list holds each database's size as formatted text, which
                // GetSizeinBytes turns back into bytes.
                Size = Util.GetSizeinBytes(lvwBkpDatabases.m_ListViewControl.Items[e.Index].SubItems[1].Text);

                if (e.NewValue == CheckState.Checked)
                {
                    TotalSize = TotalSize + Size;
                }
                else if (e.NewValue == CheckState.Unchecked)
                {
                    TotalSize = TotalSize - Size;
                }
                lblBkpSizeValue.Text = Util.FormatSize(TotalSize);
                // The size value is right-aligned with the list, and its caption sits 5 pixels to
                // the left of it.
                lblBkpSizeValue.Left = lvwBkpDatabases.Right - lblBkpSizeValue.Width;
                lblBkpSize.Left = lblBkpSizeValue.Left - lblBkpSize.Width - 5;
                lblTotalSize.Text = Convert.ToString(TotalSize);
                // Pumps pending messages so the new labels repaint immediately.
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).Write_Trace("m_ListViewControl_ItemCheck. Reason : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns false when the selected size exceeds the destination drive's free space, or when
        /// any step throws. An empty destination skips the check and returns true.
        /// </summary>
        private bool CheckIsSpaceAvailable()
        {
            Util util = new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath);
            try
            {
                string sBackupToDrive = string.Empty;

                string backuppath = txtBackupDest.Text.Trim();
                if (!string.IsNullOrEmpty(backuppath))
                {
                    // A path starting with a backslash is treated as UNC and resolved to a mapped
                    // drive through util. Any other path uses its first character as the drive
                    // letter, so "E:\Backups" gives "E".
                    if (backuppath.Trim().StartsWith(@"\"))
                    {
                        sBackupToDrive = util.UNCPathToMappedDrive(backuppath);
                    }
                    else
                    {
                        sBackupToDrive = backuppath.Substring(0, 1);
                    }
                    DriveInfo sBackupToDriveInfo = new DriveInfo(sBackupToDrive);
                    // The size label is parsed back to bytes and compared with AvailableFreeSpace,
                    // which is the space available to the current user on that drive.
                    if (Util.GetSizeinBytes(lblBkpSizeValue.Text.Trim()) > sBackupToDriveInfo.AvailableFreeSpace)
                    {
                        MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("BKPSET_SIZE_MORE"));
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                util.Write_Trace("Error in CheckIsSpaceAvailable, Reason:" + ex.ToString());
                return false;
            }
            return true;
        }

        private void btnBrowseDMP_Click(object sender, EventArgs e)
        {
            try
            {
                // Allows several .dmp files at once, including files on network drives. Any
                // exception from the dialog or the loading step is swallowed silently.
                LocalFileBrowseDialog fbDialog = new LocalFileBrowseDialog();
                fbDialog.Filter = "*.dmp";
                fbDialog.IsMultiSelect = true;
                fbDialog.IncludeNetworkDrive = true;
                fbDialog.Caption = string.Format(LocalizationUtility.GetLocalizationString("LBLSELDBFILE"), Constants.SQL_BKP_FOLDER);

                if (fbDialog.ShowDialog() == DialogResult.OK)
                {
                    LoadSelectedDMPFiles(fbDialog.FileNames.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        private void LoadSelectedDMPFiles(string[] dmpFiles)
        {
            try
            {
                string sDMPFileName = string.Empty;
                string mappedslist = string.Empty;
                string localPath = Util.GetLocalPath();
                string uncpath = string.Empty;

                Util util = new Util(localPath, Application.StartupPath);

                for (int i = 0; i < dmpFiles.Length; i++)
                {
                    string dmpFile = string.Empty;
                    dmpFile = dmpFiles[i];

                    // A file already in dmpDetailsList ends the whole loop with return, so the
                    // files after it in the same selection are not sent either.
                    if (dmpDetailsList != null && dmpDetailsList.Count > 0
                    && dmpDetailsList.Any(item => item.sDMPName.Equals(dmpFile)))
                    {
                        return;
                    }
                    // Takes the first character of the path root as the drive letter, e.g.
                    // "Z:\dumps\a.dmp" gives "Z".
                    String sourcePath = Path.GetPathRoot(dmpFile)[0].ToString();

                    sDMPFileName = util.GetUNCPath(dmpFile);

                    // GetUNCPath returns a "\\" path for files on a network-mapped drive. Each
                    // such drive is asked about only once per call: mappedslist records asked
                    // letters as "Z::", and Contains checks that string.
                    if (sDMPFileName.StartsWith(@"\\"))
                    {
                        if (!mappedslist.Contains(sourcePath))
                        {
                            uncpath = util.LetterToUNCPath(sourcePath);

                            mappedslist += sourcePath + "::";
                            util.Write_Trace("LoadSelectedDMPFiles(): UncPath before opening form: " + uncpath);

                            UserControls.DiskImageMapDetails mapDrv = new UserControls.DiskImageMapDetails(sourcePath, uncpath);
                            mapDrv.StopServicePolling += new EventHandler<Util.StatusEventArgs>(MapDriveDetails_StopServicePolling);
                            DialogResult dr = mapDrv.ShowDialog();
                            mapDrv.StopServicePolling -= new EventHandler<Util.StatusEventArgs>(MapDriveDetails_StopServicePolling);
                            // Cancelling the mapping dialog skips this file with continue; the
                            // remaining files are still processed.
                            if (dr != DialogResult.OK)
                            {
                                MessageBoxForm.Show("Unable to get the UNC path for drive: " + sourcePath);
                                continue;
                            }
                        }
                    }
                    // The parse request carries the stored credentials, the UNC-resolved file name
                    // and uncpath. This method neither waits for nor reads a reply.
                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new SQLParseDMP(m_strUserName, m_strPassword, m_strServerName, sDMPFileName, uncpath));
                    
                    if (StopServicePolling != null)
                    {
                        this.StopServicePolling(this, new Util.StatusEventArgs("1"));
                    }

                }
            }
            catch (Exception ex)
            {
                new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).Write_Trace("LoadSelectedDMPFiles. Reason : " + ex.ToString());
            }
        }

        private void SaveDatabaseDetails()
        {
            try
            {
                // The half-second pause runs on the calling thread, which is the UI thread when
                // this is triggered by the save button.
                Thread.Sleep(500);
                if (lvwRstDatabases.m_ListViewControl.SelectedItems.Count > 0)
                {
                    // A backslash is appended to each restore folder before storing, so "D:\Data"
                    // is saved as "D:\Data\".
                    Savedatabasedetails(ref dmpDetailsList, lvwRstDatabases.m_ListViewControl.SelectedItems[0].Text, txtDatabaseName.Text, txtRstDataFileName.Text + "\\", txtRstLogFileName.Text + "\\");
                }
            }
            catch (Exception ex)
            {
                new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).Write_Trace("SaveDatabaseDetails. Reason : " + ex.ToString());
            }
        }

        #endregion




        #region BriveDor_UI_Functions
        #region ServerDetails_Page
        public void SaveServerDetails()
        {
            // Only the password is encrypted; the user name and server are stored as plain trimmed
            // text, all under the "SQL Server" section.
            string encstr = Util.EncryptString(m_strPassword.Trim());
            Util.SaveOrUpdateFieldInIniFile("SQL Server", "SQLServerUserName", m_strUserName.Trim(), IBWINSERVERINI);
            Util.SaveOrUpdateFieldInIniFile("SQL Server", "SQLServer", m_strServerName.Trim(), IBWINSERVERINI);
            Util.SaveOrUpdateFieldInIniFile("SQL Server", "SQLPass", encstr, IBWINSERVERINI);
        }
        #endregion

        #region Backup_Page

        private void btnSqlBkpSchNow_Click(object sender, EventArgs e)
        {
            // At least one checked database is required before scheduling.
            if (lvwBkpDatabases.m_ListViewControl.CheckedItems.Count < 1)
            {
                MessageBoxForm.Show("", "Please check atleast one line item to schedule a backup");
                return;
            }

            

            // Marks SQL Server as the active control and records whether online backup was chosen,
            // then hides rather than closes the host form.
            ApplicationDetails.ActiveControl = ApplicationDetails.SQLServer;
            ApplicationDetails.IsScheduleMapped = true;
            ApplicationDetails.IsOnline = rbOnlineBkp.Checked;
            this.FindForm().Hide();
        }

        

        #region ColorMethod
        /// <summary>
        /// Hover sets the tile highlight color and Leave restores the default; the same pattern
        /// repeats for the other buttons below.
        /// </summary>
        private void btnSqlBkpSchNow_MouseHover(object sender, EventArgs e)
        {
            btnSqlBkpSchNow.ButtonColor = UserControls.Utility.StandardColorPalette.TileHoverColor;
        }
        private void btnSqlBkpSchNow_Leave(object sender, EventArgs e)
        {
            btnSqlBkpSchNow.ButtonColor = UserControls.Utility.StandardColorPalette.DefaultButtonColor;
        }
        private void btnRestore_MouseHover(object sender, EventArgs e)
        {
            btnRestore.ButtonColor = UserControls.Utility.StandardColorPalette.TileHoverColor;
        }
        private void btnRestore_Leave(object sender, EventArgs e)
        {
            btnRestore.ButtonColor = UserControls.Utility.StandardColorPalette.DefaultButtonColor;
        }

        #endregion



        /// <summary>
        /// CheckedChanged also fires on the button that becomes unchecked, so each handler acts
        /// only when its own button turns checked. Online-only disables the local destination and
        /// hides the encryption, total size and backup type controls.
        /// </summary>
        private void rbOnlineBkp_CheckedChanged(object sender, EventArgs e)
        {
            if (rbOnlineBkp.Checked)
            {
                txtBackupDest.Enabled = false;
                
                btnBrowsePath.Enabled = false;
                cmbLocalEncrypt.Visible = false;
                tooltipLocalBkp.Active = false;
                lblTotalSize.Visible = false;
                pnlBackupType.Visible = false;
            }
        }

        private void rbLocalBkp_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLocalBkp.Checked)
            {
                // Choosing local backup clears ApplicationDetails.ActiveControl. The destination
                // box is made read-only, so only the browse dialog can fill it.
                ApplicationDetails.ActiveControl = null;
                
                cmbLocalEncrypt.Visible = true;
                tooltipLocalBkp.Active = true;
                lblTotalSize.Visible = true;
                pnlBackupType.Visible = true;
                btnBrowsePath.Enabled = true;
                txtBackupDest.Enabled = true;
                txtBackupDest.ReadOnly = true;
            }

        }

        private void rbBothBackup_CheckedChanged(object sender, EventArgs e)
        {
            // Re-enables the local destination controls that online-only turned off. ReadOnly is
            // left as it was.
            if (rbBothBackup.Checked)
            {
                cmbLocalEncrypt.Visible = true;
                tooltipLocalBkp.Active = true;
                lblTotalSize.Visible = true;
                pnlBackupType.Visible = true;
                txtBackupDest.Enabled = true;
                btnBrowsePath.Enabled = true;
            }

        }

        private void pictOnlineBkpHelp_MouseHover(object sender, EventArgs e)
        {
            // Each help icon sets its localized tooltip text when the mouse hovers over it.
            toolTip1.SetToolTip(pictOnlineBkpHelp, LocalizationUtility.GetLocalizedMessage("SQL_BKP_ONLC_DEST_TIP"));
        }

        private void pictLocalBkpHelp_MouseHover(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(pictLocalBkpHelp, LocalizationUtility.GetLocalizedMessage("SQL_BKP_LOCAL_DEST_TIP"));
        }

        private void pictDiffHelp_MouseHover(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(pictDiffHelp, LocalizationUtility.GetLocalizedMessage("SQL_BKP_DIFF_TIP"));
        }

        private void pictIncHelp_MouseHover(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(pictIncHelp, LocalizationUtility.GetLocalizedMessage("SQL_BKP_INC_TIP"));
        }

        #endregion

        #region Restore_Page

        private void RemoveBkpSetFromList()
        {
            // Runs only when a file name is shown and a row is selected.
            if (lblDMPFileName.Text.Trim().Length > 1 && lvwRstDatabases.m_ListViewControl.SelectedItems.Count > 0)
            {

                lvwRstDatabases.m_ListViewControl.SelectedItems[0].Remove();
                lblDMPFileName.Text = string.Empty;
                txtDatabaseName.Text = string.Empty;
                txtDataFileName.Text = string.Empty;
                txtLogFileName.Text = string.Empty;
                txtRstDataFileName.Text = string.Empty;
                txtRstLogFileName.Text = string.Empty;
                if (dmpDetailsList.Count > 0)
                {
                    // Removes the first entry whose name equals the one at selectedIndex, which
                    // still holds the value from before the row was removed. Breaking right after
                    // Remove stops the foreach from continuing over the changed list.
                    foreach (var lst in dmpDetailsList)
                    {
                        if (lst.sDMPName == dmpDetailsList[selectedIndex].sDMPName)
                        {
                            dmpDetailsList.Remove(lst);
                            break;
                        }
                    }
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveDatabaseDetails();
        }

        private void btnDeleteBkpset_Click(object sender, EventArgs e)
        {
            RemoveBkpSetFromList();
        }

        #region BrowsePath
        private void btnBrowsePath_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the destination picker in SQL Server mode with backup-set scanning turned
                // off, and preloads the current destination when one is set.
                DiskImageSelectPath diskImageSelectPath = new DiskImageSelectPath(m_strServerName, null, null, Constants.SQLServer, ApplicationDetails.ExePath);
                diskImageSelectPath.m_BkpSetSizeValue = lblSQLBkpSet_TotalSize_Val.Text;
                diskImageSelectPath.localDiskImageSelectPath.ScanForBackupSet = false;
                diskImageSelectPath.localDiskImageSelectPath.Text = LocalizationUtility.GetLocalizedMessage("STRING_SELECT_BACKUP_DESTINATION");
                diskImageSelectPath.localDiskImageSelectPath.ToBackup = false;
                diskImageSelectPath.onlineDiskImageSelectPath.ToBackup = false;

                if (txtBackupDest.Text.Trim().Length > 0)
                {
                    diskImageSelectPath.localDiskImageSelectPath.CurrentLocation = this.txtBackupDest.Text.Trim();
                }

                System.Windows.Forms.Form parentForm = this.FindForm();
                Rectangle screenRectangle = parentForm.RectangleToScreen(parentForm.ClientRectangle);
                // Title bar height is the client area's screen top minus the form's top. For
                // example, a form at Top 100 with Height 600, a 30-pixel title and a
                // 400-pixel-high dialog places the dialog at 100 + 30 + (300 − 200) = 230.
                int titleHeight = screenRectangle.Top - parentForm.Top;

                if (this.FindForm() != null)
                {
                    diskImageSelectPath.Left = this.FindForm().Left + ((this.FindForm().Width) / 2) - (diskImageSelectPath.Width / 2);
                    diskImageSelectPath.Top = this.FindForm().Top + titleHeight + (((this.FindForm().Height) / 2) - (diskImageSelectPath.Height / 2));
                }

                if (diskImageSelectPath.ShowDialog() == DialogResult.OK)
                {
                    txtBackupDest.Text = diskImageSelectPath.localDiskImageSelectPath.CurrentLocation;
                    this.btnSqlBkpSchNow.Focus();

                }
                else
                {
                    // Cancelling clears the destination, and CheckIsSpaceAvailable then skips its
                    // check because the path is empty.
                    txtBackupDest.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).Write_Trace("rbBrowseDest_CheckedChanged : " + ex.ToString());
            }
        }

        #endregion
        #region Buttonhovercolorevent
        private void btnSaveBkpSet_MouseHover(object sender, EventArgs e)
        {
            btnSaveBkpset.ButtonColor = UserControls.Utility.StandardColorPalette.TileHoverColor;
        }
        private void btnSaveBkpSet_Leave(object sender, EventArgs e)
        {
            btnSaveBkpset.ButtonColor = UserControls.Utility.StandardColorPalette.DefaultButtonColor;
        }
      
        private void btnDataBrowse_MouseHover(object sender, EventArgs e)
        {
            btnDataBrowse.ButtonColor = UserControls.Utility.StandardColorPalette.TileHoverColor;
        }
        private void btnDataBrowse_Leave(object sender, EventArgs e)
        {
            btnDataBrowse.ButtonColor = UserControls.Utility.StandardColorPalette.DefaultButtonColor;
        }
        private void btnLogBrowse_MouseHover(object sender, EventArgs e)
        {
            btnLogBrowse.ButtonColor = UserControls.Utility.StandardColorPalette.TileHoverColor;
        }
        private void btnLogBrowse_Leave(object sender, EventArgs e)
        {
            btnLogBrowse.ButtonColor = UserControls.Utility.StandardColorPalette.DefaultButtonColor;
        }
        #endregion

        #region ReStore_HelperFunctions
        private void btnRestore_Click(object sender, EventArgs e)
        {
            // Works in two steps. The first click, while the top message is hidden, switches to
            // the restore entry view and returns. The next click saves the settings and attempts
            // the restore.
            this.Parent.Cursor = Cursors.WaitCursor;

            if (!lblTopMessage.Visible)
            {
                // Clears progress or success text left over from an earlier restore, so the entry
                // view starts blank.
                if (lblRestoreProgress.Text == LocalizationUtility.GetLocalizedMessage("RESTORE_IN_PROGRESS") || lblRestoreProgress.Text == LocalizationUtility.GetLocalizedMessage("RESTORE_SUCCESS"))
                {
                    lblRestoreProgress.Text = string.Empty;
                }
                lblTopMessage.Visible = true;
                lblBkpSizeValue.Text = string.Empty;
                lblTotalSize.Text = string.Empty;
                btnRestore.Text = "Back";
                btnSaveBkpset.Visible = true;
                // Every restore panel control is shown, enabled and given focus in turn, so focus
                // ends on the last one that accepts it.
                foreach (Control control in pnlSqlRestore.Controls)
                {
                    control.Visible = true;
                    control.Enabled = true;
                    control.Focus();
                }
                pnlDestinationLocation.Visible = false;

                this.Parent.Cursor = Cursors.Default;
                return;
            }
            // The details are saved before RestoreFromDMPFile runs, whether or not the restore
            // then succeeds.
            SaveDetailsInServerConfigFile();

            // On success the restore entry controls are hidden. On failure only the cursor is
            // reset and the entry view stays as it is.
            if (RestoreFromDMPFile())
            {
                foreach (Control control in pnlSqlRestore.Controls)
                {
                    control.Visible = false;
                }
                lblBkpSizeValue.Visible = false;
                lblBkpSize.Visible = false;
            }
            else
            {
                this.Parent.Cursor = Cursors.Default;
            }
        }
        #endregion
        #region Getting_DatabaseList_From_DMP&Saving_All&Remove_the_Particular_DMP_Files.

        private void Savedatabasedetails(ref List<DMPDetails> dmpDetailslst, string dmpname, string sDatabaseName, string sRstDataPath, string sRstLogPath)
        {
            // DMPDetails is assigned field by field without new, which C# allows only for a struct
            // local once every field is set. The whole value then replaces the entry at
            // selectedIndex, not an entry looked up by dmpname.
            DMPDetails list;
            list.sDMPName = dmpname;
            list.sRstDataBaseName = sDatabaseName;
            list.sRstDataPath = sRstDataPath;
            list.sRstLogPath = sRstLogPath;
            // The source data and log paths are taken from the text boxes rather than kept from
            // the existing entry.
            list.sDMPDataPath = txtDataFileName.Text;
            list.sDMPLogPath = txtLogFileName.Text;
            dmpDetailslst[selectedIndex] = list;
        }
        /// <summary>
        /// Removes the selected row and clears the detail boxes. The entry at index is then
        /// removed, so the list and the rows stay aligned.
        /// </summary>
        private void RemoveDMPFile(int index)
        {
            if (index >= 0)
            {
                lvwRstDatabases.m_ListViewControl.SelectedItems[0].Remove();
                lblDMPFileName.Text = string.Empty;
                txtDatabaseName.Text = string.Empty;
                txtDataFileName.Text = string.Empty;
                txtLogFileName.Text = string.Empty;
                txtRstDataFileName.Text = string.Empty;
                txtRstLogFileName.Text = string.Empty;
                if (dmpDetailsList.Count > 0)
                {
                    // The flag stays raised while the entry is removed, the rows are relabelled
                    // and row 0 is reselected, and is lowered afterwards.
                    isindexchanged = true;
                    dmpDetailsList.RemoveAt(index);
                    
                    // Each remaining row's text is rewritten from the entry at the same index.
                    // This works because the row and the entry were each removed once.
                    foreach (ListViewItem lst in lvwRstDatabases.m_ListViewControl.Items)
                    {
                        lst.Text = dmpDetailsList[lst.Index].sDMPName;
                    }
                    // Selecting the first remaining row raises the selection handler, which loads
                    // that entry into the text boxes.
                    if (lvwRstDatabases.m_ListViewControl.Items.Count > 0)
                        lvwRstDatabases.m_ListViewControl.Items[0].Selected = true;
                    isindexchanged = false;
                }
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
