using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BrimeRel
{
    /// <summary>
    /// Open-file backup support: a backup asks for it by writing "1" and then the paths it will
    /// read (one a line) into the launch-status file; the service makes the snapshots and answers
    /// "2" followed by "path#snapshotPath" lines, or "0" when it failed.
    /// </summary>
    public class OpenFile
    {
        private readonly string strLocalPath, IBCOMMON, OPEN_FILE_STATUS_LAUNCH_FILE;
        private readonly IDComponent.Utility.Util objUtil;

        public OpenFile(string localPath, string sAppPath)
        {
            strLocalPath = localPath;
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.IBCOMMON);
            OPEN_FILE_STATUS_LAUNCH_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.OpenFileLaunchStatus);
            objUtil = new IDComponent.Utility.Util(localPath, sAppPath);
        }

        /// <summary>Polls the launch-status file every 2 seconds on its own thread.</summary>
        public void StartVSS()
        {
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(2000);
                    ServeRequest();
                }
            }).Start();
        }

        internal void ServeRequest()
        {
            string sFile = IDComponent.Utility.Util.FixPath(strLocalPath + IBCOMMON + "\\" + OPEN_FILE_STATUS_LAUNCH_FILE);
            try
            {
                if (!File.Exists(sFile))
                    return;
                string[] arrLines = File.ReadAllLines(sFile, Encoding.Unicode);
                if (arrLines.Length == 0 || arrLines[0].Trim() != "1")
                    return;
                Dictionary<string, string> shadowIds;
                Dictionary<string, string> paired = objUtil.GetSnapshotPathsForFolderPaths(arrLines.Skip(1).ToList(), out shadowIds, false);
                File.WriteAllLines(sFile, new[] { "2" }.Concat(paired.Select(p => p.Key + "#" + p.Value)), Encoding.Unicode);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in OpenFile.ServeRequest: " + ex.Message);
                File.WriteAllText(sFile, "0", Encoding.Unicode);
            }
        }
    }
}
