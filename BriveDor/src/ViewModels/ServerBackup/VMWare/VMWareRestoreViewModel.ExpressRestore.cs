/*
 * Runs an express restore of VMware backup sets on a background worker. If a VDDK download is
 * needed, it first asks the service for it over TCP and waits for the answer. It then resets the
 * session logs and the progress panel. For each backup set it reads backup.ini and the vmdk files,
 * creates the VM on the target host, and gathers every disk mapping (local vmdk path to
 * destination disk and VM moref) into one dictionary. DoVMExpressRestore groups those disks by
 * machine folder and uploads each disk on its own thread while it polls progress. It records
 * per-VM results in the shared success, failure and log lists, which the worker cleared at the
 * start and reads afterwards to build the summary popup, session log, XML record and
 * vmwRestoreLog.txt.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using IDComponent.TCP;
using TreeControls.Tree;
using System.IO;
using VmwareBackup;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using AdvanceBackup;
using BriveDor.ViewModels.BaseViewModels;
using System.Text;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System.Management;
using Vim25Api;
using System.Diagnostics;

namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel : BaseViewModel, ITreeModel
    {
        #region restore code
        /// <summary>
        /// Worker body. e.Argument must be a List&lt;string&gt; of backup-set paths relative to
        /// VMWareBackupSetFolder. If it is anything else, the foreach throws and the outer catch
        /// adds the error to the summary. UI-bound properties are set through uiContext.Send or the
        /// application dispatcher because this runs off the UI thread.
        /// </summary>
        private void bgVMwRestore_DoWorkBkp(object sender, DoWorkEventArgs e)
        {
            PopupResult popresult;
            #region Code To Show Restore SummarY

            // Declared outside the try so the finally block can show whatever summary text was
            // gathered, even after an exception or an early return.
            StringBuilder resultStringBuilder = new StringBuilder();
            #endregion
            try
            {
                #region Variables

                string moref = string.Empty;
                string sErrMsg = string.Empty;
                #endregion

                #region VDDK Download

                objUtil.Write_Trace("[VMWARETRACEBGEXPRESS]: Starts and check For the VddkDownload Required");
                // The download step is skipped entirely when no VDDK download is required or when
                // there is no UI context to report through.
                if (AdvanceBackupInterface.IsVddkDownloadRequired() && uiContext != null)
                {
                    // Switches the progress panel to a text-only state: counts, percent and times
                    // are hidden because the download gives no measurable progress.
                    VmwareRestoreProgressInstance.HeaderText = "Downloading Vddk file. Please wait. . .";
                    VmwareRestoreProgressInstance.IsCompletedRemainingFilesVisible = false;
                    VmwareRestoreProgressInstance.IsEstimatedTimeLeftVisible = false;
                    VmwareRestoreProgressInstance.IsProgressPercentVisible = false;
                    VmwareRestoreProgressInstance.IsRemainingFilesVisible = false;
                    VmwareRestoreProgressInstance.IsElapsedTimeVisible = false;
                    VmwareRestoreProgressInstance.FileName = "";
                    uiContext.Send(x => VMWareRestoreLabelText = "Downloading Vddk file. Please wait. . .", null);

                    try
                    {
                        string strIsVDDKDownload = string.Empty;
                        // Removes any leftover result file before the command is sent, so an old
                        // answer cannot end the wait loop below.
                        Util.DeleteFileEx(Util.GetAppDataPath() + "\\" + "IBCOMMON" + "\\" + "vddk.txt");
                        ObjUtil.Write_Trace("[VMWARETRACEBGEXPRESS]: VMwareControl.bgVMwRestore_DoWorkExpress: Download VDDK from service.");
                        // Both flags are cleared before subscribing and sending, and the handler
                        // is attached before SendMessage, so a fast reply is not lost.
                        bVDDKDownloadRespReceived = bVDDKDownLoadSuccess = false;
                        TCPClientWrapper.Instance.MessageReceived += new MessageReceivedEventHandler(Instance_MessageReceived);
                        TCPClientWrapper.Instance.SendMessage(new VDDKDownloadCommand(VMVersion));
                        StopServicePolling?.Invoke(this, new Util.StatusEventArgs("1"));

                        // Polls every 500 ms until either the service writes vddk.txt or the TCP
                        // handler sets bVDDKDownloadRespReceived, or the link to the service is
                        // gone (a stopped service neither writes nor replies). Only the literal text
                        // "true" (case and whitespace ignored) counts as success; an empty file ends
                        // the wait without success.
                        do
                        {
                            Thread.Sleep(500);

                            if (File.Exists(Util.GetAppDataPath() + "\\" + "IBCOMMON" + "\\" + "vddk.txt"))
                            {
                                strIsVDDKDownload = File.ReadAllText(Util.GetAppDataPath() + "\\" + "IBCOMMON" + "\\" + "vddk.txt");
                                Util.DeleteFileEx(Util.GetAppDataPath() + "\\" + "IBCOMMON" + "\\" + "vddk.txt");
                                if (String.IsNullOrEmpty(strIsVDDKDownload))
                                    break;

                                if (strIsVDDKDownload.Trim().ToLower() == "true")
                                    bVDDKDownLoadSuccess = true;

                                Thread.Sleep(1000);//adding delay to write logs properly after resuming from
                                break;
                            }

                        } while (!bVDDKDownloadRespReceived && TCPClientWrapper.Instance.IsConnected);

                        // Detached once the wait ends so later service messages no longer reach
                        // Instance_MessageReceived.
                        TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;

                        // In this method the success flag is set only by the file reading "true".
                        // A disconnect, an empty file or any other reply text leaves it false and
                        // stops the restore here. The return still runs the outer finally, which
                        // re-enables the UI and shows the (still empty) summary.
                        if (!bVDDKDownLoadSuccess)
                        {
                            ObjUtil.Write_Trace("VMWARETRACEBGEXPRESS:VMwareControl.bgVMwRestore_DoWorkExpress: Unable to Download or Unzip VDDK from service()");
                            BriveDorMessageBoxForm.Show("Could not start VDDK service while downloading or unzipping. Try again.", PopupType.information, WindowType.Normal, false);
                            return;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Any exception during the download stage also aborts the whole restore.
                        // It only writes a trace, with no message box.
                        ObjUtil.Write_Trace("Error in VMwareControl.bgVMwRestore_DoWork: Unable to Download or Unzip VDDK from service(). Reason: " + Ex.ToString());
                        return;
                    }
                }

                #endregion

                #region Start Log Writing
                if (uiContext != null)
                    uiContext.Send(x => VMWareRestoreLabelText = "VMware data Restore is in progress...", null);

                // These shared collections are reset per run. DoVMExpressRestore and the
                // VM-creation loop below append to them, and the summary and log sections read
                // them at the end.
                VmwarerestoreVMSuccess.Clear();
                VMwarerestoreVMFailure.Clear();
                VMWareRestoreLogList.Clear();
                VMWareAnyOneRestoreFail = false;
                VMWarestartTime = DateTime.Now.ToLocalTime();
                // Fills sVMWareSessionlog by ref with the timestamped session name. That name is
                // reused for the session log path, vmwrst.txt and the XML log record.
                Util.CreateTimeStampFile(ref sVMWareSessionlog);
                ObjUtil.Write_Log(string.Format("\\{0}\\{1}\\{2}\\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sVMWareSessionlog), "[HEADER:]", 0);
                String sFileData = string.Empty;
                // vmwrst.txt holds three lines: the backup-folder constant, the start time in
                // ticks, and the session log name.
                sFileData = IDComponent.Utility.Constants.VMWARE_BKP_FOLDER_BKP + "\n";
                sFileData += VMWarestartTime.Ticks + "\n";
                sFileData += sVMWareSessionlog + "\n";
                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "vmwrst.txt", sFileData, System.Text.Encoding.Unicode, false);
                #endregion
                #region Start Progress Writing
                // The progress reset is wrapped in an empty catch so a failure in the progress
                // view cannot stop the restore.
                try
                {
                    VmwareRestoreProgressInstance.HeaderText = "VMware restore is starting..";
                    VmwareRestoreProgressInstance.IsCompletedRemainingFilesVisible = true;
                    VmwareRestoreProgressInstance.IsEstimatedTimeLeftVisible = true;
                    VmwareRestoreProgressInstance.IsProgressPercentVisible = true;
                    VmwareRestoreProgressInstance.IsRemainingFilesVisible = true;
                    VmwareRestoreProgressInstance.IsElapsedTimeVisible = true;
                    VmwareRestoreProgressInstance.ElapsedTime = "00:00:00";
                    VmwareRestoreProgressInstance.ProgressPercent = "0%";
                    VmwareRestoreProgressInstance.ProgressBarValue = 0;
                    VmwareRestoreProgressInstance.EstimatedTimeLeft = "00:00:00";
                    VmwareRestoreProgressInstance.CompletedFiles = "0";
                    VmwareRestoreProgressInstance.RemainingFiles = "0";
                    VmwareRestoreProgressInstance.FileName = "";
                }
                catch (Exception)
                {
                }
                #endregion

                #region code for backup.ini, get list of disks for virtual machine form backup.ini and finally create VM in destination machine
                //code for backup.ini, get list of disks for virtual machine form backup.ini and finally create VM in destination machine
                VmwareStreamingClient objVMware = new VmwareStreamingClient();
                // Collects disks from every selected backup set, keyed by local vmdk path. Indexer
                // assignment means a repeated key keeps the last mapping. The keys are later
                // checked with File.Exists and looked up again in DoVMExpressRestore.
                var totalMappedDisks = new Dictionary<string, DiskMappingInfo>();
                // Running byte total of matched vmdk files across all sets. DoVMExpressRestore
                // uses it as the denominator for overall progress.
                long totalVmSize = 0;
                // Keyed by the "[folder] machine/file" form built below. DoVMExpressRestore looks
                // up each disk's own size through it.
                var totalVMWithSize = new Dictionary<string, long>();

                objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Restore List is gotta be verified");
                foreach (string selectedBackupSet in e.Argument as List<string>)
                {
                    try
                    {
                        // Keeps the last two path segments as the machine key. For example
                        // "sets\\web01\\set3" gives "web01/set3". A path with one segment is used
                        // unchanged.
                        var parts = selectedBackupSet.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                        var VMWarePath1 = parts.Length >= 2 ? string.Join("/", parts.Skip(parts.Length - 2)) : selectedBackupSet;

                        string sTargetMoref = SelectedEsxiHostForRestore;
                        // The last path segment serves both as the backup.ini section name
                        // searched for below and as the name passed to Get_Vm_For_Restore.
                        var backupInifileName = selectedBackupSet.Split( new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries ).Last();
                        string sSourceBkpPath = Path.Combine(VMWareBackupSetFolder, selectedBackupSet);
                        var totalVmdksizeList = new Dictionary<string, long>();
                        var mappedDisks = new Dictionary<string, string>();
                        var backupIniPath = sSourceBkpPath + "\\backup.ini";

                        // A set without backup.ini is skipped with no failure entry, so it appears
                        // in neither summary list.
                        if (!File.Exists(backupIniPath))
                            continue;

                        #region Disk contents processing



                        // Only subdirectories are searched (GetDirectories excludes the root), so
                        // vmdk files lying directly in sSourceBkpPath are not picked up.
                        string[] allVmdkFiles = Directory.GetDirectories(sSourceBkpPath, "*", SearchOption.AllDirectories)
                            .SelectMany(d => Directory.GetFiles(d, "*.vmdk", SearchOption.TopDirectoryOnly))
                            .ToArray();
                        objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Got the VMdkFiles");

                        List<VmdkDetail> vmdkList = allVmdkFiles.Select( fullPath =>
                        {
                            var pathParts = fullPath.Split( new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries );
                            int n = pathParts.Length;
                            // Builds a datastore-style name from the last three segments.
                            // "D:\\bk\\web01\\set3\\web01-flat.vmdk" gives "[set3]
                            // web01/web01-flat.vmdk". Paths with fewer than three segments keep
                            // the full path.
                            string formatted = n < 3 ? fullPath : "[" + pathParts[n - 2] + "] " + pathParts[ n - 3 ] + "/" + pathParts[ n - 1 ];

                            return new VmdkDetail
                            {
                                FullPath = fullPath,
                                FormattedVmdk = formatted
                            };
                        } ).ToList();


                        List<string> backupLines = new List<string>();

                        // Reads lines up to and including the "[<set name>]" header, matched
                        // case-insensitively after trimming. If the header never appears, the
                        // whole file is read.
                        using ( StreamReader sr = new StreamReader( backupIniPath ) )
                        {
                            string line;
                            while ( ( line = sr.ReadLine() ) != null )
                            {
                                backupLines.Add( line );
                                if ( line.Trim().Equals( "[" + backupInifileName + "]", StringComparison.OrdinalIgnoreCase ) )
                                    break;
                            }
                        }

                        objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Got the the backup ini file lines read to get the size of vmdk  ");

                        List<long> vmdkSizeList = new List<long>();

                        foreach ( var bLine in backupLines )
                        {
                            // Only lines containing ".vmdk=" (any case) are parsed for sizes. A
                            // zero or negative result is traced and ignored.
                            if ( bLine.ToLower().Contains( ".vmdk=" ) )
                            {
                                long vmdkSize = GetVmdkSize( bLine ); 
                                
                                if ( vmdkSize > 0 )
                                    vmdkSizeList.Add( vmdkSize );                                
                                else
                                    objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : details.FormattedVmdk " + bLine + " vmdkSize: " + vmdkSize.ToString());
                            }
                        }

                        // A vmdk file is kept only when its on-disk length equals a size listed in
                        // backup.ini. Each matched size is removed, so one listed size matches one
                        // file. With listed sizes [10,10,20] and files of 10, 10 and 30 bytes, the
                        // first two are kept and the third is dropped.
                        foreach ( var details in vmdkList )
                        {
                            try
                            {
                                if ( File.Exists( details.FullPath ) )
                                {
                                    FileInfo fileInfo = new FileInfo( details.FullPath );
                                    if ( vmdkSizeList.Contains( fileInfo.Length ) )
                                    {
                                        totalVmSize += fileInfo.Length;
                                        totalVmdksizeList.Add( details.FullPath, fileInfo.Length );
                                        totalVMWithSize.Add( details.FormattedVmdk, fileInfo.Length );
                                        vmdkSizeList.Remove( fileInfo.Length );
                                    }
                                }
                            }
                            catch ( Exception ex )
                            {
                                objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Exception Occured in GetVmdkSizeFromIni " + ex.Message);
                            }
                        }


                        #endregion
                        string vmName = string.Empty;

                        // Uses the NewVMName of the last selected VM whose MachineName equals the
                        // machine key (ordinal, case-sensitive) and whose new name is non-empty.
                        // Otherwise an empty name is passed.
                        if ( SelectedVMs.Count > 0 )
                        {
                            foreach ( var VMs in SelectedVMs )
                            {
                                if ( VMs.MachineName.Equals( VMWarePath1 ) && VMs.NewVMName.Length > 0 )
                                {
                                    vmName = VMs.NewVMName;
                                }
                            }
                        }

                        // Treated as failure when the call returns false or leaves any text in
                        // sErrMsg. On success, moref and mappedDisks come back by ref.
                        if ( !objVMware.Get_Vm_For_Restore( VMWareIPAdress, VMWareUserName, VMWarePassword, VMWarePort, backupInifileName, backupIniPath, vmName, ref moref, totalVmdksizeList, SelectedDataStoreForRestore, ref sErrMsg, ref mappedDisks, RestoreSettings, sTargetMoref ) || (sErrMsg != string.Empty))
                        {
                            string failureMessage = "Unable to create the Virtual machine: " + vmName + ". Unable to upload vmdk files. Reason: " + sErrMsg;

                            objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Aborting the opeartion as Vm creation failed for :" + vmName + " error is::" + sErrMsg);

                            // The failure is listed under vmName, which is an empty string when no
                            // new name was chosen.
                            VMWareAnyOneRestoreFail = true;
                            VMwarerestoreVMFailure.Add( vmName );
                            VMWareRestoreLogList.Add( failureMessage );
                        }
                        else
                        {
                            // Each disk of this VM is paired with the moref returned for it, so
                            // the upload stage knows which VM every disk belongs to.
                            foreach ( var map in mappedDisks)
                            {
                                totalMappedDisks[map.Key] = new DiskMappingInfo()
                                {
                                    DiskValue = map.Value,
                                    Moref = moref
                                };
                            }

                            objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : VM creation Succeeded:" + backupInifileName + " Adding to the MappedDisk");
                        }
                    }
                    catch ( Exception ex )
                    {
                        ObjUtil.Write_Trace("Exception occured while iterating the vmdklist " + ex.Message);
                    }
                }

                #endregion

                #region DoVMRestore
                // When no VM was created there is nothing to upload, and the summary then lists
                // only the creation failures.
                if (totalMappedDisks.Count > 0)
                {
                    VmwareRestoreProgressInstance.EstimatedTimeLeft = "Calculating...";
                    objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Start the DoVMExpressRestore");
                    DoVMExpressRestore(totalVmSize, totalMappedDisks, totalVMWithSize, objVMware);
                }
                #endregion

                #region Show Success/Failure Message Summay
               objUtil.Write_Trace("[VMWARETRACEBGEXPRESS] : Show Success/Failure Message Summary");
               // The summary is the localized heading, then the success names and then the failure
               // names, each joined with ", ". TrimEnd drops the trailing separator, so ["a","b"]
               // gives "a, b".
               resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY1") + Environment.NewLine + Environment.NewLine);
               if (VmwarerestoreVMSuccess.Count > 0)
               {
                   resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY2") + Environment.NewLine);
                   string strVMListSuccess = string.Empty;
                   foreach (var str in VmwarerestoreVMSuccess)
                   {
                       strVMListSuccess += str + ", ";
                   }

                   strVMListSuccess = strVMListSuccess.TrimEnd(',', ' ');
                   resultStringBuilder.Append(strVMListSuccess);
               }

               if (VMwarerestoreVMFailure.Count > 0)
               {
                   resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY3") + Environment.NewLine);
                   string strVMListFailure = string.Empty;
                   foreach (var str in VMwarerestoreVMFailure)
                   {
                       strVMListFailure += str + ", ";
                   }
                   strVMListFailure = strVMListFailure.TrimEnd(',', ' ');
                   resultStringBuilder.Append(strVMListFailure);
                   resultStringBuilder.Append(Environment.NewLine);
               }
                #endregion

                #region Create Log Files
               try
               {
                   // An empty log list with no failure recorded is still marked as a failure, so
                   // the XML record below gets status 0.
                   if (VMWareRestoreLogList.Count == 0 && !VMWareAnyOneRestoreFail)
                   {
                       VMWareAnyOneRestoreFail = true;
                   }

                   string finalError = string.Join("\n", VMWareRestoreLogList);
                   ObjUtil.Write_Log(string.Format("\\{0}\\{1}\\{2}\\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sVMWareSessionlog), finalError, 0);
                   // Status is 1 only when no failure was flagged. The count argument is the log
                   // list size divided by two with integer division, so 5 entries give 2.
                   ObjUtil.WriteToXMLFile(VMWarestartTime, DateTime.Now.ToLocalTime(), CurrentUserData.Username, sVMWareSessionlog,
                   VMWareAnyOneRestoreFail == false ? 1 : 0, VMWareRestoreLogList.Count / 2, 0, 0, 0, "VMware restore", "string", true, false);
                   ObjUtil.WriteFile_Append(Util.GetAppDataPath() + @"IBCOMMON\", "vmwRestoreLog.txt", string.Join("\n", VMWareRestoreLogList), Encoding.Unicode, false);
               }
               catch (Exception ex)
               {
                   ObjUtil.Write_Trace("[VMWARETRACEBGEXPRESS]:Exception occured while creating VMWare log " + ex.Message);
               }

               #endregion   
                // Hides the progress tab on the UI thread once the work finishes normally. The
                // finally block hides it again on every path.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    IsRestoreProgressTabVisible = false;
                    ObjUtil.Write_Trace("[VMWARETRACEBGEXPRESS]: Summary is shown successfully, Progress is removed and bgVMwRestore_DoWorkExpress is successfully: ");
                }));
            }
            catch (Exception ex)
            {
                // Errors escaping the main body are added to the summary text so the user sees
                // them in the popup.
                resultStringBuilder.Append(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_ERR") + ex.Message.ToString());
                ObjUtil.Write_Trace("[VMWARETRACEBGEXPRESS]: Exception occured in bgVMwRestore_DoWorkExpress: " + ex.Message);
            }
            finally
            {
                // Runs after success, caught errors and the early returns of the VDDK stage. It
                // restores the buttons and service status. Because Invoke is synchronous, the
                // worker waits while the summary popup is open, and choosing ViewLog sets the
                // service flag.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    IsRestoreProgressTextVisible = false;
                    IsRestoreProgressTabVisible = false;
                    ViewModelService.Instance.ServerRestoreStartStopStatus(false, string.Empty);
                    IsVMWareRestoreButtonEnabled = true;
                    popresult = BriveDorMessageBoxForm.ShowRestoreSummary(resultStringBuilder.ToString(), PopupType.question, WindowType.Normal, false);
                    if (popresult == PopupResult.ViewLog)
                    {
                        ViewModelService.Instance.IsViewLogClicked = true;
                    }
                }));
            }
        }
        #region Restore VM

        /// <summary>
        /// Uploads every mapped disk, grouped by machine folder, and records one success or failure
        /// per group. Each disk runs Restorevm on a separate thread while this thread repeatedly
        /// calls UpdateExpressRestoreProgress. machineCount, totalCount and previoussTransferbytes
        /// carry the completed-disk count, remaining-disk count and finished bytes between disks.
        /// Exceptions reaching the outer catch end all remaining groups, and results recorded so
        /// far are kept.
        /// </summary>
        private void DoVMExpressRestore( long totalVmSize, Dictionary<string, DiskMappingInfo> totalMappedDisks, Dictionary<string, long> totalVMWithSize, VmwareStreamingClient objVMware)
        {
            try
            {
                var sw = new Stopwatch();
                sw.Reset();
                sw.Start(); // Start the timer

                int machineCount = 0;
                // Counts disks, not VMs; it is decremented once per processed disk.
                int totalCount = totalMappedDisks.Count();
                long previoussTransferbytes = 0;
                Thread vminvokethread = null;
                // The group key is the third-from-last path segment, so
                // "D:\\bk\\web01\\set3\\web01-flat.vmdk" goes to group "web01". Shorter paths fall
                // into "UnknownVM".
                var vmGroups = totalMappedDisks.GroupBy(kvp => {
                    var parts = kvp.Key.Replace('\\', '/').Split('/');
                    return parts.Length >= 3 ? parts[parts.Length - 3] : "UnknownVM"; });
                objUtil.WriteTrace("[VMWARETRACEBGEXPRESS] : VMGroups are Created");
                foreach (var vmGroup in vmGroups )
                {
                    // The VM name used in messages comes from the first disk's destination path:
                    // the text between ']' and the first '/'. "[datastore1] web01-r/web01.vmdk"
                    // gives "web01-r". Without ']' or '/', extractedPath stays null.
                    var first = vmGroup.First();
                    string vmRefName = first.Value.DiskValue;
                    int start = vmRefName.IndexOf( ']' );
                    string extractedPath = null;
                    string morefValue = string.Empty;
                    // Reset once per group, not per disk, so a split failure on any disk marks the
                    // whole group as failed.
                    VmwareSplit.Instance.isSplitConsumptionFailed = false;//reset splitfailure before starting restore vmdkfiles
                    bool bVmdkMissing = false;
                    if ( start != -1 )
                    {
                        string afterBracket = vmRefName.Substring( start + 1 ).Trim();
                        int spaceAfterSlash = afterBracket.IndexOf( '/' );
                        if ( spaceAfterSlash != -1 )
                        {
                            extractedPath = afterBracket.Substring( 0, spaceAfterSlash );
                        }
                    }

                    foreach ( var map in vmGroup )
                    {
                        long currentVmdkSize = 0;
                        string disk = map.Key;
                        string destPathNew = string.Empty;
                        // Reset per disk. After the loop it holds the moref of the last disk
                        // processed, which the power-on step uses. If that disk's file was
                        // missing, the moref is empty.
                        morefValue = string.Empty;

                        if ( System.IO.File.Exists( disk ) )
                        {
                            VMWareRestoreLogList.Add(LocalizationUtility.GetLocalizationString("VMW_REST_STARTED") + destPathNew);
                            string sRestoreProgressFilePath = Path.Combine(CurrentUserData.ExePath, "bin", "VmwareRestoreProgress.txt");
                            if (System.IO.File.Exists(sRestoreProgressFilePath))
                            {
                                SecureFile.Delete(sRestoreProgressFilePath);
                            }
                           
                            try
                            {
                                // Finds this disk's size by matching its machine folder and file
                                // name, case-insensitively, against the "[x] dir/file" keys of
                                // totalVMWithSize. Without a match the size stays 0, and the disk
                                // then adds nothing to the transferred bytes.
                                var diskparts = disk.Replace('\\', '/').Split('/');
                                if (diskparts.Length >= 3)
                                {
                                    var machineName = diskparts[diskparts.Length - 3]; // "win2k3-x86_01-V(009)"
                                    var vmdkName = diskparts[diskparts.Length - 1]; // "win2k3-x64_01-flat.vmdk"

                                    foreach ( var kvp in totalVMWithSize )
                                    {
                                        // Extract "win2k3-x86_01-V(009)/win2k3-x64_01-flat.vmdk" part
                                        // "[datastore1] win2k3-x86_01-V(009)/win2k3-x64_01-flat.vmdk"
                                        int keyStart = kvp.Key.IndexOf( ']' );
                                        if ( keyStart >= 0 )
                                        {
                                            // Extract "win2k3-x86_01-V(009)/win2k3-x64_01-flat.vmdk"
                                            var keyParts = kvp.Key.Substring( keyStart + 1 ).Trim().Split( '/' );
                                            if (keyParts.Length >= 2)
                                            {
                                                var keyDir = keyParts[0]; // "win2k3-x86_01-V(009)"
                                                var keyFile = keyParts[1]; // "win2k3-x64_01-flat.vmdk"

                                                // path matching by directory and filename
                                                if (machineName.Equals(keyDir, StringComparison.OrdinalIgnoreCase) &&
                                                    vmdkName.Equals(keyFile, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentVmdkSize = kvp.Value;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                objUtil.WriteTrace("[VMWARETRACEBGEXPRESS] : totalVMWithSize list iterate and get the size ");
                            }
                            

                            try
                            {
                                try
                                {
                                    if ( totalMappedDisks.TryGetValue( map.Key, out var mapValue ) )
                                    {
                                        destPathNew = mapValue.DiskValue; // vadiskvalue
                                        morefValue = mapValue.Moref; //Moref
                                        // Restorevm receives the encrypted password, while
                                        // GetVmwareServiceInsance below receives VMWarePassword as
                                        // stored.
                                        var encPassword = objUtil.EncryptVmwarePassWord( VMWarePassword );

                                        // The upload runs on its own thread. This thread loops on
                                        // UpdateExpressRestoreProgress with no sleep until the
                                        // thread ends, and Join then ensures it has fully finished
                                        // before results are read.
                                        vminvokethread = new Thread( () => objVMware.Restorevm( VMWareIPAdress, VMWareUserName, encPassword, map.Key, morefValue, destPathNew, 0, currentVmdkSize, true ) );
                                        vminvokethread.Start();

                                        while ( vminvokethread.IsAlive )
                                        {
                                            UpdateExpressRestoreProgress( totalVmSize, previoussTransferbytes, currentVmdkSize, sw, machineCount, totalCount );
                                        }
                                        vminvokethread.Join();
                                    }
                                }
                                catch
                                {
                                    objUtil.WriteTrace("[VMWARETRACEBGEXPRESS] : Exxception in the Restorevm ");
                                }
                                 finally
                                {
                                    // The counters advance in finally, so a disk whose lookup
                                    // failed or whose upload threw still counts as processed.
                                    machineCount++;
                                    totalCount--;
                                    previoussTransferbytes += currentVmdkSize;
                                }

                                string VMRestoreSummary = string.Empty;

                                objUtil.WriteTrace("[VMWARETRACEBGEXPRESS] : Exsi restore thread to completed for " + destPathNew);
                                // A split failure gives the failure text; otherwise the completion
                                // text is used. The ORGNAME variants apply when the destination VM
                                // name differs from the backup's machine folder, that is, when the
                                // VM was restored under a new name.
                                if ( VmwareSplit.Instance.isSplitConsumptionFailed)
                                {
                                    if ( !string.IsNullOrEmpty( extractedPath ) && extractedPath != vmGroup.Key )
                                    {
                                        VMRestoreSummary = LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_FAILED_ORGNAME") + vmGroup.Key + LocalizationUtility.GetLocalizationString("UPDATED_VMNAME") + extractedPath + " Vmdk:" + destPathNew + " DestinationIP: " + VMWareIPAdress;
                                    }
                                    else
                                    {
                                        VMRestoreSummary = LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_FAILED") + extractedPath + " Vmdk:" + destPathNew + " DestinationIP: " + VMWareIPAdress;
                                    }
                                    VMRestoreSummary += Environment.NewLine + LocalizationUtility.GetLocalizationString("NETWORK_LICENSE_ISSUE");
                                }
                                else if ( !string.IsNullOrEmpty( extractedPath ) && extractedPath != vmGroup.Key )
                                {
                                    VMRestoreSummary = LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_COMPLETED_ORGNAME") + vmGroup.Key + LocalizationUtility.GetLocalizationString("UPDATED_VMNAME") + extractedPath + " Vmdk:" + destPathNew + " DestinationIP: " + VMWareIPAdress;
                                }
                                else
                                {
                                    VMRestoreSummary = LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_COMPLETED") + extractedPath + " Vmdk:" + destPathNew + " DestinationIP: " + VMWareIPAdress;
                                }
                                VMWareRestoreLogList.Add( VMRestoreSummary );
                            }
                            catch
                            { }
                        }
                        else
                        {
                            // A missing vmdk shows a popup and marks the group failed, but the
                            // remaining disks of the group are still uploaded.
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMWARE_VMDK_NOT_FOUND") + "\n" + disk, PopupType.information, WindowType.Normal, false);
                            bVmdkMissing = true;
                        }
                    }

                    // Power-on is attempted when no split failure occurred, even if a vmdk was
                    // missing. A new session is opened and closed for each group, and a message is
                    // logged only when the session could be obtained.
                    if (!VmwareSplit.Instance.isSplitConsumptionFailed && RestoreSettings.powerOnAfterRestore )
                    {
                        string sErrorMsg = string.Empty;
                        string strBasicMsg = string.Empty;
                        VimService vimService = null;
                        ServiceContent serviceContent = null;
                        VMWARETYPE vmwareType = VMWARETYPE.ESXI;
                        
                        objVMware.GetVmwareServiceInsance(VMWareIPAdress, VMWareUserName, VMWarePassword, VMWarePort, ref vimService, ref serviceContent, ref sErrorMsg, ref vmwareType);
                        
                        if (serviceContent != null)
                        {
                            ManagedObjectReference virtualMachineMoRef = new ManagedObjectReference();
                            virtualMachineMoRef.type = "VirtualMachine";                           
                            virtualMachineMoRef.Value = morefValue;
                            if ( objVMware.PowerOnVm(ref vimService, serviceContent, virtualMachineMoRef))
                            {
                                strBasicMsg = "Virtual machine: " + extractedPath +", is in PoweredOn state, Powering Off to proceed for restore";
                                objUtil.Write_Trace("Restored virtual machine is powered on");
                            }
                            else
                            {
                                strBasicMsg = "Virtual machine: " + extractedPath + ", failed to power on Restored virtual machine";
                                objUtil.Write_Trace("failed to power on Restored virtual machine");
                            }
                            objVMware.CloseVmwareSession(vimService, serviceContent);
                            VMWareRestoreLogList.Add(strBasicMsg);
                        }                       
                    }

                    // A group counts as restored only without a split failure and without a
                    // missing file. Exceptions from Restorevm are only traced and do not mark the
                    // group failed.
                    if ( !VmwareSplit.Instance.isSplitConsumptionFailed && !bVmdkMissing )
                    {
                        objUtil.WriteTrace("[VMWARETRACEBGEXPRESS] : VM Restored Successfully: "+ extractedPath);
                        VmwarerestoreVMSuccess.Add( extractedPath );
                    }
                    else
                    {
                        objUtil.WriteTrace("[VMWARETRACEBGEXPRESS] : VM Restorion failed:"+ extractedPath);
                        VMwarerestoreVMFailure.Add( extractedPath );
                        // The failure list also holds VM-creation failures added by the caller.
                        // The flag is set when its size equals the group count, for example 2
                        // groups with 2 recorded failures.
                        if ( VMwarerestoreVMFailure.Count == vmGroups.Count() )
                        {
                            VMWareAnyOneRestoreFail = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.ObjUtil.Write_Trace("Exception occured in DoVMExpressRestore: " + ex.Message);
                return;
            }    
        }
        #endregion
        #endregion
    }
}
