using System.Collections.Generic;
using System.Linq;
using IDComponent.Utility;

namespace BriveDor.ViewModels.Settings
{
    /// <summary>
    /// Reads and writes the settings of the settings screen where the service reads them: the
    /// common INI (IBCOMMON\ibwin.ini, section ELMERAIDRIVE; auto pause in section AUTOPAUSE) and
    /// the exclude list. A setting an administrator has locked is refused.
    /// </summary>
    public class SettingsStore
    {
        private readonly Util util;
        private readonly string userName;
        private readonly string commonPath;

        public SettingsStore(Util util, string userName)
        {
            this.util = util;
            this.userName = userName;
            this.commonPath = Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON);
        }

        /// <summary>The locks remote management set for this account.</summary>
        public PreferencesLockSettings ReadLocks()
        {
            PreferencesLockSettings locks = new PreferencesLockSettings();
            locks.Load(util.GetRemoteManageLockSettings(userName));
            return locks;
        }

        public string Read(string key)
        {
            return Read(util.ELMERAIDRIVE, key);
        }

        public string Read(string section, string key)
        {
            string value = string.Empty;
            util.ReadUserProfile(commonPath, util.IBWINIDRIVEINI, section, key, ref value);
            return value;
        }

        /// <summary>
        /// Saves CPU throttle, bandwidth throttle and auto pause (PC in use / not in use). Bandwidth
        /// and auto pause sit under the auto-pause lock bit: while it is set they are not written
        /// and false is returned (CPU throttle has no lock bit and is saved).
        /// </summary>
        public bool SaveThrottle(bool isCPUThrottle, int cpuThrottle, int bandwidth, bool autoPause, int pcInUse, int pcNotInUse, PreferencesLockSettings locks)
        {
            bool saved = util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "ISCPUTHROTTLE", isCPUThrottle ? "1" : "0")
                && util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "CPUTHROTTLE", cpuThrottle.ToString());
            if (locks.IsAutoPauseCheckLocked)
            {
                util.Write_Trace("Bandwidth throttle and auto pause are locked by the administrator; not saved.");
                return false;
            }
            return saved
                && util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "BANDWIDTH", bandwidth.ToString())
                && util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "AUTOPAUSECHECK", autoPause ? "1" : "0")
                && util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, "AUTOPAUSE", "BANDWIDTHPAUSE", pcInUse.ToString())
                && util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, "AUTOPAUSE", "PCNOTINUSE", pcNotInUse.ToString());
        }

        /// <summary>Replaces the exclude list; refused (false) while the exclude list is locked.</summary>
        public bool SaveExcludeItems(IEnumerable<string> items, PreferencesLockSettings locks)
        {
            if (locks.IsExcludeLocked)
            {
                util.Write_Trace("The exclude list is locked by the administrator; not saved.");
                return false;
            }
            util.WriteExcludeItems(true, string.Join("\n", items.Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim())), false, false, false);
            return true;
        }

        public List<string> ReadExcludeItems()
        {
            return util.ReadExcludeItems(false);
        }

        /// <summary>A yes/no setting of the common INI ("1" is on).</summary>
        public void WriteFlag(string key, bool value)
        {
            util.WriteUserProfile(commonPath, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, key, value ? "1" : "0");
        }
    }
}
