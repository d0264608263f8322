using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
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

        /// <summary>
        /// The path with a mapped drive letter replaced by its UNC path; other paths unchanged.
        /// </summary>
        public string GetUNCPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':')
                return path;
            string unc = LetterToUNCPath(path.Substring(0, 1));
            return unc.Length == 0 ? path : unc.TrimEnd('\\') + path.Substring(2);
        }

        /// <summary>
        /// Drive letter mapped to the share of a UNC path; empty when none is.
        /// </summary>
        public string UNCPathToMappedDrive(string uncPath)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType != DriveType.Network)
                    continue;
                string unc = LetterToUNCPath(drive.Name.Substring(0, 1));
                if (unc.Length > 0 && uncPath.StartsWith(unc, StringComparison.OrdinalIgnoreCase))
                    return drive.Name.Substring(0, 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Settings of a SQL Server backup set (IBCOMMON\&lt;user&gt;\&lt;set&gt;_bkpdata.txt): Server,
        /// Username, Password (decrypted), LocalPath, BackupType, SelectAll, and "Databases"
        /// with the list of databases. Null when the set has no such file.
        /// </summary>
        public Hashtable GetSQLBackupsetContent(string userName, string backupSetName)
        {
            string file = JoinPath(JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), (userName ?? string.Empty).Trim()), Regex.Replace(backupSetName ?? string.Empty, "[\\\\/:*?\"<>|]", "_") + "_bkpdata.txt");
            if (!File.Exists(file))
                return null;
            var content = new Hashtable();
            var databases = new List<string>();
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                string key = eq > 0 ? line.Substring(0, eq) : string.Empty;
                if (key == "Server" || key == "Username" || key == "Password" || key == "LocalPath" || key == "BackupType" || key == "SelectAll")
                    content[key] = key == "Password" ? DecryptPwd(line.Substring(eq + 1)) : line.Substring(eq + 1);
                else if (line.Trim().Length > 0)
                    databases.Add(line.Trim());
            }
            content["Databases"] = databases;
            return content;
        }

        /// <summary>
        /// Excludes an item (fileOrFolder "File" or "Folder") from backups, or takes it back
        /// when it was excluded: the list is ExcludedItems.txt of the product data folder.
        /// </summary>
        public bool AddItemExcludeList(string fileOrFolder, string item)
        {
            try
            {
                string file = JoinPath(APPDATA_PATH, "ExcludedItems.txt");
                var lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
                bool removed = lines.RemoveAll(l => string.Equals(l.Trim(), item, StringComparison.OrdinalIgnoreCase)) > 0;
                if (!removed)
                    lines.Add(item);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllLines(file, lines);
                Write_Trace((removed ? "Included again: " : "Excluded: ") + fileOrFolder + " " + item);
                return true;
            }
            catch (IOException ex)
            {
                Write_Trace("AddItemExcludeList: " + ex.Message);
                return false;
            }
        }
    }
}
