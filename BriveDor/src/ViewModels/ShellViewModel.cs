using System;
using System.Threading;
using System.Windows;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels
{
    /// <summary>
    /// The main window's view model (one per process): the login screen until an account is
    /// signed in, then the tabs; two-step verification and the adopt-PC window are asked of the
    /// shell through events. It also listens for a second start of the program (WebLaunch).
    /// </summary>
    public partial class ShellViewModel : BaseViewModel
    {
        private static ShellViewModel instance;
        private static readonly object instanceLock = new object();

        public delegate void NormalizeWindowHandler();
        public delegate bool OTPWindowOpenHandler(string mailId, string otpType);

        /// <summary>Asks the shell to open the adopt-PC window for the given view model.</summary>
        public event LaunchWindowHandler LaunchAdoptPC;
        /// <summary>Asks the shell to bring its window back from the task bar.</summary>
        public event NormalizeWindowHandler NormalizeWindowEvent;
        /// <summary>Asks the shell for the verification code; true when it was accepted.</summary>
        public event OTPWindowOpenHandler OTPWindowOpenReceived;

        private bool isLoginVisible = true;
        private bool isBackupTabSelected;
        private bool isRestoreTabSelected;
        private bool isServerPopupVisible;
        private bool isAElmeRaGridVisible;
        private bool isSchedulerTabSelected;
        private bool isSettingsTabSelected;
        private bool isActivityLogTabSelected;
        private string searchText = string.Empty;

        private ShellViewModel(string[] args)
        {
            CommandLineArgs = args ?? new string[0];
            SearchCommand = new RelayCommand(o => IsRestoreTabSelected = true, o => !string.IsNullOrWhiteSpace(SearchText));
            InitializeLogin();
            ViewModelService.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ViewModelService.LoginScreenVisible) && ViewModelService.Instance.LoginScreenVisible)
                    IsLoginVisible = true;
            };
            // A Schedule button (ViewModelService.SetSchedulerVisibility) shows the scheduler tab.
            ViewModelService.Instance.SchedulerVisibilityChanged += (isVisible, backupSetName, fromBackupGrid) => IsSchedulerTabSelected = isVisible;
            ListenForWebLaunch();
        }

        /// <summary>Sets up the login screen and the device step (ShellViewModel.Login.cs).</summary>
        partial void InitializeLogin();

        public static ShellViewModel Instance(string[] args)
        {
            lock (instanceLock)
            {
                return instance ?? (instance = new ShellViewModel(args));
            }
        }

        public string[] CommandLineArgs { get; }
        // Held as object so that the view model (its login and log-off logic) also loads where WPF is absent.
        private object shellWindow;
        public Window ShellWindow { get { return (Window)shellWindow; } set { shellWindow = value; } }
        /// <summary>Closes the user (profile) popup of the shell.</summary>
        public EventHandler CloseProfilePopup { get; set; }
        public RelayCommand SearchCommand { get; }

        public bool IsLoginVisible { get { return isLoginVisible; } set { SetProperty(ref isLoginVisible, value); } }
        public bool IsBackupTabSelected { get { return isBackupTabSelected; } set { SetProperty(ref isBackupTabSelected, value); if (value) ViewModelService.Instance.RaiseBackupTabOnFocus(); } }
        public bool IsRestoreTabSelected { get { return isRestoreTabSelected; } set { SetProperty(ref isRestoreTabSelected, value); } }
        public bool IsServerPopupVisible { get { return isServerPopupVisible; } set { SetProperty(ref isServerPopupVisible, value); } }
        public bool IsAElmeRaGridVisible { get { return isAElmeRaGridVisible; } set { SetProperty(ref isAElmeRaGridVisible, value); } }
        public bool IsSchedulerTabSelected { get { return isSchedulerTabSelected; } set { SetProperty(ref isSchedulerTabSelected, value); } }
        public bool IsSettingsTabSelected { get { return isSettingsTabSelected; } set { SetProperty(ref isSettingsTabSelected, value); } }
        public bool IsActivityLogTabSelected { get { return isActivityLogTabSelected; } set { SetProperty(ref isActivityLogTabSelected, value); } }
        public string SearchText { get { return searchText; } set { SetProperty(ref searchText, value); } }
        public int TaskBarProgressState { get; set; }
        public int BackupPercentage { get; set; }
        public int RestorePercentage { get; set; }

        /// <summary>
        /// A second start of the program signals the event named after the single-instance mutex
        /// plus "WebLaunch" (App.OnStartup); this instance then shows its window.
        /// </summary>
        private void ListenForWebLaunch()
        {
            string name = "Global\\" + ClientConstants.APPGUID + Util.StripSpecialChars(Environment.UserName) + "WebLaunch";
            EventWaitHandle webLaunch;
            try
            {
                // Manual reset, as ThirdPartySignIn opens it: a set wakes its wait for the browser too.
                webLaunch = new EventWaitHandle(false, EventResetMode.ManualReset, name);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("WebLaunch event not created: " + ex.Message);
                return;
            }
            Thread listener = new Thread(() =>
            {
                while (webLaunch.WaitOne())
                {
                    // Cleared a moment later, so that a sign-in waiting on the same event sees the set too.
                    Thread.Sleep(1000);
                    webLaunch.Reset();
                    NormalizeWindowEvent?.Invoke();
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }
    }
}
