using System;
using System.Collections.Generic;
using System.Text;

namespace IDComponent.Utility
{
    public partial class Util
    {
        /// <summary>
        /// Saves a SQL backup set as the service's SQL job saves it (AdvMonitor.SaveSQLServerBackupSet):
        /// the set listed as SQL, then its settings and databases in IBCOMMON\&lt;user&gt;\&lt;file&gt;_bkpdata.txt.
        /// backupType is the job's "inc" or "diff".
        /// </summary>
        public bool WriteSQLBackupsetContent(string userName, string setName, string server, string user, string password, string localPath, string backupType, bool selectAll, List<string> databases)
        {
            if (!WriteBackupSetXML(setName, userName, BackupSetType.SQL))
                return false;
            string content = string.Join("\r\n", "Server=" + server, "Username=" + user, "Password=" + EncryptPwd(password), "LocalPath=" + localPath,
                "BackupType=" + backupType, "SelectAll=" + selectAll.ToString().ToLower(), string.Join(Environment.NewLine, databases));
            return WriteFile(UserFolder(userName), GetBackupsetFilename(setName, userName) + "_bkpdata.txt", content, Encoding.Unicode);
        }
    }
}
