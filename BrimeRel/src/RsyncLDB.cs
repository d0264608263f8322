/*
 * Runs a long-lived background loop for one id. StartRsyncLDB starts a thread that first calls
 * ResetLDBCreation once, which reads the "RecalculateListing" profile entry under APPPATH +
 * IBCOMMON, splits it into account names and, for each account whose status is "2", rewrites that
 * account's ReCalculate_ entry and clears ReCalculateCurrentUser. The thread then calls
 * AutoRsyncLDBRestore with the stored GUID every 10 seconds with no end. Failures go to
 * Write_Trace instead of reaching the caller.
 */
using System;
using Microsoft.Win32;
using IDComponent;
namespace BrimeRel
{
    public class RsyncLDB
    {
        IDComponent.Utility.Util objUtil;
        string IBCOMMON = string.Empty;
        string APPPATH = string.Empty;
        string EXEPATH = string.Empty;
        string GUID = string.Empty;
        /// <summary>
        /// The profile folder used below is APPPATH, then the IBCOMMON resource text, then a
        /// backslash, so APPPATH needs its own trailing separator for the parts to join as a path.
        /// </summary>
        public RsyncLDB(string sGuid, string sAppPath, string sExePath)
        {
            APPPATH = sAppPath;
            EXEPATH = sExePath;
            GUID = sGuid;
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.IBCOMMON);
            objUtil = new IDComponent.Utility.Util(APPPATH, EXEPATH);
        }


        /// <summary>
        /// StartRsyncLDB.
        /// </summary>
        public void StartRsyncLDB()
        {
            try
            {
                System.Threading.Thread tRsyncLDB = new System.Threading.Thread(() =>
                {
                    MonitorLDBRecreation();
                });
                // A background thread does not keep the process alive, so the endless loop stops
                // when the process's foreground threads finish.
                tRsyncLDB.IsBackground = true;
                tRsyncLDB.Start();

            }
            catch (System.Exception ex)
            {
                // Only thread creation and start can fail here; errors inside the loop are caught
                // in MonitorLDBRecreation.
                objUtil.Write_Trace("ERROR StartRsyncLDB:" + ex.ToString());
            }
        }

        /// <summary>
        /// MonitorLDBRecreation.
        /// </summary>
        private void MonitorLDBRecreation()
        {
            IDComponent.Utility.RSyncLDB.UtilLDB obj = new IDComponent.Utility.RSyncLDB.UtilLDB(APPPATH, EXEPATH);
            // Runs once, on the new thread, before the first restore attempt.
            ResetLDBCreation(obj);
            // No exit condition; an exception from AutoRsyncLDBRestore is traced and the loop
            // continues.
            while (true)
            {
                System.Threading.Thread.Sleep(10000);
                try
                {
                    obj.AutoRsyncLDBRestore(GUID);
                }
                catch (System.Exception ex)
                {
                    objUtil.Write_Trace("ERROR MonitorLDBRecreation:" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// ResetLDBCreation.
        /// </summary>
        private void ResetLDBCreation(IDComponent.Utility.RSyncLDB.UtilLDB objUtilLDB)
        {
            try
            {
                string serverList = string.Empty;
                string[] acctName = null;
                string USERLDBINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.IBWINIDRIVEINI);
                string USERLDBININAME = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.ELMERAIDRIVE);

                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", USERLDBINI, USERLDBININAME, "RecalculateListing", ref serverList);
                // Nulls are stripped and whitespace trimmed, then "<<" splits the list with empty
                // pieces dropped: "u1<<u2<<" gives two names, and an empty entry gives none, so
                // the loop is skipped.
                serverList = IDComponent.Utility.Util.StripNull(serverList, false).Trim();
                acctName = serverList.Split(new string[] { "<<" }, StringSplitOptions.RemoveEmptyEntries);

                if (acctName.Length != 0)
                {
                    foreach (string username in acctName)
                    {
                        string ldbCalultateStatus = string.Empty;
                        int errorNumber = 0;

                        objUtilLDB.GetDBStatusAndDate(username, objUtil, ref ldbCalultateStatus, ref errorNumber);

                        // Only status "2" triggers the rewrite; any other status leaves that
                        // account's entries as they are.
                        if (ldbCalultateStatus.Equals("2"))
                        {
                            // The value is "0<<" plus today's date as MM/dd/yyyy, where "/"
                            // becomes the current culture's date separator.
                            objUtil.WriteUserProfile(APPPATH + IBCOMMON + "\\", USERLDBINI, USERLDBININAME, "ReCalculate_" + username, "0" + "<<" + System.DateTime.Now.ToString("MM/dd/yyyy"));
                            // This entry is cleared again for each matching account, with the same
                            // result each time.
                            objUtil.WriteUserProfile(APPPATH + IBCOMMON + "\\", USERLDBINI, USERLDBININAME, "ReCalculateCurrentUser", string.Empty);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                objUtil.Write_Trace("ERROR ResetLDBCreation:" + ex.ToString());
            }
        }
    }


}
