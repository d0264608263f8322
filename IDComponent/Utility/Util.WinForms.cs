using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using IDComponent.AppResource;

namespace IDComponent.Utility
{
    /// <summary>
    /// WinForms part of Util: the schedule data file's status tags, backup-set facts kept in the
    /// user's server profile, and the remote-management lock string that the schedule screen reads.
    /// </summary>
    public partial class Util
    {
        /// <summary>
        /// Text of the first &lt;tag&gt;...&lt;/tag&gt; in the file; empty when the file or tag is missing.
        /// </summary>
        public string CustomXMLReadTagValue(string path, string fileName, string tag)
        {
            string file = JoinPath(path, fileName);
            if (!File.Exists(file))
                return string.Empty;
            Match m = Regex.Match(File.ReadAllText(file, Encoding.UTF8), "<" + Regex.Escape(tag) + ">(.*?)</" + Regex.Escape(tag) + ">", RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        private string SchDataFilePath
        {
            get { return JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), ResOr("schDataFile", "schdata.txt")); }
        }

        /// <summary>
        /// Sets the running state kept at the top of the schedule data file: status ("0" = no
        /// scheduled job running) and the record number now running. "0" and "" clear them.
        /// </summary>
        public bool ChangeSchFileData(string status, string curRecord)
        {
            try
            {
                string file = SchDataFilePath;
                var lines = File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8).Where(l => !l.StartsWith("<status>") && !l.StartsWith("<cur_rec>")).ToList() : new System.Collections.Generic.List<string>();
                if (status != "0" || !string.IsNullOrEmpty(curRecord))
                    lines.Insert(0, "<status>" + SecurityElement.Escape(status) + "</status><cur_rec>" + SecurityElement.Escape(curRecord ?? string.Empty) + "</cur_rec>");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllLines(file, lines, new UTF8Encoding(true));
                return true;
            }
            catch (IOException ex)
            {
                Write_Trace("ChangeSchFileData: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The lock flags ('1' = locked) that remote management set for the user's settings; empty
        /// when none were set.
        /// </summary>
        public string GetRemoteManageLockSettings(string userName)
        {
            string value = string.Empty;
            ReadUserServerProfile(userName, "RemoteManageLockSettings", ref value);
            return value;
        }

        /// <summary>
        /// Type under which the backup set was created (kept as "&lt;set&gt;_Type" in the user's
        /// server profile); null for a set of unknown type.
        /// </summary>
        public BackupSetType? GetBackupsetType(string backupsetName, string userName)
        {
            string value = string.Empty;
            if (ReadUserServerProfile(userName, backupsetName + "_Type", ref value) && Enum.TryParse(value, true, out BackupSetType type))
                return type;
            return null;
        }

        /// <summary>
        /// Deletes a backup set of the given type: its item file and its type entry.
        /// </summary>
        public bool RemoveBackupSet(string backupsetName, BackupSetType type, string userName)
        {
            if (GetBackupsetType(backupsetName, userName) is BackupSetType stored && stored != type)
                return false;
            string setFile = JoinPath(JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), userName), Regex.Replace(backupsetName, "[\\\\/:*?\"<>|]", "_") + ".txt");
            bool removed = DeleteFileEx(setFile);
            WriteUserServerProfile(backupsetName + "_Type", string.Empty, userName);
            return removed;
        }

        /// <summary>
        /// True for an account that may back up mobile devices only (no computer backups).
        /// </summary>
        public bool CheckforMobileOnlyAcc(string userName)
        {
            string value = string.Empty;
            ReadUserServerProfile(userName, "MobileOnlyAcc", ref value);
            return value == "1";
        }

        /// <summary>
        /// Records the Windows profile that uses the app, read back by CurrentUser.
        /// </summary>
        public bool WriteProfileNames()
        {
            return WriteUserProfile(JoinPath(APPDATA_PATH, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", StripSpecialChars(GetCurrentProfilename()));
        }

        /// <summary>
        /// The schedule record as the remote-management view element.
        /// </summary>
        public static void BuildRemoteManageXMLOutput(GlobalType.Scheduledval schVal, ref string output)
        {
            output = string.Format("<schedule backupset=\"{0}\" user=\"{1}\" days=\"{2}\" next=\"{3}\" mailto=\"{4}\" mailnoti=\"{5}\"/>",
                SecurityElement.Escape(schVal.BackupsetName ?? string.Empty), SecurityElement.Escape(schVal.username ?? string.Empty),
                SecurityElement.Escape(schVal.ScheduledForDay ?? string.Empty), SecurityElement.Escape(schVal.Nexttransfer ?? string.Empty),
                SecurityElement.Escape(schVal.Mailto ?? string.Empty), SecurityElement.Escape(schVal.mailnoti ?? string.Empty));
        }

        /// <summary>
        /// Connects a network path with the given credentials ("net use"); newPath is the path to
        /// use from then on. Where the net command is missing, a path this system can already
        /// open counts as connected. Error lines of the command go to errorLines.
        /// </summary>
        public bool CheckNetUseCommand(string serverPath, string userName, string password, ref List<string> errorLines, ref string newPath, string driveLetter)
        {
            errorLines = errorLines ?? new List<string>();
            string target = (serverPath ?? string.Empty).TrimEnd('\\');
            string args = "use " + (string.IsNullOrEmpty(driveLetter) ? string.Empty : driveLetter + " ") + "\"" + target + "\"";
            if (!string.IsNullOrEmpty(userName))
                args += " \"" + password + "\" /user:\"" + userName + "\"";
            try
            {
                using (Process net = Process.Start(new ProcessStartInfo("net", args) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    string error = net.StandardError.ReadToEnd();
                    net.StandardOutput.ReadToEnd();
                    net.WaitForExit();
                    if (net.ExitCode == 0 || error.Contains("1219"))
                    {
                        newPath = target;
                        return true;
                    }
                    errorLines.AddRange(error.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    return false;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                if (Directory.Exists(FixPath(target)))
                {
                    newPath = target;
                    return true;
                }
                errorLines.Add("The network path " + target + " cannot be reached.");
                return false;
            }
        }
    }
}
