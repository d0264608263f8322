/*
 * Lets the user pick a backed-up machine and one of an AI assistant provider's saved profiles on
 * it, then restore or delete that profile. The constructor wires the view model to login,
 * language, backup, restore and bucket events, and captures the UI SynchronizationContext that
 * later marshals collection changes. GetDevicelist fills RestoreDeviceList through the device
 * cache service and sets SelectedMachine. Selecting a machine runs GetAuthList, or defers it until
 * ActivateScreen. Auth list callbacks fill RestoreProfiles, and completion selects the first
 * profile, which starts the size calculation. RestoreNowCommandExecute writes a restore set file
 * for that profile and starts a restore thread, and the restore-completed event shows the summary
 * and clears the progress flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using TreeControls.Tree;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Client.Utility;
using ResourceDictionary = IDComponent.AppResource.ResourceDictionary;

namespace BriveDor.ViewModels.AElmeRas.Claude
{
    internal class AIRestoreBaseViewModel : BaseViewModel
    {
        #region Properties

        #region public

        /// <summary>
        /// Server-side folder holding this provider's backups, always stored with a leading "/".
        /// GetAuthList uses it directly on a dedup server, or after "/" + DeviceID otherwise:
        /// DeviceID "PC1" with "/dest" gives "/PC1/dest".
        /// </summary>
        private string BACKUP_DEST;

        private string provider;
        public ObservableCollection<TreeDetails> RestoreProfiles { get; set; } = new ObservableCollection<TreeDetails>();
        private TreeDetails selectedRestoreProfile;
        /// <summary>
        /// Setting a non-null profile starts CalculateRestoreSize without awaiting it, so the size
        /// appears later. Any error inside it is logged there rather than surfacing here.
        /// </summary>
        public TreeDetails SelectedRestoreProfile
        {
            get { return selectedRestoreProfile; }
            set
            {
                selectedRestoreProfile = value;
                if (selectedRestoreProfile != null)
                {
                    CalculateRestoreSize(selectedRestoreProfile.FullPath);
                }
                RaisePropertyChanged("SelectedRestoreProfile");
            }
        }

        /// <summary>
        /// Recomputed on every read from the users folder and the current profile name; nothing is
        /// cached.
        /// </summary>
        public string RestorePath
        {
            get { return GetRestorePath(); }
        }

        /// <summary>
        /// Overwritten in the constructor with "AIRestoreSet_" + provider; this initial value is
        /// not used after construction.
        /// </summary>
        private string restoreSetFile = "RestoreSet";

        #endregion
        private bool isFullScreenExpand;
        public bool IsFullScreenExpand
        {
            get { return isFullScreenExpand; }
            set
            {
                isFullScreenExpand = value;
                RaisePropertyChanged("IsFullScreenExpand");
            }
        }

        private ObservableCollection<ComboBoxItemDeviceID> restoreDeviceList;
        public ObservableCollection<ComboBoxItemDeviceID> RestoreDeviceList
        {
            get
            {
                return restoreDeviceList;
            }
            set
            {
                if (restoreDeviceList != value)
                {
                    restoreDeviceList = value ?? new ObservableCollection<ComboBoxItemDeviceID>();
                    RaisePropertyChanged("RestoreDeviceList");
                }
            }
        }

        private ComboBoxItemDeviceID selectedMachine;

        /// <summary>
        /// Every assignment, including the programmatic ones made during refresh, reloads the
        /// profile list. While the screen has not been activated, the load is only marked pending.
        /// </summary>
        public ComboBoxItemDeviceID SelectedMachine
        {
            get { return selectedMachine; }
            set
            {
                selectedMachine = value;
                RaisePropertyChanged("SelectedMachine");
                if (isScreenVisible)
                {
                    GetAuthList();
                }
                else
                {
                    authListPending = true;
                }
            }
        }

        /// <summary>
        /// Runs at most one effective time, because nothing in this class sets isScreenVisible back
        /// to false. It replays an auth list request queued while the screen was hidden.
        /// </summary>
        public void ActivateScreen()
        {
            if (isScreenVisible) return;
            isScreenVisible = true;
            if (authListPending)
            {
                authListPending = false;
                GetAuthList();
            }
        }

        /// <summary>
        /// Set to true only around programmatic changes of RestoreDeviceList and SelectedMachine
        /// made by this class, and reset right after each one.
        /// </summary>
        public bool MachineChangeDueToRefresh { get; private set; }

        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand RestoreNowCommand { get; private set; }
        public RelayCommand onHelpCommonBackupCommand { get; private set; }

        private bool loading;
        /// <summary>
        /// The backing field named loading holds the enabled state itself, so true means enabled.
        /// SetLoading stores the inverse of its argument here.
        /// </summary>
        public bool IsPageEnabled
        {
            get { return loading; }
            set
            {
                loading = value;
                RaisePropertyChanged("IsPageEnabled");
            }
        }

        private bool isProgressVisible;

        /// <summary>
        /// Also drives the shared ViewModelService.RestoreProgressValue: 0 when progress is shown
        /// and -1 when it is hidden.
        /// </summary>
        public bool IsProgressVisible
        {
            get
            {
                return isProgressVisible;
            }

            set
            {
                isProgressVisible = value;
                if (isProgressVisible)
                    ViewModelService.Instance.RestoreProgressValue = 0;
                else
                    ViewModelService.Instance.RestoreProgressValue = -1;
                RaisePropertyChanged("IsProgressVisible");
            }
        }

        private bool isBusy;

        /// <summary>
        /// Backed by isBusy. SetLoading keeps it opposite to IsPageEnabled.
        /// </summary>
        public bool Loading
        {
            get
            {
                return isBusy;
            }

            set
            {
                isBusy = value;
                RaisePropertyChanged("Loading");
            }
        }

        private bool isOtherOSMachine;
        public bool IsOtherOSMachine
        {
            get { return isOtherOSMachine; }
            set
            {
                isOtherOSMachine = value;
                RaisePropertyChanged("IsOtherOSMachine");
            }
        }

        private string restoreSize;

        public string RestoreSize
        {
            get
            {
                return restoreSize;
            }
            set
            {
                restoreSize = value;
                RaisePropertyChanged("RestoreSize");
            }
        }

        public RelayCommand DeleteCommand { get; set; }

        private bool isProgressExpandGridVisible;
        public bool IsProgressExpandGridVisible
        {
            get { return isProgressExpandGridVisible; }
            set
            {
                isProgressExpandGridVisible = value;
                RaisePropertyChanged("IsProgressExpandGridVisible");
            }
        }

        private bool isRestoreInProgress;
        public bool IsRestoreInProgress
        {
            get { return isRestoreInProgress; }
            set
            {
                isRestoreInProgress = value;
                IsPageEnabled = !isRestoreInProgress;
                if (value)
                {
                    // The provider name is persisted under AElmeRas/RestoreInProgress while a
                    // restore runs. It is cleared to an empty string when the restore ends. The
                    // page is also disabled for the duration.
                    ObjUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\",
                        IBWINSERVERINI, "AElmeRas", "RestoreInProgress", provider);
                }
                else
                {
                    ObjUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\",
                        IBWINSERVERINI, "AElmeRas", "RestoreInProgress", "");
                }
                RaisePropertyChanged("IsRestoreInProgress");
            }
        }

        /// <summary>
        /// Signalled by NonDedup_DeviceListCompleted. GetNonDedupDeviceList resets it before
        /// starting a listing and waits on it from a pool thread.
        /// </summary>
        private ManualResetEventSlim nondedupGetDevice = new ManualResetEventSlim();
        /// <summary>
        /// Filled by Authlist_NonDedupDeviceListEvent during a non-dedup device listing.
        /// GetDevicelist works on a local variable of the same name, not on this field.
        /// </summary>
        private ObservableCollection<ComboBoxItemDeviceID> machineList = new ObservableCollection<ComboBoxItemDeviceID>();

        #endregion

        #region Constructor

        /// <summary>
        /// All setup sits in one try block, so an exception part way through is only traced. The
        /// subscriptions made before the failing step stay in place, and the later fields stay
        /// unset.
        /// </summary>
        public AIRestoreBaseViewModel(string provider)
        {
            try
            {
                ViewModelService.Instance.LoginStatusReceived += Instance_LoginStatusReceived;
                RefreshCommand = new RelayCommand(x => GetDevicelist(true));
                RestoreNowCommand = new RelayCommand(x => RestoreNowCommandExecute());
                onHelpCommonBackupCommand = new RelayCommand(x => OnHelpCommonBackupCommandExecute());
                DeleteCommand = new RelayCommand(x => DeleteProfile());
                IsPageEnabled = true;
                TCPClientOperations.Instance.RestoreCompletedMessageReceived += Instance_RestoreCompletedMessageReceived;
                TCPClientOperations.Instance.RestoreProgressResponseReceived += Instance_RestoreProgressResponseReceived;
                RestoreViewModelService.Instance.ExpandProgress += Instance_ExpandProgress;
                RestoreViewModelService.Instance.RefreshAIRestoreTree += Instance_RefreshAIRestoreTree;
                ViewModelService.Instance.ApplicationLanguageChanged += Instance_ApplicationLanguageChanged;
                string providerBackupDestText = IDComponent.Utility.AiAssistantPathScanner.GetBackupDestination(provider);
                // Normalises the provider destination to start with "/": "x/y" becomes "/x/y" and
                // "/x" stays "/x".
                BACKUP_DEST = providerBackupDestText.StartsWith("/") ? providerBackupDestText : "/" + providerBackupDestText;
                TCPClientOperations.Instance.BackupCompletedMessageReceived += Instance_BackupCompletedMessageReceived;
                DeviceRegistration.BucketCreationCompleted += DeviceRegistration_BucketCreationCompleted;
                // Keeps each provider's restore set separate; provider "Cline" gives
                // "AIRestoreSet_Cline".
                restoreSetFile = "AIRestoreSet_" + provider;
                this.provider = provider;
                // GetDevicelist, ShowRestoreSummary, CalculateRestoreSize and the auth list
                // callbacks all call Send on this context.
                this.uiContext = SynchronizationContext.Current;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("ClaudeRestoreViewModel.Constructor Exception: " + ex.ToString());
            }
        }

        private SynchronizationContext uiContext;

        private AuthList authlist;

        private bool isAuthlistInProgress;

        private bool isScreenVisible;

        private bool authListPending;

        /// <summary>
        /// Localized suffix appended to the nickname of the current machine in the device list.
        /// Instance_ApplicationLanguageChanged swaps it when the language changes.
        /// </summary>
        private string thisPC = LocalizationUtility.GetLocalizationString("LBL_THIS_COMP");

        /// <summary>
        /// Each nickname containing the old suffix is taken out and put back at the same index with
        /// the new suffix, which keeps the list order and raises collection change events. For
        /// example, with old suffix S1 and new suffix S2, "DeskS1" becomes "DeskS2". The previous
        /// selection is then restored by DeviceID, which also reloads its profile list.
        /// </summary>
        private void Instance_ApplicationLanguageChanged()
        {
            string currentSelectedDeviceID = SelectedMachine?.DeviceID;
            string languageThisPc = LocalizationUtility.GetLocalizationString("LBL_THIS_COMP");
            // Nothing to do when the localized text did not change.
            if (languageThisPc == thisPC)
            {
                return;
            }
            // With no device list yet, only the stored suffix is updated so the next listing uses
            // the new text.
            if (RestoreDeviceList == null)
            {
                thisPC = languageThisPc;
                return;
            }
            foreach (var item in RestoreDeviceList.Where(d => d.NickName.Contains(thisPC)).ToList())
            {
                int index = RestoreDeviceList.IndexOf(item);
                RestoreDeviceList.Remove(item);
                item.NickName = item.NickName.Replace(thisPC, languageThisPc);
                RestoreDeviceList.Insert(index, item);
            }
            thisPC = languageThisPc;

            if (currentSelectedDeviceID != null)
            {
                var device = RestoreDeviceList.FirstOrDefault(d => d.DeviceID == currentSelectedDeviceID);
                if (device != null)
                {
                    MachineChangeDueToRefresh = true;
                    SelectedMachine = device;
                    MachineChangeDueToRefresh = false;
                }
            }
        }

        private void Instance_RefreshAIRestoreTree(string providerName)
        {
            // "*" is a broadcast that refreshes every provider's view; any other name refreshes
            // only the matching provider.
            if (providerName == this.provider || providerName == "*")
            {
                GetDevicelist(false);
            }
        }

        private void Instance_ExpandProgress(bool expand)
        {
            IsProgressExpandGridVisible = expand;
        }

        private void Instance_RestoreProgressResponseReceived(object sender, ProgressResponse e)
        {
            // Only looks at progress while no restore is marked running here. If the parsed backup
            // set name contains this provider's name as a substring, the restore is adopted and
            // the progress view is turned on.
            if (!IsRestoreInProgress)
            {
                string[] parsedString = e.Contents.Split(new string[] { "::" }, StringSplitOptions.None);
                BriveDor.ViewModels.Utility.AttributeDetails objAttributeDetails = ProgressParser.GetAttributeDetailsFromXml(parsedString, "restore");
                if (objAttributeDetails.fBackUpsetName.Contains(provider))
                {
                    IsProgressVisible = true;
                    IsRestoreInProgress = true;
                }
            }
        }

        private void DeviceRegistration_BucketCreationCompleted()
        {
            GetDevicelist(false);
        }

        private void Instance_BackupCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            // Ignores backups still underway, CDP results, results arriving while the page is
            // disabled, and any non-AI backup. Only a finished AI backup reloads the device list.
            if (e.Errors == "BKP_UNDERWAY" || e.IsCDP || IsPageEnabled == false) return;
            if (e.IsAIOperation == false) return;
            GetDevicelist(false);
        }

        private void Instance_RestoreCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            // The summary is shown only for AI operations whose progress was visible. The flags
            // below are cleared after every restore completion, AI or not.
            if (e.IsAIOperation)
            {
                if (IsProgressVisible)
                {
                    string filePath = "";

                    // The session log lives at AppPath + IBCOMMON + "\" + profile +
                    // "\Session\Restore\" + session file name.
                    filePath = CurrentUserData.AppPath + IBCOMMON + "\\" + e.ProfileName + "\\Session\\Restore\\" + e.SessionFile;

                    IsProgressVisible = false;
                    ShowRestoreSummary(filePath);
                }
            }
            IsProgressVisible = false;
            IsRestoreInProgress = false;
        }

        /// <summary>
        /// Does nothing if the session file or its summary section is missing.
        /// </summary>
        private void ShowRestoreSummary(string sessionFilePath)
        {
            if (File.Exists(sessionFilePath))
            {
                string logSummary = LogManager.Instance.GetLogSummarySection(sessionFilePath);

                if (string.IsNullOrEmpty(logSummary))
                {
                    return;
                }
                // Removes every '[' and ']', and trims NUL characters from both ends, before
                // display.
                logSummary = logSummary.Replace("[", string.Empty).Replace("]", string.Empty).Trim('\0');

                PopupResult popupResult = PopupResult.Ok;
                // Send blocks this thread until the user closes the popup, so popupResult holds
                // the choice when the next line reads it.
                uiContext.Send(x => { popupResult = BriveDorMessageBoxForm.ShowRestoreSummary(logSummary, PopupType.Ok, WindowType.Single, false); }, null);

                if (popupResult == PopupResult.ViewReport)
                {
                    ViewModelService.Instance.IsViewLogClicked = true;
                }

            }
        }

        /// <summary>
        /// Returns the parent of the user profile folder, for example C:\Users for C:\Users\name.
        /// It falls back to the profile folder itself when there is no parent.
        /// </summary>
        public static string GetUsersFolderPath()
        {
            string homePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            DirectoryInfo parentDir = Directory.GetParent(homePath);
            return (parentDir != null) ? parentDir.FullName : homePath;
        }

        /// <summary>
        /// Example: users folder C:\Users and profile name P give "C:\Users\P\".
        /// </summary>
        private string GetRestorePath()
        {
            return GetUsersFolderPath() + "\\" + Util.GetCurrentProfilename() + "\\";
        }

        private void Instance_LoginStatusReceived(bool status)
        {
            // A successful login resets the device list and reloads it from the cache, without a
            // forced refresh. A false status is ignored.
            if (status)
            {
                RestoreDeviceList = new ObservableCollection<ComboBoxItemDeviceID>();
                GetDevicelist(false);
            }
        }

        private async Task CalculateRestoreSize(string folderPath)
        {
            try
            {

                // Clears the old size first so a stale value is not shown while the new one is
                // computed. An empty path leaves it blank.
                RestoreSize = string.Empty;
                if (string.IsNullOrEmpty(folderPath)) return;
                var globals = new EVSGlobals();
                if (UtilDedup.Instance.IsDedupServer)
                {
                    // On a dedup server the size query is scoped to the selected machine. A null
                    // SelectedMachine here throws, and the error is only traced.
                    globals.DeviceId = SelectedMachine.DeviceID;
                }
                Client.ClientEVSOperations.EVSGetFolderSize evsGetFolderSize = new Client.ClientEVSOperations.EVSGetFolderSize(folderPath, globals, false, false)
                {
                    IsWimFolder = false
                };
                var size = await evsGetFolderSize.cont_GetFolderSizeAsync(false,provider);
                if (!string.IsNullOrEmpty(size))
                {
                    // Only a non-empty result is shown. It is formatted with the localized
                    // template and set through the UI context.
                    uiContext.Send(x => RestoreSize = string.Format(LocalizationUtility.GetLocalizationString("AI_MSG_BACKUPSIZE"), size), null);

                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.CalculateFolderSize: " + ex.Message.ToString());
            }
        }

        #region private
        private void SetLoading(bool loading)
        {
            // Both properties change together on the dispatcher, so enabled and loading always
            // stay opposite.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsPageEnabled = !loading;
                Loading = loading;
            });
        }

        /// <summary>
        /// The RefreshCommand passes true to bypass the cache, while event-driven reloads pass
        /// false. The loading state set here is cleared by Authlist_AuthlistCompleted or by
        /// GetAuthList's other-OS branch on success, and here on an empty list or an exception.
        /// </summary>
        private async void GetDevicelist(bool forceRefresh = false)
        {
            try
            {
                SetLoading(true);
                uiContext.Send(x =>
                {
                    RestoreProfiles.Clear();
                }, null);

                // The factory runs only when the cache service needs fresh data. Non-dedup
                // accounts list device folders through an auth list, and dedup accounts query
                // RestorePCDetails.
                var machineList = await DeviceListCacheService.Instance.GetDeviceListAsync(() =>
                {
                    if (!UtilDedup.Instance.IsDedupServer)
                    {
                        return GetNonDedupDeviceList();
                    }
                    var restorePCDetails = new RestorePCDetails(AuthListType.OnlineTreeview);
                    return restorePCDetails.GetDeviceList();
                }, forceRefresh);

                // Sorted by nickname before the this-PC suffix is added. The current machine is
                // then moved to index 0, so it leads the list and the rest stay alphabetical.
                machineList = new ObservableCollection<ComboBoxItemDeviceID>(machineList.OrderBy(x => x.NickName));
                if (machineList.Any())
                {
                    MachineChangeDueToRefresh = true;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        RestoreDeviceList = machineList;
                    });
                    MachineChangeDueToRefresh = false;

                    // A dedup server matches the current machine by CurrentUserData.DeviceId;
                    // other accounts match by the computer name for the user.
                    var selectedDevices = machineList.Where(x => x.DeviceID == CurrentUserData.DeviceId);
                    if (!UtilDedup.Instance.IsDedupServer)
                    {
                        selectedDevices = machineList.Where(x => x.DeviceID == ObjUtil.GetCompName(CurrentUserData.Username));
                    }
                    if (selectedDevices.Any())
                    {
                        var selectedDevice = selectedDevices.FirstOrDefault();
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            machineList.Remove(selectedDevice);
                            selectedDevice.NickName = selectedDevice.NickName + thisPC;
                            machineList.Insert(0, selectedDevice);
                        });
                        MachineChangeDueToRefresh = true;
                        // Assigning SelectedMachine triggers GetAuthList, or queues it until the
                        // screen is active.
                        SelectedMachine = selectedDevices.FirstOrDefault();
                        MachineChangeDueToRefresh = false;
                    }
                    else
                    {
                        // When the current machine is missing from a non-empty list, the first
                        // device is selected. If bucket creation has completed and this machine
                        // has a device ID, the account is logged off with the CloudDelete reason
                        // and a remote-manage stop is sent.
                        SelectedMachine = machineList.FirstOrDefault();
                        if (ViewModelService.Instance.IsBucketCreationCompleted && !string.IsNullOrEmpty(CurrentUserData.DeviceId))
                        {
                            ObjUtil.Write_UITrace("Device listing failed as no device during refresh");
                            Logout logoffObj = new Logout();
                            logoffObj.LogOffFromAccount(Logout.LogOffAccountReason.CloudDelete);
                            TCPClientWrapper.Instance.SendMessage(new RemoteManageStopCommand(GlobalOp.sUsername, GlobalOp.sprofilename, string.Empty));
                            return;
                        }
                    }
                    // Mobile-only accounts always select the first device in the list, even after
                    // the this-PC match above.
                    if (ObjUtil.CheckforMobileOnlyAcc(CurrentUserData.Username))
                    {
                        MachineChangeDueToRefresh = true;
                        SelectedMachine = machineList.FirstOrDefault();
                        MachineChangeDueToRefresh = false;
                        return;
                    }
                }
                else
                {
                    // An empty listing takes the same logoff path when bucket creation has
                    // completed and a device ID exists.
                    RestoreDeviceList.Clear();
                    SetLoading(false);
                    if (ViewModelService.Instance.IsBucketCreationCompleted && !string.IsNullOrEmpty(CurrentUserData.DeviceId))
                    {
                        ObjUtil.Write_UITrace("Device listing failed as no device during refresh");
                        Logout logoffObj = new Logout();
                        logoffObj.LogOffFromAccount(Logout.LogOffAccountReason.CloudDelete);
                        TCPClientWrapper.Instance.SendMessage(new RemoteManageStopCommand(GlobalOp.sUsername, GlobalOp.sprofilename, string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("ClaudeRestoreViewModel.GetDevicelist Exception: " + ex.ToString());
                SetLoading(false);
            }
        }

        private async Task<ObservableCollection<ComboBoxItemDeviceID>> GetNonDedupDeviceList()
        {
            // The shared list and event are reset before each listing, so results from an earlier
            // call are not mixed in.
            machineList.Clear();
            nondedupGetDevice.Reset();
            authlist = new AuthList(SelectedMachine, null, null, "");
            // Lists the top-level "/" folder. Each entry found there is treated as a device.
            authlist.GetAuthlistData(AuthListType.OnlineTreeview, "/");
            authlist.AuthlistCompleted += NonDedup_DeviceListCompleted;
            authlist.SortRestoreTreeItemsEvent += Authlist_NonDedupDeviceListEvent;
            // Waits on a pool thread rather than the caller's thread until
            // NonDedup_DeviceListCompleted sets the event. The list is complete only after that.
            await Task.Run(() => { nondedupGetDevice.Wait(); });
            return machineList;
        }

        private async void GetAuthList()
        {
            // Keeps at most one listing running. A call made meanwhile sets authListPending, and
            // Authlist_AuthlistCompleted replays it for the machine selected by then.
            if (isAuthlistInProgress)
            {
                authListPending = true;
                return;
            }
            if (SelectedMachine == null) return;
            try
            {

                if (SelectedMachine != null)
                {
                    // On a dedup server, machines whose OperatingSystem does not contain "windows"
                    // (case-insensitive) get no profile listing. IsOtherOSMachine is set and
                    // loading stops.
                    if (UtilDedup.Instance.IsDedupServer && !SelectedMachine.OperatingSystem.ToLowerInvariant().Contains("windows"))
                    {
                        IsOtherOSMachine = true;
                        RestoreProfiles.Clear();
                        SetLoading(false);
                        return;
                    }
                    else
                    {
                        IsOtherOSMachine = false;
                    }
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetLoading(true);
                    RestoreProfiles.Clear();
                });

                authlist = new AuthList(SelectedMachine, null, null, "");
                // The dedup path is BACKUP_DEST alone; otherwise the device ID is prefixed, as in
                // "/PC1/dest".
                authlist.GetAuthlistData(AuthListType.OnlineTreeview, UtilDedup.Instance.IsDedupServer ? BACKUP_DEST : "/" + SelectedMachine.DeviceID + BACKUP_DEST);
                authlist.AuthlistCompleted += Authlist_AuthlistCompleted;
                authlist.SortRestoreTreeItemsEvent += Authlist_SortRestoreTreeItemsEvent;
                isAuthlistInProgress = true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("ClaudeRestoreViewModel.GetAuthList Exception: " + ex.ToString());
                SetLoading(false);
            }
        }
        private List<TreeDetails> Authlist_NonDedupDeviceListEvent(List<TreeDetails> items)
        {
            // Each folder name becomes a device whose nickname and ID are both that name. The list
            // is returned unchanged to the auth list.
            uiContext.Send(x =>
            {
                foreach (TreeDetails item in items)
                {
                    machineList.Add(new ComboBoxItemDeviceID()
                    {
                        NickName = item.Name,
                        DeviceID = item.Name
                    });
                }
            }, null);
            return items;
        }
        private List<TreeDetails> Authlist_SortRestoreTreeItemsEvent(List<TreeDetails> items)
        {
            // Copies each batch of profiles into RestoreProfiles on the UI context, then returns
            // the batch unchanged.
            uiContext.Send(x =>
            {
                foreach (TreeDetails item in items)
                {
                    RestoreProfiles.Add(item);
                }
            }, null);
            return items;
        }
        private void NonDedup_DeviceListCompleted()
        {
            nondedupGetDevice.Set();
        }

        private void Authlist_AuthlistCompleted()
        {
            SetLoading(false);
            isAuthlistInProgress = false;
            // A request queued during this listing is run now, and auto-selection is skipped
            // because that run repopulates the list.
            if (authListPending && isScreenVisible)
            {
                authListPending = false;
                GetAuthList();
                return;
            }
            if (RestoreProfiles.Count > 0)
            {
                // Selecting the first profile also starts the size calculation through the
                // SelectedRestoreProfile setter.
                SelectedRestoreProfile = RestoreProfiles.FirstOrDefault();
            }
        }

        private void OnHelpCommonBackupCommandExecute()
        {
            try
            {
                // Opens help only when the link resource is non-empty. The lowercased provider is
                // appended, so provider "Cline" adds "cline".
                if (!string.IsNullOrEmpty(ResourceDictionary.Resources.GetResource("HelpAIAgentBackupLink")))
                {
                    Util.OpenHelpUrl(ResourceDictionary.Resources.GetResource("HelpAIAgentBackupLink")+provider.ToLowerInvariant());
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SchedulerViewModel.OnHelpCommonBackupCommandExecute: " + ex.Message.ToString());
            }
        }

        private async void RestoreNowCommandExecute()
        {
            try
            {
                string LBL_RESTORE1 = LocalizationUtility.GetLocalizationString("AI_MSG_RESTORE_1");
                string LBL_RESTORE2_CLINE = LocalizationUtility.GetLocalizationString("AI_MSG_RESTORE_CLINE");
                string LBL_RESTORE2 = LocalizationUtility.GetLocalizationString("AI_MSG_RESTORE_2");

                string LBL_LBL_RESTORE =
                    LBL_RESTORE1 + LBL_RESTORE2;

                // For "Cline" the Cline-specific message part sits between the first and second
                // parts of the confirmation text.
                if (provider == "Cline")
                {
                    LBL_LBL_RESTORE = LBL_RESTORE1 + LBL_RESTORE2_CLINE + LBL_RESTORE2;
                }

                // Checks run in this order: a profile is selected, no restore is running anywhere
                // in the app, the page is enabled, the user confirms, and for Cline the
                // running-process popup.
                if (SelectedRestoreProfile == null)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("AI_MSG_SELECT_PROFILE"), PopupType.Warning, WindowType.Single, false);
                    return;
                }

                if (ViewModelService.Instance.IsRestoreInProgress)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_RESTORE"), PopupType.Warning, WindowType.Single, false);
                    return;
                }
                if (IsPageEnabled == false)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("AI_MSG_DELETE_UNDERWAY"), PopupType.Warning, WindowType.Single, false);
                    return;
                }

                if (!BriveDorMessageBoxForm.Show(LBL_LBL_RESTORE, PopupType.Question, WindowType.Single, false))
                {
                    return;
                }

                if (provider == "Cline" && IDComponent.Utility.AiAssistantPathScanner.IsProviderExeRunning(provider))
                {
                    if (!BriveDorMessageBoxForm.ShowClineRestorePopup(WindowType.Single))
                    {
                        return;
                    }
                }

                // The restore set file lists only the selected profile's path; sBkpsetFile below
                // points the restore at that file.
                ViewModelUtility.WriteRestoreSetData(new List<string>() { SelectedRestoreProfile.FullPath },
                    restoreSetFile);

                string sessionfilename = "";
                // Fills sessionfilename with a new timestamp file name, used later as the session
                // log name reported in the completion message.
                Util.CreateTimeStampFile(ref sessionfilename);
                bool bisRetryAction = false;
                var evsrestore = new Client.ClientEVSOperations.ExecuteThread();
                var objExecuteOperation = new GlobalOperation();
                GlobalType.SearchMethods searchMethod = new GlobalType.SearchMethods();
                GlobalType.RenameDetail renameDetail = new GlobalType.RenameDetail();
                objExecuteOperation.sUsername = CurrentUserData.Username;
                SetLoading(false);
                objExecuteOperation.deviceID = SelectedMachine.DeviceID;
                objExecuteOperation.sRestoreVersion = "0";
                objExecuteOperation.sPassword = CurrentUserData.Password;
                objExecuteOperation.sPvtKey = CurrentUserData.PrivateKey;
                objExecuteOperation.sSourcePath = "/";
                // Files are restored under the users folder plus the profile name, for example
                // "C:\Users\P\". The source root is "/", and sRestoreVersion "0" is passed.
                objExecuteOperation.sDestPath = GetUsersFolderPath() + "\\" + CurrentUserData.ProfileName + "\\";
                objExecuteOperation.nTotRetryCount = 100;
                objExecuteOperation.OpName = "restore";
                objExecuteOperation.OpType = "Restore";
                objExecuteOperation.sVSSTempPath = CurrentUserData.AppPath;
                objExecuteOperation.sLocalTemp = CurrentUserData.ProfileName + "\\RestoreTemp";
                objExecuteOperation.sBkpsetFile = ViewModelUtility.GetRestoreSetDataFileName(restoreSetFile);
                objExecuteOperation.sPortablePath = "";
                objExecuteOperation.sSessionFile = sessionfilename;
                objExecuteOperation.sPortNum = "443";
                objExecuteOperation.bIsLocalBackup = false;
                objExecuteOperation.IsMappedDriveBackup = false;
                objExecuteOperation.IsImpersonationRequired = false;
                objExecuteOperation.IsMultiEngineBackup = true;
                // The terminate file is named per user, for example "restore_term_name.txt", and
                // is written with "0" before the thread starts.
                objExecuteOperation.sTerminateFile = "restore_term_" + objExecuteOperation.sUsername + ".txt";
                ObjUtil.WriteintoUTF8file(AppPath, objExecuteOperation.sTerminateFile, "0", true);
                objExecuteOperation.bNoMirrorPath = true;
                // Resets the stored abort reason for restore to "0" before the new run.
                ObjUtil.WriteUserProfile((GlobalOp.sLogPath + IBCOMMON + "\\"), IBWINIDRIVEINI, ELMERAIDRIVE,
                    "ABORT_REASON_restore", "0");
                // Clears the shared progress display and starts its timer before the restore
                // thread runs.
                RestoreProgressViewModel.Instance.ProgressValue = 0;
                RestoreProgressViewModel.Instance.ProgressPercentage = string.Empty;
                RestoreProgressViewModel.Instance.ElapsedTime = string.Empty;
                RestoreProgressViewModel.Instance.IsProgressBarVisible = false;
                RestoreProgressViewModel.Instance.StartTimer();
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(objExecuteOperation.sUsername, false, "0"));
                // Registers this restore thread under the Restore operation type in
                // CurrentUserData.
                CurrentUserData.SetDictionary(Client.ClientEVSOperations.OperationType.Restore, evsrestore);
                IsProgressVisible = true;
                IsProgressExpandGridVisible = true;
                // Setting this also stores the provider name in the user profile and disables the
                // page until the completion message clears it.
                IsRestoreInProgress = true;
                await evsrestore.ThreadInterfaceAsync(objExecuteOperation, searchMethod, renameDetail, bisRetryAction);
            }
            catch (Exception ex)
            {
                // If setup or the restore thread throws, the running flag and its stored provider
                // entry are cleared again.
                IsRestoreInProgress = false;
                ObjUtil.Write_UITrace("ClaudeRestoreViewModel.RestoreNowCommandExecute Exception: " + ex.ToString());
            }
        }


        private async void DeleteProfile()
        {
            try
            {
                // The yes/no confirmation is shown only on a trusted device; on other devices the
                // delete starts without asking.
                bool isTrustedDevice = RestoreViewModelService.Instance.RestoreVM.IstrustedDevice();
                if (SelectedRestoreProfile == null)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("AI_MSG_SELECT_PROFILE_DELETE"), PopupType.Warning, WindowType.Single, false);
                    return;
                }

                // Deleting is refused while a backup is running for this user.
                if (Util.IsBackupRunning(CurrentUserData.Username))
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("AI_MSG_BKP_UNDERWAY_DELETE"), PopupType.Warning, WindowType.Single, false);
                    return;
                }
                string alertMsg = LocalizationUtility.GetLocalizedMessage("MSG_DELETESELECTED");
                if (isTrustedDevice)
                {
                    if (!BriveDorMessageBoxForm.ShowYesNoDialog(alertMsg, PopupType.WarningYesNo, WindowType.Single))
                    {
                        return;
                    }
                }

                SetLoading(true);
                ViewModelService.Instance.IsRestoreDeleteInProgress = true;
                Delete deleteObj = new Delete(SelectedMachine, AuthListType.OnlineTreeview);
                deleteObj.RestoreDeleteSuccessEvent += Delete_RestoreDeleteSuccessEvent;
                string selectedProfilePath = SelectedRestoreProfile.FullPath;
                // When only one profile remains, the delete targets the parent of the selected
                // profile's folder, so for ".../dest/p1/" the ".../dest" folder is deleted. Either
                // way, '/' is turned into '\' before the call.
                if (RestoreProfiles.Count == 1)
                {
                    selectedProfilePath = Path.GetDirectoryName(SelectedRestoreProfile.FullPath.TrimEnd('\\', '/')) + "/";
                }
                await deleteObj.Delete_Function(new List<string>() { selectedProfilePath.Replace('/', '\\') }, DeleteType.RestoreDelete);
                // Runs after Delete_Function returns, whether or not it succeeded. The success
                // handler below takes care of the list and the loading state.
                ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.DeleteProfile: " + ex.Message.ToString());
                ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                SetLoading(false);
            }
        }

        /// <summary>
        /// On success, the deleted profile is removed, the first remaining one is selected (which
        /// recomputes its size), and the shared online restore tree is refreshed on the dispatcher.
        /// On failure, a fixed warning is shown.
        /// </summary>
        private void Delete_RestoreDeleteSuccessEvent(bool isSuccess)
        {
            SetLoading(false);
            if (isSuccess)
            {
                RestoreProfiles.Remove(SelectedRestoreProfile);
                if (RestoreProfiles.Count > 0)
                {
                    SelectedRestoreProfile = RestoreProfiles.FirstOrDefault();
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.RefreshCommandExecute(null);
                });
            }
            else
            {
                BriveDorMessageBoxForm.Show("Delete operation failed.", PopupType.Warning, WindowType.Single, false);
            }
        }
        #endregion

        #endregion
    }
}
