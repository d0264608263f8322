/*
 * Runs the tray side of a background folder-sync process. It starts valvotro.exe, talks to it over
 * a per-user pair of named pipes, and turns the coded status messages that come back into tray
 * tooltips, balloon notifications and an animated tray icon. Settings are kept in INI profiles,
 * read and written through Util, and in per-user sync settings files reached through PathEngine
 * and UserSettingsReaderWriter; several flags are also mirrored in IniParams and sent to other
 * components over TCP. InitializeSync must run before anything that uses the sender pipe or the
 * icon timer, because it creates both. ParseSyncMessage is the hub: pipe traffic arrives there,
 * and the enable, stop, pause and resume paths feed it synthetic codes so they reuse the same
 * tooltip and icon handling.
 */
using CSNamedPipeClient;
using IDComponent.NamedPipes;
using IDComponent.TCP;
using IDComponent.Utility;
using LorsaRel.ViewModels.TCP;
using LorsaRel.View_Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IWshRuntimeLibrary;
using System.Security.Principal;
using System.Threading;
using IDUserControlLib.ViewModels.MessageBoxServices;
using Forms = System.Windows.Forms;
using Ionic.Zip;
using System.Windows;
using Sync;
using System.Linq;
using System.Windows.Threading;
using IDComponent.AppResource;
using System.Web;
using IDUserControlLib.ViewModels.Utility;
using System.ServiceProcess;
using LorsaRel.View_Models.BaseWindow;
using System.ComponentModel;

namespace LorsaRel.ViewModels.Utility
{
    /// <summary>
    /// Relies on objUtil, IniParams, AddToIniParams, LOCALPATH and FILEPATHNAME, which are
    /// inherited from TrayHelper rather than declared here.
    /// </summary>
    public class SyncTrayHelper : TrayHelper
    {
        /// <summary>
        /// Set in ShowHideSyncMenuItem from the IsLoggedIn setting, and true only when that value
        /// equals "True" compared case-insensitively.
        /// </summary>
        private bool bSyncLoggedInStatus = false;
        /// <summary>
        /// -1 stands for no known process id. InitializeSync loads the stored SyncProcID, and
        /// StartOrStopSync replaces it after launching the executable.
        /// </summary>
        private int nSyncProcessID = -1;
        /// <summary>
        /// Starts true, so the first animation tick after construction writes
        /// SyncOperationCompleted "0". The 1014 and 1063 handlers set it true again and write "1",
        /// so the INI key flips once per busy-to-idle change rather than on every tick or message.
        /// </summary>
        private bool bIsSyncOperationComplete = true;
        /// <summary>
        /// Created in InitializeSync. Each message it receives is handed to ParseSyncMessage
        /// through pipeSyncListner_DataReceived.
        /// </summary>
        private NamedPipe pipeSyncListner;
        /// <summary>
        /// Carries the TBIPC commands to the sync process. Methods that call SendMessage on it
        /// without a null check throw before InitializeSync has run, and their catch blocks only
        /// log the error.
        /// </summary>
        private CSNamedPipeClient.NativeNamedPipeClient pipeSyncSender;
        /// <summary>
        /// Mirrors the IsSyncPaused value in the app-data settings file. LoadPauseValue and
        /// ShowHideSyncMenuItem reload it, and PauseResumeSync toggles it.
        /// </summary>
        private bool bIsSyncPaused = false;
        /// <summary>
        /// Only StartOrStopSync assigns this, from a fresh read of SyncEnabled. The other methods
        /// use bSyncEnabled instead.
        /// </summary>
        private bool bIsSyncEnabled = false;
        /// <summary>
        /// Set by code 5001 and cleared only by code 5003. While it is set, codes 1014 and 1002 to
        /// 7009 return before changing the tooltip.
        /// </summary>
        private bool bIsSyncQuotaExceed = false;
        /// <summary>
        /// Raised by StartOrStopSync while valvotro.exe is running. A later call that takes the
        /// not-running branch writes SyncFolderChanged "0" and clears it.
        /// </summary>
        private bool bIsSyncFolderChanged = false;
        private bool bIsSyncUptoDate = false;
        /// <summary>
        /// Path of the per-user sync config file. LoadIniDetails and ShowHideSyncMenuItem fill it;
        /// StartOrStopSync empties it after handling a restart trigger so that its next call
        /// rebuilds it.
        /// </summary>
        private string strSyncConfigFile = string.Empty;
        private string syncRecentListFilePath = string.Empty;
        private string sUserName = string.Empty;
        /// <summary>
        /// In-memory copy of the SyncEnabled INI key. Every method that writes that key also
        /// updates this field and IniParams["SyncEnabled"], so all three stay in step.
        /// </summary>
        private bool bSyncEnabled = false;
        /// <summary>
        /// Root folder read in ShowHideSyncMenuItem. OpenFolder relies on it; the local variable of
        /// the same name in EnableSync does not update it.
        /// </summary>
        private string syncFolder = string.Empty;
        private string syncAppDataFilePath = string.Empty;
        private List<System.Drawing.Icon> lstIcons;
        private List<System.Drawing.Icon> lstIcons_disable;
        /// <summary>
        /// Steps the tray icon through its frames while sync activity is reported. It exists only
        /// after InitializeSync has run.
        /// </summary>
        private DispatcherTimer iconAnimator;
        /// <summary>
        /// Frame counter for iconAnimator_Tick; only its value modulo 5 matters.
        /// </summary>
        int syncImageIndex = 0;
        /// <summary>
        /// Set by the 1063 pause message and cleared by 1061 and LoadPauseValue. While it is set,
        /// the status codes leave the paused tooltip in place instead of replacing it.
        /// </summary>
        private bool bPauseUpdateFlag = false;
        private bool isMenuVisible = false;
        /// <summary>
        /// Codes that must not restart the icon animation in ParseSyncMessage's final bookkeeping.
        /// Without this set, a 1014 would restart the animation it has just stopped.
        /// </summary>
        private static readonly HashSet<string> ExcludedMessagesForIconAnimation = new HashSet<string> { "1014", "1062", "7004" };
        public bool GetSyncEnabledStatus
        {
            get
            {
                return bSyncEnabled;
            }
        }

        /// <summary>
        /// Reads iconAnimator directly, so this throws if it is read before InitializeSync has
        /// created the timer.
        /// </summary>
        public bool GetIconAnimatorEnabledStatus
        {
            get
            {
                return iconAnimator.IsEnabled;
            }
        }

        /// <summary>
        /// Resource names looked up once in the constructor and joined with AppPath or LOCALPATH to
        /// build INI locations. IBWINSERVERINI is static, so every construction overwrites the
        /// single shared value.
        /// </summary>
        public string IBCOMMON { get; private set; }
        public string IBWINIDRIVEINI { get; private set; }
        public string ELMERAIDRIVE { get; private set; }
        public string SCHDATAFILE { get; private set; }
        public static string IBWINSERVERINI { get; private set; }
        public string AppPath { get; private set; }
        public string ExePath { get; private set; }
        /// <summary>
        /// Resolves the resource names and paths, creates the Util helper, and loads the current
        /// user name from the shared INI. Pipes and the timer are left to InitializeSync.
        /// </summary>
        public SyncTrayHelper()
        {
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            SCHDATAFILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("schDataFile");
            IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINSERVERINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            AppPath = Util.GetAppDataPath();
            ExePath = AppDomain.CurrentDomain.BaseDirectory;
            objUtil = new Util(AppPath, ExePath);
            // The user name sits under the ELMERAIDRIVE section of IBWINIDRIVEINI in the common
            // folder. ShowHideSyncMenuItem, CheckandRestartExplorer and ParseSyncMessage read the
            // same key.
            objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
            strLastMessage = string.Empty;
            strFileName = string.Empty;
            strLastCode = string.Empty;
            syncToolTipMessage = string.Empty;
            syncAppDataFilePath = string.Empty;
        }

        /// <summary>
        /// Must run once before any pipe or animation work. It creates the icon timer and both
        /// pipes, announces itself to the sync process unless paused, and restores the last known
        /// sync process id.
        /// </summary>
        public void InitializeSync(string sUserName, Util objUtil)
        {

            try
            {
                // Only the parameter is refilled here; the field is updated from it a few lines
                // below.
                if (string.IsNullOrEmpty(sUserName))
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);

                iconAnimator = new DispatcherTimer();
                // 200 ms per tick, so a full five-frame cycle of the icon takes one second.
                iconAnimator.Interval = new TimeSpan(0, 0, 0, 0, 200);
                iconAnimator.Tick += new EventHandler(iconAnimator_Tick);

                this.objUtil = objUtil;
                this.sUserName = sUserName;

                pipeSyncListner = new NamedPipe();
                // Both pipe names are built from the current user: this process listens on
                // SyncReceiver plus the user, and sends on the same name with a trailing 2.
                pipeSyncListner.PipeName = @"\\.\pipe\" + string.Format("SyncReceiver{0}", Util.CurrentUser(Util.GetLocalPath()));
                pipeSyncListner.DataReceived += pipeSyncListner_DataReceived;
                pipeSyncListner.Start();
                pipeSyncSender = new CSNamedPipeClient.NativeNamedPipeClient();
                pipeSyncSender.PipeName = @"\\.\pipe\" + string.Format("SyncReceiver{0}2", Util.CurrentUser(Util.GetLocalPath()));

                // Whether the paused branch runs depends on bIsSyncPaused having been loaded
                // earlier by LoadPauseValue or ShowHideSyncMenuItem; otherwise the field is still
                // false from construction.
                if (pipeSyncSender != null && !bIsSyncPaused)
                {
                    pipeSyncSender.SendMessage("TBIPC105");
                    bSyncEnabled = true;
                }
                else if (bIsSyncPaused)
                {
                    // A synthetic 1063 puts the tooltip and icon into the paused state through the
                    // normal message path.
                    ParseSyncMessage("1063||" + LocalizationUtility.GetLocalizedMessage("PAUSED"));
                }

                string sSyncID = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncProcID", ref sSyncID);
                // A failed TryParse leaves 0 in nSyncProcessID, so it is set back to the -1
                // sentinel. For example, an empty or "abc" SyncProcID both end as -1.
                if (string.IsNullOrEmpty(sSyncID) || !int.TryParse(sSyncID, out nSyncProcessID))
                {
                    nSyncProcessID = -1;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.InitializeSync : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the dispatcher every 200 ms while the animation is on. It advances the icon
        /// frame and, on the first tick after an idle state, records that a sync operation has
        /// started.
        /// </summary>
        void iconAnimator_Tick(object sender, EventArgs e)
        {
            try
            {
                // When either scheduler flag is set, frames 0 to 4 are used, otherwise frames 5 to
                // 9. For example, syncImageIndex 12 gives 12 % 5 = 2, so TrayIconIndex 2 or 7.
                if (TrayViewModelService.Instance.SchedulerHelper.GetbNoSchEvent || TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch)
                {
                    TrayViewModelService.Instance.TrayIconIndexValue = (TrayViewModelService.TrayIconIndex)(syncImageIndex % 5);
                }
                else
                {
                    TrayViewModelService.Instance.TrayIconIndexValue = (TrayViewModelService.TrayIconIndex)((syncImageIndex % 5) + 5);
                }
                ++syncImageIndex;
                // Resets the counter to keep it bounded; only the remainder modulo 5 affects which
                // frame is shown.
                if (syncImageIndex > 50000)
                    syncImageIndex = 0;

                // Writes SyncOperationCompleted "0" only once per busy period; the flag stays
                // false until a 1014 or 1063 message sets it back.
                if (bIsSyncOperationComplete == true)
                {
                    bIsSyncOperationComplete = false;
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncOperationCompleted", "0");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.iconAnimator_Tick : " + ex.Message);
            }
        }

        public void UpdateSyncProgress(string progress)
        {
            try
            {
                if (progress.Contains("\"\""))
                {
                    // Loops because a single Replace pass only halves a run: four quotes become
                    // two, then one.
                    while (progress.Contains("\"\""))
                    {
                        progress = progress.Replace("\"\"", "\"");
                    }

                }
                progress = progress.Replace('"', '\'');
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.iconAnimator_Tick : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the localized up-to-date text whatever the current sync state is.
        /// </summary>
        public string GetSyncStaus()
        {
            return LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILES_ARE_UPTODATE");
        }

        /// <summary>
        /// Loads sync-related INI values into IniParams, refreshes the per-user file paths, and
        /// finishes by reloading the pause state. StartOrStopSync later acts on the IniParams
        /// entries stored here.
        /// </summary>
        public void LoadIniDetails(string sUserName)
        {
            try
            {
                string notifyUsers = string.Empty;
                string syncEnabled = string.Empty;
                string webUnlink = string.Empty;
                string restartSync = string.Empty;
                string syncFolderChanged = string.Empty;
                string syncPasswordReset = string.Empty;

                // These paths must be set before LoadPauseValue, which reads the app-data file,
                // runs at the end of this method.
                strSyncConfigFile = PathEngine.GetSyncConfigFullFilePath(sUserName);
                syncAppDataFilePath = PathEngine.GetSyncAppDataFullFilePath(sUserName);
                syncRecentListFilePath = PathEngine.GetSyncRecentListFullFilePath(sUserName);

                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "NotifyUsers", ref notifyUsers);
                AddToIniParams("NotifyUsers", notifyUsers);
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", ref syncEnabled);
                // A missing SyncEnabled is stored as "0", and bSyncEnabled becomes true only for
                // exactly "1". For example, "1 " with a trailing space counts as disabled here.
                if (!string.IsNullOrEmpty(syncEnabled))
                {
                    AddToIniParams("SyncEnabled", syncEnabled);
                    bSyncEnabled = (syncEnabled == "1") ? true : false;
                }
                else if (syncEnabled == string.Empty)
                {
                    AddToIniParams("SyncEnabled", "0");
                    bSyncEnabled = false;
                }

                // Clears the tooltip and stops the animation whenever sync is off, so no stale
                // busy icon stays visible.
                if (!bSyncEnabled)
                {
                    ResetTrayIcon();
                }
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "WebUnlink", ref webUnlink);

                if (!string.IsNullOrEmpty(webUnlink))
                {
                    AddToIniParams("WebUnlink", webUnlink);
                }
                else if (webUnlink == string.Empty)
                {
                    AddToIniParams("WebUnlink", "0");
                }

                // RestartSync lives in the shared IBWINIDRIVEINI rather than the per-user file.
                // StartOrStopSync writes "0" back through the same AppPath + \ + IBCOMMON location
                // after acting on it.
                objUtil.ReadUserProfile(AppPath + @"\" + IBCOMMON, IBWINIDRIVEINI, "Sync", "RestartSync", ref restartSync);
                if (!string.IsNullOrEmpty(restartSync))
                {
                    AddToIniParams("RestartSync", restartSync);
                }

                // syncFolderChanged and SyncPasswordReset are added only when present, so
                // StartOrStopSync's ContainsKey checks see them as absent when they were never
                // written.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "syncFolderChanged", ref syncFolderChanged);
                if (!string.IsNullOrEmpty(syncFolderChanged))
                {
                    AddToIniParams("syncFolderChanged", syncFolderChanged);
                }

                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", ref syncPasswordReset);
                if (!string.IsNullOrEmpty(syncPasswordReset))
                {
                    AddToIniParams("SyncPasswordReset", syncPasswordReset);
                }

                LoadPauseValue();
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.LoadIniDetails: " + ex.Message);
            }
        }

        /// <summary>
        /// strLastMessage and strLastCode record the last non-pause status; PauseResumeSync replays
        /// them on resume. strFileName holds the file or folder named by the latest message, for
        /// OpenSyncExplorerPath.
        /// </summary>
        private string strLastMessage;
        private string strFileName;
        private string strLastCode;
        private string syncToolTipMessage;

        /// <summary>
        /// Decides from INI and settings values which sync menu items are visible and enabled, and
        /// refreshes the cached folder, login and pause state. Each early return leaves the
        /// remaining TrayViewModelService flags as they were.
        /// </summary>
        internal void ShowHideSyncMenuItem(string sUserName)
        {
            try
            {
                string sSyncProperty = string.Empty;
                if (string.IsNullOrEmpty(sUserName))
                {
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                }
                bool bSyncEnabledforaccount = false;
                string syncstat = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", ref syncstat);
                // Only a trimmed value of exactly "1" counts as enabled for the account.
                bSyncEnabledforaccount = (syncstat.Trim() == "1") ? true : false;
                

                string bSyncPaused = string.Empty;
                strSyncConfigFile = PathEngine.GetSyncConfigFullFilePath(sUserName);
                syncAppDataFilePath = PathEngine.GetSyncAppDataFullFilePath(sUserName);
                syncRecentListFilePath = PathEngine.GetSyncRecentListFullFilePath(sUserName);
                // bSyncPaused first holds the IsLoggedIn value and is reused further down for
                // IsSyncPaused.
                bSyncPaused = UserSettingsReaderWriter.GetConfigurationValue(syncAppDataFilePath, ConfigurationKey.IsLoggedIn);
               
                bSyncLoggedInStatus = (string.IsNullOrEmpty(bSyncPaused) == false && string.Compare(bSyncPaused, "True", true) == 0);
               
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sSyncProperty);
                // A DATACENTER of privatecloud, in any letter case, turns off the sync status and
                // skips every other menu decision.
                if (sSyncProperty.ToLowerInvariant() == "privatecloud")
                {
                    TrayViewModelService.Instance.UpdateSyncStatus = false;
                    return;
                }

                string strHasSyncAccount = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "HasSyncAccount", ref strHasSyncAccount);

                // The sync menu is hidden when the account has no sync account flag, the flag is
                // "0", or SyncEnabled is not "1".
                if (string.IsNullOrEmpty(strHasSyncAccount) || strHasSyncAccount.Trim() == "0" || !bSyncEnabledforaccount)
                {
                    TrayViewModelService.Instance.UpdateIsSyncVisible = false;
                    return;
                }
                else
                {
                    TrayViewModelService.Instance.UpdateIsSyncVisible = true;
                    // The folder item stays disabled until a real root folder is found just below.
                    TrayViewModelService.Instance.UpdateIsSyncFolderEnable = false;
                    syncFolder = UserSettingsReaderWriter.GetConfigurationValue(strSyncConfigFile, ConfigurationKey.SYNCROOT);
                    if (bSyncEnabledforaccount)
                    {
                        // An empty root, or one equal to the SyncRoot key name compared
                        // case-insensitively, is treated as not yet configured and disables the
                        // sync menu.
                        if (string.IsNullOrEmpty(syncFolder) || (string.Compare(syncFolder, ConfigurationKey.SyncRoot.ToString(), true) == 0))
                        {
                            TrayViewModelService.Instance.UpdateIsSyncMenuEnable = false;
                            return;
                        }
                        else
                        {
                            TrayViewModelService.Instance.UpdateIsSyncMenuEnable = true;
                            TrayViewModelService.Instance.UpdateIsSyncFolderEnable = true;
                        }
                    }
                    TrayViewModelService.Instance.UpdateSyncStatus = bSyncEnabledforaccount;

                    if (!bSyncEnabledforaccount)
                    {
                        string strMachineDeleteStatus = string.Empty;
                        objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", ref strMachineDeleteStatus);
                        if (string.IsNullOrEmpty(strMachineDeleteStatus) || strMachineDeleteStatus == "0")
                        {
                            if (!string.IsNullOrEmpty(syncFolder) )
                            {
                                if (string.Compare(syncFolder, ConfigurationKey.SyncRoot.ToString(), true) != 0)
                                {
                                    TrayViewModelService.Instance.UpdateIsSyncFolderEnable = true;
                                }
                            }
                        }


                        return;
                    }
                    // Pause state is re-read from the app-data file so the pause menu item matches
                    // what the sync process stored.
                    bSyncPaused = UserSettingsReaderWriter.GetConfigurationValue(syncAppDataFilePath, ConfigurationKey.IsSyncPaused);
                    bIsSyncPaused = string.IsNullOrEmpty(bSyncPaused) == false && string.Compare(bSyncPaused, "True", true) == 0;
                    if (bIsSyncPaused)
                    {
                        TrayViewModelService.Instance.UpdateSyncPause = true;
                    }
                    else
                    {
                        TrayViewModelService.Instance.UpdateSyncPause = false;
                    }
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.ShowHideSyncMenuItem : " + ex.Message);
            }
        }

        /// <summary>
        /// Opens Explorer with the given item selected, resolving obj against the configured sync
        /// root. It depends on strSyncConfigFile having been set by LoadIniDetails or
        /// ShowHideSyncMenuItem.
        /// </summary>
        internal void FileOpenCommand(string obj)
        {
            try
            {
                string folderPath = UserSettingsReaderWriter.GetConfigurationValue(strSyncConfigFile, ConfigurationKey.SYNCROOT);

                if (!string.IsNullOrEmpty(folderPath))
                {
                    if (!folderPath.EndsWith("\\"))
                    {
                        folderPath = folderPath + "\\";
                    }

                    // Backslashes are trimmed from both ends of obj before joining. For example,
                    // root D:\Cloud and obj \docs\a.txt\ give D:\Cloud\docs\a.txt.
                    string destFolderPath = folderPath + obj.Trim('\\');

                    // The path is quoted so that spaces survive Explorer's argument parsing.
                    string arg = @"/select, " + "\"" + destFolderPath + "\"";
                    System.Diagnostics.Process.Start("explorer.exe", arg);

                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.FileOpenCommand : " + ex.Message);
            }
        }

        /// <summary>
        /// Parses the RecentlySynced value as name|count entries separated by slashes. For example,
        /// "a.txt|3/b.doc|1" gives {a.txt: 3, b.doc: 1}.
        /// </summary>
        internal Dictionary<string, int> GetSyncRecentFiles()
        {
            try
            {
                Dictionary<string, int> recentFiles = new Dictionary<string, int>();
                string[] filePairs = UserSettingsReaderWriter.GetConfigurationValue(syncRecentListFilePath, ConfigurationKey.RecentlySynced).Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in filePairs)
                {
                    // Empty parts are dropped, so an entry such as "|3" splits to a single element
                    // and is skipped by the length check.
                    string[] pair = item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (pair.Length > 1 && !string.IsNullOrEmpty(pair[0]))
                    {
                        // A repeated name or a non-numeric count throws here, and the catch then
                        // returns an empty dictionary instead of the entries parsed so far.
                        recentFiles.Add(pair[0], int.Parse(pair[1]));
                    }
                }
                return recentFiles;
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.GetSyncRecentFiles : " + ex.ToString());
                return new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// Asks for confirmation, then turns sync off in the sync process, the settings, the INI
        /// profile, IniParams and over TCP, and removes the desktop shortcut. Unlike most methods
        /// here, it has no catch, so any exception reaches the caller.
        /// </summary>
        internal void StopSyncCommand(string sUserName)
        {
            var result = BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_VALVOTRO_DISABLE_MSG"), PopupType.CONFIRMATION, WindowType.PopUp, false);
            if (!result)
                return;
            if (pipeSyncSender != null)
            {
                // The ReInitialized and ExecuteInit flags are written to the app-data file only
                // when a sender pipe exists, together with the TBIPC104 command.
                pipeSyncSender.SendMessage("TBIPC104");
                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ReInitialized, "True");
                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ExecuteInit, "False");
            }

            objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
            bSyncEnabled = false;
            IniParams["SyncEnabled"] = "0";

            // A synthetic 1062 matches no case in ParseSyncMessage. It only refreshes
            // ShowSyncToolTip and records 1062 as the last code, and it does not start the
            // animation because 1062 is in the excluded set.
            ParseSyncMessage("1062");
            TCPTrayClientOperations.Instance.SendMessage(new TCPCommand(Commands.SYNC_ENABLED, "0"));
            DeleteShortcut();
            ShowHideSyncMenuItem(sUserName);
        }

        /// <summary>
        /// Turns sync on. It settles the root folder, asks for verification if the account was
        /// unlinked on the web, starts valvotro.exe when possible, marks SyncEnabled in every
        /// mirror, refreshes Explorer, the shortcuts and the menus, and opens the folder.
        /// </summary>
        internal void EnableSync(string sUserName)
        {
            bool win_status = false;
            try
            {
                string syncConfigFile = PathEngine.GetSyncConfigFullFilePath(sUserName);
                string syncFolder = UserSettingsReaderWriter.GetConfigurationValue(syncConfigFile, ConfigurationKey.SYNCROOT);
                // An unset or placeholder root is replaced by the default path from PathEngine,
                // which is then written back to the config file below.
                if (string.IsNullOrEmpty(syncFolder) || (string.Compare(syncFolder, ConfigurationKey.SyncRoot.ToString(), true) == 0))
                {
                    syncFolder = PathEngine.GetBriveDorSyncExplorerPath(syncConfigFile, sUserName);
                }
                string sWebunlink = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "WebUnlink", ref sWebunlink);
                win_status = false;
                
                // WebUnlink "1" is written by the 9000 message handler. Enabling then needs the
                // verification dialog, and success clears WebUnlink back to "0".
                if(sWebunlink == "1")
                {
                    string pwd = string.Empty;
                    if (sUserName != "")
                    {
                        objUtil.Read_File(AppPath + IBCOMMON + @"\" + sUserName.Trim() + @"\", sUserName.Trim() + ".txt", ref pwd);
                        pwd = Util.DecryptPwd(pwd);
                    }

                    // Dispatcher.Invoke blocks until the dialog closes, so win_status already
                    // holds the dialog's result when it is checked right after.
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        SyncVerifyWindow obj = new SyncVerifyWindow();
                        obj.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        obj.ShowDialog();
                        win_status = obj._status;
                        if (obj._status == true)
                        {
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName.Trim() + @"\", IBWINSERVERINI, "Sync", "WebUnlink", "0");
                        }
                    }));
                    if (!win_status)
                        return;
                }

                // The root is saved before the executable starts, so valvotro.exe reads the
                // resolved folder.
                UserSettingsReaderWriter.SetConfigurationValue(syncConfigFile, ConfigurationKey.SYNCROOT, syncFolder);

                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ReInitialized, "True");
                //Create Favourite Shortcut
                CreateFavouriteShortcut CreateFavouriteShortcut = new CreateFavouriteShortcut();
                CreateFavouriteShortcut.Create(sUserName);

               
                try
                {
                    string fpath = Forms.Application.StartupPath;

                    string sSyncMoving = string.Empty;
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncMoving", ref sSyncMoving);
                    if (string.IsNullOrEmpty(sSyncMoving))
                    {
                        sSyncMoving = "0";
                    }
                    // The executable is started only when the config file exists and SyncMoving is
                    // "0"; a missing SyncMoving counts as "0".
                    if (System.IO.File.Exists(syncConfigFile) && sSyncMoving.Trim() == "0")
                    {
                        objUtil.CopySync64BitExes(sUserName); 
                        Process proc = null;

                        System.Diagnostics.ProcessStartInfo ProcInfo = new System.Diagnostics.ProcessStartInfo();
                        if (!fpath.EndsWith("\\"))
                        {
                            fpath = fpath + @"\";
                        }
                        ProcInfo.FileName = System.IO.Path.Combine(fpath, "Sync", "valvotro.exe");
                        ProcInfo.Arguments = sUserName;
                        ProcInfo.CreateNoWindow = true;
                        ProcInfo.UseShellExecute = false;
                        ProcInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        if (System.IO.File.Exists(ProcInfo.FileName))
                        {
                            string email = UserSettingsReaderWriter.GetConfigurationValue(syncConfigFile, ConfigurationKey.EMAIL);
                            string password = UserSettingsReaderWriter.GetConfigurationValue(syncConfigFile, ConfigurationKey.PWD);

                            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                            {
                                objUtil.Write_TrayTrace("Sync details are empty.");
                                // This return leaves EnableSync entirely, so SyncEnabled is not
                                // written and no desktop shortcut or folder window follows.
                                return;
                            }
                            proc = Process.Start(ProcInfo);
                            // The new PID is stored under SyncProcID, the key that InitializeSync
                            // reads back on the next start.
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncProcID", proc.Id.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_TrayTrace("Error in first try block SyncTrayHelper.EnableSync : " + ex.Message);
                }

                // Reached even when the executable was not started or the inner block failed,
                // since that block only logs its errors.
                objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", "1");
                bSyncEnabled = true;
                IniParams["SyncEnabled"] = "1";

                ParseSyncMessage("1062");
                // Runs after SyncEnabled is "1" because CheckandRestartExplorer returns early
                // unless it reads that value.
                CheckandRestartExplorer(sUserName);
                TCPTrayClientOperations.Instance.SendMessage(new TCPCommand(Commands.SYNC_ENABLED, "1"));
                CreateShortcut(syncFolder);
                ShowHideSyncMenuItem(sUserName);

                try
                {
                    // The folder is opened last, with a trailing backslash and surrounding quotes
                    // added, and any failure to open it is only logged.
                    Thread.Sleep(100);
                    if (!syncFolder.EndsWith("\\"))
                    {
                        syncFolder = syncFolder + "\\";
                    }
                    syncFolder = "\"" + syncFolder + "\"";
                    System.Diagnostics.Process.Start(syncFolder);
                }
                catch (Exception ex)
                {
                    objUtil.Write_TrayTrace("Error in second try block SyncTrayHelper.EnableSync : " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in  SyncTrayHelper.EnableSync : " + ex.Message);
            }
        }

        /// <summary>
        /// Places a desktop shortcut to the given folder unless the SHOWDESKTOPICON setting is "0";
        /// an empty or missing setting still creates it.
        /// </summary>
        private void CreateShortcut(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path.Trim()))
                {
                    objUtil.Write_Trace("Error in SyncSettings.CreateShortcut : Shortcut path is empty.");
                    return;
                }

                string showDesktopIcon = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "SHOWDESKTOPICON", ref showDesktopIcon);
                // Only "0" suppresses the shortcut; any other value, including an empty one, lets
                // it be created.
                if (showDesktopIcon == "0")
                    return;

               string strDesktopDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string strCurrentDirectory = Environment.CurrentDirectory;
                IWshRuntimeLibrary.WshShell shell = new WshShell();

                string strShortCutName = Path.Combine(strDesktopDirectory, ShortcutName);
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(strShortCutName);

                shortcut.TargetPath = path;
                // The icon file is taken from the process's current directory, not from the
                // executable's folder.
                shortcut.IconLocation = Path.Combine(strCurrentDirectory, "BriveDorSync.ico");
                shortcut.Description = "Click to open Cloud Drive folder";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in SyncTrayHelper.CreateShortcut : " + ex.Message);
            }
        }

        /// <summary>
        /// Restarts Explorer when the shell-extension DLL's file version differs from the version
        /// recorded in the INI, so a given DLL version causes at most one restart. It does nothing
        /// unless sync is enabled for the user.
        /// </summary>
        public void CheckandRestartExplorer(string sUserName)
        {
            try
            {
                string bSyncEnabled = string.Empty;
                if (string.IsNullOrEmpty(sUserName))
                {
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                }
                if (!string.IsNullOrEmpty(sUserName))
                {
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", ref bSyncEnabled);
                    // Also refreshes bSyncEnabled, so calling this method resynchronizes the field
                    // with the INI file.
                    this.bSyncEnabled = (bSyncEnabled == "1") ? true : false;
                    if (bSyncEnabled != "1")
                        return;
                }
                else
                {
                    return;
                }

                string sSyncdllVer = string.Empty;
                string sDLLPath = string.Empty;

                // The DLL file name is chosen by the operating system's bitness, and it must sit
                // next to the executable.
                if (Util.Is64BitOperatingSystem)
                {
                    sDLLPath = "ValvoTroIntIcon64.dll";
                }
                else
                {
                    sDLLPath = "ValvoTroIntIcon.dll";
                }

                FileVersionInfo version_info = FileVersionInfo.GetVersionInfo(Forms.Application.StartupPath + "\\" + sDLLPath);
                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, @"Sync", "IDSYNCDLLVER", ref sSyncdllVer);
                // A missing record, or one that differs from the file's version, for instance
                // after the DLL is replaced, triggers the restart. The new version is then stored
                // so the next call sees a match.
                if (string.IsNullOrEmpty(sSyncdllVer) || sSyncdllVer.Trim() != version_info.FileVersion)
                {
                    new RestartExplorer().RestartExplorerExe();
                    Thread.Sleep(10);
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, @"Sync", "IDSYNCDLLVER", version_info.FileVersion);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.CheckandRestartExplorer : " + ex.Message);
            }
        }

        /// <summary>
        /// The desktop shortcut's file name; co-branded builds use the product name instead of the
        /// default. CreateShortcut and DeleteShortcut share it, so both work on the same file.
        /// </summary>
        private string ShortcutName
        {
            get
            {
                string shortcutName = "BriveDor - Cloud Drive.lnk";
                if (Util.IsCoBrandProduct)
                {
                    shortcutName = Util.ProductName + " - Cloud Drive.lnk";
                }
                return shortcutName;
            }
        }

        /// <summary>
        /// OpenFolder()
        /// </summary>
        internal void OpenFolder()
        {
            try
            {
                // Uses the syncFolder field cached by ShowHideSyncMenuItem, so this does nothing
                // until that method has found an existing root folder.
                if (string.IsNullOrEmpty(syncFolder) || !Directory.Exists(syncFolder))
                {
                    objUtil.Write_TrayTrace("Invalid folder path: " + syncFolder);
                    return;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = syncFolder,
                    UseShellExecute = true
                };

                Process process = Process.Start(startInfo);
                if (process == null)
                {
                    objUtil.Write_TrayTrace("Failed to start explorer.");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.OpenFolder : " + ex.Message);
            }
        }

        /// <summary>
        /// IsProcessRunning
        /// </summary>
        /// <param name="pid">process ID</param>
        /// <returns>true/false</returns>
        private bool IsProcessRunning(int pid)
        {
            try
            {
                Process process = Process.GetProcessById(pid);
                return !process.HasExited;
            }
            catch (ArgumentException)
            {
                // No process with this PID exists
                return false;
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Unexpected error in IsProcessRunning: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// StartOrStopSync()
        /// to check if the sync process needs to be started or stopped.
        /// </summary>
        public void StartOrStopSync(string sUserName)
        {
            // Called repeatedly to reconcile valvotro.exe with the settings. While the executable
            // runs, it acts on restart triggers found in IniParams; otherwise it starts the
            // executable when SyncEnabled is "1" and the credentials are present.
            string syncIdTime = string.Empty;
            try
            {
                // The config path is rebuilt here after the running branch below has emptied it,
                // provided a local path is available.
                if (string.IsNullOrEmpty(strSyncConfigFile))
                {
                    string localPath = Util.GetLocalPath();
                    if (!string.IsNullOrEmpty(localPath))
                    {
                        strSyncConfigFile = PathEngine.GetSyncConfigFullFilePath(sUserName);
                    }
                    else
                    {
                        objUtil.Write_TrayTrace("Local path is null. Exiting StartOrStopSync.");
                        return;
                    }
                }

                // The else branch also runs when valvotro.exe is running but bSyncEnabled is
                // false. There it re-reads SyncEnabled and, if that is "1", returns after the
                // three-second recheck finds the process still running.
                if (Util.IsExeRunning("valvotro.exe", false) && bSyncEnabled)
                {
                    string strSyncEnabled = string.Empty;
                    string syncProcessID = string.Empty;

                    // Any one of these triggers is enough: RestartSync "1", SyncEnabled "0" or
                    // SyncFolderChanged "1". For example, IniParams {SyncEnabled: "0"} alone
                    // enters this block.
                    if ((IniParams.ContainsKey("RestartSync") && IniParams["RestartSync"] == "1") ||
                        (IniParams.ContainsKey("SyncEnabled") && IniParams["SyncEnabled"] == "0") ||
                        (IniParams.ContainsKey("SyncFolderChanged") && IniParams["SyncFolderChanged"] == "1"))
                    {
                        if (pipeSyncSender == null)
                        {
                            pipeSyncSender = new CSNamedPipeClient.NativeNamedPipeClient();
                        }

                        // This branch runs only when the SyncFolderChanged key exists and is not
                        // "1"; a missing key falls to the else branch below.
                        if (IniParams.ContainsKey("SyncFolderChanged") && IniParams["SyncFolderChanged"] != "1")
                        {
                            syncIdTime = string.Empty;
                            try
                            {
                                // TBIPC104 is sent only when SyncPasswordReset is present and not
                                // "1"; a missing key skips the send but still marks ReInitialized.
                                if (IniParams.ContainsKey("SyncPasswordReset") && IniParams["SyncPasswordReset"] != "1")
                                {
                                    pipeSyncSender.SendMessage("TBIPC104");
                                    UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ExecuteInit, "False");
                                }
                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_TrayTrace("Pipe exit error: " + ex.Message);
                            }

                            UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ReInitialized, "True");
                            objUtil.Write_TrayTrace("from StartOrStopSync updated ReInitialized to true ");
                        }
                        else
                        {
                            try
                            {
                                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ExecuteInit, "False");
                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_TrayTrace("Pipe logout error: " + ex.Message);
                            }
                            // Recorded so that a later call, once the executable is no longer seen
                            // running, resets SyncFolderChanged to "0" in the INI and in
                            // IniParams.
                            bIsSyncFolderChanged = true;
                        }

                        // RestartSync is cleared in both the INI and IniParams so that one request
                        // causes a single restart pass.
                        if (IniParams.ContainsKey("RestartSync") && IniParams["RestartSync"] == "1")
                        {
                            objUtil.WriteUserProfile(AppPath + @"\" + IBCOMMON, IBWINIDRIVEINI, "Sync", "RestartSync", "0");
                            AddToIniParams("RestartSync", "0");
                        }
                        strSyncConfigFile = string.Empty;
                    }
                }
                else
                {
                    // Completes a folder change noticed by an earlier call while the executable
                    // was still running.
                    if (bIsSyncFolderChanged)
                    {
                        objUtil.WriteUserProfile(AppPath + @"\" + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncFolderChanged", "0");
                        AddToIniParams("SyncFolderChanged", "0");
                        bIsSyncFolderChanged = false;
                    }

                    string strSyncEnabled = string.Empty;
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", ref strSyncEnabled);
                    bIsSyncEnabled = (strSyncEnabled.Trim() == "1") ? true : false;

                    if (bIsSyncEnabled)
                    {
                        // Blocks the calling thread for three seconds, then checks again, so an
                        // instance that appears within that window is not started a second time.
                        Thread.Sleep(3000);
                        if (Util.IsExeRunning("valvotro.exe", false))
                        {
                            objUtil.Write_TrayTrace("Sync process already running. No need to start again.");
                            return;
                        }
                        string syncProcessID = string.Empty;
                        
                        if (System.IO.File.Exists(PathEngine.GetSyncConfigFullFilePath(sUserName)))
                        {

                            objUtil.CopySync64BitExes(sUserName);
                            // The executable path comes from FILEPATHNAME here, whereas EnableSync
                            // builds it from the application's startup path.
                            string syncFilePath = Path.Combine(FILEPATHNAME, "Sync", "valvotro.exe");
                            if (!System.IO.File.Exists(syncFilePath))
                            {
                                objUtil.Write_TrayTrace("Sync executable not found at path: " + syncFilePath);
                                return;
                            }

                            string email = UserSettingsReaderWriter.GetConfigurationValue(PathEngine.GetSyncConfigFullFilePath(sUserName), ConfigurationKey.EMAIL);
                            string password = UserSettingsReaderWriter.GetConfigurationValue(PathEngine.GetSyncConfigFullFilePath(sUserName), ConfigurationKey.PWD);

                            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                            {
                                objUtil.Write_TrayTrace("Sync credentials missing. Cannot start sync.");
                                return;
                            }

                            try
                            {
                                var proc = Process.Start(new System.Diagnostics.ProcessStartInfo
                                {
                                    FileName = syncFilePath,
                                    Arguments = sUserName,
                                    CreateNoWindow = true,
                                    UseShellExecute = false,
                                    WindowStyle = ProcessWindowStyle.Hidden
                                });

                                // The PID is kept in memory and written to SyncProcID so
                                // InitializeSync can read it back later.
                                nSyncProcessID = proc.Id;
                                objUtil.WriteUserProfile(Path.Combine(AppPath, IBCOMMON, sUserName), IBWINSERVERINI, "Sync", "SyncProcID", nSyncProcessID.ToString());
                                objUtil.Write_TrayTrace(string.Format("Started sync process (PID: {0}).", nSyncProcessID));

                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_TrayTrace("Failed to start sync process: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.StartOrStopSync : " + ex.Message);
            }
        }

        /// <summary>
        /// Opens Explorer at the item named by the latest message, falling back to its parent
        /// folder and then to the sync root when the item no longer exists.
        /// </summary>
        internal void OpenSyncExplorerPath()
        {
            try
            {
                if (!string.IsNullOrEmpty(strFileName))
                {
                    string folderPath = string.Empty;
                    try
                    {
                        string currentuser = string.Empty;
                        // The user name is re-read from the INI rather than taken from sUserName,
                        // so the root belongs to the currently configured user.
                        objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref currentuser);
                        folderPath = UserSettingsReaderWriter.GetConfigurationValue(PathEngine.GetSyncConfigFullFilePath(currentuser), ConfigurationKey.SYNCROOT);
                        if (!folderPath.EndsWith("\\"))
                        {
                            folderPath = folderPath + "\\";
                        }

                        string targetPath = string.Empty;
                        string arguments = string.Empty;

                        targetPath = folderPath + strFileName;
                        // An existing file is selected in its folder, and an existing directory is
                        // opened.
                        if (System.IO.File.Exists(targetPath))
                        {
                            arguments = "/select, " + "\"" + targetPath + "\"";
                        }
                        else if (Directory.Exists(targetPath))
                        {
                            arguments = "/open, " + "\"" + targetPath + "\"";
                        }
                        else
                        {
                            // Drops the last path segment. For example, docs\old\a.txt becomes
                            // docs\old; a name with no backslash, or one starting with one,
                            // becomes empty and so opens the root. This also overwrites
                            // strFileName.
                            int lastSeparator = strFileName.LastIndexOf('\\');
                            strFileName = lastSeparator > 0 ? strFileName.Substring(0, lastSeparator) : string.Empty;
                            targetPath = folderPath + strFileName;
                            arguments = "/open, " + "\"" + targetPath + "\"";
                            if (!Directory.Exists(targetPath))
                            {
                                targetPath = folderPath;
                                arguments = "/open, " + "\"" + targetPath + "\"";
                            }
                        }

                        System.Diagnostics.Process.Start(@"explorer.exe", arguments);
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_TrayTrace(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in outer try block SyncTrayHelper.OpenSyncExplorerPath : " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the 1051-group codes to resource key names and returns the key itself, not
        /// localized text. Any other code gives an empty string.
        /// </summary>
        private string GetLocalizedStringFor1051(string[] messages)
        {
            string toolTip = string.Empty;
            try
            {
                switch (messages[0])
                {
                    case "1051":
                        toolTip = "MSG_SYNC_DELETING_FILES";
                        break;
                    case "1052":
                        toolTip = "MSG_SYNC_RENAMING_FILES";
                        break;
                    case "1053":
                        toolTip = "MSG_SYNC_CREATING_FOLDER";
                        break;
                    case "1055":
                        toolTip = "MSG_SYNC_MOVING_FILES";
                        break;
                    case "1060":
                        toolTip = "MSG_SYNC_APPLYING_SEL_SYNC";
                        break;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.GetLocalizedStringFor1051 : " + ex.Message);
            }
            return toolTip;

        }

        /// <summary>
        /// Builds the tooltip for the 1002-group codes. 1002 and 1013 format localized text with
        /// message fields, while the other codes return a resource key name or fixed text.
        /// </summary>
        private string GetLocalizedStringFor1002(string[] messages)
        {
            string toolTip = string.Empty;
            string details = string.Empty;
            string strTime = string.Empty;
            try
            {
                switch (messages[0])
                {
                    case "1002":
                        details = string.Empty;
                        // Field layout: [1] is a count and [2] the details. Five or more fields
                        // add a time left, from a number in [3] and a unit D, H, M or S in [4].
                        // With only two fields, reading [2] throws, and the catch returns an empty
                        // tooltip.
                        if (messages.Length > 3)
                        {
                            strTime = string.Empty;
                            if (messages.Length == 4)
                            {
                                details = messages[2];
                            }
                            else if (messages.Length > 4)
                            {
                                int timeValue = 0;
                                if (int.TryParse(messages[3].Trim(), out timeValue))
                                {
                                    if (string.Compare(messages[4], "D", true) == 0)
                                    {
                                        // The singular key is used when the value is 1 or less.
                                        // For example, ["1002","5","docs","2","H"] gives "docs, "
                                        // followed by MSG_SYNC_HOURS_LEFT formatted with 2.
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_DAYS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_DAY_LEFT"), timeValue);
                                    }
                                    else if (string.Compare(messages[4], "H", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_HOURS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_HOUR_LEFT"), timeValue);
                                    }
                                    else if (string.Compare(messages[4], "M", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_MINS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_MIN_LEFT"), timeValue);
                                    }
                                    else if (string.Compare(messages[4], "S", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_SECS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_SEC_LEFT"), timeValue);
                                    }

                                }
                                // An unknown unit or a non-numeric count leaves strTime empty, so
                                // details ends with a comma and a space.
                                details = string.Format("{0}, {1}", messages[2], strTime);
                            }
                        }
                        else
                        {
                            details = messages[2];
                        }
                        // MSG_SYNC_SYNCUP takes the count as {0} and the assembled details as {1}.
                        toolTip = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_SYNCUP"), messages[1], details);
                        break;
                    case "1003":
                        toolTip = "MSG_SYNC_PROCESSING";
                        break;
                    case "1004":
                        toolTip = "MSG_SYNC_SYNCUP_INITIALIZING";
                        break;
                    case "1005":
                        toolTip = "MSG_SYNC_RETRYING";
                        break;
                    case "1006":
                        toolTip = "MSG_SYNC_SYNCDOWN_FAIL";
                        break;
                    case "1013":
                        details = string.Empty;
                        if (messages.Length > 3)
                        {
                            strTime = string.Empty;
                            if (messages.Length == 4)
                            {
                                details = messages[2];
                            }
                            else if (messages.Length > 4)
                            {
                                int timeValue = 0;
                                if (int.TryParse(messages[3].Trim(), out timeValue))
                                {
                                    if (string.Compare(messages[4], "D", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_DAYS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_DAY_LEFT"), timeValue);
                                    }
                                    else if (string.Compare(messages[4], "H", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_HOURS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_HOUR_LEFT"), timeValue);
                                    }
                                    else if (string.Compare(messages[4], "M", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_MINS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_MIN_LEFT"), timeValue);
                                    }
                                    else if (string.Compare(messages[4], "S", true) == 0)
                                    {
                                        strTime = timeValue > 1 ? string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_SECS_LEFT"), timeValue) : string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_SEC_LEFT"), timeValue);
                                    }

                                }
                                details = string.Format("{0}, {1}", messages[2], strTime);
                            }
                        }
                        else
                        {
                            details = messages[2];
                        }
                        // Same layout as the 1002 case, formatted with the MSG_SYNC_SYNCDOWN key.
                        toolTip = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_SYNCDOWN"), messages[1], details);
                        break;

                    case "7002":
                        toolTip = "MSG_SYNC_ACCT_UNDER_MAINTENANCE";
                        break;

                    // Returns fixed English text rather than a resource key.
                    case "7009":                   
                        toolTip = "This BriveDor account has been blocked. Contact your Administrator";
                        break;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.GetLocalizedStringFor1002: " + ex.Message);
            }
            return toolTip;

        }

        /// <summary>
        /// Returns localized text for 7000 and 7003, which ParseSyncMessage then shows as a balloon
        /// under the product-name heading.
        /// </summary>
        private string GetLocalizedStringFor7000(string[] messages)
        {
            string toolTip = string.Empty;
            try
            {
                switch (messages[0])
                {
                    case "7000":
                        toolTip = LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PWD_CHANGED");
                        break;
                    case "7003":
                        toolTip = LocalizationUtility.GetLocalizedMessage("MSG_SYNC_ACCOUNT_CANCELLED");
                        break;
                    case "7009":                      
                        toolTip = "This BriveDor account has been blocked. Contact your Administrator";
                        break;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.GetLocalizedStringFor7000 : " + ex.Message);
            }
            return toolTip;

        }

        /// <summary>
        /// Handling messages from sync.exe.
        /// </summary>
        /// <param name="message">messages from sync.exe</param>
        private void pipeSyncListner_DataReceived(string message)
        {
            ParseSyncMessage(message);
        }

        /// <summary>
        /// ParseSyncMesage to split the sync messages.
        /// </summary>
        /// <param name="syncmessage">sync messages</param>
        private void ParseSyncMessage(string syncmessage)
        {
            // Each message is traced before any filtering, including the codes that are ignored
            // below.
            objUtil.Write_TrayTrace("ParseSyncMessage received message is :" + syncmessage);
            // Re-reads the user name on every message, so every INI path written below follows the
            // user currently configured.
            objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
            if (string.IsNullOrEmpty(syncmessage))
            {
                return;
            }

            bIsSyncUptoDate = false;
            // Fields are separated by "||" and by NUL. For example, "1063||Paused" gives ["1063",
            // "Paused"], and a trailing NUL adds an empty last field.
            string[] messages = syncmessage.Split(new string[] { "||", "\0" }, StringSplitOptions.None);
            bool showMessage = false;
            if (messages.Length == 0)
            {
                return;
            }

            try
            {
                string sendMessage = string.Empty;
                string heading = "Cloud Drive";

                switch (messages[0])
                {
                    // These codes return before the final bookkeeping, so they change neither
                    // strLastCode nor the icon.
                    case "666":
                    case "1008":
                    case "888":
                        return;

                    // Out of space: the tooltip and desktop status are set, the animation stops,
                    // and the icon is chosen from the scheduler flags. Returning early skips the
                    // bookkeeping, so this code is never stored as the last code.
                    case "5001":
                        bIsSyncQuotaExceed = true;
                        TrayViewModelService.Instance.SyncToolTip = "MSG_SYNC_OUTOFSPACE_UPGRADEACCOUNT";
                        this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                        TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = "MSG_SYNC_OUTOFSPACE_UPGRADEACCOUNT";
                        iconAnimator.Stop();
                        // The plain tray icon is used unless both scheduler flags are true, in
                        // which case disabletray is shown.
                        if (!TrayViewModelService.Instance.SchedulerHelper.GetbNoSchEvent || !TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch)
                        {
                            TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.tray;
                        }
                        else
                        {
                            TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.disabletray;
                        }
                        return;
                    // Only a 5003 that arrives while the quota flag is set clears it and replays a
                    // 1014 to show the up-to-date state.
                    case "5003":
                        if (bIsSyncQuotaExceed)
                        {
                            bIsSyncQuotaExceed = false;
                            ParseSyncMessage("1014");
                        }
                        return;
                    case "7004":
                        if (!bPauseUpdateFlag)
                        {
                            TrayViewModelService.Instance.SyncToolTip = "MSG_SYNC_LOW_DISK_SPACE";
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = "MSG_SYNC_LOW_DISK_SPACE";
                        }
                        break;
                    // Up to date: the tooltip is changed unless paused, the operation is marked
                    // complete once, and the animation stops unless sync is paused.
                    case "1014":
                        if (bIsSyncQuotaExceed)
                        {
                            return;
                        }
                        if (!bPauseUpdateFlag)
                        {
                            syncToolTipMessage = string.Empty;
                            sendMessage = string.Empty;
                            bPauseUpdateFlag = false;
                            TrayViewModelService.Instance.SyncToolTip = "MSG_SYNC_FILES_ARE_UPTODATE";
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = "MSG_SYNC_FILES_ARE_UPTODATE";
                            bIsSyncUptoDate = true;
                        }
                        // Pairs with iconAnimator_Tick, which writes "0" to the same key on its
                        // first tick after this sets the flag.
                        if (bIsSyncOperationComplete == false)
                        {
                            bIsSyncOperationComplete = true;
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncOperationCompleted", "1");
                        }

                        if (!bIsSyncPaused)
                        {
                            iconAnimator.Stop();
                            if (!TrayViewModelService.Instance.SchedulerHelper.GetbNoSchEvent || !TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch)
                            {
                                TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.tray;
                            }
                            else
                            {
                                TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.disabletray;
                            }
                        }
                        break;
                    // Takes the value after "id": up to the next comma. For example,
                    // {"id":1201,"m":"x"} gives 1201, which writes IsLoggedIn "False". If there is
                    // no "id": key or no comma after it, Substring throws and the outer catch logs
                    // the error.
                    case "3000":
                        if (messages.Length > 1 && !string.IsNullOrEmpty(messages[1]))
                        {
                            string idJson = messages[1].Trim();
                            int idStart = idJson.IndexOf("\"id\":");
                            switch (idJson.Substring(idStart, idJson.IndexOf(",", idStart) - idStart).Replace("\"id\":", string.Empty).Trim())
                            {
                                case "1204":
                                    break;
                                case "1201":
                                case "1203":
                                    UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.IsLoggedIn, "False");
                                    break;
                            }
                        }
                        break;
                    // Notification codes: the text goes into a balloon, and showMessage skips the
                    // final bookkeeping, so the animation and the last code stay as they were.
                    case "1010":
                    case "1011":
                    case "1012":
                    case "1020":
                    case "1021":
                    case "1030":
                    case "1031":
                    case "1032":
                    case "7001":
                    case "8000":
                        strFileName = string.Empty;
                        if (messages.Length > 1)
                        {
                            sendMessage = GetLocalizedStringFor1010(messages, ref strFileName);
                            showMessage = true;
                        }

                        break;
                    case "1000":
                        if (!bPauseUpdateFlag)
                        {
                            TrayViewModelService.Instance.SyncToolTip = "MSG_SYNC_INITIALIZING";
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = "MSG_SYNC_INITIALIZING";
                        }
                        break;

                    // The tooltip is not changed while paused, but strFileName still takes the
                    // third field, or becomes empty when there is none.
                    case "1051":
                    case "1052":
                    case "1053":
                    case "1055":
                    case "1060":
                        if (messages.Length > 1 && !bPauseUpdateFlag)
                        {
                            TrayViewModelService.Instance.SyncToolTip = GetLocalizedStringFor1051(messages);
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = this.syncToolTipMessage;
                        }
                        strFileName = string.Empty;
                        if (messages.Length > 2)
                        {
                            strFileName = messages[2];
                        }
                        break;

                    // Pause: the tooltip takes the text field and the pause flag is raised, so the
                    // following status codes leave that text in place until 1061 arrives.
                    case "1063":
                        if (bIsSyncOperationComplete == false)
                        {
                            bIsSyncOperationComplete = true;
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncOperationCompleted", "1");
                        }
                        if (messages.Length > 1)
                        {
                            TrayViewModelService.Instance.SyncToolTip = messages[1];
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = messages[1];
                        }
                        // Set after the tooltip update above, so the pause message's own text is
                        // still applied.
                        bPauseUpdateFlag = true;
                        if (messages.Length > 2)
                        {
                            strFileName = messages[2];
                        }
                        iconAnimator.Stop();
                        if (!TrayViewModelService.Instance.SchedulerHelper.GetbNoSchEvent || !TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch)
                        {
                            TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.tray;
                        }
                        else
                        {
                            TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.disabletray;
                        }
                        break;

                    // Resume: clears the pause flag and replays the last recorded code with the
                    // text. For example, last code 1051 with text MSG_SYNC_DELETING_FILES replays
                    // "1051||MSG_SYNC_DELETING_FILES", which restores that tooltip.
                    case "1061":
                        bPauseUpdateFlag = false;
                        if (messages.Length > 1)
                        {
                            TrayViewModelService.Instance.SyncToolTip = messages[1];
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = syncToolTipMessage;
                            // The replay goes through the normal handling, so the animation
                            // restarts unless the replayed code is excluded or sync is still
                            // marked paused.
                            ParseSyncMessage(strLastCode + "||" + messages[1]);
                        }
                        else
                        {
                            ParseSyncMessage(strLastCode);
                        }
                        return;


                    // Progress and account-state codes: ignored during a quota overflow, and while
                    // paused they keep the tooltip but still reach the bookkeeping below.
                    case "1002":
                    case "1004":
                    case "1005":
                    case "1006":
                    case "1013":
                    case "1003":
                    case "7009":
                    case "7002":
                        if (bIsSyncQuotaExceed)
                        {
                            return;
                        }
                        if (messages.Length > 1 && !string.IsNullOrEmpty(messages[1]) && !bPauseUpdateFlag)
                        {
                            TrayViewModelService.Instance.SyncToolTip = GetLocalizedStringFor1002(messages);
                            this.syncToolTipMessage = TrayViewModelService.Instance.SyncToolTip;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = syncToolTipMessage;
                        }

                        if (!string.IsNullOrEmpty(this.syncToolTipMessage))
                        {
                            isMenuVisible = true;
                        }
                        break;
                    // Unlink or reset: SyncEnabled becomes "0" and WebUnlink "1", in the INI and
                    // in IniParams, which makes EnableSync require the verification dialog.
                    // WebReset is also set when the text contains "Account is Reset".
                    case "9000":
                        ///once reset click happens on website or sync engine triggers unlink message as common placeholder settings.ini deleted
                        string bWeb = string.Empty;
                        objUtil.Write_Trace("Sync: unlink/reset account message received:");
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                        bSyncEnabled = false;
                        if (messages.Length > 1 && !string.IsNullOrEmpty(messages[1]))
                        {
                            objUtil.Write_Trace("Sync exe: " + messages[1]);
                            if (messages[1].Contains("Account is Reset"))
                            {
                                objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "WebReset", "1");
                            }
                        }
                        IniParams["SyncEnabled"] = "0";
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "WebUnlink", "1");
                        IniParams["WebUnlink"] = "1";
                        // This notification goes through TCPClientWrapper, while the other sync
                        // notices in this class use TCPTrayClientOperations.
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.TCPCommand(Commands.SYNC_WEBUNLINK, "1"));
                        sendMessage = LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PC_NOT_LINKED");
                        showMessage = true;
                        DeleteShortcut();
                        ResetTrayIcon();
                        break;

                    // Password changed or account cancelled: SyncPasswordReset "1" and SyncEnabled
                    // "0" are written, and StartOrStopSync later reads SyncPasswordReset through
                    // IniParams. The IniParams, TCP and shortcut steps are in a block whose errors
                    // are ignored.
                    case "7000":
                    case "7003":
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncPasswordReset", "1");
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                        bSyncEnabled = false;
                        try
                        {
                            IniParams["SyncEnabled"] = "0";
                            AddToIniParams("SyncPasswordReset", "1");
                            TCPTrayClientOperations.Instance.SendMessage(new TCPCommand(Commands.SYNC_PASSWORD_RESET, "1"));
                            DeleteShortcut();
                        }
                        catch
                        {

                        }
                        if (messages.Length > 1)
                        {
                            sendMessage = GetLocalizedStringFor7000(messages);
                            showMessage = true;
                            // Only these codes swap the default "Cloud Drive" heading for the
                            // product name.
                            heading = IDComponent.Utility.Util.ProductName;
                        }
                        ResetTrayIcon();
                        break;
                    // Only resumes; when sync is not paused, this code does nothing.
                    case "7777":
                        if (bIsSyncPaused)
                        {
                            PauseResumeSync();
                        }
                        return;
                    // SyncBrowseEnable "1" is written and sync is disabled, and the text from the
                    // sync process is shown as it is, not looked up in the resources.
                    case "7005":
                        try
                        {
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncBrowseEnable", "1");
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                            bSyncEnabled = false;
                            IniParams["SyncEnabled"] = "0";
                            if (messages.Length > 1)
                            {
                                sendMessage = messages[1];
                                showMessage = true;
                            }
                            ResetTrayIcon();
                        }
                        catch
                        {

                        }
                        break;
                    // Disables sync, and shows the localized cannot-locate-folder text only if the
                    // message carried a second field.
                    case "7008":
                        try
                        {
                            objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                            bSyncEnabled = false;
                            IniParams["SyncEnabled"] = "0";
                            if (messages.Length > 1)
                            {
                                sendMessage = LocalizationUtility.GetLocalizedMessage("MSG_SYNC_CANNOT_LOCATE_FOLDER");
                                showMessage = true;
                            }
                            ResetTrayIcon();
                        }
                        catch
                        {

                        }
                        break;
                    // Only the desktop status string changes while a move runs; SyncMoveEnd
                    // restores it from the current SyncToolTip.
                    case "SyncMoveStart":
                        try
                        {
                            TrayViewModelService.Instance.moveInProgress = true;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = "TT_CLOUD_DRIVE_MOVE";
                        }
                        catch
                        {

                        }
                        break;
                    case "SyncMoveEnd":
                        try
                        {
                            TrayViewModelService.Instance.moveInProgress = false;
                            TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify = TrayViewModelService.Instance.SyncToolTip;
                        }
                        catch
                        {

                        }
                        break;
                }
                // Every balloon goes through this block: doubled quotes are collapsed, then the
                // remaining double quotes become single quotes.
                if (!string.IsNullOrEmpty(sendMessage))
                {
                    try
                    {
                        if (sendMessage.Contains("\"\""))
                        {
                            while (sendMessage.Contains("\"\""))
                            {
                                sendMessage = sendMessage.Replace("\"\"", "\"");
                            }
                        }

                        sendMessage = sendMessage.Replace('"', '\'');
                    }
                    catch
                    {

                    }
                    string sEnableSyncDataInBlock = string.Empty;
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "ShowSyncNotify", ref sEnableSyncDataInBlock);
                    // An empty or "1" ShowSyncNotify allows the balloon, and the message must also
                    // carry a non-empty second field. For example, a bare "7008" disables sync but
                    // shows nothing.
                    if (String.IsNullOrEmpty(sEnableSyncDataInBlock) || sEnableSyncDataInBlock.Trim() == "1")
                    {
                        if (messages.Length > 1 && !string.IsNullOrEmpty(messages[1]))
                        {
                            TrayViewModelService.Instance.UpdateTrayToolTip = sendMessage;
                            TrayViewModelService.Instance.BalloonToolTip = new List<string> { heading, sendMessage }; ;

                            
                        }
                    }
                }

                // Bookkeeping for status codes. The tooltip visibility follows whether a tooltip
                // text exists, and the animation starts when sync is not paused and the code is
                // not excluded.
                if (!showMessage)
                {
                    TrayViewModelService.Instance.ShowSyncToolTip = !string.IsNullOrEmpty(this.syncToolTipMessage);

                    string trimmedMessage = messages[0]?.Trim();
                    if (TrayViewModelService.Instance.ShowSyncToolTip &&  !bIsSyncPaused && !ExcludedMessagesForIconAnimation.Contains(trimmedMessage))
                    {
                        iconAnimator.Start();
                    }

                    if (!bIsSyncPaused && TrayViewModelService.Instance.ShowSyncToolTip)
                    {
                        if (messages.Length > 1)
                            UpdateSyncProgress(this.syncToolTipMessage);
                    }

                    // The pause code is never recorded, so a resume replays the status shown
                    // before the pause. strLastMessage changes only when the message carries text,
                    // but strLastCode changes for every code that reaches here.
                    if (messages[0] != "1063")
                    {
                        if (messages.Length > 1 && !string.IsNullOrEmpty(messages[1]))
                        {
                            strLastMessage = this.syncToolTipMessage;
                        }
                        strLastCode = messages[0];
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.ParseSyncMessage : " + ex.Message);
            }
        }

        /// <summary>
        /// Builds balloon text for the notification codes and stores the file named by the message
        /// in filename. Messages shorter than a case expects throw, and the catch then returns
        /// whatever text was built before the failure.
        /// </summary>
        private string GetLocalizedStringFor1010(string[] messages, ref string filename)
        {
            string message = string.Empty;
            string strFolderName = string.Empty;
            try
            {
                switch (messages[0])
                {
                    case "1010":
                        // 1010 needs at least four fields: the count, a folder that defaults to
                        // "Cloud Drive" when empty, and the file name in [3]. Shorter messages
                        // return empty text.
                        if (messages.Length > 3)
                        {
                            if (string.IsNullOrEmpty(messages[2]))
                                strFolderName = "Cloud Drive";
                            else
                                strFolderName = messages[2];

                            message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILE_ADDED"), messages[1], strFolderName);
                            filename = messages[3];
                        }
                        break;
                    case "1011":
                        message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILES_ADDED"), messages[1]);
                        break;
                    case "1012":
                         message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILE_UPDATE_TO_LATEST"), messages[1]);
                         filename = messages[2];
                        break;
                    case "1020":
                        message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILE_REMOVED"), messages[1]);
                        filename = messages[2];
                        break;
                    case "1021":
                        message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILES_REMOVED"), messages[1]);
                        break;
                    case "1030":
                        message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILE_RENAMED"), messages[1], messages[2]);
                        break;
                    case "1031":
                        message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILES_UPDATED"), messages[1]);
                        break;
                    case "1032":
                        message = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_FILE_MOVED"), messages[1], messages[2]);
                        break;
                    case "7001":
                        message = LocalizationUtility.GetLocalizedMessage("MSG_SYNC_LOW_DISK_SPACE");
                        break;
                    case "8000":
                        message = messages[1];
                        break;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.GetLocalizedStringFor1010 : " + ex.Message);
            }
            return message;
        }
        /// <summary>
        /// Reloads the pause state from the app-data file and, if sync was or is now paused, feeds
        /// a 1000 so the initializing tooltip replaces any paused text.
        /// </summary>
        public void LoadPauseValue()
        {
            try
            {
                string sIsSyncPaused = UserSettingsReaderWriter.GetConfigurationValue(syncAppDataFilePath, ConfigurationKey.IsSyncPaused);
                bool bUpdate = bIsSyncPaused;
                // An unparsable value leaves bIsSyncPaused false, because bool.TryParse writes
                // false when it fails.
                if (!string.IsNullOrEmpty(sIsSyncPaused))
                    bool.TryParse(sIsSyncPaused, out bIsSyncPaused);
                // Cleared before the replay so that the 1000 handler is allowed to set the
                // tooltip.
                bPauseUpdateFlag = false;
                // For example, paused in memory but "False" in the file: bUpdate is true, so the
                // 1000 still runs and, with sync now unpaused, starts the animation.
                if (bUpdate || bIsSyncPaused)
                {
                    ParseSyncMessage("1000||" + LocalizationUtility.GetLocalizedMessage("MSG_SYNC_INITIALIZING"));
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.LoadPauseValue : " + ex.Message);
            }
        }
        /// <summary>
        /// Toggles pausing: stores the new state, tells the sync process, then updates the tray
        /// through a synthetic 1063 when pausing, or through 1061 when resuming.
        /// </summary>
        public void PauseResumeSync()
        {
            try
            {

                // The negated value is written before the field flips, so the file holds the new
                // state even if sending the command throws.
                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.IsSyncPaused, (!bIsSyncPaused).ToString());
                if (pipeSyncSender != null)
                {
                    // Chosen from the state before the toggle: TBIPC101 when going from running to
                    // paused, TBIPC102 when resuming.
                    string strMessage = !bIsSyncPaused ? "TBIPC101" : "TBIPC102";
                    pipeSyncSender.SendMessage(strMessage);
                }

                bIsSyncPaused = !bIsSyncPaused;
                if (bIsSyncPaused)
                {
                    ParseSyncMessage("1063||" + LocalizationUtility.GetLocalizedMessage("PAUSED"));
                }
                else
                {
                    string message = string.Empty;
                    // With no recorded text, a bare 1061 replays only the last code, and the 1014
                    // that follows then sets the up-to-date tooltip.
                    if (!string.IsNullOrEmpty(strLastMessage))
                    {
                        message = "1061||" + strLastMessage;
                        ParseSyncMessage(message);
                    }
                    else
                    {
                        message = "1061";
                        ParseSyncMessage(message);
                        ParseSyncMessage("1014");
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.PauseResumeSync : " + ex.Message);
            }

        }

        /// <summary>
        /// When a login change names a different user, compared case-insensitively, sends TBIPC104
        /// to the sync process and marks the app-data settings for reinitialization. Other command
        /// types are ignored.
        /// </summary>
        internal void SYNC_EXITOnLoginChanged(TCPCommand tCPCommand)
        {
            try
            {
                objUtil.Write_TrayTrace("SYNC_EXITOnLoginChanged");
                if (tCPCommand is LoginCommand)
                {
                    LoginCommand loginCommand = tCPCommand as LoginCommand;
                    if (loginCommand.PreviousUser.ToLowerInvariant() != loginCommand.Contents.ToLowerInvariant())
                    {
                        objUtil.Write_TrayTrace("Constants.SYNC_EXIT:" + loginCommand.PreviousUser);
                        pipeSyncSender.SendMessage("TBIPC104");
                        UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ExecuteInit, "False");
                        // Uses the sUserName field, which ParseSyncMessage refreshes from the INI
                        // on every message.
                        strSyncConfigFile = PathEngine.GetSyncConfigFullFilePath(sUserName);
                        UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ReInitialized, "True");
                        objUtil.Write_TrayTrace("from SYNC_EXITOnLoginChanged updated ReInitialized to true ");
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.SYNC_EXITOnLoginChanged : " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the desktop shortcut named by ShortcutName. File.Delete does not throw when the
        /// file is already absent.
        /// </summary>
        private void DeleteShortcut()
        {
            try
            {
                string strDesktopFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), ShortcutName);
                System.IO.File.Delete(strDesktopFolderPath);
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in synctrayhelper.DeleteShortcut : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the sync tooltip and stops the animation, then shows disabletray if either
        /// scheduler flag is set and the plain tray icon otherwise.
        /// </summary>
        internal void ResetTrayIcon()
        {
            try
            {
                this.syncToolTipMessage = string.Empty;
                
                TrayViewModelService.Instance.ShowSyncToolTip = false;
                // Returns early before InitializeSync has created the timer, so the tooltip is
                // still cleared even then.
                if (iconAnimator == null)
                    return;
                iconAnimator.Stop();
                if (TrayViewModelService.Instance.SchedulerHelper.GetbNoSchEvent || TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch)
                {
                    TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.disabletray;
                }
                else
                {
                    TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.tray;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.ResetTrayIcon : " + ex.Message);
            }
        }

        /// <summary>
        /// Turns sync off without asking: the sync process gets TBIPC104, the settings are marked
        /// for reinitialization, and the icon and the SyncEnabled mirrors are reset. Unlike
        /// StopSyncCommand, the menus are not refreshed.
        /// </summary>
        internal void SyncDisableOnMachineDelete()
        {
            try
            {
                objUtil.Write_Trace("Tray: SyncDisableOnMachineDelete");
                pipeSyncSender.SendMessage("TBIPC104");
                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ExecuteInit, "False");
                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ReInitialized, "True");
                ResetTrayIcon();
                objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                bSyncEnabled = false;
                IniParams["SyncEnabled"] = "0";
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.SyncDisableOnMachineDelete: "+ex.Message);
            }
        }

        /// <summary>
        /// Only "1" enables; anything else resets the icon, sends TBIPC104 and writes ExecuteInit
        /// "False". Enabling changes nothing but the field and the icon.
        /// </summary>
        internal void SetResetSyncStatus(string contents)
        {
            try
            {
                bSyncEnabled = (contents == "1") ? true : false;
                if (!bSyncEnabled)
                {
                    if (TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch ||
                        TrayViewModelService.Instance.SchedulerHelper.GetbNoSchEvent)
                    {
                        TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.disabletray;
                    }
                    else
                    {
                        TrayViewModelService.Instance.TrayIconIndexValue = TrayViewModelService.TrayIconIndex.tray;
                    }
                    ResetTrayIcon();
                    pipeSyncSender.SendMessage("TBIPC104");
                    UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.ExecuteInit, "False");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SyncTrayHelper.SetResetSyncStatus: " + ex.Message);
            }
        }

        /// <summary>
        /// Same result as GetIconAnimatorEnabledStatus, and it likewise needs InitializeSync to
        /// have created the timer first.
        /// </summary>
        internal bool CheckIconAnimtorstate()
        {
            return iconAnimator.IsEnabled;
        }
    }
}
