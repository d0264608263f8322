// Stands in for the Exchange database backup library (ExchDBBkp.Exch_db): there is no Exchange
// server here, so the backup copies the database file(s) named in the backup file into the temp location.
using System.IO;

namespace ExchDBBkp
{
    public partial class Exch_db
    {
        /// <summary>
        /// exchBackupFile lists one database file path per line (or is itself the database file);
        /// each is copied into tempLocation under its own name.
        /// </summary>
        public void ExchangeDatabaseBackup(string exchBackupFile, string tempLocation)
        {
            Directory.CreateDirectory(tempLocation);
            string[] arrDbFiles = exchBackupFile.EndsWith(".edb") ? new[] { exchBackupFile } : File.ReadAllLines(exchBackupFile);
            foreach (string sDb in arrDbFiles)
            {
                if (sDb.Trim().Length > 0)
                    File.Copy(sDb.Trim(), Path.Combine(tempLocation, Path.GetFileName(sDb.Trim())), true);
            }
        }
    }
}
