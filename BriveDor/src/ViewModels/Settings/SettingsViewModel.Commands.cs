/*
 * Loads the settings screen from the saved values and the remote-management locks, lets the user
 * edit exclusions, throttling, alerts and share credentials, and writes the edits back.
 * SettingsInitialization reads the locks first, fills the bound properties and starts a background
 * worker for the exclude list; the worker's completion also snapshots that list so saving can tell
 * whether it changed. SaveSettingsCommand reads the locks again, skips every locked value and
 * reports whether anything was refused. Drives and SharePaths stay index for index with
 * arrMapDetails and arrUNCDetails. Connection checks run on a worker thread and post their result
 * back through uiContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using Client.Utility;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.Settings
{
    /// <summary>
    /// Command handlers and state of the settings screen that the view and the rest of the class use.
    /// Values are read from and saved to where the service reads them (SettingsStore); settings an
    /// administrator locked through remote management are shown read-only and not saved.
    /// </summary>
    public partial class SettingsViewModel
    {
        /// <summary>
        /// Parameterless handler types for focus and password requests; SyncDeleteWindowOpenHandler
        /// carries one bool status.
        /// </summary>
        public delegate void FocusUserNameHandler();
        public delegate void FocusPasswordHandler();
        public delegate void FocusNetworkUserNameHandler();
        public delegate void FocusNetworkPasswordHandler();
        public delegate void PasswordSet();
        public delegate void SyncDeleteWindowOpenHandler(bool status);

        private string IBWINSERVERINI;
        private string IBWINIDRIVEINI;
        private string ELMERAIDRIVE;
        private string IBCOMMON;
        /// <summary>
        /// Store reads its paths from this, so it must be set before any settings are loaded or
        /// saved.
        /// </summary>
        private GlobalOperation GlobalOp;
        private bool isCPUThrottleChecked;
        /// <summary>
        /// Filled once, by the first exclude-list load, and reused by the reset command.
        /// </summary>
        private readonly List<string> defaultExcludeItems = new List<string>();

        private SettingsStore Store
        {
            // Each read builds a new SettingsStore for the current user name, so callers that need
            // it more than once keep it in a local.
            get { return new SettingsStore(new Util(GlobalOp.sAppPath, GlobalOp.sEXEPath), CurrentUserData.Username); }
        }

        #region Properties bound by the views
        public PreferencesLockSettings prefLockSettings_Instance
        {
            // Created on first read, so the lock flags are never read from null.
            get { return _PrefLockSettings_Instance ?? (_PrefLockSettings_Instance = new PreferencesLockSettings()); }
            set { _PrefLockSettings_Instance = value; RaisePropertyChanged("prefLockSettings_Instance"); }
        }
        /// <summary>
        /// Properties in this region raise PropertyChanged under a string name on every set; a
        /// renamed property needs its string changed too.
        /// </summary>
        public ObservableCollection<SettingsModel> ExcludeItems { get { return excludeItems; } set { excludeItems = value; RaisePropertyChanged("ExcludeItems"); } }
        public SettingsModel SelectedExcludeItem { get { return selectedExcludeItem; } set { selectedExcludeItem = value; RaisePropertyChanged("SelectedExcludeItem"); } }
        public int SelectedExcludeIndex { get { return selectedExcludeIndex; } set { selectedExcludeIndex = value; RaisePropertyChanged("SelectedExcludeIndex"); } }
        public bool IsFullPath { get { return isFullPath; } set { isFullPath = value; RaisePropertyChanged("IsFullPath"); } }
        public bool IsCPUThrottleChecked { get { return isCPUThrottleChecked; } set { isCPUThrottleChecked = value; RaisePropertyChanged("IsCPUThrottleChecked"); } }
        public int CPUThrottleValue { get { return cPUThrottleValue; } set { cPUThrottleValue = value; RaisePropertyChanged("CPUThrottleValue"); } }
        public int ThrottleValue { get { return throttleValue; } set { throttleValue = value; RaisePropertyChanged("ThrottleValue"); } }
        public bool IsAutoPauseChecked { get { return isAutoPauseChcked; } set { isAutoPauseChcked = value; RaisePropertyChanged("IsAutoPauseChecked"); } }
        public int PCinUseBandWidthValue { get { return pCinUseBandWidthValue; } set { pCinUseBandWidthValue = value; RaisePropertyChanged("PCinUseBandWidthValue"); } }
        public int PCNotinUseBandWidthValue { get { return pCNotinUseBandWidthValue; } set { pCNotinUseBandWidthValue = value; RaisePropertyChanged("PCNotinUseBandWidthValue"); } }
        public string BackUpLocation { get { return backUpLocation; } set { backUpLocation = value; RaisePropertyChanged("BackUpLocation"); } }
        public ObservableCollection<string> Languages { get { return languages; } set { languages = value; RaisePropertyChanged("Languages"); } }
        public string SelectedLanguage { get { return selectedlanguage; } set { selectedlanguage = value; RaisePropertyChanged("SelectedLanguage"); } }
        public bool NotifyUpdates { get { return notifyUpdates; } set { notifyUpdates = value; RaisePropertyChanged("NotifyUpdates"); } }
        public bool NotifyFailureFailedFiles { get { return notifyFailureFailedFiles; } set { notifyFailureFailedFiles = value; RaisePropertyChanged("NotifyFailureFailedFiles"); } }
        public bool AlertScheduleFails { get { return alertScheduleFails; } set { alertScheduleFails = value; RaisePropertyChanged("AlertScheduleFails"); } }
        public bool IsEnabledAlertSchFails { get { return isEnabledAlertSchFails; } set { isEnabledAlertSchFails = value; RaisePropertyChanged("IsEnabledAlertSchFails"); } }
        public bool IsBatteryStopScheduledJobs { get { return isBatteryStopScheduledJobs; } set { isBatteryStopScheduledJobs = value; RaisePropertyChanged("IsBatteryStopScheduledJobs"); } }
        public bool IsEnabledBatteryStop { get { return isEnabledBatteryStop; } set { isEnabledBatteryStop = value; RaisePropertyChanged("IsEnabledBatteryStop"); } }
        public bool CDPChecked { get { return cDPChecked; } set { cDPChecked = value; RaisePropertyChanged("CDPChecked"); } }
        public bool CDPEnabled { get { return cDPEnabled; } set { cDPEnabled = value; RaisePropertyChanged("CDPEnabled"); } }
        public bool IsOpenFileBackupChecked { get { return isOpenFileBackupChecked; } set { isOpenFileBackupChecked = value; RaisePropertyChanged("IsOpenFileBackupChecked"); } }
        public bool DeleteSyncEnabled { get { return deleteSyncEnabled; } set { deleteSyncEnabled = value; RaisePropertyChanged("DeleteSyncEnabled"); } }
        public bool ShowDeleteForm { get { return showDeleteForm; } set { showDeleteForm = value; RaisePropertyChanged("ShowDeleteForm"); } }
        public string TextProtectionError { get { return textProtectionError; } set { textProtectionError = value; RaisePropertyChanged("TextProtectionError"); } }
        public bool MapDriveEnabled { get { return mapDriveEnabled; } set { mapDriveEnabled = value; RaisePropertyChanged("MapDriveEnabled"); } }
        public ObservableCollection<string> LstViewArchiveCleanupRecords { get { return lstViewArchiveCleanupRecords; } set { lstViewArchiveCleanupRecords = value; RaisePropertyChanged("LstViewArchiveCleanupRecords"); } }
        public ObservableCollection<string> Drives { get { return drives; } set { drives = value; RaisePropertyChanged("Drives"); } }
        public ObservableCollection<string> SharePaths { get { return sharePaths; } set { sharePaths = value; RaisePropertyChanged("SharePaths"); } }
        public string UserName { get { return userName; } set { userName = value; RaisePropertyChanged("UserName"); } }
        public string NetworkUserName { get { return networkUserName; } set { networkUserName = value; RaisePropertyChanged("NetworkUserName"); } }
        public bool IsConnectionVerifyEnabled { get { return isConnectionVerifyEnabled; } set { isConnectionVerifyEnabled = value; RaisePropertyChanged("IsConnectionVerifyEnabled"); } }
        public bool IsNetworkConnectionVerifyEnabled { get { return isNetworkConnectionVerifyEnabled; } set { isNetworkConnectionVerifyEnabled = value; RaisePropertyChanged("IsNetworkConnectionVerifyEnabled"); } }
        public bool VerifyBackupSetVisibility { get { return verifyBackupSetVisibility; } set { verifyBackupSetVisibility = value; RaisePropertyChanged("VerifyBackupSetVisibility"); } }
        public bool IsBackupInProgress { get { return isBackupInProgress; } set { isBackupInProgress = value; RaisePropertyChanged("IsBackupInProgress"); } }
        public bool IsRestoreInProgress { get { return isRestoreInProgress; } set { isRestoreInProgress = value; RaisePropertyChanged("IsRestoreInProgress"); } }
        public bool IsBackupOrRestoreInProgress { get { return isBackupOrRestoreInProgress; } set { isBackupOrRestoreInProgress = value; RaisePropertyChanged("IsBackupOrRestoreInProgress"); } }
        public bool IsUnloadRequired { get { return isUnloadRequired; } set { isUnloadRequired = value; RaisePropertyChanged("IsUnloadRequired"); } }

        /// <summary>The mapped drive being edited; its saved user name is shown with it.</summary>
        public string SelectedDrive
        {
            get { return selectedDrive; }
            set
            {
                selectedDrive = value;
                // Drives and arrMapDetails share indexes: with Drives ["Z:", "Y:"], choosing "Y:"
                // shows arrMapDetails[1].UserName. A null or unknown value leaves UserName
                // unchanged.
                if (value != null && Drives != null && Drives.IndexOf(value) >= 0)
                    UserName = arrMapDetails[Drives.IndexOf(value)].UserName;
                RaisePropertyChanged("SelectedDrive");
            }
        }

        /// <summary>The UNC share being edited; its saved user name is shown with it.</summary>
        public string SelectedUNCPath
        {
            get { return selectedUNCPath; }
            set
            {
                selectedUNCPath = value;
                // Same lookup, over SharePaths and arrUNCDetails.
                if (value != null && SharePaths != null && SharePaths.IndexOf(value) >= 0)
                    NetworkUserName = arrUNCDetails[SharePaths.IndexOf(value)].UserName;
                RaisePropertyChanged("SelectedUNCPath");
            }
        }
        #endregion

        #region Loading
        /// <summary>Fills the screen from the saved settings and the locks set for the account.</summary>
        private void SettingsInitialization()
        {
            try
            {
                // One store serves all the reads below.
                SettingsStore store = Store;
                // Locks are loaded before the flags, since the Enabled properties below read them.
                Instance_UpdateSettingsforLock();
                // Only "1" counts as on, so a missing value reads as off.
                IsCPUThrottleChecked = store.Read("ISCPUTHROTTLE") == "1";
                // Missing or non-numeric values fall back to 100.
                CPUThrottleValue = ToInt(store.Read("CPUTHROTTLE"), 100);
                ThrottleValue = ToInt(store.Read("BANDWIDTH"), 100);
                IsAutoPauseChecked = store.Read("AUTOPAUSECHECK") == "1";
                PCinUseBandWidthValue = ToInt(store.Read("AUTOPAUSE", "BANDWIDTHPAUSE"), 100);
                PCNotinUseBandWidthValue = ToInt(store.Read("AUTOPAUSE", "PCNOTINUSE"), 100);
                // Anything but "0" counts as on, so a missing value reads as on; the same holds
                // for USEVSS.
                NotifyUpdates = store.Read("AutoUpdateStatus") != "0";
                CDPChecked = store.Read("CDPCHECKED") == "1";
                CDPEnabled = !prefLockSettings_Instance.IsCDPLocked;
                IsOpenFileBackupChecked = store.Read("USEVSS") != "0";
                IsBatteryStopScheduledJobs = store.Read("ConsiderBatteryLevel") == "1";
                IsEnabledBatteryStop = !prefLockSettings_Instance.IsBatteryStopLocked;
                string schAlert = string.Empty;
                ObjUtil.ReadUserServerProfile(CurrentUserData.Username, "SchAlert", ref schAlert);
                AlertScheduleFails = schAlert == "1";
                IsEnabledAlertSchFails = !prefLockSettings_Instance.IsSchBkpFailureAlertLocked;
                BackUpLocation = ObjUtil.GetCompName(CurrentUserData.Username);
                string strings = IDComponent.AppResource.ResourceDictionary.ShippedFile("Strings.ini");
                // Language names are the section headers of Strings.ini: a line "[fr-FR]" gives
                // "fr-FR", and a missing file gives an empty list.
                Languages = new ObservableCollection<string>((System.IO.File.Exists(strings) ? System.IO.File.ReadAllLines(strings) : new string[0])
                    .Select(l => l.Trim()).Where(l => l.StartsWith("[") && l.EndsWith("]")).Select(l => l.Trim('[', ']')));
                // Falls back to en-US when no culture is set.
                SelectedLanguage = string.IsNullOrEmpty(ViewModelService.Instance.CurrentCulture) ? "en-US" : ViewModelService.Instance.CurrentCulture;
                LoadMappedDrives();
                UpdateForNonDedup();
                RefreshExcludeList();
                // A BackgroundWorker throws when started while busy, so a reload during a load
                // leaves the running load in place.
                if (!bgWorkerLoadExclude.IsBusy)
                    bgWorkerLoadExclude.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // An exception stops loading at that point; properties already set keep their new
                // values.
                ObjUtil.Write_UITrace("Error in SettingsViewModel.SettingsInitialization : " + ex.Message);
            }
        }

        private static int ToInt(string value, int defaultValue)
        {
            int result;
            // For example, "75" gives 75, while null, "" or "abc" give the default.
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>Reads the locks remote management set for the account into the lock flags.</summary>
        private void Instance_UpdateSettingsforLock()
        {
            try
            {
                // A failure is logged, and the lock flags keep their earlier values.
                prefLockSettings_Instance.Load(ObjUtil.GetRemoteManageLockSettings(CurrentUserData.Username));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.Instance_UpdateSettingsforLock : " + ex.Message);
            }
        }

        private void BgWorkerExclude_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread with its own store and hands the list to the completion
            // handler through e.Result.
            e.Result = Store.ReadExcludeItems();
        }

        private void BgWorkerExclude_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.BgWorkerExclude : " + e.Error.Message);
                // On failure the list on screen is left as it was.
                return;
            }
            List<string> items = (List<string>)e.Result;
            // Each entry records whether it names an existing folder.
            ExcludeItems = new ObservableCollection<SettingsModel>(items.Select(i => new SettingsModel(i, System.IO.Directory.Exists(i))));
            // A snapshot of the names as loaded; SaveSettingsCommand compares against it to decide
            // whether the list changed.
            initialExcludeItems = new ObservableCollection<SettingsModel>(items.Select(i => new SettingsModel(i)));
            // Splitting on newlines can leave empty entries, which the reset command filters out.
            if (defaultExcludeItems.Count == 0)
                defaultExcludeItems.AddRange(ObjUtil.GetDefaultExcludeFolders_RM(Util.GetCurrentProfilename()).Split('\n'));
        }

        private void LoadMappedDrives()
        {
            // Entries with a local path are mapped drives and those without are UNC shares; the
            // order of each list sets the index used by Drives and SharePaths.
            arrMapDetails = ObjUtil.GetMapDriveDetails().Where(m => m.LocalPath.Length > 0).ToList();
            arrUNCDetails = ObjUtil.GetMapDriveDetails().Where(m => m.LocalPath.Length == 0).ToList();
            Drives = new ObservableCollection<string>(arrMapDetails.Select(m => m.LocalPath));
            SharePaths = new ObservableCollection<string>(arrUNCDetails.Select(m => m.RemotePath));
        }

        /// <summary>The service tells the app that remote management changed settings: show them again.</summary>
        private void Instance_MessageReceived(object sender, TCPMessage message)
        {
            // Only this command reloads, and only when a UI context exists. The reload is posted
            // so it runs on the UI thread, and it overwrites unsaved edits.
            if (message is RemoteManageSettingsCommand && uiContext != null)
                uiContext.Post(x => SettingsInitialization(), null);
        }
        #endregion

        #region Exclusions
        /// <summary>True (and tells the user) while an online backup runs: the exclude list is in use.</summary>
        public bool CheckAndShowBackupRunningMessage()
        {
            if (!IsBackupInProgress)
                return false;
            // Both refusal paths show a message, so callers simply return on true.
            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("LBL_SETTINGS_VERIFYNOW_POPUP_BKP"), PopupType.OkButton, WindowType.mini, false);
            return true;
        }

        private bool IsExcludeRefused()
        {
            // The lock is checked before the running backup, so a locked list shows the lock
            // message.
            if (prefLockSettings_Instance.IsExcludeLocked)
            {
                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_SETTINGS_LOCKED"), PopupType.OkButton, WindowType.mini, false);
                return true;
            }
            return CheckAndShowBackupRunningMessage();
        }

        /// <summary>Adds an empty row and starts editing it.</summary>
        private void AddExcludeItemExecute(object obj)
        {
            if (IsExcludeRefused())
                return;
            RemoveFocusEvent?.Invoke();
            if (ExcludeItems == null)
                ExcludeItems = new ObservableCollection<SettingsModel>();
            // Only one blank row may exist at a time; while one does, adding does nothing.
            if (ExcludeItems.Any(i => string.IsNullOrEmpty(i.FileName)))
                return;
            ExcludeItems.Add(new SettingsModel(string.Empty));
            // The new row is selected before focus is requested, so the view focuses its editor.
            SelectedExcludeItem = ExcludeItems[ExcludeItems.Count - 1];
            SetFocusEvent?.Invoke();
        }

        private bool RemoveExcludeItemCommandCanExecute(object obj)
        {
            // Fixed entries, and any entry of a locked list, cannot be removed.
            return SelectedExcludeItem != null && !SelectedExcludeItem.IsNonEditableExcludeItem && !prefLockSettings_Instance.IsExcludeLocked;
        }

        private void RemoveExcludeItemCommandExecute(object obj)
        {
            if (IsExcludeRefused() || SelectedExcludeItem == null)
                return;
            int index = ExcludeItems.IndexOf(SelectedExcludeItem);
            ExcludeItems.Remove(SelectedExcludeItem);
            // Selects a neighbour: from [a, b, c], removing c (index 2) selects index min(2, 1) =
            // 1, which is b; removing a selects the new index 0, which is also b.
            if (ExcludeItems.Count > 0)
                SelectedExcludeItem = ExcludeItems[Math.Min(index, ExcludeItems.Count - 1)];
        }

        private void ResetToDefaultExcludeItemCommandExecute(object obj)
        {
            if (IsExcludeRefused())
                return;
            // Blank lines of the defaults are dropped. Before the first exclude load finishes the
            // defaults are empty, so the list becomes empty.
            ExcludeItems = new ObservableCollection<SettingsModel>(defaultExcludeItems.Where(i => i.Length > 0).Select(i => new SettingsModel(i, true)));
        }

        /// <summary>Browses for a file or folder and adds it (with its full path, or its name only).</summary>
        private void OpenFileBrowse(object obj)
        {
            if (IsExcludeRefused())
                return;
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // Without full path only the last part is kept: "C:\Data\Logs" becomes "Logs".
                string item = IsFullPath ? dialog.SelectedPath : System.IO.Path.GetFileName(dialog.SelectedPath);
                // Duplicates are skipped, ignoring case.
                if (!ExcludeItems.Any(i => string.Equals(i.FileName, item, StringComparison.OrdinalIgnoreCase)))
                    ExcludeItems.Add(new SettingsModel(item, true));
            }
        }

        private void InsertFullPathCommandExecute(object obj)
        {
            // A bool parameter sets the mode; anything else, null included, toggles it.
            IsFullPath = obj is bool ? (bool)obj : !IsFullPath;
        }

        private void SelectionChangedCommandExecute(object obj)
        {
            RemoveFocusEvent?.Invoke();
        }
        #endregion

        #region Throttle, alerts, help
        /// <summary>CPU throttle switched off: the service runs unthrottled (100%).</summary>
        private void CPUSelectCommandCommandExecute(object obj)
        {
            // Checking the box keeps the current value.
            if (!IsCPUThrottleChecked)
                CPUThrottleValue = 100;
        }

        private void SchAlertCommandExecute(object obj)
        {
            // The value flips only while the alert is locked, so a checkbox that has just toggled
            // it is put back.
            if (prefLockSettings_Instance.IsSchBkpFailureAlertLocked)
                AlertScheduleFails = !AlertScheduleFails;
        }

        private void BatteryCommandExecute(object obj)
        {
            // The same undo applies to the locked battery setting.
            if (prefLockSettings_Instance.IsBatteryStopLocked)
                IsBatteryStopScheduledJobs = !IsBatteryStopScheduledJobs;
        }

        private void OpenKnowMoreCommandExecute(object obj)
        {
            IsOpenCDPPopUp = true;
        }

        private void OnHelpSettingsCommandExecute(object obj)
        {
            string link = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("HelpSettingsLink");
            // Opens the resource's link through the shell; with no link, nothing happens.
            if (!string.IsNullOrEmpty(link))
                System.Diagnostics.Process.Start(link);
        }

        private void VerifyBackupSetEvent(object obj)
        {
            if (CheckAndShowBackupRunningMessage())
                return;
            // Only the flag is written, and it is refused while a backup runs.
            ObjUtil.WriteUserServerProfile("VerifySelectionDuration", "1", CurrentUserData.Username);
        }
        #endregion

        #region Mapped drives and UNC shares
        private void EnableVerifyConnBtn()
        {
            IsConnectionVerifyEnabled = true;
        }

        private void EnableNetworkVerifyConnBtn()
        {
            IsNetworkConnectionVerifyEnabled = true;
        }

        public void HandleKeyDown()
        {
            // Uses the same path as the button, so the key runs the same checks.
            VerifyConnectionCommandExecute(null);
        }

        private void VerifyConnectionCommandExecute(object obj)
        {
            if (SelectedDrive == null)
                return;
            // A blank user name moves focus to its box instead of verifying.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                FocusUserName?.Invoke();
                return;
            }
            // The credentials go onto the list entry for the selected drive; SaveMapDriveDetails
            // stores them only after a successful connection.
            MapDetails map = arrMapDetails[Drives.IndexOf(SelectedDrive)];
            map.UserName = UserName;
            map.Password = password;
            IsConnectionVerifyEnabled = false;
            ConnectingLabelVisible = true;
            // The flag, the timer and the done callback work together. The callback clears the
            // flag, re-enables the button and hides the label. The stillWaiting check reads this
            // flag when the reply arrives.
            waitingForResponse = true;
            NetUseCommandStatusTimer.Start();
            VerifyInBackground(map, "MSG_POPUP_SETTINGS_MAPDRIVE_CONN_FAIL", () => { waitingForResponse = false; ConnectingLabelVisible = false; EnableVerifyConnBtn(); }, () => waitingForResponse);
        }

        public void NetworkVerifyConnectionCommandExecute(object obj)
        {
            if (SelectedUNCPath == null)
                return;
            if (string.IsNullOrWhiteSpace(NetworkUserName))
            {
                FocusNetworkUserName?.Invoke();
                return;
            }
            MapDetails map = arrUNCDetails[SharePaths.IndexOf(SelectedUNCPath)];
            map.UserName = NetworkUserName;
            map.Password = networkpassword;
            IsNetworkConnectionVerifyEnabled = false;
            NetworkConnectingLabelVisible = true;
            waitingForUNCDriveResponse = true;
            NetUseCommandStatusTimer.Start();
            // The same flow for UNC shares, with their own flag, label and button.
            VerifyInBackground(map, "MSG_POPUP_SETTINGS_UNCPATH_CONN_FAIL", () => { waitingForUNCDriveResponse = false; NetworkConnectingLabelVisible = false; EnableNetworkVerifyConnBtn(); }, () => waitingForUNCDriveResponse);
        }

        /// <summary>
        /// Connects to the share with the credentials (net use) off the UI thread; on success they are
        /// saved for the service's backups to that share. A reply after the timeout is dropped.
        /// </summary>
        private void VerifyInBackground(MapDetails map, string failMessageKey, Action done, Func<bool> stillWaiting)
        {
            // A background thread keeps the blocking net use call off the UI thread and does not
            // keep the process alive on exit.
            new Thread(() =>
            {
                List<string> output = new List<string>();
                string connected = string.Empty;
                bool ok = ObjUtil.CheckNetUseCommand(map.RemotePath, map.UserName, map.Password, ref output, ref connected, map.LocalPath, false);
                // The result is posted to the UI context, where bound properties and message boxes
                // can be used.
                uiContext.Post(x =>
                {
                    // If the waiting flag was cleared before the reply, the reply is ignored: no
                    // timer stop, no message and no save.
                    if (!stillWaiting())
                        return;
                    NetUseCommandStatusTimer.Stop();
                    done();
                    if (ok)
                    {
                        // Credentials are saved only after a successful connection.
                        ObjUtil.SaveMapDriveDetails(map);
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_SETTINGS_CONN_SUCCESS"), PopupType.Information, WindowType.Small, false);
                    }
                    else
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString(failMessageKey), PopupType.Error, WindowType.Small, false);
                }, null);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Adds the drives mapped on this computer that are not listed yet.</summary>
        private void AddNetworkDriveCommandExecute(object obj)
        {
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives().Where(d => d.DriveType == System.IO.DriveType.Network))
            {
                // DriveInfo names end in a backslash: "Z:\" becomes "Z:".
                string letter = drive.Name.TrimEnd('\\');
                // Letters already listed are skipped.
                if (Drives.Contains(letter))
                    continue;
                // Both lists grow together so their indexes stay aligned.
                arrMapDetails.Add(new MapDetails { LocalPath = letter, RemotePath = ObjUtil.GetUNCPath(letter) });
                Drives.Add(letter);
            }
        }

        private bool RemoveNetworkDriveCommandCanExecute(object obj)
        {
            return SelectedDrive != null;
        }

        private void RemoveNetworkDriveCommandExecute(object obj)
        {
            int index = Drives.IndexOf(SelectedDrive);
            // Nothing happens when the selection is not in the list.
            if (index < 0)
                return;
            // Removes the same index from both lists, then clears the user name and raises
            // ClearPasswordRequested.
            arrMapDetails.RemoveAt(index);
            Drives.RemoveAt(index);
            UserName = string.Empty;
            ClearPasswordRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Save, cancel, archive cleanup
        /// <summary>
        /// Saves the screen where the service reads it. Locked settings are refused: their values
        /// stay as saved, and the user is told.
        /// </summary>
        private void SaveSettingsCommand(object obj)
        {
            try
            {
                RemoveFocusEvent?.Invoke();
                SettingsStore store = Store;
                // The locks are read again now rather than taken from loading, and the screen's
                // lock flags are replaced with them.
                PreferencesLockSettings locks = store.ReadLocks();
                prefLockSettings_Instance = locks;
                // The throttle values count as refused when SaveThrottle returns false.
                bool refused = !store.SaveThrottle(IsCPUThrottleChecked, CPUThrottleValue, ThrottleValue, IsAutoPauseChecked, PCinUseBandWidthValue, PCNotinUseBandWidthValue, locks);
                // The exclude list is saved only when its names differ from the snapshot in
                // content or order, so ["a", "b"] against ["b", "a"] counts as a change; a null
                // list is never saved.
                if (ExcludeItems != null && (initialExcludeItems == null || !ExcludeItems.Select(i => i.FileName).SequenceEqual(initialExcludeItems.Select(i => i.FileName))))
                    refused |= !store.SaveExcludeItems(ExcludeItems.Select(i => i.FileName), locks);
                // Each flag is written only when its lock is off; a locked flag keeps its saved
                // value without setting refused.
                if (!locks.IsSoftwareUpdatesAlertLocked)
                    store.WriteFlag("AutoUpdateStatus", NotifyUpdates);
                if (!locks.IsCDPLocked)
                    store.WriteFlag("CDPCHECKED", CDPChecked);
                if (!locks.IsOpenFileBkpLocked)
                    store.WriteFlag("USEVSS", IsOpenFileBackupChecked);
                if (!locks.IsBatteryStopLocked)
                    store.WriteFlag("ConsiderBatteryLevel", IsBatteryStopScheduledJobs);
                // The language is written only when it differs from the current culture.
                if (!string.IsNullOrEmpty(SelectedLanguage) && SelectedLanguage != ViewModelService.Instance.CurrentCulture)
                    ObjUtil.WriteUserProfile(Util.GetAppDataPath() + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "CurrentCulture", SelectedLanguage);
                // The name is trimmed, and written only when it differs from the saved one.
                if (!string.IsNullOrWhiteSpace(BackUpLocation) && BackUpLocation.Trim() != ObjUtil.GetCompName(CurrentUserData.Username))
                    ObjUtil.SetCompName(CurrentUserData.Username, BackUpLocation.Trim(), true);
                if (!locks.IsSchBkpFailureAlertLocked)
                    ObjUtil.WriteUserServerProfile("SchAlert", AlertScheduleFails ? "1" : "0", CurrentUserData.Username);
                // The snapshot is refreshed even when something was refused, so the next save
                // compares against the list as it is now.
                initialExcludeItems = new ObservableCollection<SettingsModel>((ExcludeItems ?? new ObservableCollection<SettingsModel>()).Select(i => new SettingsModel(i.FileName)));
                // The save is announced only when nothing was refused.
                if (!refused)
                    ViewModelService.Instance.AnnounceSaved();
                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString(refused ? "MSG_SETTINGS_LOCKED" : "MSG_SETTINGS_SAVED"),
                    refused ? PopupType.Warning : PopupType.Information, WindowType.Small, false);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.SaveSettingsCommand : " + ex.Message);
            }
        }

        /// <summary>Drops the unsaved changes: the screen shows the saved settings again.</summary>
        private void CancelCommandExecute(object obj)
        {
            // Reloads from storage, which also reloads the locks and the exclude list.
            SettingsInitialization();
        }

        /// <summary>Asks the service to rebuild the archive-cleanup records of the selected backup sets now.</summary>
        private void ArchiveCleanupNowCommandExecute(object obj)
        {
            if (CheckAndShowBackupRunningMessage() || prefLockSettings_Instance.IsArchiveCleanupLocked)
                return;
            // The list shows a placeholder line while the records are rebuilt.
            LstViewArchiveCleanupRecords.Clear();
            LstViewArchiveCleanupRecords.Add(archiveCleanupGeneratingLabelContent);
            // One message is sent per selected backup set; with no selection, none is sent.
            foreach (string backupSetPath in lstSelArchiveItems ?? new List<string>())
                TCPClientWrapper.Instance.SendMessage(new StartArchiveCleanupDBRecreationCommand(CurrentUserData.Username, GlobalOp.sprofilename, backupSetPath, string.Empty));
        }
        #endregion
    }
}
