using System.Diagnostics;
using BriveDor.ViewModels.Utility;
using IDComponent.AppResource;
using IDComponent.Utility;

namespace Client.Utility
{
    /// <summary>
    /// Paths of the running application and the parameters of one engine operation (files,
    /// account, device) that ExecuteThread hands to the backup engine. A new object starts with
    /// the paths and the signed-in account; callers set the operation's files before running it.
    /// </summary>
    public partial class GlobalOperation
    {
        /// <summary>Set to "1" to ask a running engine operation to stop.</summary>
        public static string TerminateExe = "0";

        public string sAppPath = string.Empty;
        public string sLogPath = string.Empty;
        public string sEXEPath = string.Empty;
        public string sprofilename = string.Empty;
        public string sUsername = string.Empty;
        public string sPassword = string.Empty;
        public string sPvtKey = string.Empty;
        /// <summary>Account the sync index lives under, for sync users (from UserDetails).</summary>
        public string sSyncUsername = string.Empty;
        public string sSyncPassword = string.Empty;
        /// <summary>Number of files an archive cleanup deleted; the total its log reports.</summary>
        public long nFileDelCount;
        public string deviceID = string.Empty;

        public string OpType = string.Empty;
        public string OpName = string.Empty;
        public string sArgsFile = string.Empty;
        public string sOutputLog = string.Empty;
        public string sErrorLog = string.Empty;
        public string sTerminateFile = string.Empty;
        public string sCancelFile = string.Empty;
        public string sFilesFrom = string.Empty;
        public string sLocalTemp = string.Empty;
        public string sSourcePath = string.Empty;
        public string sDestPath = string.Empty;
        public string sNoMirrorPath = string.Empty;
        public string sPortablePath = string.Empty;
        public string sVSSTempPath = string.Empty;
        public string sBWfile = string.Empty;
        public string sSessionFile = string.Empty;
        public string sBkpsetFile = string.Empty;
        public string sPortNum = string.Empty;
        public string sSSLExeName = string.Empty;
        public string sRestoreVersion = string.Empty;
        public string Wim_Version = string.Empty;
        public int nTotRetryCount;
        public int nPortable;
        public int SystemVersionRestoreNumber;
        public Process pWinProcess;
        public BackupSetType WimRestoreType;
        public bool bNoMirrorPath, bIsLocalBackup, bIsWimlibBackup, IsMultiEngineBackup, IsMappedDriveBackup, IsMappedDriveRestore;
        public bool IsImpersonationRequired, isTrashRestore, IsSnapShotRestore, org_loc_restore, IsNoStat, IsLargeFileOperation, IsVmRestore;

        public GlobalOperation()
        {
            sAppPath = Util.GetAppDataPath();
            sLogPath = sAppPath;
            sEXEPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sprofilename = Util.GetCurrentProfilename();
            // The user's temp folder (its callers read engine output from it; closing the app deletes it).
            sLocalTemp = Util.CurrentUser(sAppPath) + "\\IDTEMP";
            new Util(sAppPath, sEXEPath).ReadUserProfile(sAppPath + "IBCOMMON\\", ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "UserName", ref sUsername);
            sPassword = CurrentUserData.Password;
            sPvtKey = CurrentUserData.PrivateKey;
            deviceID = CurrentUserData.DeviceId;
            sSyncUsername = UserDetails.GetUserDetailsObj().sSyncUsername;
            sSyncPassword = UserDetails.GetUserDetailsObj().sSyncPassword;
            nPortable = UserDetails.IDRIVEAPPLICATION;
        }

        /// <summary>True when a proxy name and port are both set in the common settings.</summary>
        public bool GetProxyStatus()
        {
            string sName = string.Empty;
            string sPort = string.Empty;
            try
            {
                Util objUtil = new Util(sAppPath, sEXEPath);
                objUtil.ReadUserProfile(sAppPath + "IBCOMMON\\", ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), "Proxy", "ProxyName", ref sName);
                objUtil.ReadUserProfile(sAppPath + "IBCOMMON\\", ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), "Proxy", "ProxyPort", ref sPort);
                return sName != "" && sPort != "";
            }
            catch
            {
                return false;
            }
        }
    }
}
