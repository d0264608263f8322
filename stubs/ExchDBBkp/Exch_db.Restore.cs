// Stands in for the Exchange database restore of ExchDBBkp.Exch_db: the databases named in the
// restore list are copied from the backup folder back over the stores of the stand-in Exchange host
// (the folder named by EXCHANGE_HOST_DIR, laid out as stubs/ExchangeCom describes).
using System;
using System.IO;
using System.Linq;

namespace ExchDBBkp
{
    public partial class Exch_db
    {
        /// <summary>
        /// restoreListFile holds the database names ('\b'-separated, "SG\DB" or "DB"); each
        /// "DB.edb" of backupPath replaces the host's store of that name, or with isRedirect becomes
        /// the recovery database recoveryDbName (in movePath when given, else beside the store).
        /// A database missing from the backup or the host throws.
        /// </summary>
        public void ExchangeRestore(string backupPath, string restoreListFile, string recoveryDbName, string recoverDName, string movePath, bool isRedirect)
        {
            string sHost = HostDir();
            backupPath = Local(backupPath);
            foreach (string sEntry in File.ReadAllText(Local(restoreListFile)).Split(new[] { '\b', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sDb = sEntry.Trim().Split('\\', '/').Last();
                string sBackup = Path.Combine(backupPath.TrimEnd('\\'), sDb + ".edb");
                string sStore = Directory.GetFiles(sHost, sDb + ".edb", SearchOption.AllDirectories).FirstOrDefault();
                if (!File.Exists(sBackup) || sStore == null)
                    throw new FileNotFoundException("Database not in the backup or on the server: " + sDb);
                string sTarget = isRedirect ? Path.Combine(string.IsNullOrEmpty(movePath) ? Path.GetDirectoryName(sStore) : Local(movePath), recoveryDbName + ".edb") : sStore;
                File.Copy(sBackup, sTarget, true);
            }
        }

        /// <summary>The stand-in Exchange host's folder.</summary>
        private static string HostDir()
        {
            string sHost = Environment.GetEnvironmentVariable("EXCHANGE_HOST_DIR");
            return string.IsNullOrEmpty(sHost) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExchangeHost") : sHost;
        }

        /// <summary>The callers build Windows paths; elsewhere they become this platform's.</summary>
        private static string Local(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', '/');
        }
    }
}
