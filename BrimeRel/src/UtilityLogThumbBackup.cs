/*
 * Provides two blocking polling loops, one for log uploads and one for thumbnail uploads; each
 * runs on the caller's thread and creates no thread itself. Each builds a UtilityBackup from
 * APPPATH and EXEPATH, then every 10 seconds calls its upload method with the application id read
 * from resources. An exception leaves the loop for good: it is traced and the method returns, with
 * no restart.
 */
using System;
using IDComponent;

namespace BrimeRel
{
    public class UtilityLogThumbBackup
    {
        string strLocalPath;
        IDComponent.Utility.Util objUtil;
        string IBCOMMON = string.Empty;
        string APPPATH = string.Empty;
        string EXEPATH = string.Empty;
        string APPLICATIONID = string.Empty;
        public UtilityLogThumbBackup(string sAppPath, string sExePath)
        {
            APPPATH = sAppPath;
            EXEPATH = sExePath;
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.IBCOMMON);
            APPLICATIONID = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.Id);
            objUtil = new IDComponent.Utility.Util(APPPATH, EXEPATH);
        }

        /// <summary>
        /// StartUtilityBackup.
        /// </summary>
        public void StartUtilityBackup(string sGuid)
        {
            // The try wraps the whole loop, so the method returns only after an exception, which
            // ends the polling.
            try
            {
                IDComponent.Utility.UtilityBackup.UtilityBackup objUtilityBackup = new IDComponent.Utility.UtilityBackup.UtilityBackup(APPPATH, EXEPATH);
               
                while (true)
                {
                    // Uploads happen only when the id equals "brimerel", case-insensitively; any
                    // other id keeps looping idle every 10 seconds.
                    if (sGuid.ToLowerInvariant() == "brimerel")
                    {
                        // Argument order differs between the two uploads: here "Service" comes
                        // before APPLICATIONID, while in AutoThumbNailUpload it comes after.
                        objUtilityBackup.AutoLogUpload(APPPATH, EXEPATH, "Service", APPLICATIONID);
                    }                 
                    System.Threading.Thread.Sleep(10000);//Thread sleep 10 sec.
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartUtilityBackup. Reason: " + ex.ToString());
            }
        }


        /// <summary>
        /// StartThumbBackup
        /// </summary>
        /// <param name="sGuid"></param>
        public void StartThumbBackup(string sGuid)
        {
            // This local Util shadows the field of the same name and is built from the same paths.
            IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(APPPATH, EXEPATH);
            try
            {
                IDComponent.Utility.UtilityBackup.UtilityBackup objUtilityBackup = new IDComponent.Utility.UtilityBackup.UtilityBackup(APPPATH, EXEPATH);
                
                while (true)
                {
                    // A null sGuid throws here, which ends the loop through the catch below.
                    if (sGuid.ToLowerInvariant() == "brimerel")
                    {
                        objUtilityBackup.AutoThumbNailUpload(APPPATH, EXEPATH, APPLICATIONID, "Service");
                    }                    
                    System.Threading.Thread.Sleep(10000);//Thread sleep 10 sec.
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartThumbBackup. Reason: " + ex.ToString());
            }
        }


    }
}
