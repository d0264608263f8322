/*
 * Checks an update server for a newer build of the installed application and, when one exists,
 * reinstalls it once nothing is busy. Start arms a timer that first fires after 2 minutes and then
 * every 24 hours. Each tick, and each CheckNow call, goes through AutoUpdateCall. That method
 * honors the AutoUpdateStatus profile value, and for timer ticks also VersionCheckDate, before
 * asking CheckForNewVersion. A newer version leads to a wait of up to 20 hours in 15-minute steps
 * while backups, restores or id_win.exe are running; then UpdateApplication hands the reinstall to
 * RequestProcess. Dispose, also reached through Flush, stops the timer.
 */
using System;
using System.Net;
using System.Threading;
using System.Security.Cryptography;
using Microsoft.Win32;

using IDComponent.Utility;
using BrimeRel.RemoteManage;
using IDComponent.Connect;
using IDComponent.AppResource;
using IDComponent.TCP;
using System.Collections.Generic;

namespace BrimeRel
{
    public class AutoUpdateManager:IDisposable
    {
        private const int initialDelay = 2 * 60 * 1000;  //2 min
        private const int autoUpdateCheckInterval = 24 * 60 * 60 * 1000;//every 24 hour
        private IDComponent.Utility.Util objUtil;
        private string LOCALPATH = string.Empty, EXEPATH = string.Empty;
        private System.Threading.Timer timerAutoUpdateCheck;
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;
        private string OPENFILEPATH = string.Empty;
        private string APPID = string.Empty;
        /// <summary>
        /// 20 hours is 72,000,000 ms; the wait loop gives up once its counted time reaches this
        /// value.
        /// </summary>
        private int cutOffTimeinMilliseconds = 20 * 60 * 60 * 1000; //20 hours
        private string strUpdateLink = string.Empty;
        private bool isUpdateinProgress = false;
        private WebClient webClient;

        public AutoUpdateManager(string localpath, string exepath)
        {
            LOCALPATH = localpath;
            EXEPATH = exepath;
            objUtil = new IDComponent.Utility.Util(localpath, exepath);
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            OPENFILEPATH = ResourceDictionary.Resources.GetResource("openfilepath");
            APPID = ResourceDictionary.Resources.GetResource("Id");
        }

        public void Start()
        {
            TimerCallback autoUpdateCB = new TimerCallback(AutoUpdate_TimerTick);
            // Callbacks run on thread-pool threads. The empty-string state argument is not read by
            // the callback.
            timerAutoUpdateCheck = new System.Threading.Timer(autoUpdateCB, string.Empty, initialDelay, autoUpdateCheckInterval);
        }

        #region "Timer notification tick event"
        /// <summary>
        /// AutoUpdateCall catches its own errors; this catch covers anything left so it never
        /// escapes the timer thread.
        /// </summary>
        private void AutoUpdate_TimerTick(object state)
        {
            try
            {
                AutoUpdateCall();
                Thread.Sleep(10);
            }
            catch (Exception ec)
            {
                objUtil.Write_Software_Update_Trace("Error in Preferences.timer_NotificMsg_Tick: " + ec.ToString());
            }
        }
        #endregion

        /// <summary>The check a client asks for (the tray's "Check for latest version"): it asks the update server each time.</summary>
        internal void CheckNow()
        {
            // Passing true skips only the once-a-day date gate. AutoUpdateStatus "0" still stops
            // the check. A newer version still triggers the wait and the reinstall on the caller's
            // thread, which can block it for hours.
            AutoUpdateCall(true);
        }

        /// <summary>
        /// Method to call check for new version
        /// </summary>
        private void AutoUpdateCall(bool isUserCheck = false)
        {
            try
            {
                int checkInterval = 15 * 60 * 1000;
                int elpasedInterval = 0;
                string showUpdate = string.Empty;
                string SetupName = string.Empty;
                bool isFirstTimeNotificationTrace = true;

                // Only the exact value "0" disables the check. An empty or any other value lets it
                // continue.
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AutoUpdateStatus", ref showUpdate);
                //if showing new notification is skipped for UI then return.
                if (!string.IsNullOrEmpty(showUpdate) && showUpdate == "0")
                {
                    return;
                }

                string strpreviousCheckDate = string.Empty;
                DateTime previousCheckDate = DateTime.Now;

                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VersionCheckDate", ref strpreviousCheckDate);
                if (!string.IsNullOrEmpty(strpreviousCheckDate))
                {   //Time is also required as c# does not provide method to compare only date of different(DateTime)
                    // previousCheckDate keeps DateTime.Now only when no stored date exists, and in
                    // that case the gate below is not applied.
                    previousCheckDate = objUtil.GetDate(strpreviousCheckDate);
                }

                DateTime currentDate = objUtil.GetDate(objUtil.FormatDate());

                // The timer checks at most once per calendar day: a stored date that is the same
                // as today, or later, skips its check. A client's check always goes ahead.
                if (!isUserCheck && !string.IsNullOrEmpty(strpreviousCheckDate) && currentDate.Date <= previousCheckDate.Date)
                {
                    objUtil.Write_Software_Update_Trace(String.Format("Auto update software skipped: strpreviousCheckDate = {0} previousCheckDate = {1} currentDate = {2}",
                        strpreviousCheckDate, previousCheckDate.Date.ToString(), currentDate.Date.ToString()));
                    return;
                }

                // CheckForNewVersion stores today as VersionCheckDate after every server call that
                // does not throw, whatever the answer. A later tick on the same day therefore
                // stops at the gate above.
                if (CheckForNewVersion(true, ref SetupName))
                {
                    objUtil.Write_Software_Update_Trace("Update Software:A new version is available to download and update");
                    // The wait holds while a server-side backup or restore, the id_win.exe
                    // process, or a profile's local backup is running. The counter grows by
                    // 900,000 ms before each sleep; after 80 sleeps (20 hours) it reaches
                    // 72,000,000, and the next pass returns without updating.
                    while (IDComponent.TCP.ServerOperationsManager.Instance.IsBackupRestoreRunning() || IDComponent.Utility.Util.IsExeRunning("id_win.exe",false) || IsLocalBackupRunningForProfiles())
                    {
                        if (isFirstTimeNotificationTrace)
                        {
                            objUtil.Write_Software_Update_Trace("Update Software:Waiting for Backup To Complete/App to close");
                            isFirstTimeNotificationTrace = false;
                        }
                        if (elpasedInterval >= cutOffTimeinMilliseconds)//cutOff Reached
                        {
                            objUtil.Write_Software_Update_Trace("Cancelling the existing update as cutofftime reached");
                            return;
                        }
                        else
                        {
                            elpasedInterval += checkInterval;
                        }
                        System.Threading.Thread.Sleep(checkInterval);
                    }
                    // This is reached as soon as all three checks are clear, which can be on the
                    // first pass with no wait.
                    UpdateApplication();
                    return;
                }
                else
                {
                    objUtil.Write_Software_Update_Trace("Update Software:No new version available.");
                } 
            }
            catch (System.Exception ec)
            {
                objUtil.Write_Software_Update_Trace("Error in Preferences.AutoUpdateCall: " + ec.Message.ToString());
            }
        }

        private bool IsLocalBackupRunningForProfiles()
        {
            try
            {
                // Returns true at the first profile whose value shows a running backup. A failure
                // here is traced and reported as false, so it does not hold back the update.
                Dictionary<string,string> loggedInProfileUsers = objUtil.GetLoggedInProfileUsers();
                foreach(KeyValuePair<string, string> kvp in loggedInProfileUsers)
                {
                    if (IDComponent.Utility.Util.IsBackupRunning(kvp.Value))
                    {
                        objUtil.Write_Software_Update_Trace("Backup running for " + kvp.Key + "-" + kvp.Value);
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_Software_Update_Trace("Exception occured:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Method to call check for new version
        /// </summary>
        private bool CheckForNewVersion(bool IsAutoUpdateCall,ref string strSetupName)
        {
            try
            {
                string sAppName = string.Empty;
                string strPostResp = string.Empty;

                bool isProxy = objUtil.GetProxyStatus();
                HttpConnect objHttp = new HttpConnect(LOCALPATH, EXEPATH);
                // A co-branded product sends ProductName with spaces removed, so "My Product"
                // becomes "MyProduct". Otherwise a resource name is used, chosen by thin-client
                // mode.
                if (!IDComponent.Utility.Util.IsCoBrandProduct)
                {
                    if(IDComponent.Utility.Util.IsThinClient)
                        sAppName = ResourceDictionary.Resources.GetResource("SAppNameThinClient");
                    else
                        sAppName = ResourceDictionary.Resources.GetResource("SAppName");
                }
                else
                {
                    sAppName = IDComponent.Utility.Util.ProductName.Replace(" ", "");
                }
                // The name is URL-encoded into a form POST. The trimmed reply is then read for the
                // setupname and version attributes.
                objHttp.ExecutePost(ResourceDictionary.Resources.GetResource("UpdateServer"), "/brivedor/app/getAppVersionAndSetup?", "appname=" + System.Web.HttpUtility.UrlEncode(sAppName), isProxy, "POST", out strPostResp, "application/x-www-form-urlencoded");
                strPostResp = strPostResp.Trim();
                objUtil.Write_Software_Update_Trace("CheckForNewVersion call: " + strPostResp.Trim());
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE, "VersionCheckDate", objUtil.FormatDate());
                
                strSetupName = IDComponent.Utility.Util.GetJsonAttribValue("setupname", strPostResp);
                string latestAppVersion = IDComponent.Utility.Util.GetJsonAttribValue("version", strPostResp);

                // An empty version, or either of the two server error phrases in any letter case,
                // means no update is offered.
                if (!(String.IsNullOrEmpty(latestAppVersion.Trim()) || latestAppVersion.ToLowerInvariant().Contains("enter application name") || latestAppVersion.ToLowerInvariant().Contains("no application with the given name")))
                {
                    string strCurrentAppVersion = IDComponent.Utility.Util.GetAppVersion();
                    if (string.IsNullOrEmpty(strCurrentAppVersion))
                    {
                        return false;
                    }
                    if (strCurrentAppVersion.EndsWith("00"))
                    { 
                        //As there are no DEV builds, No version check required for DEV builds.
                        return false;
                    }
                    // System.Version needs two to four numeric parts. A malformed string throws,
                    // and the catch returns false.
                    System.Version currentAppVersion = new System.Version(strCurrentAppVersion);
                    System.Version latestVersion = new System.Version(latestAppVersion);

                    if (IsAutoUpdateCall && !IDComponent.Utility.Util.IsCoBrandProduct)
                    {
                        if (currentAppVersion.CompareTo(latestVersion) == -1) // currentAppVersion < latestVersion
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (currentAppVersion.CompareTo(latestVersion) == -1) // currentAppVersion < latestVersion
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception ec)
            {
                objUtil.Write_Software_Update_Trace("Error in Preferences.CheckForUpdates: " + ec.Message.ToString());
            }
            return false;
        }

        private void UpdateApplication()
        {
                try
                {
                    objUtil.Write_Trace("Update Software:No backup/Restore running and application is closed");
                    string userName = string.Empty;
                    string strAppUserName = string.Empty;
                    string wssEnable = string.Empty;
                    // UserName selects the per-user folder whose server INI holds WSSENABLED; only
                    // "1" sets the flag passed to RequestProcess. AppProfileUser is the user
                    // passed to ReinstallDesktopApp.
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userName);
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref strAppUserName);
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WSSENABLED", ref wssEnable);
                    RequestProcess req = new RequestProcess(LOCALPATH, EXEPATH, wssEnable == "1");
                    req.ReinstallDesktopApp(strAppUserName, true);
                }
                catch (System.Exception ec3)
                {
                    objUtil.Write_Software_Update_Trace("Error Ocuured while Updating Software : " + ec3.Message);
                }
        }
         
        #region IDisposable Members
        /// <summary>
        /// Disposing the timer stops further ticks but does not end a callback that is already
        /// waiting or updating.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (timerAutoUpdateCheck != null)
                {
                    timerAutoUpdateCheck.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                if (objUtil != null)
                    objUtil.Write_Trace("Unable to close Auto update Timer : " + ex.Message);
            }

        }
        #endregion

        #region Flush members
        /// <summary>
        /// Flush only disposes, so the timer cannot tick again unless Start is called anew.
        /// </summary>
        internal void Flush()
        {
            Dispose();
        }
        #endregion
    }
}
