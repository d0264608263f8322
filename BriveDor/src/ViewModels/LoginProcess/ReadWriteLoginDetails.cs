/*
 * Reads and writes the login settings kept in INI files under an IBCOMMON folder below the
 * application path. Per-user values go in IBWINSERVERINI inside a subfolder named after the user,
 * and machine-wide values go in IBWINIDRIVEINI, mostly in the ELMERAIDRIVE section. Device
 * identity is looked up in the per-user INI first, then in the registry, then through
 * Util.GetDeviceInfo. Whatever is found is written back, so the next lookup stops at the INI.
 * Every method catches its own exceptions and writes them to the UI trace, so callers get empty
 * strings, false or null instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using IDComponent.Connect;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using Client.Utility;

namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// Apart from the cached path pieces and IsSubAccount, the class holds no state between calls.
    /// Most methods build their path from CurrentUserData.Username at call time, so whichever user
    /// is current then decides which user folder is read or written.
    /// </summary>
    public class ReadWriteLoginDetails
    {
        #region Private Data
        private Util objUtil;
        private GlobalOperation GlobalOp;
        /// <summary>
        /// File and section names are copied from ClientConstants in the constructor. IBCOMMON is
        /// the literal folder name that every path below starts from.
        /// </summary>
        string IBWINSERVERINI = string.Empty, IBWINIDRIVEINI = string.Empty, ELMERAIDRIVE = string.Empty, IBCOMMON = string.Empty, IDREGPATH = string.Empty;
        private string AppPath = string.Empty;
        #endregion

        public ReadWriteLoginDetails()
        {
            // Util is built from CurrentUserData, so this object must be created after AppPath,
            // ExePath and ProfileName have been set.
            objUtil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, CurrentUserData.ProfileName);
            GlobalOp = new GlobalOperation();
            // AppPath is captured only once, here. Methods that use this field do not see later
            // changes, while methods that read CurrentUserData.AppPath directly do.
            AppPath = CurrentUserData.AppPath;
            IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            IDREGPATH = ClientConstants.IDREGPATH;
        }

        /// <summary>
        /// this method write the status of the remember me check box status to ini
        /// </summary>
        /// <param name="rememberState"></param>
        internal void WriteRememberMeStatus(string rememberState)
        {
            try
            {
                // The value is stored under GlobalOp.sLogPath rather than AppPath.
                // ReadRememberMeStatus reads the same place, so the two paths must change
                // together.
                objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", rememberState);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.WriteRememberMeStatus: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// This method reads and rewrites the device id
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="serverRoot"></param>
        public void ReWriteDeviceId(ref string deviceId, ref string serverRoot)
        {
            // Both ref arguments are first filled from the user's INI. The fallbacks run only when
            // either value comes back null or empty, and the caller receives whatever the chain
            // ends with.
            try
            {
                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", ref deviceId);
                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", ref serverRoot);

                if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(serverRoot))
                {
                    // Both values are traced, so the log shows which one was missing.
                    objUtil.Write_UITrace("ReadWriteLoginDetails.DeviceId: " + deviceId);
                    objUtil.Write_UITrace("ReadWriteLoginDetails.ServerRoot: " + serverRoot);

                    object deviceFromReg = null, serverRootFromReg = null;
                    // Registry values D_ID and SR_ROOT are read from HKEY_CURRENT_USER under
                    // Software, then IDREGPATH, then the username.
                    deviceFromReg = Util.ReadFromRegistry("HKEY_CURRENT_USER", @"Software\" + IDREGPATH + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", "D_ID");
                    serverRootFromReg = Util.ReadFromRegistry("HKEY_CURRENT_USER", @"Software\" + IDREGPATH + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", "SR_ROOT");

                    // Both registry values must exist. If only one exists, the registry is ignored
                    // and GetDeviceInfo is used instead.
                    if ((deviceFromReg != null) && (serverRootFromReg != null))
                    {
                        deviceId = deviceFromReg.ToString();
                        serverRoot = serverRootFromReg.ToString();
                        // The values are written back to the per-user INI under GlobalOp.sAppPath,
                        // so the next call finds them at the first step. Only the result of the
                        // ServerRoot write is checked and retried.
                        objUtil.WriteUserProfile(GlobalOp.sAppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", deviceId);
                        bool serverROOTFileWrittenStatus = objUtil.WriteUserProfile(GlobalOp.sAppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", serverRoot);
                        if (!serverROOTFileWrittenStatus)
                        {
                            // Up to three more attempts are made with 500 ms between them. That is
                            // at most four writes and 1.5 s of sleeping. If every attempt fails,
                            // the method carries on silently, and the values still reach the
                            // caller through ref.
                            for (int i = 0; i < 3; i++)
                            {
                                serverROOTFileWrittenStatus = objUtil.WriteUserProfile(GlobalOp.sAppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", serverRoot);
                                if (serverROOTFileWrittenStatus)
                                {
                                    // i counts from zero, so "attempt: 0" is logged when the
                                    // second write overall succeeds.
                                    objUtil.Write_UITrace("ReadWriteLoginDetails.ServerRoot INI SUCCESS attempt: " + i);
                                    break;
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(500);
                                    continue;
                                }
                            }
                        }

                    }
                    else
                    {
                        // This is the last fallback, used when the registry lacks either value.
                        deviceId = objUtil.GetDeviceInfo(ViewModels.Utility.CurrentUserData.Username).DeviceID;
                        serverRoot = objUtil.GetDeviceInfo(ViewModels.Utility.CurrentUserData.Username).ServerRoot;
                        // The values are saved only when both are non-empty. Otherwise the caller
                        // may get empty strings back through ref.
                        if (!string.IsNullOrEmpty(deviceId) && !string.IsNullOrEmpty(serverRoot))
                        {
                            objUtil.WriteUserProfile(GlobalOp.sAppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", deviceId);
                            bool serverROOTFileWrittenStatus = objUtil.WriteUserProfile(GlobalOp.sAppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", serverRoot);
                            if (!serverROOTFileWrittenStatus)
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    serverROOTFileWrittenStatus = objUtil.WriteUserProfile(GlobalOp.sAppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", serverRoot);
                                    if (serverROOTFileWrittenStatus)
                                    {
                                        objUtil.Write_UITrace("ReadWriteLoginDetails.ServerRoot INI SUCCESS attempt: " + i);
                                        break;
                                    }
                                    else
                                    {
                                        System.Threading.Thread.Sleep(500);
                                        continue;
                                    }
                                }
                            }
                            // The values are also stored in the registry, so the middle step of
                            // the chain can succeed on a later call.
                            objUtil.WriteDeviceIdToRegistry(deviceId, serverRoot, ViewModels.Utility.CurrentUserData.Username, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the chain, and the ref arguments keep whatever was assigned
                // before it.
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.ReWriteDeviceId: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// this method validate whether the device id and server root is available
        /// </summary>
        /// <returns></returns>
        public bool IsMachineDetailsAvailable()
        {
            // Uses the same INI-then-GetDeviceInfo lookup as ReWriteDeviceId, but skips the
            // registry and writes nothing back.
            string sDeviceIDFromIni = string.Empty, sServerRootFromIni = string.Empty;
            try
            {
                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", ref sDeviceIDFromIni);
                objUtil.ReadUserProfile(AppPath + @"\" + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", ref sServerRootFromIni);
                if (string.IsNullOrEmpty(sDeviceIDFromIni) || string.IsNullOrEmpty(sServerRootFromIni))
                {
                    sDeviceIDFromIni = objUtil.GetDeviceInfo(ViewModels.Utility.CurrentUserData.Username).DeviceID;
                    sServerRootFromIni = objUtil.GetDeviceInfo(ViewModels.Utility.CurrentUserData.Username).ServerRoot;
                }
                // Returns true only when both values are non-empty. Any exception leads to false.
                if (!(string.IsNullOrEmpty(sDeviceIDFromIni) || string.IsNullOrEmpty(sServerRootFromIni)))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.IsMachineDetailsAvailable: " + ex.Message.ToString());
            }
            return false;
        }

        /// <summary>
        /// Filled by InifileWritings; it stays false until that method has run.
        /// </summary>
        public bool IsSubAccount { get; set; }

        /// <summary>
        /// Housekeeping run at login: it resets the update flag, loads the sub-account flag and
        /// clears two per-user markers.
        /// </summary>
        public void InifileWritings()
        {
            try
            {
                string tempValue = string.Empty;

                string checkUPDStatus = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "updatedotnet", ref checkUPDStatus);
                // Only the exact value "1" is reset to "0"; any other value is left as it is.
                if (checkUPDStatus == "1")
                {
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "updatedotnet", "0");
                }

                objUtil.ReadUserProfile(AppPath + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref tempValue);
                // The comparison ignores case, so "True" or "TRUE" gives true. A missing key reads
                // as empty and gives false.
                IsSubAccount = tempValue.ToLowerInvariant() == "true";

                // The two clearing writes build their path from the username, so they are skipped
                // when no user is set.
                if (!string.IsNullOrEmpty(ViewModels.Utility.CurrentUserData.Username))
                {
                    // AdoptLogout and IS_DELETE_NOTIF_PENDING are emptied on every login, so
                    // neither survives from an earlier session.
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", string.Empty);
                    #region Remove Is Delete Notif pending
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + @"\" + ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", string.Empty);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.InifileWritings: " + ex.Message.ToString());
            }
        }

        public void SetEnumerationType()
        {
            try
            {
                string sUserName = string.Empty;

                // The username comes from the shared INI's UserName key, not from CurrentUserData,
                // and the root comes from Util.GetLocalPath.
                objUtil.ReadUserProfile(Util.GetLocalPath() + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                string isEnumerationFromDBorLocally = string.Empty;

                objUtil.ReadUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IsEnumerateFromDB", ref isEnumerationFromDBorLocally);
                // The default "1" is written only when the key is missing, so a stored "0" is
                // kept.
                if (string.IsNullOrEmpty(isEnumerationFromDBorLocally))
                {
                    isEnumerationFromDBorLocally = "1";//By default it will be enumerated from DB path
                    objUtil.WriteUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + sUserName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IsEnumerateFromDB", isEnumerationFromDBorLocally);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.SetEnumerationType: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// This method performs first login and scheduler updation activity
        /// </summary>
        public void DoFirstLogin()
        {
            try
            {
                string isDedupServer = string.Empty;
                objUtil.ReadUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IsDedupServer", ref isDedupServer);
                // Only the exact value "1" turns dedup on, and anything else, including empty,
                // turns it off. It must be set before UpdateUsersInfo, whose IsDedupUser result is
                // copied into CurrentUserData.
                if (isDedupServer == "1")
                    UtilDedup.Instance.IsDedupServer = true;
                else
                    UtilDedup.Instance.IsDedupServer = false;

                UtilDedup.Instance.UpdateUsersInfo();
                CurrentUserData.IsDedupUser = UtilDedup.Instance.IsDedupUser;

                // This block runs only right after installation. bIsInstallation is cleared at the
                // end of this method, so it runs once.
                if (ViewModelService.Instance.bIsInstallation)
                {
                    objUtil.Write_UITrace("Installation done calling SendOSInfoScriptCall");
                    objUtil.UpdateCompName(UserDetails.GetUserDetailsObj().sUsername);
                    // The OS-info call runs on its own thread, so login does not wait for it. The
                    // thread is never joined, and as a foreground thread it can keep the process
                    // alive until the call returns.
                    var t = new Thread(() =>
                    {
                        objUtil.SendOSInfoScriptCall(CurrentUserData.Username, CurrentUserData.Password, objUtil.GetCompName(CurrentUserData.Username), true, true);
                    });
                    t.Start();

                    objUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "masterpropinstall", "new");
                }

                string sFirstLogin = string.Empty;
                objUtil.WriteUITrace("sAppPath::: " + GlobalOp.sAppPath + IBCOMMON + @"\" + CurrentUserData.Username + @"\");
                objUtil.ReadUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "FirstLogin", ref sFirstLogin);

                // A FirstLogin value of "0" or empty means this is the first login. The block sets
                // VerifySelectionDuration to one hour and asks for the default backup set to be
                // created.
                if (sFirstLogin == "0" || sFirstLogin == "")
                {
                    objUtil.WriteUITrace("FirstLogin::: " + sFirstLogin);
                    objUtil.WriteUserServerProfile("VerifySelectionDuration", "01:00:00", CurrentUserData.Username);
                    ViewModelService.Instance.RaiseDefaultBackupsetCreation();
                }

                // The schedule request goes out on every call for any account that is not
                // mobile-only, not just on the first login.
                if (!objUtil.CheckforMobileOnlyAcc(CurrentUserData.Username))
                {
                    ViewModelService.Instance.RaiseScheduleForFirstLogin();
                }

                string temp = string.Empty;
                objUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSuccBkp_Noti", ref temp);
                // LastSuccBkp_Noti is seeded only when missing. The format is fourteen digits: a
                // four-digit year, then month, day, hour, minute and second at two digits each,
                // zero-padded, in local time. For example, 9:05:07 makes the string end in 090507.
                if (string.IsNullOrEmpty(temp))
                {
                    DateTime date = DateTime.Now;
                    string formattedDate = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);

                    objUtil.WriteUserServerProfile("LastSuccBkp_Noti", formattedDate, CurrentUserData.Username);
                }
                
                // Setting FirstLogin to "1" after the earlier check means the first-login block
                // runs only once per user.
                objUtil.WriteUserServerProfile("FirstLogin", "1", CurrentUserData.Username);
                ViewModelService.Instance.bIsInstallation = false;

                // Both large-file temp keys point at the same IDTEMP folder below the application
                // path.
                string LargeFileTempPath = GlobalOp.sAppPath + "IDTEMP" + @"\";
                objUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "LargeFileUserTempPath", LargeFileTempPath);
                objUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "LargeFileOSTempPath", LargeFileTempPath);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.DoFirstLogin: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// this method read the status of the remember me check box status from ini
        /// </summary>
        /// <returns></returns>
        public string ReadRememberMeStatus()
        {
            string result = string.Empty;
            try
            {
                objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref result);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.ReadRememberMeStatus: " + ex.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// this method returns the list of logged in user
        /// </summary>
        /// <returns></returns>
        internal ObservableCollection<string> GetLoggedInUserList()
        {
            try
            {
                string sLoginUserNames = string.Empty;

                // The AppLogin section of AutoComp.ini stores the remembered usernames as one
                // comma-separated value.
                objUtil.ReadFromIni(CurrentUserData.AppPath + IBCOMMON + @"\", "AutoComp.ini", "AppLogin", "UserName", ref sLoginUserNames);

                // Trimming commas means a value made only of commas counts as empty. With no names
                // the method returns null, not an empty collection, so callers must check for
                // null. For example, "a,,b," yields "a" and "b".
                if (!string.IsNullOrEmpty(sLoginUserNames.Trim(',')))
                {
                    return new ObservableCollection<string>(sLoginUserNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.GetLoggedInUserList: " + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// this method write the user information to ini
        /// </summary>
        /// <param name="userName"></param>
        internal void WriteLoggedInUser(string userName)
        {
            try
            {
                string sLoginUserNames = string.Empty;
                
                objUtil.ReadFromIni(CurrentUserData.AppPath + IBCOMMON + @"\", "AutoComp.ini", "AppLogin", "UserName", ref sLoginUserNames);

                // The duplicate check is an exact, case-sensitive match, so "User" and "user" are
                // stored as two entries.
                List<string> userListFromIni = new List<string>(sLoginUserNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                if (!userListFromIni.Contains(userName))
                {
                    // For example, a stored "a,b" plus "c" becomes "a,b,c". An empty list becomes
                    // ",c", and the trim turns that into "c".
                    sLoginUserNames = sLoginUserNames + @"," + userName;
                    objUtil.WriteIntoIni(CurrentUserData.AppPath + IBCOMMON + @"\", "AutoComp.ini", "AppLogin", "UserName", sLoginUserNames.Trim(','));
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.WriteLoggedInUser: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Prefers EmailUserName and falls back to UserName. If both are empty, the result is an
        /// empty string.
        /// </summary>
        internal string GetUserName()
        {
            string userNameFromIni_Email = string.Empty, userNameFromIni = string.Empty;
            try
            {
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", ref userNameFromIni_Email);
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userNameFromIni);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.GetUserName: " + ex.Message.ToString());
            }

            if (!string.IsNullOrEmpty(userNameFromIni_Email))
            {
                return userNameFromIni_Email;
            }
            return userNameFromIni;
        }

        /// <summary>
        /// Only the exact value "1" counts as true. A null userName throws inside the try, so the
        /// method returns false.
        /// </summary>
        internal bool IsSSOAccount(string userName)
        {
            string sIsSSOAccount = "";
            try
            {
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISSSOACCOUNT", ref sIsSSOAccount);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.IsSSOAccount: " + ex.Message);
            }
            return sIsSSOAccount == "1";
        }

        /// <summary>
        /// this method returns whether the user has selected Google Account
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        internal bool IsGoogleAccount(string userName)
        {
            string sIsGoogleAccount = "";
            try
            {
                // ISGOOGLEACCOUNT is read from the named user's folder, not from
                // CurrentUserData's.
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISGOOGLEACCOUNT", ref sIsGoogleAccount);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.IsGoogleAccount: " + ex.Message);
            }
            return sIsGoogleAccount == "1";
        }

        /// <summary>
        /// this method returns whether the user has signed in with an Apple or Microsoft account
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        internal bool IsAppleOrMicrosoftAccount(string userName)
        {
            string sIsAppleAccount = "";
            string sIsMicrosoftAccount = "";
            try
            {
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISAPPLEACCOUNT", ref sIsAppleAccount);
                objUtil.ReadUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\" + userName.Trim() + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ISMICROSOFTACCOUNT", ref sIsMicrosoftAccount);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.IsAppleOrMicrosoftAccount: " + ex.Message);
            }
            // True when either the ISAPPLEACCOUNT flag or the ISMICROSOFTACCOUNT flag is exactly
            // "1".
            return sIsAppleAccount == "1" || sIsMicrosoftAccount == "1";
        }

        /// <summary>
        /// Reads a file named after the user, with a .txt extension, from that user's folder, and
        /// returns it after Util.DecryptPwd. An empty userName returns an empty string without
        /// reading anything.
        /// </summary>
        internal string GetPassword(string userName)
        {
            string result = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(userName))
                {
                    objUtil.Read_File(CurrentUserData.AppPath + IBCOMMON + @"\" + userName.Trim() + @"\", userName.Trim() + ".txt", ref result);
                    result = Util.DecryptPwd(result);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.GetPassword: " + ex.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// The same value goes into both keys, so GetUserName returns it whichever key it ends up
        /// using.
        /// </summary>
        internal void SetUserName(string uname)
        {
            try
            {
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "EmailUserName", uname);
                objUtil.WriteUserProfile(CurrentUserData.AppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", uname);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ReadWriteLoginDetails.SetUserName: " + ex.Message.ToString());
            }
        }
    }
}
