using System;
using System.Collections.Generic;

namespace IDComponent.Utility
{
    /// <summary>
    /// Whether accounts use the dedup server: per user from the user's server profile INI
    /// ("DEDUP" and "DEDUPCHECKED"), cached until UpdateUsersInfo.
    /// </summary>
    public class UtilDedup
    {
        private static readonly UtilDedup instance = new UtilDedup();
        private readonly Dictionary<string, bool[]> users = new Dictionary<string, bool[]>(StringComparer.OrdinalIgnoreCase);

        public static UtilDedup Instance { get { return instance; } }

        private UtilDedup() { }

        private static bool IsOn(string value)
        {
            value = (value ?? string.Empty).Trim().ToLowerInvariant();
            return value == "on" || value == "1" || value == "true" || value == "yes";
        }

        private bool[] Read(string userName)
        {
            userName = (userName ?? string.Empty).Trim();
            lock (users)
            {
                bool[] flags;
                if (users.TryGetValue(userName, out flags))
                    return flags;
                Util util = new Util(Util.GetLocalPath(), string.Empty);
                string dedup = string.Empty, checkedFlag = string.Empty;
                if (userName.Length > 0)
                {
                    util.ReadUserServerProfile(userName, "DEDUP", ref dedup);
                    util.ReadUserServerProfile(userName, "DEDUPCHECKED", ref checkedFlag);
                }
                flags = new[] { IsOn(dedup), IsOn(dedup) && IsOn(checkedFlag) };
                users[userName] = flags;
                return flags;
            }
        }

        private static string LoggedInUser()
        {
            Util util = new Util(Util.GetLocalPath(), string.Empty);
            string user = string.Empty;
            util.ReadUserProfile(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref user);
            return user;
        }

        /// <summary>The account logged in on this profile uses the dedup server.</summary>
        public bool IsDedupServer { get { return IsDedupServerUser(LoggedInUser()); } set { Read(LoggedInUser())[0] = value; } }

        /// <summary>The logged-in account's dedup server is enabled (checked) for it.</summary>
        public bool IsDedupUser { get { return IsDedupServerEnabledUser(LoggedInUser()); } }

        /// <summary>Dedup accounts keep their backups in the cloud drive layout.</summary>
        public bool IsCloudDrive { get { return IsDedupServer; } }

        public bool IsDedupServerUser(string userName) { return Read(userName)[0]; }

        public bool IsDedupServerEnabledUser(string userName) { return Read(userName)[1]; }

        /// <summary>Forgets the cached flags so they are read again from the profile files.</summary>
        public void UpdateUsersInfo()
        {
            lock (users)
                users.Clear();
        }
    }
}
