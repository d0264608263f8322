/*
 * Works out, checks and saves the encryption key of an account that is signing in.
 * AssignPrivateKey reads the account's KEYSTATUS and KEYTYPE from its server INI. It then either
 * loads a saved key through GetPrivateKey or sets the flags that tell the login flow a key must be
 * created or configured. AuthenticatePrivateKey either posts a new key choice to the server's
 * configureAccount call, with a fresh sign-in and PrivateKeySettings for a private cloud, or saves
 * an entered key locally and confirms the account through a quota call. Keys are kept encrypted in
 * a file in the account's IBCOMMON subfolder and in a registry value named user name plus "encw",
 * and GetPrivateKey reads them back in that order. Each method catches its own exceptions and logs
 * them through the LoginBase's Util.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Client.Utility;
using IDComponent;
using IDComponent.Connect;
using IDComponent.Utility;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.Utility;
using Microsoft.Win32;
using TreeControls;

namespace BriveDor.ViewModels.LoginProcess
{
    public class PrivateKeyValidationClass
    {
        #region "Constructor Variables"
        /// <summary>
        /// Resource names are copied from ClientConstants in the constructor. IBCOMMON is the
        /// literal folder name under which each account gets a subfolder named after its user, e.g.
        /// root + "IBCOMMON\" + user + "\".
        /// </summary>
        protected string IBWINSERVERINI = string.Empty;
        protected string IBWINIDRIVEINI = string.Empty;
        protected string ELMERAIDRIVE = string.Empty;
        protected string IBCOMMON = string.Empty;
        /// <summary>
        /// PVTKEY is the file name of the saved key inside the account folder. IDREGPATH is the key
        /// under SOFTWARE that holds the user-name-plus-"encw" value.
        /// </summary>
        private string PVTKEY = string.Empty;
        private string IDREGPATH = string.Empty;
        #endregion
        #region "Delegate"
        public delegate void LoginPrivateKeyHandler(bool IsNewPrivateKeyRequired, bool IsPrivateKeyConfRequired = false);
        public event LoginPrivateKeyHandler LoginPrivateKeyRequired;
        #endregion

        #region "Public Variables"

        private string privateKey;

        /// <summary>
        /// Set on success by AssignPrivateKey and AuthenticatePrivateKey. When the account uses
        /// default encryption, the marker "DEFAULTACCOUNT" is stored here instead of a real key.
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
        /// Set true by AssignPrivateKey when the key type is private but no saved key is found, or
        /// when KEYSTATUS is "not set" and SUBACC_ENC_FLAG is "y". Nothing here sets it back to
        /// false, so a reused instance keeps an earlier true.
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
        /// True after AssignPrivateKey finds KEYSTATUS "not set", empty or unrecognised. It is set
        /// to false only in the case where a private key is expected but none is saved.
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
        #endregion

        /// <summary>
        /// Every INI, file, registry-adjacent and trace call goes through the LoginBase's Util.
        /// Messages for the user are sent back through the LoginBase's OnLoginErrorMessageReceived.
        /// </summary>
        private LoginBase loginBaseObj;
        private Util objUtil;

        public PrivateKeyValidationClass(LoginBase LoginBaseObj)
        {
            IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            PVTKEY = ClientConstants.PVTKEY;
            IDREGPATH = ClientConstants.IDREGPATH;
            loginBaseObj = LoginBaseObj;
            objUtil = loginBaseObj.objUtil;
        }

        /// <summary>
        /// Returns true only when a key is known: the saved key for KEYSTATUS "set" with KEYTYPE
        /// "private", or the marker "DEFAULTACCOUNT" for KEYTYPE "default". Each false return
        /// leaves the two flags telling the caller whether a new key, its configuration, or both
        /// are needed.
        /// </summary>
        public bool AssignPrivateKey(string userName, string password, bool loginState)
        {
            string enctype = string.Empty;
            string message = string.Empty;
            string privateKeyStr = string.Empty;

            GlobalOperation obj = new GlobalOperation();
            try
            {
                // Both values come from the server INI in AppPath\IBCOMMON\<user>\. "set" is
                // compared trimmed and case-insensitively, so " SET " also matches.
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", this.IBWINSERVERINI,
                                        this.ELMERAIDRIVE, "KEYSTATUS", ref message);
                if (!string.IsNullOrEmpty(message) && string.Equals(message.Trim(), "set", StringComparison.OrdinalIgnoreCase))
                {
                    objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", this.IBWINSERVERINI,
                                            this.ELMERAIDRIVE, "KEYTYPE", ref enctype);
                    if (string.Equals(enctype.Trim(), "private", StringComparison.OrdinalIgnoreCase))
                    {
                        privateKeyStr = GetPrivateKey(userName);
                        // A private key type with nothing saved gives new-key false and
                        // configuration true. This differs from the "not set" cases, where new-key
                        // is true.
                        if (string.IsNullOrEmpty(privateKeyStr))
                        {
                            IsNewPrivateKeyRequired = false;
                            IsprivateKeyConfigurationRequired = true;
                            return false;
                        }
                        PrivateKey = privateKeyStr;
                        return true;
                    }
                    else if (string.Equals(enctype.Trim(), "default", StringComparison.OrdinalIgnoreCase))
                    {
                        privateKeyStr = "DEFAULTACCOUNT";
                        PrivateKey = privateKeyStr;
                        return true;
                    }
                }
                else if (string.Equals(message.Trim(), "not set", StringComparison.OrdinalIgnoreCase))
                {
                    string SubacntenvFlag = string.Empty;
                    // This flag is read under the GlobalOperation log path, while KEYSTATUS came
                    // from the AppPath folder. "y" in any case asks for both a new key and its
                    // configuration.
                    objUtil.ReadUserProfile(obj.sLogPath + IBCOMMON + "\\" + userName + "\\", this.IBWINSERVERINI,
                                       this.ELMERAIDRIVE, "SUBACC_ENC_FLAG", ref SubacntenvFlag);
                    if (string.Equals(SubacntenvFlag, "y", StringComparison.OrdinalIgnoreCase))
                    {
                        IsNewPrivateKeyRequired = true;
                        IsprivateKeyConfigurationRequired = true;
                        return false;
                    }
                    else
                    {
                        isNewPrivateKeyRequired = true;
                        return false;
                    }
                }
                else
                {
                    // An empty KEYSTATUS, e.g. when the INI has no entry, lands here. It is
                    // treated like "not set" but without the sub-account check.
                    isNewPrivateKeyRequired = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.AssignPrivateKey: " + ex.Message.ToString());
            }
            // Reached when KEYSTATUS is "set" but KEYTYPE is neither private nor default, and
            // after a logged exception. Both cases return false with PrivateKey unchanged.
            return false;
        }

        /// <summary>
        /// Checks that a server XML reply carries the attributes a caller needs and returns its
        /// message attribute through sMessage. message and desc must always be present. With
        /// bConfig false, a SUCCESS reply also needs configstatus, and every reply needs
        /// configtype, webserver and appserver. With bConfig true, a reply with only
        /// message="SUCCESS" and a desc passes.
        /// </summary>
        private bool ConfigInfoParsing(string sXMLResponse, out string sMessage, bool bConfig)
        {
            try
            {
                sMessage = string.Empty;
                string sConftype = string.Empty;
                string sDeskey = string.Empty;
                string sWebserver = string.Empty;
                string sAppserver = string.Empty;
                string sConfigStatus = string.Empty;

                sMessage = Util.GetAttributeValue("message=\"", sXMLResponse);
                if (string.IsNullOrEmpty(sMessage))
                    return false;

                if (string.IsNullOrEmpty(Util.GetAttributeValue("desc=\"", sXMLResponse)))
                    return false;

                if ((sMessage == "SUCCESS") && (!bConfig) && string.IsNullOrEmpty(Util.GetAttributeValue("configstatus=\"", sXMLResponse)))
                    return false;

                if (!bConfig)
                {
                    if (string.IsNullOrEmpty(Util.GetAttributeValue("configtype=\"", sXMLResponse)))
                        return false;

                    if (string.IsNullOrEmpty(Util.GetAttributeValue("webserver=\"", sXMLResponse)))
                        return false;

                    if (string.IsNullOrEmpty(Util.GetAttributeValue("appserver=\"", sXMLResponse)))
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
        /// Works in two modes. With a confirmation key or the default-key choice, the choice is
        /// posted to the server and returned as PrivateKey on SUCCESS. Otherwise the entered key is
        /// saved locally and the account is checked with a quota call, which undoes the save on
        /// failure. In both modes true means the key was accepted.
        /// </summary>
        internal bool AuthenticatePrivateKey(string userName, string password, string privateKey, string confrimPrivateKey = null,
            bool IsDefaultPvyKeyChecked = false)
        {
            bool loginState = false;
            try
            {
                GlobalOperation obj = new GlobalOperation();
                bool bOpResult = false;
                string ConfigConfirm = string.Empty;
                HttpConnect httpCon = new HttpConnect(obj.sLogPath, obj.sEXEPath);
                if (!string.IsNullOrEmpty(confrimPrivateKey) | IsDefaultPvyKeyChecked)
                {
                    // Form body of the configure call, e.g.
                    // uid=<user>&pwd=<password>&enctype=default. For a private key, pvtkey is
                    // added, trimmed and URL-encoded.
                    string sParam = "uid=" + HttpUtility.UrlEncode(userName.Trim()) + "&pwd=" + HttpUtility.UrlEncode(password);
                    if (IsDefaultPvyKeyChecked)
                    {
                        sParam += "&enctype=default";
                    }
                    else
                    {
                        // privateKey must not be null here; a null ends in the catch below, which
                        // logs it and returns false.
                        sParam += "&enctype=private&pvtkey=" + HttpUtility.UrlEncode(privateKey.Trim());
                    }
                    string sServerAddr = string.Empty;
                    string sWebport = string.Empty;
                    string qserver_name_ip = string.Empty;
                    string sResPonse = string.Empty;
                    string resF_Content = "";
                    // The address starts as QUOTASERVER. For a PRIVATECLOUD data centre of type
                    // LOCALPRIVATECLOUD it is replaced by QUOTASERVERIP. A non-empty WEBPORT is
                    // then appended, e.g. "host" and "8443" give "host:8443".
                    objUtil.ReadServerProfile(CurrentUserData.AppPath + IBCOMMON + "\\",
                            IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVER", userName.Trim(), password, ref sServerAddr);

                    objUtil.ReadUserProfile(CurrentUserData.AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\",
                        IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref qserver_name_ip);

                    if (!string.IsNullOrEmpty(qserver_name_ip) && string.Equals(qserver_name_ip, "PRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                    {
                        string datacenter_type = string.Empty;
                        objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName.Trim() + "\\",
                                      IBWINSERVERINI, ELMERAIDRIVE, "DATACENTERTYPE", ref datacenter_type);

                        if (!string.IsNullOrEmpty(datacenter_type) && string.Equals(datacenter_type, "LOCALPRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                        {
                            objUtil.ReadServerProfile(CurrentUserData.AppPath + IBCOMMON + "\\",
                                            IBWINSERVERINI, ELMERAIDRIVE, "QUOTASERVERIP", userName.Trim(), password, ref sServerAddr);
                        }

                        objUtil.ReadServerProfile(CurrentUserData.AppPath + IBCOMMON + "\\",
                                            IBWINSERVERINI, ELMERAIDRIVE, "WEBPORT", userName.Trim(), password, ref sWebport);
                        if (!string.IsNullOrEmpty(sWebport))
                        {
                            sServerAddr = sServerAddr + ":" + sWebport;
                        }
                    }

                    bool bProxy = obj.GetProxyStatus();
                    string sURL = "/evs/configureAccount?";
                    sURL = "/sc" + sURL;
                    // For any data centre other than PRIVATECLOUD, QUOTASERVER is read again from
                    // the log-path copy of the common folder, and that value is the one posted to.
                    if (!string.Equals(qserver_name_ip, "PRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                        objUtil.ReadServerProfile(obj.sLogPath + IBCOMMON + "\\", this.IBWINSERVERINI,
                                                  this.ELMERAIDRIVE, "QUOTASERVER", userName.Trim(), password, ref sServerAddr);
                    objUtil.ReadServerProfile(obj.sLogPath + IBCOMMON + "\\", this.IBWINSERVERINI,
                                              this.ELMERAIDRIVE, "QUOTASERVERIP", userName.Trim(), password, ref resF_Content);
                    // Posts form-encoded to /sc/evs/configureAccount? on that address. The reply
                    // is parsed with bConfig true, so only message and desc must be present.
                    httpCon.ExecutePost(sServerAddr, sURL, sParam, bProxy, "POST", out sResPonse, "application/x-www-form-urlencoded", false);

                    string sConfigMessage = string.Empty;
                    if (ConfigInfoParsing(sResPonse, out sConfigMessage, true))
                    {
                        if (!string.IsNullOrEmpty(sConfigMessage) && (sConfigMessage == "SUCCESS"))
                        {
                            // The default choice turns the key into "DEFAULTACCOUNT", the same
                            // marker AssignPrivateKey returns for KEYTYPE "default".
                            if (IsDefaultPvyKeyChecked)
                            {                                
                                privateKey = "DEFAULTACCOUNT";
                            }

                            string CheckDataCenterType = string.Empty;
                            objUtil.ReadUserProfile(CurrentUserData.AppPath + "\\" + IBCOMMON + "\\" + userName.Trim() + "\\",
                                IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref CheckDataCenterType);

                            // Only a private-cloud account signs in again here. For other accounts
                            // loginState stays false, so PrivateKeySettings is skipped, yet the
                            // method still returns true with PrivateKey set.
                            if (!string.IsNullOrEmpty(qserver_name_ip) && string.Equals(qserver_name_ip, "PRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                            {
                                Authentication objAuth = new Authentication(obj.sLogPath, obj.sEXEPath);
                                SyncLoginOutData objLoginData = new SyncLoginOutData();
                                string sMessageError = string.Empty;
                                loginState = objAuth.Cont_login(userName.Trim(), password, bProxy, ref sMessageError, ref objLoginData, "AppLogin", false);
                            }

                            if (loginState)
                            {
                                bOpResult = true;
                                this.PrivateKeySettings(privateKey, userName, IsDefaultPvyKeyChecked);
                            }
                            bOpResult = true;
                            this.PrivateKey = privateKey;
                            return bOpResult;
                        }
                        else
                        {
                            // The server's desc text is shown lower-cased. An empty desc falls
                            // back to the localized MSG_UNABLESETPVTKEY.
                            string sepdateResMsg = Util.GetAttributeValue("desc=\"", sResPonse);
                            sepdateResMsg = string.IsNullOrEmpty(sepdateResMsg) ? LocalizationUtility.GetLocalizedMessage("MSG_UNABLESETPVTKEY") : sepdateResMsg.ToLowerInvariant();
                            loginBaseObj.OnLoginErrorMessageReceived(sepdateResMsg);
                            return false;
                        }
                    }
                    else
                    {
                        loginBaseObj.OnLoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_UNABLESETPVTKEY"));
                        return false;
                    }

                }
                GlobalOperation Obj = new GlobalOperation();

                // Local mode with a non-empty key: the key goes into this object and
                // CurrentUserData, and is written encrypted to the PvtKeyFile resource's file and
                // the HKCU value. The password is written encrypted to <user>.txt, and then
                // EVSEncode runs.
                if (privateKey != "")
                {
                    string svalue = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("PvtKeyFile");
                    this.PrivateKey = privateKey;
                    CurrentUserData.PrivateKey = privateKey;
                    CurrentUserData.Username = userName.Trim();
                    CurrentUserData.Password = password;
                    objUtil.WriteFile(Obj.sLogPath + IBCOMMON + "\\" + userName.Trim() + "\\", svalue, Util.EncryptPwd(privateKey), Encoding.Unicode, false);
                    Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw", Util.EncryptPwd(privateKey), "String");
                    objUtil.WriteFile(Obj.sLogPath + IBCOMMON + "\\" + userName.Trim() + "\\", userName.Trim() + ".txt", Util.EncryptPwd(password), Encoding.Unicode, false);

                    EncodeCredentials enc = new EncodeCredentials();
                    enc.EVSEncode();
                }
                #region DeduplicationChecking

                string IsDedupServer = string.Empty;
                // The path uses CurrentUserData.Username, which the block above sets only when a
                // key was given. An IsDedupServer value of exactly "1" sets
                // UtilDedup.Instance.IsDedupServer to true; any other value sets it to false.
                objUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath() + IBCOMMON + "\\" + CurrentUserData.Username + "\\",
                                           IBWINSERVERINI, ELMERAIDRIVE, "IsDedupServer", ref IsDedupServer);
                if (IsDedupServer == "1")
                {
                    UtilDedup.Instance.IsDedupServer = true;
                }
                else
                {
                    UtilDedup.Instance.IsDedupServer = false;
                }
                #endregion

                // The quota task is waited on synchronously. A false result undoes the local save:
                // the encrypted file is removed through DeleteEncFile, the HKCU value is deleted,
                // and false is returned.
                Task<bool> t1 = CheckForQuota();
                t1.Wait();
                bool _isDedupAcc = t1.Result;
                if (!_isDedupAcc)
                {
                    string ptry_cnt = string.Empty;
                    // When PTRY_<user> in the common INI reads exactly "10", the too-many-attempts
                    // message is shown. The key is removed and false returned in either case.
                    objUtil.ReadUserProfile(obj.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE,
                                            "PTRY_" + CurrentUserData.Username, ref ptry_cnt);
                    if (ptry_cnt == "10")
                    {
                        loginBaseObj.OnLoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_TOO_MANY_ATTEMPTS"));
                    }
                    objUtil.DeleteEncFile(userName.Trim());
                    Util.DeleteValueFromRegistry("SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw", (RegistryKey)null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.AuthenticatePrivateKey: " + ex.Message.ToString());
                return false;
            }
            this.PrivateKey = privateKey;
            return true;
        }

        /// <summary>
        /// True unless GetQuota(false) returns exactly "Refresh Quota" or throws. A null result
        /// throws at Equals and so also gives false.
        /// </summary>
        private async Task<bool> CheckForQuota()
        {
            try
            {
                Quota quotaObj = new Quota();
                string quota = await quotaObj.GetQuota(false);
                if (quota.Equals("Refresh Quota"))
                {
                    string stmpretuerror = string.Empty;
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
        /// Saves a key the server accepted. KEYSTATUS is compared case-sensitively here, so only
        /// "SET" takes the first branch, while AssignPrivateKey accepts any case. In that branch
        /// the trimmed, encrypted key goes to the PVTKEY file and to both the HKCU and HKLM values,
        /// and the INI is left unchanged, so even a default choice writes "DEFAULTACCOUNT" there.
        /// </summary>
        public void PrivateKeySettings(string privateKey, string UserName, bool IsDefaultPvyKeyChecked)
        {
            try
            {

                GlobalOperation obj = new GlobalOperation();
                string KeyStatus = string.Empty;
                objUtil.ReadUserProfile(obj.sLogPath + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI,
                                        this.ELMERAIDRIVE, "KEYSTATUS", ref KeyStatus);
                if (KeyStatus == "SET")
                {
                    objUtil.WriteFile(obj.sLogPath + IBCOMMON + "\\" + UserName.Trim(), PVTKEY, Util.EncryptPwd(privateKey.Trim()), Encoding.Unicode, false);
                    Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                    Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                    string svalue = "";
                    objUtil.Read_File(obj.sLogPath + IBCOMMON + "\\" + UserName.Trim() + "\\", UserName.Trim() + ".txt", ref svalue);
                    svalue = Util.DecryptPwd(svalue);
                }
                else
                {
                    // Without KEYSTATUS SET, a default choice writes only the two INI entries and
                    // no key. A private choice writes the key to the file and both registry hives
                    // first, then KEYSTATUS SET and KEYTYPE PRIVATE.
                    if (IsDefaultPvyKeyChecked)
                    {
                        objUtil.WriteUserServerProfile("KEYSTATUS", "SET", UserName.Trim());
                        objUtil.WriteUserServerProfile("KEYTYPE", "DEFAULT", UserName.Trim());
                    }
                    else
                    {
                        objUtil.WriteFile(obj.sLogPath + IBCOMMON + "\\" + UserName.Trim(), PVTKEY, Util.EncryptPwd(privateKey.Trim()), Encoding.Unicode, false);
                        Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                        Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, UserName.Trim() + "encw", Util.EncryptPwd(privateKey.Trim()), "String");
                        objUtil.WriteUserServerProfile("KEYSTATUS", "SET", UserName.Trim());
                        objUtil.WriteUserServerProfile("KEYTYPE", "PRIVATE", UserName.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.PrivateKeySettings: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the decrypted saved key, or an empty string when none is found or an error is
        /// logged. The PVTKEY file takes precedence: its presence is tested under the
        /// GlobalOperation log path, while the read goes to CurrentUserData.AppPath. Without the
        /// file, the &lt;user&gt;encw value is looked up in HKCU, then in HKLM.
        /// </summary>
        public string GetPrivateKey(string userName)
        {
            string strPvtKey = string.Empty;
            GlobalOperation obj = new GlobalOperation();
            try
            {
                if (File.Exists(obj.sLogPath + IBCOMMON + "\\" + userName + "\\" + PVTKEY))
                {
                    objUtil.Read_File(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", PVTKEY, ref strPvtKey);
                    strPvtKey = Util.DecryptPwd(strPvtKey);
                }
                else
                {
                    object objpvt = null;
                    // The HKCU lookup spells the key "Software" and the HKLM one "SOFTWARE".
                    // Windows registry key names are case-insensitive, so both reach the key
                    // PrivateKeySettings writes.
                    objpvt = Util.ReadFromRegistry("HKEY_CURRENT_USER", "Software\\" + IDREGPATH, userName.Trim() + "encw");
                    if (objpvt == null)
                    {
                        objpvt = Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw");
                    }
                    if (objpvt != null)
                    {
                        strPvtKey = objpvt.ToString();
                        strPvtKey = Util.DecryptPwd(strPvtKey);
                        objpvt = null;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in PrivateKeyValidationClass.GetPrivateKey: " + ex.Message.ToString());
            }
            return strPvtKey;
        }

    }
}
