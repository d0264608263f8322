/*
 * Holds the mutable settings the services share: VC++ runtime flags, temp download locations, a
 * download host read from an ini file beside the assembly, and the package URLs and log path built
 * from them. DownloadPath is stored, not computed, and changes only through UpdateDownloadPath.
 */
using System;
using System.IO;

namespace CloudDriveUtility.Configuration
{
    public class AppSettings
    {
        public bool IsVCRD64Bit { get; set; }
        public bool Vc64Installed { get; set; }
        public bool Vc32Installed { get; set; }
        public bool Is64BitOs { get; } = Environment.Is64BitOperatingSystem;
        public string ProgramDataPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public string TempFolderName { get; set; } = "CloudDriveTemp";
        public string ZipFileName { get; set; } = "sync_dependencies.zip";
        public string DownloadPath { get; set; }
        /// <summary>
        /// Read once, when the object is built. A missing ini file or a missing key throws, so
        /// constructing AppSettings fails.
        /// </summary>
        public string DownloadHost { get; } = ReadSetting("DownloadHost");
        public string VcRedist32Url => DownloadHost + "/downloads/valvotro/sync_dependencies.zip";
        public string VcRedist64Url => DownloadHost + "/downloads/valvotro/sync_dependencies_x64.zip";
        public string LogFilePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriveDor", "IBCOMMON", "Installer", "CloudUtilityLog.txt");

        public AppSettings()
        {
            UpdateDownloadPath();
        }

        /// <summary>
        /// Call this after changing ProgramDataPath, TempFolderName or ZipFileName, because setting
        /// them alone leaves DownloadPath stale.
        /// </summary>
        public void UpdateDownloadPath()
        {
            DownloadPath = Path.Combine(ProgramDataPath, TempFolderName, ZipFileName);
        }

        // Settings ship beside the assembly in CloudDriveUtility.ini (key=value lines).
        private static string ReadSetting(string key)
        {
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(AppSettings).Assembly.CodeBase).LocalPath), "CloudDriveUtility.ini");
            foreach (var line in File.ReadAllLines(file))
            {
                // Lines are scanned in order and the first match wins. Lines with no '=' or a
                // leading '=' are skipped. Keys are compared case-sensitively after trimming, so '
                // key = value ' yields value.
                var separator = line.IndexOf('=');
                if (separator > 0 && line.Substring(0, separator).Trim() == key)
                {
                    return line.Substring(separator + 1).Trim();
                }
            }

            throw new InvalidOperationException("Setting [" + key + "] missing in " + file);
        }
    }
}
