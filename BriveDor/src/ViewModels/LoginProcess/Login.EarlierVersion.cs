/*
 * Drives the desktop login. LoginNow checks the entered fields, then runs either the SSO path (a
 * token request, a hand-off to the token URL, and polling for a secret) or the normal path (an
 * optional server lookup of accounts tied to an email). Both paths end in DoServerValidation. A
 * successful server login goes to AssignPrivateKey, which reads the stored key status and type; a
 * failed one goes to ValidateUserDetails, which maps the stored account status to a message.
 * Results leave only through the events. AuthenticatePrivateKey is the follow-up once the UI has a
 * key, and SetUserDetails persists the user, key and password.
 */
namespace BriveDor.ViewModels.LoginProcess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Threading;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.TCP;
    using IDComponent.TCP;
    using IDComponent.LDB;
    using IDComponent.Utility;
    using IDComponent.Connect;
    using IDComponent.AppResource;
    using IDUserControlLib.ViewModels.Utility;
    using System.Web;
    using CsharpAes;
    using Newtonsoft.Json.Linq;
    using System.Text;
    using System.IO;

    using static BriveDor.ViewModels.Utility.CurrentUserData;
    using static IDComponent.Utility.Util;
    using static IDComponent.Connect.HttpConnect;
    using static IDComponent.Connect.Authentication;

    class Login
    {
        /// <summary>
        /// Supplies the log path, exe path and proxy status for the server calls; one is created
        /// per Login instance.
        /// </summary>
        private Client.Utility.GlobalOperation GlobalOp;
        private string AppPath = string.Empty;
        private string ExePath = string.Empty;
        private string ProfileName = string.Empty;
        /// <summary>
        /// Profile file, section and key names, filled by InitializeLogin; IBCOMMON is the shared
        /// folder under the app path that holds the per-user folders.
        /// </summary>
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;
        private string PVTKEY = string.Empty;
        private string IDREGPATH = string.Empty;

        /// <summary>
        /// outResponse is written by CheckStatus on the timer thread and read by CheckSSOAccount
        /// after the wait. strServer carries the token URL between those two methods.
        /// </summary>
        private string outResponse = string.Empty;
        private string strServer = string.Empty;
        private HttpConnect objHttps;
        private Util objUtil;
        /// <summary>
        /// Marks the start of SSO polling; CheckStatus stops waiting two minutes after it.
        /// </summary>
        private DateTime currentTime;
        /// <summary>
        /// Set once the multi-account list has been shown, so the next normal login skips the
        /// lookup; PostLoginActions clears it.
        /// </summary>
        private bool skipMultiAccountCheck;
        /// <summary>
        /// The UserName stored before SetUserDetails overwrote it, compared by SetSyncSettings to
        /// detect a change of user.
        /// </summary>
        private string previousUserName = string.Empty;

        /// <summary>
        /// Class constructor. Initializes components and sets the values of required variables.
        /// </summary>
        internal Login()
        {
            InitializeLogin();
        }

        /// <summary>
        /// Initializes the common operations/variables to be performed in either login cases.
        /// </summary>
        private void InitializeLogin()
        {
            // Paths and profile are copied from CurrentUserData at construction, so a later change
            // there is not seen by this instance.
            AppPath = CurrentUserData.AppPath;
            ExePath = CurrentUserData.ExePath;
            ProfileName = CurrentUserData.ProfileName;
            GlobalOp = new Client.Utility.GlobalOperation();

            // objHttps serves the multi-account lookup; AuthenticatePrivateKey creates its own
            // local instance instead.
            objHttps = new HttpConnect(GlobalOp.sLogPath, GlobalOp.sEXEPath);
            IBWINSERVERINI  = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI  = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE   = ClientConstants.ELMERAIDRIVE;
            IBCOMMON        = "IBCOMMON";
            PVTKEY          = ClientConstants.PVTKEY;
            IDREGPATH       = ClientConstants.IDREGPATH;

            objUtil = new Util(AppPath, ExePath, ProfileName);
        }

        /// <summary>
        /// Attempts automatic login if "Remember Me" option is checked.
        /// </summary>
        /// <param name="IsRememberMeChecked">Remember Me flag.</param>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password>Password.</param>
        public void AutoLogin(bool IsRememberMeChecked, string userName, string password)
        {
            try
            {
                // Auto login runs only with Remember Me checked and both fields filled. A name of
                // only spaces is refused, and a null name throws inside Trim, which the catch
                // below traces.
                if (IsRememberMeChecked && !string.IsNullOrEmpty(userName.Trim()) && !string.IsNullOrEmpty(password))
                {
                    // Auto login always takes the normal (non-SSO) path.
                    LoginNow(false, userName, password);  
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.AutoLogin: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Completion and status share one signature. The private-key handler's two flags choose
        /// between asking for a new key and asking to confirm one.
        /// </summary>
        public delegate void LoginCompletedHandler(bool loginStatus, string userName, string passWord);
        public delegate void LoginErrorHandler(string errorMessage);
        public delegate void MultiUserAccountHandler(ObservableCollection<string> multiUserList, string notification);
        public delegate void LoginStatusHandler(bool loginStatus, string userName, string passWord);
        public delegate void LoginPrivateKeyHandler(bool IsNewPrivateKeyRequired, bool IsPrivateKeyConfRequired = false);
        
        public event LoginCompletedHandler LoginCompleted;
        public event LoginErrorHandler LoginErrorMessageReceived;
        public event MultiUserAccountHandler MultiUserAccountsReceived;
        public event LoginStatusHandler LoginStatusReceived;
        public event LoginPrivateKeyHandler LoginPrivateKeyRequired;

        /// <summary>
        /// Initiates login to proceed.
        /// Performs Basic credentials validation and goes though login scenario as per the authentication type selected.
        /// </summary>
        /// <param name="isSSO">SSO flag.</param>
        /// <param name="uname">UserName/ Email text.</param>
        /// <param name="pwd>Password.</param>
        public void LoginNow(bool isSSO, string uname, string pwd)
        {
            try
            {
                // Validation raises its own error event, so a false result needs no further
                // message here.
                if (BasicCredentialValidation(uname, pwd, isSSO))
                {
                    if (isSSO)
                    {
                        SSOAuthentication(uname);
                    }
                    else
                    {
                        NormalLoginAuthentication(uname, pwd);
                    }                   
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.LoginNow: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Checks whether user has entered the login credentials correctly 
        /// and notifies the UI with appropriate warning messages.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password>Password.</param>
        /// <param name="isSSO">SSO flag.</param>
        /// <returns>Returns the status of basic credentials validation.</returns>
        private bool BasicCredentialValidation(string userName, string password, bool isSSO)
        {
            string strErrorMessage = string.Empty;
            try
            {
                // SSO needs only the name; any password typed alongside it is ignored.
                if (isSSO)
                {
                    if (string.IsNullOrEmpty(userName))
                    {
                        //notify here with the message stating to enter username/ email address
                        strErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_ENTER_UNAME_EMAIL"), Util.ProductName, ResourceDictionary.Resources.GetResource("Server"));
                    }                   
                }
                else
                {
                    // Both-empty is checked first, so the user gets one combined message instead
                    // of only the name message.
                    if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
                    {
                        //notify here with the message stating to enter username/ email address and password
                        strErrorMessage = "Username/ Email address and Password can not be empty.";
                    }
                    else if (string.IsNullOrEmpty(userName))
                    {
                        //notify here with the message stating to enter username/ email address
                        strErrorMessage = "Username / Email address can not be empty.";
                    }
                    else if (string.IsNullOrEmpty(password))
                    {
                        //notify here with the message stating to enter password
                        strErrorMessage = "Password can not be empty.";
                    }
                }
            }
            catch (Exception ex)
            {
                strErrorMessage = ex.Message;
                objUtil.Write_UITrace("Error in Login.BasicCredentialValidation: " + ex.Message.ToString());
            }

            // An exception during the checks also fails validation, and its message is sent as the
            // error.
            if (!string.IsNullOrEmpty(strErrorMessage))
            {
                LoginErrorMessageReceived?.Invoke(strErrorMessage);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Attempts SSO authentication and checks whether the user has selected correct authentication type.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        private void SSOAuthentication(string userName)
        {
            try
            {
                string szPassword = string.Empty;
                // Only an SSO check that returns a non-empty secret goes on. The account is then
                // marked as SSO in its profile, which NormalLoginAuthentication reads later to
                // skip the multi-account lookup.
                if (CheckSSOAccount(userName, ref szPassword) && !string.IsNullOrEmpty(szPassword))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", "1");
                    objUtil.Write_UITrace("SSOAuthentication - updated as SSO account type");
                    // The secret returned by the SSO service is used as the password for the
                    // server login.
                    DoServerValidation(userName, szPassword);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SSOAuthentication: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Attempts normal login authentication and checks whether the user has selected correct authentication type.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password">Password.</param>
        private void NormalLoginAuthentication(string userName, string password)
        {
            try
            {
                string accountType = string.Empty;
                bool IsValidUser = false;

                // ISSSOACCOUNT is read from the user's own folder, where SSOAuthentication writes
                // it.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", ref accountType);
                // The multi-account lookup is skipped for accounts marked SSO and for the attempt
                // right after a multi-account list was shown.
                if (accountType != "1" && !skipMultiAccountCheck)
                {
                    IsValidUser = ConnectServerForMultiUserAccount(userName);
                }
                else
                {
                    IsValidUser = true;
                }

                // A false from the lookup has already raised an error or multi-account event, so
                // nothing more is sent here.
                if (IsValidUser)
                {
                    DoServerValidation(userName, password);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.NormalLoginAuthentication: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Checks the SSO account through server call and fetches the password.
        /// </summary>
        /// <param name="username">UserName/ Email text.</param>
        /// <param name="ssoPwd">SSO Password.</param>
        private bool CheckSSOAccount(string username, ref string ssoPwd)
        {
            try
            {
                string strOut = string.Empty;
                string strPst = string.Empty;
                bool IsCGIBased = false;

                HttpConnect objHttp = new HttpConnect(string.Empty, AppPath);
                                
                // strServer is shared with CheckStatus: it first holds the host for the token
                // request and is then replaced by the token URL that the polls post to.
                strServer = "www.backupservice.example";

                // The trimmed name is sent both as plain text and as the Base64 of its Encrypt128
                // result, each URL-encoded, and the request goes out as GET.
                strPst = "/sso/token?username=" + HttpUtility.UrlEncode(username.Trim()) + "&auth=" + HttpUtility.UrlEncode(Encrypt128(username.Trim(), "<SSO_AES_KEY>", "<SSO_AES_IV>")) + "&from=desktop";

                bool Result = objHttp.ExecutePost(strServer, strPst, string.Empty, IsCGIBased, "GET", out strOut, "application/x-www-form-urlencoded", false);

                // A failed request passes any server message to CheckForError and returns false;
                // an empty body raises no event.
                if (!Result)
                {
                    if (!string.IsNullOrEmpty(strOut))
                    {
                        CheckForError(strOut);
                    }
                    objUtil.Write_UITrace("[result1] : Empty or Error");
                    return false;
                }

                // Leading and trailing CR and LF are removed before result.token_url is read from
                // the JSON.
                strOut = strOut.Trim(new char[] { '\n', '\r' });
                strServer = Util.GetJsonAttribValue("result", "token_url", strOut);

                if (!string.IsNullOrEmpty(strServer))
                {
                    objUtil.Write_UITrace("[result1] : " + EncryptContent(strServer));

                    // After OpenServerUrl, a 3 s pause comes before polling begins.
                    OpenServerUrl(strServer);

                    Thread.Sleep(3000);

                    // currentTime must be set before the timer starts, because CheckStatus
                    // measures its two-minute limit from it.
                    currentTime = DateTime.Now;

                    AutoResetEvent autoResetEvent = new AutoResetEvent(false);
                    // The timer calls CheckStatus at once and then every 5 s on a pool thread.
                    // This thread blocks until CheckStatus sets the event on a secret, an error
                    // code, or the two-minute limit.
                    Timer stateTimer = new Timer(CheckStatus, autoResetEvent, 0, 5000);
                    autoResetEvent.WaitOne();
                    // Dispose does not wait for a callback that is already running, which may
                    // still write outResponse during the 1.5 s pause that follows.
                    stateTimer.Dispose();

                    Thread.Sleep(1500);

                    // outResponse holds the last poll's body. Its result.secret becomes the login
                    // password; when the secret is absent, any message in the body is sent to the
                    // UI and the method returns false.
                    if (!string.IsNullOrEmpty(outResponse))
                    {
                        ssoPwd = Util.GetJsonAttribValue("result", "secret", outResponse);

                        if (string.IsNullOrEmpty(ssoPwd))
                        {
                            CheckForError(outResponse);
                            return false;
                        }

                        objUtil.Write_UITrace("[pass] : received");
                        return true;
                    }
                    else
                    {
                        // An empty last response falls through to the false return at the end
                        // without raising any event.
                        objUtil.Write_UITrace("[pass] : Response empty");
                    }
                }
                else
                {
                    // With no token URL, the server's message, if any, is reported.
                    CheckForError(strOut);
                    return false;
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckSSOAccount: " + ex.Message.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// AES encryption method.
        /// </summary>
        /// <param name="Plaintext">Plaintext.</param>
        /// <param name="Password">Password.</param>
        /// <param name="Iv">Iv value.</param>
        public string Encrypt128(string Plaintext, string Password, string Iv)
        {
            // Key and IV are the UTF-8 bytes of the given strings, so their byte lengths must suit
            // SimpleAes; the cipher bytes are returned as Base64.
            var sa = new SimpleAes(Encoding.UTF8.GetBytes(Password), Encoding.UTF8.GetBytes(Iv));
            var encryptedBytes = sa.Encrypt(Plaintext);
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Check for error message and read appropriate message from the error response.
        /// </summary>
        /// <param name="strOut">Error response.</param>
        private void CheckForError(string strOut)
        {
            try
            {
                string strMessage = Util.GetJsonAttribValue("message", strOut);
                // Only a non-empty message is passed to the error event.
                if (!string.IsNullOrEmpty(strMessage))
                {
                    LoginErrorMessageReceived(strMessage);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckForError: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// SSO callback response handler.
        /// </summary>
        /// <param name="stateInfo">State.</param>
        public void CheckStatus(object stateInfo)
        {
            try
            {
                AutoResetEvent autoResetEvent = (AutoResetEvent)stateInfo;
               
                HttpConnect objHttp = new HttpConnect(string.Empty, AppPath);

                // The scheme prefix is removed from the token URL before posting. Later ticks
                // strip it again, which changes nothing after the first time.
                strServer = strServer.Replace("https://", string.Empty);

                // The token URL is posted to with an empty body, and each tick's reply overwrites
                // the shared outResponse.
                objHttp.ExecutePost(strServer, string.Empty, string.Empty, false, "POST", out outResponse, "application/x-www-form-urlencoded", false);
                
                // Three independent checks can each release the wait: a non-zero error_code, a
                // reply that contains secret in any case, or two minutes since currentTime. More
                // than one may fire on the same tick.
                if (CheckErrorCode400(outResponse))
                {
                    autoResetEvent.Set();
                }

                if (!string.IsNullOrEmpty(outResponse) && outResponse.ToLowerInvariant().Contains("secret"))
                {
                    autoResetEvent.Set();
                }

                // For example, polling started at 10:00:00 ends on the first tick at or after
                // 10:02:00.
                DateTime varTime = currentTime.AddMinutes(2);

                if (System.DateTime.Now >= varTime)
                {
                    autoResetEvent.Set();
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckStatus: " + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Checks error code 400.
        /// </summary>
        /// <param name="outResponse">Response.</param>
        private bool CheckErrorCode400(string outResponse)
        {
            try
            {
                string result = Util.GetJsonAttribValue("error_code", outResponse);
                // Any error_code other than empty or 0 counts, whatever the method name says: 0
                // returns false, while 400 or 1 returns true.
                return !string.IsNullOrEmpty(result) && result != "0";
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckErrorCode400: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Performs login authentication with server to check credentials.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password">Password.</param>
        private void DoServerValidation(string userName, string password)
        {
            try
            {
                
                bool LoginState = false;
                string strErrMsg = string.Empty;

                Authentication objAuth = new Authentication(GlobalOp.sLogPath, GlobalOp.sEXEPath); ;
                SyncLoginOutData objSyncLoginOutData = new SyncLoginOutData();
                // Proxy use comes from GlobalOp's settings and applies to this login call.
                bool IsProxyRequired = GlobalOp.GetProxyStatus();

                LoginState = objAuth.Cont_login(userName, password, IsProxyRequired, ref strErrMsg, ref objSyncLoginOutData, "AppLogin", false);
                // A successful login goes on to the private-key step; a failed one goes to the
                // account-status checks read from the profile.
                if (LoginState)
                {
                    AssignPrivateKey(userName, password, LoginState);
                }
                else
                {
                    ValidateUserDetails(userName, password, LoginState);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.DoServerValidation: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Performs validations on the user account, according to the application configuration file.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="pwd">Password.</param>
        /// <param name="loginState">Login authentication state.</param>
        private void ValidateUserDetails(string userName, string pwd, bool loginState)
        {
            try
            {
                string strAcciptStatus = string.Empty;
                string strIsSubAccBlck = string.Empty;
                string strErrorMsg = string.Empty;

                // Status and block flag are read from the user's folder under GlobalOp's log path.
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCSTATUS", ref strAcciptStatus);
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCBLOCKED", ref strIsSubAccBlck);

                // The first matching case wins: statuses C, E and M come first, then a blocked
                // sub-account (y in any case), then the older-account check. For example, status E
                // together with a blocked flag reports only the expiry.
                if (strAcciptStatus == "C")
                {
                    strErrorMsg = "MSG_UNABLE_CON_ACCT_CANCEL";
                }
                else if (strAcciptStatus == "E")
                {
                    strErrorMsg = "MSG_UNABLE_CON_ACCT_EXPIRE";
                }
                else if (strAcciptStatus == "M")
                {
                    strErrorMsg = "MSG_UNABLE_CON_ACCT_UNDER_MAINT";
                }
                else if (strIsSubAccBlck.ToLowerInvariant() == "y")
                {
                    strErrorMsg = "MSG_UNABLE_CON_SUB_ACCT_BLOCKED";
                }
                else if (Client.Utility.UserDetails.IDRIVEAPPLICATION == ((int)Client.Utility.IDRIVEAPP.BRIVEDOR) || Client.Utility.UserDetails.IDRIVEAPPLICATION == ((int)Client.Utility.IDRIVEAPP.ELMERA))
                {
                    string strOldIDUser = string.Empty;
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "OLDIDRIVEUSER", ref strOldIDUser);
                    if (strOldIDUser == "1")
                    {
                        strErrorMsg = "MSG_ACCT_CREATED_PRIOR_DOWNLOAD";
                    }
                    else if (strOldIDUser == "2")
                    {
                        strErrorMsg = "MSG_ACCT_CREATED_PRIOR";
                    }
                    else if (strOldIDUser == "3")
                    {
                        strErrorMsg = "MSG_ACCT_CREATED_PRIOR_DOWNLOAD_IDMAC";
                    }
                    else
                    {
                        // When reached from DoServerValidation, loginState is always false here,
                        // because this method is called only on a failed login.
                        LoginCompleted?.Invoke(loginState, userName, pwd);
                        return;
                    }
                }

                // The selected key is turned into localized text, and GetMsg then fills in the
                // user name.
                strErrorMsg = LocalizationUtility.GetLocalizedMessage(strErrorMsg);
                LoginErrorMessageReceived(GetMsg(strErrorMsg, userName));
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.ValidateUserDetails: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Queries the server to check whether the email address entered during login is associated to multiple accounts.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <returns>Returns false, if the email address/ username is not associated with any account or is associated with multiple accounts.</returns>
        private bool ConnectServerForMultiUserAccount(string userName)
        {
            try
            {
                // Only names containing @ are looked up; a plain user name, or any exception,
                // counts as valid.
                if (userName.Contains('@'))
                {
                    string strResult = string.Empty;
                    bool IsProxyRequired = GlobalOp.GetProxyStatus();

                    // IsAutoLogin is cleared on the shared objHttps before the post. Server, path
                    // and parameter prefix come from resources, followed by the trimmed,
                    // URL-encoded email.
                    objHttps.IsAutoLogin = false;
                    objHttps.ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"), ResourceDictionary.Resources.GetResource("CGIPath"),
                                        ResourceDictionary.Resources.GetResource("CGIParam") + HttpUtility.UrlEncode(userName.Trim()),
                                        IsProxyRequired, "POST", out strResult, "application/x-www-form-urlencoded", false);

                    return CheckForMultiUsers(userName, strResult);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.ConnectServerForMultiUserAccount: " + ex.Message.ToString());
            }
            return true;
        }

        /// <summary>
        /// Checks whether the email address entered during login is associated to multiple accounts.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="strMailUserName">Server response with email address/ username associated accounts.</param>
        /// <returns>Returns false, if the email address/ username is associated with multiple accounts.</returns>
        private bool CheckForMultiUsers(string userName, string strMailUserName)
        {
            string strError = string.Empty;
            try
            {
                // An empty reply or a send failure lets the login go on instead of stopping it.
                if (string.IsNullOrEmpty(strMailUserName))
                {
                    return true;
                }

                if (strMailUserName.IndexOf("sendfailure", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }

                if (strMailUserName.IndexOf("invalid characters in email", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    LoginErrorMessageReceived?.Invoke("Email address contains invalid characters.");
                    return false;
                }

                // All CR and LF are removed, so a multi-line reply becomes one line whose names
                // are separated only by the spaces split on below.
                strMailUserName = strMailUserName.Replace("\n", "").Trim();
                strMailUserName = strMailUserName.Replace("\r", "").Trim();

                if (strMailUserName.StartsWith("an unknown error occurred", StringComparison.OrdinalIgnoreCase))
                {
                    LoginErrorMessageReceived?.Invoke(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"));
                    return false;
                }
                else if (strMailUserName.StartsWith("error: ", StringComparison.OrdinalIgnoreCase) || strMailUserName.Trim().IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0
                    || strMailUserName.Trim().IndexOf("too many rows", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (strMailUserName.Trim().IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        strMailUserName = string.Empty;
                        strError = @"Unable to connect to the server. Ensure that you have an account associated with this email address/username.";
                    }
                    else if (strMailUserName.Trim().IndexOf("too many rows", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        strMailUserName = string.Empty;
                        strError = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                    else
                    {
                        strError = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                }
                else if ((!string.IsNullOrEmpty(strMailUserName) && strMailUserName.StartsWith("Success:", StringComparison.OrdinalIgnoreCase) && (Client.Utility.UserDetails.IDRIVEAPPLICATION == (int)Client.Utility.IDRIVEAPP.SOS || Client.Utility.UserDetails.IDRIVEAPPLICATION == (int)Client.Utility.IDRIVEAPP.ERISTORSAFE))
                    || (!string.IsNullOrEmpty(strMailUserName) && (Client.Utility.UserDetails.IDRIVEAPPLICATION == (int)Client.Utility.IDRIVEAPP.BRIVEDOR || Client.Utility.UserDetails.IDRIVEAPPLICATION == (int)Client.Utility.IDRIVEAPP.ELMERA)))
                {
                    strMailUserName = strMailUserName.Replace("Success:", "");
                    strMailUserName = strMailUserName.Trim();

                    // For example, "Success: ann:Active bob:Cancel cat:Active" splits into three
                    // entries, and ann and cat are offered in the list.
                    List<string> listMultiUserName = strMailUserName.Split(new string[] { "\r", "\n", " " }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                    if (listMultiUserName.Count > 1 && strMailUserName.IndexOf("invalid characters in email", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // Entries without active (in any case) are dropped; if none remain, the
                        // method falls through to return true.
                        listMultiUserName = listMultiUserName.Where(x => x.ToLowerInvariant().Contains("active")).ToList<string>();
                        if (listMultiUserName.Any())
                        {
                            listMultiUserName = listMultiUserName.Select(x => x.Replace(":Active", "")).ToList<string>();

                            ObservableCollection<string> objMultiUserNames = new ObservableCollection<string>();

                            foreach (string s in listMultiUserName)
                                objMultiUserNames.Add(s);

                            MultiUserAccountsReceived?.Invoke(objMultiUserNames, "There are many accounts associated with this mail id");

                            skipMultiAccountCheck = true; // avoids the multi-account server call on the next login attempt.
                            return false;
                        }
                    }
                    else if (strMailUserName.IndexOf(":active", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        userName = strMailUserName.ToLowerInvariant().Replace(":active", "");
                    }
                    else if (strMailUserName.IndexOf(":cancel", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        strError = GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_CANCEL"), strMailUserName.ToLowerInvariant().Replace(":cancel", ""));
                    }
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                objUtil.Write_UITrace("Error in Login.CheckForMultiUsers: " + ex.Message.ToString());
            }

            // Any message gathered above, including an exception's, is sent and then fails the
            // check.
            if (!string.IsNullOrEmpty(strError))
            {
                LoginErrorMessageReceived?.Invoke(strError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check whether the account is configured or not and initiates the corresponding actions
        /// upon which the UI elements will be updated accordingly.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password">Password.</param>
        /// <param name="loginState">Login authentication state.</param>
        private void AssignPrivateKey(string userName, string password, bool loginState)
        {
            string keyType = string.Empty;
            string keyStatus = string.Empty;
            string strPrivateKey = string.Empty;

            try
            {
                // KEYSTATUS set (trimmed, any case) means the account is configured and not set
                // means a key is needed. Any other value, including empty, asks for a new key.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYSTATUS", ref keyStatus);

                if (!string.IsNullOrEmpty(keyStatus) && string.Equals(keyStatus.Trim(), "set", StringComparison.OrdinalIgnoreCase))
                {
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYTYPE", ref keyType);

                    // A private key type needs the stored key, and a default type uses the literal
                    // DEFAULTACCOUNT. Any other KEYTYPE raises no event.
                    if (string.Equals(keyType.Trim(), "private", StringComparison.OrdinalIgnoreCase))
                    {
                        strPrivateKey = GetPrivateKey(userName);
                        if (string.IsNullOrEmpty(strPrivateKey))
                        {
                            // With no stored key, the UI is asked for the existing key: false
                            // means a new key is not required.
                            LoginPrivateKeyRequired?.Invoke(false);
                        }
                        else
                        {
                            SetUserDetails(userName, password, strPrivateKey, keyType);                            
                            // SetUserDetails runs before the events, so listeners see
                            // CurrentUserData and the profile already updated.
                            LoginCompleted?.Invoke(loginState, userName, password);
                            LoginStatusReceived?.Invoke(loginState, userName, password);
                        }                        
                    }
                    else if (string.Equals(keyType.Trim(), "default", StringComparison.OrdinalIgnoreCase))
                    {
                        strPrivateKey = "DEFAULTACCOUNT";
                        SetUserDetails(userName, password, strPrivateKey, keyType);                        
                        LoginCompleted?.Invoke(loginState, userName, password);
                        LoginStatusReceived?.Invoke(loginState, userName, password);
                    }                    
                }
                else if (string.Equals(keyStatus.Trim(), "not set", StringComparison.OrdinalIgnoreCase))
                {
                    string strSubAccEncFlag = string.Empty;
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC_ENC_FLAG", ref strSubAccEncFlag);
                    // A not-set key on a sub-account whose SUBACC_ENC_FLAG is y asks for key
                    // confirmation instead of a new key.
                    if (string.Equals(strSubAccEncFlag, "y", StringComparison.OrdinalIgnoreCase))
                    {
                        LoginPrivateKeyRequired?.Invoke(false, true);
                    }
                    else
                    {
                        LoginPrivateKeyRequired?.Invoke(true);
                    }
                }
                else
                {
                    LoginPrivateKeyRequired?.Invoke(true);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.AssignPrivateKey: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Retrieves the private key.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <returns>Returns the private key if already set.</returns>
        public string GetPrivateKey(string userName)
        {
            string strPrivateKey = string.Empty;
            try
            {
                // The key file is tried first; otherwise the value named after the trimmed user
                // plus encw is looked up in the current-user registry hive and then in the machine
                // hive.
                if (File.Exists(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\" + PVTKEY))
                {
                    objUtil.Read_File(AppPath + IBCOMMON + "\\" + userName + "\\", PVTKEY, ref strPrivateKey);
                    // SetUserDetails stores the value encrypted with EncryptPwd, so it is
                    // decrypted here. An empty string is returned when nothing is found or on
                    // error.
                    strPrivateKey = DecryptPwd(strPrivateKey);
                }
                else
                {
                    object oResult = null;

                    oResult = ReadFromRegistry("HKEY_CURRENT_USER", "Software\\" + IDREGPATH, userName.Trim() + "encw");
                    if (oResult == null)
                    {
                        oResult = ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw");
                    }

                    if (oResult != null)
                    {
                        strPrivateKey = oResult.ToString();
                        strPrivateKey = DecryptPwd(strPrivateKey);
                        oResult = null;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.GetPrivateKey: " + ex.Message.ToString());
            }
            return strPrivateKey;
        }

        /// <summary>
        /// To configure or confirm config account if private key configuration is required
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password">Password.</param>
        /// <param name="privateKey">Private key.</param>
        /// <param name="confrimPrivateKey">Confirmation private key.</param>
        internal void AuthenticatePrivateKey(string userName, string password, string privateKey, string confrimPrivateKey = null, bool IsDefaultPvyKeyChecked = false)
        {
            try
            {
                // bReturn ends up as the state passed to both completion events.
                bool bReturn = false;
                string sConftype = string.Empty, strInput = string.Empty, strResult = string.Empty, strWebServerIP = string.Empty;
                HttpConnect objHttps = new HttpConnect(GlobalOp.sLogPath, GlobalOp.sEXEPath);

                // The account is configured on the server only when a confirmation value is given.
                // Without one, the given key is taken as is, saved with an empty key type, and
                // reported as a success.
                if (!string.IsNullOrEmpty(confrimPrivateKey))
                {
                    strInput = "uid=" + HttpUtility.UrlEncode(userName.Trim()) + "&pwd=" + HttpUtility.UrlEncode(password);

                    // Default encryption sends enctype=default and no key; otherwise the trimmed
                    // key is sent as pvtkey.
                    strInput = (IsDefaultPvyKeyChecked) ? strInput + "&enctype=default" : strInput + "&enctype=private&pvtkey=" + HttpUtility.UrlEncode(privateKey.Trim());

                    string sDataCenter = string.Empty, strWebPort = string.Empty;

                    // The quota server comes from the server profile. For a private cloud, a local
                    // private cloud swaps in its IP, and a web port, when set, is appended, so
                    // host and 8443 give host:8443.
                    objUtil.ReadServerProfile(AppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVER", userName.Trim(), password, ref strWebServerIP);

                    objUtil.ReadUserProfile(AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sDataCenter);

                    if (!string.IsNullOrEmpty(sDataCenter) && string.Equals(sDataCenter, "PRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                    {
                        string sDataCenterType = string.Empty;

                        objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTERTYPE", ref sDataCenterType);

                        if (!string.IsNullOrEmpty(sDataCenterType) && string.Equals(sDataCenterType, "LOCALPRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                        {
                            objUtil.ReadServerProfile(AppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVERIP", userName.Trim(), password, ref strWebServerIP);
                        }
                        objUtil.ReadServerProfile(AppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WEBPORT", userName.Trim(), password, ref strWebPort);

                        if (!string.IsNullOrEmpty(strWebPort))
                        {
                            strWebServerIP = strWebServerIP + ":" + strWebPort;
                        }
                    }

                    bool IsProxyRequired = GlobalOp.GetProxyStatus();
                    objHttps.ExecutePost(strWebServerIP, "/evs/" + "configureAccount?", strInput, IsProxyRequired, "POST", out strResult, "application/x-www-form-urlencoded", false);

                    string szMessage = string.Empty;
                    // In config mode ConfigInfoParsing needs only message and desc, and a reply
                    // without them is treated as no connection.
                    if (ConfigInfoParsing(strResult, out szMessage, true))
                    {
                        // SUCCESS sets the key type. A private-cloud account then logs in again
                        // and that result decides the outcome, while any other account counts as
                        // done.
                        if (!string.IsNullOrEmpty(szMessage) && szMessage == "SUCCESS")
                        {
                            sConftype = (IsDefaultPvyKeyChecked) ? "DEFAULT" : "PRIVATE";

                            string dataCenter = string.Empty;
                            objUtil.ReadUserProfile(AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref dataCenter);
                            
                            if (!string.IsNullOrEmpty(sDataCenter) && string.Equals(sDataCenter, "PRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                            {
                                string strErrMsg = string.Empty;
                                Authentication objAuth = new Authentication(GlobalOp.sLogPath, GlobalOp.sEXEPath); ;
                                SyncLoginOutData objSyncLoginOutData = new SyncLoginOutData();                               
                                
                                // This login's result becomes bReturn for the events below.
                                bReturn = objAuth.Cont_login(userName.Trim(), password, IsProxyRequired, ref strErrMsg, ref objSyncLoginOutData, "AppLogin", false);

                            }
                            else
                            {
                                bReturn = true;
                            }
                        }
                        else
                        {
                            // Any other message shows the reply's desc, lowercased, and returns
                            // without the completion events.
                            string szMsg = Util.GetAttributeValue("desc=\"", strResult);

                            szMsg = (string.IsNullOrEmpty(szMsg)) ? LocalizationUtility.GetLocalizationString("MSG_ACCT_ALREADY_CONFIGURED") : szMsg.ToLowerInvariant();
                            LoginErrorMessageReceived(szMsg);
                            return;
                        }
                    }
                    else
                    {
                        LoginErrorMessageReceived?.Invoke(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"));
                        return;
                    }
                }
                else
                {
                    bReturn = true;
                }

                // Reached on success or when no confirmation was given. The details are persisted
                // before the events fire, even when the private-cloud login returned false.
                SetUserDetails(userName, password, privateKey, sConftype);

                LoginCompleted?.Invoke(bReturn, userName, password);
                LoginStatusReceived?.Invoke(bReturn, userName, password);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.AuthenticatePrivateKey: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Retrieves value of specified attribute from the XML response.
        /// </summary>
        /// <param name="sXMLResponse">XML response.</param>
        /// <param name="sMessage">Attribute value.</param>
        /// <param name="isConfig">Identifies the response type.</param>
        /// <returns>Returns true if attribute retrieval is successful. Returns false if an error occurs while parsing/
        /// If required specified attribute is empty or not found.</returns>
        private bool ConfigInfoParsing(string sXMLResponse, out string sMessage, bool isConfig)
        {
            try
            {
                sMessage = string.Empty;

                sMessage = IDComponent.Utility.Util.GetAttributeValue("message=\"", sXMLResponse);

                // message and desc are always required. Outside config mode, a SUCCESS reply also
                // needs configstatus, and every reply needs configtype, webserver and appserver.
                if (string.IsNullOrEmpty(sMessage))
                    return false;

                if (string.IsNullOrEmpty(IDComponent.Utility.Util.GetAttributeValue("desc=\"", sXMLResponse)))
                {
                    return false;
                }
                if (sMessage == "SUCCESS" && !isConfig)
                {
                    if (string.IsNullOrEmpty(IDComponent.Utility.Util.GetAttributeValue("configstatus=\"", sXMLResponse)))
                    {
                        return false;
                    }
                }

                if (!isConfig)
                {
                    if (string.IsNullOrEmpty(IDComponent.Utility.Util.GetAttributeValue("configtype=\"", sXMLResponse)))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(IDComponent.Utility.Util.GetAttributeValue("webserver=\"", sXMLResponse)))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(IDComponent.Utility.Util.GetAttributeValue("appserver=\"", sXMLResponse)))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                sMessage = string.Empty;
                objUtil.Write_UITrace("Error in Login.ConfigInfoParsing: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes the value of remember me into ini file.
        /// </summary>
        /// <param name="rememberState">Remember Me flag.</param>
        internal void WriteRememberMeStatus(string rememberState)
        {
            try
            {
                // Remember Me is kept in the shared profile, not in a user folder.
                objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", rememberState);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.WriteRememberMeStatus: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Reads ini file to check whther "Remember Me" is enabled or not.
        /// </summary>
        /// <returns>Reads the value of remember me from ini file and returns the value.</returns>
        internal string ReadRememberMeStatus()
        {
            string readStatus = string.Empty;
            try
            {
                // The result stays empty when the key is missing or the read throws.
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref readStatus);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.ReadRememberMeStatus: " + ex.Message.ToString());
            }
            return readStatus;
        }

        internal string GetUserName()
        {
            string strEmailUsername = string.Empty;
            string strUsername = string.Empty;

            try
            {
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", ref strEmailUsername);

                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUsername);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.GetUserName: " + ex.Message.ToString());
            }

            // The email-form name is preferred and the plain UserName is the fallback;
            // SetUserDetails writes the same value to both.
            return (!string.IsNullOrEmpty(strEmailUsername) ? strEmailUsername : strUsername);
        }

        /// <summary>
        /// Sets the required user details upon a successful login.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="password">Password.</param>
        /// <param name="privateKey">Private key.</param>
        /// <param name="keyType">Key type.</param>
        private void SetUserDetails(string userName, string password, string privateKey, string keyType)
        {
            try
            {
                // Username and PrivateKey are the static CurrentUserData members, so every reader
                // sees this login.
                Username = userName;
                PrivateKey = privateKey;
                DeviceId = objUtil.GetDeviceInfo(userName).DeviceID;

                // The key is saved in three places, each encrypted with EncryptPwd: a file in the
                // user folder, then the encw value under the current-user and machine registry
                // keys. These are the same three places GetPrivateKey reads, in the same order.
                objUtil.WriteFile(AppPath + IBCOMMON + "\\" + userName.Trim(), PVTKEY, IDComponent.Utility.Util.EncryptPwd(privateKey.Trim()), Encoding.Unicode, false);
                WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw", IDComponent.Utility.Util.EncryptPwd(privateKey.Trim()), "String");
                WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw", IDComponent.Utility.Util.EncryptPwd(privateKey.Trim()), "String");
                objUtil.WriteUserServerProfile("KEYSTATUS", "SET", userName.Trim());
                objUtil.WriteUserServerProfile("KEYTYPE", keyType, userName.Trim());

                // The previous UserName must be read before it is overwritten below, because
                // SetSyncSettings compares the new user against it.
                previousUserName = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref previousUserName);

                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", userName);
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", userName);
                // The password is stored encrypted, in a file named after the user.
                objUtil.WriteFile(AppPath + IBCOMMON + "\\" + userName.Trim() + "\\", userName.Trim() + ".txt", IDComponent.Utility.Util.EncryptPwd(password), Encoding.Unicode, false);

                string firstLogin = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "FirstLogin", ref firstLogin);
                // FirstLogin becomes 1 only when it was empty before and 0 otherwise, so the first
                // run writes 1 and the next login writes 0.
                string writeValue = (string.IsNullOrEmpty(firstLogin) && firstLogin != "1") ? "1" : "0";
                objUtil.WriteUserServerProfile("FirstLogin", writeValue, userName.Trim());

                // PostLoginActions runs before SetSyncSettings, which relies on Username and
                // previousUserName set above.
                PostLoginActions(userName, password);

                SetSyncSettings();
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SetUserDetails: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Performs actions after Login.
        /// </summary>
        /// <param name="userName">UserName/ Email text.</param>
        /// <param name="Password">PassWord.</param>
        private void PostLoginActions(string userName, string Password)
        {
            try
            {
                // Clearing the flag lets the next login do the multi-account lookup again.
                skipMultiAccountCheck = false;

                // A database manager is registered for this profile and user.
                ManageDBWrapper.Instance.AddDBManager(IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()), userName);
                
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MultiPC", "1");
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalDBVer", "1");

                // CurrLogin records the logged-in user under both registry hives.
                WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, "CurrLogin", userName.Trim(), "String");
                WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, "CurrLogin", userName.Trim(), "String");                                
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.PostLoginActions: " + ex.Message.ToString());
            }
        }
               
        /// <summary>
        /// Sets/ Resets Sync and its configuration settings.
        /// </summary>
        private void SetSyncSettings()
        {
            // previousUserName is copied first, so the comparison below uses the value
            // SetUserDetails read before its writes.
            string strPreviousUserName = string.Empty;

            try
            {
                strPreviousUserName = previousUserName;

                // Sync setup applies only to one application type.
                if (Client.Utility.UserDetails.IDRIVEAPPLICATION == (int)Client.Utility.IDRIVEAPP.BRIVEDOR)
                {
                    #region key setting
                    if (!string.IsNullOrEmpty(PrivateKey))
                    {
                        // A DEFAULT or DEFAULTACCOUNT key maps to the sync default value; any
                        // other key is stored as the passphrase unchanged.
                        string privateKey = (PrivateKey.Equals("DEFAULT", StringComparison.CurrentCultureIgnoreCase) || PrivateKey.Equals("DEFAULTACCOUNT", StringComparison.CurrentCultureIgnoreCase)) ? Sync.ConfigurationValue.Default.ToString() : PrivateKey;
                        string confPath = Sync.PathEngine.GetSyncConfigFullFilePath(Username);
                        // When PathEngine gives no path, the sync config file under the user
                        // folder is used.
                        if (string.IsNullOrEmpty(confPath))
                        {
                            confPath = AppPath + IBCOMMON + "\\" + Username + "\\" + Util.SyncConfigFile(AppPath);
                        }
                        Sync.UserSettingsReaderWriter.SetConfigurationValue(confPath, Sync.ConfigurationKey.EncryptionPassphrase, privateKey);
                    }
                    #endregion
                    
                    #region check gallery media and disable sync backup
                    string LICENSE = string.Empty;
                    string PLAN = string.Empty;
                    objUtil.ReadUserServerProfile(Username, "LICENSE", ref LICENSE);
                    objUtil.ReadUserServerProfile(Username, "PLAN", ref PLAN);
                    // An account with this licence on an unpaid plan has sync turned off, and the
                    // method returns before the restart and password checks.
                    if (LICENSE.ToLowerInvariant() == "brivedor-photos" && PLAN.ToLowerInvariant() == "unpaid")
                    {
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + Username + "\\", IBWINSERVERINI, "Sync", "HasSyncAccount", "0");
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + Username + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Sync", "RestartSync", "0");
                        return;
                    }
                    #endregion

                    #region enable/disable sync copy flag

                    // A change of user, compared without case, flags a sync restart and tells the
                    // service. For example, an empty previous name and a current user ann count as
                    // a change.
                    if (!string.IsNullOrEmpty(Username) && (string.Compare(strPreviousUserName, Username, true) != 0))
                    {
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Sync", "RestartSync", "1");
                        TCPClientOperations.Instance.SendMessage(new TCPCommand(Commands.SYNC_SERVICE_RESTART, "1"));
                    }                    

                    string strSyncPwdReset = string.Empty;
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + Username + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", ref strSyncPwdReset);
                    // A pending password reset clears the stored sync password, re-enables sync,
                    // and resets the flag so this runs once, then tells the service.
                    if (strSyncPwdReset == "1")
                    {
                        Sync.UserSettingsReaderWriter.SetConfigurationValue(AppPath + IBCOMMON + "\\" + Username + "\\" + Util.SyncConfigFile(AppPath), Sync.ConfigurationKey.SyncPassword, string.Empty);
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + Username + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", "1");
                        objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + Username + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", "0");
                        TCPClientOperations.Instance.SendMessage(new TCPCommand(Commands.DISABLE_SYNC_COPY, "0"));
                    }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SetSyncSettings: " + ex.Message.ToString());
            }
        }
    }
}
