using System;
using System.Collections.Concurrent;

namespace IDComponent.LDB
{
    /// <summary>
    /// Which account's local index each profile uses; a sign-in registers the pair.
    /// </summary>
    public class ManageDBWrapper
    {
        public static ManageDBWrapper Instance { get; } = new ManageDBWrapper();

        private readonly ConcurrentDictionary<string, string> managers = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void AddDBManager(string sProfileName, string sUsername)
        {
            this.managers[sProfileName] = sUsername;
        }

        /// <summary>Account whose index the profile uses, or "" when none was registered.</summary>
        public string GetDBUser(string sProfileName)
        {
            return this.managers.TryGetValue(sProfileName, out string sUser) ? sUser : string.Empty;
        }
    }
}
