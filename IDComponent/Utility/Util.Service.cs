using System;

namespace IDComponent.Utility
{
    /// <summary>Service part of Util: the members the background service and remote management call.</summary>
    public partial class Util
    {
        /// <summary>A proxy counts as set when both ProxyName and ProxyPort are in the common INI.</summary>
        public bool GetProxyStatus()
        {
            string sHostName = string.Empty, sPort = string.Empty;
            ReadUserProfile(APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyName", ref sHostName);
            ReadUserProfile(APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyPort", ref sPort);
            return sHostName != string.Empty && sPort != string.Empty;
        }

        /// <summary>The remote-management lock bits of the account (one '0'/'1' per setting), from its server INI.</summary>
        public string GetRemoteManageLockSettings(string userName)
        {
            string sLock = string.Empty;
            ReadUserServerProfile(userName, "LOCKSETTINGS", ref sLock);
            return sLock;
        }

        /// <summary>Error number of the account's last failed backup (0 when none is recorded).</summary>
        public int GetBackupError(string userName)
        {
            string sError = string.Empty;
            ReadUserServerProfile(userName, "LastBackupError", ref sError);
            int nError;
            return int.TryParse(sError, out nError) ? nError : 0;
        }
    }
}
