using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

namespace IDComponent.BackupRestore
{
    /// <summary>
    /// The file-list and ACL database of the system backup (one per path: the main database, its _NTFS and _FAT
    /// companions). One record a line, tab separated: type (D/F), original path (drive letter form), snapshot
    /// path, flag, exists (1/0), size, last write (UTC ticks), ACL (SDDL). Inside a transaction changes are kept
    /// in memory until CommitAll writes them; DisposeItems drops what was not committed.
    /// </summary>
    public partial class SystemBackupACL
    {
        private static readonly Dictionary<string, SystemBackupACL> instances = new Dictionary<string, SystemBackupACL>(StringComparer.OrdinalIgnoreCase);

        private readonly string dbPath;
        private readonly string embDataPath;
        private readonly Dictionary<string, string[]> records = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private bool transactionOpen;

        private SystemBackupACL(string dbPath, string embDataPath)
        {
            this.dbPath = dbPath;
            this.embDataPath = embDataPath;
            if (File.Exists(dbPath))
            {
                foreach (string line in File.ReadAllLines(dbPath))
                {
                    string[] fields = line.Split('\t');
                    if (fields.Length == 8)
                    {
                        records[fields[1]] = fields;
                    }
                }
            }
        }

        /// <summary>The open database for the path; the same instance until DisposeItems.</summary>
        public static SystemBackupACL GetInstance(string dbPath, string embDataPath)
        {
            lock (instances)
            {
                SystemBackupACL instance;
                if (!instances.TryGetValue(dbPath, out instance))
                {
                    instance = new SystemBackupACL(dbPath, embDataPath);
                    instances[dbPath] = instance;
                }

                return instance;
            }
        }

        /// <summary>Holds further changes in memory until CommitAll; outside a transaction each change is written at once.</summary>
        public void BeginTransaction()
        {
            transactionOpen = true;
        }

        public void CommitAll()
        {
            transactionOpen = false;
            Write();
        }

        private void Changed()
        {
            if (!transactionOpen)
            {
                Write();
            }
        }

        private void Write()
        {
            string folder = Path.GetDirectoryName(dbPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            File.WriteAllLines(dbPath, records.Values.OrderBy(r => r[1], StringComparer.OrdinalIgnoreCase).Select(r => string.Join("\t", r)));
        }

        /// <summary>Closes the database; safe to call more than once.</summary>
        public void DisposeItems()
        {
            lock (instances)
            {
                SystemBackupACL instance;
                if (instances.TryGetValue(dbPath, out instance) && instance == this)
                {
                    instances.Remove(dbPath);
                }
            }
        }

        /// <summary>Clears the flag of every record, so that an update can tell the entries it sees again.</summary>
        public void SetInitialFlagsForUpdate()
        {
            foreach (string[] record in records.Values)
            {
                record[3] = "0";
            }

            Changed();
        }

        public void AddAcl_directory(string snapshotPath, string originalPath, int flag)
        {
            bool exists = Directory.Exists(snapshotPath);
            AddRecord("D", originalPath, snapshotPath, flag, exists, 0,
                exists ? Directory.GetLastWriteTimeUtc(snapshotPath) : DateTime.MinValue, ReadSddl(snapshotPath, true));
        }

        public void AddAcl_forfile(string snapshotPath, string originalPath, int flag)
        {
            FileInfo info = new FileInfo(snapshotPath);
            bool exists = info.Exists;
            AddRecord("F", originalPath, snapshotPath, flag, exists, exists ? info.Length : 0,
                exists ? info.LastWriteTimeUtc : DateTime.MinValue, ReadSddl(snapshotPath, false));
        }

        /// <summary>Records a path that the change journal reported changed, as it is now on the live volume.</summary>
        public void InsertRecordForNTFSInc_BitMap(string originalPath)
        {
            if (Directory.Exists(originalPath))
            {
                AddAcl_directory(originalPath, originalPath, 1);
            }
            else
            {
                AddAcl_forfile(originalPath, originalPath, 1);
            }
        }

        /// <summary>Adds or replaces one record (used by the volume readers, which read the ACL themselves).</summary>
        public void AddRecord(string type, string originalPath, string snapshotPath, int flag, bool exists, long size, DateTime lastWriteUtc, string sddl)
        {
            records[originalPath] = new[]
            {
                type, originalPath, snapshotPath, flag.ToString(), exists ? "1" : "0", size.ToString(),
                lastWriteUtc.Ticks.ToString(), sddl ?? string.Empty
            };
            Changed();
        }

        /// <summary>True when a record with this size and last write time is held already.</summary>
        public bool IsUnchanged(string originalPath, long size, DateTime lastWriteUtc)
        {
            string[] record;
            return records.TryGetValue(originalPath, out record) && record[4] == "1"
                && record[5] == size.ToString() && record[6] == lastWriteUtc.Ticks.ToString();
        }

        /// <summary>Marks as gone the records under the drive prefix that are not in the given set.</summary>
        public void MarkMissing(string drivePrefix, ICollection<string> present)
        {
            foreach (string[] record in records.Values)
            {
                if (record[1].StartsWith(drivePrefix, StringComparison.OrdinalIgnoreCase) && !present.Contains(record[1]))
                {
                    record[4] = "0";
                }
            }

            Changed();
        }

        /// <summary>
        /// Refreshes the exists flag of each record of the listed drives from the drive's mapped path
        /// (letter -> snapshot root) and writes the database.
        /// </summary>
        public void GetFileExistOrNotInfoFromDatabase(string databasePath, Dictionary<string, string> driveList)
        {
            foreach (string[] record in records.Values)
            {
                foreach (KeyValuePair<string, string> drive in driveList)
                {
                    string prefix = drive.Key + @":\";
                    if (record[1].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        string mapped = drive.Value.TrimEnd('\\') + @"\" + record[1].Substring(prefix.Length);
                        record[4] = (record[0] == "D" ? Directory.Exists(mapped) : File.Exists(mapped)) ? "1" : "0";
                    }
                }
            }

            Changed();
        }

        public static bool IsDirectoryjunction(string path)
        {
            try
            {
                return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string ReadSddl(string path, bool directory)
        {
            try
            {
                FileSystemSecurity security = directory ? (FileSystemSecurity)Directory.GetAccessControl(path) : File.GetAccessControl(path);
                return security.GetSecurityDescriptorSddlForm(AccessControlSections.Access | AccessControlSections.Owner);
            }
            catch (Exception)
            {
                // no ACL on this file system or no access: the record keeps an empty ACL
                return string.Empty;
            }
        }
    }
}
