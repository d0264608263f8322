// Stands in for the Oracle database library (OracleLib.oraclass): there is no Oracle server here.
// The Oracle home is the folder ORACLE_HOME names; in it "version" holds the release (11gR2, 12c,
// 18c), "users" holds "user:password" lines that may sign in, and "database" one line
// "name|dbid|size|logmode|archivedest". A backup set folder holds backup.info, one line
// "name|dbid|logmode|date|time|size" for the database it was taken of. A database's data files live in <home>\oradata\<name>;
// recovery copies them back from the backup set folder and logs to IBCOMMON\IBOracle\LOGS\restore_log.txt.
using System;
using System.IO;
using System.Linq;

namespace OracleLib
{
    public class oraclass
    {
        public enum OracleVersion
        {
            ORCL_NOTINSTALLED,
            ORCL_11gR2,
            ORCL_12c,
            ORCL_18C,
            ORCL_UNKNOWN
        }

        public string GetOraclehomepath()
        {
            string home = Environment.GetEnvironmentVariable("ORACLE_HOME");
            return string.IsNullOrEmpty(home) || !Directory.Exists(home) ? string.Empty : home;
        }

        public OracleVersion GetOracleVersion()
        {
            string file = HomeFile("version");
            if (file == null || !File.Exists(file))
                return OracleVersion.ORCL_NOTINSTALLED;
            switch (File.ReadAllText(file).Trim().ToLowerInvariant())
            {
                case "11gr2": return OracleVersion.ORCL_11gR2;
                case "12c": return OracleVersion.ORCL_12c;
                case "18c": return OracleVersion.ORCL_18C;
                default: return OracleVersion.ORCL_UNKNOWN;
            }
        }

        /// <summary>Signs in as Oracle would; a refused login leaves the ORA- text in strError.</summary>
        public bool GetOracleConnection(string user, string password, string host, ref string strError)
        {
            string file = HomeFile("users");
            if (file == null || !File.Exists(file))
            {
                strError = "ORA-12541: TNS:no listener\n\r\n";
                return false;
            }
            // host is never used, so every host accepts the same sign-ins, and only the users file
            // decides; a real Oracle client reaches a listener on that host.
            bool known = File.ReadAllLines(file).Any(l => l.Equals(user + ":" + password, StringComparison.Ordinal)
                || l.Equals(user.ToUpperInvariant() + ":" + password, StringComparison.Ordinal));
            if (!known)
            {
                strError = "ORA-01017: invalid username/password; logon denied\n\r\n";
                return false;
            }
            strError = string.Empty;
            return true;
        }

        public void DatabaseStatus(string user, string password, string host, ref string databaseName, ref string dbId, ref string size,
            ref string logMode, ref string logArchiveDest, ref string errorMsg)
        {
            if (!GetOracleConnection(user, password, host, ref errorMsg))
                return;
            // Every value comes from the one-line database file rather than from a running
            // instance.
            string[] parts = File.ReadAllText(HomeFile("database")).Trim().Split('|');
            databaseName = parts[0];
            dbId = parts[1];
            size = parts[2];
            logMode = parts[3];
            logArchiveDest = parts.Length > 4 ? parts[4] : string.Empty;
        }

        /// <summary>The backup set must be one of the database this Oracle home runs.</summary>
        public bool ValidateDBName(string user, string password, string host, string backupFolder, ref string error)
        {
            if (!GetOracleConnection(user, password, host, ref error))
                return false;
            string[] set = BackupInfo(backupFolder);
            string current = File.ReadAllText(HomeFile("database")).Trim().Split('|')[0];
            if (set == null || !set[0].Equals(current, StringComparison.OrdinalIgnoreCase))
            {
                error = "The backup set is not a backup of database " + current + ".";
                return false;
            }
            return true;
        }

        public void OracleRestoreDetails(string user, string password, string host, string backupFolder, ref string name, ref string dbId,
            ref string logMode, ref string backupDate, ref string backupTime, ref string size, ref string error)
        {
            string[] set = BackupInfo(backupFolder);
            if (set == null || set.Length < 6)
            {
                error = "backup.info not found in " + backupFolder;
                return;
            }
            name = set[0];
            dbId = set[1];
            logMode = set[2];
            backupDate = set[3];
            backupTime = set[4];
            size = set[5];
        }

        public void Database_Complete_Recovery(string appPath, string user, string password, string name, string backupFolder, ref string error)
        {
            Recover(appPath, user, password, name, backupFolder, "complete", ref error);
        }

        public void Database_InComplete_Recovery(string appPath, string user, string password, string name, string backupFolder,
            string backupDate, string backupTime, bool retry, ref string error)
        {
            // backupDate, backupTime and retry only change the text of the log line: the same
            // files are copied as in complete recovery, with none of the point-in-time recovery
            // that Oracle's incomplete recovery performs.
            Recover(appPath, user, password, name, backupFolder, "until " + backupDate + " " + backupTime, ref error);
        }

        private void Recover(string appPath, string user, string password, string name, string backupFolder, string kind, ref string error)
        {
            if (!GetOracleConnection(user, password, string.Empty, ref error))
                return;
            string source = Fix(backupFolder);
            if (!Directory.Exists(source))
            {
                error = "RMAN-06026: some targets not found - aborting restore";
                return;
            }
            // Only the files directly in the backup set folder are copied into oradata, and
            // subfolders are skipped; no control file is restored and no redo log is applied, as
            // RMAN would do.
            string target = Path.Combine(GetOraclehomepath(), "oradata", name);
            Directory.CreateDirectory(target);
            int copied = 0;
            foreach (string f in Directory.GetFiles(source))
            {
                File.Copy(f, Path.Combine(target, Path.GetFileName(f)), true);
                copied++;
            }
            string logs = Path.Combine(Fix(appPath), "IBCOMMON", "IBOracle", "LOGS");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "restore_log.txt"), string.Format("Recovery ({0}) of {1}: {2} file(s) restored\r\nRecovery Manager complete.\r\n", kind, name, copied));
        }

        private static string[] BackupInfo(string backupFolder)
        {
            string file = Path.Combine(Fix(backupFolder), "backup.info");
            return File.Exists(file) ? File.ReadAllText(file).Trim().Split('|') : null;
        }

        private string HomeFile(string name)
        {
            string home = GetOraclehomepath();
            return home.Length == 0 ? null : Path.Combine(home, name);
        }

        private static string Fix(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
        }
    }
}
