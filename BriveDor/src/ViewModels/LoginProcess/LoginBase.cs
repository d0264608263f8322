/*
 * Carries a sign-in through the steps shared by every login path. Subclasses implement Login and
 * DoVaildation and call this base to check the failed-attempt lockout, validate credentials with
 * the server, and then save the signed-in user's state. SetUserDetails writes the user name,
 * encrypted password and private key to INI files, the registry and per-user folders. It detects
 * an account switch by comparing the new name with prevuser, which the constructor reads from INI,
 * notifies background services over TCP, and updates the sync configuration files.
 * CommonThreadStart then fills default INI settings, writes checksum files and starts background
 * status tasks. Outcomes reach callers mainly through the login events, which most methods raise
 * instead of returning a value.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

using Client.Utility;

using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;


using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.LDB;
using IDComponent.NamedPipes;
using IDComponent.Scheduler;
using IDComponent.TCP;
using IDComponent.Utility;

using IDUserControlLib.ViewModels.Utility;

using Sync;


namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// prevuser, bAllowLogin and the lockout timer all live on the instance. A new instance
    /// therefore starts with login allowed and with prevuser freshly read from INI, while the
    /// failure counters persist in INI files across instances.
    /// </summary>
    public abstract class LoginBase
    {
        #region Variables 
        public Util objUtil;
        public HttpConnect objHttps;
        /// <summary>
        /// Supplies sLogPath, sAppPath and sEXEPath for building paths. Several methods create
        /// their own GlobalOperation instead, and they use it the same way.
        /// </summary>
        protected GlobalOperation GlobalOp;
        /// <summary>
        /// The credentials for this attempt, taken from the constructor or replaced through
        /// UpdateUserName and UpdatePassword. SetUserDetails later copies them into CurrentUserData
        /// and the INI and registry entries.
        /// </summary>
        private string userName;
        private string password;
        private bool isSSO = false;
        private bool isGoogleSignIn = false;

        /// <summary>
        /// Not set in this class. CommonThreadStart passes it to DeviceRegistration.GetDeviceList.
        /// </summary>
        protected bool IsAutoLogin;
        protected string AppPath = string.Empty;
        protected string ExePath = string.Empty;
        protected string ProfileName = string.Empty;
        /// <summary>
        /// INI file names and the section name used by the profile reads and writes. Paths are
        /// built as base + IBCOMMON + "\\" for machine-wide files, or base + IBCOMMON + "\\" + user
        /// + "\\" for per-user files.
        /// </summary>
        protected string IBWINSERVERINI = string.Empty;
        protected string IBWINIDRIVEINI = string.Empty;
        protected string ELMERAIDRIVE = string.Empty;
        protected string IBCOMMON = string.Empty;
        protected string IDREGPATH = string.Empty;
        private string errorMsgFromServer;

        internal bool skipMultiAccountCheck = false;
        protected bool isPvtKeyAccount = false;
        /// <summary>
        /// The user name last stored in INI. CheckIfUserNameChanged, SetUserDetails and
        /// SetSyncSettings compare it with the new user to detect an account switch, and
        /// PostLoginActions passes it in the LoginCommand.
        /// </summary>
        string prevuser = string.Empty;
        /// <summary>
        /// Set to false by CheckforRetryCount on the tenth counted failure and back to true by the
        /// timer tick. While it is false, DoBasicValidationUICheck keeps refusing even after five
        /// minutes have passed.
        /// </summary>
        bool bAllowLogin = true;
        private PrivateKeyValidationClass privateKeyValidationObj;

        /// <summary>
        /// Runs the five-minute lockout. It is created stopped in the constructor and started only
        /// by CheckforRetryCount.
        /// </summary>
        System.Timers.Timer timer_LoginCheck;

        /// <summary>
        /// Set by CheckIfUserNameChanged. It is true for a switch to a different account and for
        /// the first login with no stored previous user, and CommonThreadStart passes it to the
        /// device-list request.
        /// </summary>
        public bool IsUserChanged;

        #endregion

        #region Delegates
        public delegate bool CheckIsMultiUserAccountHandler();
        /// <summary>
        /// is2faRequired defaults to true. ValidateUserDetails always passes true;
        /// RaiseLoginSuccessEvent lets the caller choose.
        /// </summary>
        public delegate void LoginCompletedHandler(bool loginStatus, string userName, string passWord, bool is2faRequired = true);
        public delegate void LoginErrorHandler(string errorMessage, string username = "");
        public delegate void LoginPrivateKeyHandler(bool IsNewPrivateKeyRequired, bool IsPrivateKeyConfRequired = false, bool isSSOLogin = false);
        public delegate void LoginStatusHandler(bool loginStatus, string userName, string passWord);
        public delegate void MultiUserAccountHandler(ObservableCollection<string> multiUserList, string notification);
        #endregion

        #region Events
        public event LoginErrorHandler LoginErrorMessageReceived;
        public event LoginCompletedHandler LoginCompleted;
        public event LoginPrivateKeyHandler LoginPrivateKeyRequired;
        public event LoginStatusHandler LoginStatusReceived;
        public event MultiUserAccountHandler MultiUserAccountsReceived;
        public event CheckIsMultiUserAccountHandler CheckIsMultiUserAccount;

        #endregion

        /// <summary>
        /// Copies the application paths and INI names, creates the HTTP and utility helpers, then
        /// reads prevuser from the "username" key under AppPath. That read must happen before
        /// SetUserDetails rewrites the user-name key, or an account switch would go unnoticed.
        /// </summary>
        public LoginBase(string userName, string PassWord, bool isSSO, bool isGoogleSignin = false) //Constructor***
        {
            AppPath = CurrentUserData.AppPath;
            ExePath = CurrentUserData.ExePath;
            ProfileName = CurrentUserData.ProfileName;
            IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            IDREGPATH = ClientConstants.IDREGPATH;

            GlobalOp = new GlobalOperation();
            objHttps = new HttpConnect(GlobalOp.sLogPath, GlobalOp.sEXEPath);
            objUtil = new Util(AppPath, ExePath, ProfileName);
            this.userName = userName;
            this.password = PassWord;
            this.isSSO = isSSO;
            this.isGoogleSignIn = isGoogleSignin;
            this.prevuser = string.Empty;
            objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "username", ref prevuser);
            if (timer_LoginCheck == null) 
            {
                timer_LoginCheck = new System.Timers.Timer();
                // 300000 ms = 5 × 60 × 1000, one lockout period. With no SynchronizingObject set,
                // System.Timers.Timer raises Elapsed on a thread-pool thread.
                timer_LoginCheck.Interval = 300000; //5 mins
                timer_LoginCheck.Elapsed += new System.Timers.ElapsedEventHandler(timer_LoginCheck_Tick);
            }
            
        }

        /// <summary>
        /// isAutologin is forwarded by implementations; the base only reads IsAutoLogin in
        /// CommonThreadStart.
        /// </summary>
        public abstract void Login(bool isAutologin = false);

        public abstract void DoVaildation();

        /// <summary>
        /// Filled by DoServerValidation with whatever error text Cont_login returned, so it may be
        /// empty after a successful call.
        /// </summary>
        public string ErrorMsgFromServer
        {
            get
            {
                return errorMsgFromServer;
            }
            set
            {
                errorMsgFromServer = value;
            }
        }

        /// <summary>
        /// Replaces the password that SetUserDetails will publish, encrypt to disk and pass to
        /// PostLoginActions.
        /// </summary>
        protected internal void UpdatePassword(string pwd)
        {
            password = pwd;
        }

        protected internal string GetPassword()
        {
            return password;
        }

        /// <summary>
        /// Changes only the field. CurrentUserData.Username is updated later, by SetUserDetails.
        /// </summary>
        protected internal void UpdateUserName(string user)
        {
            userName = user;
        }

        /// <summary>
        /// The event is invoked without a null check, so a handler must be attached before this
        /// runs.
        /// </summary>
        public virtual void OnMultiAccReceived(ObservableCollection<string> multiUserList, string notification)
        {
            MultiUserAccountsReceived(multiUserList, notification);
        }

        /// <summary>
        /// Returns whatever the attached handler returns. The event must have a subscriber, since
        /// it is invoked directly.
        /// </summary>
        public bool OnCheckMultiAcc()
        {
            return CheckIsMultiUserAccount();
        }

        /// <summary>
        /// Passes the current userName field as the second handler argument.
        /// </summary>
        public virtual void OnLoginErrorMessageReceived(string error)
        {
            LoginErrorMessageReceived?.Invoke(error, userName);
        }

        /// <summary>
        /// Returns false and raises the too-many-attempts message when the LTRY_ counter for this
        /// user is 10 or more and the lockout is still active. When at least five minutes have
        /// passed and bAllowLogin is true, it instead resets the counter and timestamp and lets the
        /// attempt proceed. Any exception, such as a non-numeric counter, is logged and the method
        /// returns true.
        /// </summary>
        public bool DoBasicValidationUICheck()
        {
            string sMsg = string.Empty;

            try
            {
                string strLogtried = string.Empty;
                // The failure counter lives in the machine-wide INI under sLogPath, keyed per user
                // as "LTRY_" + userName, and is written by CheckforRetryCount.
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRY_" + userName, ref strLogtried);
                if (!string.IsNullOrEmpty(strLogtried))
                {
                     if (Convert.ToInt16(Util.ConvertToType("int16", strLogtried)) >= 10)
                     {
                        // Minutes since the LTRYTIME_ stamp. If no valid stamp exists, the call
                        // writes one for the current time and returns 0, which keeps the user
                        // blocked for another five minutes.
                        double iLoginBlockTime = GetLoginFailedBlockTime(userName, false);
                        // Example: counter "10", stamp taken 6.5 minutes ago, timer already fired
                        // → 6.5 ≥ 5 and bAllowLogin is true → counter reset to "0", stamp cleared,
                        // no message. At 3 minutes, or before the tick, the message is shown.
                        if (iLoginBlockTime >= 5 && bAllowLogin)
                        {                       

                            // Clearing both keys restarts counting from zero, so the next lock
                            // needs ten new failures.
                            objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRY_" + userName, "0");
                            objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRYTIME_" + userName, "");
                        }
                        else
                        {
                            sMsg = LocalizationUtility.GetLocalizedMessage("MSG_TOO_MANY_SIGNIN_ATTEMPTS");
                        }
                     }
                        
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.DoBasicValidationUICheck: " + ex.Message.ToString());
            }

            // The message is raised without a user name, unlike OnLoginErrorMessageReceived.
            if (!string.IsNullOrEmpty(sMsg))
            {
                LoginErrorMessageReceived?.Invoke(sMsg);
                return false;
            }
            return true;
        }
       
        /// <summary>
        /// Returns the minutes elapsed since the stored failure timestamp for the user; bIsPvtKey
        /// selects the PTRYTIME_ key instead of LTRYTIME_. When no stamp can be read or parsed into
        /// at least five parts, it writes the current time to LTRYTIME_ and returns 0. Parse errors
        /// are logged and also give 0.
        /// </summary>
        public double GetLoginFailedBlockTime(string sUsername,bool bIsPvtKey)
        {
            GlobalOperation objOperation = new GlobalOperation();
            try
            {
                string strLoginTime = string.Empty;
                if (!bIsPvtKey)
                {
                    objUtil.ReadUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRYTIME_" + sUsername, ref strLoginTime);
                }
                else
                {
                    objUtil.ReadUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PTRYTIME_" + sUsername, ref strLoginTime);
                }
                
                if (!string.IsNullOrEmpty(strLoginTime))
                {
                    // The stamp is stored as month/day/year/hour/minute/second, as written below
                    // and by CheckforRetryCount, so splitting on '/' yields six parts.
                    string[] time_array = strLoginTime.Split("/".ToCharArray());
                    if (time_array.Length >= 5)
                    {
                        //Convert to datetime
                        DateTime modifieddate = new DateTime(

                                    int.Parse(Util.ConvertToType("Int32",time_array[2])),
                                    int.Parse(Util.ConvertToType("Int32",time_array[0])),
                                    int.Parse(Util.ConvertToType("Int32",time_array[1])),
                                    int.Parse(Util.ConvertToType("Int32",time_array[3])),
                                    int.Parse(Util.ConvertToType("Int32",time_array[4])),
                                    int.Parse(Util.ConvertToType("Int32",time_array[5]))
                                 );

                        // "Now" is rebuilt from whole seconds so milliseconds do not count.
                        // Example: stamp at 10:02:00 and now 10:08:30.7 → 6.5 minutes.
                        TimeSpan ts = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second) - modifieddate;
                        return ts.TotalMinutes;
                    }
                }

                // Month and day are zero-padded and the year is four digits; hour, minute and
                // second are written unpadded. int.Parse above reads both forms.
                objUtil.WriteUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRYTIME_" + sUsername, DateTime.Now.Month.ToString("00") +
       "/" + DateTime.Now.Day.ToString("00") +
       "/" + DateTime.Now.Year.ToString("0000") +
       "/" + DateTime.Now.Hour.ToString() +
       "/" + DateTime.Now.Minute.ToString() +
       "/" + DateTime.Now.Second.ToString());
                    
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.GetLoginFailedBlockTime: " + ex.Message.ToString());
            }
            // Reached after the new stamp has been written or after an exception, so callers see 0
            // elapsed minutes.
            return 0;
        }

        /// <summary>
        /// Empty in the base. Subclasses that support private keys override it.
        /// </summary>
        public virtual void AuthenticatePrivateKey(string userName, string passWord,string privateKey,string confirmPrivateKey="",bool isDefaultPvtKeyChecked = false)
        {
            
        }

        /// <summary>
        /// Forwards the three flags unchanged to LoginPrivateKeyRequired subscribers, if any.
        /// </summary>
        public void RaisePrivateKeyEvent(bool isnewpvtkeyRequied, bool ispvtKeyConfigrequired,bool isSSOLogin = false)
        {
            LoginPrivateKeyRequired?.Invoke(isnewpvtkeyRequied, ispvtKeyConfigrequired,isSSOLogin);
        }

        /// <summary>
        /// Raises LoginCompleted and then LoginStatusReceived with the same state, user and
        /// password. Each event is null-checked, so either may have no subscriber.
        /// </summary>
        public void RaiseLoginSuccessEvent(string userName, string password, bool loginState, bool is2faRequired = true)
        {
            LoginCompleted?.Invoke(loginState, userName, password, is2faRequired);
            LoginStatusReceived?.Invoke(loginState, userName, password);
        }

        /// <summary>
        /// Publishes a successful login. It stores the private key, sets the logged-in flag and
        /// CurrentUserData, detects an account switch, writes the user name and encrypted password
        /// to disk, notifies services, applies sync settings and, for application type 1 without a
        /// private cloud, updates the sync config files. The whole body sits in one try, so an
        /// exception at any step is logged and every later step is skipped.
        /// </summary>
        public virtual void SetUserDetails(bool bWritetoINIFile)
        {
            try
            {
                objUtil.WriteUITrace("LoginBase: SetUserDetails call");
                // Runs first so that CurrentUserData.PrivateKey is set before the sync
                // configuration below copies it.
                SetKeyDetailsForAccount();
                GlobalOperation objOperation = new GlobalOperation();
                Client.Utility.UserDetails.GetUserDetailsObj().bLogedin = true;
                CurrentUserData.Username = userName;
                // The signed-in user's password, which the two-step verification calls send.
                CurrentUserData.Password = password;
                // The device ID is looked up for the new user name just assigned above.
                CurrentUserData.DeviceId = objUtil.GetDeviceInfo(userName).DeviceID;

                // Must follow the CurrentUserData.Username assignment, because it compares that
                // value with prevuser. On a switch it also sets prevuser to the new name.
                CheckIfUserNameChanged(objOperation);
                if (bWritetoINIFile)
                {
                    // The EmailUserName key is written only when bWritetoINIFile is true.
                    objUtil.WriteUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", this.userName.Trim());

                    //To check if the user has changed for backup readaccess
                    prevuser = string.Empty;
                    // Re-reads the old name from the UserName key before it is overwritten a few
                    // lines below. Without this read, the prevuser comparisons that follow would
                    // no longer see the previous account.
                    objUtil.ReadUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref prevuser);
                }

                //To check if the user has changed for backup readaccess
                bool written = objUtil.WriteUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", userName);
                // If the first write fails, it is retried up to three more times with a 500 ms
                // pause after each failure. That blocks this thread for at most 1.5 s, and the
                // trace attempt number is 0-based.
                if (!written)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if(objUtil.WriteUserProfile(objOperation.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", userName))
                        {
                            objUtil.Write_UITrace("SetUserDetails.UserName INI SUCCESS attempt: " + i.ToString());
                            break;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                }
                // Stores the encrypted password as <sLogPath>IBCOMMON\<user>\<user>.txt in
                // Unicode; user names are trimmed for the path.
                objUtil.WriteFile(objOperation.sLogPath + IBCOMMON + "\\" + userName.Trim() + "\\", userName.Trim() + ".txt", Util.EncryptPwd(password), Encoding.Unicode, false);

                string strFirstLognPage_Intial_Instale = string.Empty;
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "FirstLogin", ref strFirstLognPage_Intial_Instale);

                // If bWritetoINIFile was false and CheckIfUserNameChanged already replaced
                // prevuser with the new name, this check and the one in SetSyncSettings see no
                // change.
                if (!string.IsNullOrEmpty(prevuser) && !prevuser.Equals(userName))
                {
                    ViewModelService.Instance.IsBackupUserChanged = true;
                }
                // Sends the login to the background service, registers the local database manager
                // and records the current login in the registry, before the sync settings are
                // applied.
                PostLoginActions(userName, password);

                SetSyncSettings();

                string strDataCenter = string.Empty;
                objUtil.ReadUserProfile(objOperation.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref strDataCenter);
                // Only the exact text PRIVATECLOUD, in any case, sets bPrivateCloud. A missing key
                // or any other value clears the flag, so the value is recomputed on every login.
                if (!string.IsNullOrEmpty(strDataCenter) && strDataCenter.ToUpper() == "PRIVATECLOUD")
                {
                    Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud = true;
                }
                else
                {
                    Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud = false;
                }

                // The sync config files are touched only for application type 1 accounts not
                // hosted on a private cloud.
                if (Client.Utility.UserDetails.IDRIVEAPPLICATION == 1 && !Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud)
                {

                    string userSettingsFile = PathEngine.GetSyncConfigFullFilePath(CurrentUserData.Username);
                     
                    // When PathEngine returns no path, the file is assumed to be in the user's
                    // folder under sLogPath, named by Util.SyncConfigFile.
                    if (string.IsNullOrEmpty(userSettingsFile))
                            userSettingsFile = GlobalOp.sLogPath + IBCOMMON + "\\" + Client.Utility.UserDetails.GetUserDetailsObj().sUsername + "\\" + Util.SyncConfigFile(GlobalOp.sLogPath);
                        
                    var configFilePath = PathEngine.GetSyncAppDataFullFilePath(CurrentUserData.Username);

                    string sKeyType = string.Empty;
                    objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "KEYTYPE", ref sKeyType);

                    if (!string.IsNullOrEmpty(CurrentUserData.PrivateKey))
                    {
                        string syncPvtKey = CurrentUserData.PrivateKey.Equals("DEFAULT", StringComparison.CurrentCultureIgnoreCase)
                                          ? ConfigurationValue.DefaultEncryptionKeyObfuscated.ToString()
                                          : CurrentUserData.PrivateKey;

                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mEncryptionKey, syncPvtKey);
                    }

                    string str_proxy_ip = string.Empty;
                    string str_proxy_user = string.Empty;
                    string str_proxy_port = string.Empty;
                    string proxy_setting = string.Empty;
                    // Proxy values come from the "Proxy" section of the machine-wide INI. Each one
                    // is copied only when present, so empty INI values never clear an existing
                    // sync setting.
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyType", ref proxy_setting);
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyName", ref str_proxy_ip);
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyUser", ref str_proxy_user);
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyPort", ref str_proxy_port);

                    if (!string.IsNullOrEmpty(str_proxy_ip))
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mProxyHost, str_proxy_ip);
                    }
                    if (!string.IsNullOrEmpty(str_proxy_user))
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mProxyUser, str_proxy_user);
                    }
                    if (!string.IsNullOrEmpty(str_proxy_port))
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mProxyPort, str_proxy_port);
                    }
                    if (!string.IsNullOrEmpty(proxy_setting))
                    {
                        // Example: "manual" → Manual, "AUTO" → Auto, and any other non-empty text
                        // → NoProxy.
                        ConfigurationValue mProxyType = proxy_setting.Equals("Manual", StringComparison.CurrentCultureIgnoreCase) ? ConfigurationValue.Manual
                                  : proxy_setting.Equals("Auto", StringComparison.CurrentCultureIgnoreCase) ? ConfigurationValue.Auto
                                  : ConfigurationValue.NoProxy;  
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mProxyType,mProxyType.ToString());

                    }

                    //set all appdata setting
                    objUtil.Write_UITrace("update loggedinstatus key");
                    // Marks the user as logged in within the sync AppData file before both files
                    // are flagged TDS_NOHASH.
                    PerformOperationsWithDelayAsync(configFilePath);
                    objUtil.Write_UITrace("updated loggedinstatus key");
                    UserSettingsReaderWriter.SetConfigurationValue(configFilePath, ConfigurationKey.mSettingsUpdationStatus, "TDS_NOHASH");
                    UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mSettingsUpdationStatus, "TDS_NOHASH");


                }

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.SetUserDetails: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Created on first access with this instance as its owner and reused afterwards.
        /// SetKeyDetailsForAccount reads the backing field directly, not this property.
        /// </summary>
        public PrivateKeyValidationClass PrivateKeyValidationObj
        {
            get
            {
                if (privateKeyValidationObj == null)
                {
                    privateKeyValidationObj = new PrivateKeyValidationClass(this);
                }
                return privateKeyValidationObj;
            }
        }

        /// <summary>
        /// Saves the key held by PrivateKeyValidationObj: an encrypted key file in the user's log
        /// folder, an encrypted registry value named &lt;user&gt;encw under HKCU, KEYSTATUS and
        /// KEYTYPE in the server profile, and CurrentUserData.PrivateKey. Exceptions are logged and
        /// the remaining steps are skipped.
        /// </summary>
        protected void SetKeyDetailsForAccount()
        {

            #region Variables
            GlobalOperation objOperation = new GlobalOperation();
            #endregion

            try
            {
                objUtil.WriteUITrace("SetKeyDetailsForAccount");
                string pvtKeyFileName = ResourceDictionary.Resources.GetResource("PvtKeyFile");
                //Set user reg entry for Private key
                if(privateKeyValidationObj.PrivateKey != "")
                {
                    // Runs only when a key other than an empty string has been set. With no key,
                    // nothing is written and CurrentUserData.PrivateKey keeps its previous value.
                    objUtil.WriteFile(objOperation.sLogPath + IBCOMMON + "\\" + userName.Trim() + "\\", pvtKeyFileName, Util.EncryptPwd(privateKeyValidationObj.PrivateKey), Encoding.Unicode, false);
                    Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, userName.Trim() + "encw", Util.EncryptPwd(privateKeyValidationObj.PrivateKey), "String");
                    objUtil.WriteUserServerProfile("KEYSTATUS", "SET", userName.Trim());
                    // The value "DEFAULTACCOUNT" is recorded as KEYTYPE DEFAULT; every other key
                    // is recorded as PRIVATE.
                    objUtil.WriteUserServerProfile("KEYTYPE", privateKeyValidationObj.PrivateKey == "DEFAULTACCOUNT" ? "DEFAULT" : "PRIVATE", userName.Trim());
                    CurrentUserData.PrivateKey = privateKeyValidationObj.PrivateKey;
                }

               
               
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SetKeyDetailsForAccount: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Adjusts the per-user sync flags after login, for application type 1 only. A photos-only
        /// license turns sync off and stops there. Otherwise an account switch requests a sync
        /// restart, and a pending SyncPasswordReset clears the sync token and asks the service to
        /// fetch its settings again.
        /// </summary>
        private void SetSyncSettings()
        {
            try
            {
                if (UserDetails.IDRIVEAPPLICATION == 1)
                {
                    string str_sync_status = string.Empty;
                    objUtil.ReadUserServerProfile(userName, "LICENSE", ref(str_sync_status));

                    // The LICENSE value is compared lowercased, so any casing of the photos
                    // license matches. Both sync flags go to "0" and RestartSync is cleared.
                    if (str_sync_status.ToLowerInvariant() == "brivedor-photos")
                    {
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username+"\\", IBWINSERVERINI, "Sync", "HasSyncAccount", "0");
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username+"\\", IBWINSERVERINI, "Sync", "SyncEnabled", "0");
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Sync", "RestartSync", "0");
                        return;
                    }

                    //Set the bRestartSync flag to 1 when user has switched accounts.
                    if (!string.IsNullOrEmpty(CurrentUserData.Username) && (string.Compare(prevuser, CurrentUserData.Username, true) != 0))
                    {
                        // The comparison ignores case and is also true when prevuser is empty.
                        // Example: prevuser "a@x", new user "A@X" → no restart; prevuser empty →
                        // restart.
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Sync", "RestartSync", "1");
                        //To restart sync process to refresh online sync service connection (for old open conn)
                        TCPClientOperations.Instance.SendMessage(new TCPCommand(Commands.RestartSyncService, "1"));
                    }

                    string str_sync_pwd_reset = string.Empty;

                    objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", ref str_sync_pwd_reset);
                    // Only the exact value "1" triggers the reset. The flag is written back to "0"
                    // below, so the reset is applied once.
                    if (str_sync_pwd_reset == "1")
                    {
                     
                        // The sync config path here is built from AppPath and the user folder, not
                        // from PathEngine as in SetUserDetails.
                        UserSettingsReaderWriter.SetConfigurationValue(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\" + Util.SyncConfigFile(CurrentUserData.AppPath), ConfigurationKey.mSyncToken, string.Empty);
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", "1");
                        objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\", IBWINSERVERINI, "Sync", "SyncPasswordReset", "0");
                        TCPClientOperations.Instance.SendMessage(new TCPCommand(Commands.GET_SYNC_SETTINGS, "0"));
                    }

                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Login.SetSyncSettings: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes LoggedInStatus "True" to the given AppData config file twice, logging each write.
        /// It runs on the caller's thread and returns nothing; exceptions are logged.
        /// </summary>
        private void PerformOperationsWithDelayAsync(string configFilePath)
        {
            try
            {
                objUtil.Write_UITrace("Sync AppData configFilePath : " + configFilePath);
                UserSettingsReaderWriter.SetConfigurationValue(configFilePath, ConfigurationKey.mLoggedInStatus, "True");
                objUtil.Write_UITrace("Updated LoggedInStatus to true first time");
                Task.Delay(1000);

                UserSettingsReaderWriter.SetConfigurationValue(configFilePath, ConfigurationKey.mLoggedInStatus, "True");
                objUtil.Write_UITrace("Updated LoggedInStatus to true second time");
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.PerformOperationsWithDelayAsync: " + ex.Message.ToString());
            }
        }


        /// <summary>
        /// Compares prevuser with the trimmed CurrentUserData.Username, ignoring case. On a real
        /// switch it clears the previous user's schedule record, stops the remote-management
        /// service for the Windows user and notifies ApplicationClose. A missing prevuser counts as
        /// a change without that cleanup. When CurrentUserData.Username is empty, IsUserChanged is
        /// left as it was.
        /// </summary>
        private void CheckIfUserNameChanged(GlobalOperation objOper)
        {
            try
            {
                if (!string.IsNullOrEmpty(CurrentUserData.Username))
                {
                    //TO CHECK IF USER IS NOT CHANGED
                    if (!string.IsNullOrEmpty(prevuser) && (prevuser.ToLowerInvariant() != CurrentUserData.Username.Trim().ToLowerInvariant()))
                    {
                       string appPath = objOper.sAppPath + "\\";
                        // The Windows account name is stripped of special characters before being
                        // used as the schedule owner.
                        new SchBackup(objOper.sLogPath, appPath).DeletePrevUserRecord(this.userName, Util.StripSpecialChars(Environment.UserName));

                        //Stop Remote Management Service because of Username Change
                        string stripuser = Util.StripSpecialChars(Environment.UserName);
                        TCPClientWrapper.Instance.SendMessage(new TCPCommand(IDComponent.TCP.Commands.StopRemPrevSer, stripuser));

                        var applicationClose = new BriveDor.ViewModels.Utility.ApplicationClose();
                        // The event args carry the old and new names, so prevuser is updated only
                        // after this call.
                        applicationClose.LoginChanged(this, new Util.UserChangedEventArgs(prevuser, this.userName));
                        prevuser = CurrentUserData.Username;
                        IsUserChanged = true;
                    }
                    else if (string.IsNullOrEmpty(prevuser) && !string.IsNullOrEmpty(CurrentUserData.Username))
                    {
                        // First login on this profile: nothing to clean up, but callers still
                        // treat the user as new.
                        IsUserChanged = true;
                    }
                    else
                    {
                        IsUserChanged = false;
                    }
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.CheckIfUserNameChanged: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Notifies services about the login and records it locally. The order matters only for
        /// logging, since an exception at any step skips the rest.
        /// </summary>
        private void PostLoginActions(string userName,string Password)
        {
            try
            {
                // Carries the previous user so the receiver can tell a switch from a repeat login.
                TCPClientOperations.Instance.SendMessage(new LoginCommand(true, userName,prevuser));
                // The database manager is keyed by the current profile name, stripped of special
                // characters, and the user name.
                ManageDBWrapper.Instance.AddDBManager(Util.StripSpecialChars(Util.GetCurrentProfilename()), userName);
                TCPClientWrapper.Instance.SendMessage(new RemoteManageStatusCommand(userName, "0"));
                //Raise flag for multipc inifile
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MultiPC", "1");
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalDBVer", "1");

                //HKCU reg entry EMAILID
                Util.WriteIntoRegistry("HKEY_CURRENT_USER", "SOFTWARE\\" + IDREGPATH, "CurrLogin", userName.Trim(), "String");
                //HKLM reg entry EMAILID
                Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + IDREGPATH, "CurrLogin", userName.Trim(), "String");
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.PostLoginActions: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Private-key retry count, loaded from the PTRY_ key by CommonThreadStart; 0 when the key
        /// is missing.
        /// </summary>
        public int NPvtRetryCnt { get; set; }

        /// <summary>
        /// When true, CreateChecksumfiles writes nothing.
        /// </summary>
        public bool IsForcedLogin { get; set; }

        #region Main Logic
        /// <summary>
        /// Runs the post-login setup in a fixed order: first-login handling, enumeration type, INI
        /// defaults, the private-key retry count, a database status update, device registration for
        /// dedup servers, checksum files and the final INI writes. The OS check and upload-rate
        /// calculation then start on background tasks. An exception stops the sequence and is
        /// logged.
        /// </summary>
        public void CommonThreadStart(ReadWriteLoginDetails readWriteLogin)
        {
            DeviceRegistration devreg = new DeviceRegistration();
            try
            {
                readWriteLogin.DoFirstLogin();
                readWriteLogin.SetEnumerationType();
                WriteSettingInitializations();
                string strPvtRetryCnt = string.Empty;
                // A missing key gives 0; a non-numeric value throws and ends the whole sequence in
                // the catch below.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PTRY_" + CurrentUserData.Username, ref strPvtRetryCnt);
                if (!string.IsNullOrEmpty(strPvtRetryCnt))
                {
                    NPvtRetryCnt = Convert.ToInt16(Util.ConvertToType("int16", strPvtRetryCnt));  //Pvt key retry count
                }
                else
                {
                    NPvtRetryCnt = 0;
                }
                // The database status update always runs for non-dedup servers. For dedup servers
                // it runs only when IsCompressionEnabled is not yet set for the user. It is
                // started with Task.Run and not awaited.
                if (!UtilDedup.Instance.IsDedupServer)
                {
                    EVSOperations.EVSDBStatus objDBStatus = new EVSOperations.EVSDBStatus();
                    Task.Run(() => { objDBStatus.UpdateDBStatus(); });
                }
                else
                {
                    string strDBEncSet = "";
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", CurrentUserData.Username + "\\" + IBWINSERVERINI, ELMERAIDRIVE, "IsCompressionEnabled", ref strDBEncSet);
                    if (string.IsNullOrEmpty(strDBEncSet))
                    {
                        EVSOperations.EVSDBStatus objDBStatus = new EVSOperations.EVSDBStatus();
                        Task.Run(() => { objDBStatus.UpdateDBStatus(); });
                    }
                }

                if (UtilDedup.Instance.IsDedupServer)
                {
                    // IsUserChanged here is the value last set by CheckIfUserNameChanged.
                    devreg.GetDeviceList(readWriteLogin, IsUserChanged, IsAutoLogin);

                }

                // Runs before InifileWritings and synchronously, unlike the two tasks started
                // after it.
                CreateChecksumfiles();
                readWriteLogin.InifileWritings();
                Task.Run(() => { CheckforWin7(); });
                Task.Run(() => { objUtil.CalculateUploadRate(); });

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.CommonThreadStart: " + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Writes ISCPUTHROTTLE = "1" and reads the LOS status when the OS reports a major version
        /// of at least 6 and a minor version of at least 2; otherwise it writes "0".
        /// </summary>
        private void CheckforWin7()
        {
            try
            {
                GlobalOperation objOper = new GlobalOperation();
                Util util = new Util(objOper.sLogPath, objOper.sEXEPath);
                // Example: version 6.3 → "1"; 6.1 → "0".
                if ((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Version.Minor >= 2))
                {
                    util.WriteUserProfile(objOper.sAppPath + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ISCPUTHROTTLE", "1");
                    objUtil.GetLOSstatus();
                }
                else
                {
                    util.WriteUserProfile(objOper.sAppPath + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ISCPUTHROTTLE", "0");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.CheckforWin7: " + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Writes a checksum of the lowercased, encoded user name to &lt;user&gt;_chk. If the
        /// ibwtemptxt file has content, it also writes that content's checksum to ibwtemptxt_chk,
        /// both in ASCII. An empty checksum stops the method without writing later files.
        /// </summary>
        private void CreateChecksumfiles()
        {
            GlobalOperation objOperation = new GlobalOperation();
            string meta_content = string.Empty;
            try
            {
                if (IsForcedLogin) return;

                // Lowercasing with the invariant culture makes the checksum the same for any
                // casing of the name.
                string str_String_mhash = Util.CreateChecksumForString(Util.GetEncodedString(CurrentUserData.Username.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
                if (string.IsNullOrEmpty(str_String_mhash))
                    return;

                // The folder and file name come from objOperation.sUsername, while the hashed
                // value comes from CurrentUserData.Username.
                objUtil.WriteFile(objOperation.sAppPath + IBCOMMON + "\\" + objOperation.sUsername + "\\", objOperation.sUsername + "_chk", str_String_mhash, Encoding.ASCII, false);


                // The content is read as Unicode; an empty or missing file leaves meta_content
                // empty and skips the second checksum.
                objUtil.File_ReadLineAll(objOperation.sAppPath + IBCOMMON + "\\" + objOperation.sUsername + "\\", "ibwtemptxt", false, Encoding.Unicode, 0, ref meta_content);
                if (!string.IsNullOrEmpty(meta_content))
                {
                    string str_String_metahash = Util.CreateChecksumForString(meta_content);
                    if (string.IsNullOrEmpty(str_String_metahash))
                        return;

                    objUtil.WriteFile(objOperation.sAppPath + IBCOMMON + "\\" + objOperation.sUsername + "\\", "ibwtemptxt_chk", str_String_metahash, Encoding.ASCII, false);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.CreateChecksumfiles: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// For each of the three per-user folders under AppPath that the process cannot write to,
        /// it asks the file-writer named-pipe service to grant permissions. Folders that are
        /// already writable are skipped.
        /// </summary>
        protected void GrantPermissions()
        {
            try
            {
                string[] folderArr = { "LDBNEW", "ValvoTroData", "ContextMenu" };

                foreach (var s in folderArr)
                {
                    if (!Util.HasWritePermission(CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\" + s))
                    {
                        FileWriterMessage fileWriterMsg = new FileWriterMessage()
                        {
                            FolderPath = CurrentUserData.AppPath + IBCOMMON + "\\" + userName + "\\" + s,
                            Command = FileWriterCommand.GrantPermissions,
                        };
                        var obj = FileWriterPipeClient.Instance;
                        // The message goes through the shared FileWriterPipeClient instance, one
                        // request per folder that fails the check.
                        obj.Send(fileWriterMsg, true);

                    }

                }
                objUtil.Write_UITrace("Checked write permission to DB, sync, contextmenu");
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.GrantPermissions: " + ex.Message.ToString());
            }
        }

        #endregion


        #region Methods
        /// <summary>
        /// Sends the credentials to the server with the current proxy status and returns its
        /// verdict, storing any error text in errorMsgFromServer. On success it saves the mapped
        /// sync account: user name, password and alert setting in the sync config files, flags in
        /// the per-user server INI, and the sync name and password in UserDetails. Exceptions are
        /// logged and give false.
        /// </summary>
        protected bool DoServerValidation(string userName, string password)
        {
            try
            {
                string error_msg = string.Empty;
                Authentication objAuth = new Authentication(GlobalOp.sLogPath, GlobalOp.sEXEPath);
                SyncLoginOutData objSyncData = new SyncLoginOutData();

                // Both config paths are resolved before the call so they can be written as soon as
                // the server answers.
                bool proxy_status = GlobalOp.GetProxyStatus();
                bool status;
                string userSettingsFile = PathEngine.GetSyncConfigFullFilePath(userName);
                string configFilePath = PathEngine.GetSyncAppDataFullFilePath(userName);


                status = objAuth.Cont_login(userName, password, proxy_status, ref error_msg, ref objSyncData, "AppLogin");
                // Stored whether or not the login succeeded.
                errorMsgFromServer = error_msg;

                if (status)
                {
                    // A mapped sync user marks the account as having sync; its absence writes
                    // HasSyncAccount = "0".
                    if (!string.IsNullOrEmpty(objSyncData.strMappedSyncUser))
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mSettingsUpdationStatus, "TDS_NOHASH");
                        UserSettingsReaderWriter.SetConfigurationValue(configFilePath, ConfigurationKey.mSettingsUpdationStatus, "TDS_NOHASH");

                        // Updating Sync username and named pipe name to new API format, this values will be used till the 1st sync api call is success, once this 1st API call is success
                        // value will be over-written in ClientPreference API Setting's class using the values returned from the Server
                        // here the namedpipe for sync is set in new format bcoz the creation of sync namedpipe is happening based on enable sync checkbox value received in ClientPreference API
                        // when the first time sync-service starts in new spanel with login after upgrading to new API format.

                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mUsername, objSyncData.strMappedSyncUser);
                        // The pipe name has the form \\.\pipe\SyncReceiver followed by the value
                        // of Util.CurrentUser for the application path.
                        UserSettingsReaderWriter.SetConfigurationValue(configFilePath, ConfigurationKey.CU_PIPENAME, @"\\.\pipe\" + string.Format("SyncReceiver{0}", Util.CurrentUser(GlobalOp.sAppPath)));
                        //Set flag in ini file
                        objUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, "Sync", "SYNCUSER", objSyncData.strMappedSyncUser);
                        objUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, "Sync", "HasSyncAccount", "1");
                        UserDetails.GetUserDetailsObj().sSyncUsername = objSyncData.strMappedSyncUser;
                    }
                    else
                    {
                        //Set flag in ini file
                        objUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + userName.Trim() + "\\", IBWINSERVERINI, "Sync", "HasSyncAccount", "0");
                    }

                    // Password and alert values are copied only when the server returned them, so
                    // missing values keep earlier settings.
                    if (!string.IsNullOrEmpty(objSyncData.strMappedSyncUserPwd))
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mPassword, objSyncData.strMappedSyncUserPwd);
                        UserDetails.GetUserDetailsObj().sSyncPassword = objSyncData.strMappedSyncUserPwd;
                    }

                    if (!string.IsNullOrEmpty(objSyncData.strSyncPNS))
                    {
                        UserSettingsReaderWriter.SetConfigurationValue(userSettingsFile, ConfigurationKey.mSyncAlert, objSyncData.strSyncPNS);
                    }
                }
                return status;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.DoServerValidation: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads ACCSTATUS and ACCBLOCKED from the user's server INI and picks the first matching
        /// error message. C, E and M are checked before the block flag. For backup or DR
        /// applications it then checks the OLDIDRIVEUSER value. With no message it raises
        /// LoginCompleted, otherwise LoginErrorMessageReceived with the user name.
        /// </summary>
        public void ValidateUserDetails(string userName, string pwd, bool loginState)
        {
            try
            {
                string strAccInfo = string.Empty;
                string strAccBlock = string.Empty;
                string message = string.Empty;
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCSTATUS", ref strAccInfo);
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCBLOCKED", ref strAccBlock);

                // Status "C" produces the code "5" rather than localized text; the handler
                // receives the code as the message.
                if (strAccInfo == "C")
                    message = "5";
                else if (strAccInfo == "E")
                    message = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_EXPIRE"), userName);
                else if (strAccInfo == "M")
                    message = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_UNDER_MAINT"), userName);
                else if (strAccBlock.ToLowerInvariant() == "y")
                    message = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_SUB_ACCT_BLOCKED"), userName);
                else if (UserDetails.IDRIVEAPPLICATION == (int)UserDetails.EApplicationType.BACKUP || UserDetails.IDRIVEAPPLICATION == (int)UserDetails.EApplicationType.DR)
                {
                    //Check For OLDIDRIVEUSER value
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "OLDIDRIVEUSER", ref strAccInfo);
                    // strAccInfo is reused to hold OLDIDRIVEUSER. Values 1 to 3 select localized
                    // messages that name the user.
                    if (strAccInfo == "1")
                        message = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_ACCT_CREATED_PRIOR_DOWNLOAD"), userName);
                    else if (strAccInfo == "2")
                        message = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_ACCT_CREATED_PRIOR"), userName);
                    else if (strAccInfo == "3")
                        message = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_ACCT_CREATED_PRIOR_DOWNLOAD_IDMAC"), userName);
                    else if (!isSSO && !isGoogleSignIn)
                    {
                        // For backup and DR applications, when OLDIDRIVEUSER is not 1 to 3, the
                        // code "4" is sent without a user name and LoginCompleted is not raised.
                        message = "4";
                        LoginErrorMessageReceived(message);
                        return;
                    }
                    else
                    {
                        if (isGoogleSignIn)
                        {
                            // Google sign-in is checked before SSO, so "8" wins if both flags are
                            // set; SSO alone gives "7".
                            message = "8";
                            LoginErrorMessageReceived(message);
                            return;
                        }
                        else if (isSSO)
                        {
                            message = "7";
                            LoginErrorMessageReceived(message);
                            return;
                        }
                        else
                        {
                            message = "2";
                            LoginErrorMessageReceived(message);
                        }
                    }
                }

                // Reached only when no earlier branch returned. The success path always passes
                // true for two-step verification.
                if (string.IsNullOrEmpty(message))
                {
                    LoginCompleted?.Invoke(loginState, userName, pwd, true);
                }
                else
                {
                   LoginErrorMessageReceived(message, userName);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.ValidateUserDetails: " + ex.Message.ToString());
            }

        }

        public void ErrorMessageCheck()
        {
            string clickHere = LocalizationUtility.GetLocalizedMessage("MSG_PREF");
            string url = LocalizationUtility.GetLocalizedMessage("MSG_WWW_ID_COM");
            string clickResponse = LocalizationUtility.GetLocalizedMessage("MSG_CLICK");
            string clickContact = LocalizationUtility.GetLocalizedMessage("MSG_CONTACT");
            string reactivate = LocalizationUtility.GetLocalizedMessage("MSG_RE_ACTIVATE");
            string setting = LocalizationUtility.GetLocalizedMessage("MSG_CLICK_HERE");
        }
        /// <summary>
        /// Records the current profile and makes sure the base INI keys exist. The full default set
        /// is written only when COMP is missing, which acts as the marker that defaults were never
        /// applied. MultiPC is forced to "1" on every call, while IGNOREPROTECTIONERRORS and
        /// MULTIENGINE default to "1" only when empty.
        /// </summary>
        public void WriteSettingInitializations()
        {
            try
            {
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", (Util.StripSpecialChars(Util.GetCurrentProfilename())));
                #region ibwin.ini new entries

                string val = string.Empty;
                //Compression
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "COMP", ref val);
                // An existing COMP value, even "0", skips all defaults, so user-changed settings
                // survive later logins.
                if (string.IsNullOrEmpty(val))
                {
                    SetDefaultINIKeys();
                }
                //Multi PC
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MultiPC", "1");

                //Retry for open file error
                val = string.Empty;
                // Checked on every call, not only on first setup, so a deleted key is restored to
                // "1".
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "IGNOREPROTECTIONERRORS", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "IGNOREPROTECTIONERRORS", "1");
                }

                //Multi Engine
                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MULTIENGINE", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MULTIENGINE", "1");//Backward Compatibility Cases
                }

                #endregion
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.WriteSettingInitailisations: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes default values for keys that are empty. TempFolder, ENCON, FILEVER and DECRYPT
        /// are overwritten unconditionally. ENCON and MIRROR go to the per-user server INI; the
        /// rest go to the machine-wide INI under AppPath.
        /// </summary>
        void SetDefaultINIKeys()
        {
            #region Variables
            string val = string.Empty;
            #endregion

            try
            {
                #region ibwin.ini new entries

                //Compression
                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "COMP", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "COMP", "0");
                }


                //Incremental
                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "INC", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "INC", "0");
                }
                //Compress check key
                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UNCOMP", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UNCOMP", "0");//None
                }


                //Auto Connect
                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOCON", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOCON", "1");
                }


                //Temporary Download location
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "TempFolder", ExePath + "\\IBWINTEMP");

                //Encryptionkey check Implementation
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ENCON", "0");



                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ConsiderBatteyLevel", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ConsiderBatteyLevel", "0");
                }


                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SHUTDOWN", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SHUTDOWN", "0");
                }

                val = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", "1");
                }

                // Written on every call, so these two keys are reset to "0" whenever the defaults
                // run.
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "FILEVER", "0");
                objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DECRYPT", "0");

                val = string.Empty;
                // MIRROR defaults to "1" in the user's server INI, unlike the "0" defaults above.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref val);
                if (string.IsNullOrEmpty(val))
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", "1");
                }

                #endregion
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.SetDefaultINIKeys: " + ex.Message.ToString());
            }

        }



        /// <summary>
        /// Records one more failed login for the current user. It reads LTRY_, adds one and writes
        /// it back. On exactly the tenth failure it also stamps LTRYTIME_, blocks login and starts
        /// the five-minute timer. Example: stored "9" → "10" → stamp and block; stored "10" → "11",
        /// no new stamp.
        /// </summary>
        public void CheckforRetryCount()
        {
            string iLoginRetryCnt = string.Empty;
            int iRetryCount=0;
            try
            {
                {
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRY_" + userName, ref iLoginRetryCnt);
                    if (!string.IsNullOrEmpty(iLoginRetryCnt))
                    {
                        // A missing key counts as 0; a non-numeric value throws, and the exception
                        // is logged with nothing written.
                        iRetryCount = Convert.ToInt16(Util.ConvertToType("int16",iLoginRetryCnt));
                    }
                    iRetryCount = iRetryCount + 1;
                    objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRY_" + userName, iRetryCount.ToString());
                    // Equality, not ≥, so the stamp and the timer are set only once per lock.
                    // DoBasicValidationUICheck resets the counter to 0 afterwards.
                    if (iRetryCount == 10)
                    {
                        objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRYTIME_" + userName, DateTime.Now.Month.ToString("00") +
                 "/" + DateTime.Now.Day.ToString("00") +
                 "/" + DateTime.Now.Year.ToString("0000") +
                 "/" + DateTime.Now.Hour.ToString() +
                 "/" + DateTime.Now.Minute.ToString() +
                 "/" + DateTime.Now.Second.ToString());
                        // Keeps DoBasicValidationUICheck from clearing the counter until the timer
                        // fires, even if the stamp is already old.
                        bAllowLogin = false;
                        timer_LoginCheck.Enabled = true;
                        timer_LoginCheck.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in LoginBase.CheckforRetryCount: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread five minutes after the lock and allows login again.
        /// Disabling the timer makes it a one-shot; exceptions are swallowed.
        /// </summary>
        private void timer_LoginCheck_Tick(object sender, EventArgs e)
        {
            try
            {
                bAllowLogin = true;
                timer_LoginCheck.Enabled = false;
            }
            catch 
            { 
      
            }
        }
        #endregion

    }
}
