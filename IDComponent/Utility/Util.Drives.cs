/*
 * Answers questions about drives and folders (free space, readiness, write access, folder lists
 * and sizes), reads the express and local destination settings from the profile INI, and keeps
 * saved credentials of mapped drives and Wi-Fi devices in a JSON file under the common app-data
 * folder. LoadMaps and SaveMap are the only code here that reads or writes that file.
 * ReadMapInformation matches its entries by drive letter or UNC path, and the UNC and mapped-drive
 * conversions build on it. Connections go through RunNet, which starts "net use" and collects its
 * output lines. Successful connections and network drives are recorded in the shared nUncPaths
 * list, and each access to it here takes a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IDComponent.Utility
{
    /// <summary>
    /// Drives, destinations and network shares. Saved credentials of mapped drives and Wi-Fi devices
    /// are kept in IBCOMMON\MapDrives.json with EncryptPwd passwords.
    /// </summary>
    public partial class Util
    {
        #region Drives
        /// <summary>
        /// Resolves a path to the DriveInfo of its root. When IsDriveLocation accepts the path on a
        /// backslash platform, the root is built from the first character alone, so "E:\Backups\x"
        /// gives the drive "E:\".
        /// </summary>
        private static DriveInfo DriveOf(string path)
        {
            string full = FixPath(path);
            if (IsDriveLocation(path) && Path.DirectorySeparatorChar == '\\') full = path.Substring(0, 1) + ":\\";
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(full)));
        }

        /// <summary>
        /// Any exception, such as a drive that is not ready or a bad path, gives 0, so 0 means
        /// either no free space or no answer.
        /// </summary>
        public static ulong GetDriveFreeSpace(string path)
        {
            try { return (ulong)DriveOf(path).AvailableFreeSpace; }
            catch { return 0; }
        }

        /// <summary>
        /// The ref values are only written when the drive is ready. freeToCaller is the space
        /// available to this user (AvailableFreeSpace), while free is the drive's total free space.
        /// </summary>
        public static bool GetDiskFreeSpaceEx(string path, ref ulong freeToCaller, ref ulong total, ref ulong free)
        {
            try
            {
                DriveInfo drive = DriveOf(path);
                if (!drive.IsReady) return false;
                freeToCaller = (ulong)drive.AvailableFreeSpace;
                total = (ulong)drive.TotalSize;
                free = (ulong)drive.TotalFreeSpace;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Null, empty and "\\" UNC paths return false without asking DriveInfo.
        /// </summary>
        public bool IsRemovableDrive(string path)
        {
            try { return !string.IsNullOrEmpty(path) && !path.StartsWith(@"\\") && DriveOf(path).DriveType == DriveType.Removable; }
            catch { return false; }
        }

        /// <summary>Drive letters D..Z that no drive uses.</summary>
        public static List<string> GetFreeDriveLetters()
        {
            // Drive names look like "C:\", so their first character, in upper case, is the letter
            // in use. A to C are never offered. Example: with C and E in use, the result is D, F,
            // G and so on through Z, which is 22 letters.
            HashSet<char> used = new HashSet<char>(DriveInfo.GetDrives().Select(d => char.ToUpperInvariant(d.Name[0])));
            return Enumerable.Range('D', 'Z' - 'D' + 1).Select(c => (char)c).Where(c => !used.Contains(c)).Select(c => c.ToString()).ToList();
        }

        /// <summary>The network drives of this machine, noted in nUncPaths.</summary>
        public static List<string> GetNetworkDrivesInfo()
        {
            // Names are trimmed to the "Z:" form before they are noted. nUncPaths is shared, so
            // additions take its lock and skip entries already present.
            List<string> drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Network).Select(d => d.Name.TrimEnd('\\', '/')).ToList();
            lock (nUncPaths)
                foreach (string d in drives)
                    if (!nUncPaths.Contains(d)) nUncPaths.Add(d);
            return drives;
        }

        /// <summary>Free space on the destination is at least 100 MB.</summary>
        public bool CheckDiskSpace(string userName, string path)
        {
            // The threshold is 100 MiB, which is 104,857,600 bytes. A failed free-space query
            // returns 0, so it also fails this check and is traced.
            ulong free = GetDriveFreeSpace(path);
            if (free < 100UL * 1024 * 1024)
            {
                Write_Trace("CheckDiskSpace: " + path + " has " + FormatSize(free) + " free for " + userName);
                return false;
            }
            return true;
        }

        public bool ChkforWriteAccess_Folder(string path) { return HasWritePermission(path); }

        /// <summary>
        /// When create is true, the existence check is skipped, because the folder may not exist
        /// yet. Only write permission decides the result then. The check runs on a thread-pool
        /// task.
        /// </summary>
        public Task<bool> ChkforWriteAccess_Folder(string path, bool create)
        {
            return Task.Run(() => (create || Directory.Exists(FixPath(path))) && HasWritePermission(path));
        }

        /// <summary>Whether the folder answers within the time (network paths can hang).</summary>
        public async Task<bool> CheckDirectoryFoundAsync(string path, int timeoutMs)
        {
            // The existence probe races a delay. If the delay wins, the result is false, and the
            // probe task is not cancelled but runs on in the background.
            Task<bool> probe = Task.Run(() => Directory.Exists(FixPath(path)));
            return await Task.WhenAny(probe, Task.Delay(timeoutMs)) == probe && probe.Result;
        }

        public bool PingDrive(string server)
        {
            try
            {
                // Takes the host from a UNC path: "\\server\share" gives "server". The ping waits
                // 3000 ms, and any exception, an empty host included, gives false.
                string host = (server ?? string.Empty).TrimStart('\\').Split('\\', '/')[0];
                using (Ping ping = new Ping())
                    return ping.Send(host, 3000).Status == IPStatus.Success;
            }
            catch { return false; }
        }

        public bool GetListofFolders(string path, bool recursive, ref List<string> folders)
        {
            try
            {
                // On failure the caller's list is replaced by an empty one, so callers can use it
                // without a null check.
                folders = Directory.GetDirectories(FixPath(path), "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
                return true;
            }
            catch (Exception ex)
            {
                Write_Trace("GetListofFolders: " + ex.Message);
                folders = new List<string>();
                return false;
            }
        }

        public long GetVMLocalSize(string path)
        {
            // Adds up the bytes of every file under the folder. A single unreadable subfolder
            // makes the whole result 0.
            try { return Directory.GetFiles(FixPath(path), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length); }
            catch { return 0; }
        }

        /// <summary>The disk files (*.vmdk) of a VM folder.</summary>
        public void GetUpdatedVmdkDetailsList(string path, ref List<string> disks)
        {
            try { disks = Directory.GetFiles(FixPath(path), "*.vmdk", SearchOption.AllDirectories).ToList(); }
            catch { disks = new List<string>(); }
        }

        /// <summary>
        /// Win32 error code 5 is access denied. It is the same value that
        /// GetFileattributesForLongfilePaths writes for UnauthorizedAccessException.
        /// </summary>
        public static bool IsAccessDeniedError(int error) { return error == 5; }

        /// <summary>Attributes of a (long) path: hfile -1 and the error code when it can't be read.</summary>
        public static void GetFileattributesForLongfilePaths(bool isLongPath, bool followLinks, ref string path, ref int hfile, ref int attributes)
        {
            // hfile is 0 on success and -1 otherwise. On failure, attributes carries 5 for an
            // access refusal and 2 for a missing path or any other error.
            try
            {
                string p = FixPath(isLongPath ? GetShortPath(path) : path);
                if (!File.Exists(p) && !Directory.Exists(p)) { hfile = -1; attributes = 2; return; }
                attributes = (int)File.GetAttributes(p);
                hfile = 0;
            }
            catch (UnauthorizedAccessException) { hfile = -1; attributes = 5; }
            catch { hfile = -1; attributes = 2; }
        }
        #endregion

        #region Portable (express/local) destinations
        /// <summary>
        /// Reads PortableType from the common profile INI, ignoring case. An empty or unknown value
        /// gives Local.
        /// </summary>
        public DriveConnectionType PortableDriveType
        {
            get
            {
                string type = string.Empty;
                ReadUserProfile(JoinPath(APPDATA_PATH, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "PortableType", ref type);
                DriveConnectionType result;
                return Enum.TryParse(type, true, out result) ? result : DriveConnectionType.Local;
            }
        }

        /// <summary>The express destination drive ("E" or "\\server\share") kept in the profile INI.</summary>
        public string GetPortableDrive(string appPath)
        {
            string drive = string.Empty;
            ReadUserProfile(JoinPath(appPath, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref drive);
            return drive.Trim();
        }

        public string GetPortablePath(string appPath) { return GetPortablePath(appPath, BackupSetType.Express); }

        /// <summary>Root folder of express (or, for local sets, local) backups: "E:\&lt;portable folder&gt;\".</summary>
        public string GetPortablePath(string appPath, BackupSetType setType)
        {
            // These set types count as local and read the LocalPortableDrive key. Every other type
            // reads PortableDrive.
            bool local = setType == BackupSetType.Local || setType == BackupSetType.LocalBackup || setType == BackupSetType.LocalBackupSet
                || setType == BackupSetType.Wimlib || setType == BackupSetType.Wimlib_ImageBackupSets || setType == BackupSetType.LocalUserProfile;
            string drive = string.Empty;
            ReadUserProfile(JoinPath(appPath, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, local ? "LocalPortableDrive" : "PortableDrive", ref drive);
            // Example: a stored "E:\" trims to "E", becomes "E:", and gives "E:\<portable
            // folder>\". The folder name comes from the StrPortablePath resource or its fallback.
            // "\\server\share\" keeps its UNC form without the trailing slash. An empty value
            // gives an empty string.
            drive = drive.Trim().TrimEnd('\\', ':');
            if (drive.Length == 0) return string.Empty;
            string root = drive.StartsWith(@"\\") || drive.StartsWith("/") ? drive : drive + ":";
            return root + "\\" + ResOr("StrPortablePath", "BriveDorPortable") + "\\";
        }

        /// <summary>Destination folder of the user's backups on the server: "/&lt;server root or computer&gt;/"; encryption gets the account's "ENCON" when it has one.</summary>
        public string BuildBackupDestination(string userName, bool isRsync, ref string encryption, string compName, string noMirrorPath)
        {
            // The account's ENCON value only overwrites the ref encryption when it is non-empty.
            // Otherwise the caller's value stays.
            string encon = ServerValue(userName, "ENCON");
            if (encon.Length > 0) encryption = encon;
            // Rsync uses the processed computer name. Other sets use the device's server root,
            // falling back to the computer name when that is empty. Example: a root of "/PC1/" is
            // trimmed and gives "/PC1/".
            string root = isRsync ? ProcessCompName(compName) : GetDeviceInfo(userName).ServerRoot;
            if (string.IsNullOrEmpty(root)) root = ProcessCompName(compName);
            string dest = "/" + root.Trim('/') + "/";
            if (!string.IsNullOrEmpty(noMirrorPath)) dest += ConvertToUnixPath(noMirrorPath).Trim('/') + "/";
            return dest;
        }

        public bool CheckForIncremental(long driveSize, string tempPath, string iniFile, string imagePath)
        {
            // An incremental backup is possible only when the DiskSize stored in the INI matches
            // the drive size, written with invariant culture, and the previous image still exists
            // as a file or folder.
            string size = ReadIniFile(iniFile, "DiskBackup", "DiskSize");
            bool sameDisk = size == driveSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return sameDisk && (File.Exists(FixPath(imagePath)) || Directory.Exists(FixPath(imagePath)));
        }

        public bool CheckForIncremental(string driveSize, string tempPath, string iniFile, string imagePath)
        {
            // A size string that does not parse as a long gives false without reading the INI.
            return long.TryParse(driveSize, out long size) && CheckForIncremental(size, tempPath, iniFile, imagePath);
        }

        public bool WriteDiskBackupCount(string path, string iniName, int count)
        {
            return WriteDiskBackupIniFile(path, iniName, "DiskBackup", "BackupCount", count.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        #endregion

        #region Mapped drives and UNC paths
        private string MapFile { get { return JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), "MapDrives.json"); } }

        /// <summary>
        /// Returns the entries of one kind ("map" or "wifi") with decrypted passwords. A missing
        /// file, an absent kind or JSON that cannot be read gives an empty list, and bad JSON is
        /// also traced.
        /// </summary>
        private List<MapDetails> LoadMaps(string kind)
        {
            try
            {
                string file = FixPath(MapFile);
                if (!File.Exists(file)) return new List<MapDetails>();
                Dictionary<string, List<MapDetails>> all = JsonConvert.DeserializeObject<Dictionary<string, List<MapDetails>>>(File.ReadAllText(file));
                List<MapDetails> list;
                if (all == null || !all.TryGetValue(kind, out list) || list == null) return new List<MapDetails>();
                foreach (MapDetails m in list) m.Password = DecryptPwd(m.Password);
                return list;
            }
            catch (Exception ex)
            {
                Write_Trace("MapDrives.json unreadable: " + ex.Message);
                return new List<MapDetails>();
            }
        }

        /// <summary>
        /// Reads, changes and rewrites the whole file, keeping the other kinds. An entry with the
        /// same LocalPath, compared without case, is replaced. A copy holding the encrypted
        /// password is stored, so the caller's object keeps its plain password. Unlike LoadMaps, a
        /// read or parse error is not caught here.
        /// </summary>
        private void SaveMap(string kind, MapDetails details)
        {
            string file = FixPath(MapFile);
            Dictionary<string, List<MapDetails>> all = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<MapDetails>>>(File.ReadAllText(file)) ?? new Dictionary<string, List<MapDetails>>()
                : new Dictionary<string, List<MapDetails>>();
            List<MapDetails> list;
            if (!all.TryGetValue(kind, out list) || list == null) all[kind] = list = new List<MapDetails>();
            list.RemoveAll(m => string.Equals(m.LocalPath, details.LocalPath, StringComparison.OrdinalIgnoreCase));
            list.Add(new MapDetails { LocalPath = details.LocalPath, RemotePath = details.RemotePath, UserName = details.UserName, Password = EncryptPwd(details.Password), Autenticate = details.Autenticate });
            SecureFile.WriteAllText(file, JsonConvert.SerializeObject(all, Formatting.Indented));
        }

        public List<MapDetails> GetMapDriveDetails() { return LoadMaps("map"); }
        public void SaveMapDriveDetails(MapDetails details) { SaveMap("map", details); }
        /// <summary>
        /// Only the last saved Wi-Fi entry counts. With none, an empty MapDetails is returned.
        /// </summary>
        public MapDetails GetWifiDetails() { return LoadMaps("wifi").LastOrDefault() ?? new MapDetails(); }
        public void SaveWifiDetails(MapDetails details) { SaveMap("wifi", details); }

        /// <summary>
        /// Normalises a drive reference: "e", "e:" and "e:\foo" all become "E:". Anything else,
        /// such as "\\srv\share\", only loses its trailing backslashes, and null becomes "".
        /// </summary>
        private static string DriveKey(string path)
        {
            path = (path ?? string.Empty).Trim();
            return path.Length >= 1 && char.IsLetter(path[0]) && (path.Length == 1 || path[1] == ':') ? char.ToUpperInvariant(path[0]) + ":" : path.TrimEnd('\\');
        }

        /// <summary>Saved details of a mapped drive, found by drive letter or by UNC path.</summary>
        public MapDriveUNCInfo ReadMapInformation(string driveLetter, string uncPath)
        {
            return ReadMapInformation(driveLetter, uncPath, false, false);
        }

        /// <summary>
        /// The first entry in file order that matches wins, or null is returned. A UNC path matches
        /// an entry's remote path exactly, or as a parent when matchPrefix is set:
        /// "\\srv\share\sub" matches "\\srv\share". It also matches when the UNC argument is itself
        /// a drive letter equal to the entry's LocalPath. IsOpen is true when Autenticate is 0.
        /// </summary>
        public MapDriveUNCInfo ReadMapInformation(string driveLetter, string uncPath, bool matchPrefix, bool wifi)
        {
            string letter = DriveKey(driveLetter);
            string unc = (uncPath ?? string.Empty).Trim().TrimEnd('\\');
            foreach (MapDetails m in LoadMaps(wifi ? "wifi" : "map"))
            {
                string remote = (m.RemotePath ?? string.Empty).TrimEnd('\\');
                bool byLetter = letter.Length > 0 && string.Equals(DriveKey(m.LocalPath), letter, StringComparison.OrdinalIgnoreCase);
                bool byUnc = unc.Length > 0 && (string.Equals(remote, unc, StringComparison.OrdinalIgnoreCase)
                    || (matchPrefix && unc.StartsWith(remote + "\\", StringComparison.OrdinalIgnoreCase))
                    || string.Equals(DriveKey(m.LocalPath), DriveKey(unc), StringComparison.OrdinalIgnoreCase));
                if (byLetter || byUnc)
                    return new MapDriveUNCInfo { DriveLetter = DriveKey(m.LocalPath), UNCPath = m.RemotePath, UserName = m.UserName, Password = m.Password, IsOpen = m.Autenticate == 0 };
            }
            return null;
        }

        /// <summary>The UNC form of a path on a mapped drive; other paths come back unchanged.</summary>
        public string GetUNCPath(string path)
        {
            // Example: with E: mapped to "\\srv\share", "E:\Docs\a.txt" keeps everything after
            // "E:" and becomes "\\srv\share\Docs\a.txt". Unmapped drives and UNC paths are
            // returned as given.
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || !IsDriveLocation(path)) return path;
            MapDriveUNCInfo info = ReadMapInformation(path.Substring(0, 1), string.Empty);
            return info == null || string.IsNullOrEmpty(info.UNCPath) ? path : info.UNCPath.TrimEnd('\\') + path.Substring(Math.Min(2, path.Length));
        }

        public string GetUNCPath(string path, ref string userName, ref string password, bool useSaved)
        {
            string unc = GetUNCPath(path);
            // Drive paths are looked up by letter, and other paths by UNC prefix. The saved
            // credentials replace the caller's when useSaved is set or no user name was passed.
            MapDriveUNCInfo info = IsDriveLocation(path) ? ReadMapInformation(path.Substring(0, 1), string.Empty) : ReadMapInformation(string.Empty, unc, true, false);
            if (info != null && (useSaved || string.IsNullOrEmpty(userName)))
            {
                userName = info.UserName;
                password = info.Password;
            }
            return unc;
        }

        public string LetterToUNCPath(string driveLetter) { return GetUNCPath(DriveKey(driveLetter)); }

        public string UNCPathToMappedDrive(string uncPath)
        {
            MapDriveUNCInfo info = ReadMapInformation(string.Empty, uncPath, true, false);
            if (info == null || string.IsNullOrEmpty(info.DriveLetter)) return uncPath;
            // Example: "\\srv\share\sub", with E: mapped to "\\srv\share", drops the remote-path
            // prefix and becomes "E:\sub". Without a match, the input comes back unchanged.
            return info.DriveLetter + uncPath.Trim().Substring(info.UNCPath.TrimEnd('\\').Length);
        }

        /// <summary>\\host\share becomes \\ip\share and \\ip\share becomes \\host\share.</summary>
        public string ToggleIPAddressHostName(string uncPath)
        {
            if (string.IsNullOrEmpty(uncPath) || !uncPath.StartsWith(@"\\")) return uncPath;
            string rest = uncPath.Substring(2);
            int slash = rest.IndexOf('\\');
            // Splits "\\host\share\x" into the host and the tail "\share\x". The tail is appended
            // unchanged to whichever name replaces the host.
            string host = slash < 0 ? rest : rest.Substring(0, slash), tail = slash < 0 ? string.Empty : rest.Substring(slash);
            try
            {
                IPAddress ip;
                // An IP address is turned into the first label of its reverse-DNS name. A host
                // name is turned into its first IPv4 address. A DNS failure, or a host without an
                // IPv4 address, makes First or the lookup throw, and the original path is
                // returned.
                string other = IPAddress.TryParse(host, out ip)
                    ? Dns.GetHostEntry(ip).HostName.Split('.')[0]
                    : Dns.GetHostAddresses(host).First(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToString();
                return @"\\" + other + tail;
            }
            catch { return uncPath; }
        }

        /// <summary>
        /// Runs "net" with the given arguments and returns its non-blank stdout and stderr lines.
        /// exitCode stays -1 when the process cannot start or has not exited after 60 seconds. A
        /// start failure becomes a "System error:" line, which GetErrorByPriority picks first.
        /// </summary>
        private List<string> RunNet(string arguments, out int exitCode)
        {
            List<string> lines = new List<string>();
            exitCode = -1;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("net", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
                using (Process p = Process.Start(info))
                {
                    string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    p.WaitForExit(60000);
                    exitCode = p.HasExited ? p.ExitCode : -1;
                    lines.AddRange(output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0));
                }
            }
            catch (Exception ex)
            {
                lines.Add("System error: " + ex.Message);
            }
            return lines;
        }

        /// <summary>Connects a UNC path with "net use" and the given credentials; the lines of output are handed back.</summary>
        public bool CheckNetUseCommand(string uncPath, string userName, string password, ref List<string> output, ref string connectedPath, string driveLetter, bool persistent = false)
        {
            // Builds, for example, use E: "\\srv\share" "pw" /user:"u" /persistent:no. The drive
            // letter and the credentials are added only when given. Output mentioning "multiple
            // connections" also counts as connected, because the share is already reachable under
            // other credentials.
            string target = (uncPath ?? string.Empty).TrimEnd('\\');
            StringBuilder args = new StringBuilder("use ");
            if (!string.IsNullOrEmpty(driveLetter)) args.Append(DriveKey(driveLetter)).Append(' ');
            args.Append('"').Append(target).Append('"');
            if (!string.IsNullOrEmpty(userName)) args.Append(" \"").Append(password ?? string.Empty).Append("\" /user:\"").Append(userName).Append('"');
            args.Append(persistent ? " /persistent:yes" : " /persistent:no");
            int exitCode;
            output = RunNet(args.ToString(), out exitCode);
            bool ok = exitCode == 0 || output.Any(l => l.IndexOf("multiple connections", StringComparison.OrdinalIgnoreCase) >= 0);
            if (ok)
            {
                // The recorded path is the drive key when a letter was mapped, and otherwise the
                // trimmed UNC path. It is added to nUncPaths only once.
                connectedPath = string.IsNullOrEmpty(driveLetter) ? target : DriveKey(driveLetter);
                lock (nUncPaths)
                    if (!nUncPaths.Contains(connectedPath)) nUncPaths.Add(connectedPath);
            }
            return ok;
        }

        public bool CheckNetUseCommand(string uncPath, string userName, string password, out List<string> output, out string logFile, string arguments)
        {
            output = new List<string>();
            string connected = string.Empty;
            // Connects without a drive letter and appends the output to netuse_log.txt in the
            // common folder, UTF-16 encoded. logFile names that file whether or not the connection
            // succeeded.
            bool ok = CheckNetUseCommand(uncPath, userName, password, ref output, ref connected, string.Empty, false);
            logFile = JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), "netuse_log.txt");
            WriteFile_Append(JoinPath(APPDATA_PATH, IBCOMMON), "netuse_log.txt", string.Join(Environment.NewLine, output) + Environment.NewLine, Encoding.Unicode);
            return ok;
        }

        /// <summary>Connection for an upload destination (admin share when given instead of the path).</summary>
        public bool CheckNetUseCommand_upload(string destination, string userName, string password, ref List<string> output, ref string connectedPath, string adminShare)
        {
            // The admin share, when one is given, is connected instead of the destination itself.
            string target = string.IsNullOrEmpty(adminShare) ? destination : adminShare;
            return CheckNetUseCommand(target, userName, password, ref output, ref connectedPath, string.Empty, false);
        }

        /// <summary>Removes a connection made with net use.</summary>
        public bool CheckNetUse_Delete(string connection, ref string error, string arguments)
        {
            int exitCode;
            // The entry is removed from nUncPaths whatever net reports. error stays empty on
            // success and otherwise holds the line GetErrorByPriority picks.
            List<string> lines = RunNet("use \"" + (connection ?? string.Empty).TrimEnd('\\') + "\" /delete /y", out exitCode);
            error = exitCode == 0 ? string.Empty : GetErrorByPriority(lines);
            lock (nUncPaths)
                nUncPaths.Remove(connection);
            return exitCode == 0;
        }

        /// <summary>The line of net-use output that explains the failure best: a "System error" line, else the last line.</summary>
        public string GetErrorByPriority(List<string> lines)
        {
            if (lines == null || lines.Count == 0) return string.Empty;
            // Priority: the first "System error" line, then the first line containing "error",
            // then the last non-blank line. The chosen line is returned trimmed.
            string line = lines.FirstOrDefault(l => l.IndexOf("System error", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? lines.FirstOrDefault(l => l.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? lines.Last(l => l.Trim().Length > 0);
            return line.Trim();
        }
        #endregion
    }
}
