/*
 * Holds the registered assistant providers by name and answers questions about each one: its
 * existing data folders, the path parts to skip, whether its program runs, its backup set name and
 * destination, and its CDP switch in the profile INI. Folder lists are cached and cleared when the
 * current profile name differs from the last one scanned, which GetFolders checks first. Any
 * method that resolves a provider throws ArgumentException for an unregistered name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IDComponent.Utility
{
    /// <summary>
    /// Finds the data folders of the AI coding assistants on this profile (through the registered
    /// providers), caches them per profile and keeps each assistant's CDP switch in the profile INI.
    /// </summary>
    public static class AiAssistantPathScanner
    {
        /// <summary>
        /// Keyed by provider Name, ignoring case; registering the same name again replaces the
        /// earlier provider.
        /// </summary>
        private static readonly Dictionary<string, AiAssistantPathProvider> providers = new Dictionary<string, AiAssistantPathProvider>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a provider name to the existing folders found for the profile held in
        /// scannedProfile.
        /// </summary>
        private static readonly Dictionary<string, string[]> folders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private static string scannedProfile = string.Empty;

        public static void RegisterProvider(AiAssistantPathProvider provider)
        {
            lock (providers)
                providers[provider.Name] = provider;
        }

        public static List<string> GetRegisteredProviderNames()
        {
            lock (providers)
                return providers.Keys.ToList();
        }

        private static AiAssistantPathProvider Provider(string name)
        {
            AiAssistantPathProvider provider;
            lock (providers)
                if (name != null && providers.TryGetValue(name, out provider)) return provider;
            // Null or unknown names fall through to here; the lock covers only the lookup.
            throw new ArgumentException("No AI assistant provider registered as " + name);
        }

        /// <summary>The assistant's existing data folders (cached; forceUpdate scans again).</summary>
        public static string[] GetFolders(string providerName, bool forceUpdate = false)
        {
            CheckForProfileChange();
            lock (folders)
            {
                string[] found;
                // A cached array, even an empty one, is returned as it is; forceUpdate rescans and
                // replaces it.
                if (!forceUpdate && folders.TryGetValue(providerName, out found)) return found;
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // Keeps only the folders that exist now and drops duplicates ignoring case, in the
                // provider's order.
                found = Provider(providerName).CandidateFolders(home).Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                folders[providerName] = found;
                return found;
            }
        }

        /// <summary>Drops the cached folders when another Windows profile runs the app.</summary>
        public static void CheckForProfileChange()
        {
            string profile = Util.GetCurrentProfilename();
            lock (folders)
            {
                if (string.Equals(profile, scannedProfile, StringComparison.OrdinalIgnoreCase)) return;
                folders.Clear();
                scannedProfile = profile;
            }
        }

        /// <summary>
        /// For example, provider Claude gives IDAIClaudeBkset.
        /// </summary>
        public static string GetBackupSetName(string providerName) { return "IDAI" + Provider(providerName).Name + "Bkset"; }

        /// <summary>Server folder of the assistant's backups, e.g. "AI/Claude".</summary>
        public static string GetBackupDestination(string providerName) { return "AI/" + Provider(providerName).Name; }

        public static bool IsProviderExeRunning(string providerName)
        {
            // True when any of the provider's process names is running.
            return Provider(providerName).ExeNames.Any(exe => Util.IsExeRunning(exe, false));
        }

        /// <summary>Caches, logs and installed packages under the assistant's folders are not backed up.</summary>
        public static bool IsExcludedItem(string providerName, string fullName)
        {
            // Splits on both slash kinds, so one matching segment excludes the item, e.g.
            // node_modules in C:\x\node_modules\a.js; a null name counts as an empty path.
            string[] parts = (fullName ?? string.Empty).Split('\\', '/');
            return parts.Any(p => Provider(providerName).ExcludedNames.Contains(p, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A Util on the local path, which both CDP methods use to reach the common INI.
        /// </summary>
        private static Util ProfileUtil() { return new Util(Util.GetLocalPath(), string.Empty); }

        public static bool GetCDPStatus(string providerName)
        {
            Util util = ProfileUtil();
            string value = string.Empty;
            util.ReadUserProfile(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "AICDP_" + Provider(providerName).Name, ref value);
            // Only a stored 1, ignoring surrounding spaces, means on; a missing key leaves the
            // value empty, which means off.
            return value.Trim() == "1";
        }

        public static void UpdateCDP(string providerName, bool enabled)
        {
            Util util = ProfileUtil();
            // Stores 1 or 0 under the same key that GetCDPStatus reads.
            util.WriteUserProfile(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "AICDP_" + Provider(providerName).Name, enabled ? "1" : "0");
        }
    }
}
