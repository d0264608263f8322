using System;
using System.Linq;
using IDComponent.BackupRestore;
using IDComponent.LDB;

namespace IDComponent.Utility.RSyncLDB
{
    /// <summary>
    /// Rebuilds the local index (LDB) of rsync accounts on request. The accounts to rebuild are
    /// listed in RecalculateListing ("a&lt;&lt;b"); each one's state is ReCalculate_&lt;user&gt; =
    /// "status&lt;&lt;MM/dd/yyyy[&lt;&lt;error]": 0 to do, 1 done (index valid), 2 failed.
    /// </summary>
    public class UtilLDB
    {
        private readonly string sAppPath;
        private readonly string sExePath;
        private readonly Util objUtil;

        public UtilLDB(string sAppPath, string sExePath)
        {
            this.sAppPath = sAppPath ?? string.Empty;
            this.sExePath = sExePath ?? string.Empty;
            this.objUtil = new Util(this.sAppPath, this.sExePath);
        }

        private string CommonFolder => this.sAppPath.TrimEnd('\\', '/') + "\\IBCOMMON\\";

        /// <summary>
        /// Reads the rebuild state of the user's index: its status and the engine error number
        /// of a failed rebuild (0 otherwise).
        /// </summary>
        public void GetDBStatusAndDate(string sUsername, Util objUtil, ref string sStatus, ref int nErrorNumber)
        {
            string sValue = string.Empty;
            (objUtil ?? this.objUtil).ReadUserProfile(this.CommonFolder, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "ReCalculate_" + sUsername, ref sValue);
            string[] parts = sValue.Split(new[] { "<<" }, StringSplitOptions.None);
            sStatus = parts[0].Trim();
            nErrorNumber = parts.Length > 2 && int.TryParse(parts[2], out int n) ? n : 0;
        }

        /// <summary>
        /// Rebuilds the index of every listed account whose status is 0; only the service
        /// instance ("brimerel") does it.
        /// </summary>
        public void AutoRsyncLDBRestore(string sGuid)
        {
            if (!string.Equals(sGuid, "brimerel", StringComparison.OrdinalIgnoreCase))
                return;
            string sList = string.Empty;
            this.objUtil.ReadUserProfile(this.CommonFolder, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "RecalculateListing", ref sList);
            foreach (string sUser in sList.Split(new[] { "<<" }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()))
            {
                string sStatus = string.Empty;
                int nError = 0;
                this.GetDBStatusAndDate(sUser, this.objUtil, ref sStatus, ref nError);
                if (sStatus != "0")
                    continue;
                EVSLDBOPerations objLdb = EVSLDBOPerations.GetLDBObject(this.sAppPath, this.sExePath, sUser);
                objLdb.DB_InitializeDB(this.sAppPath, sUser, DBOpType.Open_ReindexDB);
                EVSAPIParameters p = EngineJob.Params(this.sAppPath, sUser, "RsyncLDB", new GlobalType.OperationTypes { reindex = true }, "/", string.Empty, string.Empty);
                bool bDone = EngineJob.Run(this.sAppPath, this.sExePath, p).Aggregate(false, (done, record) => objLdb.DB_RecreateDatabase(record) || done);
                if (!bDone)
                    objLdb.DB_CleanupDB(sUser);
                string sDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                this.objUtil.WriteUserProfile(this.CommonFolder, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "ReCalculate_" + sUser, bDone ? "1<<" + sDate : "2<<" + sDate + "<<" + p.objGlobal.nExitCode);
            }
        }
    }
}
