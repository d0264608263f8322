/*
 * Serves snapshot requests passed through files under strLocalPath + IBCOMMON. StartVSSFromAPI
 * starts a thread that checks every 2 seconds for VSSSNAPSHOT_INPUTFILE; when it is present,
 * CreateSnapshots reads one path per line, asks Util.GetSnapshotPathsForFolderPaths for snapshot
 * paths and shadow ids, and writes one "path#snapshot#id" line per result to
 * VSSSNAPSHOT_OUTPUTFILE. The input file is then deleted, whether or not the request succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IDComponent;

namespace BrimeRel
{
    public class VSSAPISnapshot
    {
        string strLocalPath;
        IDComponent.Utility.Util objUtil;
        string IBCOMMON = string.Empty;
        string APPPATH = "";
        string OPEN_FILE_STATUS_LAUNCH_FILE = string.Empty;
        string VSSAPISNAPSHOTFILEPATH_INPUT = string.Empty;
        string VSSAPISNAPSHOTFILEPATH_OUTPUT = string.Empty;

        /// <summary>
        /// Util is built here from the local path and the app path, in that order.
        /// </summary>
        public VSSAPISnapshot(string localPath, string sAppPath)
        {
            strLocalPath = localPath;
            APPPATH = sAppPath;
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.IBCOMMON);
            OPEN_FILE_STATUS_LAUNCH_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource(IDComponent.AppResource.CResourceKey.OpenFileLaunchStatus);
            VSSAPISNAPSHOTFILEPATH_INPUT = "VSSSNAPSHOT_INPUTFILE";
            VSSAPISNAPSHOTFILEPATH_OUTPUT = "VSSSNAPSHOT_OUTPUTFILE";
            objUtil = new IDComponent.Utility.Util(strLocalPath, APPPATH);

        }

        private void CreateSnapshots()
        {
            try
            {
                // Each line, blank ones included, becomes one entry passed to the snapshot call.
                var inputPaths = File.ReadAllLines(strLocalPath + IBCOMMON + "\\" + VSSAPISNAPSHOTFILEPATH_INPUT).ToList();
               
                var inputPathString = string.Join(",", inputPaths);
                objUtil.Write_Trace("Creating SNapshots from Service for following Drives : " + inputPathString);
                Dictionary<string, string> pairedFolders, shadowIds;
                // shadowIds comes back through an out parameter and is looked up below with the
                // same keys as pairedFolders.
                pairedFolders = objUtil.GetSnapshotPathsForFolderPaths(inputPaths, out shadowIds, false);

                System.Text.StringBuilder sbData = new System.Text.StringBuilder(string.Empty);
                foreach (var pairedFolder in pairedFolders)
                {
                    // A key absent from shadowIds throws KeyNotFoundException, which abandons the
                    // request before any output is written.
                    sbData.AppendLine(pairedFolder.Key + "#" + pairedFolder.Value + "#" + shadowIds[pairedFolder.Key]);
                }

                // An output file from an earlier request is removed before the new one is written.
                if (File.Exists(strLocalPath + IBCOMMON + "\\" + VSSAPISNAPSHOTFILEPATH_OUTPUT))
                {
                    File.Delete(strLocalPath + IBCOMMON + "\\" + VSSAPISNAPSHOTFILEPATH_OUTPUT);
                }

                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                File.WriteAllText(strLocalPath + IBCOMMON + "\\" + VSSAPISNAPSHOTFILEPATH_OUTPUT, sbData.ToString(), System.Text.Encoding.UTF8);
                File.Delete(strLocalPath + IBCOMMON + "\\" + VSSAPISNAPSHOTFILEPATH_INPUT);

            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("ERROR GetCommandInfo:" + ex.ToString());
            }
        }

        /// <summary>
        /// StartVSSFromAPI.
        /// </summary>
        public void StartVSSFromAPI()
        {
            try
            {
                System.Threading.Thread tVssAPISnapshot = new System.Threading.Thread(() =>
                {
                    MonitorVSSFromAPI();
                });
                // IsBackground is left false, so this foreground thread keeps the process running.
                tVssAPISnapshot.Start();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("ERROR StartVSSFromAPI:" + ex.ToString());
            }
        }


        /// <summary>
        /// MonitorVSSFromAPI.
        /// </summary>
        private void MonitorVSSFromAPI()
        {
            while (true)
            {
                // Sleeping first means the first check comes about 2 seconds after start.
                System.Threading.Thread.Sleep(2000);
                ReadAndLaunchVSSFromAPI();
            }
        }

        /// <summary>
        /// ReadAndLaunchVSSFromAPI.
        /// </summary>
        private void ReadAndLaunchVSSFromAPI()
        {
            string filePath = "";
            try
            {
                filePath = strLocalPath + IBCOMMON + "\\" + VSSAPISNAPSHOTFILEPATH_INPUT;
                if (System.IO.File.Exists(filePath))
                {
                    CreateSnapshots();
                    // CreateSnapshots catches its own errors, so this delete runs even after a
                    // failure and the request is not retried; after success the file is already
                    // gone and the delete changes nothing.
                    System.IO.File.Delete(filePath);
                }
            }
            catch (System.Exception ex)
            {
                objUtil.Write_Trace("ERROR ReadAndLaunchVSSEXE:" + ex.ToString());
            }
        }
    }
}
