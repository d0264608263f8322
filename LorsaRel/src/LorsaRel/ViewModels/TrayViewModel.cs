/*
 * Backs the tray icon: its frame index, tooltip and menu-item states are bound properties that the
 * shared TrayViewModelService updates through events subscribed in the constructor. The menu
 * commands forward to the service's SchedulerHelper and SyncHelper, passing the user that
 * CurrentUser resolves at call time, or they open windows and the main application. Scheduled-job
 * completions from the TCP client bring up a summary pop-up built from the job's session record.
 * Windows are created through the application dispatcher, so they are built on the UI thread
 * whichever thread raised the event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using IDComponent.TCP;
using IDComponent.Utility;
using LorsaRel.ViewModels.TCP;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using LorsaRel.View_Models;
using LorsaRel.Views.Windows;
using ResourceDictionary = IDComponent.AppResource.ResourceDictionary;

namespace LorsaRel.ViewModels
{
    /// <summary>
    /// The tray icon and its menu: the icon frame (ImageIndex), the tooltip, which scheduler items
    /// are enabled (from TrayViewModelService's events) and the menu's commands, which go to the
    /// scheduler helper (enable/disable, pause/resume, stop over TCP), to the sync helper (start/stop
    /// and pause/resume of the sync engine, set up at start) or open the tray's windows.
    /// </summary>
    public class TrayViewModel : BaseViewModel
    {
        public delegate void CloseAppHandler();

        public event CloseAppHandler CloseAppEvent;

        private readonly string userName;
        private int imageIndex;
        private string toolTipText = Util.ProductName;
        /// <summary>
        /// Disable-all starts enabled and the other items start disabled, until the service raises
        /// its first updates.
        /// </summary>
        private bool schPauseEnabled, schResumeEnabled, showProgressEnabled, disableAllSchEnabled = true, syncVisible;

        public TrayViewModel(string strUserName)
        {
            userName = strUserName;
            TrayViewModelService service = TrayViewModelService.Instance;
            service.TrayIconIndexValueEvent += v => ImageIndex = v;
            // A null or empty message restores the product name, so the tooltip is never left
            // blank.
            service.UpdateToolTipEvent += m => ToolTipText = string.IsNullOrEmpty(m) ? Util.ProductName : m;
            service.UpdateSchPauseEnableEvent += v => SchPauseEnabled = v;
            service.UpdateSchResumeEnableEvent += v => SchResumeEnabled = v;
            service.UpdateShowProgressEnableEvent += v => ShowProgressEnabled = v;
            service.IsDisableAllSchEnabledEvent += v => DisableAllSchEnabled = v;
            service.ShowBackupNotificationEvent += () => ShowNotification();
            service.UpdateIsSyncVisibleEvent += v => SyncVisible = v;
            // The sync helper is set up once, with the user who is current when the tray starts.
            service.SyncHelper.InitializeSync(CurrentUser(), ObjUtil);
            // Only scheduled runs that name a session file get a summary; manual runs and results
            // without a file are ignored.
            TCPTrayClientOperations.Instance.BackupCompletedMessageReceived += (s, e) => { if (e.IsSchedule && !string.IsNullOrEmpty(e.SessionFile)) ShowRunSummary(e); };

            OnTrayBalloonTipClicked = new RelayCommand(o => ShowNotification());
            // Each time the menu opens, both helpers reload the INI and recompute which items show
            // and are enabled, so changes made since the last opening appear. The scheduler helper
            // is given an empty string.
            ContextMenuOpen = new RelayCommand(o =>
            {
                service.SchedulerHelper.LoadIniDetails(CurrentUser());
                service.SchedulerHelper.ShowHideSchedulerMenuItems(string.Empty);
                service.SyncHelper.LoadIniDetails(CurrentUser());
                service.SyncHelper.ShowHideSyncMenuItem(CurrentUser());
            });
            TrayMouseDoubleClickCommand = new RelayCommand(o => LaunchApplication());
            // Runs on every mouse move over the icon, asking the scheduler helper for the current
            // user's scheduled-job data.
            OnMouseMove = new RelayCommand(o => service.SchedulerHelper.GetImmediateSchedulerData(CurrentUser()));
            TrayLeftMouseUpCommand = new RelayCommand(o => ShowNotification());
            // The menu item's command parameter goes to EnableDisableScheduledJob unchanged.
            EnableDisableSchedulerCommand = new RelayCommand(o => service.SchedulerHelper.EnableDisableScheduledJob(o));
            PauseResumeSchedulerCommand = new RelayCommand(o => service.SchedulerHelper.PauseResumeScheduledJobs());
            StopSchedulerCommand = new RelayCommand(o => service.SchedulerHelper.StopScheduledJobs());
            StartStopSyncCommand = new RelayCommand(o => service.SyncHelper.StartOrStopSync(CurrentUser()));
            PauseResumeSyncCommand = new RelayCommand(o => service.SyncHelper.PauseResumeSync());
            StatusCommand = new RelayCommand(o => ShowNotification());
            QuitCommand = new RelayCommand(o => CloseAppEvent?.Invoke());
        }

        public RelayCommand OnTrayBalloonTipClicked { get; }
        public RelayCommand ContextMenuOpen { get; }
        public RelayCommand TrayMouseDoubleClickCommand { get; }
        public RelayCommand OnMouseMove { get; }
        public RelayCommand TrayLeftMouseUpCommand { get; }
        public RelayCommand EnableDisableSchedulerCommand { get; }
        public RelayCommand PauseResumeSchedulerCommand { get; }
        public RelayCommand StopSchedulerCommand { get; }
        public RelayCommand StartStopSyncCommand { get; }
        public RelayCommand PauseResumeSyncCommand { get; }
        public RelayCommand StatusCommand { get; }
        public RelayCommand QuitCommand { get; }

        /// <summary>The icon frame TrayDashboard shows (see its table in Vm_PropertyChanged).</summary>
        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; RaisePropertyChanged(nameof(ImageIndex)); }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set { toolTipText = value; RaisePropertyChanged(nameof(ToolTipText)); }
        }

        public bool SchPauseEnabled
        {
            get { return schPauseEnabled; }
            // Also notifies SchPauseResumeEnabled, which is computed from this field and would
            // otherwise stay stale in the menu; SchResumeEnabled does the same.
            set { schPauseEnabled = value; RaisePropertyChanged(nameof(SchPauseEnabled)); RaisePropertyChanged(nameof(SchPauseResumeEnabled)); }
        }

        public bool SchResumeEnabled
        {
            get { return schResumeEnabled; }
            set { schResumeEnabled = value; RaisePropertyChanged(nameof(SchResumeEnabled)); RaisePropertyChanged(nameof(SchPauseResumeEnabled)); }
        }

        /// <summary>The menu's one Pause/resume item: enabled when either Pause or Resume is.</summary>
        public bool SchPauseResumeEnabled => schPauseEnabled || schResumeEnabled;

        public bool ShowProgressEnabled
        {
            get { return showProgressEnabled; }
            set { showProgressEnabled = value; RaisePropertyChanged(nameof(ShowProgressEnabled)); }
        }

        public bool DisableAllSchEnabled
        {
            get { return disableAllSchEnabled; }
            set { disableAllSchEnabled = value; RaisePropertyChanged(nameof(DisableAllSchEnabled)); }
        }

        /// <summary>The sync items show for an account with sync (SyncTrayHelper.ShowHideSyncMenuItem).</summary>
        public bool SyncVisible
        {
            get { return syncVisible; }
            set { syncVisible = value; RaisePropertyChanged(nameof(SyncVisible)); }
        }

        /// <summary>The user logged into the app (profile UserName), else the one the tray was started for.</summary>
        private string CurrentUser()
        {
            // Read on every call, so a change of logged-in user after the tray starts takes effect
            // at once. A UserName of " x " gives "x", and an empty or missing key falls back to
            // the constructor's name.
            string name = string.Empty;
            ObjUtil.ReadUserProfile(AppPath + ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\", ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "UserName", ref name);
            return string.IsNullOrEmpty(name) ? userName : name.Trim();
        }

        /// <summary>The status pop-up above the notification area.</summary>
        private void ShowNotification()
        {
            // When Application.Current is null, nothing is shown.
            Application.Current?.Dispatcher.Invoke(() => new DesktopNotification().Show());
        }

        /// <summary>
        /// After a scheduled job whose result names its session record (a server set's names none): the pop-up
        /// with the run's counts, read from that record (total, transferred, skipped, failed), and the next run.
        /// </summary>
        private void ShowRunSummary(BackupRestoreResult result)
        {
            long total = 0, transferred = 0, skipped = 0, failed = 0;
            // Every count stays 0 if the path is empty or the file doesn't exist.
            string session = Util.FixPath(result.SessionFile ?? string.Empty);
            if (session.Length > 0 && File.Exists(session))
            {
                XElement record = XElement.Load(session);
                // The nullable cast yields null for a missing attribute, so total="12" with no
                // failed attribute gives total 12 and failed 0. A non-numeric value throws
                // FormatException.
                total = (long?)record.Attribute("total") ?? 0;
                transferred = (long?)record.Attribute("transferred") ?? 0;
                skipped = (long?)record.Attribute("skipped") ?? 0;
                failed = (long?)record.Attribute("failed") ?? 0;
            }
            Application.Current?.Dispatcher.Invoke(() =>
            {
                DesktopNotification window = new DesktopNotification();
                // The summary is filled through the window's own view model, so its DataContext
                // must be a DesktopNotifyViewModel or this cast throws.
                DesktopNotifyViewModel vm = (DesktopNotifyViewModel)window.DataContext;
                string next;
                // The next-run text comes back through next and is passed on to the summary.
                TrayViewModelService.Instance.SchedulerHelper.SetSchedulerTime(result.UserName, vm, out next);
                // The counts go in as total, skipped, failed, transferred, which is not the order
                // they were read in.
                vm.ShowBackupNotificationScreen1(ref window, result.UserName, total, skipped, failed, transferred, next, result.OpType, false);
                window.Show();
            });
        }

        private void LaunchApplication()
        {
            // The main application's exe is looked up in ExePath; if it is missing,
            // double-clicking the icon does nothing.
            string exe = Path.Combine(ExePath, ResourceDictionary.Resources.GetResource("GUI_EXE_NAME"));
            if (File.Exists(exe))
                Process.Start(exe);
        }
    }
}
