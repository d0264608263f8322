/*
 * Runs archive cleanup for one guid on a fixed schedule: the first pass comes 20 seconds after the
 * call, then one pass a day, and the calling thread stays blocked the whole time.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using IDComponent.Utility.AutoSync;

namespace BrimeRel
{
  public class AutoSync
  {
    IDComponent.Utility.Util objUtil;
    string IBCOMMON = string.Empty;
    string APPPATH = string.Empty;
    string EXEPATH = string.Empty;
    string GUID = string.Empty;
    string APPLICATIONID = string.Empty;

    /// <summary>
    /// Reads the IBCOMMON and Id resources at construction; the Id value is passed to the
    /// ArchiveCleanup instance.
    /// </summary>
    public AutoSync(string sAppPath, string sExePath)
    {
      APPPATH = sAppPath;
      EXEPATH = sExePath;
      IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
      APPLICATIONID = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("Id");
      objUtil = new IDComponent.Utility.Util(APPPATH, EXEPATH);
    }

    /// <summary>
    /// Never returns true: the loop ends only through an exception, which is traced and yields
    /// false.
    /// </summary>
    public bool StartAutoCleanup(string guid)
    {

      ArchiveCleanup objArchiveCleanup;
      try
      {
        objArchiveCleanup = new ArchiveCleanup(APPPATH, EXEPATH, APPLICATIONID);

        int SleepTimeInmsec = 20000;

        while (true)
        {
          // Sleep to Let backup start
          Thread.Sleep(SleepTimeInmsec);
          objArchiveCleanup.AutoArchiveCleanup(guid);
          // 86400 seconds times 1000 gives 86,400,000 ms, so every pass after the first waits 24
          // hours.
          SleepTimeInmsec = 86400 * 1000;
        }
      }
      catch (Exception ex)
      {
        objUtil.Write_Trace("Error in StartAutoCleanup + " + ex.Message);
        return false;
      }
    }


  }
}
