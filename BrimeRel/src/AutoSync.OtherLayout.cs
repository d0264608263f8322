using System;
using System.Net.Sockets;
using System.Threading;
using BriveDorLib;

namespace BrimeRel
{
    public class AutoSync
    {
        #region "Private Members"
        private IDComponent.Utility.Util objUtil;
        private string IBCOMMON = string.Empty, APPPATH = string.Empty, EXEPATH = string.Empty;
        private string GUID = string.Empty, APPLICATIONID = string.Empty;
        #endregion "Private Members"

        #region "Constructor"
        /// <summary>
        /// Constructor for AutoSync
        /// </summary>
        /// <param name="sAppPath"></param>
        /// <param name="sExePath"></param>
        public AutoSync(string sAppPath, string sExePath)
        {
            APPPATH = sAppPath;
            EXEPATH = sExePath;
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            APPLICATIONID =IDComponent.AppResource.ResourceDictionary.Resources.GetResource("Id");
            objUtil = new IDComponent.Utility.Util(this.APPPATH, this.EXEPATH);
        }
        #endregion "Constructor"

        #region "Auto Cleanup Process"
        /// <summary>
        /// Method to clean up continuous backup archives
        /// daily once
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool StartAutoCleanup(string guid)
        {
            IDComponent.Utility.AutoSync.ArchiveCleanup objACleanup = null;
            try
            {
                objACleanup = new IDComponent.Utility.AutoSync.ArchiveCleanup(APPPATH, EXEPATH,APPLICATIONID);
                // The first cleanup runs 20 seconds after start, and later runs every 24 hours
                // (86,400,000 ms). The loop has no exit, so this method returns only through the
                // catch, with false, once a cleanup call throws.
                int key = 20 * 1000;
                while (true)
                {
                    //wait for specified time
                    System.Threading.Thread.Sleep(key);
                    //clean up of continous backup archives scheduled config
                    objACleanup.AutoArchiveCleanup(guid);
                    //re-check afetr 24 hours
                    key = 1 * 24 * 60 * 60 * 1000;
                }
            }
            catch (Exception ex)
            {
                //write any errors to log
                objUtil.Write_Trace("Error in StartAutoCleanup + " + ex.Message.ToString());                
                return false;
            }
            return true;
        }
        #endregion "Auto Cleanup Process"
    }
}
