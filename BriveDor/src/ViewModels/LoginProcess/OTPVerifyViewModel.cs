/*
 * Drives the window where a user enters a two-step verification code. A DispatcherTimer ticking
 * once a second counts down from 05:00. When it reaches zero, Verify is disabled and the timer
 * panel is hidden. Resend requests and code checks each create a new TwoFAServerCallHelper; its
 * error event switches the window into an invalid-code or rate-limited state. A separate
 * thread-pool timer hides transient messages after ten seconds. The outcome leaves through
 * OTPWindowCloseReceived: true after a valid code, false on cancel or Escape.
 */
using IDComponent.AppResource;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Threading;
using System.Windows.Threading;
using static BriveDor.ViewModels.Utility.TwoFAServerCallHelper;

namespace BriveDor.ViewModels.LoginProcess
{
    public class OTPVerifyViewModel : BaseViewModel
    {
        /// <summary>
        /// While true, TickTimerRegularError leaves the messages alone; it is set by the rate-limit
        /// error and cleared when the countdown ends.
        /// </summary>
        private bool rateLimiterError;
        public bool RateLimiterError
        {
            get { return rateLimiterError; }
            set
            {
                if (rateLimiterError != value)
                {
                    rateLimiterError = value;
                    this.RaisePropertyChanged(nameof(RateLimiterError));
                }
            }
        }


        private string rateLimiterErrorMessage;
        public string RateLimiterErrorMessage
        {
            get { return rateLimiterErrorMessage; }
            set
            {
                if (rateLimiterErrorMessage != value)
                {
                    rateLimiterErrorMessage = value;
                    this.RaisePropertyChanged(nameof(RateLimiterErrorMessage));
                }
            }
        }

        private RelayCommand verifyCommand;
        public RelayCommand VerifyCommand
        {
            get
            {
                // Each command is created on first read and then reused.
                return verifyCommand ??= new RelayCommand(VerifyOtp);
            }
            set { verifyCommand = value; }
        }

        private RelayCommand openHelpCommand;
        public RelayCommand OpenHelpCommand
        {
            get
            {
                return openHelpCommand ??= new RelayCommand(OpenHelpCommandExecute);
            }
            set { openHelpCommand = value; }
        }

        /// <summary>
        /// Any exception from opening the help page is ignored.
        /// </summary>
        private void OpenHelpCommandExecute(object obj)
        {
            try
            {
                Util.OpenHelpUrl("https://www.backupvendor.example/help/Windows/two_step_verification");
            }
            catch (Exception)
            {
            }
        }

        private RelayCommand cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return cancelCommand ??= new RelayCommand(CancelCommandExecute);
            }
            set { cancelCommand = value; }
        }

        /// <summary>
        /// The null-conditional call means nothing happens if no window has subscribed.
        /// </summary>
        private void CancelCommandExecute(object obj)
        {
            OTPWindowCloseReceived?.Invoke(false);
        }

        private RelayCommand resendLink;
        public RelayCommand ResendLink
        {
            get
            {
                return resendLink ??= new RelayCommand(ResendLinkCommand);
            }
            set { resendLink = value; }
        }

        private RelayCommand resendAsMailLink;
        public RelayCommand ResendAsMailLink
        {
            get
            {
                return resendAsMailLink ??= new RelayCommand(ResendAsMailLinkCommand);
            }
            set { resendAsMailLink = value; }
        }

        private RelayCommand trustThisComputer;
        public RelayCommand TrustThisComputer
        {
            get
            {
                return trustThisComputer ??= new RelayCommand(TrustThisComputerCommand);
            }
            set { trustThisComputer = value; }
        }

        private RelayCommand contactSupport;
        public RelayCommand ContactSupport
        {
            get
            {
                return contactSupport ??= new RelayCommand(ContactSupportCommand);
            }
            set { contactSupport = value; }
        }


        /// <summary>
        /// Acts only when the option is already on: the user confirms it, and answering no turns it
        /// back off.
        /// </summary>
        private void TrustThisComputerCommand(object obj)
        {
            if (this.TrustComputerEnabled)
            {
                bool? result = BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_TRUST_COMPUTER")), PopupType.TwoButton, WindowType.Confirmation, false);

                // Only an explicit false turns the option off; true or a null result leaves it on.
                if (result == false)
                    this.TrustComputerEnabled = false;
                else return;
            }
        }

        private void ContactSupportCommand(object obj)
        {
            Util.OpenHelpUrl("https://www.backupvendor.example/support");
        }

        private bool isPasswordFocussed;
        public bool IsPasswordFocussed
        {
            get
            {
                return isPasswordFocussed;
            }
            set
            {
                if (value != isPasswordFocussed)
                {
                    isPasswordFocussed = value;
                    this.RaisePropertyChanged(nameof(IsPasswordFocussed));
                }
            }
        }

        /// <summary>
        /// Once set, stays true for this view model, so later plain resends also go by mail.
        /// </summary>
        private bool isResendAsMail = false;
        private void ResendAsMailLinkCommand(object obj)
        {
            isResendAsMail = true;
            IsMobileIdRequested = false;
            // The tick handler is attached here only when leaving the bar-code mode. The
            // constructor attaches it in every other mode, so attaching it again would double the
            // countdown speed.
            if (IsBarCodeIdRequested)
            {
                IsBarCodeIdRequested = false;
                dispatcher.Tick += Dispatcher_Tick;
            }
            ResendLinkCommand(null);
            // Set after the resend call whatever its outcome, so the window shows mail mode even
            // if the resend failed.
            IsMailIdRequested = true;
        }

        private void ResendLinkCommand(object obj)
        {
            TwoFAServerCallHelper twoFAHelper = new TwoFAServerCallHelper();
            if (isResendAsMail)
            {
                twoFAHelper.isResendMail = true;
            }
            // When the helper reports failure, nothing on screen changes. On success the countdown
            // restarts from 05:00, Verify is re-enabled and the success message is shown; the
            // regular-error timer then hides that message ten seconds later.
            if (twoFAHelper.Check2FAEnable())
            {
                this.MailID = twoFAHelper.MailId;
                this.IsResendSuccessMsg = true;
                this.IsResendlinkMsg = false;
                this.VaildErrorMsg = false;
                this.IsTimerPanelVisible = true;
                this.VerifyEnabled = true;
                FocusPassword();
                this.Minute = "05";
                this.Second = "00";
                dispatcher.Start();
                StartTimerRegularError();
            }
        }

        private System.Threading.Timer timerRegularError;
        public void StartTimerRegularError()
        {
            // Each call creates a new timer stored in the same field. It first fires after 10
            // seconds; the tick stops it unless a rate-limit error is showing.
            timerRegularError = new System.Threading.Timer(TickTimerRegularError, null, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(5));
        }

        private void TickTimerRegularError(object state)
        {
            // Returning without stopping the timer means it fires again five minutes later.
            if (RateLimiterError)
                return;
            this.IsResendSuccessMsg = false;
            this.IsResendlinkMsg = true;
            this.VaildErrorMsg = false;
            // Runs on a thread-pool thread: it swaps any success or validation message for the
            // resend-link prompt, then stops this timer.
            timerRegularError.Change(Timeout.Infinite, Timeout.Infinite);//to stop timer
        }

        private string minute;
        public string Minute
        {
            get
            {
                return minute;
            }
            set
            {
                minute = value;
                this.RaisePropertyChanged(nameof(Minute));
            }
        }

        private string second;
        public string Second
        {
            get
            {
                return second;
            }
            set
            {
                second = value;
                this.RaisePropertyChanged(nameof(Second));
            }
        }

        private string mailID;
        public string MailID
        {
            get
            {
                return mailID;
            }
            set
            {
                mailID = value;
                this.RaisePropertyChanged(nameof(MailID));
            }
        }

        public event OTPWindowOpenHandler OTPWindowCloseReceived;
        public delegate void OTPWindowOpenHandler(bool status);
        /// <summary>
        /// Tick runs on the UI thread once a second. Its Tick handler is attached in the
        /// constructor, or later by ResendAsMailLinkCommand.
        /// </summary>
        private DispatcherTimer dispatcher = new DispatcherTimer();
        public OTPVerifyViewModel(string emailID, string OTPType)
        {
            RateLimiterError = false;
            this.VerifyEnabled = true;
            this.IsResendSuccessMsg = false;
            this.TrustComputerEnabled = false;
            this.MailID = emailID;
            this.IsResendlinkMsg = true;
            this.VaildErrorMsg = false;
            this.IsTimerPanelVisible = true;
            this.IsMailIdRequested = false;
            this.IsBarCodeIdRequested = false;
            this.IsMobileIdRequested = false;
            this.IsMobileIdCodeEmailVisible = ViewModelService.Instance.IsMobileIdCodeEmailVisible;
            // "1" selects mail, "2" bar code and "3" mobile; any other value leaves all three
            // flags false.
            if (OTPType == "1")
            {
                this.IsMailIdRequested = true;
            }
            else if (OTPType == "2")
            {
                this.IsBarCodeIdRequested = true;
            }
            else if (OTPType == "3")
            {
                this.IsMobileIdRequested = true;
            }
            dispatcher.Interval = new TimeSpan(0, 0, 1);
            // In bar-code mode the timer is started without a handler, so no countdown runs until
            // a mail resend attaches one.
            if (!IsBarCodeIdRequested)
            dispatcher.Tick += Dispatcher_Tick;
            this.Minute = "05";
            this.Second = "00";
            dispatcher.Start();
            FocusPassword();
        }

        private bool isTimerPanelVisible;
        public bool IsTimerPanelVisible
        {
            get
            {
                return isTimerPanelVisible;
            }
            set
            {
                isTimerPanelVisible = value;
                this.RaisePropertyChanged(nameof(IsTimerPanelVisible));
            }
        }


        private bool isBarCodeIdRequested;
        public bool IsBarCodeIdRequested
        {
            get
            {
                return isBarCodeIdRequested;
            }
            set
            {
                isBarCodeIdRequested = value;
                this.RaisePropertyChanged(nameof(IsBarCodeIdRequested));
            }
        }

        private bool isMailIdRequested;
        public bool IsMailIdRequested
        {
            get
            {
                return isMailIdRequested;
            }
            set
            {
                isMailIdRequested = value;
                this.RaisePropertyChanged(nameof(IsMailIdRequested));
            }
        }

        private bool isMobileIdRequested;
        public bool IsMobileIdRequested
        {
            get
            {
                return isMobileIdRequested;
            }
            set
            {
                isMobileIdRequested = value;
                this.RaisePropertyChanged(nameof(IsMobileIdRequested));
            }
        }

        private bool isMobileIdCodeEmailVisible;
        public bool IsMobileIdCodeEmailVisible
        {
            get
            {
                return isMobileIdCodeEmailVisible;
            }
            set
            {
                isMobileIdCodeEmailVisible = value;
                this.RaisePropertyChanged(nameof(IsMobileIdCodeEmailVisible));
            }
        }

        private bool isResendSuccessMsg;
        public bool IsResendSuccessMsg
        {
            get
            {
                return isResendSuccessMsg;
            }
            set
            {
                isResendSuccessMsg = value;
                this.RaisePropertyChanged(nameof(IsResendSuccessMsg));
            }
        }

        private bool vaildErrorMsg;
        public bool VaildErrorMsg
        {
            get
            {
                return vaildErrorMsg;
            }
            set
            {
                vaildErrorMsg = value;
                this.RaisePropertyChanged(nameof(VaildErrorMsg));
            }
        }

        private bool isResendlinkMsg;
        public bool IsResendlinkMsg
        {
            get
            {
                return isResendlinkMsg;
            }
            set
            {
                isResendlinkMsg = value;
                this.RaisePropertyChanged(nameof(IsResendlinkMsg));
            }
        }

        private bool trustComputerEnabled;
        public bool TrustComputerEnabled
        {
            get
            {
                return trustComputerEnabled;
            }
            set
            {
                trustComputerEnabled = value;
                this.RaisePropertyChanged(nameof(TrustComputerEnabled));
            }
        }

        private bool verifyEnabled;
        public bool VerifyEnabled
        {
            get
            {
                return verifyEnabled;
            }
            set
            {
                verifyEnabled = value;
                this.RaisePropertyChanged(nameof(VerifyEnabled));
            }
        }


        /// <summary>
        /// Counts down the two-digit Minute and Second strings. For example, 05:00 becomes 04:59,
        /// and 04:10 becomes 04:09, with a zero added when Second drops to one digit. At 00:00 the
        /// timer stops, Verify is disabled and the rate-limit and validation flags are cleared;
        /// this happens 300 ticks after a 05:00 start.
        /// </summary>
        void Dispatcher_Tick(object sender, EventArgs e)
        {
            if (minute == "00" && Second == "00")
            {
                this.IsTimerPanelVisible = false;
                this.VerifyEnabled = false;
                dispatcher.Stop();
                RateLimiterError = false;
                VaildErrorMsg = false;
                return;
            }
            else if (second == "00")
            {
                // Prefixing "0" keeps two digits only because minutes never start above 9.
                this.Minute = "0" + ((int.Parse(Minute) - 1).ToString());
                this.Second = "59";
            }
            else
            {
                this.Second = ((int.Parse(Second) - 1).ToString());
                if (Second.Length == 1)
                {
                    this.Second = "0" + Second;
                }
            }
        }

        /// <summary>
        /// Return and Escape are checked separately. For Return, the sender must be the
        /// PasswordBox, because VerifyOtp casts its argument.
        /// </summary>
        public void HandleKeyDown(object sender, System.Windows.Input.Key key)
        {
            if (key == System.Windows.Input.Key.Return)
            {
                VerifyOtp(sender);
            }
            if (key == System.Windows.Input.Key.Escape)
            {
                OTPWindowCloseReceived?.Invoke(false);
            }
        }

        private void VerifyOtp(object obj)
        {
            // The cast is outside the try, so a non-PasswordBox argument throws to the caller
            // instead of being logged.
            string Password = ((System.Windows.Controls.PasswordBox)obj).Password;
            try
            {
                // An empty entry shows the validation message and refocuses the box; the
                // regular-error timer hides the message again after ten seconds.
                if (string.IsNullOrEmpty(Password))
                {
                    this.IsResendSuccessMsg = false;
                    this.IsResendlinkMsg = false;
                    this.VaildErrorMsg = true;
                    FocusPassword();
                    StartTimerRegularError();
                    return;
                }
                TwoFAServerCallHelper twoFAHelper = new TwoFAServerCallHelper();
                twoFAHelper.TwoFAErrorToOTPVerifyWindow += Helper_TwoFAErrortoOTPVerifyWindow;
                // Later checks override earlier ones, so the priority is bar code ("2"), then
                // mobile ("3"), then mail ("1", also the default).
                var otpType = "1";
                if (IsMailIdRequested)
                {
                    otpType = "1";
                }
                if (IsMobileIdRequested)
                {
                    otpType = "3";
                }
                if (IsBarCodeIdRequested)
                {
                    otpType = "2";
                }
                // During validation the helper may raise its error event, which
                // Helper_TwoFAErrortoOTPVerifyWindow turns into the rate-limit or invalid-code
                // state.
                if (twoFAHelper.Validate2FAEnable(Password, otpType))
                {
                    // "0" is stored when the user trusted this computer and "1" otherwise, under
                    // the current user name.
                    if (this.TrustComputerEnabled)
                    {
                        ObjUtil.Set2FAValue(CurrentUserData.Username, "0");
                    }
                    else
                    {
                        ObjUtil.Set2FAValue(CurrentUserData.Username, "1");
                    }
                    OTPWindowCloseReceived?.Invoke(true);
                }
                else
                {
                    // On failure only the resend messages are cleared; the error handler decides
                    // what else to show. The handler is detached only on the success path.
                    this.IsResendSuccessMsg = false;
                    this.IsResendlinkMsg = false;
                    return;
                }
                twoFAHelper.TwoFAErrorToOTPVerifyWindow -= Helper_TwoFAErrortoOTPVerifyWindow;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in OTPVerifyViewModel.VerifyOtp: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the RateLimiter and InvalidCode values change the window; any other value is
        /// ignored.
        /// </summary>
        private void Helper_TwoFAErrortoOTPVerifyWindow(ErrorMessage errorMessage, string scriptResponse)
        {
            if (errorMessage == ErrorMessage.RateLimiter)
            {
                // This known server phrase is replaced by the localized rate-limit text; any other
                // reply text is shown as it came.
                if (scriptResponse.Contains("exceeded the number of attempts"))
                {
                    scriptResponse = LocalizationUtility.GetLocalizationString("LBL_OTPVERIFY_RATELIMITER");
                    // The extra line break is added in every mode except bar code.
                    if (!IsBarCodeIdRequested)
                    {
                        scriptResponse = scriptResponse + Environment.NewLine;
                    }
                }
                RateLimiterErrorMessage = scriptResponse;
                RateLimiterError = true;
                // Verify stays disabled and the countdown is stopped, so the only way forward is a
                // resend or cancel.
                this.VerifyEnabled = false;
                dispatcher.Stop();
                return;
            }
            else if (errorMessage == ErrorMessage.InvalidCode)
            {
                // FocusPassword re-enables Verify, so the user can retry at once.
                this.VaildErrorMsg = true;
                FocusPassword();
                StartTimerRegularError();
                return;
            }
        }

        /// <summary>
        /// Both properties are flipped off and on so a change is raised even when focus is already
        /// set, which re-triggers whatever is bound to them. As a side effect, Verify always ends
        /// up enabled.
        /// </summary>
        public void FocusPassword() //to focus the password textbox after resend.(resend functionality)
        {
            if (IsPasswordFocussed)
            {
                this.VerifyEnabled = false;
                this.VerifyEnabled = true;
                this.IsPasswordFocussed = false;
                this.IsPasswordFocussed = true;
            }
            else
            {
                // IsPasswordFocussed raises a change only when its value differs, so the
                // false-to-true step here is enough.
                this.VerifyEnabled = true;
                this.IsPasswordFocussed = true;
            }
        }

    }
}
