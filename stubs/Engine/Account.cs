// Stand-in for the backup engine "idevsutil": the account folder and the work on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EngineStub
{
    internal class Account
    {
        private const string TimeFormat = "yyyy/MM/dd HH:mm:ss";
        private readonly string dataRoot;
        private readonly string versionRoot;

        internal Account(string userRoot)
        {
            this.dataRoot = Path.Combine(userRoot, "data");
            this.versionRoot = Path.Combine(userRoot, "versions");
            Directory.CreateDirectory(this.dataRoot);
            Directory.CreateDirectory(this.versionRoot);
        }

        private string Data(string accountPath)
        {
            return Path.Combine(this.dataRoot, Program.Normalize(accountPath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private string VersionFolder(string accountPath)
        {
            return Path.Combine(this.versionRoot, Program.Normalize(accountPath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private string AccountPath(string dataFile)
        {
            return Program.Normalize(dataFile.Substring(this.dataRoot.Length));
        }

        /// <summary>Deleted items wait in the account's /.trash folder.</summary>
        private bool InTrash(string dataPath)
        {
            return this.AccountPath(dataPath).StartsWith("/.trash", StringComparison.Ordinal);
        }

        private int OlderVersions(string accountPath)
        {
            string folder = this.VersionFolder(accountPath);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
        }

        /// <summary>
        /// Uploads each listed file (relative to the local base, or absolute) under the account
        /// path. A changed file keeps its previous content as an older version.
        /// </summary>
        internal int Upload(string localBase, string accountBase, List<string> items)
        {
            int failed = 0, transferred = 0;
            long bytes = 0;
            foreach (string item in items)
            {
                Program.HoldWhilePaused();
                string local = Path.IsPathRooted(item) || Regex.IsMatch(item, "^[A-Za-z]:") ? item : Path.Combine(localBase, item);
                local = local.Replace('\\', Path.DirectorySeparatorChar);
                string accountPath = Program.Normalize(accountBase + "/" + item);
                if (!File.Exists(local))
                {
                    failed++;
                    Console.Error.WriteLine("link_stat \"" + item + "\" failed: No such file or directory (2)");
                    Program.Record("failed " + item, "op", "backup", "status", "failed", "fname", accountPath, "reason", "No such file or directory");
                    continue;
                }
                string target = this.Data(accountPath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (File.Exists(target))
                {
                    if (File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(local)))
                    {
                        Program.Record("unchanged " + accountPath, "op", "backup", "status", "unchanged", "fname", accountPath, "size", new FileInfo(target).Length.ToString(), "per", "100%");
                        continue;
                    }
                    string folder = this.VersionFolder(accountPath);
                    Directory.CreateDirectory(folder);
                    File.Move(target, Path.Combine(folder, (this.OlderVersions(accountPath) + 1).ToString()));
                }
                File.Copy(local, target);
                File.SetLastWriteTime(target, File.GetLastWriteTime(local));
                long size = new FileInfo(target).Length;
                bytes += size;
                transferred++;
                Program.Record("backed up " + accountPath, "op", "backup", "status", "transferred", "fname", accountPath, "size", size.ToString(), "ver", (this.OlderVersions(accountPath) + 1).ToString(), "per", "100%");
            }
            Program.Record("files transferred: " + transferred + ", failed: " + failed + ", bytes: " + bytes, "op", "summary", "files_transferred", transferred.ToString(), "files_failed", failed.ToString(), "bytes", bytes.ToString());
            return failed > 0 ? 23 : 0;
        }

        /// <summary>
        /// Restores each listed item (relative to the account path) under the local target,
        /// keeping its path below the account path; a version number picks an older content.
        /// </summary>
        internal int Download(string accountBase, string localTarget, List<string> items, string version)
        {
            int failed = 0, restored = 0;
            foreach (string item in items)
            {
                Program.HoldWhilePaused();
                string accountPath = item.StartsWith(accountBase, StringComparison.OrdinalIgnoreCase) && accountBase != "/"
                    ? Program.Normalize(item) : Program.Normalize(accountBase + "/" + item);
                string relative = accountPath.Substring(Program.Normalize(accountBase).TrimEnd('/').Length).TrimStart('/');
                string source = this.Data(accountPath);
                if (!string.IsNullOrEmpty(version))
                {
                    int ver = int.Parse(version, CultureInfo.InvariantCulture);
                    if (ver <= this.OlderVersions(accountPath))
                        source = Path.Combine(this.VersionFolder(accountPath), ver.ToString());
                }
                if (Directory.Exists(source))
                {
                    foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    {
                        string sub = Path.Combine(relative, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                        restored += this.CopyOut(file, Path.Combine(localTarget, sub), this.AccountPath(file));
                    }
                    continue;
                }
                if (!File.Exists(source))
                {
                    failed++;
                    Console.Error.WriteLine("\"" + accountPath + "\" failed: No such file or directory (2)");
                    Program.Record("failed " + accountPath, "op", "restore", "status", "failed", "fname", accountPath, "reason", "No such file or directory");
                    continue;
                }
                restored += this.CopyOut(source, Path.Combine(localTarget, relative.Replace('/', Path.DirectorySeparatorChar)), accountPath);
            }
            Program.Record("files restored: " + restored + ", failed: " + failed, "op", "summary", "files_transferred", restored.ToString(), "files_failed", failed.ToString());
            return failed > 0 ? 23 : 0;
        }

        private int CopyOut(string source, string target, string accountPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
            Program.Record("restored " + accountPath, "op", "restore", "status", "transferred", "fname", accountPath, "size", new FileInfo(target).Length.ToString(), "per", "100%");
            return 1;
        }

        /// <summary>Lists one account folder: folders first, then files.</summary>
        internal int List(string accountPath)
        {
            string folder = this.Data(accountPath);
            if (!Directory.Exists(folder))
                return Program.Fail(23, "\"" + accountPath + "\" failed: No such file or directory (2)");
            foreach (string dir in Directory.GetDirectories(folder).Where(d => !this.InTrash(d) || this.InTrash(folder)).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                Program.Record("D " + Path.GetFileName(dir), "restype", "D", "fname", Path.GetFileName(dir), "mod_time", Directory.GetLastWriteTime(dir).ToString(TimeFormat, CultureInfo.InvariantCulture));
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                this.FileRecord(file, Path.GetFileName(file));
            return 0;
        }

        private void FileRecord(string file, string name)
        {
            FileInfo info = new FileInfo(file);
            string accountPath = this.AccountPath(file);
            Program.Record("F " + info.Length + " " + info.LastWriteTime.ToString(TimeFormat, CultureInfo.InvariantCulture) + " " + name,
                "restype", "F", "fname", name, "size", info.Length.ToString(), "mod_time", info.LastWriteTime.ToString(TimeFormat, CultureInfo.InvariantCulture), "ver", (this.OlderVersions(accountPath) + 1).ToString());
        }

        /// <summary>Size and file count of one account folder, its subfolders included.</summary>
        internal int FolderSize(string accountPath)
        {
            string folder = this.Data(accountPath);
            if (!Directory.Exists(folder))
                return Program.Fail(23, "\"" + accountPath + "\" failed: No such file or directory (2)");
            string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !this.InTrash(f) || this.InTrash(folder)).ToArray();
            long size = files.Sum(f => new FileInfo(f).Length);
            Program.Record("size=" + size + " files=" + files.Length + " " + accountPath, "op", "foldersize", "fname", accountPath, "size", size.ToString(), "files_count", files.Length.ToString());
            return 0;
        }

        /// <summary>Lists the versions of one file, oldest first; the last is the current one.</summary>
        internal int Versions(string accountPath)
        {
            string current = this.Data(accountPath);
            if (!File.Exists(current))
                return Program.Fail(23, "\"" + accountPath + "\" failed: No such file or directory (2)");
            int older = this.OlderVersions(accountPath);
            for (int v = 1; v <= older; v++)
                this.VersionRecord(Path.Combine(this.VersionFolder(accountPath), v.ToString()), accountPath, v);
            this.VersionRecord(current, accountPath, older + 1);
            return 0;
        }

        private void VersionRecord(string file, string accountPath, int ver)
        {
            FileInfo info = new FileInfo(file);
            string time = info.LastWriteTime.ToString(TimeFormat, CultureInfo.InvariantCulture);
            Program.Record(ver + " " + info.Length + " " + time + " " + accountPath, "ver", ver.ToString(), "size", info.Length.ToString(), "mod_time", time, "fname", accountPath);
        }

        /// <summary>Finds files below the account path whose name matches the key (* and ?).</summary>
        internal int Search(string accountPath, string key, int start, int limit)
        {
            string folder = this.Data(accountPath);
            if (!Directory.Exists(folder))
                return Program.Fail(23, "\"" + accountPath + "\" failed: No such file or directory (2)");
            if (!key.Contains("*") && !key.Contains("?"))
                key = "*" + key + "*";
            Regex pattern = new Regex("^" + Regex.Escape(key).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            IEnumerable<string> found = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => pattern.IsMatch(Path.GetFileName(f)) && (!this.InTrash(f) || this.InTrash(folder))).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Skip(start);
            if (limit > 0)
                found = found.Take(limit);
            int count = 0;
            foreach (string file in found)
            {
                this.FileRecord(file, this.AccountPath(file));
                count++;
            }
            Program.Record("found: " + count, "op", "summary", "count", count.ToString());
            return 0;
        }

        /// <summary>Moves the listed items into the account's trash.</summary>
        internal int Delete(string accountBase, List<string> items)
        {
            int failed = 0;
            foreach (string item in items)
            {
                string accountPath = Program.Normalize(accountBase + "/" + item);
                string source = this.Data(accountPath);
                string trash = this.Data("/.trash" + accountPath);
                Directory.CreateDirectory(Path.GetDirectoryName(trash));
                if (File.Exists(source))
                {
                    if (File.Exists(trash))
                        File.Delete(trash);
                    File.Move(source, trash);
                }
                else if (Directory.Exists(source))
                {
                    if (Directory.Exists(trash))
                        Directory.Delete(trash, true);
                    Directory.Move(source, trash);
                }
                else
                {
                    failed++;
                    Console.Error.WriteLine("\"" + accountPath + "\" failed: No such file or directory (2)");
                    continue;
                }
                Program.Record("deleted " + accountPath, "op", "delete", "status", "deleted", "fname", accountPath);
            }
            return failed > 0 ? 23 : 0;
        }

        internal int EmptyTrash()
        {
            string trash = this.Data("/.trash");
            if (Directory.Exists(trash))
                Directory.Delete(trash, true);
            Program.Record("trash emptied", "op", "emptytrash", "status", "SUCCESS");
            return 0;
        }

        /// <summary>
        /// Used quota counts every stored byte, older versions included; files_count counts
        /// the current files.
        /// </summary>
        internal int Quota(bool fromFile)
        {
            long total = 10737418240L;
            long.TryParse(Environment.GetEnvironmentVariable("IDEVSUTIL_TOTAL_QUOTA"), out long set);
            if (set > 0)
                total = set;
            long used = Directory.GetFiles(this.dataRoot, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length)
                + Directory.GetFiles(this.versionRoot, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            int count = Directory.GetFiles(this.dataRoot, "*", SearchOption.AllDirectories).Count(f => !this.InTrash(f));
            if (fromFile)
                Program.Tree("quota_used=" + used + " files_count=" + count, "quota_used", used + " bytes", "files_count", count.ToString());
            else
                Program.Tree("totalquota=" + total + " usedquota=" + used, "totalquota", total.ToString(), "usedquota", used.ToString());
            return 0;
        }
    }
}
