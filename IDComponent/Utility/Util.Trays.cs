using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IDComponent.Utility
{
    /// <summary>Members the trays use (same as util's; the lead keeps one copy).</summary>
    public partial class Util
    {
        public static bool IsServiceStopped()
        {
            return !IsExeRunning(ResOr("SERVICEEXE", "BrimeRel.exe"), false);
        }

        /// <summary>User names of the processes of that exe that this user can see.</summary>
        public static List<string> GetProcessOwners(string exeName)
        {
            int count = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName ?? string.Empty)).Length;
            return Enumerable.Repeat(GetCurrentProfilename(), count).Distinct().ToList();
        }

        /// <summary>Link handler of message boxes: opens the linked file, folder or page.</summary>
        public static void DisplayRunDialog(System.Windows.Forms.LinkLabelLinkClickedEventArgs linkData)
        {
            string target = System.Convert.ToString(linkData?.Link?.LinkData);
            if (!string.IsNullOrEmpty(target)) OpenHelpUrl(FixPath(target));
        }

        public bool GetPvtKey(string userName, ref string privateKey)
        {
            string key = string.Empty;
            bool ok = Read_File(JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), (userName ?? string.Empty).Trim()), ResOr("PvtKeyFile", "ibpvtkey.txt"), ref key);
            privateKey = DecryptPwd(key);
            return ok;
        }

        /// <summary>A free name "&lt;base&gt;&lt;ext&gt;" (or "&lt;base&gt;_N&lt;ext&gt;") in the user's temp folder of the app path.</summary>
        public bool VerifyAndReassignFileName(string appPath, string baseName, string extension, out string fileName)
        {
            string folder = JoinPath(appPath, CurrentUser(appPath) + "\\IDTEMP");
            fileName = baseName + extension;
            for (int i = 1; File.Exists(JoinPath(folder, fileName)) && i < 1000; i++)
                fileName = baseName + "_" + i + extension;
            return !File.Exists(JoinPath(folder, fileName));
        }

        /// <summary>Keeps why an operation stopped (abort code) for the log and the next start.</summary>
        public void WriteAbortReason(string operation, string code)
        {
            WriteintoUTF8file(JoinPath(APPDATA_PATH, IBCOMMON), "abort_" + operation + "_" + StripSpecialChars(GetCurrentProfilename()) + ".txt", code, true);
        }

        private class TrayExcludeLists
        {
            public List<string> Exclude = new List<string>();
            public List<string> PartialExclude = new List<string>();
        }

        /// <summary>The exclude items (full and partial, IBCOMMON\ExcludeItems.json), also written to the trace when asked.</summary>
        public List<string> ReadExcludeItems(bool trace)
        {
            string file = FixPath(JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), "ExcludeItems.json"));
            TrayExcludeLists lists = File.Exists(file) ? JsonConvert.DeserializeObject<TrayExcludeLists>(File.ReadAllText(file)) ?? new TrayExcludeLists() : new TrayExcludeLists();
            List<string> all = lists.Exclude.Concat(lists.PartialExclude).ToList();
            if (trace) Write_Trace("Exclude items: " + string.Join("; ", all));
            return all;
        }
    }
}
