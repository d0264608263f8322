using System;
using System.Collections.Generic;
using System.Threading;
using IDComponent.LDB;

namespace BrimeRel
{
    /// <summary>
    /// Merges the local file index (LDB) of an account when its server INI asks for it
    /// (LDBMERGE=1): the index is copied aside and a rebuild left unfinished is removed.
    /// </summary>
    public class MonitorLDB
    {
        private readonly string APPPATH, EXEPATH;
        private readonly IDComponent.Utility.Util objUtil;

        public MonitorLDB(string sAppPath, string sExePath)
        {
            APPPATH = sAppPath;
            EXEPATH = sExePath;
            objUtil = new IDComponent.Utility.Util(sAppPath, sExePath);
        }

        /// <summary>Checks every minute for the life of the process.</summary>
        public void MonitorForLDBMerge(string sGuid)
        {
            while (true)
            {
                Thread.Sleep(60000);
                MergeRequested();
            }
        }

        internal void MergeRequested()
        {
            foreach (KeyValuePair<string, string> user in objUtil.GetLoggedInProfileUsers())
            {
                try
                {
                    string sMerge = string.Empty;
                    objUtil.ReadUserServerProfile(user.Value, "LDBMERGE", ref sMerge);
                    if (sMerge != "1")
                        continue;
                    EVSLDBOPerations objLDB = EVSLDBOPerations.GetLDBObject(APPPATH, EXEPATH, user.Key);
                    objLDB.DB_BackupMerge(user.Value);
                    objLDB.DB_CleanupDB(user.Value);
                    objUtil.WriteUserServerProfile("LDBMERGE", "0", user.Value);
                    objUtil.Write_Trace("LDB merge done for " + user.Value);
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error in MonitorLDB for " + user.Value + ": " + ex.Message);
                }
            }
        }
    }
}
