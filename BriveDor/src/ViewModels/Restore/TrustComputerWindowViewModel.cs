/*
 * A view model for a window that asks for an emailed verification code before the computer is
 * trusted. It shows a masked copy of the address and runs a five-minute countdown, held as the
 * two-digit strings Minute and Second and driven by a one-second DispatcherTimer. The code typed
 * into a PasswordBox is posted with the stored username and password, and
 * TrustComputerWindowCloseReceived is raised with true when the server answers "SUCCESS". Cancel
 * or Escape raises it with false. Separate threading timers clear the success or error text after
 * ten seconds and, after the same delay, swap the "sent" notice back to the resend link.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Client.Utility;
using IDComponent.Connect;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using IDUserControlLib.ViewModels.Utility;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using BriveDor.ViewModels.Utility;

namespace BriveDor.ViewModels.Restore
{
    public class TrustComputerWindowViewModel : BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// The countdown starts here at 05:00 as soon as the window's view model is built, so a
        /// code entered more than five minutes later finds Verify disabled. The initial flags show
        /// the resend link and keep Verify enabled.
        /// </summary>
        public TrustComputerWindowViewModel(string emailID)
        {
            this.IsResendSuccessMsg = false;
            this.VerifyEnabled = true;
            this.ValidErrorMsg = false;
            this.MailID = emailID;
            this.IsResendlinkMsg = true;
            this.IsTimerPanelVisible = true;
            this.IsPasswordBoxFocussed = true;
            // Each one-second tick removes one second from Minute:Second in Dispatcher_Tick.
            dispatcher.Interval = new TimeSpan(0, 0, 1);
            dispatcher.Tick += Dispatcher_Tick;
            Minute = "05";
            Second = "00";
            dispatcher.Start();
        }

        #endregion
        #region Variables
        private RelayCommand verifyCommand;
        private RelayCommand openHelpCommand;
        private RelayCommand cancelCommand;
        private RelayCommand resendLink;
        private string errorMessage;
        private bool isPasswordBoxFocussed;
        /// <summary>
        /// Clears the "successfully sent" text ten seconds after a resend. It is shared with
        /// ClearErrorMessageCallback, which disposes it.
        /// </summary>
        private System.Threading.Timer successMsgTimer;
        /// <summary>
        /// Clears the wrong-code text ten seconds after a failed verification.
        /// </summary>
        private System.Threading.Timer ErrorMsgTimer;
        /// <summary>
        /// Set by StartTimer. After ten seconds it flips the resend notice back to the resend link.
        /// </summary>
        private System.Threading.Timer timer;
        private bool isResendAsMail = false;
        private string minute;
        private string second;        
        private string mailID;
        private string displayMailID;
        private bool validErrorMsg;
        private bool verifyEnabled;
        private bool isTimerPanelVisible;
        private bool isResendSuccessMsg;
        private bool isResendlinkMsg;
        private bool isTrustDeviceEnabled = true;
        private DispatcherTimer dispatcher = new DispatcherTimer();
        #endregion Variables
        #region Properties and Events
        /// <summary>
        /// status is true after a successful verification and false when the user cancels, whether
        /// by command or by Escape.
        /// </summary>
        public delegate void TrustComputerWindowOpenHandler(bool status);
        public event TrustComputerWindowOpenHandler TrustComputerWindowCloseReceived;
        public RelayCommand VerifyCommand
        {
            get
            {
                if (verifyCommand == null)
                {
                    verifyCommand = new RelayCommand(new Action<object>(VerifyOtp));
                }
                return verifyCommand;
            }
            set
            {
                verifyCommand = value;
            }
        }
        public RelayCommand OpenHelpCommand
        {
            get
            {
                if (openHelpCommand == null)
                {
                    openHelpCommand = new RelayCommand(new Action<object>(OpenHelpCommandExecute));
                }
                return openHelpCommand;
            }
            set
            {
                openHelpCommand = value;
            }
        }
        void OpenHelpCommandExecute(object obj)
        {
            try
            {
                Util.OpenHelpUrl("https://www.vendor.example/help/Windows/two_step_verification");
            }
            catch(Exception e)
            {
                ObjUtil.Write_UITrace("Error in TrustComputerWindowViewModel.OpenHelpCommandExecute: " +e.Message);
            }
        }
        public RelayCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(new Action<object>(CancelCommandExecute));
                }
                return cancelCommand;
            }
            set
            {
                cancelCommand = value;
            }
        }
        /// <summary>
        /// Closes without trusting the device. The null check skips the raise when no one has
        /// subscribed.
        /// </summary>
        void CancelCommandExecute(object obj)
        {
            if(TrustComputerWindowCloseReceived != null)
            TrustComputerWindowCloseReceived(false);
        }

        public RelayCommand ResendLink
        {
            get
            {
                if (resendLink == null)
                {
                    resendLink = new RelayCommand(new Action<object>(ResendLinkCommand));
                }
                return resendLink;
            }
            set
            {
                resendLink = value;
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, so setting the same message
        /// twice does not refresh the binding.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set
            {
                if (errorMessage != value)
                {
                    this.errorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// This setter notifies only on a change, which is why callers set false and then true to
        /// force a fresh focus notification.
        /// </summary>
        public bool IsPasswordBoxFocussed
        {
            get { return this.isPasswordBoxFocussed; }
            set
            {
                if (this.isPasswordBoxFocussed != value)
                {
                    this.isPasswordBoxFocussed = value;
                    RaisePropertyChanged("IsPasswordBoxFocussed");
                }
            }
        }
        /// <summary>
        /// Nothing changes unless SendOtp reports success. MailID is then replaced with the
        /// helper's address so the masked display follows it, the countdown is reset to 05:00, and
        /// the ten-second timers are restarted.
        /// </summary>
        private void ResendLinkCommand(object obj)
        {
            try
            {
                TrustComputerWindowHelper restoreTrustComputerHelper = new TrustComputerWindowHelper();
                bool retVal = restoreTrustComputerHelper.SendOtp(true);
                if (retVal)
                {
                    this.MailID = restoreTrustComputerHelper.Email;
                    this.IsResendSuccessMsg = true;
                    this.IsResendlinkMsg = false;
                    this.ErrorMessage = "Successfully Sent Verification Code";
                    // Toggling through false makes the setter raise PropertyChanged even when the
                    // value was already true.
                    this.IsPasswordBoxFocussed = false;
                    this.IsPasswordBoxFocussed = true;
                    this.IsTimerPanelVisible = true;
                    this.ValidErrorMsg = false;
                    this.VerifyEnabled = true;
                    FocusPassword();
                    this.Minute = "05";
                    this.Second = "00";
                    this.IsTrustDeviceEnabled = true;
                    dispatcher.Start();

                    // The previous timer is disposed before StartTimer creates a new one, so only
                    // one callback is left to restore the resend link.
                    if (timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                    StartTimer();
                    if (this.successMsgTimer != null)
                    {
                        this.successMsgTimer.Dispose();
                        this.successMsgTimer = null;
                    }
                    // This is a one-shot timer: it fires after ten seconds with an infinite
                    // period, so ClearErrorMessageCallback runs once.
                    this.successMsgTimer = new System.Threading.Timer(ClearErrorMessageCallback, null, TimeSpan.FromSeconds(10), Timeout.InfiniteTimeSpan);

                }
            }
            catch(Exception ex)
            {
                ObjUtil.Write_Trace("error in TrustComputerWindowViewModel.ResendLinkCommand: "+ex);
            }
        }
        /// <summary>
        /// Both one-shot timers call this method. It clears the message and disposes both of them,
        /// so whichever fires first also cancels the other.
        /// </summary>
        private void ClearErrorMessageCallback(object state)
        {
            this.ErrorMessage = "";
            if (this.successMsgTimer != null)
            {
                this.successMsgTimer.Dispose();
                this.successMsgTimer = null;
            }
            if (this.ErrorMsgTimer != null)
            {
                this.ErrorMsgTimer.Dispose();
                this.ErrorMsgTimer = null;
            }

        }
        public void StartTimer()
        {
            // The first callback comes after ten seconds. The five-minute period never takes
            // effect, because TickTimer stops the timer on its first run.
            this.timer = new System.Threading.Timer(this.TickTimer, null, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(5));

        }
        private void TickTimer(object state)
        {           
            this.IsResendSuccessMsg = false;
            this.IsResendlinkMsg = true;
            // Change(Infinite, Infinite) suspends further callbacks, which makes this timer
            // effectively one-shot.
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public string Minute
        {
            get { return this.minute; }
            set
            {
                this.minute = value;
                RaisePropertyChanged("Minute");
            }
        }


        public string Second
        {
            get { return this.second; }
            set
            {
                this.second = value;
                RaisePropertyChanged("Second");
            }
        }
        /// <summary>
        /// The display copy keeps 1, 2 or 3 leading characters depending on where the last '@'
        /// falls, and replaces the rest of the local part with asterisks. For example, with '@' at
        /// index 6 the mask length is 2, so 2 characters are kept, 4 asterisks follow, and then "@"
        /// and the domain. When '@' is at index 0 or 1, or is absent (-1), the address is shown
        /// unmasked.
        /// </summary>
        public string MailID
        {
            get { return this.mailID; }
            set
            {
                this.mailID = value;
                string mail = this.mailID.Trim();
                int index = mail.LastIndexOf('@');
                if (index >= 2)
                {
                    int masklength = 0;
                    if (index <= 4)
                    {
                        masklength = 1;
                    }
                    else if (index <= 8)
                    {
                        masklength = 2;
                    }
                    else
                    {
                        masklength = 3;
                    }

                    this.DisplayMailID = mail.Substring(0, masklength) +
                        new string('*', index - masklength) + mail.Substring(index);
                }
                else
                {
                    this.DisplayMailID = mail;
                }
                RaisePropertyChanged("MailID");
            }

        }

        public string DisplayMailID
        {
            get { return this.displayMailID; }
            set
            {
                this.displayMailID = value;
                RaisePropertyChanged("DisplayMailID");
            }
        }

        public bool IsTrustDeviceEnabled
        {
            get 
            { 
                return this.isTrustDeviceEnabled; 
            }
            set
            {
                if (value != this.isTrustDeviceEnabled)
                {
                    this.isTrustDeviceEnabled = value;
                    RaisePropertyChanged("IsTrustDeviceEnabled");
                }
            }
        }


        public bool ValidErrorMsg
        {
            get { return this.validErrorMsg; }
            set
            {
                this.validErrorMsg = value;
                RaisePropertyChanged("ValidErrorMsg");
            }
        }
        public bool VerifyEnabled
        {
            get { return this.verifyEnabled; }
            set
            {
                this.verifyEnabled = value;
                RaisePropertyChanged("VerifyEnabled");
            }
        }
        /// <summary>
        /// Each property is cycled so the bound view gets change notifications even when the values
        /// are already true. VerifyEnabled always notifies, whereas IsPasswordBoxFocussed notifies
        /// only on a change.
        /// </summary>
        public void FocusPassword()
        {
            if (IsPasswordBoxFocussed)
            {
                this.VerifyEnabled = false;
                this.VerifyEnabled = true;
                this.IsPasswordBoxFocussed = false;
                this.IsPasswordBoxFocussed = true;
            }
            else
            {
                this.VerifyEnabled = true;
                this.IsPasswordBoxFocussed = true;
            }

        }

        #endregion

        /// <summary>
        /// Hiding the timer panel also clears ErrorMessage. This happens when the countdown
        /// expires.
        /// </summary>
        public bool IsTimerPanelVisible
        {
            get { return this.isTimerPanelVisible; }
            set
            {
                if (value != this.isTimerPanelVisible)
                {
                    this.isTimerPanelVisible = value;
                    if (!this.IsTimerPanelVisible)
                    {
                        this.ErrorMessage = "";
                    }
                    RaisePropertyChanged("IsTimerPanelVisible");
                }
            }
        }

        public bool IsResendSuccessMsg
        {
            get { return this.isResendSuccessMsg; }
            set
            {
                this.isResendSuccessMsg = value;
                RaisePropertyChanged("IsResendSuccessMsg");
            }
        }
        public bool IsResendlinkMsg
        {
            get { return this.isResendlinkMsg; }
            set
            {
                this.isResendlinkMsg = value;
                RaisePropertyChanged("IsResendlinkMsg");
            }
        }
        /// <summary>
        /// Tick trace: 01:00 becomes 00:59, because Minute is decremented and prefixed with "0" and
        /// Second becomes "59". 00:10 becomes "9", padded to 09. At 00:00 the verify and trust
        /// controls are disabled and the timer stops, so no further ticks occur until a resend
        /// starts it again.
        /// </summary>
        private void Dispatcher_Tick(object sender, EventArgs e)
        {
            if (this.minute == "00" && this.Second == "00")
            {
                this.IsTimerPanelVisible = false;
                this.IsTrustDeviceEnabled = false;
                this.VerifyEnabled = false;
                this.ValidErrorMsg = false;
                dispatcher.Stop();
            }
            else if (this.second == "00")
            {
                this.Minute = "0" + (int.Parse(this.Minute) - 1);
                this.Second = "59";
            }
            else
            {
                // The string is parsed, decremented and re-padded to two digits, so Second always
                // stays between "00" and "59".
                this.Second = "" + (int.Parse(this.Second) - 1);
                if (this.Second.Length == 1)
                {
                    this.Second = "0" + this.Second;
                }
            }
        }


        /// <summary>
        /// obj must be the PasswordBox itself, passed as the command parameter or as the key-down
        /// sender, because the code is read from its Password property.
        /// </summary>
        public void VerifyOtp(object obj)
        {
            System.Windows.Controls.PasswordBox passwordbox = (System.Windows.Controls.PasswordBox)obj;
            string code = passwordbox.Password;
            try
            {
                // Empty or whitespace input and the literal placeholder are rejected before the
                // server call, because && short-circuits ahead of ValidateTrustdevice.
                if (!string.IsNullOrEmpty(code) && !string.IsNullOrWhiteSpace(code) && !code.Equals("Enter Code") && ValidateTrustdevice(code))
                    {
                        if(TrustComputerWindowCloseReceived != null)
                        TrustComputerWindowCloseReceived(true);
                        this.ErrorMessage = "";
                }
                    else
                {
                    // On failure both resend notices are hidden so only the localized error shows,
                    // and the box is emptied for another attempt.
                    this.IsResendSuccessMsg = false;
                    this.IsResendlinkMsg = false;
                    this.ValidErrorMsg = true;
                    passwordbox.Password = "";
                    this.ErrorMessage = LocalizationUtility.GetLocalizationString("LBL_ERROR_2FA");
                    this.IsPasswordBoxFocussed = true;
                    // Existing timers are disposed so the error text and the resend link get a
                    // fresh ten-second window from this attempt.
                    if (ErrorMsgTimer != null)
                    {
                        this.ErrorMsgTimer.Dispose();
                        this.ErrorMsgTimer = null;
                    }
                    if(timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                    this.ErrorMsgTimer = new System.Threading.Timer(ClearErrorMessageCallback, null, TimeSpan.FromSeconds(10), Timeout.InfiniteTimeSpan);
                    StartTimer();
                }
            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in TrustComputerWindowViewModel.VerifyOtp: " +ex.Message);
            }
            
        }
        /// <summary>
        /// Credentials come from a new GlobalOperation rather than from this view model. The result
        /// is true only when the response is non-empty and its JSON "message" field equals
        /// "SUCCESS". A parse error or a missing field is caught and returns false.
        /// </summary>
        private bool ValidateTrustdevice(string code)
        {
            try
            {

                GlobalOperation g = new GlobalOperation();
                string response = "";
                this.VerifyOtpapi(g.sAppPath, g.sEXEPath, g.sUsername, g.sPassword, code, out response);
                if (!string.IsNullOrEmpty(response))
                {
                    ObjUtil.Write_Trace("Successfully got script call otp ");
                    ObjUtil.Write_Trace(Util.EncryptString(response));
                    string isSuccessfull = (string)(JObject.Parse(response))["message"];
                    if (isSuccessfull == "SUCCESS")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch(Exception e)
            {
                ObjUtil.Write_UITrace("Error in VerifyOtp.ValidateTrustdevice: " +e.Message);
                return false;
            }
            
        }
        /// <summary>
        /// The username and the password are each AES-encrypted with the key from Util.GetAESKey,
        /// while the code itself is sent as plain text. The three values are posted as a JSON
        /// object with the keys username, password and otp.
        /// </summary>
        private void VerifyOtpapi(string LOCALPATH, string FILEPATHNAME, string userName, string password, string code, out string strOutVal)
        {
            try
            {
                HttpConnect httpobj = new HttpConnect(LOCALPATH, FILEPATHNAME);
                string SERVERHOSTNAME = "www.vendor.example";
                string KEY = Util.GetAESKey();
                byte[] IV = null;
                string strPath = "/brivedor/login/trusted/verify/otp";
                string encUName = Util.AESEncrypt(System.Text.Encoding.UTF8.GetBytes(userName), System.Text.Encoding.UTF8.GetBytes(KEY), out IV);
                string encPwd = Util.AESEncrypt(System.Text.Encoding.UTF8.GetBytes(password), System.Text.Encoding.UTF8.GetBytes(KEY), out IV);
                Dictionary<string, string> postvalue = new Dictionary<string, string>();
                postvalue.Add("username", encUName);
                postvalue.Add("password", encPwd);
                postvalue.Add("otp", code);
                JObject loginObj = JObject.FromObject(postvalue);

                // The server's reply is written directly into strOutVal, which ValidateTrustdevice
                // parses.
                httpobj.ExecutePost(SERVERHOSTNAME, strPath, loginObj.ToString(), false, "POST", out strOutVal, "application/json",false);                
            }
            catch(Exception e)
            {
                ObjUtil.Write_UITrace("Error in TrustComputerWindowViewModel.VerifyOtpapi: " +e.Message);
                // The out parameter must be assigned on every path. An empty string here makes
                // ValidateTrustdevice return false.
                strOutVal = "";
            }          

        }
        /// <summary>
        /// The Return key submits the code, with sender expected to be the PasswordBox. Escape
        /// closes the window as a cancel.
        /// </summary>
        internal void HandleKeyDown(object sender, Key key)
        {
            if (key == Key.Return)
            {
                VerifyOtp(sender);
            }
            else if (key == Key.Escape)
            {
                if(TrustComputerWindowCloseReceived != null)
                TrustComputerWindowCloseReceived(false);
            }
        }
    }
}
