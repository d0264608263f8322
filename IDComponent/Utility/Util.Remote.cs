using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace IDComponent.Utility
{
    // Members 017 (RemoteManage) and 018 (IxteZo) need, in the form of the util owner's branch; the lead keeps the owner's.
    // Backup sets: IBCOMMON\<user>\BackupSets.xml lists each set (name, type, file); the set's items are
    // one a line in IBCOMMON\<user>\<file>.txt (Unicode).
    public partial class Util
    {
        private string RemoteUserFolder(string userName)
        {
            return JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), (userName ?? string.Empty).Trim());
        }

        private string RemoteServerValue(string userName, string key)
        {
            string value = string.Empty;
            ReadUserServerProfile(userName, key, ref value);
            return value.Trim();
        }

        private static bool RemoteIsSet(string value)
        {
            value = (value ?? string.Empty).Trim().ToLowerInvariant();
            return value == "1" || value == "yes" || value == "true" || value == "on";
        }

        private XDocument LoadBackupSets(string userName, out string file)
        {
            file = JoinPath(RemoteUserFolder(userName), "BackupSets.xml");
            if (File.Exists(file))
            {
                try { return XDocument.Load(file); } catch (Exception ex) { Write_Trace("BackupSets.xml unreadable: " + ex.Message); }
            }
            return new XDocument(new XElement("BackupSets"));
        }

        /// <summary>Adds the set to the user's BackupSets.xml (or updates its type).</summary>
        public bool WriteBackupSetXML(string setName, string userName, BackupSetType type)
        {
            try
            {
                XDocument doc = LoadBackupSets(userName, out string file);
                XElement set = doc.Root.Elements("BackupSet").FirstOrDefault(e => string.Equals((string)e.Attribute("name"), (setName ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
                if (set == null)
                {
                    set = new XElement("BackupSet", new XAttribute("name", setName.Trim()), new XAttribute("file", GetBackupsetFilename(setName, userName, false)));
                    doc.Root.Add(set);
                }
                set.SetAttributeValue("type", type.ToString());
                Directory.CreateDirectory(RemoteUserFolder(userName));
                doc.Save(file);
                return true;
            }
            catch (Exception ex)
            {
                Write_Trace("WriteBackupSetXML: " + ex.Message);
                return false;
            }
        }

        public bool ReadBackupSetContent(string setName, string userName, ref List<string> content)
        {
            return ReadBackupSetData(userName, setName, ref content, JoinPath(RemoteUserFolder(userName), GetBackupsetFilename(setName, userName, true)), true);
        }

        /// <summary>Reads the items of a set from its file (one per line); distinct when asked.</summary>
        public bool ReadBackupSetData(string userName, string setName, ref List<string> content, string setFile, bool distinct)
        {
            content = new List<string>();
            string file = FixPath(setFile);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return false;
            IEnumerable<string> items = File.ReadAllLines(file, Encoding.Unicode).Select(l => StripNull(l, true)).Where(l => l.Length > 0);
            content = distinct ? items.Distinct(StringComparer.OrdinalIgnoreCase).ToList() : items.ToList();
            return true;
        }

        /// <summary>
        /// Writes the set's items (itemType 0 = files and folders); a new set is listed in BackupSets.xml as
        /// mapped-drive or normal.
        /// </summary>
        public bool WriteBackupSetContent(string setName, string userName, List<string> content, int itemType, bool remote, bool mappedDrive)
        {
            LoadBackupSets(userName, out string xml);
            bool listed = File.Exists(xml) && XDocument.Load(xml).Root.Elements("BackupSet").Any(e => string.Equals((string)e.Attribute("name"), (setName ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            if (!listed && !WriteBackupSetXML(setName, userName, mappedDrive ? BackupSetType.MappedDrive : BackupSetType.Normal))
                return false;
            List<string> items = (content ?? new List<string>()).Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim()).ToList();
            return WriteFile(RemoteUserFolder(userName), GetBackupsetFilename(setName, userName, true), string.Join(Environment.NewLine, items) + (items.Count > 0 ? Environment.NewLine : string.Empty), Encoding.Unicode);
        }

        public bool IsRemovableDrive(string path)
        {
            try { return !string.IsNullOrEmpty(path) && !path.StartsWith(@"\\") && IsDriveLocation(path) && new DriveInfo(path.Substring(0, 1)).DriveType == DriveType.Removable; }
            catch { return false; }
        }

        /// <summary>Saved details of a mapped drive, found by drive letter or by UNC path (or a path under it with matchPrefix).</summary>
        public MapDriveUNCInfo ReadMapInformation(string driveLetter, string uncPath, bool matchPrefix, bool wifi)
        {
            string letter = string.IsNullOrEmpty(driveLetter) ? string.Empty : driveLetter.Substring(0, 1).ToUpperInvariant() + ":";
            string unc = (uncPath ?? string.Empty).Trim().TrimEnd('\\');
            foreach (MapDetails m in GetMapDriveDetails())
            {
                string remote = (m.RemotePath ?? string.Empty).TrimEnd('\\');
                bool byLetter = letter.Length > 0 && string.Equals(m.LocalPath, letter, StringComparison.OrdinalIgnoreCase);
                bool byUnc = unc.Length > 0 && (string.Equals(remote, unc, StringComparison.OrdinalIgnoreCase) || (matchPrefix && unc.StartsWith(remote + "\\", StringComparison.OrdinalIgnoreCase)));
                if (byLetter || byUnc)
                    return new MapDriveUNCInfo { DriveLetter = m.LocalPath, UNCPath = m.RemotePath, UserName = m.UserName, Password = m.Password, IsOpen = m.Autenticate == 0 };
            }
            return null;
        }

        /// <summary>The UNC form of a path on a mapped drive ("Z:\Docs" gives "\\srv\share\Docs"); other paths come back unchanged.</summary>
        public string GetUNCPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || !IsDriveLocation(path)) return path ?? string.Empty;
            string share = LetterToUNCPath(path);
            return string.IsNullOrEmpty(share) ? path : share.TrimEnd('\\') + path.Substring(2);
        }

        /// <summary>A proxy server is set in the proxy settings.</summary>
        public bool GetProxyStatus()
        {
            string server = string.Empty;
            ReadFromIni(JoinPath(APPDATA_PATH, IBCOMMON), "AutoComp.ini", "ProxySettings", "Server", ref server);
            return server.Trim().Length > 0;
        }

        /// <summary>Mobile-only accounts may not back up from a computer (flag set at login).</summary>
        public bool CheckforMobileOnlyAcc(string userName) { return RemoteIsSet(RemoteServerValue(userName, "MOBILEONLY")); }

        /// <summary>Admin lock bits of the remote-managed settings (one character per setting).</summary>
        public string GetRemoteManageLockSettings(string userName) { return RemoteServerValue(userName, "LOCKSETTINGS"); }

        public static bool IsBackupRunning(string userName)
        {
            Util util = new Util(GetLocalPath(), string.Empty);
            return RemoteIsSet(util.RemoteServerValue(userName, "ISBACKUPRUNNING"));
        }
        /// <summary>Writes the set's items given as text, one item a line.</summary>
        public bool WriteBackupSetContent(string setName, string userName, string content)
        {
            return WriteBackupSetContent(setName, userName, (content ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList(), 0, false, false);
        }

        /// <summary>The name this computer has in the user's account; the machine name until one is set.</summary>
        public string GetCompName(string userName)
        {
            string name = RemoteServerValue(userName, "COMPNAME");
            return name.Length > 0 ? name : Environment.MachineName;
        }

        public static bool GetDiskFreeSpaceEx(string path, ref ulong freeToCaller, ref ulong total, ref ulong free)
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(FixPath(path))));
                freeToCaller = (ulong)drive.AvailableFreeSpace;
                total = (ulong)drive.TotalSize;
                free = (ulong)drive.TotalFreeSpace;
                return true;
            }
            catch { return false; }
        }

        /// <summary>The UNC form of the path, with the saved credentials of its share (always, or when none are given).</summary>
        public string GetUNCPath(string path, ref string userName, ref string password, bool useSaved)
        {
            string unc = GetUNCPath(path);
            MapDriveUNCInfo info = IsDriveLocation(path) ? ReadMapInformation(path.Substring(0, 1), string.Empty, false, false) : ReadMapInformation(string.Empty, unc, true, false);
            if (info != null && (useSaved || string.IsNullOrEmpty(userName)))
            {
                userName = info.UserName;
                password = info.Password;
            }
            return unc;
        }

        /// <summary>Connects a UNC path with "net use" and the given credentials; the lines of output are handed back.</summary>
        public bool CheckNetUseCommand(string uncPath, string userName, string password, ref List<string> output, ref string connectedPath, string driveLetter, bool persistent = false)
        {
            string target = (uncPath ?? string.Empty).TrimEnd('\\');
            string letter = string.IsNullOrEmpty(driveLetter) ? string.Empty : driveLetter.Substring(0, 1).ToUpperInvariant() + ":";
            StringBuilder args = new StringBuilder("use ");
            if (letter.Length > 0) args.Append(letter).Append(' ');
            args.Append('"').Append(target).Append('"');
            if (!string.IsNullOrEmpty(userName)) args.Append(" \"").Append(password ?? string.Empty).Append("\" /user:\"").Append(userName).Append('"');
            args.Append(persistent ? " /persistent:yes" : " /persistent:no");
            int exitCode = -1;
            output = new List<string>();
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("net", args.ToString()) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
                using (Process p = Process.Start(info))
                {
                    string text = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    p.WaitForExit(60000);
                    exitCode = p.HasExited ? p.ExitCode : -1;
                    output.AddRange(text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0));
                }
            }
            catch (Exception ex)
            {
                output.Add("System error: " + ex.Message);
            }
            bool ok = exitCode == 0 || output.Any(l => l.IndexOf("multiple connections", StringComparison.OrdinalIgnoreCase) >= 0);
            if (ok)
            {
                connectedPath = letter.Length == 0 ? target : letter;
                lock (nUncPaths)
                    if (!nUncPaths.Contains(connectedPath)) nUncPaths.Add(connectedPath);
            }
            return ok;
        }

        /// <summary>Connection for an upload destination (admin share when given instead of the path).</summary>
        public bool CheckNetUseCommand_upload(string destination, string userName, string password, ref List<string> output, ref string connectedPath, string adminShare)
        {
            return CheckNetUseCommand(string.IsNullOrEmpty(adminShare) ? destination : adminShare, userName, password, ref output, ref connectedPath, string.Empty, false);
        }
    }
}
