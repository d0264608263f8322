/*
 * Runs the desktop sign-in. It checks the typed credentials, then takes one of two paths. The SSO
 * path opens a browser token URL and polls it for a secret. The password path first looks up
 * whether an email maps to several accounts. Either path then authenticates with the server and
 * resolves the encryption key, and every outcome reaches callers only through the events, never
 * through return values. Fields carry state between calls: the SSO URL and poll response, the
 * multi-account skip flag, and the prior username. AuthenticatePrivateKey is the second entry
 * point, used after LoginPrivateKeyRequired asks the UI for a key.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.TCP;
using Client.Utility;
using System.Web;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Utility;
using IDComponent.TCP;
using Sync;
using IDComponent.LDB;
using System.Collections.ObjectModel;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// Each instance keeps login state in fields shared by the steps and by the SSO timer callback.
    /// Two logins running at once on one instance would overwrite each other's strServer and
    /// outResponse.
    /// </summary>
    class Login
    {      

        #region Delegates For Login Callback
        /// <summary>
        /// For an SSO login, the password argument carries the SSO secret returned by the polling
        /// step, because that secret is what DoServerValidation sends to the server.
        /// </summary>
        public delegate void LoginCompletedHandler(bool loginStatus, string userName, string passWord);
        public delegate void LoginErrorHandler(string errorMessage);
        /// <summary>
        /// The list holds the usernames the server marked active, with the ":Active" suffix
        /// removed. The string is a fixed notice text.
        /// </summary>
        public delegate void MultiUserAccountHandler(ObservableCollection<string> multiUserList, string notification);
        public delegate void LoginStatusHandler(bool loginStatus, string userName, string passWord);
        /// <summary>
        /// (true) means no key is configured yet. (false) means the account uses a private key but
        /// none is stored locally. (false, true) means the sub-account encryption flag is set and
        /// the key must be confirmed.
        /// </summary>
        public delegate void LoginPrivateKeyHandler(bool IsNewPrivateKeyRequired, bool IsPrivateKeyConfRequired = false);
        #endregion

        #region Class Objects and Variables

        /// <summary>
        /// Created in InitializeLogin. Its log and exe paths are reused for every HttpConnect and
        /// Authentication object built later.
        /// </summary>
        Client.Utility.GlobalOperation GlobalOp = null;
        /// <summary>
        /// Shared connection, used only for the multi-account lookup.
        /// ConnectServerForMultiUserAccount changes its IsAutoLogin flag before each use.
        /// </summary>
        IDComponent.Connect.HttpConnect objHttps = null;
        /// <summary>
        /// Reads and writes profile files, registry-backed files and the UI trace. Every catch
        /// block logs through it, so it must be set before any other method runs.
        /// </summary>
        IDComponent.Utility.Util objUtil = null;

        public event LoginCompletedHandler LoginCompleted;
        public event LoginErrorHandler LoginErrorMessageReceived;
        public event MultiUserAccountHandler MultiUserAccountsReceived;
        public event LoginStatusHandler LoginStatusReceived;
        public event LoginPrivateKeyHandler LoginPrivateKeyRequired;

        /// <summary>
        /// Copied once at construction. Most later code reads CurrentUserData.AppPath directly
        /// rather than this copy.
        /// </summary>
        string AppPath = string.Empty;
        string ExePath = string.Empty;
        string ProfileName = string.Empty;

        /// <summary>
        /// The names in this group come from ClientConstants. Paths are built by plain
        /// concatenation, as in AppPath + "IBCOMMON\\" + userName + "\\", so the base paths are
        /// used as already ending in a separator.
        /// </summary>
        string IBWINSERVERINI = string.Empty;
        string IBWINIDRIVEINI = string.Empty;
        string ELMERAIDRIVE = string.Empty;
        string IBCOMMON = string.Empty;
        string PVTKEY = string.Empty;
        string IDREGPATH = string.Empty;
        /// <summary>
        /// Set just before SSO polling starts. CheckStatus measures its two-minute cutoff from this
        /// moment.
        /// </summary>
        DateTime currentTime;
        /// <summary>
        /// Written by CheckStatus on a timer thread and read by CheckSSOAccount after the wait
        /// ends. Each poll overwrites it, so only the last response survives.
        /// </summary>
        string outResponse = string.Empty;
        /// <summary>
        /// Holds the SSO request host first, then the token_url from the first response.
        /// CheckStatus polls whatever value it holds.
        /// </summary>
        string strServer = string.Empty;
        /// <summary>
        /// Set to true after the multi-account list is raised, so the retry with the chosen
        /// username goes straight to server validation. PostLoginActions clears it after a
        /// successful login.
        /// </summary>
        private bool skipMultiAccountCheck = false;
        /// <summary>
        /// Holds the username stored in the profile before SetUserDetails overwrites it.
        /// SetSyncSettings compares it with the new user to detect a switch.
        /// </summary>
        private string previousUserName = string.Empty;

        #endregion
        
        #region Constructor

        //Initializes login class
        internal Login()
        {
            // Construction reads CurrentUserData paths, so those must be filled in before a Login
            // is created.
            InitializeLogin();
        }

        private void InitializeLogin()
        {
            AppPath = CurrentUserData.AppPath;
            ExePath = CurrentUserData.ExePath;
            ProfileName = CurrentUserData.ProfileName;
            GlobalOp = new GlobalOperation();
            // GlobalOp must be built on the line before, because this connection takes its log and
            // exe paths.
            objHttps = new IDComponent.Connect.HttpConnect(GlobalOp.sLogPath, GlobalOp.sEXEPath);
            IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            PVTKEY = ClientConstants.PVTKEY;
            IDREGPATH = ClientConstants.IDREGPATH;
            objUtil = new IDComponent.Utility.Util(AppPath, ExePath, ProfileName);
        }
        #endregion

        #region Public Methods

        public void AutoLogin(bool IsRememberMeChecked, string userName, string password)
        {
            try
            {
                // A null userName throws at Trim; the catch below logs it. The password is checked
                // without trimming, so a password of only spaces still triggers a login.
                if (IsRememberMeChecked && !string.IsNullOrEmpty(userName.Trim()) && !string.IsNullOrEmpty(password))
                {
                    // Auto-login always uses the password path, never SSO.
                    LoginNow(false, userName, password);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.AutoLogin: " + ex.Message.ToString());
            }
        }

        //Actual Login starts
        public void LoginNow(bool isSSO, string uname, string pwd)
        {
            // LoginNow returns nothing. Validation errors, account lists, key prompts and
            // completion all come back through the events.
            try
            {
                // validate credentials
                if (BasicCredentialValidation(uname, pwd, isSSO))
                {
                    // SSO needs only the username. The pwd argument is ignored on that path.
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
        /// To validate user credentials
        /// NormalLoginAuthentication & SSOAuthentication
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="isSSO"></param>
        /// <returns></returns>
        private bool BasicCredentialValidation(string userName, string password, bool isSSO)
        {
            // A non-empty message means validation failed. The message is raised once through
            // LoginErrorMessageReceived after the try block.
            string errorMsg = string.Empty;
            try
            {
                if (isSSO)
                {
                    // IsNullOrEmpty does not trim, so a username of only spaces passes validation
                    // here.
                    if (string.IsNullOrEmpty(userName))
                    {
                        errorMsg = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_ENTER_UNAME_EMAIL"), Util.ProductName, ResourceDictionary.Resources.GetResource("Server"));
                    }
                }
                else
                {
                    //Handle invalid credential errors
                    if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
                        errorMsg = "Username/ Email address and Password can not be empty.";
                    else if (string.IsNullOrEmpty(userName))
                        errorMsg = "Username / Email address can not be empty.";
                    else if (string.IsNullOrEmpty(password))
                        errorMsg = "Password can not be empty.";
                }
            }
            catch (Exception ex)
            {
                // If building the message throws, the exception text becomes the error, so
                // validation fails instead of letting the login continue.
                errorMsg = ex.Message;
                objUtil.Write_UITrace("Error in Login.BasicCredentialValidation: " + ex.Message.ToString());
            }
            if (!string.IsNullOrEmpty(errorMsg))
            {
                // authentication errors returned          
                if (this.LoginErrorMessageReceived != null)
                {
                    this.LoginErrorMessageReceived(errorMsg);
                }
                // Without a subscriber the failure is silent: false is returned and nothing
                // reaches the UI.
                return false;
            }
            //Authentication 
            return true;
        }

        /// <summary>
        /// To handle SSO Authentication
        /// </summary>
        /// <param name="userName"></param>
        private void SSOAuthentication(string userName)
        {
            try
            {
                //Insert check if mailid has SSO account's
                string outToken = string.Empty;
                // Both conditions must hold. CheckSSOAccount returns true only after it has put a
                // non-empty secret into outToken.
                if (CheckSSOAccount(userName, ref outToken) && !string.IsNullOrEmpty(outToken))
                {
                    // Marks the profile with ISSSOACCOUNT=1. Later password logins for this user
                    // read the flag and skip the multi-account lookup.
                    objUtil.WriteUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", "1");
                    objUtil.Write_UITrace("SSOAuthentication - updated as SSO account type");
                    // The SSO secret takes the place of the password for server authentication.
                    DoServerValidation(userName, outToken);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SSOAuthentication: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To hanlde Normal Login Authentication
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        private void NormalLoginAuthentication(string userName, string password)
        {
            try
            {
                string outIsSSO = string.Empty;
                bool IsMultiCheckSuccess = false;
                // Reads the SSO flag that SSOAuthentication writes. Any value other than "1",
                // including empty, is treated as a non-SSO account.
                objUtil.ReadUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", ref outIsSSO);
                // The lookup runs only for non-SSO accounts that were not just offered a
                // multi-account choice. After the user picks from the list, the flag is true and
                // this step is skipped.
                if (outIsSSO != "1" && !skipMultiAccountCheck)
                {
                    IsMultiCheckSuccess = ConnectServerForMultiUserAccount(userName);
                }
                else
                {
                    IsMultiCheckSuccess = true;
                }
                // if account exist proceed for server validation
                if (IsMultiCheckSuccess)
                {
                    // When the multi-account check returns false, nothing happens here, because it
                    // has already raised an error or the account list.
                    DoServerValidation(userName, password);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.NormalLoginAuthentication: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To check SSO account
        /// </summary>
        /// <param name="username"></param>
        /// <param name="ssoPwd"></param>
        /// <returns></returns>
        private bool CheckSSOAccount(string username, ref string ssoPwd)
        {
            try
            {
                string sPostData = string.Empty;
                string strResponse = string.Empty, sHost = string.Empty, strRes = string.Empty, requestUrl = string.Empty;
                bool bProxyStatus = false;

                // Uses its own connection with an empty log path instead of the shared objHttps.
                IDComponent.Connect.HttpConnect ssoHttpConnect = new IDComponent.Connect.HttpConnect(string.Empty, CurrentUserData.AppPath);

                // http request
                strServer = "www.brivedor.example";
                // The query has three parts: the trimmed, URL-encoded username; an auth value made
                // by passing that username through Encrypt128 with fixed key and IV strings and
                // URL-encoding the base64 result; and from=desktop.
                sPostData = "/sso/token?username=" + HttpUtility.UrlEncode(username.Trim()) +
                            "&auth=" + HttpUtility.UrlEncode(this.Encrypt128(username.Trim(), "SSO-KEY-16-CHARS", "SSO-IV--16-CHARS")) +
                            "&from=desktop";

                // Sent as a GET. On failure, any body returned is parsed for a "message" so the
                // server's reason reaches the UI before false is returned.
                if (!ssoHttpConnect.ExecutePost(strServer, sPostData, string.Empty, bProxyStatus, "GET", out strResponse, "application/x-www-form-urlencoded"))
                {
                    if (!string.IsNullOrEmpty(strResponse))
                    {
                        CheckForError(strResponse);
                    }
                    objUtil.Write_UITrace("[result1] : Empty or Error");
                    return false;
                }

                // Removes leading and trailing CR and LF characters so the JSON lookup sees a
                // clean body.
                strResponse = strResponse.Trim(new char[] { '\n', '\r' });
                // Replaces the shared strServer with result.token_url, which CheckStatus will
                // poll. An empty value means the server gave no token URL.
                strServer = Util.GetJsonAttribValue("result", "token_url", strResponse);
                if (!string.IsNullOrEmpty(strServer))
                {
                    // The URL is logged only in encrypted form.
                    objUtil.Write_UITrace("[result1] : " + Util.EncryptContent(strServer));
                    Util.OpenServerUrl(strServer);
                    // Gives the opened URL three seconds before polling starts.
                    Thread.Sleep(3000);// give some time

                    // Starts the timeout window that CheckStatus measures against.
                    currentTime = DateTime.Now;

                    AutoResetEvent autoResetEvent = new AutoResetEvent(false);
                    // The timer fires CheckStatus at once (due time 0) and then every 5000 ms on a
                    // thread-pool thread. The AutoResetEvent is passed as the callback state.
                    Timer timer = new Timer(new TimerCallback(CheckStatus), autoResetEvent, 0, 5000);

                    // Blocks until CheckStatus sets the event. That happens on a non-zero
                    // error_code, on a response containing "secret", or once two minutes have
                    // passed. Example: polling starts at 10:00:00 and no secret arrives; ticks run
                    // at 0, 5, 10… seconds, and the first tick at or after 10:02:00 releases the
                    // wait.
                    autoResetEvent.WaitOne();
                    // Disposing stops further ticks but does not wait for a callback already
                    // running. The 1.5 s pause below leaves time for such a callback to finish
                    // writing outResponse.
                    timer.Dispose();

                    Thread.Sleep(1500); // give some time
                    if (!string.IsNullOrEmpty(outResponse))
                    {
                        // result.secret from the last poll becomes the SSO password for server
                        // validation.
                        ssoPwd = Util.GetJsonAttribValue("result", "secret", outResponse);
                        if (string.IsNullOrEmpty(ssoPwd))
                        {
                            // A response with no secret (an error_code reply or a timeout with a
                            // body) is parsed for a message before returning false.
                            CheckForError(outResponse);
                            return false;
                        }
                        else
                        {
                            objUtil.Write_UITrace("[pass] : Received");
                            return true;
                        }

                    }
                    else
                    {
                        // An empty final response logs a trace and falls through to return false
                        // without raising any error event.
                        objUtil.Write_UITrace("[pass] : Response empty");
                    }
                }
                else
                {
                    // The first response had no token_url, so its own message is surfaced as the
                    // error.
                    CheckForError(strResponse);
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
        /// To encrypt SSO password
        /// </summary>
        /// <param name="Plaintext"></param>
        /// <param name="Password"></param>
        /// <param name="Iv"></param>
        /// <returns></returns>
        public string Encrypt128(string Plaintext, string Password, string Iv)
        {
            // Passes the UTF-8 bytes of Password and Iv to SimpleAes, encrypts Plaintext, and
            // base64-encodes the bytes that Encrypt returns.
            return Convert.ToBase64String(new SimpleAes(Encoding.UTF8.GetBytes(Password), Encoding.UTF8.GetBytes(Iv)).Encrypt(Plaintext));
        }

        /// <summary>
        /// To handle SSO error'ness
        /// </summary>
        /// <param name="strOut"></param>
        private void CheckForError(string strOut)
        {
            try
            {
                // Reads the top-level "message" attribute. A response without one raises nothing.
                string errorMessage = Util.GetJsonAttribValue("message", strOut);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    this.LoginErrorMessageReceived(errorMessage);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckForError: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To get sso response status
        /// </summary>
        /// <param name="stateInfo"></param>
        public void CheckStatus(Object stateInfo)
        {
            try
            {
                // Runs on a timer thread, and the state argument is always the AutoResetEvent
                // created in CheckSSOAccount.
                var autoEvent = (AutoResetEvent)stateInfo;
                IDComponent.Connect.HttpConnect httpconnect = new IDComponent.Connect.HttpConnect(string.Empty, CurrentUserData.AppPath);
                // Strips the scheme from the shared URL before the request. After the first tick
                // there is nothing left to remove.
                strServer = strServer.Replace("https://", string.Empty);
                // An empty-body POST. Its response overwrites the shared outResponse each tick,
                // and the Boolean result is ignored.
                httpconnect.ExecutePost(strServer, string.Empty, string.Empty, false, "POST", out outResponse, "application/x-www-form-urlencoded");
                // A non-zero error_code ends the wait early. outResponse then holds the error
                // reply, which CheckSSOAccount parses because it carries no secret.
                if (CheckErrorCode400(outResponse))
                {
                    autoEvent.Set();
                }
                if (!string.IsNullOrEmpty(outResponse))
                {
                    // Matches "secret" anywhere in the lowercased raw text, without parsing JSON.
                    // CheckSSOAccount then extracts the real value.
                    if (outResponse.ToLowerInvariant().Contains("secret"))
                    {
                        autoEvent.Set();
                    }
                }

                // The cutoff is two minutes after currentTime. The check runs only when a tick
                // gets this far without throwing.
                DateTime afterFiveMinutes = currentTime.AddMinutes(2);
                if (DateTime.Now >= afterFiveMinutes)
                {
                    autoEvent.Set();
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckStatus: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To check SSO error code
        /// </summary>
        /// <param name="outResponse"></param>
        /// <returns></returns>
        private bool CheckErrorCode400(string outResponse)
        {
            // Returns true only when error_code is present and is not "0". Example: "0" gives
            // false, "400" gives true, and a missing attribute gives false.
            bool bSuccess = false;
            try
            {
                string strErrorCode = string.Empty;
                strErrorCode = Util.GetJsonAttribValue("error_code", outResponse);
                if (!string.IsNullOrEmpty(strErrorCode))
                {
                    if (strErrorCode != "0")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.CheckErrorCode400: " + ex.Message.ToString());
            }
            return bSuccess;
        }

        /// <summary>
        /// To handle server validation
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        private void DoServerValidation(string userName, string password)
        {
            try
            {
                string result = string.Empty;
                // Builds a fresh Authentication object with the global log and exe paths.
                Authentication auth = new Authentication(GlobalOp.sLogPath, GlobalOp.sEXEPath);
                SyncLoginOutData output = new SyncLoginOutData();
                bool bProxySettings = GlobalOp.GetProxyStatus();
                // Only the Boolean result is used. The result string and the output data are
                // discarded.
                bool bSucceeded = auth.Cont_login(userName, password, bProxySettings, ref result, ref output, "AppLogin");
                if (bSucceeded)
                {
                    // A server login success leads to the key check. LoginCompleted is raised
                    // later, and only once the key is resolved.
                    AssignPrivateKey(userName, password, bSucceeded);// checks for private key set or not
                }
                else
                {
                    // A server login failure leads to building an explanation from the stored
                    // account status.
                    ValidateUserDetails(userName, password, bSucceeded);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.DoServerValidation: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To validate server side user detail
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <param name="loginState"></param>
        private void ValidateUserDetails(string userName, string pwd, bool loginState)
        {
            try
            {
                string accountStatus = string.Empty;
                string blockStatus = string.Empty;
                string errorMessage = string.Empty;
                // Both values come from the user's profile under sLogPath. An empty status matches
                // none of the codes below.
                objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCSTATUS", ref accountStatus);
                objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCBLOCKED", ref blockStatus);

                // The checks run in priority order: cancelled, expired, maintenance, blocked
                // sub-account, then the app-specific older-account check. Only the first match
                // sets the message key.
                if (accountStatus == "C")//user account is cancelled
                    errorMessage = "MSG_UNABLE_CON_ACCT_CANCEL";
                else if (accountStatus == "E")//user account is expired
                    errorMessage = "MSG_UNABLE_CON_ACCT_EXPIRE";
                else if (accountStatus == "M")//user account is under maintenance
                    errorMessage = "MSG_UNABLE_CON_ACCT_UNDER_MAINT";
                else if (blockStatus.ToLowerInvariant() == "y")//sub account is blocked
                    errorMessage = "MSG_UNABLE_CON_SUB_ACCT_BLOCKED";
                else if (UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.BackupWin || UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.ExploreWin) //Only for Backup and Explore
                {
                    // Reuses accountStatus for the OLDIDRIVEUSER value, read from the shared
                    // profile file rather than the user's folder.
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "OLDIDRIVEUSER", ref accountStatus);
                    if (accountStatus == "1")
                        errorMessage = "MSG_ACCT_CREATED_PRIOR_DOWNLOAD";
                    else if (accountStatus == "2")
                        errorMessage = "MSG_ACCT_CREATED_PRIOR";
                    else if (accountStatus == "3")
                        errorMessage = "MSG_ACCT_CREATED_PRIOR_DOWNLOAD_IDMAC";
                    else
                    {
                        // A Backup or Explore login whose account matched none of the known states
                        // reports the failure through LoginCompleted instead of an error popup.
                        // loginState is false here.
                        if (LoginCompleted != null)
                        {
                            this.LoginCompleted(loginState, userName, pwd);
                        }
                        return;
                    }
                }

                //Login siliently and update respective error message as popup
                // will be staying in the current page itself
                if (LoginErrorMessageReceived != null)
                {
                    // The stored value is a message key. It is localized first, then Util.GetMsg
                    // combines it with the username.
                    this.LoginErrorMessageReceived(Util.GetMsg(LocalizationUtility.GetLocalizedMessage(errorMessage), userName));
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.ValidateUserDetails: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To connect to server to check multi account
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private bool ConnectServerForMultiUserAccount(string userName)
        {
            try
            {
                // Connect server only if mailid is passed
                // Handling login with username case
                if (userName.Contains("@"))
                {
                    string strMailUserName = string.Empty;
                    bool bProxyStatus = GlobalOp.GetProxyStatus();
                    // Changes a flag on the shared connection before the request, so any later use
                    // of objHttps also sees IsAutoLogin as false.
                    objHttps.IsAutoLogin = false;
                    // The host, path and parameter prefix come from resources, with the encoded
                    // email appended to the parameter. The Boolean result is ignored, and only the
                    // response text is examined.
                    objHttps.ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"),
                            ResourceDictionary.Resources.GetResource("CGIPath"),
                            ResourceDictionary.Resources.GetResource("CGIParam") + HttpUtility.UrlEncode(userName.Trim()),
                            bProxyStatus, "POST", out strMailUserName, "application/x-www-form-urlencoded");

                    return CheckForMultiUsers(userName, strMailUserName);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.ConnectServerForMultiUserAccount: " + ex.Message.ToString());
            }
            // Reached for plain usernames and after exceptions, so a failed lookup never blocks
            // the login.
            return true;
        }

        /// <summary>
        /// To check for multiple user account
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="strMailUserName"></param>
        /// <returns></returns>
        private bool CheckForMultiUsers(string userName, string strMailUserName)
        {
            string strMessage = string.Empty;
            try
            {
                // True means go on to server validation. An empty reply or a send failure means
                // the lookup was unavailable, and the login continues.
                if (string.IsNullOrEmpty(strMailUserName))
                {
                    return true;
                }
                if (strMailUserName.ToLower().Contains("sendfailure"))
                {
                    return true;
                }
                // This check runs before the CR/LF cleanup, so it sees the raw reply.
                if (strMailUserName.ToLower().Contains("invalid characters in email"))
                {
                    if (LoginErrorMessageReceived != null)
                    {
                        this.LoginErrorMessageReceived("Email address contains invalid characters.");
                    }
                    return false;
                }
                // Removes every CR and LF, not only those at the ends, and trims the result before
                // the prefix checks below.
                strMailUserName = strMailUserName.Replace("\n", "").Trim();
                strMailUserName = strMailUserName.Replace("\r", "").Trim();
                if (strMailUserName.ToLower().StartsWith("an unknown error occurred"))
                {
                    if (this.LoginErrorMessageReceived != null)
                    {
                        this.LoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"));
                    }
                    return false;
                }
                // Error replies: "not found" gets a fixed no-account message, and "too many rows"
                // or any other "error: " gets the localized multiple-accounts message. All three
                // end in the error raise after the try block.
                if (strMailUserName.ToLower().StartsWith("error: ") ||
                    strMailUserName.Trim().ToLower().Contains("not found") ||
                    strMailUserName.Trim().ToLower().Contains("too many rows"))
                {
                    if (strMailUserName.Trim().ToLower().Contains("not found"))
                    {
                        strMailUserName = string.Empty;
                        strMessage = "Unable to connect to the server. Ensure that you have an account associated with this email address/username.";
                    }
                    else if (strMailUserName.Trim().ToLower().Contains("too many rows"))
                    {
                        strMailUserName = string.Empty;
                        strMessage = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                    else
                    {
                        strMessage = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                }
                else if (
                    (!string.IsNullOrEmpty(strMailUserName)
                        && strMailUserName.ToLower().StartsWith("success:")
                        && (UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.SyncWin || UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.MAPIWin))
                    || (!string.IsNullOrEmpty(strMailUserName) && (UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.BackupWin || UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.ExploreWin)))
                {
                    // The replace is case-sensitive, so only the exact "Success:" prefix is
                    // removed.
                    strMailUserName = strMailUserName.Replace("Success:", "");
                    strMailUserName = strMailUserName.Trim();
                    char[] delimiterChars = { '\r', '\n', ' ' };
                    // Splits on CR, LF and space, dropping empty pieces.
                    List<string> uNameList = strMailUserName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (uNameList.Count > 1 && !strMailUserName.ToLower().Contains("invalid characters in email"))
                    {
                        // Several entries are filtered to those containing "active" in any case.
                        // The ":Active" removal that follows is case-sensitive. Example:
                        // "u1:Active u2:Cancel" gives ["u1:Active", "u2:Cancel"], then
                        // ["u1:Active"], then ["u1"].
                        uNameList = uNameList.Where(x => x.ToLowerInvariant().Contains("active")).ToList();
                        if (uNameList.Any())
                        {
                            uNameList = uNameList.Select(x => x.Replace(":Active", "")).ToList();

                            var multiUserList = new ObservableCollection<string>();
                            foreach (var uname in uNameList)
                            {
                                multiUserList.Add(uname);
                            }

                            if (MultiUserAccountsReceived != null)
                            {
                                MultiUserAccountsReceived(multiUserList, "There are many accounts associated with this mail id");
                            }
                            // Login stops here until the user picks an account. The next LoginNow
                            // call then bypasses this lookup.
                            skipMultiAccountCheck = true;
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when there is one entry, or several with none active. When
                        // several remain but none is active, no message is set and the method
                        // returns true.
                        if (strMailUserName.ToLower().Contains(":active"))
                        {
                            // Assigns only the local parameter, so the caller keeps using the name
                            // the user typed.
                            userName = strMailUserName.ToLower().Replace(":active", "");
                        }

                        else if (strMailUserName.ToLower().Contains(":cancel"))
                        {
                            // A cancelled single account gets the localized cancellation message,
                            // formatted with the name minus ":cancel".
                            strMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_CANCEL"), strMailUserName.ToLower().Replace(":cancel", ""));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception becomes the error message, so the login stops with that text.
                strMessage = ex.Message;
                objUtil.Write_UITrace("Error in Login.CheckForMultiUsers: " + ex.Message.ToString());
            }
            if (!string.IsNullOrEmpty(strMessage))
            {
                if (LoginErrorMessageReceived != null)
                {
                    this.LoginErrorMessageReceived(strMessage);
                }
                // The error is raised here once, after the try block, for every path that set
                // strMessage.
                return false;
            }
            return true;
        }

        /// <summary>
        /// To assign private combir key
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="loginState"></param>
        private void AssignPrivateKey(string userName, string password, bool loginState)
        {
            string privateKeyType = string.Empty;
            string Keystatus = string.Empty;
            string privateKey = string.Empty;
            try
            {
                // KEYSTATUS and KEYTYPE are compared trimmed and case-insensitively, so "Set" and
                // " set " both match.
                objUtil.ReadUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYSTATUS", ref Keystatus);
                if (!string.IsNullOrEmpty(Keystatus) && Keystatus.Trim().ToLower() == "set")
                {
                    objUtil.ReadUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYTYPE", ref privateKeyType);
                    if (privateKeyType.Trim().ToLower() == "private")
                    {
                        // Looks up a stored key in the PVTKEY file first, then in the registry.
                        // Empty means the user must enter the key.
                        privateKey = GetPrivateKey(userName);
                        if (string.IsNullOrEmpty(privateKey))
                        {
                            if (this.LoginPrivateKeyRequired != null)
                            {
                                this.LoginPrivateKeyRequired(false);
                            }
                        }
                        else
                        {
                            // SetUserDetails runs before the events so that CurrentUserData,
                            // profiles and sync settings are already updated when the handlers
                            // run.
                            SetUserDetails(userName, password, privateKey, privateKeyType);

                            if (LoginCompleted != null)
                            {
                                this.LoginCompleted(loginState, userName, password);
                            }

                            if (this.LoginStatusReceived != null)
                            {
                                this.LoginStatusReceived(loginState, userName, password);
                            }
                        }
                    }
                    else if (privateKeyType.Trim().ToLower() == "default")
                    {
                        // Default-encryption accounts store the fixed marker DEFAULTACCOUNT as
                        // their key. SetSyncSettings maps that marker to the default encryption
                        // type.
                        privateKey = "DEFAULTACCOUNT";
                        SetUserDetails(userName, password, privateKey, privateKeyType);

                        if (LoginCompleted != null)
                        {
                            this.LoginCompleted(loginState, userName, password);
                        }

                        if (this.LoginStatusReceived != null)
                        {
                            this.LoginStatusReceived(loginState, userName, password);
                        }
                    }
                }
                else if (Keystatus.Trim().ToLower() == "not set".ToLower())
                {
                    string sEncFlag = string.Empty;
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC_ENC_FLAG", ref sEncFlag);
                    // Sub-accounts with the encryption flag "y" have a key configured elsewhere,
                    // so the UI is asked to confirm it rather than create one.
                    if (sEncFlag.ToLower() == "y")
                    {
                        if (this.LoginPrivateKeyRequired != null)
                        {
                            this.LoginPrivateKeyRequired(false, true);
                        }
                    }
                    else
                    {
                        if (this.LoginPrivateKeyRequired != null)
                        {
                            this.LoginPrivateKeyRequired(true);
                        }
                    }
                }
                else
                {
                    // Any other status, including empty, is treated as needing a new key.
                    if (this.LoginPrivateKeyRequired != null)
                    {
                        this.LoginPrivateKeyRequired(true);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.AssignPrivateKey: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To read private key from file/registry
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public string GetPrivateKey(string userName)
        {
            string privateKey = string.Empty;
            try
            {
                // The existence check uses sLogPath while the read uses CurrentUserData.AppPath.
                // Both point at the per-user PVTKEY file.
                if (System.IO.File.Exists(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\" + PVTKEY))
                {
                    this.objUtil.Read_File(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", PVTKEY, ref privateKey);
                    privateKey = Util.DecryptPwd(privateKey);
                }
                else
                {
                    System.Object regKey = null;
                    // The fallback reads the value named username + "encw", first from
                    // HKEY_CURRENT_USER, then from HKEY_LOCAL_MACHINE. SetUserDetails writes the
                    // same value to both.
                    regKey = Util.ReadFromRegistry("HKEY_CURRENT_USER", @"Software\" + IDREGPATH, userName.Trim() + "encw");
                    if (regKey == null)
                    {
                        regKey = Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", @"SOFTWARE\" + IDREGPATH, userName.Trim() + "encw");
                    }
                    if (regKey != null)
                    {
                        privateKey = regKey.ToString();
                        privateKey = Util.DecryptPwd(privateKey);
                        regKey = null;//clearing the key after use
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.GetPrivateKey: " + ex.Message.ToString());
            }
            // Empty when neither the file nor the registry holds a value, or when reading throws.
            return privateKey;
        }

        /// <summary>
        /// To authenticate private combinations
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="privateKey"></param>
        /// <param name="confrimPrivateKey"></param>
        /// <param name="IsDefaultPvyKeyChecked"></param>
        internal void AuthenticatePrivateKey(string userName, string password, string privateKey, string confrimPrivateKey = null, bool IsDefaultPvyKeyChecked = false)
        {
            try
            {
                bool bAuthStatus = false;
                string pvtKeyType = string.Empty;
                HttpConnect objHttpConnect = new HttpConnect(GlobalOp.sLogPath, GlobalOp.sEXEPath);

                // An empty confirmation skips the server call entirely. bAuthStatus becomes true
                // and pvtKeyType stays empty.
                if (!string.IsNullOrEmpty(confrimPrivateKey))
                {
                    var configureAccountData = "uid=" + HttpUtility.UrlEncode(userName.Trim()) + "&pwd=" + HttpUtility.UrlEncode(password);
                    // A default key sends only enctype=default. A private key sends
                    // enctype=private plus the trimmed, URL-encoded key.
                    configureAccountData = IsDefaultPvyKeyChecked ? configureAccountData + "&enctype=default" : configureAccountData +
                        "&enctype=private&pvtkey=" + HttpUtility.UrlEncode(privateKey.Trim());

                    string sHost = string.Empty, sDataCenter = string.Empty, sWebPort = string.Empty, sConfigOutput = string.Empty;

                    // QUOTASERVER gives the host. Private-cloud accounts may replace it with
                    // QUOTASERVERIP and add a port.
                    objUtil.ReadServerProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVER", userName.Trim(), password, ref sHost);
                    objUtil.ReadUserProfile(CurrentUserData.AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sDataCenter);

                    if (!string.IsNullOrEmpty(sDataCenter) && sDataCenter.ToUpper() == "PRIVATECLOUD")
                    {
                        //Check for LOCALPRIVATECLOUD
                        string sDataCenterType = string.Empty;
                        objUtil.ReadUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTERTYPE", ref sDataCenterType);
                        if (!string.IsNullOrEmpty(sDataCenterType) && sDataCenterType.ToUpper() == "LOCALPRIVATECLOUD")
                        {
                            objUtil.ReadServerProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVERIP", userName.Trim(), password, ref sHost);

                        }
                        objUtil.ReadServerProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WEBPORT", userName.Trim(), password, ref sWebPort);
                        if (!string.IsNullOrEmpty(sWebPort))
                        {
                            // Example: host "h" with WEBPORT "8080" gives "h:8080". Without a
                            // WEBPORT the host is used unchanged.
                            sHost = sHost + ":" + sWebPort;
                        }
                    }

                    bool bProxyStatus = GlobalOp.GetProxyStatus();
                    // The reply is read only through its text attributes. The Boolean result is
                    // ignored.
                    objHttpConnect.ExecutePost(sHost, "/evs/configureAccount?", configureAccountData, bProxyStatus, "POST", out sConfigOutput, "application/x-www-form-urlencoded");

                    var sStatus = string.Empty;
                    // With bConfig true, a reply counts as well-formed when it has message and
                    // desc attributes. Success is then judged from sStatus.
                    if (ConfigInfoParsing(sConfigOutput, out sStatus, true))
                    {
                        if (!string.IsNullOrEmpty(sStatus) && sStatus == "SUCCESS")
                        {
                            // Stored later as KEYTYPE, so AssignPrivateKey's case-insensitive
                            // check picks it up on the next login.
                            pvtKeyType = IsDefaultPvyKeyChecked ? "DEFAULT" : "PRIVATE";
                            
                            string sDataCenter1 = string.Empty;
                            objUtil.ReadUserProfile(CurrentUserData.AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sDataCenter1);
                            if (!string.IsNullOrEmpty(sDataCenter) && sDataCenter.ToUpper() == "PRIVATECLOUD")
                            {
                                IDComponent.Connect.Authentication objAuth = new IDComponent.Connect.Authentication(GlobalOp.sLogPath, GlobalOp.sEXEPath);
                                var result = string.Empty;
                                var output = new SyncLoginOutData();
                                // Private-cloud accounts must pass Cont_login again after
                                // configuration, and its result becomes the status carried by the
                                // events.
                                bAuthStatus = objAuth.Cont_login(userName.Trim(), password, bProxyStatus, ref result, ref output, "AppLogin");
                                //private cloud should need authentication
                            }
                            else
                            {
                                bAuthStatus = true;
                            }
                        }
                        else
                        {
                            string errorDescription = Util.GetAttributeValue("desc=\"", sConfigOutput);
                            // The server's desc, lowercased, is shown when present; otherwise the
                            // localized already-configured message is used. Either way the login
                            // ends without LoginCompleted.
                            errorDescription = string.IsNullOrEmpty(errorDescription) ? LocalizationUtility.GetLocalizationString("MSG_ACCT_ALREADY_CONFIGURED") : errorDescription.ToLowerInvariant();
                            LoginErrorMessageReceived(errorDescription);
                            return;
                        }
                    }
                    else
                    {
                        if (LoginErrorMessageReceived != null)
                        {
                            // A reply without message and desc is reported as a connection
                            // problem.
                            LoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"));
                        }
                        return;
                    }
                }
                else
                {
                    bAuthStatus = true;
                }

                // Details are saved even when bAuthStatus is false. The events carry that status
                // so the handlers decide what to do.
                SetUserDetails(userName, password, privateKey, pvtKeyType);

                //Proceed with Login
                if (LoginCompleted != null)
                {
                    this.LoginCompleted(bAuthStatus, userName, password);
                }

                if (this.LoginStatusReceived != null)
                {
                    this.LoginStatusReceived(bAuthStatus, userName, password);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.AuthenticatePrivateKey: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To handle config info parsing
        /// </summary>
        /// <param name="sXMLResponse"></param>
        /// <param name="sMessage"></param>
        /// <param name="bConfig"></param>
        /// <returns></returns>
        private bool ConfigInfoParsing(string sXMLResponse, out string sMessage, bool bConfig)
        {
            sMessage = string.Empty;
            try
            {
                // The prefix includes the opening quote, so GetAttributeValue returns the quoted
                // value that follows, such as SUCCESS for message="SUCCESS".
                sMessage = Util.GetAttributeValue("message=\"", sXMLResponse);
                if (string.IsNullOrEmpty(sMessage))
                {
                    return false;
                }

                var sDescription = Util.GetAttributeValue("desc=\"", sXMLResponse);
                if (string.IsNullOrEmpty(sDescription))
                {
                    return false;
                }

                // A true return means the reply is complete enough to use, not that the operation
                // succeeded. Callers inspect sMessage for that.
                if (sMessage == "SUCCESS" && !bConfig)
                {
                    //configstatus=
                    var key = Util.GetAttributeValue("configstatus=\"", sXMLResponse);
                    if (string.IsNullOrEmpty(key))
                    {
                        return false;
                    }
                }

                // Only the non-config form also requires configtype, webserver and appserver. A
                // reply missing any of them returns false.
                if (!bConfig)
                {
                    //configtype=
                    if (string.IsNullOrEmpty(Util.GetAttributeValue("configtype=\"", sXMLResponse)))
                    {
                        return false;
                    }

                    //webserver=
                    if (string.IsNullOrEmpty(Util.GetAttributeValue("webserver=\"", sXMLResponse)))
                    {
                        return false;
                    }

                    //appserver=
                    if (string.IsNullOrEmpty(Util.GetAttributeValue("appserver=\"", sXMLResponse)))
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
        /// To write remember me status
        /// </summary>
        /// <param name="rememberState"></param>
        internal void WriteRememberMeStatus(string rememberState)
        {
            try
            {
                // Stored under StatusKey in the shared profile file, not per user.
                // ReadRememberMeStatus reads the same key back.
                objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", rememberState);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.WriteRememberMeStatus: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To read remember me status
        /// </summary>
        /// <returns></returns>
        internal string ReadRememberMeStatus()
        {
            string state = string.Empty;
            try
            {
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref state);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.ReadRememberMeStatus: " + ex.Message.ToString());
            }
            // Empty when nothing was stored or reading failed.
            return state;
        }

        /// <summary>
        /// To get user name
        /// </summary>
        /// <returns></returns>
        internal string GetUserName()
        {
            string emailUserName = string.Empty;
            string profileUserName = string.Empty;
            try
            {
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", ref emailUserName);
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref profileUserName);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.GetUserName: " + ex.Message.ToString());
            }
            // EmailUserName wins when present. SetUserDetails writes the same name to both keys,
            // so they normally agree.
            if (!string.IsNullOrEmpty(emailUserName))
            {
                return emailUserName;
            }
            else
            {
                return profileUserName;
            }
        }

        /// <summary>
        /// Assign private key as per user account's
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="privateKey"></param>
        /// <param name="keyType"></param>
        private void SetUserDetails(string userName, string password, string privateKey, string keyType)
        {
            try
            {
                // CurrentUserData is filled first because the device lookup below and
                // SetSyncSettings both read it.
                CurrentUserData.Username = userName;
                CurrentUserData.PrivateKey = privateKey;
                CurrentUserData.DeviceId = this.objUtil.GetDeviceInfo(userName).DeviceID;
                // The key is written encrypted to the PVTKEY file and to both registry hives.
                // These are the three places GetPrivateKey searches.
                objUtil.WriteFile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName.Trim(), PVTKEY, Util.EncryptPwd(privateKey.Trim()), Encoding.Unicode, false);
                Util.WriteIntoRegistry("HKEY_CURRENT_USER", @"SOFTWARE\" + IDREGPATH, userName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", @"SOFTWARE\" + IDREGPATH, userName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                objUtil.WriteUserServerProfile("KEYSTATUS", "SET", userName.Trim());
                objUtil.WriteUserServerProfile("KEYTYPE", keyType, userName.Trim());

                previousUserName = string.Empty;
                // Captures the last logged-in name before it is overwritten. SetSyncSettings uses
                // it to decide whether sync must restart.
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref previousUserName);
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", userName);
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", userName);

                // The password is written through Util.EncryptPwd into a file named after the
                // user, inside the user's folder.
                objUtil.WriteFile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName.Trim() + "\\", userName.Trim() + ".txt", Util.EncryptPwd(password), Encoding.Unicode, false);
                //*** Retrieving 1st login to donot prompt with "no file selected for restore message" if preference file doesn't exist
                var firstLogin = string.Empty; //first login for the dashboard - after successful login //from continue login 
                objUtil.ReadUserProfile(CurrentUserData.AppPath + this.IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "FirstLogin", ref firstLogin);
                // An empty FirstLogin gives "1". Any stored value, including "1", gives "0".
                // Example: first login "" becomes "1", and the next login reads "1" and writes
                // "0".
                string loginStatus = string.IsNullOrEmpty(firstLogin) && firstLogin != "1" ? "1" : "0";
                objUtil.WriteUserServerProfile("FirstLogin", loginStatus, userName.Trim());
                // PostLoginActions must run before SetSyncSettings so that the database manager
                // and login registry values are in place first.
                PostLoginActions(userName, password);
                SetSyncSettings();
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SetUserDetails: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To set post login actions
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="Password"></param>

        private void PostLoginActions(string userName, string Password)
        {
            try
            {
                // Clears the flag set when an account list was offered, so the next login does the
                // multi-account lookup again.
                skipMultiAccountCheck = false;
                // Registers the database manager for the current profile name with special
                // characters stripped, keyed by this user.
                ManageDBWrapper.Instance.AddDBManager(IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()), userName);

                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MultiPC", "1");
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalDBVer", "1");
                // CurrLogin is written to both registry hives.
                Util.WriteIntoRegistry("HKEY_CURRENT_USER", @"SOFTWARE\" + IDREGPATH, "CurrLogin", userName.Trim(), "String");
                Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", @"SOFTWARE\" + IDREGPATH, "CurrLogin", userName.Trim(), "String");
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.PostLoginActions: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To set sync setting
        /// </summary>
        /// 

        private void SetSyncSettings()
        {
            string username1 = string.Empty;
            try
            {
                // previousUserName was read in SetUserDetails before the profile was overwritten.
                username1 = previousUserName;

                // All sync changes apply only to the Backup window. Other applications leave sync
                // settings untouched.
                if (UserDetails.IDRIVEAPPLICATION == (int)MainWindowNameEnum.BackupWin)
                {
                    if (!string.IsNullOrEmpty(CurrentUserData.PrivateKey))
                    {
                        // The markers DEFAULT and DEFAULTACCOUNT (any case) become the name of the
                        // default encryption type. Any other key is written as is.
                        var privateKey = (CurrentUserData.PrivateKey.Equals("DEFAULT", StringComparison.CurrentCultureIgnoreCase) || CurrentUserData.PrivateKey.Equals("DEFAULTACCOUNT", StringComparison.CurrentCultureIgnoreCase)) ? Sync.ConfigurationValue.DefaultEncryptionType.ToString() : CurrentUserData.PrivateKey;
                        string defaultValue =PathEngine.GetSyncConfigFullFilePath(CurrentUserData.Username) ; 
                       
                        // Falls back to the per-user sync config file under IBCOMMON when
                        // PathEngine gives no path.
                        if (string.IsNullOrEmpty(defaultValue))
                        {
                            defaultValue = CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\" + Util.SyncConfigFile(CurrentUserData.AppPath);
                        }
                        ////*** Setting Private Key in IBSyncConfig.ini
                        UserSettingsReaderWriter.SetConfigurationValue(defaultValue, ConfigurationKey.EncryptionType, privateKey);
                    }

                    //*** Check License and sync should be desaibled only for Photos
                    string license = string.Empty;
                    objUtil.ReadUserServerProfile(CurrentUserData.Username, "LICENSE", ref license);
                    // A photos-only license turns off sync and returns early, so the restart and
                    // password-reset steps below never run for it.
                    if (license.ToLowerInvariant() == "brivedor-photos")
                    {
                        //*** As sync should not be enabled.. SETTING SYNC PROFILE VALUES TO 0 -- REQ
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "HasSyncAccount", "0");
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Sync", "RestartSync", "0");
                        return;
                    }

                    // The comparison ignores case. Example: previous "u1" and current "U1" count
                    // as the same user, and no restart is sent.
                    if (!string.IsNullOrEmpty(CurrentUserData.Username) && String.Compare(username1, CurrentUserData.Username, true) != 0)
                    {
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Sync", "RestartSync", "1");
                        // Restart is flagged in the shared profile and also sent to the running
                        // manager over TCP.
                        TCPClientOperations.Instance.SendMessage(new IDComponent.TCP.TCPCommand(Commands.updateManager, "1"));
                    }

                    //* after login only we are resetting the flag
                    string isReset = string.Empty;
                    objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", ref isReset);
                    // A pending sync password reset is applied only here, after login. It clears
                    // the schedule password, re-enables sync, clears the flag and notifies the
                    // scheduler.
                    if (isReset == "1")
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\" + Util.SyncConfigFile(CurrentUserData.AppPath), ConfigurationKey.SchedulePassword, string.Empty);
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", "1");
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", "0");
                        TCPClientOperations.Instance.SendMessage(new IDComponent.TCP.TCPCommand(Commands.ScheduleSync, "0"));
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SetSyncSettings: " + ex.Message.ToString());
            }
        }
        #endregion
    }
}
