/*
 * Runs a single-sign-on login. The user is marked as SSO in the per-user INI, a server is asked
 * for a token URL, and that URL is opened with Util.OpenServerUrl. A timer then polls the URL
 * until the response carries a secret or an error code, the user cancels, or two minutes pass. The
 * secret becomes the password for LoginBase's server validation, after which either
 * ValidateUserDetails or private-key assignment completes the login. Cancellation arrives through
 * ViewModelService's CancelSSOsignin event and is checked between the blocking steps. Login blocks
 * its calling thread for the whole wait.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Client.Utility;
using BriveDor.ViewModels.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.ViewModelServices;
using System.Web.Script.Serialization;
using IDComponent.Connect;
using System.Web;

namespace BriveDor.ViewModels.LoginProcess
{
    public class SSOLogin : LoginBase
    {
        GlobalOperation objOper;
        DateTime currentTime;
        /// <summary>
        /// strServer first holds the request host and then the token URL. outResponse is written by
        /// the timer callback and read by CheckSSOAccount once the wait ends.
        /// </summary>
        string userName = string.Empty, outResponse = string.Empty, strServer = string.Empty, ssoPassword = string.Empty;
        /// <summary>
        /// Written only by the constructor and by Instance_CancelSignin, which may run while Login
        /// is blocked waiting.
        /// </summary>
        bool bCancelSSOLogin;

        public SSOLogin(string userName)
            : base(userName, "", true)
        {
            this.userName = userName;
            objUtil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, CurrentUserData.ProfileName);
            objOper = new GlobalOperation();            
            // The account is flagged as SSO before any authentication. SSOAuthentication sets the
            // flag back to "0" when no secret is obtained.
            objUtil.WriteUserProfile(objOper.sAppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", "1");
            objUtil.Write_UITrace("SSOLogin - updated as SSO account type");

            bCancelSSOLogin = false;
            ViewModelService.Instance.CancelSSOsignin += new ViewModelService.CancelSSOsigninHandler(Instance_CancelSignin);
        }

        void Instance_CancelSignin(bool IsCancelClicked)
        {
            bCancelSSOLogin = IsCancelClicked;
        }
       
        public override void DoVaildation()
        {
        }

        /// <summary>
        /// Called after the private-key prompt that SSOAuthentication raises. A failed validation
        /// raises nothing here.
        /// </summary>
        public override void AuthenticatePrivateKey(string userName, string passWord, string privateKey, string confirmPrivateKey, bool isDefaultPvtKeyChecked)
        {
            try
            {
                bool bCurOperation = PrivateKeyValidationObj.AuthenticatePrivateKey(userName,passWord, privateKey, confirmPrivateKey, isDefaultPvtKeyChecked);
                if (bCurOperation)
                {
                    SetUserDetails(true);
                    RaiseLoginSuccessEvent(userName, passWord, bCurOperation);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.AuthenticatePrivateKey: " + ex.Message.ToString());
            }
        }

        public override void Login(bool isAutologin = false)
        {
            // Runs the whole SSO exchange on the calling thread, so Login returns only after
            // polling and validation have finished.
            IsAutoLogin = isAutologin;
            GrantPermissions();
            SSOAuthentication();
        }

        private void SSOAuthentication()
        {
            try
            {   
                string ssoPassword = string.Empty;                
                // A true result means a non-empty secret was already received and stored through
                // UpdatePassword, so the empty check below is a second guard.
                if (CheckSSOAccount(userName, ref ssoPassword))
                {
                    if (!string.IsNullOrEmpty(ssoPassword))
                    {
                        // The boolean returned by DoServerValidation is used as the installation
                        // flag.
                        bool isInstallation = DoServerValidation(this.userName, ssoPassword);
                        if (!isInstallation)
                        {
                            // Cancellation is checked again here, because the server validation
                            // may take time.
                            if (!bCancelSSOLogin)
                            {
                                ValidateUserDetails(userName, ssoPassword, isInstallation);
                            }
                            else
                            {
                                objUtil.Write_UITrace("SSO Login canceled by user");
                            }
                        }
                        else
                        {
                            // After an installation, a false result from AssignPrivateKey means
                            // the user must supply or configure a key, so the prompt event is
                            // raised instead of completing the login.
                            if (!PrivateKeyValidationObj.AssignPrivateKey(this.userName, ssoPassword, isInstallation))
                            {
                                RaisePrivateKeyEvent(PrivateKeyValidationObj.IsNewPrivateKeyRequired, PrivateKeyValidationObj.IsprivateKeyConfigurationRequired, true);
                            }
                            else
                            {
                                objUtil.WriteUITrace("GoogleSignin.SetUserDetails call after assigning private key for SSO account");
                                SetUserDetails(true);
                                // The SSO flag is written again after a successful login.
                                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + this.userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", "1");
                                objUtil.Write_UITrace("SSOAuthentication - SSOLOGIN - updated as SSO account type");
                                RaiseLoginSuccessEvent(userName, ssoPassword, isInstallation, true);
                                string isUnlinked = string.Empty;
                                // WebUnlink in the Sync section is reset from "1" to "0". This
                                // path uses CurrentUserData.Username rather than this.userName.
                                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + CurrentUserData.Username + @"\", IBWINSERVERINI, "Sync", "WebUnlink", ref isUnlinked);
                                if (isUnlinked == "1")
                                {
                                    objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + CurrentUserData.Username + @"\", IBWINSERVERINI, "Sync", "WebUnlink", "0");
                                }
                            }
                        }                       
                    }
                    else
                    {
                        // Both failure branches clear the SSO flag and report error code "7".
                        objUtil.WriteUserProfile(objOper.sAppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", "0");
                        OnLoginErrorMessageReceived("7");
                    }
                }
                else
                {
                    objUtil.WriteUserProfile(objOper.sAppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", "0");
                    OnLoginErrorMessageReceived("7");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.SSOAuthentication: " + ex.Message.ToString());
            }
        }

        /// <summary>
        ///  SSO Login - get dynamic url and pass the response to WebBrowser         
        /// </summary>
        private bool CheckSSOAccount(string username, ref string ssoPwd)
        {
            try
            {
                string result = string.Empty;
                string options;
                string postdata = string.Empty;
                bool bProxy = false;

                bProxy = GlobalOp.GetProxyStatus();
                var objHttps = new HttpConnect(CurrentUserData.AppPath, GlobalOp.sEXEPath);
                strServer = "www.sso-backup.example";
                // The username and its AES result are both URL-encoded, because Base64 output can
                // contain '+', '/' and '='.
                options = "/sso/token?username=" + HttpUtility.UrlEncode(username.Trim())
                    + "&auth=" + HttpUtility.UrlEncode(Encrypt128(username.Trim(), "PLACEHOLDER_KEY1", "PLACEHOLDER_IV01"))
                    + "&from=desktop";
                // The proxy check runs first, and && means the token request is never sent if that
                // check fails.
                if (IsProxyValid(bProxy, objHttps) &&
                    objHttps.ExecutePost(strServer, options, postdata, bProxy, "GET", out result, "application/x-www-form-urlencoded"))
                {
                    result = result.Trim(new char[] { '\n', '\r' });
                    // The token URL is taken from result.token_url in the JSON reply.
                    strServer = Util.GetJsonAttribValue("result", "token_url", result);
                    if (!String.IsNullOrEmpty(strServer))
                    {
                        // The URL is written to the log only in encrypted form.
                        objUtil.Write_UITrace("[result1] : " + Util.EncryptContent(strServer));
                        if (bCancelSSOLogin)
                        {
                            return false;
                        }
                        // After the URL is opened, there is a 3 s pause before cancellation is
                        // checked and polling begins.
                        Util.OpenServerUrl(strServer);
                        Thread.Sleep(3000);
                        if (bCancelSSOLogin)
                        {
                            return false;
                        }
                        currentTime = DateTime.Now;
                        AutoResetEvent autoEvent = new AutoResetEvent(false);
                        // The timer fires at once and then every 5000 ms, passing autoEvent to
                        // CheckStatus. WaitOne blocks until a callback sets it. With the
                        // two-minute limit, that is about 25 polls at most (0, 5, ..., 120 s).
                        System.Threading.Timer timer = new System.Threading.Timer(CheckStatus, autoEvent, 0, 5000);
                        autoEvent.WaitOne();
                        if (bCancelSSOLogin)
                        {
                            timer.Dispose();
                            return false;
                        }
                        timer.Dispose();
                        // Timer.Dispose() does not wait for a callback that is already running, so
                        // the pause comes before outResponse is read.
                        Thread.Sleep(1500);
                        if (!String.IsNullOrEmpty(outResponse))
                        {
                            // The secret is read from result.secret. If it is absent, the server's
                            // message is shown instead.
                            ssoPwd = Util.GetJsonAttribValue("result", "secret", outResponse);
                            if (string.IsNullOrEmpty(ssoPwd))
                            {
                                CheckForError(outResponse);
                                return false;
                            }
                            UpdatePassword(ssoPwd);
                            return true;
                        }
                        else
                        {
                            // This path falls through to the final return false without showing
                            // the user any error.
                            objUtil.Write_UITrace("[pass] : Response empty");
                        }
                    }
                    else
                    {
                        CheckForError(result);
                        return false;
                    }
                }
                else
                {
                    // The reply's message is shown only when there is reply text.
                    if(!String.IsNullOrEmpty(result))
                        CheckForError(result);

                    objUtil.Write_UITrace("[result1] : Empty or Error");
                    return false;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.CheckSSOAccount: " + ex.Message.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// This method checks the proxy authentication
        /// </summary>
        /// <param name="bProxy">Input to decide whether to check proxy or not</param>
        /// <param name="objHttps">Proxy Http Request object</param>
        /// <returns>This method returns false if Authentication Fails else returns true</returns>
        private bool IsProxyValid(bool bProxy, HttpConnect objHttps)
        {
            // The check is skipped when AvoidProxy is "1". If the ProxyCheckUrl request fails, its
            // text is reported as the error. An exception returns false with no message.
            try
            {
                String results;
                if (!objHttps.AvoidProxy.Equals("1"))
                {
                    if (!objHttps.HttpPost(objHttps.ProxyCheckUrl, String.Empty, String.Empty, bProxy, "https://", "GET", out results, @"application/x-www-form-urlencoded", true))
                    {
                        OnLoginErrorMessageReceived(results);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            } 
        }

        /// <summary>
        /// Encrypt password - AES 128
        /// </summary>
        /// <param name="Plaintext"></param>
        /// <param name="Password"></param>
        /// <param name="Iv"></param>
        /// <returns></returns>
        public string Encrypt128(string Plaintext, string Password, string Iv)
        {
            try
            {
                // UTF-8 bytes of Password and Iv are passed to SimpleAes as key and IV, and the
                // ciphertext is returned as Base64. Any failure returns an empty string, which the
                // caller still places in the query.
                var encrypted = new SimpleAes(System.Text.Encoding.UTF8.GetBytes(Password)
                    , System.Text.Encoding.UTF8.GetBytes(Iv)).Encrypt(Plaintext);

                //Convert encrypted string to base64
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.Encrypt128: " + ex.Message.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Check for error from server and display it
        /// </summary>
        /// <param name="strOut"></param>
        private void CheckForError(string strOut)
        {
            try
            {
                // Shows the top-level "message" attribute, and does nothing when it is absent.
                var serverRes = Util.GetJsonAttribValue("message", strOut);
                if (!string.IsNullOrEmpty(serverRes))
                {
                    OnLoginErrorMessageReceived(serverRes);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.CheckForError: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Call back method for timer
        /// </summary>
        /// <param name="stateInfo"></param>
        public void CheckStatus(Object stateInfo)
        {
            // Runs on a timer thread at each tick. Every tick overwrites outResponse, so after the
            // wait it holds the reply from the last completed poll. Any one of four conditions
            // ends the wait: cancellation, a non-zero error code, a reply containing "secret", or
            // two minutes elapsed.
            try
            {
                AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;

                if (bCancelSSOLogin)
                {
                    autoEvent.Set();
                }

                var objHttps = new HttpConnect(CurrentUserData.AppPath, GlobalOp.sEXEPath);
                // The prefix is stripped from the shared field. After the first tick the Replace
                // changes nothing.
                strServer = strServer.Replace("https://", string.Empty);

                objHttps.ExecutePost(strServer, string.Empty, string.Empty, false, "POST", out outResponse, "application/x-www-form-urlencoded");
                // A non-zero error_code ends the wait. CheckSSOAccount then finds no secret and
                // shows the server's message.
                if (CheckErrorCode400(outResponse))
                    autoEvent.Set();

                // The match ignores case and only tests for the substring, so the real extraction
                // happens later with GetJsonAttribValue.
                if (!string.IsNullOrEmpty(outResponse) && outResponse.ToLowerInvariant().Contains("secret"))
                {
                    autoEvent.Set();
                }

                // The two minutes are measured from currentTime, which is set just before the
                // timer starts.
                var newTime = currentTime.AddMinutes(2);
                if (DateTime.Now >= newTime)
                    autoEvent.Set();
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.CheckStatus: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// This method checks whether the server returned a non-zero error_code
        /// </summary>
        /// <param name="outResponse"></param>
        /// <returns>This method returns true if the server response has a non-zero error code</returns>
        private bool CheckErrorCode400(string outResponse)
        {
            // Returns true for any non-empty error_code other than "0", such as "400" or "1". A
            // missing code, or an exception, gives false.
            try
            {
                var errorCode = Util.GetJsonAttribValue("error_code", outResponse);
                if (!string.IsNullOrEmpty(errorCode) && errorCode != "0")
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SSOLogin.CheckErrorCode400: " + ex.Message.ToString());
            }
            return false;
        }
    }
}
