using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.LoginProcess.AdoptPC;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;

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
        private string searchText = string.Empty;

        private ShellViewModel(string[] args)
        {
            CommandLineArgs = args ?? new string[0];
            LoginVM = new LoginViewModel(this);
            SearchCommand = new RelayCommand(o => IsRestoreTabSelected = true, o => !string.IsNullOrWhiteSpace(SearchText));
            DeviceRegistration.LaunchAdoptPCWindow += OnLaunchAdoptPCWindow;
            ListenForWebLaunch();
        }

        public static ShellViewModel Instance(string[] args)
        {
            lock (instanceLock)
            {
                return instance ?? (instance = new ShellViewModel(args));
            }
        }

        public string[] CommandLineArgs { get; }
        public LoginViewModel LoginVM { get; }
        public Window ShellWindow { get; set; }
        /// <summary>Closes the user (profile) popup of the shell.</summary>
        public EventHandler CloseProfilePopup { get; set; }
        public RelayCommand SearchCommand { get; }

        public bool IsLoginVisible { get { return isLoginVisible; } set { SetProperty(ref isLoginVisible, value); } }
        public bool IsBackupTabSelected { get { return isBackupTabSelected; } set { SetProperty(ref isBackupTabSelected, value); } }
        public bool IsRestoreTabSelected { get { return isRestoreTabSelected; } set { SetProperty(ref isRestoreTabSelected, value); } }
        public bool IsServerPopupVisible { get { return isServerPopupVisible; } set { SetProperty(ref isServerPopupVisible, value); } }
        public bool IsAElmeRaGridVisible { get { return isAElmeRaGridVisible; } set { SetProperty(ref isAElmeRaGridVisible, value); } }
        public string SearchText { get { return searchText; } set { SetProperty(ref searchText, value); } }
        public int TaskBarProgressState { get; set; }
        public int BackupPercentage { get; set; }
        public int RestorePercentage { get; set; }

        /// <summary>
        /// A login went through: two-step verification when the account asks for it and this
        /// computer is not trusted (TWOFA "0"), then the main view.
        /// </summary>
        internal void OnLoginCompleted(string userName, bool is2faRequired)
        {
            if (is2faRequired && !IsComputerTrusted(userName))
            {
                TwoFAServerCallHelper twoFA = new TwoFAServerCallHelper();
                if (twoFA.Check2FAEnable() && !(OTPWindowOpenReceived?.Invoke(twoFA.MailId, twoFA.OTPType) ?? false))
                {
                    // Without the code the account stays signed out and the login screen stays.
                    Client.Utility.UserDetails.GetUserDetailsObj().bLogedin = false;
                    LoginVM.ErrorMessage = LocalizationUtility.GetLocalizationString("LBL_ERROR_2FA");
                    return;
                }
            }
            ViewModelService.Instance.IsDisconnect = false;
            IsLoginVisible = false;
            IsBackupTabSelected = true;
        }

        private bool IsComputerTrusted(string userName)
        {
            string value = string.Empty;
            ObjUtil.ReadUserServerProfile(userName, "TWOFA", ref value);
            return value == "0";
        }

        private bool OnLaunchAdoptPCWindow(List<ComboBoxItemDeviceID> deviceIDs)
        {
            AdoptPCWindowViewModel windowViewModel = new AdoptPCWindowViewModel();
            windowViewModel.DeviceIDs = deviceIDs;
            LaunchAdoptPC?.Invoke(windowViewModel);
            return ViewModelService.Instance.IsAdoptionSuccessful;
        }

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
                webLaunch = new EventWaitHandle(false, EventResetMode.AutoReset, name);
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
                    NormalizeWindowEvent?.Invoke();
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }
    }
}
