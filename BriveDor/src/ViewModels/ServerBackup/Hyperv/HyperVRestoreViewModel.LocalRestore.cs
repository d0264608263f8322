/*
 * Runs Hyper-V restores from a local backup set and records their outcome. RestoreHyperV writes a
 * \b-separated input file, asks the service over TCP to start the restore executable, and then
 * polls files in the IBCOMMON app-data folder. Those files give progress until a result file
 * appears, and the result is turned into shared success and error fields.
 * HyperVLocalRestoreNowCommandExecute is the command entry point. It checks that a backup folder
 * and at least one checked VM exist, then either starts the background worker for a plain local
 * restore or opens the express-restore popup. GetExpressBackupDisks feeds
 * WriteExpressRestoreSessionLog, which writes one log entry per restored disk and a closing
 * summary.
 */
using IDComponent.TCP;
using IDComponent.Utility;
using IDComponent.AdvanceBackup.HyperV;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using TreeControls.Tree;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Restores one VM by handing the work to the external Hyper-V executable and waiting for
        /// it to finish. The outcome goes only to HyperVRestoreisFinished, bHyperVRestoreSuccess
        /// and HyperVstrRestoreErrorMsg; the returned value is false on every path. Any exception
        /// outside the polling loop is traced and the shared fields keep whatever values they had
        /// reached.
        /// </summary>
        private bool RestoreHyperV(VMBackupInfo vmInfo, string strBackupDirPath, Stopwatch stopwatch, int nCompletedFiles, int nRemainingFiles)
        {
            bool bRestoreToDifferentHost = false;
            try
            {
                string strExeLocation = CurrentUserData.ExePath + @"\";
                string strExePath = string.Empty;
                string strBackupDir = strBackupDirPath;
                string strMetaDataPath = string.Empty;
                string strOption = string.Empty;

                string strCmdOptions;

                // The executable and this method talk only through files in this folder: the
                // error, size, progress, launch-status and result (hypvrest.txt) files.
                string strIBCommonPath = String.Format(@"{0}{1}", Util.GetAppDataPath(), @"IBCOMMON");
                string strHypvErrorFile = String.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hypvrsterrorfile.txt");
                string strHypvSizeFile = String.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hypvrstsizefile.txt");

                ObjUtil.Write_Trace("Entered HyperVControl.RestoreHyperV()");
                // Output files left by an earlier run are removed first, so a stale hypvrest.txt
                // cannot end the wait loop below at once.
                Util.Delete(false, strHypvErrorFile);
                string strLaunchStatusFile = String.Format(@"{0}\{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hypvrstLaunchStatus.txt");
                Util.Delete(false, strLaunchStatusFile);
                Util.DeleteFileEx(strIBCommonPath + "\\hypvrest.txt");

                if (!File.Exists(strLaunchStatusFile))
                    SecureFile.CreateEmptyFile(strLaunchStatusFile);

                // The input path is fixed, and it is deleted before being rewritten so only this
                // VM's data is in it.
                string strIBDInputFile = string.Format(@"{0}\{1}", Util.GetAppDataPath(), @"HypervInput.dat");
                Util.Delete(false, strIBDInputFile);


                strMetaDataPath = vmInfo.MetaDataFile;
                strOption = "-r";





                strExePath = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_HYPERVBKPEXE");
                strCmdOptions = string.Format("\"{0}{1}\"", strExeLocation, strExePath);
                ObjUtil.Write_Trace(@"Hyper-V Cmdline : " + strCmdOptions);

                // Fields are separated by the \b character and each one, including the last, ends
                // with it. Order: VM name, VMID, IBCOMMON folder with trailing backslash, trace,
                // error and status file names, the "-r" option, the VM's backup folder and the
                // metadata file. For example, a VM with a given name and ID maps to
                // "<backupDir>\<converted name>_<VMID>\", the same folder that is scanned for disk
                // sizes after a success.
                string strData = vmInfo.Name + "\b" + vmInfo.VMID + "\b" + strIBCommonPath + "\\" + "\b" +
                                 "hypvrsttracefile.txt" + "\b" + "hypvrsterrorfile.txt" + "\b" + "hypvrststatusfile.txt" + "\b"
                                 + strOption + "\b" + String.Format(@"{0}\{1}_{2}\", strBackupDir, Util.ConvertMachineNameForHyperVStatic(vmInfo.Name), vmInfo.VMID) + "\b" +
                                 strMetaDataPath + "\b";

                ObjUtil.Write_Trace(@"Hyper-V Input data for restore: " + strData);
                // Write input to a dat file so that BigData path can be accomodated
                SecureFile.WriteAllText(strIBDInputFile, strData, Encoding.Unicode);
                // These shared fields are reset before launch because the background caller reads
                // them once this method returns.
                HyperVRestoreisFinished = false;
                bHyperVRestoreSuccess = false;
                HyperVstrRestoreErrorMsg = string.Empty;
                if (File.Exists(strIBCommonPath + "\\hypvrest.txt") == true)
                {
                    ObjUtil.Write_Trace("Before starting restore. File exists and deleting the file. " + strIBCommonPath + "\\hypvrest.txt");
                    Util.DeleteFileEx(strIBCommonPath + "\\hypvrest.txt");
                }
                else
                {
                    ObjUtil.Write_Trace("Before starting restore. File NOT exists. " + strIBCommonPath + "\\hypvrest.txt");
                }

                // The restore tab stays enabled while the restore runs.
                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;

                ViewModelService.Instance.ServerRestoreStartStopStatus(true, string.Format(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "HyperV")));

                // Only the quoted executable path goes over TCP; the restore parameters are read
                // by the executable from the input file written above.
                BriveDor.ViewModels.TCP.TCPClientOperations.Instance.SendMessage(new HyperVRestoreCommand(strCmdOptions));


                long HypervTotaldiskSize_vhd = 0;
                long previousfilesize = 0;
                long totalFileSize = 0;

                // The total disk size is read once, before polling, and is the denominator for
                // every progress update. If the file is missing the total stays 0.
                if (File.Exists(strIBCommonPath + "\\HypervTotalSize.txt"))
                {
                    using (StreamReader srttshs = new StreamReader(strIBCommonPath + "\\HypervTotalSize.txt"))
                    {
                        HypervTotaldiskSize_vhd = Convert.ToInt64(srttshs.ReadLine());
                        srttshs.Close();
                    }
                }
                // The only way out of this loop is for hypvrest.txt to appear. Each pass waits 500
                // ms and pumps Windows Forms messages so the UI keeps responding during the wait.
                while (true)
                {
                    Thread.Sleep(500);
                    System.Windows.Forms.Application.DoEvents();
                    if (File.Exists(strIBCommonPath + "\\hypvrest.txt") == true)
                    {
                        ObjUtil.Write_Trace("hypvrest.txt exists inside loop. Hence breaking the loop. " + strIBCommonPath + "\\hypvrest.txt");
                        break;
                    }

                    try
                    {

                        // Progress is only computed while HypervProgress.txt exists. The reported
                        // amount is the value in the size file plus the bytes done, as worked out
                        // below.
                        if (File.Exists(strIBCommonPath + "\\HypervProgress.txt") == true)
                        {
                            long dwHyperCurrentRestoreSize = 0;
                            if (File.Exists(strHypvSizeFile))
                            {
                                using (StreamReader srhrs = new StreamReader(strHypvSizeFile))
                                {
                                    dwHyperCurrentRestoreSize = Convert.ToInt64(srhrs.ReadLine());
                                    srhrs.Close();
                                }
                            }

                            using (FileStream fr = new FileStream(strIBCommonPath + "\\HypervProgress.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (StreamReader streamreader = new StreamReader(fr))
                                {
                                    // The progress file holds the byte count of the file now being
                                    // copied. A drop below the previous reading means a new file
                                    // has started, so the previous reading is added to the running
                                    // total. Example: readings 600, 900, then 200 give total 900
                                    // and current 900 + 200 = 1100 bytes, plus the size-file
                                    // value.
                                    long totalFileSize_tmp = Convert.ToInt64(streamreader.ReadLine());
                                    if (totalFileSize_tmp < previousfilesize)
                                    {
                                        totalFileSize = totalFileSize + previousfilesize;
                                        previousfilesize = totalFileSize_tmp;
                                    }
                                    if (totalFileSize > 0)
                                    {
                                        dwHyperCurrentRestoreSize = dwHyperCurrentRestoreSize + totalFileSize + totalFileSize_tmp;
                                    }
                                    else
                                    {
                                        dwHyperCurrentRestoreSize = dwHyperCurrentRestoreSize + totalFileSize_tmp;
                                    }
                                    previousfilesize = totalFileSize_tmp;
                                    streamreader.Close();
                                }
                            }

                            CalculateHyperVRestoreProgress(stopwatch, nCompletedFiles, nRemainingFiles, dwHyperCurrentRestoreSize, HypervTotaldiskSize_vhd);

                        }
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(ex));
                    }
                }
                ObjUtil.Write_Trace("hypvrest.txt exists after loop. ");
                // The 4-second pause after the result file appears gives the executable time to
                // finish writing it before it is read.
                Thread.Sleep(4000);
                System.Windows.Forms.Application.DoEvents();

                if (File.Exists(strIBCommonPath + "\\hypvrest.txt") == true)
                {


                    // The progress file is removed so a later restore does not start from this
                    // run's byte counts.
                    Util.DeleteFileEx(strIBCommonPath + "\\HypervProgress.txt");

                    string strLine = String.Empty;


                    try
                    {
                        strLine = File.ReadAllText(strIBCommonPath + "\\hypvrest.txt");
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreHyperV: " + ex.Message.ToString());
                    }
                    if (string.IsNullOrEmpty(strLine) is false)
                    {
                        ObjUtil.Write_Trace(strIBCommonPath + "\\hypvrest.txt File content is: " + strLine);

                        // The result text is matched as a case-insensitive substring in a fixed
                        // order: "success", then "failed", then "cancelled". The first match wins.
                        if (strLine.Trim().IndexOf("success", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bHyperVRestoreSuccess = true;

                            // After a success, the sizes of the .vhdx and .avhdx files in the VM
                            // folder are added to the size file's value and written back. Later
                            // restores in the same run then start from the larger base.
                            long lTotalSize = 0;
                            string strDir = strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID;
                            if (File.Exists(strHypvSizeFile))
                            {
                                using (StreamReader srrhsf = new StreamReader(strHypvSizeFile))
                                {
                                    lTotalSize = Convert.ToInt64(srrhsf.ReadLine());
                                    srrhsf.Close();
                                }
                            }

                            DirectoryInfo directoryInfo = new DirectoryInfo(strDir);
                            foreach (FileInfo fi in directoryInfo.GetFiles())
                            {
                                if (fi.Name.EndsWith(".vhdx") || fi.Name.EndsWith(".avhdx"))
                                {
                                    lTotalSize = lTotalSize + fi.Length;
                                }
                            }
                            SecureFile.WriteAllText(strHypvSizeFile, lTotalSize.ToString());


                        }
                        else if (strLine.Trim().IndexOf("failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // A failure line may carry a reason after "::". For example,
                            // "failed::turned on" gives the power-off message, and "failed::disk
                            // busy" gives "...because disk busy". With no "::" the message is a
                            // configuration error.
                            string[] ReasonArr = strLine.Trim().Split(new string[] { "::" }, StringSplitOptions.None);
                            if (ReasonArr.Count() > 1)
                            {
                                if (string.Equals(ReasonArr[1].Trim(), "turned on", StringComparison.OrdinalIgnoreCase))
                                {
                                    bHyperVRestoreSuccess = false;
                                    HyperVstrRestoreErrorMsg = vmInfo.Name + ": Restore could not be completed because the virtual machine was not powered off. Power off the virtual machine and try again.";
                                }
                                else
                                {
                                    bHyperVRestoreSuccess = false;
                                    HyperVstrRestoreErrorMsg = vmInfo.Name + ": Restore could not be completed because " + ReasonArr[1].Trim();
                                }
                            }
                            else
                            {
                                bHyperVRestoreSuccess = false;
                                HyperVstrRestoreErrorMsg = vmInfo.Name + ": Failed due to configuration error.";
                            }
                        }
                        else if (strLine.Trim().IndexOf("cancelled", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bHyperVRestoreSuccess = false;
                            HyperVstrRestoreErrorMsg = "Restore operation has been cancelled.";
                        }
                        else
                        {
                            // Text matching none of the keywords is reported as "Completed", but
                            // bHyperVRestoreSuccess stays false.
                            bHyperVRestoreSuccess = false;
                            HyperVstrRestoreErrorMsg = "Completed";
                        }
                    }
                    else
                    {
                        ObjUtil.Write_Trace(strIBCommonPath + "\\hypvrest.txt File content is null.");
                        HyperVstrRestoreErrorMsg = "Completed";
                    }
                }
                else
                {
                    ObjUtil.Write_Trace("hypvrest.txt does not exists1");
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreHyperV: " + ex.Message.ToString());
            }
            return bRestoreToDifferentHost;
        }

        /// <summary>
        /// Lists the disk files, as name and byte length, that an express backup holds for one VM.
        /// The VM folder is the backup path plus the converted machine name, with no VMID suffix.
        /// If backup.ini gives a non-empty Allvhds/list value, only files named in it (compared
        /// case-insensitively) are included; otherwise every disk found is included. Any error,
        /// such as a missing folder, is traced and the list gathered so far is returned, which can
        /// be empty.
        /// </summary>
        private List<KeyValuePair<string, long>> GetExpressBackupDisks(string strBackupDirPath, string vmName)
        {
            var result = new List<KeyValuePair<string, long>>();
            try
            {
                string vmBackupDir = strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmName);
                HashSet<string> vhdAllowList = null;
                string backupIniPath = vmBackupDir + "\\backup.ini";
                if (File.Exists(backupIniPath))
                {
                    string listVal = ObjUtil.ReadIniFile(backupIniPath, "Allvhds", "list");
                    if (!string.IsNullOrWhiteSpace(listVal))
                    {
                        // Entries in the ini value are separated by the 0x06 control character.
                        // Empty entries are dropped, and a duplicate only appears once in the set.
                        var parts = listVal.Split(new[] { '\x06' }, StringSplitOptions.RemoveEmptyEntries);
                        vhdAllowList = new HashSet<string>(parts, StringComparer.OrdinalIgnoreCase);
                    }
                }

                // The "*.vhd*" search runs through subfolders as well. The case-sensitive suffix
                // check then keeps only .vhd and .vhdx, so .avhdx differencing disks and
                // upper-case extensions are left out.
                foreach (System.IO.FileInfo fi in new System.IO.DirectoryInfo(vmBackupDir).EnumerateFiles("*.vhd*", System.IO.SearchOption.AllDirectories))
                {
                    if (fi.Name.EndsWith(".vhdx") || fi.Name.EndsWith(".vhd"))
                    {
                        bool include = vhdAllowList == null || vhdAllowList.Contains(fi.Name);
                        if (include)
                            result.Add(new KeyValuePair<string, long>(fi.Name, fi.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("HyperVRestoreViewModel.GetExpressBackupDisks - unable to list disks of " + vmName + " : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Writes the restore session log for an express restore and reports disk counts through
        /// the out parameters. Every disk of a VM takes that VM's single bSuccess flag, so a VM is
        /// counted as all restored or all failed. Example: VM A succeeds with disks of 10 GB and 5
        /// GB, and VM B fails with no disks found. That gives 3 total, 2 restored, 1 failed and 15
        /// GB restored.
        /// </summary>
        private void WriteExpressRestoreSessionLog(string strBackupDirPath, DateTime endTime, List<RestoreDetails> restoreDetails,
            bool cancelled, out int totalDisks, out int restoredDisks, out int failedDisks)
        {
            totalDisks = 0;
            restoredDisks = 0;
            failedDisks = 0;
            long restoredBytes = 0;

            // The path begins with a backslash and ends in the sHyperVSessionlog file name under
            // Session\Restore in the current user's app-data folder.
            string sessionLogPath = string.Format(@"\{0}\{1}\{2}\{3}",
                Util.CurrentUser(Util.GetAppDataPath()),
                "Session",
                "Restore",
                sHyperVSessionlog);

            Action<string> wInfoLog = (text) => ObjUtil.Write_Log(sessionLogPath, text, WriteType.Information);
            Action<string> wFail = (text) => ObjUtil.Write_Log(sessionLogPath, text, WriteType.Error);
            const string logDateFmt = "MM-dd-yyyy H:mm:ss";

            wInfoLog(Util.ProductName + " " + LocalizationUtility.GetLocalizedMessage("MSG_EMAIL_VERSION")
                + Util.GetAppVersion() + " " + LocalizationUtility.GetLocalizedMessage("MSG_EMAIL_RELEASEDATE")
                + Util.GetReleaseDate());
            wInfoLog(LocalizationUtility.GetLocalizedMessage("LOG_MSG_REST_OP"));
            wInfoLog(LocalizationUtility.GetLocalizedMessage("USRNAME") + ": " + CurrentUserData.Username);
            wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_LOG_START_TIME") + HyperVstartTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            // The restore location line only tells overwrite mode apart from restoring as a new VM
            // on this host.
            wInfoLog(LocalizationUtility.GetLocalizedMessage("LBL_RESTORELOCATION_MAINUIRSTFRM") + " :'" + (OverwriteExistingVMs ? "Existing virtual machine (overwrite)" : "New virtual machine on this Hyper-V host") + "'");
            wInfoLog(LocalizationUtility.GetLocalizedMessage("LOG_MSG_REST_CONT"));

            foreach (var detail in restoreDetails)
            {
                string itemName = "/" + Constants.HYPV_BKP_FOLDER + "/" + detail.vmName + "/";
                string keyPrefix = "/" + detail.vmName + "/";
                string restoredTo = string.Empty;
                // A "-> new name" suffix is added only when restoring as new VMs and the matching
                // row has a non-blank RestoreAs value. Rows are matched case-insensitively on the
                // first VM name that fits.
                if (!OverwriteExistingVMs && VMNameRows != null)
                {
                    var row = VMNameRows.FirstOrDefault(r => string.Equals(r.SelectedVM, detail.vmName, StringComparison.OrdinalIgnoreCase));
                    if (row != null && !string.IsNullOrWhiteSpace(row.RestoreAs))
                        restoredTo = row.RestoreAs.Trim();
                }
                wInfoLog(itemName + (restoredTo.Length > 0 ? " -> " + restoredTo : string.Empty));
                var diskList = GetExpressBackupDisks(strBackupDirPath, detail.vmName);
                bool success = detail.bSuccess;
                // When the whole operation was cancelled, that text replaces each VM's own error.
                // A blank error becomes "Restore failed.".
                string failureText = cancelled ? "Restore operation has been cancelled."
                    : (string.IsNullOrWhiteSpace(detail.sError) ? "Restore failed." : detail.sError.Trim());

                // When no disk files can be listed, the VM still counts as one item, so it appears
                // in the log and the totals. No bytes are added for it.
                if (diskList.Count == 0)
                {
                    totalDisks++;
                    string line = "[Full Restore] " + "[" + keyPrefix + "]";
                    if (success)
                    {
                        restoredDisks++;
                        ObjUtil.Write_Log(sessionLogPath, line, WriteType.Success);
                    }
                    else
                    {
                        failedDisks++;
                        wFail("[ERROR] ["
                            + DateTime.Now.ToString(logDateFmt, CultureInfo.InvariantCulture) + "] ["
                            + line + " Reason: " + failureText + "]");
                    }
                }
                else
                {
                    foreach (var kv in diskList)
                    {
                        totalDisks++;
                        string displayName = "[" + keyPrefix + kv.Key + "]";
                        string lineDisk = "[Full Restore] " + displayName + "[Size: " + Util.FormatSize(kv.Value) + "]";
                        if (success)
                        {
                            restoredDisks++;
                            restoredBytes += kv.Value;
                            ObjUtil.Write_Log(sessionLogPath, lineDisk, WriteType.Success);
                        }
                        else
                        {
                            failedDisks++;
                            wFail("[ERROR] ["
                                + DateTime.Now.ToString(logDateFmt, CultureInfo.InvariantCulture) + "] ["
                                + lineDisk + " Reason: " + failureText + "]");
                        }
                    }
                }
            }

            wInfoLog("SUMMARY:");
            wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_LOG_START_TIME") + HyperVstartTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_LOG_END_TIME") + endTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_LOG_FILES_CONSIDERED_FOR_REST") + totalDisks.ToString());
            // The "already present at location" count is always written as 0 for these restores.
            wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_LOC") + 0.ToString());
            // The word "file" is singular only when exactly one disk was restored. The failed line
            // is written only when at least one disk failed.
            wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_FILES_NOW_RESTORE") + restoredDisks.ToString()
                + (restoredDisks == 1 ? " " + LocalizationUtility.GetLocalizedMessage("FILE") + " (" : " " + LocalizationUtility.GetLocalizedMessage("MSG_FLS") + " (")
                + Util.FormatSize(restoredBytes) + ")");
            if (failedDisks > 0)
                wInfoLog(LocalizationUtility.GetLocalizedMessage("MSG_FILES_FAIL_RESTORE") + failedDisks.ToString());
        }

        /// <summary>
        /// Handles the Restore Now command. Nothing starts unless a backup set folder is chosen and
        /// at least one VM in HyperVRestoreVMDetails is checked. Any exception puts the progress UI
        /// back to idle and reports the restore as stopped.
        /// </summary>
        private void HyperVLocalRestoreNowCommandExecute(object o)
        {
            try
            {
                if (string.IsNullOrEmpty(HyperVBackupSetFolder))
                {
                    BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizationString("MSG_HYP_SEL_DIR"), IDComponent.Utility.Constants.HYPV_BKP_LOCAL_FOLDER, IDComponent.Utility.Constants.HYPV_BKP_FOLDER), PopupType.InformationWindow, WindowType.IDMessageBoxX);
                    return;
                }

                // A plain local restore needs the user to confirm, then runs on bgwHyperVRestore.
                if (isStreamingExpressRestore is false)
                {
                    objUtil.WriteTrace("Restoring Hyper-V Local Backup");

                    HyperVRestoreLogList.Clear();

                    HyperVVMSelectionList.Clear();
                    // Each entry is the display name cut before " (" followed by \b and the VMID.
                    // A checked name without " (" makes Substring throw, and the catch below
                    // resets the UI.
                    HyperVVMSelectionList = HyperVRestoreVMDetails.Cast<VMBackupInfo>().Where(node => node.Ischecked == true).Select(node => node.Name.Substring(0, node.Name.IndexOf(" (")) + "\b" + node.VMID).ToList();

                    if (HyperVVMSelectionList != null && HyperVVMSelectionList.Count > 0)
                    {
                        if (BriveDorMessageBoxForm.ShowYesNoDialog(IDComponent.AppResource.MKeys.HYPERV_MSG_VM, PopupType.QuestionWindow, WindowType.IDMessageBoxX) == true)
                        {
                            bgwHyperVRestore.RunWorkerAsync();
                        }
                    }
                    else
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_HYP_SEL_VM_RST"), PopupType.InformationWindow, WindowType.IDMessageBoxX);
                    }
                }
                else
                {
                    objUtil.WriteTrace("Restoring Hyper-V Express Backup");


                    HyperVVMSelectionList.Clear();
                    HyperVRestoreLogList.Clear();

                    var win = System.Windows.Application.Current.MainWindow;
                    // Express restore keeps the full display names and collects the selected VMs.
                    // It then opens the Hyper-V popup with the main window as its parameter, where
                    // the rest of the restore is chosen.
                    HyperVVMSelectionList = HyperVRestoreVMDetails.Cast<VMBackupInfo>().Where(node => node.Ischecked == true).Select(node => node.Name).ToList();

                    if (HyperVVMSelectionList != null && HyperVVMSelectionList.Count > 0)
                    {
                        GetSelectedVirtualMachinesAsync();
                        ShowHyperVpopupCommand.Execute(win);
                    }
                    else
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_HYP_SEL_VM_RST"), PopupType.InformationWindow, WindowType.IDMessageBoxX);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreNowCommandExecute: " + ex.Message.ToString());

                // The reset brings the progress view back to its idle backup state, so a failed
                // start does not leave the UI showing a restore in progress.
                IsHyperVRestorePregressTextVisible = false;
                IsProgressTabVisible = false;
                HyperVRestoreCancelled = false;
                HyperVRestoreProgressInstance.ProgressReset(true);
                HyperVRestoreProgressInstance.IsBackupProgress = true;

                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;

                ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
            }
        }
    }
}
