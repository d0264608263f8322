using System.Collections.Generic;
using BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.LoginProcess.AdoptPC;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels
{
    /// <summary>The shell's login part: the login screen, two-step verification and the adopt-PC step.</summary>
    public partial class ShellViewModel
    {
        public LoginViewModel LoginVM { get; private set; }

        partial void InitializeLogin()
        {
            LoginVM = new LoginViewModel(this);
            DeviceRegistration.LaunchAdoptPCWindow += OnLaunchAdoptPCWindow;
            ViewModelService.Instance.LogoutUser += OnLoggedOff;
            // The account remembered on this computer signs in again at start (remember me).
            LoginVM.SignInRemembered();
        }

        /// <summary>
        /// A login went through: two-step verification when the account asks for it and this
        /// computer is not trusted (TWOFA "0"), then the main view. False when the code was not given.
        /// </summary>
        internal bool OnLoginCompleted(string userName, bool is2faRequired)
        {
            if (is2faRequired && !IsComputerTrusted(userName))
            {
                TwoFAServerCallHelper twoFA = new TwoFAServerCallHelper();
                if (twoFA.Check2FAEnable() && !(OTPWindowOpenReceived?.Invoke(twoFA.MailId, twoFA.OTPType) ?? false))
                {
                    // Without the code the account stays signed out and the login screen stays.
                    Client.Utility.UserDetails.GetUserDetailsObj().bLogedin = false;
                    LoginVM.ErrorMessage = LocalizationUtility.GetLocalizationString("LBL_ERROR_2FA");
                    return false;
                }
            }
            ViewModelService.Instance.IsDisconnect = false;
            IsLoginVisible = false;
            // The tab the start argument named (App.OnStartup: settings, scheduler, activitylog<set>), else the backup tab.
            ViewModelService service = ViewModelService.Instance;
            if (service.IsSettingsLaunchedFromTray)
                IsSettingsTabSelected = true;
            else if (service.ActivityLogsSelectedBackupsetName != null)
                IsActivityLogTabSelected = true;
            else if (service.IsSchedulerLaunchedFromTray)
                IsSchedulerTabSelected = true;
            else
                IsBackupTabSelected = true;
            return true;
        }

        /// <summary>Logged off (e.g. this computer was removed from the account): back at the login screen with the reason.</summary>
        private void OnLoggedOff(bool isDeleted)
        {
            Client.Utility.UserDetails.GetUserDetailsObj().bLogedin = false;
            string message = ViewModelService.Instance.LogoutErrorMessage;
            // A cancelled account's log-off passes the code "5" with the user: the cancelled-account text names it.
            LoginVM.ErrorMessage = message == "5" ? Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_CANCEL"), ViewModelService.Instance.LogoutUserName) : message;
            IsLoginVisible = true;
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
            ViewModelService.Instance.IsAdoptionSuccessful = false;
            LaunchAdoptPC?.Invoke(windowViewModel);
            return ViewModelService.Instance.IsAdoptionSuccessful;
        }
    }
}
