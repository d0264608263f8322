/*
 * Manages backup of one AI provider's data for the current profile. The constructor builds a
 * backup set name, destination and installed flag from the provider name and subscribes to login,
 * backup progress, backup completion, restore completion and expand events. The commands save the
 * backup set before starting a backup, opening the scheduler or turning CDP on. Progress events
 * that mention this set's name show the progress bar, and a later completion hides it and may show
 * a summary popup through the UI context captured at construction. The estimated size comes from a
 * recursive folder walk on a BackgroundWorker, whose list is summed when the worker completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Client.ClientEVSOperations;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.MFTEnumeration;
using IDComponent.TCP;
using IDComponent.Utility;
using UserControls;
using BriveDor.ViewModels.Backup;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.AElmeRas
{
    /// <summary>
    /// View model for one provider's backup panel. The provider name passed to the constructor
    /// selects the folders, backup set name, destination and CDP setting that every command and
    /// event handler below uses.
    /// </summary>
    class AElmeRaBaseViewModel : BaseViewModel
    {
        #region Fields

        private bool showConnecting;

        private bool isProviderAppInstalled;

        private string scanningStats = string.Empty;

        private bool isProgressBarVisible;

        private bool isProgressExpandGridVisible;

        /// <summary>
        /// Static, so one flag is shared by every instance of this view model, whatever the
        /// provider. BackupNowCommandExecute clears it each time it starts a backup.
        /// </summary>
        public static bool summaryDisplayed;

        /// <summary>
        /// Set once in the constructor as the scanner's set name plus "_" plus the current profile
        /// name. For example, set name "Foo" and profile "Default" give "Foo_Default". It is
        /// matched against progress text, passed to the scheduler and used to build the backup set
        /// file name.
        /// </summary>
        private string backupsetName;

        /// <summary>
        /// Provider-specific destination suffix. GetOnlineBackupParameters appends it to the built
        /// destination after removing its leading slashes.
        /// </summary>
        private string backupDestination;

        private string providerName;

        private string scheduleTime;

        private bool isAICDPEnabled;

        /// <summary>
        /// Last formatted size, copied into ScanningStats when a size calculation completes.
        /// </summary>
        private string backupSize = string.Empty;
        /// <summary>
        /// Byte total of contentItems, recomputed by CalculateBackupsetSize after each worker run.
        /// </summary>
        private long EstBackupSetSize;
        /// <summary>
        /// The most recent size worker, kept so CalculateSize can see whether a run is still busy.
        /// </summary>
        private BackgroundWorker _BksetSizeworker;
        /// <summary>
        /// Written on the worker thread by LoadFileSizeDateItems and read on completion by
        /// CalculateBackupsetSize. Each run replaces the whole list rather than adding to it.
        /// </summary>
        private List<BackupSetModel> contentItems;
        /// <summary>
        /// Resource-resolved file name that BackupNowCommandExecute writes to when it preempts a
        /// running CDP backup.
        /// </summary>
        private string SCH_TERM_FILE;
        /// <summary>
        /// Captured from the constructing thread so ShowBackupSummary, which runs in a TCP event
        /// handler, can show its popup on that context.
        /// </summary>
        private SynchronizationContext uiContext;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds either the localized "calculating" text or a formatted size.
        /// LoadCDPAndScheduleStatus treats an empty value as meaning no calculation has run yet.
        /// </summary>
        public string ScanningStats
        {
            get { return scanningStats; }
            set
            {
                scanningStats = value;
                RaisePropertyChanged("ScanningStats");
            }
        }

        /// <summary>
        /// When true, AddBackupset appends "[Local]" to the saved set name.
        /// </summary>
        public bool IsLocalBackupset { get; set; }

        /// <summary>
        /// When true, AddBackupset appends "[Express]". With both flags set, the name ends in
        /// "[Local][Express]".
        /// </summary>
        public bool IsExpressBackupset { get; set; }
        public bool IsProgressBarVisible
        {
            get { return isProgressBarVisible; }
            set
            {
                isProgressBarVisible = value;
                RaisePropertyChanged("IsProgressBarVisible");
            }
        }

        public bool IsProviderAppInstalled
        {
            get { return isProviderAppInstalled; }
            set
            {
                isProviderAppInstalled = value;
                RaisePropertyChanged("IsProviderAppInstalled");
            }
        }

        public RelayCommand BackupNowCommand { get; set; }

        public RelayCommand ScheduleCommand { get; set; }

        public RelayCommand onHelpCommonBackupCommand { get; set; }

        public RelayCommand WhatGetsBackedUpCommand { get; set; }

        public bool ShowConnecting
        {
            get { return showConnecting; }
            set
            {
                showConnecting = value;
                RaisePropertyChanged("ShowConnecting");
            }
        }

        public bool IsProgressExpandGridVisible
        {
            get { return isProgressExpandGridVisible; }
            set
            {
                isProgressExpandGridVisible = value;
                RaisePropertyChanged("IsProgressExpandGridVisible");
            }
        }

        public string ScheduleTime
        {
            get { return scheduleTime; }
            set
            {
                scheduleTime = value;
                RaisePropertyChanged("ScheduleTime");
            }
        }

        /// <summary>
        /// The getter reads the backing field, but the setter never writes it directly.
        /// AICDPValueChanged stores the value only if the provider check passes. The notification
        /// is raised either way, so bindings re-read the stored value, which stays unchanged when
        /// the check fails.
        /// </summary>
        public bool IsAICDPEnabled
        {
            get { return isAICDPEnabled; }
            set
            {
                AICDPValueChanged(value);
                RaisePropertyChanged("IsAICDPEnabled");
            }
        }

        public RelayCommand NextScheduleEventCommand { get; set; }

        public RelayCommand CalculateBackupSizeCommand { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Captures the provider name before anything else, because the installed check, set name
        /// and destination below all depend on it. The event handlers attached here are on shared
        /// singletons, so they fire for operations of every provider and must filter for their own.
        /// </summary>
        public AElmeRaBaseViewModel(string providerName)
        {
            ObjUtil.Write_UITrace("AElmeRaBaseViewModel: Initializing view model");
            this.providerName = providerName;

            //commands
            BackupNowCommand = new RelayCommand(x => { BackupNowCommandExecute(); });

            ScheduleCommand = new RelayCommand(x => { ScheduleBackupCommandExecute(); });

            onHelpCommonBackupCommand = new RelayCommand(x => { OnHelpCommonBackupCommandExecute(); });

            WhatGetsBackedUpCommand = new RelayCommand(x => { OnWhatGetsBackedUpCommandExecute(); });

            // Uses the unforced folder lookup. Command paths later repeat the check with
            // forceUpdate set to true.
            this.IsProviderAppInstalled = this.CheckAIAppAvailability();
            ViewModelService.Instance.LoginStatusReceived += Instance_LoginStatusReceived;
            TCPClientOperations.Instance.BackupCompletedMessageReceived += Instance_BackupCompletedMessageReceived;
            TCPClientOperations.Instance.BackupProgressResponseReceived += Instance_BackupProgressResponseReceived;
            TCPClientOperations.Instance.RestoreCompletedMessageReceived += Instance_RestoreCompletedMessageReceived;

            BackupViewModelService.Instance.ExpandProgress += Instance_ExpandProgress;

            // The profile suffix keeps sets for different profiles apart. For example, provider
            // set "Foo" under profile "Work" becomes "Foo_Work".
            backupsetName = $"{AiAssistantPathScanner.GetBackupSetName(providerName)}_{Util.GetCurrentProfilename()}";
            this.backupDestination = AiAssistantPathScanner.GetBackupDestination(providerName);
            NextScheduleEventCommand = new RelayCommand(x => { NextScheduleEventCommandExecute(); });
            CalculateBackupSizeCommand = new RelayCommand(x => { CalculateBackupSizeCommandExecute(); });
            SCH_TERM_FILE = ResourceDictionary.Resources.GetResource("scheduletermfile");
            // Must run on the UI thread for the popup in ShowBackupSummary to be marshalled there.
            uiContext = SynchronizationContext.Current;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Mirrors the shared expand/collapse request into this view model's progress grid
        /// visibility.
        /// </summary>
        private void Instance_ExpandProgress(bool expand)
        {
            this.IsProgressExpandGridVisible = expand;
        }

        /// <summary>
        /// Shows the bar when the progress text contains this set's name, as a plain substring
        /// test. An exception, such as null Contents, is logged and the bar is left unchanged.
        /// </summary>
        private void Instance_BackupProgressResponseReceived(object sender, ProgressResponse e)
        {
            try
            {
                if (e.Contents.Contains(this.backupsetName))
                    this.IsProgressBarVisible = true;
            }
            catch (Exception e1)
            {
                ObjUtil.Write_UITrace("Error in AElmeRaBaseViewModel.Instance_BackupProgressResponseReceived" + e1.Message);
            }
        }

        /// <summary>
        /// Recomputes the estimated size after any restore completes, so the displayed size
        /// reflects the folder contents as they are afterwards. No restore filtering is applied.
        /// </summary>
        private void Instance_RestoreCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            this.CalculateSize();
        }

        /// <summary>
        /// Handles only non-CDP AI operations. It then acts only while the progress bar is visible,
        /// which is set by BackupNowCommandExecute or by a matching progress message.
        /// </summary>
        private void Instance_BackupCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            try
            {
                if (e.IsCDP || !e.IsAIOperation)
                    return;

                if (IsProgressBarVisible)
                {
                    // Builds the session log path as AppPath + IBCOMMON + "\" + profile +
                    // "\Session\Backup\" + session file name.
                    string sessionFilePath = CurrentUserData.AppPath + IBCOMMON + "\\" + e.ProfileName + "\\Session\\Backup\\" + e.SessionFile;
                    IsProgressBarVisible = false;
                    // Scheduled runs hide the bar without a popup. Only runs without the schedule
                    // flag reach the summary.
                    if (!e.IsSchedule)
                        ShowBackupSummary(sessionFilePath);
                }
            }
            catch (Exception e1)
            {
                ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.Instance_BackupCompletedMessageReceived" + e1.Message);
            }
        }
        /// <summary>
        /// Shows the backup summary popup only when the user is logged in, the summary preference
        /// allows it, the session file exists, and the summary reports some files considered.
        /// </summary>
        private void ShowBackupSummary(string sessionFilePath)
        {
            try
            {
                string showsummary = "";
                Client.Utility.GlobalOperation gop = new Client.Utility.GlobalOperation();
                if (!ViewModelService.Instance.LoginStatus)
                    return;

                // Reads the BKPSUMMARYMSG preference from the IDrive INI under the log path.
                ObjUtil.ReadUserProfile(gop.sLogPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "BKPSUMMARYMSG", ref showsummary);

                // "0" or blank shows the summary. Any other value skips this summary once and
                // rewrites the key to "0", so the next completed backup shows it again.
                if ((showsummary.Trim() == "0") || (showsummary.Trim() == ""))
                {
                    if (File.Exists(sessionFilePath))
                    {
                        PopupResult result;
                        string logSummary = LogManager.Instance.GetLogSummarySection(sessionFilePath);
                        // Square brackets are removed from the summary text before it is
                        // displayed.
                        logSummary = logSummary.Replace("[", string.Empty);
                        logSummary = logSummary.Replace("]", string.Empty);

                        if (!(logSummary == string.Empty || logSummary == null))
                        {
                            // Remove the trailing line endings and the closing note section
                            logSummary = logSummary.Trim(new[] { '\r', '\n', '\0' });
                            // When a note marker exists, everything from it onward is dropped. For
                            // example, "Files: 5\r\nNote: retry" becomes "Files: 5\r\n".
                            if (logSummary.ToLowerInvariant().Contains("update retained") || (logSummary.ToLowerInvariant().Contains("note:")))
                            {
                                int index = logSummary.ToLowerInvariant().IndexOf("note:");
                                // A marker at index 0 is kept, since removing from there would
                                // leave nothing. An "update retained" text without "note:" gives
                                // IndexOf -1, so nothing is removed.
                                if (index > 0)     // Check substring availability
                                    logSummary = logSummary.Remove(index);
                            }

                            // Skip the summary if no files were considered for backup
                            if (!(logSummary.ToLowerInvariant().Contains((LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_CONSIDERED_FOR_BKP") + "0").ToLowerInvariant())))
                            {
                                // Reset before the marshalled call, so any outcome other than
                                // LeftButton leaves the flag untouched.
                                result = PopupResult.None;

                                // Send is synchronous, so result already holds the popup's answer
                                // when the next line tests it.
                                uiContext.Send(x => result = BriveDorMessageBoxForm.ShowRestoreSummary(logSummary, PopupType.InformationType), null);
                                if (result == PopupResult.LeftButton)
                                    ViewModelService.Instance.IsViewLogClicked = true;
                            }
                        }
                    }
                }
                else
                    ObjUtil.WriteUserProfile(gop.sLogPath + IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "BKPSUMMARYMSG", "0");
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.ShowBackupSummary " + ex.Message);
            }
        }

        /// <summary>
        /// Acts only on a successful login. On login it checks for a profile change before
        /// re-evaluating the installed flag, so the folder lookup uses the current profile, then
        /// refreshes the schedule text. A false status is ignored.
        /// </summary>
        private void Instance_LoginStatusReceived(bool status)
        {
            try
            {
                if (status)
                {
                    AiAssistantPathScanner.CheckForProfileChange();
                    this.IsProviderAppInstalled = this.CheckAIAppAvailability();
                    this.LoadScheduleTime();
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.Instance_LoginStatusReceived" + ex.Message);
            }
        }

        #endregion Events

        #region Commands

        /// <summary>
        /// Forces a fresh folder lookup, saves the backup set, then opens the scheduler for this
        /// set. If the set cannot be saved, the scheduler is not shown.
        /// </summary>
        private void ScheduleBackupCommandExecute()
        {
            try
            {
                // check if the provider app is installed
                if (!this.CheckAIAppAvailability(true))
                {
                    this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.BackupNowCommandExecute: " + providerName + " is not installed, aborting backup");
                    BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizedMessage("AI_MSG_NOT_INSTALLED"), providerName), PopupType.ErrorType);
                    // This early return is inside the try, so the finally block still runs.
                    return;
                }
                this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.ScheduleBackupCommandExecute: Schedule command invoked");
                // Raised around AddBackupset so the view can show a busy state. The finally block
                // always clears it, including on early returns and exceptions.
                this.ShowConnecting = true;

                if (!AddBackupset())
                    return;

                ViewModelService.Instance.SetSchedulerVisibility(true, backupsetName);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.ScheduleBackupCommandExecute" + ex.Message);
            }
            finally
            {
                this.ShowConnecting = false;
            }
        }

        /// <summary>
        /// Start sequence: forced installed check, running-backup check, backup set save, then UI
        /// flags, session file, parameters and thread registration, ending with an await on the
        /// backup thread.
        /// </summary>
        private async void BackupNowCommandExecute()
        {
            this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.BackupNowCommandExecute: Backup Now command invoked");

            // check if the provider app is installed
            if (!this.CheckAIAppAvailability(true))
            {
                this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.BackupNowCommandExecute: " + providerName + " is not installed, aborting backup");
                BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizedMessage("AI_MSG_NOT_INSTALLED"), providerName), PopupType.ErrorType);
                return;
            }
            // A running backup blocks this one unless its recorded type is CDP_UNDERWAY. In that
            // case the code writes to the schedule terminate file, records an abort reason, and
            // continues to start this backup.
            if (Util.IsBackupRunning(CurrentUserData.Username))
            {
                string backuptype = string.Empty;
                this.ObjUtil.ReadUserProfile(this.GlobalOp.sAppPath + this.IBCOMMON + "\\" + CurrentUserData.Username + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "backuptype", ref backuptype);

                if (backuptype == "CDP_UNDERWAY")
                {
                    this.ObjUtil.WriteintoUTF8file(this.GlobalOp.sAppPath, this.SCH_TERM_FILE, "3", true);
                    this.ObjUtil.WriteAbortReason("schbackup", "36");
                }
                else
                {
                    this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.BackupNowCommandExecute: A backup is already underway, aborting");
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPUNDERWAY"), PopupType.ErrorType);
                    return;
                }
            }

            // The backup set file must exist and match the provider folders before the backup
            // arguments reference it.
            if (!this.AddBackupset())
                return;

            try
            {
                // Set before awaiting, because the completion handler ignores completions while
                // the bar is hidden.
                this.IsProgressBarVisible = true;
                // Cleared at each manual start, before the backup thread runs.
                summaryDisplayed = false;
                this.IsProgressExpandGridVisible = true;

                string sSessionFile = string.Empty;
                // Creates the session file name for this run.
                Util.CreateTimeStampFile(ref sSessionFile);

                ExecuteThread objExecuteThread = new ExecuteThread();
                Client.Utility.GlobalOperation _GlblClntobj = new Client.Utility.GlobalOperation();
                GlobalType.SearchMethods searchMethod = new GlobalType.SearchMethods();
                GlobalType.RenameDetail _refreshreaname = new GlobalType.RenameDetail();
                ViewModelService.Instance.OnGoingBackupProcess = "online";
                _GlblClntobj = this.GetOnlineBackupParameters();
                // Assigned after GetOnlineBackupParameters, which creates its own session name.
                // Setting it here makes this run's name the one the backup uses.
                _GlblClntobj.sSessionFile = sSessionFile;
                // Resets the recorded backup abort reason to "0" before the new run.
                this.ObjUtil.WriteUserProfile(this.GlobalOp.sLogPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "ABORT_REASON_backup", "0");
                // The thread is registered under the Backup operation before it starts, so it can
                // be looked up through CurrentUserData while running.
                CurrentUserData.SetDictionary(OperationType.Backup, objExecuteThread);
                await objExecuteThread.ThreadInterfaceAsync(_GlblClntobj, searchMethod, _refreshreaname, false, null);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.BackupNowCommandExecute: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the help link only when the resource is non-empty, with the lowercase provider
        /// name appended. For example, provider "Foo" adds "foo".
        /// </summary>
        private void OnHelpCommonBackupCommandExecute()
        {
            try
            {
                if (!string.IsNullOrEmpty(ResourceDictionary.Resources.GetResource("HelpAIAgentBackupLink")))
                    Util.OpenHelpUrl(ResourceDictionary.Resources.GetResource("HelpAIAgentBackupLink") + this.providerName.ToLowerInvariant());
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SchedulerViewModel.OnHelpCommonBackupCommandExecute: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// The FAQ resource is a format string whose {0} receives the lowercase provider name. The
        /// formatted result is checked for emptiness before it is opened.
        /// </summary>
        private void OnWhatGetsBackedUpCommandExecute()
        {
            try
            {
                string link = string.Format(ResourceDictionary.Resources.GetResource("FaqAILink"), providerName.ToLowerInvariant());
                if (!string.IsNullOrEmpty(link))
                    Util.OpenHelpUrl(link);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SchedulerViewModel.OnWhatGetsBackedUpCommandExecute: " + ex.Message.ToString());
            }
        }

        #region Load CDP , Scheduler and Size

        /// <summary>
        /// Loads the CDP flag, schedule text and, on first load, the size.
        /// </summary>
        public void LoadCDPAndScheduleStatus()
        {
            try
            {
                // Writes the backing field instead of the property, so loading does not run
                // AICDPValueChanged, which would save the set, update CDP and notify the service.
                // The change is raised by hand on the next line.
                this.isAICDPEnabled = AiAssistantPathScanner.GetCDPStatus(providerName);
                this.RaisePropertyChanged("IsAICDPEnabled");
                this.LoadScheduleTime();

                // Only an empty ScanningStats starts a calculation. Once a size or "calculating"
                // text is shown, later loads keep it.
                if (string.IsNullOrEmpty(ScanningStats))
                    this.CalculateSize();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.LoadCDPAndScheduleStatus" + ex.Message);
            }
        }

        /// <summary>
        /// Persists a CDP toggle. Any exception is swallowed without logging.
        /// </summary>
        private void AICDPValueChanged(bool value)
        {
            // check if the provider app is installed
            try
            {
                // When the provider is missing, the stored flag is left as it was and nothing is
                // saved or sent.
                if (!this.CheckAIAppAvailability(true))
                {
                    this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.BackupNowCommandExecute: " + providerName + " is not installed, can't enable cdp.");
                    BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizedMessage("AI_MSG_NOT_INSTALLED"), providerName), PopupType.ErrorType);
                    return;
                }
                this.isAICDPEnabled = value;

                // Enabling first saves the backup set, so the set exists when CDP is switched on.
                // Disabling skips the save.
                if (this.IsAICDPEnabled)
                {
                    this.AddBackupset();
                }
                AiAssistantPathScanner.UpdateCDP(providerName, this.IsAICDPEnabled);
                // The service is notified for both enabling and disabling.
                TCPClientWrapper.Instance.SendMessage(new AICDPStatusChanged(providerName));
            }
            catch
            { }
        }

        /// <summary>
        /// Sets ScheduleTime from the scheduled-backup status of this single set. It does nothing
        /// when the user is not logged in.
        /// </summary>
        public void LoadScheduleTime()
        {
            try
            {
                var bkpList = new List<string> { backupsetName };
                string txt = string.Empty;
                if (!Client.Utility.UserDetails.GetUserDetailsObj().bLogedin)
                    return;

                // Status 1 selects the in-progress text, 2 the paused message, 4 the disabled
                // text. Any other value is replaced by the next scheduled time.
                int nVal = ProgressData.CheckSchBkpStatus(bkpList);
                var _Globalobj = new Client.Utility.GlobalOperation();
                if (nVal == 1)
                {
                    string schBackupMode = string.Empty;
                    this.ObjUtil.ReadUserProfile(_Globalobj.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SchBackupMode", ref schBackupMode);
                    this.ScheduleTime = LocalizationUtility.GetLocalizationString("LBLBACKUPSTATUS_DNFRM") + ": " + LocalizationUtility.GetLocalizationString("MSG_PROGRESS_IN_PROGRESS");
                }
                else if (nVal == 2)
                {
                    this.ScheduleTime = LocalizationUtility.GetLocalizedMessage("MSG_STAT_PAUSED");
                }
                else if (nVal == 4)
                {
                    txt = LocalizationUtility.GetLocalizationString("LBL_MAINUI_SCH_BKP_STAT_DISABLED");
                    // Falls back to the MKeys constant when the localized string is empty.
                    txt = string.IsNullOrEmpty(txt) ? IDComponent.AppResource.MKeys.MSG_STAT_DISABLED : txt;
                    this.ScheduleTime = txt;
                }
                else
                {
                    this.ScheduleTime = ObjUtil.GetNextScheduleTime(CurrentUserData.Username, ObjUtil, bkpList, true);
                }
                Thread.Sleep(2);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in BackupViewModel.timer_SchStatus_Tick: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the "calculating" text, then starts a worker. If a worker is already busy, no new
        /// one starts, and the text stays until the running worker completes and overwrites it.
        /// </summary>
        private void CalculateBackupSizeCommandExecute()
        {
            try
            {
                this.ScanningStats = LocalizationUtility.GetLocalizationString("MSG_CALCULATING");
                this.CalculateSize();
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.CalculateBackupSizeCommandExecute" + ex.Message);
            }
        }

        /// <summary>
        /// Walks each provider folder with forceUpdate set to true and returns every file found.
        /// Folders that do not exist are skipped. If an exception occurs, the files collected so
        /// far are returned.
        /// </summary>
        private List<BackupSetModel> GetProviderContentPaths()
        {
            List<BackupSetModel> allContents = new List<BackupSetModel>();
            try
            {
                var folders = AiAssistantPathScanner.GetFolders(providerName, true);
                foreach (var folder in folders)
                {
                    if (!Directory.Exists(folder))
                        continue;
                    CollectContentPaths(folder, allContents);
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.GetProviderContentPaths " + ex.Message);
            }
            return allContents;
        }

        /// <summary>
        /// Recursively enumerates one folder with FindFirstFile/FindNextFile and adds one
        /// BackupSetModel for each non-excluded file. Errors are caught per call, so a failure
        /// inside one subfolder stops only that subfolder and its siblings continue.
        /// </summary>
        private void CollectContentPaths(string folder, List<BackupSetModel> contents)
        {
            // Guarantees a trailing backslash, so both the search pattern and child paths join
            // correctly.
            var folderPath = folder.EndsWith("\\") ? folder : folder + "\\";
            string searchPattern = folderPath + "*" + (char)0;
            // Patterns longer than 240 characters get the \\?\ prefix so the Win32 call accepts
            // long paths.
            string longPathPattern = searchPattern.Length > 240 ? @"\\?\" + searchPattern : searchPattern;
            IntPtr findHandle = UtilDeclare.INVALID_HANDLE_VALUE;
            UtilDeclare.WIN32_FIND_DATA foundFiles = new UtilDeclare.WIN32_FIND_DATA();
            try
            {
                findHandle = UtilDeclare.FindFirstFile(longPathPattern, out foundFiles);
                // An invalid handle, for example from an empty or inaccessible folder, adds
                // nothing. The finally block skips FindClose in this case.
                if (findHandle == UtilDeclare.INVALID_HANDLE_VALUE)
                    return;

                bool bFlag;
                do
                {
                    string fileName = Util.StripNull(foundFiles.cFileName, false);
                    // Skips the "." and ".." entries, which would otherwise recurse forever.
                    if (!string.IsNullOrEmpty(fileName) && fileName != "." && fileName != "..")
                    {
                        string fullName = folderPath + fileName;
                        bool isDir = (foundFiles.dwFileAttributes & FileAttributes.Directory) != 0;
                        // This is an exact equality test. A folder with only Hidden, System and
                        // Directory set is skipped, but one with any extra attribute, such as
                        // Archive, is still walked.
                        if (foundFiles.dwFileAttributes == (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory))
                        {
                            // Each skip path must advance the handle itself before continue,
                            // because continue jumps to the while test and bypasses the
                            // FindNextFile call at the bottom.
                            bFlag = UtilDeclare.FindNextFile(findHandle, out foundFiles);
                            continue;
                        }

                        // An excluded directory is skipped with its whole subtree, because the
                        // recursion below is never reached.
                        if (AiAssistantPathScanner.IsExcludedItem(providerName, fullName))
                        {
                            bFlag = UtilDeclare.FindNextFile(findHandle, out foundFiles);
                            continue;
                        }

                        if (isDir)
                        {
                            CollectContentPaths(fullName, contents);
                        }
                        else
                        {
                            // Shift binds tighter than |, so this computes (high << 32) | low. For
                            // example, high 1 and low 16 give 4,294,967,312 bytes. The uint cast
                            // keeps the low word from being sign-extended.
                            long fileSize = (long)foundFiles.nFileSizeHigh << 32 | (uint)foundFiles.nFileSizeLow;
                            contents.Add(new BackupSetModel { FileName = fullName, Type = FileType.File, FileSize = Util.FormatSize(fileSize), FileSizeBytes = fileSize });
                        }
                    }
                    bFlag = UtilDeclare.FindNextFile(findHandle, out foundFiles);
                }
                while (bFlag);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.CollectContentPaths (folder: " + folder + ") " + ex.Message);
            }
            finally
            {
                // Closes only a handle that FindFirstFile actually opened.
                if (UtilDeclare.INVALID_HANDLE_VALUE != findHandle)
                    UtilDeclare.FindClose(findHandle);
            }
        }

        /// <summary>
        /// When the scheduled-backup status is 4, the user is asked to enable all schedules before
        /// the scheduler opens. Answering no returns without opening it.
        /// </summary>
        private void NextScheduleEventCommandExecute()
        {
            try
            {
                if (ProgressData.CheckSchBkpStatus(null) == 4)
                {
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizationString("MSG_POPUP_ENABLEALLSCHEDULED_JOBS"), PopupType.QuestionType, WindowType.Backupset))
                    {
                        // Clears the DisableAllSchdulers key, tells the service with a
                        // non-profile-specific SCHEDULE_NOTIFICATION of "0", then refreshes the
                        // next schedule time.
                        this.ObjUtil.WriteUserProfile(this.AppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "DisableAllSchdulers", "0");
                        TCPClient client = TCPClientWrapper.Instance;
                        var sendMessageToService = new TCPCommand(IDComponent.TCP.Commands.SCHEDULE_NOTIFICATION, "0");
                        sendMessageToService.IsProfileSpecific = false;
                        client.SendMessage(sendMessageToService);
                        this.ObjUtil.GetNextScheduleTime(CurrentUserData.Username, ObjUtil, null, false);
                    }
                    else
                        return;
                }
                // Reached for any other status, or after the user agrees to enable schedules.
                ViewModelService.Instance.SetSchedulerVisibility(true, backupsetName);
            }
            catch { }
        }
        #endregion

        #endregion Commands

        #region Private methods

        /// <summary>
        /// Returns true only when the provider name is registered and GetFolders returns at least
        /// one folder. Any exception gives false. forceUpdate is passed through to the folder
        /// lookup.
        /// </summary>
        bool CheckAIAppAvailability(bool forceUpdate = false)
        {
            try
            {
                var claudeName = AiAssistantPathScanner.GetRegisteredProviderNames().Contains(providerName);
                if (claudeName)
                {
                    var claudeInstalled = AiAssistantPathScanner.GetFolders(providerName, forceUpdate);
                    if (claudeInstalled.Length > 0)
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.CheckClaudeAvailability" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Joins the provider folders with a newline after each one, including the last. For
        /// example, folders A and B give "A\r\nB\r\n", and no folders give "". AddBackupset both
        /// writes and compares this exact string.
        /// </summary>
        string GetProviderAIFolders()
        {
            string files = string.Empty;
            try
            {
                var folders = AiAssistantPathScanner.GetFolders(providerName);
                folders.ToList().ForEach(x => files += x + Environment.NewLine);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.GetProviderAIFolders" + ex.Message);
            }
            return files;
        }

        /// <summary>
        /// Builds the argument object for a manual online backup: fixed file names, retry count,
        /// temp paths, device and destination. The object is returned even if an exception stops
        /// the setup partway, holding whatever was set before it.
        /// </summary>
        private Client.Utility.GlobalOperation GetOnlineBackupParameters()
        {
            string sSessionFile = "";
            string sVSSTempPath = "";
            string sComputerName = "";
            Util.CreateTimeStampFile(ref sSessionFile);
            Client.Utility.GlobalOperation objGlobal = new Client.Utility.GlobalOperation();
            try
            {
                objGlobal.sArgsFile = "BackupArgs.txt";
                objGlobal.OpType = "Backup";
                objGlobal.OpName = "backup";
                objGlobal.sOutputLog = "OutputFile_Backup.txt";
                objGlobal.sErrorLog = "ErrorFile_Backup.txt";
                objGlobal.sSourcePath = "/" + Util.GetUserPathNormalized();
                objGlobal.nTotRetryCount = 100;
                objGlobal.IsMappedDriveBackup = false;
                objGlobal.sTerminateFile = "backup_term_" + objGlobal.sUsername + ".txt";
                // Writes "0" to the terminate file before the backup starts.
                this.ObjUtil.WriteintoUTF8file(this.GlobalOp.sAppPath, objGlobal.sTerminateFile, "0", true);
                objGlobal.sBWfile = "Backup_BW_" + objGlobal.sUsername + ".txt";
                objGlobal.sLocalTemp = Util.CurrentUser(objGlobal.sLogPath) + "\\BackupTemp";
                objGlobal.pWinProcess = System.Diagnostics.Process.GetCurrentProcess();
                objGlobal.sSessionFile = sSessionFile;
                objGlobal.sBkpsetFile = objGlobal.sAppPath + "IBCOMMON\\" + objGlobal.sUsername + "\\" + this.ObjUtil.GetBackupsetFilename(backupsetName, objGlobal.sUsername, false) + ".txt";

                // bNoMirrorPath selects "/" as the no-mirror path. Otherwise it is empty.
                if (objGlobal.bNoMirrorPath)
                    objGlobal.sNoMirrorPath = "/";
                else
                    objGlobal.sNoMirrorPath = "";

                sVSSTempPath = ViewModelUtility.GetVSSTempPath(this.ObjUtil, objGlobal);
                // An empty VSS temp path falls back to the application path.
                if (sVSSTempPath == "")
                    sVSSTempPath = objGlobal.sAppPath;
                objGlobal.sVSSTempPath = sVSSTempPath;
                objGlobal.deviceID = this.ObjUtil.GetDeviceInfo(objGlobal.sUsername).DeviceID;
                sComputerName = this.ObjUtil.GetCompName(objGlobal.sUsername);

                string sMultiEngine = string.Empty;
                this.ObjUtil.ReadUserProfile(objGlobal.sAppPath + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "MULTIENGINE", ref sMultiEngine);
                // A missing MULTIENGINE value or "1" enables multi-engine backup. Any other value
                // disables it.
                if (string.IsNullOrEmpty(sMultiEngine) || sMultiEngine == "1")
                    objGlobal.IsMultiEngineBackup = true;
                else
                    objGlobal.IsMultiEngineBackup = false;

                string sEncryption = "";
                this.ObjUtil.ReadUserProfile(objGlobal.sAppPath + "IBCOMMON\\" + objGlobal.sUsername + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref sEncryption);
                // The provider suffix is appended to the built destination base after removing its
                // leading slashes. For example, "/Foo/" becomes "Foo/".
                objGlobal.sDestPath = this.ObjUtil.BuildBackupDestination(CurrentUserData.Username, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser, ref sEncryption, sComputerName, objGlobal.sNoMirrorPath) + backupDestination.TrimStart('/');

                // Applies only when IDRIVEAPPLICATION is 4, the user is an rsync user, and ENCON
                // reads "1".
                if (Client.Utility.UserDetails.IDRIVEAPPLICATION == 4 && Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    string sEncon = string.Empty;
                    this.ObjUtil.ReadUserProfile(objGlobal.sAppPath + "IBCOMMON\\" + objGlobal.sUsername + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref sEncon);
                    if (sEncon == "1")
                    {
                        // If the temp key file exists but the encoded copy under the log path does
                        // not, EVSEncode creates it. If the temp key file is missing, ENCON is
                        // reset to "0".
                        if (File.Exists(objGlobal.sAppPath + "IBCOMMON\\" + objGlobal.sUsername + "\\ibwtemptxt"))
                        {
                            if (!File.Exists(objGlobal.sLogPath + "IBCOMMON\\" + objGlobal.sUsername + "\\ibwtempenctxt"))
                                new EVSEncode(objGlobal.sUsername, "stringencodekey", this.ObjUtil, Client.Utility.UserDetails.IDRIVEAPPLICATION, true).cont_EVSEncode();
                        }
                        else
                            this.ObjUtil.WriteUserProfile(objGlobal.sAppPath + "IBCOMMON\\" + objGlobal.sUsername + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", "0");
                    }
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.GetOnlineBackupParameters" + ex.Message);
            }
            return objGlobal;
        }

        /// <summary>
        /// Registers the backup set and writes its file listing the provider folders. It returns
        /// false when either step fails.
        /// </summary>
        bool AddBackupset()
        {
            string UserName = string.Empty;
            string backupsetname1 = this.backupsetName;
            try
            {
                // The two suffixes change only the saved set name. backupsetName itself is not
                // modified.
                if (this.IsLocalBackupset)
                    backupsetname1 += "[Local]";

                if (this.IsExpressBackupset)
                    backupsetname1 += "[Express]";

                this.ObjUtil.Write_UITrace("AElmeRa: Save Backupset " + backupsetname1);

                UserName = string.Empty;

                // The stored UserName names the per-user folder that holds the set file.
                this.ObjUtil.ReadUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "UserName", ref UserName);
                if (this.ObjUtil.WriteBackupSetXML(backupsetname1, UserName, BackupSetType.AI))
                {
                    string strAppdataFolders = GetProviderAIFolders();


                    string sTempvalue = string.Empty;
                    string backupsetfile = ObjUtil.GetBackupsetFilename(backupsetname1, UserName, false);
                    this.ObjUtil.Read_File(CurrentUserData.AppPath + this.IBCOMMON + "\\" + UserName + "\\", backupsetfile + ".txt", ref sTempvalue);
                    // When the file already holds exactly this folder list, the method returns
                    // true without rewriting the file or notifying the service.
                    if (sTempvalue.Equals(strAppdataFolders))
                        return true;

                    // Written as Unicode to AppPath\IBCOMMON\UserName\ with the name returned by
                    // GetBackupsetFilename plus ".txt".
                    bool bWriteStat = this.ObjUtil.WriteFile(string.Format(@"{0}\{1}\{2}\", CurrentUserData.AppPath, this.IBCOMMON, UserName), backupsetfile + ".txt", strAppdataFolders, System.Text.Encoding.Unicode, false);
                    if (!bWriteStat)
                    {
                        this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.AddBackupset: Failed to write backupset file for " + backupsetname1);
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SQL_ERR_BKSET"), PopupType.ErrorType);
                        return false;
                    }
                    else
                    {
                        // The content-changed message is sent from a separate thread that nothing
                        // waits on, so true is returned without waiting for it to finish.
                        new Thread(() =>
                        {
                            List<string> selectedBackupsetContent = new List<string>();
                            string profileName = Util.StripSpecialChars(Util.GetCurrentProfilename());
                            this.ObjUtil.GetBackupSetContent(backupsetName, UserName, ref selectedBackupsetContent);
                            TCPClient client = TCPClientWrapper.Instance;
                            // Sends the set content with change type STARTUP and source UI, tagged
                            // with the current profile name stripped of special characters.
                            var sendMessageToService = new BackupSetContentChanged(UserName, backupsetName, false, BackupSetChangeType.STARTUP, selectedBackupsetContent, string.Empty, EnumRequestSource.UI);
                            sendMessageToService.ProfileName = profileName;
                            client.SendMessage(sendMessageToService);

                        }).Start();

                        this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.AddBackupset: Backupset " + backupsetname1 + " saved successfully");
                        return true;
                    }
                }
                else
                {
                    this.ObjUtil.Write_UITrace(providerName + "BackupViewModel.AddBackupset: WriteBackupSetXML failed for " + backupsetname1);
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Error in " + providerName + "BackupViewModel.AddBackupset" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs at most one size worker at a time. A request made while one is busy is dropped, not
        /// queued.
        /// </summary>
        private void CalculateSize()
        {
            try
            {
                if (_BksetSizeworker != null)
                {
                    if (_BksetSizeworker.IsBusy)
                    {
                        return;
                    }
                }
                // A new worker is created for each run, and its handlers are attached before
                // RunWorkerAsync so the completion handler cannot be missed.
                _BksetSizeworker = new System.ComponentModel.BackgroundWorker();
                _BksetSizeworker.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadFileSizeDateItems);
                _BksetSizeworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._worker_RunWorkerCompleted);
                _BksetSizeworker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AElmeRaBaseViewModel.CalculateSize " + ex.Message);
            }
        }
        /// <summary>
        /// Runs after LoadFileSizeDateItems has replaced contentItems. It sums the list and
        /// publishes the formatted size to ScanningStats.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.CalculateBackupsetSize();
                this.backupSize = Util.FormatSize(this.EstBackupSetSize);
                this.ScanningStats = this.backupSize;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AElmeRaBaseViewModel._worker_RunWorkerCompleted " + ex.Message);
            }
        }

        /// <summary>
        /// Sums FileSizeBytes over contentItems, with a null list counting as 0. For example, files
        /// of 100, 250 and 0 bytes give 350.
        /// </summary>
        public void CalculateBackupsetSize()
        {
            try
            {
                EstBackupSetSize = this.contentItems?.Sum(fd => fd.FileSizeBytes) ?? 0;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AElmeRaBaseViewModel.CalculateBackupsetSize " + ex.Message);
            }
        }
        /// <summary>
        /// DoWork handler. It runs on a worker thread and does the folder walk outside the UI
        /// thread.
        /// </summary>
        private void LoadFileSizeDateItems(Object sender, DoWorkEventArgs e)
        {
            try
            {
                this.contentItems = GetProviderContentPaths();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AElmeRaBaseViewModel.LoadFileSizeDateItems " + ex.Message);
            }
        }
        #endregion Private methods
    }
}
