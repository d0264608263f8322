using System;
using System.Globalization;
using System.IO;

namespace IDComponent.Utility
{
    // Part for the tools area (005 id_healthcheck): paths, the task scheduler trace and the profile INI read.
    public partial class Util
    {
        private readonly string localPath;
        private readonly string exePath;

        public Util(string localPath, string exePath)
        {
            this.localPath = localPath;
            this.exePath = exePath;
        }

        // The application data folder, ending with a separator.
        public static string GetLocalPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriveDor") + Path.DirectorySeparatorChar;
        }

        // The user whose profile the application runs for, as the profile INI records it.
        public string ProfileUser
        {
            get
            {
                string user = string.Empty;
                ReadUserProfile(localPath + AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON"),
                    AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"),
                    AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "AppProfileUser", ref user);
                return string.IsNullOrEmpty(user) ? Environment.UserName : user;
            }
        }

        public void Write_TaskScheduler_Trace(string message)
        {
            try
            {
                File.AppendAllText(Path.Combine(exePath, "TaskScheduler_Trace.txt"),
                    string.Format("[{0}] - {1}{2}", DateTime.Now.ToString("MM/dd/yyyy H:mm:ss"), message, Environment.NewLine));
            }
            catch (Exception)
            {
                // tracing never stops the caller
            }
        }

        // Reads KEY (upper case) of [section] from the INI file folder\file.
        public bool ReadUserProfile(string sFolderPath, string sFileName, string section, string sKey, ref string outData)
        {
            var file = LocalFilePath(sFolderPath.TrimEnd('\\', '/') + "\\" + sFileName.TrimStart('\\', '/'));
            if (!File.Exists(file))
            {
                return false;
            }

            var key = sKey.ToUpper(CultureInfo.InvariantCulture);
            var inSection = false;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                var separator = line.IndexOf('=');
                if (inSection && separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    outData = line.Substring(separator + 1).Trim();
                    return true;
                }
            }

            outData = string.Empty;
            return true;
        }

        // Windows paths built with backslashes, read on this machine's file system.
        private static string LocalFilePath(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
