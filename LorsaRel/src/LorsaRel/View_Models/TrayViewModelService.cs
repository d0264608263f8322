using IDComponent.Utility;
using LorsaRel.ViewModels;
using LorsaRel.ViewModels.Utility;
using LorsaRel.Views.Windows;
using System;
using System.Collections.Generic;
using System.Globalization;
using IDComponent.AppResource;
using IDComponent.Localization;

namespace LorsaRel.View_Models
{
    /// <summary>
    /// Tray view model service
    /// </summary>
    public sealed class TrayViewModelService
    {
        #region Private variables
        private SyncTrayHelper syncHelper;
        private SchedulerTrayHelper schedulerHelper;
        private QuotaHelper quotaHelper;

        /// <summary>
        /// sycn buttons flags
        /// </summary>
        private bool updateSyncStatus;
        private string updateTrayToolTip;
        private bool updateIsSyncVisible;
        private bool updateIsSyncMenuEnable;
        private bool updateIsSyncFolderEnable;
        /// <summary>
        /// This is a plain public field with no change event, so setting it notifies no view.
        /// </summary>
        public bool moveInProgress = false;

        /// <summary>
        /// tray icon index for sync and schedule jobs
        /// </summary>
        public enum TrayIconIndex
        {
            disablesync01,
            disablesync02,
            disablesync03,
            disablesync04,
            disablesync05,
            sync01,
            sync02,
            sync03,
            sync04,
            sync05,
            /// <summary>
            /// These last four members are pinned to explicit numbers, so they keep their values if
            /// the members above change. The numbers 10 to 14 have no name.
            /// </summary>
            tray = 15,
            disabletray = 16,
            quotatray = 17,
            disablequotatray = 18
        }

        #region Schedule Backup variables

        private bool updateSyncPause;
        private bool updateSchPauseEnable;
        private bool updateUpgardeStorageVisibility;
        private bool updateSchResumeEnable;
        private bool updateDisableAllSchVisible;
        private bool updateManageAllSchJobs;
        private bool updateScheduledStatus;
        private bool updateEnableWebAccess;
        private bool updateDisableWebAccess;
        private bool updateIsDisableAllSchEnabled;
        private bool updateShowProgressEnable;
        private bool updateStatusEnabled;
        private bool updateSchedulerEnabled;
        private bool updateScheduledPauseVisible;
        private string scheduleBackupPercentage;
        private TrayIconIndex trayIconIndexValue;
        private bool updatebackupStatusInDesktopNotify;

        #endregion
        #endregion

        #region Singleton implementation

        private static TrayViewModelService instance = null;
        private static readonly object padlock = new object();

        public delegate void UpdateSyncStatusHandler(bool status);
        public delegate void UpdateShowSyncToolTipHandler(bool status);
        public delegate void SetSyncToolTipHandler(string message);
        public delegate void UpdateStatusEnabledHandler(bool status);
        public delegate void UdateSchedulerEnabledHandler(bool status);
        public delegate void UpdateScheduledPauseVisibleHandler(bool status);
        public delegate void ScheduleBackupPercentageHandler(string status);
        public delegate void SetGridVisibilityHandler(DesktopNotification obj);
        public delegate void UpdateEnableWebAccessHandler(bool status);
        public delegate void UpdateDisableWebAccessHandler(bool status);
        public delegate void UpdateScheduledStatusHandler(bool status);
        public delegate void UpdateManageAllSchJobsHandler(bool status);
        public delegate void UpdateDisableAllSchVisibleHandler(bool status);
        public delegate void IsDisableAllSchEnabledHandler(bool status);
        public delegate void UpdateUpgradeStorageVisibilityHandler(bool status);
        public delegate void RaiseCallBriveDorWebLinksHandler(string v, string strUserName);
        public delegate void UpdateSchPauseEnableHandler(bool status);
        public delegate void UpdateSchResumeEnableHandler(bool status);
        public delegate void UpdateShowProgressEnableHandler(bool status);
        public delegate void UpdateToolTipHandler(string message);
        public delegate void UpdateSyncUpdateStatusHandler(string message);
        public delegate void ShowBackupNotificationHandler();
        public delegate void TrayIconIndexValueEventHandler(int val);
        public delegate void UpdateIsSyncVisibleHandler(bool status);
        public delegate void UpdateIsSyncMenuEnableHandler(bool status);
        public delegate void UpdateIsSyncFolderEnableHandler(bool status);
        public delegate void UpdateSyncPauseHandler(bool status);
        public delegate void UpdateSyncStausInSERHandler(string message);
        /// <summary>
        /// update backup status in notification window when changing view
        /// </summary>
        /// <param name="value"></param>
        public delegate void UpdateBackUpStatusVisibleInStatusHandler(bool value);
        public delegate void ShowBalloonHandler(string title, string message);
        public delegate void ShowUpgradeWindowHandler();
        public delegate void UpdateScheduledTimeHandler(string message);

        public event UpdateShowSyncToolTipHandler UpdateShowSyncToolTipEvent;
        public event SetSyncToolTipHandler SetSyncToolTipEvent;
        public event TrayIconIndexValueEventHandler TrayIconIndexValueEvent;
        public event IsDisableAllSchEnabledHandler IsDisableAllSchEnabledEvent;
        public event SetGridVisibilityHandler SetGridVisibilityEvent;
        public event UpdateShowProgressEnableHandler UpdateShowProgressEnableEvent;
        public event UpdateSyncStatusHandler UpdateSyncStatusEvent;
        public event UpdateStatusEnabledHandler UpdateStatusEnabledEvent;
        public event UdateSchedulerEnabledHandler UdateSchedulerEnabledEvent;
        public event UpdateScheduledPauseVisibleHandler UpdateScheduledPauseVisibleEvent;
        public event ScheduleBackupPercentageHandler ScheduleBackupPercentageEvent;
        public event UpdateEnableWebAccessHandler UpdateEnableWebAccessEvent;
        public event UpdateDisableWebAccessHandler UpdateDisableWebAccessEvent;
        public event UpdateScheduledStatusHandler UpdateScheduledStatusEvent;
        public event UpdateManageAllSchJobsHandler UpdateManageAllSchJobsEvent;
        public event UpdateDisableAllSchVisibleHandler UpdateDisableAllSchVisibleEvent;
        public event UpdateUpgradeStorageVisibilityHandler UpdateUpgradeStorageVisibilityEvent;
        public event UpdateSchPauseEnableHandler UpdateSchPauseEnableEvent;
        public event UpdateSchResumeEnableHandler UpdateSchResumeEnableEvent;
        public event UpdateToolTipHandler UpdateToolTipEvent;
        public event UpdateSyncUpdateStatusHandler UpdateSyncUpdateStatusEvent;
        public event UpdateIsSyncVisibleHandler UpdateIsSyncVisibleEvent;
        public event UpdateIsSyncMenuEnableHandler UpdateIsSyncMenuEnableEvent;
        public event UpdateIsSyncFolderEnableHandler UpdateIsSyncFolderEnableEvent;
        public event UpdateSyncPauseHandler UpdateSyncPauseEvent;
        public event UpdateSyncStausInSERHandler UpdateSyncStausInSEREvent;
        public event UpdateBackUpStatusVisibleInStatusHandler BackupStatusVisible;
        public event ShowUpgradeWindowHandler ShowUpgradeWindowEvent;
        public event UpdateScheduledTimeHandler UpdateScheduledTimeEvent;
        public event ShowBackupNotificationHandler ShowBackupNotificationEvent;

        public event ShowBalloonHandler ShowBalloonEvent;

        /// <summary>
        /// To set the sync status in notification window
        /// </summary>
        /// <param name="message"></param>
        internal void SetSyncStatus(string message)
        {
            // Both views get the same message. Each property raises its own event only when its
            // own stored text differs, so one view can be notified while the other is not.
            SyncUpdateStatusInDesktopNotify = message;
            UpdateSyncStausInSER = message;
        }

        /// <summary>
        /// Invoke set grid visal event on view - notification
        /// </summary>
        /// <param name="obj"></param>
        internal void InvokeSetGridVisibilityEvent(DesktopNotification obj)
        {
            // Passes the notification object to subscribers unchanged. With no subscriber, nothing
            // happens and no error is raised.
            SetGridVisibilityEvent?.Invoke(obj);
        }

        /// <summary>
        /// singleton instance for helper
        /// </summary>
        public static TrayViewModelService Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check, inside
                // the lock, stops two threads that both saw null from each building an instance.
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new TrayViewModelService();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Private constructor
        /// <summary>
        /// None static constructor
        /// </summary>
        private TrayViewModelService()
        {
        }
        #endregion

        #region ViewModel properties

        /// <summary>
        /// Desktop normal view model
        /// </summary>
        public DesktopNotifyViewModel desktopViewModel;

        /// <summary>
        /// Gets sync helper instance
        /// </summary>
        public SyncTrayHelper SyncHelper
        {
            get
            {
                // Created on the first read and then reused for the life of the singleton.
                if (syncHelper == null)
                {
                    syncHelper = new SyncTrayHelper();
                }
                return syncHelper;
            }
        }

        /// <summary>
        /// Gets scheduler helper instance
        /// </summary>
        public SchedulerTrayHelper SchedulerHelper
        {
            get
            {
                // Created on the first read and then reused for the life of the singleton.
                if (schedulerHelper == null)
                {
                    schedulerHelper = new SchedulerTrayHelper();
                }
                return schedulerHelper;
            }
        }

        /// <summary>
        /// Gets quota helper instance
        /// </summary>
        public QuotaHelper QuotaHelper
        {
            get
            {
                // Created on the first read and then reused for the life of the singleton.
                if (quotaHelper == null)
                {
                    quotaHelper = new QuotaHelper();
                }
                return quotaHelper;
            }
        }

        /// <summary>
        /// Update sync status flag. 
        /// This flag decides sync buttons should be enabled or disabled
        /// </summary>
        public bool UpdateSyncStatus
        {
            get { return updateSyncStatus; }
            set
            {
                // Every setter in this class follows the same rule. It stores the value first and
                // then raises the event, so a handler that reads the property sees the new value.
                // Setting the value it already holds raises nothing, so a handler that subscribes
                // later gets no callback until the value actually changes. Handlers run
                // synchronously on the thread that set the property. With no subscriber, the ?.
                // call does nothing.
                if (updateSyncStatus != value)
                {
                    updateSyncStatus = value;
                    UpdateSyncStatusEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update tray tool tip information
        /// </summary>
        public string UpdateTrayToolTip
        {
            get
            {
                return updateTrayToolTip;
            }
            set
            {
                if (updateTrayToolTip != value)
                {
                    updateTrayToolTip = value;
                    UpdateToolTipEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update is sync view enabled and hide
        /// if true sec button details should be showed
        /// if false sec button details should be hided
        /// </summary>
        public bool UpdateIsSyncVisible
        {
            get
            {
                return updateIsSyncVisible;
            }
            set
            {
                if (updateIsSyncVisible != value)
                {
                    updateIsSyncVisible = value;
                    UpdateIsSyncVisibleEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update is sync menu enabled or disabled
        /// if true sync should be enabled
        /// if false sync should be disabled
        /// </summary>
        public bool UpdateIsSyncMenuEnable
        {
            get
            {
                return updateIsSyncMenuEnable;
            }
            set
            {
                if (updateIsSyncMenuEnable != value)
                {
                    updateIsSyncMenuEnable = value;
                    UpdateIsSyncMenuEnableEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update is sync folder enabled or disabled
        /// if true sync should be enabled
        /// if false sync should be disabled
        /// </summary>
        public bool UpdateIsSyncFolderEnable
        {
            get
            {
                return updateIsSyncFolderEnable;
            }
            set
            {
                if (updateIsSyncFolderEnable != value)
                {
                    updateIsSyncFolderEnable = value;
                    UpdateIsSyncFolderEnableEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// tray icon index value
        /// </summary>
        public TrayIconIndex TrayIconIndexValue
        {
            get
            {
                return trayIconIndexValue;
            }
            set
            {
                if (trayIconIndexValue != value)
                {
                    trayIconIndexValue = value;
                    // Listeners receive the enum as an int. disablesync01 to disablesync05 are 0
                    // to 4, sync01 to sync05 are 5 to 9, and tray to disablequotatray are fixed at
                    // 15 to 18. For example, sync03 is sent as 7. Renaming members keeps these
                    // numbers, but inserting a member before sync05 shifts every later number.
                    TrayIconIndexValueEvent?.Invoke((int)value);
                }
            }
        }

        #region Schdule Backup properties

        /// <summary>
        /// update sync pause visibility
        /// </summary>
        public bool UpdateSyncPause
        {
            get
            {
                return updateSyncPause;
            }
            set
            {
                if (updateSyncPause != value)
                {
                    updateSyncPause = value;
                    UpdateSyncPauseEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update schedule pause enabled or disabled
        /// </summary>
        public bool UpdateSchPauseEnable
        {
            get
            {
                return updateSchPauseEnable;
            }
            set
            {
                if (updateSchPauseEnable != value)
                {
                    updateSchPauseEnable = value;
                    UpdateSchPauseEnableEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update upgrade storage visibility
        /// </summary>
        public bool UpdateUpgardeStorageVisibility
        {
            get
            {
                return updateUpgardeStorageVisibility;
            }
            set
            {
                if (updateUpgardeStorageVisibility != value)
                {
                    updateUpgardeStorageVisibility = value;
                    UpdateUpgradeStorageVisibilityEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// enable or disable schedule resume button
        /// </summary>
        public bool UpdateSchResumeEnable
        {
            get
            {
                return updateSchResumeEnable;
            }
            set
            {
                if (updateSchResumeEnable != value)
                {
                    updateSchResumeEnable = value;
                    UpdateSchResumeEnableEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update disable all schedule button visible
        /// 
        /// if true - enable disable all schedule
        /// if false - disable disable all schedule
        /// </summary>
        public bool UpdateDisableAllSchIsVisible
        {
            get
            {
                return updateDisableAllSchVisible;
            }

            set
            {
                if (updateDisableAllSchVisible != value)
                {
                    updateDisableAllSchVisible = value;
                    // The property name differs from its field and event: changes here raise
                    // UpdateDisableAllSchVisibleEvent.
                    UpdateDisableAllSchVisibleEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update manage schedule jobs button
        /// </summary>
        public bool UpdateManageAllSchJobs
        {
            get
            {
                return updateManageAllSchJobs;
            }

            set
            {
                if (updateManageAllSchJobs != value)
                {
                    updateManageAllSchJobs = value;
                    UpdateManageAllSchJobsEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update schdule in progress flag
        /// </summary>
        public bool UpdateScheduledStatus
        {
            get
            {
                return updateScheduledStatus;
            }

            set
            {
                if (updateScheduledStatus != value)
                {
                    updateScheduledStatus = value;
                    UpdateScheduledStatusEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update enable or disable webaccess
        /// 
        /// if true - webacess is enabled
        /// if false - webaccess is disable
        /// </summary>
        public bool UpdateEnableWebAccess
        {
            get
            {
                return updateEnableWebAccess;
            }

            set
            {
                if (updateEnableWebAccess != value)
                {
                    updateEnableWebAccess = value;
                    UpdateEnableWebAccessEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update disable webaccess
        /// 
        /// if true - webaccess is disabled
        /// if false - webaccess is disable
        /// </summary>
        public bool UpdateDisableWebAccess
        {
            get
            {
                return updateDisableWebAccess;
            }

            set
            {
                if (updateDisableWebAccess != value)
                {
                    updateDisableWebAccess = value;
                    UpdateDisableWebAccessEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update disable all schedules enable flag
        /// 
        /// if true - enable disable all schedules
        /// if false - disable disable all schedules
        /// </summary>
        public bool UpdateIsDisableAllSchEnabled
        {
            get
            {
                return updateIsDisableAllSchEnabled;
            }

            set
            {
                if (updateIsDisableAllSchEnabled != value)
                {
                    updateIsDisableAllSchEnabled = value;
                    // Changes here raise IsDisableAllSchEnabledEvent, whose name lacks the Update
                    // prefix used by the property.
                    IsDisableAllSchEnabledEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update scheduled progress enable or disable
        /// </summary>
        public bool UpdateShowProgressEnable
        {
            get
            {
                return updateShowProgressEnable;
            }

            set
            {
                if (updateShowProgressEnable != value)
                {
                    updateShowProgressEnable = value;
                    UpdateShowProgressEnableEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update DesktopNotification status visibility 
        /// if true enable visibility
        /// if false disable visibility
        /// </summary>
        public bool UpdateStatusEnabled
        {
            get
            {
                return updateStatusEnabled;
            }

            set
            {
                if (updateStatusEnabled != value)
                {
                    updateStatusEnabled = value;
                    UpdateStatusEnabledEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update scheduler flag
        /// 
        /// if true enable jobs
        /// if false disable jobs
        /// </summary>
        public bool UdateSchedulerEnabled
        {
            get
            {
                return updateSchedulerEnabled;
            }

            set
            {
                if (updateSchedulerEnabled != value)
                {
                    updateSchedulerEnabled = value;
                    // Changes here raise UdateSchedulerEnabledEvent, but the value is stored in
                    // updateSchedulerEnabled.
                    UdateSchedulerEnabledEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update pause schedule button visibility
        /// </summary>
        public bool UpdateScheduledPauseVisible
        {
            get
            {
                return updateScheduledPauseVisible;
            }

            set
            {
                if (updateScheduledPauseVisible != value)
                {
                    updateScheduledPauseVisible = value;
                    UpdateScheduledPauseVisibleEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// update backup percentage 
        /// </summary>
        public string ScheduleBackupPercentage
        {
            get
            {
                return scheduleBackupPercentage;
            }

            set
            {
                if (scheduleBackupPercentage != value)
                {
                    scheduleBackupPercentage = value;
                    ScheduleBackupPercentageEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update DesktopNotification status visibility value when changing views
        /// </summary>
        public bool UpdatebackupStatusInDesktopNotify
        {
            get
            {
                return updatebackupStatusInDesktopNotify;
            }
            set
            {
                if (updatebackupStatusInDesktopNotify != value)
                {
                    updatebackupStatusInDesktopNotify = value;
                    // The event name differs from the property: changes to this property raise
                    // BackupStatusVisible.
                    BackupStatusVisible?.Invoke(value);
                }
            }
        }
        #endregion
        /// <summary>
        /// Update sync backup status in notification view
        /// </summary>
        private string syncUpdateStatusInDesktopNotify;

        /// <summary>
        /// Update sync backup status on notification view
        /// </summary>
        public string SyncUpdateStatusInDesktopNotify
        {
            get { return syncUpdateStatusInDesktopNotify; }
            set
            {
                if (syncUpdateStatusInDesktopNotify != value)
                {
                    syncUpdateStatusInDesktopNotify = value;
                    UpdateSyncUpdateStatusEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// is sync user
        /// </summary>
        private bool isSyncUser;

        /// <summary>
        /// get or set is sync user
        /// </summary>
        public bool IsSyncUser
        {
            get
            {
                return isSyncUser;
            }
            set
            {
                // Unlike the other properties, this setter raises no event and stores every value
                // as given, even when it has not changed.
                isSyncUser = value;
            }
        }

        /// <summary>
        /// Update sync backup status in ser view
        /// </summary>
        private string updateSyncStausInSER;

        /// <summary>
        /// Update sync backup status in ser view
        /// </summary>
        public string UpdateSyncStausInSER
        {
            get { return updateSyncStausInSER; }
            set
            {
                if (updateSyncStausInSER != value)
                {
                    updateSyncStausInSER = value;
                    UpdateSyncStausInSEREvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update the schedule date and time for next backup
        /// </summary>
        private string updateScheduledTime;

        /// <summary>
        /// Update the schedule date and time for next backup
        /// </summary>
        public string UpdateScheduledTime
        {
            get
            {
                return updateScheduledTime;
            }
            set
            {
                if (updateScheduledTime != value)
                {
                    updateScheduledTime = value;
                    UpdateScheduledTimeEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Update the sync tool tip
        /// </summary>
        private string syncToolTip;

        /// <summary>
        /// Update the sync tool tip from external events
        /// </summary>
        public string SyncToolTip
        {
            get { return syncToolTip; }
            set
            {
                if (syncToolTip != value)
                {
                    syncToolTip = value;
                    // Separate from UpdateTrayToolTip: this raises SetSyncToolTipEvent, and the
                    // two tooltips are stored and notified independently.
                    SetSyncToolTipEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// balloon tool tip. 
        /// Index 0 - title
        /// Index 1 - message
        /// </summary>
        private List<string> balloonToolTipData;

        /// <summary>
        /// Balloon tooltip list
        /// Index 0 - title
        /// Index 1 - message
        /// </summary>
        public List<string> BalloonToolTip
        {
            get { return balloonToolTipData; }
            set
            {
                // The first assignment always raises ShowBalloonEvent. After that, a new list is
                // stored and shown only while the list already held has exactly two entries.
                // Otherwise the assignment is dropped without notice, the stored list stays as it
                // was, and no balloon appears.
                if (balloonToolTipData == null)
                {
                    balloonToolTipData = value;
                    // The new list must hold at least two entries, title first and message second.
                    // A shorter list throws when it is indexed. A null list throws here after the
                    // field has already been set to null, so the next assignment takes this first
                    // branch again.
                    ShowBalloonEvent?.Invoke(value[0], value[1]);
                }
                else if(balloonToolTipData.Count == 2)
                {
                    // There is no equality check in this setter, so assigning the same list again
                    // shows the balloon again. Entries after the second are stored but never
                    // passed to the event.
                    balloonToolTipData = value;
                    ShowBalloonEvent?.Invoke(value[0], value[1]);
                }
            }
        }

        /// <summary>
        /// Invoke upgrade window event through interface
        /// </summary>
        public void RaiseShowUpgradeWindowEvent()
        {
            // Only raises the event. Any window is shown by the subscriber, and with no subscriber
            // the call does nothing.
            ShowUpgradeWindowEvent?.Invoke();
        }

        /// <summary>
        /// Current culture information
        /// </summary>
        private string currentCulture;

        /// <summary>
        /// Gets current culture after sanity check
        /// </summary>
        public string CurrentCulture
        {
            get
            {
                // Every read reruns the whole lookup, which reads the INI file and may rewrite it.
                // Reading this property in a loop repeats that file access each time, so keep the
                // result when it is needed more than once.
                ConfigureCurrentCulture();
                return currentCulture;
            }
        }

        /// <summary>
        /// Configure current culture based on user profile setting and user locale
        /// </summary>
        public void ConfigureCurrentCulture()
        {
            try
            {
                string strLanguageCode = string.Empty;
                string appDataPath = Util.GetAppDataPath();
                string applicationPath = AppDomain.CurrentDomain.BaseDirectory;
                string userProfilePath = ResourceDictionary.Resources.GetResource("IBCOMMON");
                string iniFileName = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
                string localizationTraceLog = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
                Util util = new Util(appDataPath, applicationPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));

                // Read current culture from INI file
                util.ReadUserProfile($"{appDataPath}{userProfilePath}\\",
                    iniFileName, localizationTraceLog,
                    "CurrentLanguage", ref strLanguageCode);
                util.Write_TrayTrace($"CurrentLanguage from ini file, value: {strLanguageCode}");
                // The raw INI value is stored first. It is kept only if it is non-empty and is one
                // of the supported culture values; otherwise the block below replaces it.
                this.currentCulture = strLanguageCode;

                // The INI value is matched against the values of SupportedCultures, while the
                // locale fallback below looks up its keys by two-letter language name. For
                // example, a UI culture of fr-CA gives "fr". If "fr" is a key, the value mapped to
                // it is used; if not, en-US is used.
                if (string.IsNullOrEmpty(strLanguageCode) ||
                    !LocalizationConstants.SupportedCultures.ContainsValue(strLanguageCode))
                {
                    // Get User's locale
                    string localeLangaugeCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                    // Only the two-letter language is used, so every regional variant of a
                    // language maps to the same supported culture.
                    if (LocalizationConstants.SupportedCultures.ContainsKey(localeLangaugeCode))
                    {
                        strLanguageCode = LocalizationConstants.SupportedCultures[localeLangaugeCode];
                    }
                    else
                    {
                        // default it to en-US
                        strLanguageCode = "en-US";
                    }
                    // This trace line is written both when the INI value was empty and when it was
                    // present but not supported.
                    util.Write_TrayTrace($"CurrentLanguage ini value empty, new language detected: {strLanguageCode}");

                    // Write to ini file
                    if (!util.WriteUserProfile($"{appDataPath}{userProfilePath}\\",
                        iniFileName, localizationTraceLog, "CurrentLanguage", strLanguageCode))
                    {
                        util.Write_TrayTrace($"Failed to write CurrentLanguage to ini file, value: {strLanguageCode}");
                    }

                    // Set final culture to update with UI
                    this.currentCulture = strLanguageCode;
                }
            }
            catch
            {
                // Any exception from the path lookups, the profile read or the write falls back to
                // en-US. That includes an exception thrown after a supported INI value was already
                // stored.
                this.currentCulture = "en-US";
            }
        }
        /// <summary>
        /// Callback event for website links through webservice.
        /// </summary>
        public event RaiseCallBriveDorWebLinksHandler RaiseCallBriveDorWebLinksEvent;
        #endregion

        /// <summary>
        /// Update value for tool-tip during sync is in progress
        /// </summary>
        private bool showSyncToolTip;

        /// <summary>
        /// ToolTip status or display tooltip
        /// </summary>
        public bool ShowSyncToolTip
        {
            get { return showSyncToolTip; }
            set
            {
                if (showSyncToolTip != value)
                {
                    showSyncToolTip = value;
                    // Like the other flags, this event fires only on a real change, so setting
                    // true twice notifies once.
                    UpdateShowSyncToolTipEvent?.Invoke(value);
                }
            }
        }

        #region Methods

        internal void RaiseBackupNotificationEvent()
        {
            // Only raises the event. With no subscriber the call does nothing.
            ShowBackupNotificationEvent?.Invoke();
        }

        internal void RaiseCallBriveDorWebLinks(string v, string strUserName)
        {
            // Forwards both arguments unchanged to subscribers. With no subscriber the call does
            // nothing.
            RaiseCallBriveDorWebLinksEvent?.Invoke(v, strUserName);
        }
        #endregion
    }
}
