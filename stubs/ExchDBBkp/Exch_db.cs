// Stands in for the Exchange database backup library (ExchDBBkp.Exch_db): there is no Exchange
// server here, so the backup copies the database file(s) named in the backup file into the temp location;
// a database given by name ("SG\DB" or "DB") is the store of that name on the stand-in Exchange host.
using System.IO;
using System.Linq;

namespace ExchDBBkp
{
    public partial class Exch_db
    {
        /// <summary>
        /// exchBackupFile lists one database file path or database name per line (or is itself the
        /// database file); each is copied into tempLocation under its own name. A database that is
        /// neither a file nor on the host throws.
        /// </summary>
        public void ExchangeDatabaseBackup(string exchBackupFile, string tempLocation)
        {
            tempLocation = Local(tempLocation);
            Directory.CreateDirectory(tempLocation);
            string[] arrDbFiles = exchBackupFile.EndsWith(".edb") ? new[] { exchBackupFile } : File.ReadAllLines(Local(exchBackupFile));
            foreach (string sDb in arrDbFiles.Select(d => d.Trim()).Where(d => d.Length > 0))
            {
                string sFile = File.Exists(sDb) ? sDb : Directory.GetFiles(HostDir(), sDb.Split('\\', '/').Last() + ".edb", SearchOption.AllDirectories).FirstOrDefault();
                if (sFile == null)
                    throw new FileNotFoundException("Database not on the server: " + sDb);
                File.Copy(sFile, Path.Combine(tempLocation, Path.GetFileName(sFile)), true);
            }
        }
    }
}
