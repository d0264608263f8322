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
        }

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
    }
}
