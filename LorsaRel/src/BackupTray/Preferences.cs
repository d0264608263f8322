/*
 * Builds the tray preferences window and tray icon from resource-dictionary values, resolves the
 * local data paths and UI language, and then shows, hides or opens a dialog depending on the
 * options string it is started with. A background thread subscribes to the shared TCP client's
 * connect, disconnect, message, stop and close events and starts a two-minute service probe. Each
 * probe records its time, sends a TestServerActive command and starts a twenty-second wait timer,
 * which detaches the handlers and rebuilds the client when probe times are still recorded while
 * the service executable runs. Incoming service messages are dispatched by type, and pause state
 * is kept both in IniParams and on the progress form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Web;
using System.Timers;

using BackupTray.Properties;
using IDComponent.Utility;

using System.Reflection.Emit;
using Microsoft.Win32;

using IDComponent.AppResource;
using IDComponent.Localization;
using IDComponent.TCP;
using UserControls.Utility;

/************
 * this form is to input user's preferences for master setting
 * *********/
namespace BackupTray
{
    public partial class Preferences : Form
    {
        #region Local Variables
        private string strSyncConfigFile = string.Empty;
        private string strFileName = string.Empty;
        private string syncToolTipMessage = string.Empty;
        private string strLastMessage = string.Empty;
        private string strLastCode = string.Empty;
        private bool bIsSyncOperationComplete = true;
        private int nSyncProcessID = -1;

        private Dictionary<string, bool> dictExcludeItems = new Dictionary<string, bool>();
        private Dictionary<string, bool> dictPartialExcludeFileItems = new Dictionary<string, bool>();
        private Dictionary<string, bool> dictPartialExcludeFolderItems = new Dictionary<string, bool>();
        

        /// <summary>
        /// Starts at 3, but the constructor sets it to 1 before the check that runs InitializeSync.
        /// </summary>
        int IDRIVEAPPLICATION = 3;
        string strPortable = "";
        string strPortablePath = "";

        /// <summary>
        /// Filled by GetLocalandAppDataPath in the constructor, with the executable's folder plus a
        /// trailing backslash as the fallback; most paths below are built as LOCALPATH + IBCOMMON +
        /// "\\", so that trailing separator matters.
        /// </summary>
        string LOCALPATH = "";
        string FILEPATHNAME = "";
        /// <summary>
        /// Each of the following path and key fields is overwritten in the constructor from the
        /// resource dictionary key of a similar name.
        /// </summary>
        string IBCOMMON = "";
        string IBWINSERVERINI = "";
        string IBWINIDRIVEINI = "";
        string ELMERAIDRIVE = "";
        string SCHDATAFILE = "";
        string OPENFILEPATH = "";
        string BACKUP_LOCATION = "";
        string SCH_TERM_FILE = "";
        string SCH_RESTORE_TERM_FILE = "";
        string EXLUDE_PARTIALFOLDERPATH = "";
        string AppID = string.Empty;
        string IDREGPATH = string.Empty;
        
        string EXE_VERSION_NO = "_100";
        private string SUPPORT_FILE = "avoidbackupforsupport";
        private string RESTORE_SET = "Restore ItemSet";

        #region Variables For Proxy Encryption
        /// <summary>
        /// sUserName stays empty until the constructor reads the "UserName" profile value; the
        /// connect handler sends per-user commands only when it is non-empty.
        /// </summary>
        string sUserName = "", sDTPrvStatus = "", displayusername = "";

        int genPanlLabelsHeight = 6;
       
        /// <summary>
        /// Created during field initialization, so it exists before the constructor body subscribes
        /// to its pause events and sets its UserName.
        /// </summary>
        frmbkpProgress frmProgress = new frmbkpProgress();

        #region Variables For Process Restart
        string strBalloonTipText = "";
        string sSchedulerDateTime = "", sSmallDate = "";
        string sBackupsetname = "";
        string sDesktopName = "";
        #endregion
        #endregion

        #endregion

        private string strCurLanguageCode = string.Empty;
        private string strNextTrfValue = "";
        /// <summary>
        /// Holds the time string of each service probe that has been sent; waittimer_Elapsed clears
        /// it when it rebuilds the client or finds the service stopped.
        /// </summary>
        List<string> serveractivecalls = new List<string>();

        /// <summary>
        /// Service-side state keyed by name: pause handling writes "PauseStatus", the quota timer
        /// reads "ScheduleEmpty" and "DisableAllSchdulers", and a client disconnect clears
        /// everything.
        /// </summary>
        Dictionary<string, string> IniParams = new Dictionary<string, string>();
        List<string> UserList = new List<string>();
        /// <summary>
        /// Fires every 4000 ms once started; each tick switches the tray icon between its
        /// quota-full and normal forms.
        /// </summary>
        System.Timers.Timer quotatimer = new System.Timers.Timer(4000);
        private string BRIVEDOR_GUI_EXE_NAME = "";


        #region "Application Resource Object"

        ResourceManager resourceManager = Resources.ResourceManager;
        #endregion

        /// <summary>
        /// 120000 ms, so the service is probed every two minutes once CreateClient starts this
        /// timer.
        /// </summary>
        System.Timers.Timer servicetestertimer = new System.Timers.Timer(120000);
        /// <summary>
        /// 20000 ms grace period after each probe before the service is judged unresponsive.
        /// </summary>
        System.Timers.Timer waittimer = new System.Timers.Timer(20000);
        string m_SchData = string.Empty;
        string m_Options = string.Empty;

        bool bShowDesktopNotification = true;
        bool bShowBallon = true;

        #region Constructor

        /// <summary>
        /// Only "pref", "proxytab" and "excltab" show the form; "mininstall" shows a balloon and
        /// hides; "min" and "mini" hide, and "mini" also opens schedule management; "schprog" does
        /// nothing; "senderr" opens the error report. All options but "senderr" are compared after
        /// Trim and ToLowerInvariant, while "senderr" must match exactly.
        /// </summary>
        public Preferences(string strOptions, System.Threading.Mutex appMutex)
        {

            // Any exception in this outer block is written to the trace, and every later step of
            // construction is skipped.
            try
            {
                trayIcon = (Icon)resourceManager.GetObject("tray_icon");
                trayIcon_dis = (Icon)resourceManager.GetObject("tray_icon_dis");

                // InitializeComponent gets its own try so a designer failure is only written to
                // Tracefile.txt and construction goes on.
                try
                {
                    InitializeComponent();

                    // When the embedded "tray_icon" resource is missing, the icon is looked up by
                    // the name stored under the "Icon" key, but only when that key holds a
                    // non-empty name.
                    if (trayIcon == null && ResourceDictionary.Resources.GetResource("Icon").Length > 0)
                    {
                        trayIcon = (Icon)resourceManager.GetObject(ResourceDictionary.Resources.GetResource("Icon"));
                    }

                    this.Icon = trayIcon;
                }
                catch (Exception ex)
                {
                    File.WriteAllText(Application.StartupPath + "\\" + IBCOMMON + "\\Tracefile.txt", "Preferences.InitializeComponent: " + ex.Message);
                }
                
                // Setting 1 here means the InitializeSync check later in the constructor always
                // passes once construction gets that far.
                IDRIVEAPPLICATION = 1;
                IDComponent.AppResource.ResourceDictionary.Resources.LoadResources(1);

                m_AppMutex = appMutex;

                IDComponent.Localization.LocalizationResourceManager.Instance.ConfigureLocalizationLanguage();
                // Applied right away so localized text set during construction uses the chosen
                // language; it is applied again after the profile language is read.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage);

                Text = Util.ProductName + " - Proxy Settings";
                lblTitleProxySettings.Text = IDComponent.Utility.Util.ProductName;
                DoubleBuffered = true;

                // Each menu visibility flag is applied only when its resource value is non-empty;
                // bool.Parse accepts just "True" or "False" in any case, and any other value
                // throws into the outer catch.
                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MenuStatus").Length > 0)
                {
                    mnuStatus.Visible = bool.Parse(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MenuStatus"));
                }

                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MenuScheduler").Length > 0)
                {
                    mnuScheduler.Visible = bool.Parse(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MenuScheduler"));
                }

                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MenuWebManagement").Length > 0)
                {
                    mnuWebManagement.Visible = bool.Parse(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MenuWebManagement"));
                }

                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ToolStripSeparator1").Length > 0)
                {
                    toolStripSeparator1.Visible = bool.Parse(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ToolStripSeparator1"));
                }

                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ToolStripMenuItem1").Length > 0)
                {
                    toolStripMenuItem1.Visible = bool.Parse(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ToolStripMenuItem1"));
                }

                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ToolStripMenuItem2").Length > 0)
                {
                    toolStripMenuItem2.Visible = bool.Parse(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ToolStripMenuItem2"));
                }

                // The product name is used later as the balloon tip title.
                strPortable = IDComponent.Utility.Util.ProductName;
                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("StrPortablePath").Length > 0)
                {
                    strPortablePath = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("StrPortablePath");
                }

                if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("GUI_EXE_NAME").Length > 0)
                {
                    BRIVEDOR_GUI_EXE_NAME = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("GUI_EXE_NAME");
                }


                Image prefLogo = Resources.preference_logo;
                if ((prefLogo == null) && (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("TrayLogo").Length > 0))
                {
                    prefLogo = (Image)this.resourceManager.GetObject(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("TrayLogo"));
                }

                pict_Logo.Image = prefLogo;

                // Stacks the version label 2 px above the update button and the logo 2 px above
                // the label; with the button at Top 300, a 15 px label gets Top 283 and a 60 px
                // logo gets Top 221.
                lbl_Version_Pref.Top = btnCheckUpdate.Top - lbl_Version_Pref.Height - 2;
                pict_Logo.Top = lbl_Version_Pref.Top - pict_Logo.Height - 2;

                if (trayIcon == null && ResourceDictionary.Resources.GetResource("NotifyIconTray").Length > 0)
                {
                    trayIcon = (Icon)resourceManager.GetObject(ResourceDictionary.Resources.GetResource("Icon"));
                }
                notifyIconTray.Icon = trayIcon;

                if (trayIcon_dis == null)
                {
                    this.trayIcon_dis = (Icon)resourceManager.GetObject("tray_icon_dis");
                }

                this.IBWINSERVERINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
                this.IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
                this.ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
                this.IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
                this.SCHDATAFILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("schDataFile");
                this.OPENFILEPATH = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("openfilepath");

                this.BACKUP_LOCATION = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("BackupLocation");
                this.SCH_TERM_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("scheduletermfile");
                this.SCH_RESTORE_TERM_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("schedulerestoretermfile");
                this.AppID = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("Id");
                this.EXLUDE_PARTIALFOLDERPATH = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ExclPartFldPath");
                string localPathFileName = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBLocalAppPathFName");
                IDREGPATH = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IDREGPATH");

                FileReadWrite fileRW = new FileReadWrite();
                // Both paths are filled by reference; LOCALPATH comes back empty when no path is
                // found.
                fileRW.GetLocalandAppDataPath(ref LOCALPATH, ref FILEPATHNAME);
                if (LOCALPATH == "")
                {
                    LOCALPATH = Path.GetDirectoryName(Application.ExecutablePath) + (@"\");
                }
                // objUtil is created only here, and every profile read and write below goes
                // through it.
                objUtil = new Util(LOCALPATH, FILEPATHNAME);

                IDComponent.Localization.LocalizationResourceManager.Instance.ConfigureLocalizationLanguage();
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage);

                // Stores the current profile name, with special characters stripped, under
                // "AppProfileUser" in the shared profile file.
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));

                Sync.UserSettingsReaderWriter.SetConfigurationValue(Sync.PathEngine.GetSyncConfigFullFilePath(this.sUserName), Sync.ConfigurationKey.SYNC_CurrentProfile, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));
                // The local path is written to this file only when the file is absent, so an
                // existing record is kept.
                if (File.Exists(FILEPATHNAME + localPathFileName) == false)
                {
                    objUtil.File_WriteAppend(FILEPATHNAME, localPathFileName, LOCALPATH, false, false, 0, System.Text.Encoding.Unicode);
                }
                toolTips.SetToolTip(pictHelp, IDComponent.AppResource.ToolTips.GetLocalizationString("MSG_ONLINE_HELP"));

                m_Options = strOptions;

                string schDataFileContents = "";
                //Added condition as timing issue of service startup
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "COMP", ref schDataFileContents);
                // An empty "COMP" value is taken to mean the profile has no keys yet, and default
                // keys are written.
                if (schDataFileContents.Trim() == "")
                {
                    SetDefaultINIKeys();
                }

                RunDialogHandler = new UserControls.MessageBoxLinkClickedHandler(IDComponent.Utility.Util.DisplayRunDialog);

                frmViewLogs = new UserControls.ViewLogs(this.LOCALPATH, this.FILEPATHNAME);
                frmViewLogs.UserName = this.sUserName;
                // Only an exact "senderr" builds the report form with "FromMain"; every other
                // option passes an empty string.
                if (strOptions == "senderr")
                {
                    frmSendReport = new SendErrorReport("FromMain");
                }
                else
                {
                    frmSendReport = new SendErrorReport("");
                }


                // The window icon is switched to form_icon and hidden from the title bar, while
                // the tray keeps trayIcon.
                this.Icon = Resources.form_icon;
                this.ShowIcon = false;
                DoubleBuffered = true;
                // These styles make the form paint itself fully in WM_PAINT, double-buffered and
                // redrawn on every resize.
                SetStyle(ControlStyles.ResizeRedraw, true);
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);

                // Reads "CurrentLanguage" from the profile, defaulting to "en-US", and sets the
                // thread culture to match.
                ConfigureLocalizationLanguage();
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage);
                frmStatusNotify = new DesktopNotify();
                fw_CDPBkpset = new FileSystemWatcher();
                frm_ManageSch = new ManageScheduler();
                shutDownPopup = new UserControls.ShutDownPopup();
                if (strOptions.Trim().ToLowerInvariant() == "pref")
                {
                    Show();
                }
                else if (strOptions.Trim().ToLowerInvariant() == "proxytab")
                {
                    Show();
                }
                else if (strOptions.Trim().ToLowerInvariant() == "excltab")
                {
                    Show();
                }
                else if (strOptions.Trim().ToLowerInvariant() == "mininstall")
                {
                    // The flag is read and then reset to "0", so the auto-update balloon text
                    // appears only on the first minimized start after it is set.
                    string sAutoUPdate = string.Empty;
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON, this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "NotifyAutoUpdate", ref sAutoUPdate);
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON, this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "NotifyAutoUpdate", "0");

                    notifyIconTray.BalloonTipTitle = strPortable;
                    // A flag of "1" shows the auto-update message; any other value, empty
                    // included, shows the product name followed by the tray help message.
                    notifyIconTray.BalloonTipText = (sAutoUPdate == "1") ? AUTO_UPDATE_MESSAGE : strPortable + LocalizationUtility.GetLocalizedMessage("MSG_TRAY_HELPS");

                    // The icon is cleared and then copied from toolTip1, so the balloon uses
                    // whatever icon that tooltip has.
                    notifyIconTray.BalloonTipIcon = ToolTipIcon.None;
                    notifyIconTray.BalloonTipIcon = toolTip1.ToolTipIcon;
                    // The 20000 ms timeout is a request; the system may show the balloon for a
                    // different length of time.
                    notifyIconTray.ShowBalloonTip(20000);
                    // Explorer is checked only when the application id resource is "1".
                    if (AppID == "1")
                    {
                        CheckandRestartExplorer(this.sUserName);
                    }
                    this.Hide();
                }
                else if ((strOptions.Trim().ToLowerInvariant() == "min") || (strOptions.Trim().ToLowerInvariant() == "mini"))
                {
                    this.Hide();
                    if ((strOptions.Trim().ToLowerInvariant() == "mini"))
                    {
                        // The schedule-management click handler is called directly, with null
                        // sender and arguments.
                        mnuManageAllSchJob_Click(null, null);
                    }
                }
                else if (strOptions.Trim().ToLowerInvariant() == "schprog")
                {
                }
                else if (strOptions == "senderr")
                {
                    // Minimizes and pumps pending messages before hiding, so the form is never
                    // left visible while the report dialog opens.
                    WindowState = FormWindowState.Minimized;
                    Application.DoEvents();
                    this.Hide();
                    OpenSendErrReport();
                }
                // The user name is cleared and then read from the profile; it stays empty when no
                // user is stored there.
                this.sUserName = string.Empty;
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "UserName", ref this.sUserName);
                #region Process Restart Timer
                // Records when this tray instance started, as the reference point for the
                // process-restart logic.
                this.ProcessRestartTimer = DateTime.Now;
                frmProgress.UserName = this.sUserName;
                #endregion
                // CreateClient runs on its own thread, so subscribing to the TCP client and
                // starting the service timer do not hold up the constructor.
                System.Threading.Thread dc = new System.Threading.Thread(CreateClient);
                dc.Start();

                frmProgress.PauseResUpdated += new EventHandler<Util.StatusEventArgs>(this.frmProgress_PauseResUpdated);
                frmProgress.SyncPauseUpdated += new frmbkpProgress.SyncPause(this.frmProgress_SyncPauseUpdated);
                if (IDRIVEAPPLICATION == 1)
                {
                    InitializeSync();
                }
                frmViewLogs.LogItemDeleted += (frmViewLogs_LogItemDeleted);
                RerenderWindow();

                //AutoComplete Items addition
                string fileComponents = string.Empty;
                // Each AutoComp.ini value is a comma-separated list; "proxy1,proxy2,," yields two
                // suggestions because empty entries are dropped.
                objUtil.ReadFromIni(LOCALPATH + IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Server", ref fileComponents);
                if (!string.IsNullOrEmpty(fileComponents))
                {
                    string[] arr = fileComponents.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    AutoCompleteStringCollection source = new AutoCompleteStringCollection();
                    source.AddRange(arr);
                    txtProxyServer.AutoCompleteCustomSource = source;
                }

                fileComponents = string.Empty;
                objUtil.ReadFromIni(LOCALPATH + IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Port", ref fileComponents);
                if (!string.IsNullOrEmpty(fileComponents))
                {
                    string[] arr = fileComponents.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    AutoCompleteStringCollection source = new AutoCompleteStringCollection();
                    source.AddRange(arr);
                    txtProxyPort.AutoCompleteCustomSource = source;
                }

                fileComponents = string.Empty;
                objUtil.ReadFromIni(LOCALPATH + IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Username", ref fileComponents);
                if (!string.IsNullOrEmpty(fileComponents))
                {
                    string[] arr = fileComponents.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    AutoCompleteStringCollection source = new AutoCompleteStringCollection();
                    source.AddRange(arr);
                    txtProxyUsername.AutoCompleteCustomSource = source;
                }

                // SystemEvents.TimeChanged is a static event, so this subscription keeps the form
                // referenced for the life of the process.
                SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in Preferences.Preferences(): " + ex.Message);
            }
        }

        /// <summary>
        /// Called after the system clock or time zone changes; clearing the cached time zone and
        /// culture data makes later DateTime.Now and conversion calls use the new settings, and any
        /// error is only traced.
        /// </summary>
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                objUtil.Write_Trace("SystemEvents TimeChanged triggered from Tray");
                //This to enforce immediate use of new time zone. (V.Imp.)	    
                TimeZoneInfo.ClearCachedData();
                CultureInfo.CurrentCulture.ClearCachedData();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("SystemEvents_TimeChanged tray: " + ex.Message);
            }            
        }

        private void frmViewLogs_LogItemDeleted(object sender, EventArgs e)
        {

            // Tells the service that a log entry was deleted, sending the stored user name and
            // current profile name, with ProfileName set to the Windows user name.
            TCPClientWrapper.Instance.SendMessage(new RemoteManageLogCommand(sUserName, Util.GetCurrentProfilename(), "LogItem") { ProfileName = Environment.UserName });
        }

        #endregion

        /// <summary>
        /// Reads "CurrentLanguage" from the shared profile and makes it the chosen language, using
        /// "en-US" when the value is empty; the previous-language value is cleared, and any
        /// exception is ignored, leaving the earlier choice in place.
        /// </summary>
        public void ConfigureLocalizationLanguage()
        {
            try
            {
                string languageCode = string.Empty;
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "CurrentLanguage", ref languageCode);

                if (string.IsNullOrEmpty(languageCode))
                {
                    languageCode = "en-US";
                }
                IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage = languageCode;
                IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenPrevLanguage = string.Empty;
            }
            catch
            {

            }
        }

        #region Language Localization

        /// <summary>
        /// Re-renders both context menus and the menu tooltips, so their text follows the current
        /// UI culture.
        /// </summary>
        private void RefreshContextMenuStrips()
        {
            LocalizationUtility.RenderContextMenuControls(mnuTray);
            LocalizationUtility.RenderContextMenuControls(notifyIconTray.ContextMenuStrip);

            RenderToolTips();
        }

        private void RenderToolTips()
        {
            mnuQuotaUpgrade.ToolTipText = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_UPGRADEHIGHSTORAGE");
            mnuBriveDorWebsite.ToolTipText = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_ACCESS_FILES_FROM_WEB");
            mnuCheckForUpdate.ToolTipText = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_CHECK_FOR_LATEST_VER");
            mnuProxySettings.ToolTipText = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_PREFERENCES");
            mnuWebManagement.ToolTipText = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_REMOTE_MANAGE");
        }

        #endregion

        /// <summary>
        /// Relays a pause or resume from the progress form: operation type 5 sends a sync pause,
        /// and any other type sends a backup/restore pause. The status is also stored as
        /// "PauseStatus" so IniParams matches what the service was told.
        /// </summary>
        private void frmProgress_PauseResUpdated(object sender, Util.StatusEventArgs e)
        {
            if (this.optype == 5)
            {
                TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PC_Sync_Pause, frmProgress.UserName, e.Status));
            }
            else
            {
                TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PC_Bkp_Rest_Pause, frmProgress.UserName, e.Status));
            }
            AddToIniParams("PauseStatus", e.Status);
        }

        /// <summary>
        /// This method calls on changing quota status
        /// </summary>
        /// <param name="sender"></param>		
        private void quotatimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a timer thread, whose UI culture is set here so the localized
            // tooltip text is in the chosen language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage);
            // The flag makes the icon alternate: one tick shows the quota-full icon and sets the
            // quota-exceeded tooltip, and the next restores the normal icon, so at 4000 ms the
            // icon changes every four seconds.
            if (!this.bOverQuotaIcon)
            {
                // The disabled variant is chosen when either "ScheduleEmpty" or
                // "DisableAllSchdulers" is "1"; missing keys count as not set.
                if ((this.IniParams.ContainsKey("ScheduleEmpty") && this.IniParams["ScheduleEmpty"] == "1") || (this.IniParams.ContainsKey("DisableAllSchdulers") && this.IniParams["DisableAllSchdulers"] == "1"))
                {
                    notifyIconTray.Icon = Resources.tray_quotafull_dis;
                }
                else
                {
                    notifyIconTray.Icon = Resources.tray_quotafull;
                }

                this.bOverQuotaIcon = true;
                lorsaRelToolTipText = LocalizationUtility.GetLocalizedMessage("MSG_QUOTA_EXCEEDED");
            }
            else
            {
                if ((this.IniParams.ContainsKey("ScheduleEmpty") && this.IniParams["ScheduleEmpty"] == "1") || (this.IniParams.ContainsKey("DisableAllSchdulers") && this.IniParams["DisableAllSchdulers"] == "1"))
                {
                    notifyIconTray.Icon = Resources.tray_icon_dis;
                }
                else
                {
                    notifyIconTray.Icon = Resources.tray_icon;
                }
                this.bOverQuotaIcon = false;
            }
        }

        #region TCP Operation
        /// <summary>
        /// Wires the shared TCP client's events and the three timers, then starts the service
        /// probe. ServiceStopped is set true here and becomes false only when
        /// client_clientConnected runs. waittimer_Elapsed also calls this method on a fresh thread
        /// after detaching its handlers, so subscriptions are rebuilt there. Exceptions are
        /// ignored.
        /// </summary>
        private void CreateClient()
        {
            try
            {
                TCPClientWrapper.Instance.clientConnected += new EventHandler<EventArgs>(client_clientConnected);
                TCPClientWrapper.Instance.clientDisconnected += new EventHandler<EventArgs>(Instance_clientDisconnected);
                TCPClientWrapper.Instance.MessageReceived += new MessageReceivedEventHandler(client_MessageReceived);
                TCPClientWrapper.Instance.ServerStopped += new EventHandler<EventArgs>(Instance_ServerStopped);
                TCPClientWrapper.Instance.CloseApp += new EventHandler<EventArgs>(Instance_CloseApp);
                quotatimer.Elapsed += new ElapsedEventHandler(quotatimer_Elapsed);
                servicetestertimer.Elapsed += new ElapsedEventHandler(servicetestertimer_Elapsed);
                servicetestertimer.Start();
                waittimer.Elapsed += new ElapsedEventHandler(waittimer_Elapsed);
                this.ServiceStopped = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Invokes when service closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_CloseApp(object sender, EventArgs e)
        {
            // On a close request the service is marked stopped, and the progress form is hidden
            // with its timer reset and disabled.
            this.ServiceStopped = true;
            this.frmProgress.Visible = false;
            this.frmProgress.ResetTimer();
            this.frmProgress.Hide();
            this.frmProgress.EnableDisableTimer(false);
        }

        private void Instance_ServerStopped(object sender, EventArgs e)
        {
            string uname = string.Empty;
            try
            {
                this.ServiceStopped = true;
                this.frmProgress.Visible = false;
                this.frmProgress.Hide();
                this.frmProgress.ResetTimer();
                this.frmProgress.EnableDisableTimer(false);
                // Besides hiding progress, it writes the same "3" marker to the schedule term file
                // and, when a user name is stored, to that user's backup, local-backup and restore
                // term files. Abort reason "31" is recorded for backup, scheduled backup, restore
                // and scheduled restore.
                objUtil.WriteintoUTF8file(this.LOCALPATH, this.SCH_TERM_FILE, "3", true);
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "UserName", ref uname);
                if (!string.IsNullOrEmpty(uname))
                {
                    objUtil.WriteintoUTF8file(this.LOCALPATH, "backup_term_" + uname + ".txt", "3", true);
                    objUtil.WriteintoUTF8file(this.LOCALPATH, "Localbackup_term_" + uname + ".txt", "3", true);
                    objUtil.WriteintoUTF8file(this.LOCALPATH, "restore_term_" + uname + ".txt", "3", true);
                }
                objUtil.WriteAbortReason("backup", "31");
                objUtil.WriteAbortReason("schbackup", "31");
                objUtil.WriteAbortReason("restore", "31");
                objUtil.WriteAbortReason("schrestore", "31");
            }
            catch
            {
            }
        }

        // This method is to check whether the service had been 
        // restarted or not
        private void servicetestertimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Probes only while the service is not stopped: the probe time is recorded and sent,
            // and the wait timer starts counting down.
            if (!Util.IsServiceStopped())
            {
                string time = DateTime.Now.ToLongTimeString();
                this.serveractivecalls.Add(time);
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.TestServerActive, time));
                this.waittimer.Start();
            }
            else
            {
                // With the service stopped, the schedule data is reset and the schedule term
                // marker "3" is written, the same as the stopped branch of waittimer_Elapsed.
                objUtil.ChangeSchFileData("0", "");//For stop sch begin(scheduler)		            
                this.objUtil.WriteintoUTF8file(this.LOCALPATH, this.SCH_TERM_FILE, "3", true);
            }
        }
        /// <summary>
        /// This method is for checking whether the service is running or not
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void waittimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so it fires only once per probe.
            this.waittimer.Stop();
            // Probe times still recorded while the service executable is running lead to a full
            // client reset.
            if (this.serveractivecalls.Count > 0 && Util.IsExeRunning(ResourceDictionary.Resources.GetResource("SERVICEEXE"), false))//check wheather service is running
            {
                // Service is hanging
                this.serveractivecalls.Clear();
                this.ServiceStopped = true;
                TCPServer.WriteLog("Tray no reply from service" + Environment.NewLine);
                // Handlers are detached before CreateClient runs again, because that method
                // subscribes them anew and would otherwise attach second copies.
                TCPClientWrapper.Instance.clientConnected -= new EventHandler<EventArgs>(client_clientConnected);
                TCPClientWrapper.Instance.MessageReceived -= new MessageReceivedEventHandler(client_MessageReceived);
                TCPClientWrapper.Instance.ServerStopped -= new EventHandler<EventArgs>(Instance_ServerStopped);
                TCPClientWrapper.Instance.CloseApp -= new EventHandler<EventArgs>(Instance_CloseApp);
                servicetestertimer.Elapsed -= new ElapsedEventHandler(servicetestertimer_Elapsed);
                waittimer.Elapsed -= new ElapsedEventHandler(waittimer_Elapsed);
                TCPClientWrapper.Instance.StopListening();
                System.Threading.Thread dc = new System.Threading.Thread(CreateClient);
                dc.Start();
            }
            else if (Util.IsServiceStopped())//check wheather service is stopped if so write false to schdata.txt file
            {
                // A stopped service clears the pending probes and writes the same schedule-stop
                // markers as the probe timer's stopped branch.
                this.serveractivecalls.Clear();
                objUtil.ChangeSchFileData("0", "");//For stop sch begin(scheduler)		            
                this.objUtil.WriteintoUTF8file(this.LOCALPATH, this.SCH_TERM_FILE, "3", true);
            }
        }

        /// <summary>
        /// This method is to clear list values when service is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_clientDisconnected(object sender, EventArgs e)
        {
            // Service-side state is dropped on disconnect so stale values are not used;
            // client_clientConnected calls LoadIniDetails on the next connection.
            this.IniParams.Clear();
        }
        /// <summary>
        /// Invokes when tray registered to the service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_clientConnected(object sender, EventArgs e)
        {
            // The tray registers with "TRAY" before loading ini details and clearing
            // ServiceStopped; the restore-related requests are sent only when a user name is
            // known.
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.TrayCommand, "TRAY"));
            LoadIniDetails();
            this.ServiceStopped = false;
            if (!string.IsNullOrEmpty(this.sUserName))
            {
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.OpeningRestore, this.sUserName));
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.ResOpenFileAvail, this.sUserName));
            }
            TCPServer.WriteTrace("Tray Registered");
        }
        /// <summary>
        /// Invokes when message receives from Service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        private void client_MessageReceived(object sender, TCPMessage message)
        {
            // Types are tested in this order, so a message matching an earlier check never reaches
            // a later branch, and messages of any other type are ignored.
            if (message is ProgressResponse)
            {
                ProgressRecieved(message as ProgressResponse);
            }
            else if (message is TCPCommand)
            {
                RemoteLoadMethod(message as TCPCommand);
            }
            else if (message is PauseCommand)
            {
                ProcessPauseCommand(message as PauseCommand);
            }
            else if (message is BkpRestStopCommand)
            {
                // A stop of backup or restore clears the stored pause status to "0".
                AddToIniParams("PauseStatus", "0");
            }
        }

        /// <summary>
        /// The pause status is always stored, but the progress form is updated only for sync or
        /// backup/restore pauses whose contents are exactly "1" (paused) or "0" (resumed); other
        /// values are just stored.
        /// </summary>
        private void ProcessPauseCommand(PauseCommand message)
        {
            AddToIniParams("PauseStatus", message.Contents);
            if (message.Pausetype == PauseType.PC_Sync_Pause || message.Pausetype == PauseType.PC_Bkp_Rest_Pause)
            {
                if (message.Contents == "1")
                {
                    frmProgress.SetRestPauseStatus(true);
                }
                else if (message.Contents == "0")
                {
                    frmProgress.SetRestPauseStatus(false);
                }
            }
        }
        #endregion
    }
}
