/*
 * Runs a VMware restore in the background and reports on it. The worker first clears the previous
 * run's files. When the toolkit must be fetched, it asks the service over TCP and waits on a
 * result file. It then reads each backed-up machine's settings from its backup.ini, creates the
 * machine on a standalone host or on a chosen cluster host, and builds a table from disk path to
 * machine name. That table and the summed local size go to DoVMwareRestore; machines found running
 * are then passed to VMPowerState, the session log and history are written, and a summary popup is
 * shown on the UI thread from the finally block. A helper turns a byte count read from a file
 * beside the assembly into a percentage and a time estimate for VmwareRestoreProgressInstance.
 */
namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Threading;
    using TreeControls.Tree;
    using TreeControls;
    using VmwareBackup;
    using IxteZo;
    using BriveDor.ViewModels.BaseViewModels;
    using BriveDor.ViewModels.ViewModelServices;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.ServerBackup.CommonControls;
    using IDComponent;
    using IDComponent.Utility;
    using IDComponent.TCP;    
    using IDUserControlLib.ViewModels.MessageBoxServices;
    using IDUserControlLib.ViewModels.Utility;

    /// <summary>
    /// Class provides the funtionality to restore backed-up virtual machines
    /// to a VMware host.
    /// </summary>
    public partial class VMwareRestoreViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Update the vmware restore progress.
        /// </summary>
        private void UpdateExpressRestoreProgress(long totalVmSize,
                                           long totalSizeRestored,
                                           long currentVmdkSize,
                                           System.Diagnostics.Stopwatch swStopWatch,
                                           int nCompletedFiles,
                                           int nRemainingFiles)
        {
            // Works out overall progress as the bytes already finished (totalSizeRestored) plus
            // the bytes of the current disk, read from a file, taken as a share of totalVmSize.
            // The result is pushed into VmwareRestoreProgressInstance. Every failure is traced and
            // swallowed, so a bad read leaves the display as it was and does not stop the restore.
            try
            {
                long nTotalSize = totalVmSize;
                double nUpdatingRestoreSize = 0;
                long nPercentCompleted = 0;
                TimeSpan CurrentElapsedTime = TimeSpan.Zero;
                TimeSpan estimatedTime = TimeSpan.Zero;
                int nRetryCount = 0;

                try
                {
                    // The 1.5 s pause runs on every call, so a caller that updates in a loop gets
                    // at most one update per 1.5 s plus the time the work takes.
                    System.Threading.Thread.Sleep(1500);
                    nRetryCount ++;

                    nRetryCount = 0;
                    nUpdatingRestoreSize = 0;
                    string sVmdkSize = string.Empty;
                    string appExecPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // The progress file is looked for only in a bin folder beside the executing
                    // assembly. FirstOrDefault(File.Exists) yields null when the file is absent,
                    // and the current-disk figure then stays 0.
                    string progressFilePath = new string[] {
                      Path.Combine(appExecPath, "bin", "VmwareRestoreProgress.txt") }.FirstOrDefault(File.Exists);

                    if (!string.IsNullOrEmpty(progressFilePath))
                    {
                        // Only the first line is read, and it is taken as the byte count of the
                        // disk now in transfer.
                        sVmdkSize = File.ReadLines(progressFilePath).FirstOrDefault();
                    }

                    Double hostsize = 0;
                    // TryParse leaves hostsize at 0 when the line is null, empty or not a number,
                    // so progress then reflects only totalSizeRestored.
                    Double.TryParse(sVmdkSize, out hostsize);
                    nUpdatingRestoreSize = hostsize;

                    // Example: totalVmSize 1000, totalSizeRestored 200 and a file value of 50 give
                    // (250 / 1000) * 100 = 25. The sum is a double, so this is not integer
                    // division. The cast truncates, so 25.9 shows as 25.
                    nPercentCompleted = (int)((totalSizeRestored + nUpdatingRestoreSize) / nTotalSize * 100);
                    if (string.IsNullOrEmpty(nPercentCompleted.ToString()))
                    {
                        return;
                    }
                    try
                    {
                        long nLastRestoreSize = 0;
                        int nPercentComp = 0;
                        try
                        {
                            // Convert.ToInt32 throws OverflowException for a value outside the int
                            // range; the catch traces it and the percent stays 0.
                            nPercentComp = Convert.ToInt32(nPercentCompleted);

                            // A value above 100 is capped, so the bar and the label never pass
                            // 100%.
                            if (nPercentComp > 100)
                            {
                                nPercentComp = 100;
                            }
                        }
                        catch (Exception Ex)
                        {
                            ObjUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Error in AdvanceBackupInterface-Percentage Value: " + Ex.ToString());
                        }

                        try
                        {
                            // The completed size is rebuilt from the capped whole percent, not
                            // from the raw byte sum, so the estimate moves in 1% steps. With a
                            // total of 1000 at 25% it is 250.
                            nLastRestoreSize = (nTotalSize * nPercentComp) / 100;
                        }
                        catch { }

                        CurrentElapsedTime = swStopWatch.Elapsed;

                        // Only Hours, Minutes and Seconds are formatted, so a span of a day or
                        // more loses its days in the text.
                        string sElapsedTime = string.Format("{0:00}:{1:00}:{2:00}", CurrentElapsedTime.Hours,
                                CurrentElapsedTime.Minutes, CurrentElapsedTime.Seconds);
                        // CalculateEstimatedTime returns 0 while nothing is completed, so early
                        // updates show 00:00:00 left. Example: 60 s elapsed at 250 of 1000 gives
                        // 60 / 250 * 750 = 180 s, shown as 00:03:00.
                        estimatedTime = TimeSpan.FromSeconds(Convert.ToDouble(CalculateEstimatedTime(nTotalSize.ToString(), nLastRestoreSize.ToString(), CurrentElapsedTime)));

                        string sEstimatedTime = string.Format("{0:00}:{1:00}:{2:00}", estimatedTime.Hours,
                                estimatedTime.Minutes, estimatedTime.Seconds);
                        try
                        {                            
                            // An exception from any of these setters is swallowed, so an update
                            // can be left only partly applied on screen.
                            this.VmwareRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_PROGRESS");
                            this.VmwareRestoreProgressInstance.ElapsedTime = sElapsedTime;
                            this.VmwareRestoreProgressInstance.ProgressPercent = nPercentComp.ToString() + "%";
                            this.VmwareRestoreProgressInstance.ProgressBarValue = nPercentComp;
                            this.VmwareRestoreProgressInstance.EstimatedTimeLeft = sEstimatedTime;
                            this.VmwareRestoreProgressInstance.CompletedFiles = nCompletedFiles.ToString();
                            this.VmwareRestoreProgressInstance.RemainingFiles = nRemainingFiles.ToString();
                        }
                        catch { }
                    }
                    catch (Exception Ex)
                    {
                        ObjUtil.Write_Trace(" [VMWARETRACEBGEXPRESS] :Error in AdvanceBackupInterface.CalculateProgress: " + Ex.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ObjUtil.Write_Trace(" [VMWARETRACEBGEXPRESS] :Error in UpdareExpressRestoreProgress: " + Ex.ToString());
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Error in VMwareExpressRestore.UpdateExpressRestoreProgress: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the whole number after the first '=' in a line, trimmed; "size = 2048" yields
        /// 2048. A null or empty line, a line with no '=', or a line ending in '=' returns 0. Text
        /// after '=' that is not a whole number makes long.Parse throw to the caller.
        /// </summary>
        private static long GetVmdkSize(string matchedLine)
        {
            if (!string.IsNullOrEmpty(matchedLine))
            {
                int index = matchedLine.IndexOf('=');
                // Requiring index < Length - 1 ensures at least one character follows '=', so
                // Substring never gets a start past the end.
                if ((index >= 0) && (index < matchedLine.Length - 1))
                {
                    string valueAsString = matchedLine.Substring(index + 1).Trim();
                    return long.Parse(valueAsString);
                }
            }

            return 0;
        }

        /// <summary>
        /// Starts the Restore process.
        /// </summary>
        private void bgVMwRestore_DoWork(object sender, DoWorkEventArgs e)
        {            
            // The text built here is shown in the summary popup from the finally block. That block
            // runs on every exit, including the early returns after a failed toolkit download,
            // when this text is still empty.
            StringBuilder resultStringBuilder = new StringBuilder();
            try
            {
                ObjUtil.Write_Trace("Entered bgVMwRestore_DoWork()");
                // vmwrst.txt is emptied first and filled again with this session's details once
                // the session log name is known.
                ObjUtil.WriteFile(Util.GetAppDataPath() + "IBCOMMON\\", "vmwrst.txt", "", Encoding.Unicode, false);
                // bRet and esxi are passed unchanged to DoVMwareRestore. vmSize adds up the local
                // size of every machine handled in the loop.
                bool bRet = false;
                string esxi = string.Empty;
                long vmSize = 0;
                // The restore log from an earlier run is deleted here; this run's lines are
                // appended to the same file near the end.
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\vmwRestoreLog.txt");
                // The toolkit download is tried only when uiContext is set. Without it the
                // download step is skipped and the restore goes on.
                if (AdvanceBackup.AdvanceBackupInterface.IsVddkDownloadRequired())
                {                   
                    if (uiContext != null)
                    {
                        // While the toolkit downloads, the counters, percent and time fields are
                        // hidden because there is no byte progress to show. They are shown again
                        // before the machines are processed.
                        this.VmwareRestoreProgressInstance.HeaderText = "Downloading Vddk file. Please wait. . .";
                        this.VmwareRestoreProgressInstance.IsCompletedRemainingFilesVisible = false;
                        this.VmwareRestoreProgressInstance.IsEstimatedTimeLeftVisible = false;
                        this.VmwareRestoreProgressInstance.IsProgressPercentVisible = false;
                        this.VmwareRestoreProgressInstance.IsRemainingFilesVisible = false;
                        this.VmwareRestoreProgressInstance.IsElapsedTimeVisible = false;
                        this.VmwareRestoreProgressInstance.FileName = "";
                        // uiContext.Send runs the label change synchronously on the context's
                        // thread, so the label is set before the download request goes out.
                        uiContext.Send(x => VMWareRestoreLabelText = "Downloading Vddk file. Please wait. . .", null);

                        try
                        {
                            string data = string.Empty;

                            // A result file left from an earlier attempt is deleted first, so the
                            // polling loop below reacts only to this request's result.
                            Util.DeleteFileEx(Util.GetAppDataPath() + "\\IBCOMMON\\vddk.txt");

                            ObjUtil.Write_Trace("VMwareControl.bgVMwRestore_DoWork: Download VDDK from service.");
                            // Both flags are cleared before the handler is attached, so a value
                            // left from an earlier download can neither end the wait nor count as
                            // success.
                            bVDDKDownloadRespReceived = bVDDKDownLoadSuccess = false;
                            TCPClientWrapper.Instance.MessageReceived += new MessageReceivedEventHandler(Instance_MessageReceived);
                            TCPClientWrapper.Instance.SendMessage(new VDDKDownloadCommand(VMVersion));

                            // StopServicePolling is raised with "1" only when something has
                            // subscribed; the null check avoids invoking an event that has no
                            // handlers.
                            if (StopServicePolling != null)
                                StopServicePolling(this, new Util.StatusEventArgs("1"));
                            // Polls every 0.5 s for the result file written by the service. The
                            // loop ends when that file appears, when the message handler sets
                            // the response flag, or when the link to the service is gone (a
                            // stopped service neither writes nor replies). There is no timeout.
                            do
                            {
                                Thread.Sleep(500);
                                if (File.Exists(Util.GetAppDataPath() + "\\IBCOMMON\\vddk.txt"))
                                {
                                    data = File.ReadAllText(Util.GetAppDataPath() + "\\IBCOMMON\\vddk.txt");
                                    Util.DeleteFileEx(Util.GetAppDataPath() + "\\IBCOMMON\\vddk.txt");
                                    // An empty result file ends the wait with the success flag
                                    // still false, which leads to the alert below.
                                    if (string.IsNullOrEmpty(data))
                                    {                                    
                                        break;
                                    }
                                    else if (data.Trim().ToLower() == "true")
                                    {
                                        bVDDKDownLoadSuccess = true;                                    
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                    break;
                                }
                            }
                            while (!bVDDKDownloadRespReceived && TCPClientWrapper.Instance.IsConnected);

                            // Removing a new delegate instance works because delegate removal
                            // matches on target and method, so the handler added above is
                            // detached.
                            TCPClientWrapper.Instance.MessageReceived -= new MessageReceivedEventHandler(Instance_MessageReceived);
                            // Without the toolkit no disk can be restored, so the whole restore
                            // stops here and the user is alerted. An exception in the download
                            // block is traced, and the restore stops there as well.
                            if (!bVDDKDownLoadSuccess)
                            {
                                ObjUtil.Write_Trace("VMwareControl.bgVMwRestore_DoWork: Unable to Download or Unzip VDDK from service()");                            
                                BriveDorMessageBoxForm.Show("Could not start VDDK service while downloading or unzipping. Try again.", PopupType.Alert);
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            ObjUtil.Write_Trace("Error in VMwareControl.bgVMwRestore_DoWork: Unable to Download or Unzip VDDK from service(). Reason: " + ex.ToString());
                            return;
                        }
                    }
                }
                if(uiContext != null)
                {
                    uiContext.Send(x => VMWareRestoreLabelText = "VMware data Restore is in progress...", null);
                }            
                // One Vmware object is used to create every machine and, after the transfer, to
                // set power states again.
                Vmware objVMwarecontrol = new Vmware();
                // The success and failure lists, the log list and the failure flag are reset, so
                // the summary and the session log cover only this run.
                VmwarerestoreVMSuccess.Clear();
                VMwarerestoreVMFailure.Clear();

                VMWareRestoreLogList.Clear();
                VMWareAnyOneRestoreFail = false;

                // The worker argument is expected to be a list of strings. GetVmNameDetails
                // derives the machine list from it here, and later each machine's disks and full
                // paths from the same list.
                List<string> vmdetailsListName = e.Argument as List<string>;
                List<string> lstVmNamesDetails = GetVmNameDetails(vmdetailsListName, string.Empty, "vmnames");
                ObjUtil.Write_Trace("[bgVMwRestore_DoWork]: lstVmNamesDetails.Count : " + lstVmNamesDetails.Count);
                string datastoreName = string.Empty;
                string new_vmname = string.Empty;
                string poweron = string.Empty;
                string error_create = string.Empty;
                Hashtable restoredVMInfo = null;
                List<string> lstFullPath = new List<string>();
                // Keyed by machine name, this holds the power state reported at creation for
                // machines that were running, so their power can be set again after the transfer.
                Dictionary<string, string> SingleFileRestoreVMs = new Dictionary<string, string>();
                // The start time stamps the session: its ticks go into vmwrst.txt, and it is
                // passed as the start time of the history record written at the end.
                VMWarestartTime = DateTime.Now.ToLocalTime();
                // CreateTimeStampFile fills sVMWareSessionlog by reference. That name is then used
                // for the session header, for vmwrst.txt and for the final log write.
                Util.CreateTimeStampFile(ref sVMWareSessionlog);

                ObjUtil.Write_Log("\\" + Util.CurrentUser(Util.GetAppDataPath()) + "\\" + "Session" + "\\" + "Restore" + "\\" + sVMWareSessionlog, "[HEADER:]", 0);
                string curline = string.Empty;

                // vmwrst.txt receives three lines: the backup folder constant, the start ticks and
                // the session log name, each ended by "\n". The write does not append, so it
                // replaces the empty content set at the start.
                curline = Constants.VMWARE_BKP_FOLDER_TWO_STEP + "\n";
                curline = curline + VMWarestartTime.Ticks.ToString() + "\n";
                curline = curline + sVMWareSessionlog + "\n";

                ObjUtil.WriteFile(Util.GetAppDataPath() + "IBCOMMON\\", "vmwrst.txt", curline, Encoding.Unicode, false);

                // VMRestoreProgress.txt beside the assembly is reset to "0" when it holds a
                // positive count, so a figure from an earlier run is not carried over. Its first
                // line must parse as an int; otherwise int.Parse throws and the outer catch ends
                // the whole restore, with an error in the summary.
                string binProgressFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\bin\\VMRestoreProgress.txt";
                if (File.Exists(binProgressFilePath))
                {
                    StreamReader txtFileReader = new StreamReader(binProgressFilePath);
                    if (txtFileReader != null)
                    {
                        string bfRestoreSize = txtFileReader.ReadLine();
                        txtFileReader.Close();
                        if (int.Parse(bfRestoreSize) > 0)
                        {
                            SecureFile.Delete(binProgressFilePath);
                            SecureFile.WriteAllText(binProgressFilePath, "0");
                        }
                    }
                }
                try
                {
                    // The progress fields are made visible again and zeroed, undoing the hidden
                    // state set during the toolkit download.
                    this.VmwareRestoreProgressInstance.HeaderText = "VMware restore is starting..";
                    this.VmwareRestoreProgressInstance.IsCompletedRemainingFilesVisible = true;
                    this.VmwareRestoreProgressInstance.IsEstimatedTimeLeftVisible = true;
                    this.VmwareRestoreProgressInstance.IsProgressPercentVisible = true;
                    this.VmwareRestoreProgressInstance.IsRemainingFilesVisible = true;
                    this.VmwareRestoreProgressInstance.IsElapsedTimeVisible = true;
                    this.VmwareRestoreProgressInstance.ElapsedTime = "00:00:00";
                    this.VmwareRestoreProgressInstance.ProgressPercent = "0%";
                    this.VmwareRestoreProgressInstance.ProgressBarValue = 0;
                    this.VmwareRestoreProgressInstance.EstimatedTimeLeft = "00:00:00";
                    this.VmwareRestoreProgressInstance.CompletedFiles = "0";
                    this.VmwareRestoreProgressInstance.RemainingFiles = "0";
                    this.VmwareRestoreProgressInstance.FileName = "";

                }
                catch { }
                // This table maps each disk path to restore onto the machine it belongs to, across
                // all machines. Its key count becomes the file total passed to DoVMwareRestore.
                Dictionary<string, string> dictVMFileNameAndName = new Dictionary<string, string>();
                // This one table is shared by all machines and is cleared at the start of each
                // machine.
                OrderedDictionary scsicontrollers = new OrderedDictionary();
                // k is declared outside the loop and is reset to 0 for each machine.
                int k = 0;
                // diskTypes is declared outside the loop and is not cleared per machine. It keeps
                // entries from earlier machines, and a later entry for the same file name replaces
                // the earlier one.
                Dictionary<string, string> diskTypes = new Dictionary<string, string>();
                foreach (string vmNameDetail in lstVmNamesDetails)
                {
                    // An exception for one machine is traced, and the loop moves on to the next.
                    // Such a machine is not added to the failure list and gets no log line.
                    try
                    {
                        // These by-ref outputs of the create calls are reset, so a machine cannot
                        // inherit the datastore, name, power state or error of the one before it.
                        datastoreName = string.Empty;
                        new_vmname = string.Empty;
                        error_create = string.Empty;
                        poweron = string.Empty;
                        scsicontrollers.Clear();
                        k = 0;

                        // restoredVMInfo is made fresh for each machine and filled by the create
                        // call. It is keyed by the machine's disk entries, and its values are used
                        // below as disk paths on the host.
                        restoredVMInfo = new Hashtable();
                        List<string> lstvmdkPath = new List<string>();
                        List<string> lstVmDeskDetails = GetVmNameDetails(vmdetailsListName, vmNameDetail, "vmdk");
                        // A copy of the disk list is kept, so GetUpdatedVmdkDetailsList can change
                        // it by reference while the original list keeps the order used for the
                        // restoredVMInfo lookups.
                        List<string> lstVmDeskDetailsNew = new List<string>(lstVmDeskDetails);
                        ObjUtil.Write_Trace("[bgVMwRestore_DoWork]: lstVmdkDetails.Count : " + lstVmDeskDetails.Count);
                        List<string> vmdkName = new List<string>();

                        // tempVMName is the text after the last backslash of the detail entry;
                        // with no backslash, LastIndexOf gives -1 and the whole string is used. It
                        // names the machine's section in backup.ini, is the name sent to the host,
                        // and is the name used in every log line.
                        string tempVMName = vmNameDetail.Substring(vmNameDetail.LastIndexOf("\\") + 1);

                        string detailVMPath = VMWareBackupSetFolder;

                        // vmpath points at this machine's folder inside the backup set. Every
                        // setting below is read from the backup.ini in that folder.
                        string vmpath = detailVMPath + Path.DirectorySeparatorChar + ReplaceLastOccurrence(vmNameDetail, "\\", " ") + Path.DirectorySeparatorChar;//reading config ini on source path
                        // vmSize adds up across machines for the overall restore, while each
                        // machine is created with its own size.
                        long vmLocalSize = ObjUtil.GetVMLocalSize(vmpath);
                        vmSize = vmSize + vmLocalSize;
                        ObjUtil.GetUpdatedVmdkDetailsList(vmpath, ref lstVmDeskDetailsNew);
                        string guestId = string.Empty;                        
                        // A missing guestid leaves guestId empty, and it is passed on as empty.
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "guestid", ref guestId);
                        // Keys "SCSI controller 0", "SCSI controller 1" and so on are read in
                        // order until one is missing or empty, so the numbering must have no gaps.
                        // With keys 0, 1 and 3, only 0 and 1 are taken.
                        while (true)
                        {
                            var key = string.Format("SCSI controller {0}", k);
                            var value = string.Empty;
                            if (!ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, key, ref value)
                             || string.IsNullOrEmpty(value))
                            {
                                break;
                            }
                            //NEW SIMPLIFIED CONFIG SETTINGS
                            ObjUtil.Write_Trace("New configuration settings implemented");
                            scsicontrollers[key] = value;
                            k++;
                        }
                        // The single "scsicontroller" key is read only when no numbered key was
                        // found, and it is stored as controller 0.
                        if (scsicontrollers.Count == 0)
                        {
                            //OLD COMPLEX CONFIG SETTINGS
                            var value = string.Empty;
                            if (ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "scsicontroller", ref value)
                             && !string.IsNullOrEmpty(value))
                            {
                                ObjUtil.Write_Trace("Old configuration settings are used");
                                scsicontrollers["SCSI controller 0"] = value;
                            }
                        }
                        string memorySizeInString = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "memoryMB", ref memorySizeInString);
                        // Missing values fall back to defaults: 0 MB memory, 1 CPU, 0 displays, 0
                        // video RAM and graphics memory, false for the flags and "automatic" for
                        // 3D rendering. A value that is present but not numeric, or a flag that is
                        // not "true" or "false", makes Convert throw, and the per-machine catch
                        // skips this machine.
                        Int32 memorySizeInInt = Convert.ToInt32(string.IsNullOrEmpty(memorySizeInString) ? "0" : memorySizeInString);
                        string numberOfCPUInString = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "numcpu", ref numberOfCPUInString);
                        Int32 numberOfCPUInInt = Convert.ToInt32(string.IsNullOrEmpty(numberOfCPUInString) ? "1" : numberOfCPUInString);
                        string networkAdapter = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "network_adapter", ref networkAdapter);
                        string networkAdapter1 = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "network_adapter1", ref networkAdapter1);
                        string firmWare = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "firmware", ref firmWare);                        
                        string videoNumDisplayInStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "VideonumDisplays", ref videoNumDisplayInStr);
                        Int32 videoNumDisplayInInt = Convert.ToInt32(string.IsNullOrEmpty(videoNumDisplayInStr) ? "0" : videoNumDisplayInStr);
                        string videoRamSizeInStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "videoramsize", ref videoRamSizeInStr);
                        // Convert.ToInt32 is used, so a video RAM or graphics memory value above
                        // the int range throws even though the variable is a long.
                        long videoRamSizeInInt = Convert.ToInt32(string.IsNullOrEmpty(videoRamSizeInStr) ? "0" : videoRamSizeInStr);
                        string videoGraphicsMemoryInStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "videographicsmemory", ref videoGraphicsMemoryInStr);
                        long videoGraphicsMemoryInt = Convert.ToInt32(string.IsNullOrEmpty(videoGraphicsMemoryInStr) ? "0" : videoGraphicsMemoryInStr);
                        string videoGraphicsMemoryBoolInStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "videoramsizespecified", ref videoGraphicsMemoryBoolInStr);
                        bool videoGraphicsMemoryBool = Convert.ToBoolean(string.IsNullOrEmpty(videoGraphicsMemoryBoolInStr) ? "false" : videoGraphicsMemoryBoolInStr);

                        string graphicsMemoryBoolStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "graphicsMemorySizeInKBSpecified", ref graphicsMemoryBoolStr);
                        bool graphicsMemoryBool = Convert.ToBoolean(string.IsNullOrEmpty(graphicsMemoryBoolStr) ? "false" : graphicsMemoryBoolStr);

                        string video3dRenderStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "video3drender", ref video3dRenderStr);
                        video3dRenderStr = string.IsNullOrEmpty(video3dRenderStr) ? "automatic" : video3dRenderStr;                        

                        string video3DSupportBoolStr = string.Empty;
                        ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", tempVMName, "enable3DSupport", ref video3DSupportBoolStr);
                        bool video3DSupportBool = Convert.ToBoolean(string.IsNullOrEmpty(video3DSupportBoolStr) ? "false" : video3DSupportBoolStr);
                        foreach (var lstvmdkName in lstVmDeskDetailsNew)
                        {
                            var fileName = lstvmdkName.Split('\u0006')[0];
                            var file_name = fileName.Substring(fileName.LastIndexOf('/') + 1);
                            var diskType = string.Empty;
                            if (ObjUtil.ReadUserProfile(vmpath + "\\", "backup.ini", "DiskType", file_name, ref diskType)
                                && !string.IsNullOrEmpty(diskType))
                            {
                                diskTypes[file_name] = diskType;
                            }
                        }                        
                        ObjUtil.Write_Trace("[bgVMwRestore_DoWork]: Before create_vm()");
                        ObjUtil.Write_Trace("[bgVMwRestore_DoWork]: strLiginIP: " + this.VMWareIPAdress + " strLoginUserName:" + this.VMWareUserName + " strLoginPort:" + this.VMWarePort +
                                            " tempVMName:" + tempVMName + " vmSize: " + vmSize +
                                            " guestId: " + guestId + " memoryMB:" + memorySizeInInt +                                            
                                            " scsicontrollers count :" + scsicontrollers.Count +
                                            " numberOfCPUInt: " + numberOfCPUInInt +
                                            " networkAdapter:" + networkAdapter 
                                            + " networkAdapter1:" + networkAdapter1 + " firmWare:" + firmWare
                                            + " videoNumDisplayInt:" + videoNumDisplayInInt
                                            + " videoRamSizeInt:" + videoRamSizeInInt + " videoGraphicsMemoryInt:" + videoGraphicsMemoryInt
                                            + " videoGraphicsMemoryBool: " + videoGraphicsMemoryBool
                                            + " video3dSupportBool:" + graphicsMemoryBool
                                            + " video3dRender:" + video3dRenderStr + " video3GraphicsMemoryBool:" + video3DSupportBool);                       
                        // PrepareHashTable gathers the machine's settings into one ordered table,
                        // which the create call receives by reference.
                        OrderedDictionary sCSIControllers = PrepareHashTable(vmLocalSize,
                                                                guestId,
                                                                memorySizeInInt,                                                                
                                                                scsicontrollers,
                                                                numberOfCPUInInt,
                                                                networkAdapter, 
                                                                networkAdapter1, 
                                                                firmWare,                                                                
                                                                videoNumDisplayInInt,
                                                                videoRamSizeInInt,
                                                                videoGraphicsMemoryInt,
                                                                videoGraphicsMemoryBool,
                                                                graphicsMemoryBool,
                                                                video3dRenderStr,
                                                                video3DSupportBool, 
                                                                diskTypes);
                        // A new name is taken only when the machine is in SelectedVMs, overwriting
                        // existing machines is off, and a new name was entered. bSingleFileRestore
                        // then tells the create call to use that name.
                        bool bSingleFileRestore = false;
                        string newvmname = string.Empty;
                        if (SelectedVMs.Count > 0)
                        {
                            foreach (VMDisplayModel selectedVMInfo in SelectedVMs)
                            { 
                                // Names are matched case-sensitively. If several entries match,
                                // the last one's name wins.
                                if (selectedVMInfo.MachineName.Equals(tempVMName))
                                {
                                    if (!RestoreSettings.overWriteExistingVM)
                                    {
                                        if (selectedVMInfo.NewVMName.Length > 0)
                                        {
                                            newvmname = selectedVMInfo.NewVMName;
                                            bSingleFileRestore = true;
                                        }
                                    }
                                }
                            }
                        }
                        string detailStatus = string.Empty;
                        // A standalone host creates the machine directly, and a cluster uses the
                        // selected ESXi host. Any other host type calls neither, so the outputs
                        // stay empty and the machine takes the branch below that has no
                        // reconfigured paths.
                        if (VMwarehostType == Util.VMwareHostType.Standalone)
                        {
                            objVMwarecontrol.create_vm(this.VMWareIPAdress, this.VMWareUserName,
                                                        this.VMWarePassword, this.VMWarePort,
                                                        tempVMName, lstVmDeskDetailsNew.ToArray(), bSingleFileRestore,
                                                        newvmname, ref datastoreName, ref restoredVMInfo,
                                                        ref new_vmname, ref poweron, ref error_create, ref sCSIControllers);
                        }
                        else if (VMwarehostType == Util.VMwareHostType.Cluster)
                        {
                            objVMwarecontrol.QueryCheckVMExistInParticularEsxiOrCreate(this.VMWareIPAdress, this.VMWareUserName,
                                                        this.VMWarePassword,this.SelectedEsxiHostForRestore, this.VMWarePort,
                                                        tempVMName, lstVmDeskDetailsNew.ToArray(), ref datastoreName, ref restoredVMInfo,
                                                        ref new_vmname, ref poweron, ref error_create, ref sCSIControllers, ref detailStatus,
                                                        bSingleFileRestore, newvmname);
                        }
                        
                        ObjUtil.Write_Trace("[bgVMwRestore_DoWork]: After create_vm()");
                        ObjUtil.Write_Trace("[bgVMwRestore_DoWork]: datastore: " + datastoreName + " new_vmname:" + new_vmname + " poweron:" + poweron + " error_create:" + error_create);
                        // A machine reported as powered on is recorded so its power can be set
                        // after the restore. Only the first state stored for a machine name is
                        // kept.
                        if (poweron.ToLowerInvariant() == "poweredon")
                        {
                            string msg = "Virtual machine: " + tempVMName + ", is in PoweredOn state, Powering Off to proceed for restore";
                            if(SingleFileRestoreVMs.ContainsKey(tempVMName) == false)
                            {
                                SingleFileRestoreVMs[tempVMName] = poweron.ToLowerInvariant();
                            }
                            ObjUtil.Write_Trace(msg);
                            VMWareRestoreLogList.Add(msg);
                        }

                        // A creation error marks the machine as failed and skips it, so none of
                        // its disks join the restore table.
                        if (error_create.Length > 0)
                        {
                            string msg = "Unable to create the Virtual machine: " + tempVMName + ". Unable to upload vmdk files. Reason: " + error_create;
                            this.VMwarerestoreVMFailure.Add(tempVMName);
                            ObjUtil.Write_Trace(msg);
                            VMWareRestoreLogList.Add(msg);
                            VMWareAnyOneRestoreFail = true;
                            continue;
                        }

                        // Reconfigured paths are used only when the create call returned disk
                        // mappings and a new machine name.
                        if ((restoredVMInfo.Count > 0) && (new_vmname.Length > 0))
                        {
                            // vmdkName collects host paths in the order of lstVmDeskDetails and
                            // skips entries that are absent from restoredVMInfo.
                            for (var i = 0; i < lstVmDeskDetails.Count; i++)
                            {
                                if (restoredVMInfo.ContainsKey(lstVmDeskDetails[i]))
                                {
                                    string fullVmdkPath = restoredVMInfo[lstVmDeskDetails[i]].ToString();
                                    vmdkName.Add(fullVmdkPath);
                                }
                            }

                            lstFullPath = GetVmNameDetails(vmdetailsListName, vmNameDetail, "fullpath");

                            for (var i = 0; i < lstFullPath.Count; i++)
                            {
                                // The i-th full path is paired with the i-th collected host path.
                                // When vmdkName is shorter, this throws
                                // ArgumentOutOfRangeException and the per-machine catch skips the
                                // rest of the machine.
                                string newpath = GetModifiedVMPath(lstFullPath[i], new_vmname, vmdkName[i]);
                                lstvmdkPath.Add(newpath);

                                // The whole list built so far is checked again after each
                                // addition; ContainsKey keeps a path from being added twice.
                                foreach (string s in lstvmdkPath)
                                {
                                    if (!dictVMFileNameAndName.ContainsKey(s))
                                        dictVMFileNameAndName.Add(s, tempVMName);
                                }
                            }

                        }
                        else
                        {
                            //for when there are no reconfig strings from datastore helper
                            lstvmdkPath = GetVmNameDetails(vmdetailsListName, vmNameDetail, "fullpath");

                            foreach (string s in lstvmdkPath)
                                dictVMFileNameAndName.Add(s, tempVMName);
                        }
                        ObjUtil.Write_Trace("Exited bgVMwRestore_DoWork()");
                    }
                    catch (Exception er)
                    {
                        ObjUtil.Write_Trace("Exception occured " + er.Message);
                    }
                }

                ServerBackupViewModel.Instance.IsVMwareRestoreTabEnabled = false;
                // DoVMwareRestore receives the path-to-machine table, the total local size of all
                // machines, and the path count as the number of files to restore.
                DoVMwareRestore(dictVMFileNameAndName, bRet, esxi, vmSize, dictVMFileNameAndName.Keys.Count);

                // Machines that were powered on are handed to VMPowerState after the transfer. The
                // comparison ignores case, so it matches the lower-case value stored earlier. A
                // failure ends this loop with a trace, and the remaining machines keep their
                // current state.
                if (SingleFileRestoreVMs.Count > 0)
                {
                    try
                    {
                        ObjUtil.Write_Trace("Return the vm to initial power state");
                        foreach (var SingleFileRestoreVM in SingleFileRestoreVMs)
                        {
                            string SingleFileRestoreVMname = SingleFileRestoreVM.Key;
                            if (SingleFileRestoreVM.Value.Equals("PoweredOn", StringComparison.OrdinalIgnoreCase))
                            {
                                objVMwarecontrol.VMPowerState(SingleFileRestoreVMname,this.VMWareIPAdress,
                                                 this.VMWareUserName, this.VMWarePassword,
                                                 this.VMWarePort, false);
                            }
                        }
                    }
                    catch(Exception er1)
                    {
                        ObjUtil.Write_Trace("Exception in returning to initial power state " + er1.ToString());
                    }
                }

                // The summary is a header, then the restored machines and the failed ones, each
                // listed comma-separated. TrimEnd strips the trailing ", ", so "vm1, vm2, "
                // becomes "vm1, vm2".
                resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY1") + Environment.NewLine + Environment.NewLine);
                if (this.VmwarerestoreVMSuccess.Count > 0)
                {
                    resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY2") + Environment.NewLine);
                    string successVM = string.Empty;
                    foreach (var item in VmwarerestoreVMSuccess)
                    {
                        successVM = successVM + item + ", ";
                    }
                    successVM = successVM.TrimEnd(',', ' ');
                    resultStringBuilder.Append(successVM);
                }

                if (this.VMwarerestoreVMFailure.Count > 0)
                {
                    resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY3") + Environment.NewLine);
                    string failureVM = string.Empty;
                    foreach (var item in VMwarerestoreVMFailure)
                    {
                        failureVM = failureVM + item + ", ";
                    }
                    failureVM = failureVM.TrimEnd(',', ' ');
                    resultStringBuilder.Append(failureVM);
                    resultStringBuilder.Append(Environment.NewLine);
                }
                try
                {
                    // An empty log list is recorded as a failed run in the history record.
                    if(VMWareRestoreLogList.Count == 0)
                    {
                        VMWareAnyOneRestoreFail = true;
                    }
                    // The log list, joined by newlines, is written to the session log and then
                    // appended to vmwRestoreLog.txt. The history XML gets 0 when any failure
                    // occurred and 1 otherwise, with half the log line count as a count argument.
                    ObjUtil.Write_Log("\\" + Util.CurrentUser(Util.GetAppDataPath()) + "\\" + "Session" + "\\" + "Restore" + "\\" + sVMWareSessionlog, string.Join("\n", VMWareRestoreLogList), 0);
                    ObjUtil.WriteToXMLFile(this.VMWarestartTime, DateTime.Now.ToLocalTime(), BriveDor.ViewModels.Utility.CurrentUserData.Username, sVMWareSessionlog, 
                        VMWareAnyOneRestoreFail?0:1, VMWareRestoreLogList.Count / 2,
                                0,
                                0,
                                0,
                                "VMware restore",
                                "string",
                                true,false,null,null);
                    ObjUtil.WriteFile_Append(Util.GetAppDataPath() + "IBCOMMON\\", "vmwRestoreLog.txt", string.Join("\n", VMWareRestoreLogList), Encoding.Unicode, false);
                }
                catch (Exception ex)
                {
                    ObjUtil.Write_Trace("Exception occured while creating VMWare log " + ex.Message);
                }

                // Dispatcher.Invoke blocks until the UI thread has applied the change.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {                    
                    IsRestoreProgressTabVisible = false;                    
                }));
            }
            catch (Exception ex)
            {               
                // An exception outside the per-machine loop ends the restore here. The localized
                // error text and message are appended after whatever summary text was already
                // built.
                resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_ERR") + ex.Message.ToString());
            }
            finally
            {
                // Runs on every exit: the progress UI is hidden, the start/stop status is reset,
                // the restore button is enabled again and the summary is shown. Choosing View log
                // sets IsViewLogClicked for other code to act on.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsRestoreProgressTextVisible = false;
                    IsRestoreProgressTabVisible = false;
                    ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
                    IsVMWareRestoreButtonEnabled = true;
                    PopupResult popresult;
                    popresult = BriveDorMessageBoxForm.ShowRestoreSummary(resultStringBuilder.ToString(), PopupType.RestoreSummary);
                    if (popresult == PopupResult.ViewLog)
                    {
                        ViewModelService.Instance.IsViewLogClicked = true;
                    }                                       
                }));               
            }
        }

        public void RestoreBackupIni(string bkupinifile, string orgBackupiniFile)
        {
            try
            {                
                // bkupinifile is copied over backup.ini inside orgBackupiniFile, replacing any
                // existing file, and the saved copy is then deleted. Trailing backslashes on the
                // folder are trimmed before Path.Combine. If the copy throws, the delete is not
                // reached and the saved copy stays. Errors are traced and never thrown.
                string orgbackupini = Path.Combine(orgBackupiniFile.TrimEnd('\\'), "backup.ini");
                if (File.Exists(bkupinifile))
                {
                    SecureFile.Copy(bkupinifile, orgbackupini, true);
                    ObjUtil.Write_Trace("Restored original backup.ini ");
                    SecureFile.Delete(bkupinifile);
                }
                else
                {
                    ObjUtil.Write_Trace("Backup of ini file not found. Cannot restore original backup.ini");
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Exception in RestoreBackupIni :: " + ex.ToString());
            }
        }

        /// <summary>
        /// This function will just check whether restore cancel option is selected or not.
        /// </summary>
        /// <returns>true if Restore cancel request is sent.</returns>
        private bool CheckForRestoreCancel()
        {
            try
            {
                string strTerminateBkupContent = string.Empty;
                // Cancel is signalled by sch_term_vmware_restore.txt in the app data folder
                // holding "3" after trimming. Any other content, or any exception while reading,
                // yields false, so a polling caller never sees an exception from here.
                ObjUtil.Read_File_ASCII(Util.GetAppDataPath(), "sch_term_vmware_restore.txt", ref strTerminateBkupContent);

                if (strTerminateBkupContent.Trim() == "3")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {                
                return false;
            }
        }
               
        private static decimal CalculateEstimatedTime(string strTotalSize, string strCompletedSize, TimeSpan ts)
        {
            // Estimates seconds left as the seconds per completed unit times the units remaining.
            // For example, a total of 1000, 250 completed and 60 s elapsed give 0.24 * 750 = 180.
            // Text that does not convert, or a completed size of 0 (decimal division by zero
            // throws), makes the catch return 0.
            decimal decTimeLeft = 0;

            try
            {
                long lTotalSize = 0;
                long lCompletedSize = 0;

                lTotalSize = Convert.ToInt64(strTotalSize);
                lCompletedSize = Convert.ToInt64(strCompletedSize);

                decTimeLeft = (Convert.ToDecimal(ts.TotalSeconds) / lCompletedSize) * (lTotalSize - lCompletedSize);

            }
            catch (Exception)
            {
            }

            return decTimeLeft;
        }
    }
}
