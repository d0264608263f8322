using System;
using System.IO;
using System.Linq;
using IDComponent.BackupRestore;
using IDComponent.LDB;
using IDComponent.Utility;

namespace IDComponent.Deduplication.DBReplication
{
    /// <summary>
    /// Keeps the local index (LDB) of each account signed in on this computer in step with
    /// what the account holds, by rebuilding it from an engine listing of the account.
    /// </summary>
    public class DbReplicationManager
    {
        public static DbReplicationManager ManagerObj { get; } = new DbReplicationManager();

        private readonly object operationLock = new object();

        /// <summary>Product data folder; empty means Util.GetAppDataPath().</summary>
        public string AppPath { get; set; }
        /// <summary>Folder of the programs (and of the engine); empty means this process's folder.</summary>
        public string ExePath { get; set; }

        /// <summary>
        /// Runs one operation; a second caller waits for the running one to end.
        /// </summary>
        public void PerformOperation(ServerDbOperations operation)
        {
            string sAppPath = string.IsNullOrEmpty(this.AppPath) ? Util.GetAppDataPath() : this.AppPath;
            string sExePath = string.IsNullOrEmpty(this.ExePath) ? AppDomain.CurrentDomain.BaseDirectory : this.ExePath;
            lock (this.operationLock)
            {
                foreach (string sUser in EngineJob.Users(sAppPath))
                {
                    EVSLDBOPerations objLdb = EVSLDBOPerations.GetLDBObject(sAppPath, sExePath, sUser);
                    string sIndex = Util.FixPath(sAppPath.TrimEnd('\\', '/') + "\\" + sUser + "\\LDBNEW\\" + sUser + ".ldb");
                    if (operation == ServerDbOperations.CheckSync && File.Exists(sIndex))
                        continue;
                    EVSAPIParameters p = EngineJob.Params(sAppPath, sUser, "DBReplication", new GlobalType.OperationTypes { reindex = true }, "/", string.Empty, string.Empty);
                    objLdb.DB_InitializeDB(sAppPath, sUser, DBOpType.Open_ReindexDB);
                    bool bComplete = EngineJob.Run(sAppPath, sExePath, p).Aggregate(false, (done, record) => objLdb.DB_RecreateDatabase(record) || done);
                    if (!bComplete)
                        objLdb.DB_CleanupDB(sUser);
                    new Util(sAppPath, sExePath).Write_Trace("DbReplicationManager " + operation + " for " + sUser + (bComplete ? ": index rebuilt" : ": failed, index kept"));
                }
            }
        }
    }
}
