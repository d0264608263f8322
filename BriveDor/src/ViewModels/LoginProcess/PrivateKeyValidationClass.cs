/*
 * Resolves, checks and stores the per-user encryption key used during login. AssignPrivateKey
 * reads the user's profile status and key type, then either loads a saved key through
 * GetPrivateKey, uses the fixed "DEFAULTACCOUNT" marker, or sets flags saying a new key or
 * configuration is needed. AuthenticatePrivateKey works in two modes: with a confirmation key or
 * the default option it posts the choice to the server and may persist it through
 * PrivateKeySettings; otherwise it saves the entered key locally, then runs a quota check and
 * deletes the saved key if that check fails. Callers read PrivateKey and the two flags after these
 * calls, while failures go to the login object's error callback or the trace log. The constructor
 * must run first because it loads every name used to build file, profile and registry paths.
 */
#region Name Space
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.EVSOperations;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using Client.Utility;
using IDComponent.Crypto;
#endregion

namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// An instance keeps the chosen key and the requirement flags between calls, so one object
    /// should serve one login attempt.
    /// </summary>
    public class PrivateKeyValidationClass
    {
        #region Class Veriables
        /// <summary>
        /// The profile file names and section name are filled in by the constructor and passed as
        /// the second and third arguments of every profile read.
        /// </summary>
        protected string IBWINSERVERINI = string.Empty;
        protected string IBWINIDRIVEINI = string.Empty;
        protected string ELMERAIDRIVE = string.Empty;
        protected string IBCOMMON = string.Empty;
        /// <summary>
        /// PVTKEY is the file name for the encrypted key; GetPrivateKey reads it and
        /// PrivateKeySettings writes it.
        /// </summary>
        private string PVTKEY = string.Empty;
        /// <summary>
        /// IDREGPATH is the registry subkey under SOFTWARE whose value "&lt;user&gt;encw" holds the
        /// encrypted key when the file is absent.
        /// </summary>
        private string IDREGPATH = string.Empty;

        private string privateKey;
        /// <summary>
        /// Holds the session key, or "DEFAULTACCOUNT" when the account uses the default key type.
        /// </summary>
        public string PrivateKey
        {
            get
            {
                return privateKey;
            }
            set
            {
                privateKey = value;
            }
        }

        private bool isprivateKeyConfigurationRequired;
        /// <summary>
        /// AssignPrivateKey sets this to true when the key type is private but no key is stored, or
        /// when the status is not set and SUBACC_ENC_FLAG is "y".
        /// </summary>
        public bool IsprivateKeyConfigurationRequired
        {
            get
            {
                return isprivateKeyConfigurationRequired;
            }
            set
            {
                isprivateKeyConfigurationRequired = value;
            }
        }

        private bool isNewPrivateKeyRequired;
        /// <summary>
        /// AssignPrivateKey sets this to true whenever the profile has no "set" key status, and to
        /// false when a private key is expected but not found.
        /// </summary>
        public bool IsNewPrivateKeyRequired
        {
            get
            {
                return isNewPrivateKeyRequired;
            }
            set
            {
                isNewPrivateKeyRequired = value;
            }
        }

        /// <summary>
        /// The first argument says a new key is needed; the second, which defaults to false, says
        /// configuration is needed.
        /// </summary>
        public delegate void LoginPrivateKeyHandler(bool IsNewPrivateKeyRequired,bool IsPrivateKeyConfRequired = false);
        public event LoginPrivateKeyHandler LoginPrivateKeyRequired;

        /// <summary>
        /// This object receives error messages shown to the user; objUtil is taken from it for all
        /// profile, file and trace work.
        /// </summary>
        private LoginBase loginBaseObj = null;
        private Util objUtil;

        #endregion

        #region Constructor
        public PrivateKeyValidationClass(LoginBase LoginBaseObj)
        {
            IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            PVTKEY = ClientConstants.PVTKEY;
            IDREGPATH = ClientConstants.IDREGPATH;

            loginBaseObj = LoginBaseObj;
            // LoginBaseObj is dereferenced here, so a null argument throws before any field is
            // usable.
            objUtil = loginBaseObj.objUtil;
        }
        #endregion

        #region Login Private Key
        /// <summary>
        /// Returns true only when a key is assigned to PrivateKey. Example: KEYSTATUS " Set "
        /// becomes "set", and if KEYTYPE is "Private" with no stored key, the flags become
        /// (new=false, configure=true) and false is returned. A set status whose type is neither
        /// private nor default falls to the final false without changing any flag.
        /// </summary>
        public bool AssignPrivateKey(string userName, string password, bool loginState)
        {
            string keyType = string.Empty;
            string keyStatus = string.Empty;
            string pkey = string.Empty;
            GlobalOperation OpObj = new GlobalOperation();
            try
            {
                // The status is read from the user's folder under the application path; the
                // comparison below trims it and ignores case.
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYSTATUS", ref keyStatus);
                if (!String.IsNullOrEmpty(keyStatus) && (keyStatus.Trim().ToLower() == "set"))
                {
                    objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYTYPE", ref keyType);
                    if (keyType.Trim().ToLower() == "private")
                    {
                        pkey = GetPrivateKey(userName);
                        if (string.IsNullOrEmpty(pkey))
                        {
                            IsNewPrivateKeyRequired = false;
                            IsprivateKeyConfigurationRequired = true;
                            return false;
                        }
                        else
                        {
                            PrivateKey = pkey;
                            return true;
                        }
                    }
                    else if (keyType.Trim().ToLower() == "default")
                    {
                        // Default accounts need no stored key; the marker string stands in as the
                        // key.
                        pkey = "DEFAULTACCOUNT";
                        PrivateKey = pkey;
                        return true;
                    }
                }
                else if (keyStatus.Trim().ToLower() == ("not set").ToLower())
                {
                    string flag = string.Empty;
                    objUtil.ReadUserProfile(OpObj.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC_ENC_FLAG", ref flag);
                    // "y" in any case requires both a new key and configuration; any other value
                    // requires only a new key.
                    if (flag.ToLower() == "y")
                    {
                        IsNewPrivateKeyRequired = true;
                        IsprivateKeyConfigurationRequired = true;
                        return false;
                    }
                    else
                    {
                        // Writing the backing field has the same effect as the property, whose
                        // setter only stores the value.
                        isNewPrivateKeyRequired = true;
                        return false;
                    }
                }

                else
                {
                    // Any other status, including an empty one, is treated as having no key yet.
                    isNewPrivateKeyRequired = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and false is returned, leaving any flags set before the
                // throw.
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.AssignPrivateKey: " + ex.Message.ToString());
            }
            return false;
        }

        /// <summary>
        /// To parse config/info content
        /// </summary>
        /// <param name="SXMLResponse">Response</param>
        /// <returns></returns>
        private bool ConfigInfoParsing(string sXMLResponse, out string sMessage, bool bConfig)
        {
            // Attributes are found by their `name="` prefix in the raw response text. Returning
            // true means the required attributes exist, not that the call succeeded; the caller
            // must still check sMessage. Example: `message="FAILED" desc="bad key"` with bConfig
            // true returns true with sMessage "FAILED". Every extracted value except the message
            // is discarded.
            try
            {
                // Assigned first so the out parameter is set on every return path, including early
                // returns.
                sMessage = string.Empty;
                string strconfigtype = string.Empty,
                         strConfigNodeid = string.Empty,
                           strWebserver = string.Empty,
                              strAppserver = string.Empty,
                               sConfigStatus = string.Empty,
                               sDesc = string.Empty;

                sMessage = Util.GetAttributeValue("message=\"", sXMLResponse);
                if (string.IsNullOrEmpty(sMessage))
                    return false;

                sDesc = Util.GetAttributeValue("desc=\"", sXMLResponse);
                if (string.IsNullOrEmpty(sDesc))
                    return false;

                // The configstatus attribute is required only in a SUCCESS response with bConfig
                // false.
                if (sMessage == "SUCCESS")
                {
                    if (!bConfig)
                    {
                        sConfigStatus = Util.GetAttributeValue("configstatus=\"", sXMLResponse);
                        if (string.IsNullOrEmpty(sConfigStatus))
                            return false;
                    }
                }

                // With bConfig false, configtype, webserver and appserver must all be present or
                // the result is false.
                if (!bConfig)
                {
                    strconfigtype = Util.GetAttributeValue("configtype=\"", sXMLResponse);
                    if (string.IsNullOrEmpty(strconfigtype))
                        return false;

                    strWebserver = Util.GetAttributeValue("webserver=\"", sXMLResponse);
                    if (string.IsNullOrEmpty(strWebserver))
                        return false;

                    strAppserver = Util.GetAttributeValue("appserver=\"", sXMLResponse);
                    if (string.IsNullOrEmpty(strAppserver))
                        return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.ConfigInfoParsing: " + ex.Message.ToString());
                sMessage = string.Empty;
                return false;
            }
        }
        /// <summary>
        /// To Authenticate Private Key
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strPassword"></param>
        /// <param name="strprivateKey"></param>
        /// <param name="strconfrimPrivateKey"></param>
        /// <returns></returns>
        internal bool AuthenticatePrivateKey(string userName, string password, string privateKey, string confrimPrivateKey = null, bool IsDefaultPvyKeyChecked = false)
        {
            // A confirmation key or the default option selects the server-side configuration path;
            // otherwise the key is treated as already configured and only checked locally.
            try
            {
                GlobalOperation ServPath = new GlobalOperation();
                bool result = false;

                string serverresponse = string.Empty;
                HttpConnect httpconnectobj = new HttpConnect(ServPath.sLogPath, ServPath.sEXEPath);
                if (!string.IsNullOrEmpty(confrimPrivateKey) || IsDefaultPvyKeyChecked)
                {
                    // The user name is trimmed and the password sent as-is, both URL-encoded for a
                    // form post.
                    string postData = "uid=" + HttpUtility.UrlEncode(userName.Trim()) + "&pwd=" + HttpUtility.UrlEncode(password);

                    // The default option wins when both are given; a private key gives e.g.
                    // "uid=u&pwd=p&enctype=private&pvtkey=k".
                    if (IsDefaultPvyKeyChecked)
                        postData += "&enctype=default";
                    else
                        postData += "&enctype=private&pvtkey=" + HttpUtility.UrlEncode(privateKey.Trim());

                    string server = string.Empty, authenticationCode = string.Empty, dataCenterType = string.Empty, field = string.Empty, certPath = "";
                    // The quota server comes first; a local private cloud swaps in QUOTASERVERIP,
                    // and a WEBPORT value is appended, e.g. "srv" and "8443" give "srv:8443".
                    objUtil.ReadServerProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVER", userName.Trim(), password, ref server);
                    string dataCenter = string.Empty;
                    objUtil.ReadUserProfile((CurrentUserData.AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\"), IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref dataCenter);

                    if (!string.IsNullOrEmpty(dataCenter) && dataCenter.ToUpper().ToString() == "PRIVATECLOUD")
                    {
                        objUtil.ReadUserProfile((CurrentUserData.AppPath + IBCOMMON + "\\" + userName.Trim() + "\\"), IBWINSERVERINI, ELMERAIDRIVE, "DATACENTERTYPE", ref dataCenterType);
                        if (!string.IsNullOrEmpty(dataCenterType) && dataCenterType.ToUpper().ToString() == ("LOCALPRIVATECLOUD"))
                        {
                            objUtil.ReadServerProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVERIP", userName.Trim(), password, ref server);
                        }
                        objUtil.ReadServerProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WEBPORT", userName.Trim(), password, ref field);
                        if (!string.IsNullOrEmpty(field))
                        {
                            server = server + ":" + field;
                        }
                    }

                    bool isSecure = ServPath.GetProxyStatus();
                    string resource = "/evs/configureAccount?";
                    // The final path is "/sc/evs/configureAccount?".
                    resource = "/sc" + resource;
                    string quotaServer = string.Empty, quotaServerIp = "";
                    objUtil.ReadServerProfile(ServPath.sLogPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVER", userName.Trim(), password, ref quotaServer);
                    objUtil.ReadServerProfile(ServPath.sLogPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVERIP", userName.Trim(), password, ref quotaServerIp);
                    // A private cloud's address above carries its web port, which the quota server IP would replace.
                    if (!string.IsNullOrEmpty(dataCenter) && dataCenter.ToUpper().ToString() == "PRIVATECLOUD")
                    {
                        quotaServer = server;
                        quotaServerIp = string.Empty;
                    }
                    httpconnectobj.ExecutePostWithIP(quotaServer, quotaServerIp, resource, postData, isSecure, "POST", out serverresponse, "application/x-www-form-urlencoded");

                    string msg;
                    // bConfig is true, so only message and desc have to be present.
                    if (ConfigInfoParsing(serverresponse, out msg, bConfig: true))
                    {
                        if (!string.IsNullOrEmpty(msg) && msg == "SUCCESS")
                        {
                            // A successful default choice stores the marker instead of the typed
                            // key.
                            privateKey = IsDefaultPvyKeyChecked ? "DEFAULTACCOUNT" : privateKey;

                            string destServer = string.Empty;
                            objUtil.ReadUserProfile((CurrentUserData.AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\"), IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref destServer);

                            bool loginStatus = false;
                            // Only private-cloud accounts log in again here, so PrivateKeySettings
                            // runs only after that login succeeds, while result becomes true on
                            // any SUCCESS response.
                            if (!string.IsNullOrEmpty(dataCenter) && dataCenter.ToUpper().ToString() == "PRIVATECLOUD")  
                            {
                                Authentication authenticationObj = new IDComponent.Connect.Authentication(ServPath.sLogPath, ServPath.sEXEPath);

                                SyncLoginOutData sSyncLoginObj = new SyncLoginOutData();
                                string strRetoldurl = string.Empty;
                                loginStatus = authenticationObj.Cont_login(userName.Trim(), password, isSecure, ref strRetoldurl, ref sSyncLoginObj, "AppLogin");
                            }

                            if (loginStatus)
                                PrivateKeySettings(privateKey, userName, IsDefaultPvyKeyChecked);
                            result = true;
                        }
                        else
                        {
                            // The server's description is lowercased before display; a missing one
                            // falls back to the localized "unable to set key" text.
                            string desc = Util.GetAttributeValue("desc=\"", serverresponse);
                            desc = string.IsNullOrEmpty(desc) ? LocalizationUtility.GetLocalizedMessage("MSG_UNABLESETPVTKEY") : desc.ToLowerInvariant();
                            loginBaseObj.OnLoginErrorMessageReceived(desc);
                            return false;
                        }

                    }

                    else
                    {
                        // A response lacking message or desc counts as failure with the generic
                        // localized text.
                        loginBaseObj.OnLoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_UNABLESETPVTKEY"));
                        return false;
                    }
                }
                //if encrypted with DEFAULT/PRIVATE
                else
                {
                    GlobalOperation MainPath = new GlobalOperation();
                    // A non-empty key is saved in memory, the key file, the HKCU registry value
                    // and an encrypted password file before it is verified; a failed quota check
                    // below removes it again.
                    if (privateKey != "")
                    {
                        string pvtKey = ResourceDictionary.Resources.GetResource("PvtKeyFile");
                        PrivateKey = privateKey;
                        CurrentUserData.PrivateKey = privateKey;
                        CurrentUserData.Username = userName.Trim();
                        CurrentUserData.Password = password;
                        // Key and password are both encrypted with EncryptPwd and written as
                        // Unicode text under the user's folder.
                        objUtil.WriteFile(MainPath.sLogPath + IBCOMMON + "\\" + userName.Trim() + "\\", pvtKey, Util.EncryptPwd(privateKey), System.Text.Encoding.Unicode, false);
                        Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw", Util.EncryptPwd(privateKey), "String");
                        objUtil.WriteFile(MainPath.sLogPath + IBCOMMON + "\\" + userName.Trim() + "\\", userName.Trim() + ".txt", Util.EncryptPwd(password), System.Text.Encoding.Unicode, false);
                        EncodeCredentials objEncodeCredentials = new EncodeCredentials();
                        objEncodeCredentials.EVSEncode();

                    }

                    string dedupServer = string.Empty;

                    // The dedup setting is on only when the profile value is exactly "1"; anything
                    // else, including empty, turns it off.
                    objUtil.ReadUserProfile(Util.GetLocalPath() + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IsDedupServer", ref dedupServer);
                    if (dedupServer == "1")
                    {                        
                        UtilDedup.Instance.IsDedupServer = true;
                    }
                    else
                    {
                        UtilDedup.Instance.IsDedupServer = false;                        
                    }

                    // Blocks until the asynchronous quota check finishes, so this method stays
                    // synchronous for its callers.
                    Task<bool> task = CheckForQuota();
                    task.Wait();
                    if (!task.Result)
                    {

                        string techFlag = string.Empty;

                        // The too-many-attempts message appears only when this per-user value is
                        // exactly "10"; the cleanup below runs in every failed case.
                        objUtil.ReadUserProfile(MainPath.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PTRY_" + CurrentUserData.Username, ref techFlag);
                        if (techFlag == "10")
                        {
                            loginBaseObj.OnLoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_TOO_MANY_ATTEMPTS"));
                        }
                        // Removing the encrypted file and the HKCU value undoes the save done
                        // above, so a rejected key is not reused at the next login.
                        objUtil.DeleteEncFile(userName.Trim());
                        Util.DeleteValueFromRegistry(("SOFTWARE\\" + IDREGPATH), (userName.Trim() + "encw"));
                        return false;
                    }


                }

                // Both modes end here on success, so PrivateKey holds the typed key or the default
                // marker.
                PrivateKey = privateKey;
                return true;

            }
            catch (Exception ex)
            {
                // Exceptions return false without sending any message to the login object.
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.AuthenticatePrivateKey: " + ex.Message.ToString());
                return false;
            }

        }

        /// <summary>
        /// Returns false when the quota call answers "Refresh Quota" or throws; any other answer
        /// counts as success.
        /// </summary>
        private async Task<bool> CheckForQuota()
        {
            try
            {
                string strResp = string.Empty;
                Quota objQuota = new Quota();
                if ((await objQuota.GetQuota(false)).Equals("Refresh Quota"))
                {
                    strResp = string.Empty;
                    return false;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.CheckForQuota: " + ex.Message.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// A profile status of exactly "SET" (case-sensitive here) only rewrites the key file and
        /// both registry hives, leaving status and type alone. Otherwise the default option writes
        /// just KEYSTATUS=SET and KEYTYPE=DEFAULT with no key material, and a private key is
        /// written to file and registry before the profile is marked SET/PRIVATE.
        /// </summary>
        public void PrivateKeySettings(string privateKey, string UserName, bool IsDefaultPvyKeyChecked)
        {
            try
            {
                GlobalOperation Path = new GlobalOperation();
                string sKeystat = string.Empty;
                objUtil.ReadUserProfile((Path.sLogPath + IBCOMMON + "\\" + UserName + "\\"), IBWINSERVERINI, ELMERAIDRIVE, "KEYSTATUS", ref sKeystat);
                if (sKeystat == "SET")
                {
                    objUtil.WriteFile(Path.sLogPath + IBCOMMON + "\\" + UserName.Trim(), PVTKEY, Util.EncryptPwd(privateKey.Trim()), System.Text.Encoding.Unicode, false);
                    Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                    // The key is written under both HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE,
                    // matching the order GetPrivateKey reads them.
                    Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");

                    string sp = "";
                    objUtil.Read_File((Path.sLogPath + IBCOMMON + "\\" + UserName.Trim() + "\\"), (UserName.Trim() + ".txt"), ref sp);
                    sp = Util.DecryptPwd(sp);
                    return;
                }
                if (IsDefaultPvyKeyChecked)
                {
                    objUtil.WriteUserServerProfile("KEYSTATUS", "SET", UserName.Trim());
                    objUtil.WriteUserServerProfile("KEYTYPE", "DEFAULT", UserName.Trim());
                }
                else
                {
                    objUtil.WriteFile(Path.sLogPath + IBCOMMON + "\\" + UserName.Trim(), PVTKEY, Util.EncryptPwd(privateKey.Trim()), System.Text.Encoding.Unicode, false);
                    Util.WriteIntoRegistry(("HKEY_CURRENT_USER"), ("SOFTWARE\\" + IDREGPATH), UserName + "encw", Util.EncryptPwd(privateKey.Trim()), ("String"));
                    Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");

                    // Profile values are written after the key is stored, so a throw during
                    // storage leaves the status unset.
                    objUtil.WriteUserServerProfile("KEYSTATUS", "SET", UserName.Trim());
                    objUtil.WriteUserServerProfile("KEYTYPE", "PRIVATE", UserName.Trim());
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.PrivateKeySettings: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Tries the key file first, then HKCU, then HKLM, decrypting whichever is found. An empty
        /// string means nothing was found or an exception occurred, which AssignPrivateKey treats
        /// as a missing key.
        /// </summary>
        public string GetPrivateKey(string userName)
        {
            string pvtKey = string.Empty;
            GlobalOperation ServPath = new GlobalOperation();
            try
            {
                // Existence is checked under the log path while the read uses the application
                // path.
                if (File.Exists(ServPath.sLogPath + IBCOMMON + "\\" + userName + "\\" + PVTKEY))
                {
                    objUtil.Read_File(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", PVTKEY, ref pvtKey);
                    pvtKey = Util.DecryptPwd(pvtKey);
                }
                else
                {
                    object regres = null;

                    regres = Util.ReadFromRegistry("HKEY_CURRENT_USER", ("Software\\" + IDREGPATH), userName.Trim() + "encw");

                    // HKLM is consulted only when the HKCU value is absent.
                    if (regres == null)
                    {
                        regres = Util.ReadFromRegistry(("HKEY_LOCAL_MACHINE"), ("SOFTWARE\\" + IDREGPATH), (userName.Trim() + "encw"));
                    }

                    if (regres != null)
                    {
                        pvtKey = regres.ToString();
                        pvtKey = Util.DecryptPwd(pvtKey);
                        regres = null;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.GetPrivateKey: " + ex.Message.ToString());
            }
            return pvtKey;
        }

        #endregion

    }
}
