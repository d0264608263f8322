/*
 * Signs in with a Google, Apple or Microsoft account through a one-time link from the service,
 * waiting for the user to finish outside the app. Login calls LoginWithThirdPartyAccount, which
 * posts an AES-encrypted machine identifier and gets back a token URL, opens it, then blocks for
 * up to five minutes on a named manual-reset event. Instance_CancelSignin, subscribed in the
 * constructor to ViewModelService's cancel event, sets that event. After the wait it posts the
 * same body to the token URL, reads a username and encrypted password, asks for the token to be
 * deleted, and decrypts the password. Login then runs the base class's server validation, private
 * key assignment and account-flag writes before raising the success event.
 */
using System;
using System.Text;
using System.Threading;
using IDComponent.Connect;
using IDComponent.Utility;

namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// Implementation of ThirdPartySignIn : LoginBase class
    /// </summary>
    public class ThirdPartySignIn : LoginBase
    {
        // URLs to be used in network interaction for third party login
        string strServer = String.Empty;
        /// <summary>
        /// Receives the token URL's response, which IsLoginSuccess parses.
        /// </summary>
        string outResponse = String.Empty;
        /// <summary>
        /// JSON body posted first to the token endpoint and then to the token URL; sPostDelToken is
        /// the same body with a delete marker.
        /// </summary>
        string postBody = @"";
        string sPostDelToken = String.Empty;
        /// <summary>
        /// Set to "login" after the wait ends without a timeout, whether or not sign-in succeeded.
        /// </summary>
        public string g_strWindowType = String.Empty;
        /// <summary>
        /// Filled by Login and reused by AuthenticatePrivateKey when it is called with an empty
        /// user name.
        /// </summary>
        private string UserName = string.Empty;
        private string Password = string.Empty;
        private ThirdPartyType thirdPartyType;
        private readonly EventWaitHandle waitHandle;

        /// <summary>
        /// The "Global\" prefix puts the event name in the system-wide Windows namespace, so
        /// another process opening the same name can signal it. Appending the stripped Windows user
        /// name gives each user a separate event.
        /// </summary>
        private string appName = @"Global\" + "104ed8f7-62d4-451b-bc19-fdf5b5c4fd75" + Util.StripSpecialChars(System.Environment.UserName);
        /// <summary>
        /// Set by the cancel handler before it signals the event, so the woken wait reads the
        /// current value.
        /// </summary>
        bool bCancelThirdPartyLogin;

        private enum ThirdPartyType
        {
            GOOGLE = 0,
            APPLE = 1,
            MICROSOFT = 2
        }

        /// <summary>
        /// Maps "0", "1" and "2" to Google, Apple and Microsoft; any other value, including the
        /// default empty string, selects Google.
        /// </summary>
        public ThirdPartySignIn(string userName, string PassWord, bool isSSO, string thirdPartyType = "")
          : base(userName, PassWord, isSSO, true) // Set to true for ThirdPartySignIn instance
        {
            switch (thirdPartyType)
            {
                case "0": this.thirdPartyType = ThirdPartyType.GOOGLE; break;
                case "1": this.thirdPartyType = ThirdPartyType.APPLE; break;
                case "2": this.thirdPartyType = ThirdPartyType.MICROSOFT; break;
                default: this.thirdPartyType = ThirdPartyType.GOOGLE; break;
            }
            // Opens the event if it already exists under this name, otherwise creates it
            // unsignalled; the wait later resets it anyway.
            waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, appName + "WebLaunch");
            bCancelThirdPartyLogin = false;
            // Removed again in LoginWithThirdPartyAccount's finally block, so each instance can be
            // cancelled during one sign-in attempt only.
            ViewModels.ViewModelServices.ViewModelService.Instance.CancelThirdPartysignin += new ViewModels.ViewModelServices.ViewModelService.CancelGsigninHandler(Instance_CancelSignin);
        }

        private void Instance_CancelSignin(bool isCancelSignin)
        {
            bCancelThirdPartyLogin = isCancelSignin;
            // Wakes the five-minute wait whether the argument is true or false; false lets the
            // flow go on as not cancelled.
            waitHandle.Set();
        }

        /// <summary>
        /// DoVaildation for ThirdParty login algorithm.
        /// Ignored for this type
        /// </summary>
        public override void DoVaildation()
        {
            // Third-party sign-in has no local credential check.
            return;
        }

        /// <summary>
        /// New pvt key sent to server for validation
        /// </summary>
        public override void AuthenticatePrivateKey(string userName, string passWord, string privateKey, string confirmPrivateKey, bool isDefaultPvtKeyChecked)
        {
            try
            {
                // An empty user name falls back to the credentials stored by the last Login.
                if (String.IsNullOrEmpty(userName))
                {
                    userName = UserName;
                    passWord = Password;
                }

                bool isPvtAuthenticated = PrivateKeyValidationObj
                .AuthenticatePrivateKey(userName, passWord, privateKey, confirmPrivateKey, isDefaultPvtKeyChecked);

                // On success, stores user details and raises the success event with its last
                // argument false, where Login passes true.
                if (isPvtAuthenticated)
                {
                    objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] ThirdPartySignIn.SetUserDetails call after private key authentication is successful");
                    SetUserDetails(true);
                    RaiseLoginSuccessEvent(userName, passWord, isPvtAuthenticated, false);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.AuthenticatePrivateKey: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// ThirdPartySignIn login algorithm implementation
        /// </summary>
        public override void Login(bool isAutologin = false)
        {
            try
            {
                IsAutoLogin = isAutologin;
                bool status = false;
                // Leaves UserName and Password empty and status false on failure, timeout or
                // cancel, so Login returns at once.
                LoginWithThirdPartyAccount(out UserName, out Password, out status);
                if (!status) return;
                // The user name is stored in its original case here, then lowercased for server
                // validation and stored again below.
                UpdateUserName(UserName);
                GrantPermissions();
                UserName = UserName.ToLowerInvariant();
                status = DoServerValidation(UserName, Password);
                // A failure that was not cancelled goes to ValidateUserDetails to be reported; a
                // cancelled failure ends without a message.
                if (!status && !bCancelThirdPartyLogin)
                {
                    ValidateUserDetails(UserName, Password, status);
                }
                else if (status)
                {
                    string isEmailWebUnLinked = string.Empty;
                    string isGoogleAccount = string.Empty;
                    string isAppleAccount = string.Empty;
                    string isMicrosoftAccount = string.Empty;

                    UpdatePassword(Password);
                    UpdateUserName(UserName);
                    // Reads the web-unlink flag and the three provider flags from the user's
                    // server profile before the private key step.
                    objUtil.ReadUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + ViewModels.Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "WebUnlink", ref isEmailWebUnLinked);
                    objUtil.ReadUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + ViewModels.Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISGOOGLEACCOUNT", ref isGoogleAccount);
                    objUtil.ReadUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + ViewModels.Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISAPPLEACCOUNT", ref isAppleAccount);
                    objUtil.ReadUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + ViewModels.Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISMICROSOFTACCOUNT", ref isMicrosoftAccount);

                    bool isPrivateKeyDone = PrivateKeyValidationObj.AssignPrivateKey(UserName, Password, status);
                    objUtil.Write_UITrace(String.Format("IsLoginContinue: {0}", isPrivateKeyDone));
                    // When the key could not be assigned, raises the private key event; the
                    // success steps below still run.
                    if (!isPrivateKeyDone)
                    {
                        RaisePrivateKeyEvent(PrivateKeyValidationObj.IsNewPrivateKeyRequired,
                            PrivateKeyValidationObj.IsprivateKeyConfigurationRequired);
                    }
                    // True unless all three flags already read "1"; for example, with only
                    // ISGOOGLEACCOUNT at "1", an Apple sign-in still writes ISAPPLEACCOUNT.
                    if (isGoogleAccount != "1" || isAppleAccount != "1" || isMicrosoftAccount != "1")
                    {
                        switch (this.thirdPartyType)
                        {
                            case ThirdPartyType.GOOGLE:
                                objUtil.WriteUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISGOOGLEACCOUNT", "1");
                                break;
                            case ThirdPartyType.APPLE:
                                objUtil.WriteUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISAPPLEACCOUNT", "1");
                                break;
                            case ThirdPartyType.MICROSOFT:
                                objUtil.WriteUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISMICROSOFTACCOUNT", "1");
                                break;
                            default:
                                break;
                        }
                    }
                    objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] ThirdPartySignIn.SetUserDetails call after assigning private key for account");
                    SetUserDetails(true);
                    RaiseLoginSuccessEvent(UserName, Password, status, true);
                    // The web-unlink flag is reset to "0" only after the success event has been
                    // raised.
                    if (isEmailWebUnLinked == "1")
                        objUtil.WriteUserProfile(ViewModels.Utility.CurrentUserData.AppPath + IBCOMMON + "\\" + ViewModels.Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "WebUnlink", "0");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.Login: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Starts the ThirdPartyLogin Account with MachineDetails and Temporary Password
        /// </summary>
        /// <param name="username"> username for sign in</param>
        /// <param name="password"> password for sign in</param>
        private void LoginWithThirdPartyAccount(out string username, out string password, out bool status)
        {
            // The out values start empty and change only on confirmed success.
            username = "";
            password = "";
            try
            {
                string postallow = @"";
                bool bProxy = false;
                string sOut = String.Empty;
                string sUrl = "";
                string tempUserName = "";
                string tempPass = "";
                // The same key encrypts the machine identifier and decrypts the returned password.
                var PASS_PHRASE = IDComponent.Utility.Util.GetAESKey();
                Client.Utility.GlobalOperation GlobalOp = new Client.Utility.GlobalOperation();
                bProxy = GlobalOp.GetProxyStatus();
                HttpConnect objHttps = new HttpConnect(ViewModels.Utility.CurrentUserData.AppPath, ViewModels.Utility.CurrentUserData.ExePath);

                // First request target; strServer is later overwritten with the token URL taken
                // from the response.
                strServer = "www.backupservice.example";
                sUrl = "/account/login/social/client_token";

                switch (this.thirdPartyType)
                {
                    case ThirdPartyType.GOOGLE: postallow = "google"; break;
                    case ThirdPartyType.APPLE: postallow = "apple"; break;
                    case ThirdPartyType.MICROSOFT: postallow = "microsoft"; break;
                    default: break;
                }

                // The machine identifier is the machine UUID followed by the current profile name,
                // sent in plain form and encrypted as auth.
                byte[] bMachineDet = Encoding.UTF8.GetBytes(objUtil.GetUUID(true) + Util.GetCurrentProfilename());
                postBody = "{ \"machineId\":\""
                            + objUtil.GetUUID(true) + Util.GetCurrentProfilename()
                            + "\",\"auth\":\"" + IDComponent.Utility.Util.AESEncrypt(bMachineDet, Encoding.UTF8.GetBytes(PASS_PHRASE), out byte[] IV)
                            + "\",\"appType\":\"" + postallow + "\"}";

                // Same fields with a delete marker, posted after the wait to have the token
                // discarded.
                sPostDelToken = "{ \"machineId\":\""
                                + objUtil.GetUUID(true) + Util.GetCurrentProfilename()
                                + "\",\"auth\":\"" + IDComponent.Utility.Util.AESEncrypt(bMachineDet, Encoding.UTF8.GetBytes(PASS_PHRASE), out IV)
                                + "\",\"appType\":\"" + postallow + "\",\"delete\":\"yes\"}";

                status = false;
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] [LoginWithThirdPartyAccount] : Running Login Script with MachineDetails");

                // The proxy check runs first; if it fails, the post is skipped and sOut stays
                // empty, so only IsProxyValid's own message is shown.
                if (!IsProxyValid(bProxy, objHttps) || !objHttps.ExecutePost(strServer, sUrl, postBody, bProxy, "POST", out sOut, "application/json"))
                {
                    if (sOut != "")
                    {
                        CheckForError(sOut);
                    }
                    status = false;
                    objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] [LoginWithThirdPartyAccount] : ThirdPartySignIn Script Failed error : " + sOut);
                }
                else
                {
                    // Trims line breaks before reading result.token from the JSON.
                    sOut = sOut.Trim(new char[] { '\n', '\r' });
                    strServer = Util.GetJsonAttribValue("result", "token", sOut);
                    if (!string.IsNullOrEmpty(strServer))
                    {
                        Util.OpenServerUrl(strServer);

                        // Reset is needed because a manual-reset event stays signalled, and a
                        // signal left from an earlier attempt would end the wait at once.
                        waitHandle.Reset();
                        // Waits 300000 ms, which is five minutes. On timeout the user sees a
                        // localized error, status stays false, and no token delete is sent.
                        if (!waitHandle.WaitOne(300000))
                        {
                            OnLoginErrorMessageReceived(IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("THIRD_PARTY_TIMEOUT_ERR"));
                            status = false;
                        }
                        else
                        {
                            // The scheme is removed and the rest of the URL is passed as the
                            // server, with an empty path.
                            strServer = strServer.Replace(@"https://", "");
                            if (bCancelThirdPartyLogin)
                            {
                                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] ThirdPartySignIn canceled by User.");
                            }
                            else
                            {
                                // The post's return value is not checked; IsLoginSuccess decides
                                // from outResponse alone.
                                objHttps.ExecutePost(strServer, @"", postBody, bProxy, "POST", out outResponse, "application/json");
                                if (IsLoginSuccess(outResponse, out tempUserName, out tempPass))
                                {
                                    objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] ThirdPartySignIn Login Success");
                                    status = true;
                                }
                            }

                            // The delete is tried after success, failure or cancel, and has its
                            // own try so an error there does not change status.
                            string outDeleteTokenResponse = string.Empty;
                            try
                            {
                                objHttps.ExecutePost(strServer, @"", sPostDelToken, bProxy, "POST", out outDeleteTokenResponse, "application/json");
                                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] ThirdPartySignIn token Delete: " + outDeleteTokenResponse);
                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in Delete token.");
                                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.LoginWithThirdPartyAccount: " + ex.Message.ToString());
                            }

                            if (status)
                            {
                                username = tempUserName;
                                password = tempPass;
                                // The password arrives as Base64 of encrypted bytes. It is
                                // decrypted with IV as last written by AESEncrypt, which is the
                                // delete-body build above, so reordering those builds changes the
                                // vector used.
                                password = Util.AESDecrypt(Convert.FromBase64String(password), Encoding.UTF8.GetBytes(PASS_PHRASE), IV);
                            }
                            g_strWindowType = "Login".ToLowerInvariant();
                        }
                    }
                    else
                    {
                        status = false;
                        objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] [LoginWithThirdPartyAccount] : Login Script Failed No Reason Empty output.");
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.LoginWithThirdPartyAccount: " + ex.Message.ToString());
                status = false;
            }
            finally
            {
                // A new delegate for the same target and method is equal to the subscribed one, so
                // this removes the constructor's subscription.
                ViewModels.ViewModelServices.ViewModelService.Instance.CancelThirdPartysignin -= new ViewModels.ViewModelServices.ViewModelService.CancelGsigninHandler(Instance_CancelSignin);
            }
        }

        /// <summary>
        /// Succeeds only when "error" is exactly "false" and both username and password are
        /// non-blank; for example, error "false" with an empty password fails. Parse errors return
        /// false.
        /// </summary>
        private bool IsLoginSuccess(string content, out string tempUserName, out string tempPassword)
        {
            tempUserName = "";
            tempPassword = "";
            bool bRetVal = false;
            try
            {
                string status = Util.GetJsonAttribValue("error", content);
                tempUserName = Util.GetJsonAttribValue("result", "username", content);
                tempPassword = Util.GetJsonAttribValue("result", "password", content);
                bRetVal = (status == "false" && !string.IsNullOrWhiteSpace(tempUserName)
                                && !string.IsNullOrWhiteSpace(tempPassword)) ? true : false;
                return bRetVal;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.IsLoginSuccess: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Skips the check when AvoidProxy is "1". Otherwise it sends a GET to ProxyCheckUrl and,
        /// on failure, shows its output as the login error. An exception returns false without a
        /// message.
        /// </summary>
        private bool IsProxyValid(bool bProxy, HttpConnect objHttps)
        {
            try
            {
                string sOut;
                if (!objHttps.AvoidProxy.Equals("1"))
                {
                    if (!objHttps.HttpPost(objHttps.ProxyCheckUrl, String.Empty, String.Empty, bProxy, "https://", "GET",
                        out sOut, "application/x-www-form-urlencoded", true))
                    {
                        OnLoginErrorMessageReceived(sOut);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.IsProxyValid: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Shows the response's "message" attribute as the login error when present; with no
        /// message, only the trace written by the caller records the failure.
        /// </summary>
        void CheckForError(string strOut)
        {
            try
            {
                string strMessage = string.Empty;
                strMessage = Util.GetJsonAttribValue("message", strOut);

                if (strMessage != "")
                {
                    OnLoginErrorMessageReceived(strMessage);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("[" + this.thirdPartyType.ToString() + "] Error in ThirdPartySignIn.CheckForError: " + ex.Message.ToString());
            }
        }
    }
}
