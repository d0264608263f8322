/*
 * Validates a Hyper-V restore request and writes its settings to an INI file. It then starts
 * either a cloud streaming restore on a background task or a local express restore through a
 * BackgroundWorker. The express path sends a command line to a helper executable over TCP and
 * polls its progress and result files until the result file appears. The shared flags
 * bHyperVRestoreSuccess, HyperVstrRestoreErrorMsg and HyperVRestoreisFinished are reset before
 * each run and read back from the result file. Also here: live form-validity tracking for the
 * selected VM rows and loading of the online device list for streaming restore.
 */
using IDComponent;
using IDComponent.AdvanceBackup.HyperV;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using BriveDor.ViewModels;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System.ComponentModel;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using TreeControls.Tree;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Handles the Restore Now command. It checks the user's choices, writes
        /// hyper_restore_streaming.ini, closes the popup and then hands off to the cloud or local
        /// express path. Each validation failure shows a message, turns the restore button back on
        /// and returns before any settings are written.
        /// </summary>
        private void HyperVRestoreNowCommandExecute(object o)
        {
            // Captures the UI thread's context so that later progress callbacks and background
            // work can post back to it.
            uiContext = SynchronizationContext.Current;
            string restoreDestinationMachine = string.Empty;
            string strRestoreType = string.Empty;
            string strBehaviourOptions = string.Empty;
            string strOverwrite = string.Empty;
            string strPowerOn = string.Empty;
            string DestinationMachine = string.Empty;
            string strSubType = string.Empty;
            List<string> machineList = new List<string>();
            // For cloud restores the button stays disabled until a validation failure or
            // completion turns it back on. The flag makes sure the TCP progress and completion
            // handlers are attached only once, however many times the command runs.
            if (IsRestoreFromCloud)
            {
                IsHyperVRestoreButtonEnabled = false;
                if (!IsHyperVRestoreProgressSubScribed)
                {
                    TCPClientOperations.Instance.RestoreProgressResponseReceived += RestoreProgressResponseReceived;
                    TCPClientOperations.Instance.RestoreCompletedMessageReceived += RestoreCompletedMessageReceived;
                    IsHyperVRestoreProgressSubScribed = true;
                }
            }

            try
            {
                // The input file passes the selected restore set to the restore process, and the
                // result file holds its outcome. The old result file is deleted so that a result
                // from an earlier run is not read as the outcome of this one.
                string strWriteFileHyperV = "HyperVStreamingRestoresetData";
                Util Obutil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath);
                string filepathHyperV = Obutil.APPDATA_PATH + Obutil.IBCOMMON + "\\" + CurrentUserData.Username + "\\" + strWriteFileHyperV + ".txt";//Input file for exe
                string filePath1 = Util.GetAppDataPath() + IBCOMMON + "\\" + CurrentUserData.Username + "\\HyperVStreamingRestoresetDataResult.txt";//Output file from exe
                if (System.IO.File.Exists(filePath1))
                {
                    SecureFile.Delete(filePath1);
                }

                List<string> VMFileListHyperV = new List<string>();
                string strWriteSettingFileHyperV = "hyper_restore_streaming.ini";
                // The INI sits in a per-user folder under AppPath, and that folder is created if
                // it is missing so the profile writes below have a place to go.
                string filepath1HyperV = CurrentUserData.AppPath + IBCOMMON + "\\" + CurrentUserData.Username + "\\" + strWriteSettingFileHyperV;
                string dir1 = Path.GetDirectoryName(filepath1HyperV);
                if (!Directory.Exists(dir1))
                {
                    Directory.CreateDirectory(dir1);
                }
                // VM restore branch: each row in VMNameRows maps a backed-up VM folder to the name
                // it should be restored as.
                if (IsHyperManagerRestoreSelected)
                {
                    // Only one restore may run at a time, so the request is refused while another
                    // restore is marked in progress.
                    if (ViewModelService.Instance.IsRestoreInProgress)
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_RESTORE"), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                        IsHyperVRestoreButtonEnabled = true;
                        return;
                    }
                    string msgSelectMachineHyp = string.Format(LocalizationUtility.GetLocalizationString("MSG_SEL_MACHINE_HYPERV_RESTORE"), Constants.HYPV_BKP_FOLDER);
                    List<string> hyperVMList = new List<string>();
                    if (IsRestoreFromCloud)
                    {
                        ReadHyperVFilePaths(filepathHyperV);
                        // The cloud VM list comes from SearchSelectedVms; with nothing selected
                        // the user is prompted and the restore stops.
                        hyperVMList = this.SearchSelectedVms;
                        if (!hyperVMList.Any())
                        {
                            BriveDorMessageBoxForm.Show(msgSelectMachineHyp, PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                            IsHyperVRestoreButtonEnabled = true;
                            return;
                        }

                        // Check for partial VM selection before proceeding
                        if (CheckForPartialHyperVDataSelection(hyperVMList))
                        {
                            IsHyperVRestoreButtonEnabled = true;
                            return;
                        }

                        // Persists the chosen VMs as the restore set under the
                        // HyperVStreamingRestoresetData name that the restore process reads.
                        ViewModelUtility.WriteRestoreSetData(hyperVMList, strWriteFileHyperV);
                    }
                    else if (IsRestoreFromLocal && IsStreamingExpressRestore)
                    {
                        // Delete old sch_term file if exists
                        if (System.IO.File.Exists(CurrentUserData.AppPath + "\\sch_term_hyperv.txt"))
                        {
                            // Removes the scheduler termination file for Hyper-V before an express
                            // restore so a leftover stop request cannot end the new run.
                            IDComponent.Utility.SecureFile.Delete(CurrentUserData.AppPath + "\\sch_term_hyperv.txt");
                        }
                        hyperVMList = HyperVVMSelectionList;
                    }

                    // Every row needs a non-blank Restore As name; the first blank one stops the
                    // whole restore.
                    foreach (var row in VMNameRows)
                    {
                        if (string.IsNullOrWhiteSpace(row.RestoreAs))
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_HYPERV_VM_RESTORE_AS"), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                            IsHyperVRestoreButtonEnabled = true;
                            return;
                        }
                    }

                    // Overwriting asks for explicit confirmation, since existing VMs are replaced
                    // and powered off; answering No aborts the restore.
                    if (OverwriteExistingVMs)
                    {
                        string message = LocalizationUtility.GetLocalizedMessage("LBLMSG1") + ": \n" +
                                            "* " + LocalizationUtility.GetLocalizationString("HYPERV_RST_OVERWRITE_VMDK") + "\n" +
                                            "* " + LocalizationUtility.GetLocalizationString("VMWARE_REST_OVERWRITE_PWROFF");
                        if (!BriveDorMessageBoxForm.ShowYesNoDialog(message, PopupType.QUESTION_MESSAGE, WindowType.NON_MODAL))
                        {
                            IsHyperVRestoreButtonEnabled = true;
                            return;
                        }
                    }
                    else
                    {
                        // Without overwrite, names are checked against the known VM list
                        // case-insensitively and lowercased, so they are also reported in
                        // lowercase. Each clashing name is listed once, and all of them are shown
                        // in one message.
                        List<string> existingVMs = new List<string>();
                        List<string> newVMNames = new List<string>();
                        foreach (var row in VMNameRows)
                        {
                            string tempName = row.RestoreAs.ToLowerInvariant();
                            if (HyperVControlViewModel.Instance.HyperVVMListDetails?.Any(vm => String.Equals(vm.Name, tempName, StringComparison.OrdinalIgnoreCase)) == true)
                            {
                                if (!existingVMs.Contains(tempName))
                                {
                                    existingVMs.Add(tempName);
                                }
                            }
                        }
                        if (existingVMs.Count > 0)
                        {
                            string existingVMsList = String.Join(Environment.NewLine, existingVMs);
                            BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("VMW_VM_ALREADY_EXISTS"), existingVMsList), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                            IsHyperVRestoreButtonEnabled = true;
                            return;
                        }

                        // Rejects duplicate target names within the request. Names are lowercased
                        // first, so "Web01" and "web01" count as the same name and the second one
                        // triggers the message.
                        foreach (var row in VMNameRows)
                        {
                            string tempName = row.RestoreAs.ToLowerInvariant();
                            if (newVMNames.Contains(tempName))
                            {
                                BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizationString("VMW_UNIQUE_NAME"), tempName), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                                IsHyperVRestoreButtonEnabled = true;
                                return;
                            }
                            newVMNames.Add(tempName);
                        }
                    }

                    // The settings file is deleted first so keys left from an earlier run, such as
                    // a SelectedVM entry for a VM no longer chosen, are not carried into this one.
                    if (File.Exists(filepath1HyperV))
                    {
                        SecureFile.Delete(filepath1HyperV);
                    }
                    strRestoreType = "VirtualEnvironment";
                    // Only this first write is checked. A failure throws, and the outer catch
                    // shows the error, clears the server restore status and turns the button back
                    // on.
                    if (!ObjUtil.WritePrivateProfileString("Streaming", "restoreType", strRestoreType, filepath1HyperV))
                    {
                        ObjUtil.Write_Trace("HyperV Restore: failed to write restore settings to " + filepath1HyperV);
                        throw new IOException("Unable to save the restore settings.");
                    }
                    ObjUtil.WritePrivateProfileString("Streaming", "BehaviourOptions", SelectedPowerAction.ToString(), filepath1HyperV);
                    ObjUtil.WritePrivateProfileString("Streaming", "PowerOnAfterRestore", PowerOnAfterRestore.ToString(), filepath1HyperV);
                    ObjUtil.WritePrivateProfileString("Streaming", "OverwriteExistingVMs", OverwriteExistingVMs.ToString(), filepath1HyperV);
                    // One SelectedVM entry per row: the key is the encoded backup folder name. The
                    // value is the Restore As name, or, when overwriting, the VM name derived from
                    // the folder so the original VM is targeted.
                    foreach (var row in VMNameRows)
                    {
                        if (!OverwriteExistingVMs)
                            ObjUtil.WritePrivateProfileString("SelectedVM", Util.EncodeIniToken(row.SelectedVM), Util.EncodeIniToken(row.RestoreAs), filepath1HyperV);
                        else
                            ObjUtil.WritePrivateProfileString("SelectedVM", Util.EncodeIniToken(row.SelectedVM), Util.EncodeIniToken(Util.HyperVFolderNameToVMName(row.SelectedVM)), filepath1HyperV);
                    }
                    IsHyperVRestoreButtonEnabled = true;
                }
                else if (IsVirtualDiskRestoreSelected)
                {
                    // Virtual disk branch: restores the disk files to a folder instead of
                    // registering VMs, and it has the same one-restore-at-a-time guard.
                    if (ViewModelService.Instance.IsRestoreInProgress)
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_RESTORE"), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                        IsHyperVRestoreButtonEnabled = true;
                        return;
                    }
                    string msgSelectFolderHyp = string.Format(LocalizationUtility.GetLocalizationString("MSG_SEL_HYPERV_FOLDER_RESTORE"), Constants.HYPV_BKP_FOLDER);
                    List<string> hyperVList = new List<string>();
                    if (IsRestoreFromCloud)
                    {
                        // Cloud disk restores need at least one restore set from
                        // GetRestoreSetList; otherwise the user is asked to pick a folder.
                        var restoreSets = GetRestoreSetList();
                        if (!restoreSets.Any())
                        {
                            BriveDorMessageBoxForm.Show(msgSelectFolderHyp, PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                            IsHyperVRestoreButtonEnabled = true;
                            return;
                        }
                    }
                    else if (IsRestoreFromLocal && IsStreamingExpressRestore)
                    {
                        hyperVList = HyperVVMSelectionList;
                    }

                    // A destination path is required for disk restores whatever the source.
                    if (string.IsNullOrWhiteSpace(RestoreDiskPath))
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_HYPERV_SEL_DEST_AS_DISK"), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                        IsHyperVRestoreButtonEnabled = true;
                        return;
                    }
                    if (File.Exists(filepath1HyperV))
                    {
                        SecureFile.Delete(filepath1HyperV);
                    }

                    // The virtualdisk type, the disk extension (subType) and the destination path
                    // are all the restore process gets for this mode.
                    strRestoreType = "virtualdisk";
                    if (!ObjUtil.WritePrivateProfileString("Streaming", "restoreType", strRestoreType, filepath1HyperV))
                    {
                        ObjUtil.Write_Trace("HyperV Restore: failed to write restore settings to " + filepath1HyperV);
                        throw new IOException("Unable to save the restore settings.");
                    }
                    strSubType = RestoreDiskExtension;
                    ObjUtil.WritePrivateProfileString("Streaming", "subType", strSubType, filepath1HyperV);
                    string RestoreDestination = RestoreDiskPath;
                    ObjUtil.WritePrivateProfileString("Streaming", "destination", RestoreDestination, filepath1HyperV);

                    IsHyperVRestoreButtonEnabled = true;
                }

                // The popup closes before the restore starts, so later progress shows on the
                // restore progress tab.
                ExecuteCloseHyperVPopup();

                // The cloud path marks the server restore as started, resets the progress view and
                // then runs RestoreNow on the thread pool.
                if (IsRestoreFromCloud)
                {
                    ViewModelService.Instance.ServerRestoreStartStopStatus(true, string.Format(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "Hyper-V")));
                    IsRestoreProgressTabVisible = true;
                    HyperVRestoreProgressInstance.IsElapsedTimeVisible = true;
                    HyperVRestoreProgressInstance.ProgressReset(false);
                    HyperVRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_INPROGRESS");
                    HyperVRestoreProgressInstance.FileName = "";
                    // Writes "0" to the per-user terminate file to clear any stop request left
                    // from before, so RestoreNow is not cancelled at once.
                    StopRestoreTransfer(false);
                    Task.Run(() => RestoreNow());
                }
                else if (IsRestoreFromLocal && IsStreamingExpressRestore)
                {
                    // The in-progress flag is set before the worker starts so a second click is
                    // refused at once. The worker gets the INI path as its argument.
                    ViewModelService.Instance.IsRestoreInProgress = true;
                    bgwHyperVRestoreExpress.RunWorkerAsync(filepath1HyperV);
                }
                // Resets the stored abort reason for restore to "0" at the start of each run.
                ObjUtil.WriteUserProfile(Util.GetAppDataPath() + "IBCOMMON\\", IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "ABORT_REASON_restore", "0");
            }
            catch (Exception ex)
            {
                // Any exception while preparing, including a failed settings write, ends here: it
                // is traced, shown to the user and the restore status is cleared.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreNowCommandExecute: " + ex.ToString());
                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMWARE_ERR_WHILE_RST") + ex.Message.ToString(), PopupType.INFORMATION_MESSAGE, WindowType.NON_MODAL);
                ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
                IsHyperVRestoreButtonEnabled = true;
            }
        }
        /// <returns>Result of restore operation</returns>
        private bool RestoreHyperVExpress(VMBackupInfo vmInfo, string strBackupDirPath, Stopwatch stopwatch, int nCompletedFiles, int nRemainingFiles)
        {
            // Restores one VM through the helper executable and blocks until the helper writes
            // hypvrest.txt. It returns true only when that file reports success. Progress is
            // pushed to CalculateHyperVRestoreProgress on each poll, and the size file carries the
            // bytes restored so far across successive calls.
            bool bResult = false;
            try
            {
                string appPath = CurrentUserData.ExePath + "\\";
                string cmdline = string.Empty;
                string strRestoreSourcePath = strBackupDirPath;
                string destdir = string.Empty;
                string recvspt = string.Empty;
                string strExeFileName = string.Empty;
                string strRFlag = string.Empty;
                string _common_path = string.Format("{0}{1}", Util.GetAppDataPath(), "IBCOMMON");
                string traceFileName = string.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), "IBCOMMON", "hypvrsterrorfile.txt");
                string hyperVTotalBkpSizeFile = string.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), "IBCOMMON", "hypvrstsizefile.txt");

                ObjUtil.Write_Trace("Entered HyperVControl.RestoreHyperV()");
                // Clears the error, launch-status and result files from any earlier run, then
                // recreates an empty launch-status file for the helper.
                Util.Delete(false, traceFileName);
                string filepathforLaunchforRestore = string.Format(@"{0}\{1}\{2}", Util.GetAppDataPath(), "IBCOMMON", "hypvrstLaunchStatus.txt");
                Util.Delete(false, filepathforLaunchforRestore);
                Util.DeleteFileEx(_common_path + @"\hypvrest.txt");

                if (!File.Exists(filepathforLaunchforRestore))
                {
                    SecureFile.CreateEmptyFile(filepathforLaunchforRestore);
                }

                // HypervInput.dat is rebuilt for each VM; the source path gets a trailing
                // backslash if it lacks one.
                string filepathforinput = string.Format(@"{0}\{1}", Util.GetAppDataPath(), "HypervInput.dat");
                Util.Delete(false, filepathforinput);
                if (!strRestoreSourcePath.EndsWith("\\")) strRestoreSourcePath += "\\";

                string metaFile = vmInfo.MetaDataFile;
                strRFlag = "-r";
                strExeFileName = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_HYPERVBKPEXE");
                cmdline = string.Format("\"{0}{1}\"", appPath, strExeFileName);
                ObjUtil.Write_Trace("Hyper-V Cmdline : " + cmdline);
                // Fields are separated by the backspace character, and a separator also follows
                // the last field. The order is VM name, VM ID, working folder, the trace, error
                // and status file names, the -r flag, the VM's backup folder and the metadata
                // file.
                string input = vmInfo.Name + '\b' + vmInfo.VMID + '\b' +
                                    _common_path + "\\" + '\b' +
                                    @"hypvrsttracefile.txt" + '\b' +
                                    @"hypvrsterrorfile.txt" + '\b' +
                                    @"hypvrststatusfile.txt" + '\b' +
                                    strRFlag + '\b' +
                                    string.Format(@"{0}\{1}\", strBackupDirPath, Util.ConvertMachineNameForHyperVStatic(vmInfo.Name)) + '\b' +
                                    metaFile + '\b';
                ObjUtil.Write_Trace("Hyper-V Input data for restore: " + input);
                // Written as UTF-16 (Encoding.Unicode), which is the encoding the input file uses.
                SecureFile.WriteAllText(filepathforinput, input, Encoding.Unicode);

                // Resets the shared result state so a value left from the previous VM cannot leak
                // into this one.
                HyperVRestoreisFinished = false;
                bHyperVRestoreSuccess = false;
                HyperVstrRestoreErrorMsg = string.Empty;
                if (File.Exists(_common_path + @"\hypvrest.txt"))
                {
                    ObjUtil.Write_Trace("Before starting restore. File exists and deleting the file. " + _common_path + @"\hypvrest.txt");
                    Util.DeleteFileEx(_common_path + @"\hypvrest.txt");
                }
                else
                {
                    ObjUtil.Write_Trace("Before starting restore. File NOT exists. " + _common_path + @"\hypvrest.txt");
                }

                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;
                ViewModelService.Instance.ServerRestoreStartStopStatus(true, string.Format(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "HyperV")));
                // Asks the service over TCP to launch the helper with the quoted executable path;
                // the rest of the method only watches files.
                TCPClientOperations.Instance.SendMessage(new HyperVRestoreCommand(cmdline));

                long bkpSize = 0;
                long prev = 0;
                long value = 0;
                long prevtotalProdInKB = 0;

                // The total size from HypervTotalSize.txt is the denominator for the progress bar;
                // it stays 0 if the file is missing.
                if (File.Exists(_common_path + @"\HypervTotalSize.txt"))
                {
                    using (StreamReader sr = new StreamReader(_common_path + @"\HypervTotalSize.txt"))
                    {
                        bkpSize = Convert.ToInt64(sr.ReadLine());
                        sr.Close();
                    }
                }
                long curLength = 0;
                // Polls every 500 ms and pumps Windows Forms messages between polls. The loop ends
                // only when hypvrest.txt appears, and any read error inside a poll is traced and
                // polling goes on.
                while (true)
                {
                    Thread.Sleep(500);
                    System.Windows.Forms.Application.DoEvents();
                    if (File.Exists(_common_path + @"\hypvrest.txt"))
                    {
                        ObjUtil.Write_Trace("hypvrest.txt exists inside loop. Hence breaking the loop. " + _common_path + @"\hypvrest.txt");
                        break;
                    }
                    try
                    {
                        // The base amount comes from the size file, which holds the bytes of VMs
                        // finished earlier. The helper's counter in HypervProgress.txt is added on
                        // top of it.
                        if (File.Exists(_common_path + @"\HypervProgress.txt"))
                        {
                            long restoredData = 0;
                            if (File.Exists(hyperVTotalBkpSizeFile))
                            {
                                using (StreamReader sr = new StreamReader(hyperVTotalBkpSizeFile))
                                {
                                    restoredData = Convert.ToInt64(sr.ReadLine());
                                    sr.Close();
                                }
                            }

                            // FileShare.ReadWrite lets the file be read while the helper still has
                            // it open for writing.
                            using (var fileStream = new FileStream(_common_path + @"\HypervProgress.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (var streamReader = new StreamReader(fileStream))
                            {
                                if (long.TryParse(streamReader.ReadToEnd(), out value))
                                {
                                    // A drop in the counter means the helper started counting
                                    // again, so the last value is banked. For example, readings
                                    // 100, 300, 50 give prevtotalProdInKB = 300, and restoredData
                                    // = base + 300 + 50.
                                    if (value < prev)
                                    {
                                        prevtotalProdInKB = prevtotalProdInKB + prev;
                                        prev = value;
                                    }

                                    if (prevtotalProdInKB > 0)
                                    {
                                        restoredData = restoredData + prevtotalProdInKB + value;
                                    }
                                    else
                                    {
                                        restoredData += value;
                                    }
                                    prev = value;
                                }
                            }

                            // curLength keeps the reported amount from ever going down: a lower or
                            // zero reading is replaced by the highest value seen so far.
                            if (restoredData > 0)
                            {
                                if (restoredData > curLength)
                                {
                                    curLength = restoredData;
                                }
                                else
                                {
                                    restoredData = curLength;
                                }
                            }
                            else if (restoredData == 0)
                            {
                                restoredData = curLength;
                            }
                            CalculateHyperVRestoreProgress(stopwatch, nCompletedFiles, nRemainingFiles, restoredData, bkpSize);
                        }
                    }
                    catch (Exception err)
                    {
                        ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(err));
                    }
                }
                ObjUtil.Write_Trace("hypvrest.txt exists after loop. ");
                // Waits 4 s after the result file appears before reading it, so the helper has
                // time to finish writing it.
                Thread.Sleep(4 * 1000);
                System.Windows.Forms.Application.DoEvents();
                if (File.Exists(_common_path + @"\hypvrest.txt"))
                {
                    // The progress file is deleted so the next VM's polling does not start from
                    // this VM's counter.
                    Util.DeleteFileEx(_common_path + @"\HypervProgress.txt");
                    string restoreResult = string.Empty;
                    try
                    {
                        restoreResult = File.ReadAllText(_common_path + @"\hypvrest.txt");
                    }
                    catch (Exception e)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreHyperV: " + e.Message.ToString());
                    }
                    if (!string.IsNullOrEmpty(restoreResult))
                    {
                        ObjUtil.Write_Trace(_common_path + @"\hypvrest.txt File content is: " + restoreResult);
                        // The result is matched by substring, case-insensitively and in order:
                        // "success", then "failed", then "cancelled". Text with none of these
                        // counts as not successful, with "Completed" as its message.
                        if (restoreResult.Trim().IndexOf("success", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bHyperVRestoreSuccess = true;
                            long restoredSizeForSucss = 0;
                            // After a success, the sizes of the .vhdx and .avhdx files in the VM's
                            // backup folder are added to the running total in the size file. That
                            // total becomes the base for the next VM's progress. The extension
                            // match is case-sensitive.
                            string vmDir = string.Format(@"{0}\{1}", strBackupDirPath, Util.ConvertMachineNameForHyperVStatic(vmInfo.Name));
                            if (File.Exists(hyperVTotalBkpSizeFile))
                            {
                                using (StreamReader sr = new StreamReader(hyperVTotalBkpSizeFile))
                                {
                                    restoredSizeForSucss = Convert.ToInt64(sr.ReadLine());
                                    sr.Close();
                                }
                            }
                            DirectoryInfo restoredifiles = new DirectoryInfo(vmDir);
                            foreach (FileInfo diskFile in restoredifiles.GetFiles())
                            {
                                if (diskFile.Name.EndsWith(".vhdx") || diskFile.Name.EndsWith(".avhdx"))
                                {
                                    restoredSizeForSucss += diskFile.Length;
                                }
                            }
                            SecureFile.WriteAllText(hyperVTotalBkpSizeFile, restoredSizeForSucss.ToString());
                        }
                        else if (restoreResult.Trim().IndexOf("failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Failure text is split on "::", and the part after the first
                            // separator is the reason. For example, "failed::turned on" gives the
                            // power-off message. With no separator, a generic configuration error
                            // is reported.
                            string[] failedmessages = restoreResult.Trim().Split(new string[] { "::" }, StringSplitOptions.None);
                            if (failedmessages.Count() > 1)
                            {
                                if (String.Equals(failedmessages[1].Trim(), "turned on", StringComparison.OrdinalIgnoreCase))
                                {
                                    bHyperVRestoreSuccess = false;
                                    HyperVstrRestoreErrorMsg = vmInfo.Name + ": Restore could not be completed because the virtual machine was not powered off. Power off the virtual machine and try again.";
                                }
                                else
                                {
                                    bHyperVRestoreSuccess = false;
                                    HyperVstrRestoreErrorMsg = vmInfo.Name + ": Restore could not be completed because " + failedmessages[1];
                                }

                            }
                            else
                            {
                                bHyperVRestoreSuccess = false;
                                HyperVstrRestoreErrorMsg = vmInfo.Name + ": Failed due to configuration error.";
                            }
                        }
                        else if (restoreResult.Trim().IndexOf("cancelled", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bHyperVRestoreSuccess = false;
                            HyperVstrRestoreErrorMsg = "Restore operation has been cancelled.";
                        }
                        else
                        {
                            bHyperVRestoreSuccess = false;
                            HyperVstrRestoreErrorMsg = "Completed";
                        }
                    }
                    else
                    {
                        ObjUtil.Write_Trace(_common_path + @"\hypvrest.txt File content is null.");
                        // An empty or unreadable result file leaves success false, since it was
                        // reset before launch, and sets the message to "Completed".
                        HyperVstrRestoreErrorMsg = "Completed";
                    }
                }
                else
                {
                    ObjUtil.Write_Trace("hypvrest.txt does not exists1");
                }
                // If the loop never saw a result file, or an exception was caught, the result
                // stays false.
                bResult = bHyperVRestoreSuccess;
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreHyperV: " + e.Message.ToString());
            }
            return bResult;
        }
        /// <summary>
        /// Writes the stop flag to restore_term_&lt;username&gt;.txt in AppPath: "3" asks a running
        /// restore to stop, "0" clears the request. A write failure is only traced.
        /// </summary>
        public void StopRestoreTransfer(bool stop)
        {
            try
            {
                ObjUtil.WriteintoUTF8file(CurrentUserData.AppPath, "restore_term_" + CurrentUserData.Username + ".txt", stop ? "3" : "0", true);
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.StopRestoreTransfer: " + e.Message.ToString());
            }
        }
        /// <summary>
        /// Returns the trimmed, non-empty lines of the file. A missing file is logged, and then
        /// File.ReadAllLines throws, so the catch returns an empty list; callers cannot tell a
        /// missing file from an empty one.
        /// </summary>
        public List<string> ReadHyperVFilePaths(string filePath)
        {
            List<string> hyperVPaths = new List<string>();

            try
            {
                if (!File.Exists(filePath))
                {
                    ObjUtil.Write_Trace($"File is not found ::{filePath}");
                }

                var lines = File.ReadAllLines(filePath);

                foreach (var line in lines)
                {
                    string trimmed = line.Trim();
                    if (!string.IsNullOrEmpty(trimmed))
                    {
                        hyperVPaths.Add(trimmed);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Error reading HyperV file: " + ex.Message);
            }

            return hyperVPaths;
        }
        /// <summary>
        /// Rebuilds SelectedVMs from the VM names of the checked tree nodes. Empty names are
        /// skipped, and repeats are dropped with an ordinal, case-sensitive HashSet.
        /// </summary>
        private void LoadSelectedVMsForOnline(List<string> backupPaths)
        {
            try
            {
                SelectedVMs.Clear();

                var machineNames = new HashSet<string>();

                foreach (var machineName in ExtractVmNamesFromCheckedNodes())
                {
                    if (string.IsNullOrEmpty(machineName)) continue;

                    // HashSet.Add returns false for a name already seen, so each machine name gets
                    // only one row.
                    if (machineNames.Add(machineName))
                    {
                        var vmModel = new VMDisplayModel
                        {
                            MachineName = machineName,
                            IsNewVM = false
                        };
                        // Each new row raises IsFormValid again when its own IsValid changes, so
                        // the bound form re-checks validity as the user edits.
                        vmModel.PropertyChanged += (s, e) =>
                        {
                            if (e.PropertyName == nameof(VMDisplayModel.IsValid))
                            {
                                RaisePropertyChanged(nameof(IsFormValid));
                            }
                        };
                        SelectedVMs.Add(vmModel);
                    }
                }

                // Both notifications are raised once after the rebuild, so the view picks up the
                // new list and its overall validity together.
                RaisePropertyChanged(nameof(SelectedVMs));
                RaisePropertyChanged(nameof(IsFormValid));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Exception in LoadSelectedVMs : " + ex.Message);
            }
        }
        /// <summary>
        /// Keeps the IsValid handlers in step with the collection: added rows are subscribed and
        /// removed rows unsubscribed. Form validity is refreshed once for the whole change.
        /// </summary>
        private void SelectedVMs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (VMDisplayModel item in e.NewItems)
                    {
                        item.PropertyChanged += VMItem_PropertyChanged;
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (VMDisplayModel item in e.OldItems)
                    {
                        item.PropertyChanged -= VMItem_PropertyChanged;
                    }
                }

                RaisePropertyChanged(nameof(IsFormValid)); // refresh once after VM list change
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace($"Exception in {nameof(SelectedVMs_CollectionChanged)} :" + ex.Message);
            }
        }
        /// <summary>
        /// Forwards only IsValid changes; other row properties do not affect the form's validity.
        /// </summary>
        private void VMItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(VMDisplayModel.IsValid))
                {
                    RaisePropertyChanged(nameof(IsFormValid)); //  get updated form validity
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace($"Exception in {nameof(VMItem_PropertyChanged)} :" + ex.Message);
            }
        }

        /// <summary>
        /// True only when every selected VM row is valid. All returns true for an empty list, so
        /// with no rows the form counts as valid.
        /// </summary>
        public bool IsFormValid
        {
            get
            {
                return SelectedVMs.All(vm => vm.IsValid);
            }
        }

        /// <summary>
        /// Loads the online device list for streaming restore and selects the first device.
        /// </summary>
        public async Task CloudRestoreCommandExecute(object o)
        {
            // Fetches the online devices and publishes them as the streaming-restore machine list.
            // The first device is selected, or null when the list is empty.
            try
            {
                ObservableCollection<ComboBoxItemDeviceID> machines = null;
                try
                {
                    // A failed device lookup is traced and becomes an empty list instead of an
                    // error, so the combo box is cleared rather than left stale.
                    machines = await GetOnlineDevicelist().ConfigureAwait(false);
                }
                catch (Exception listEx)
                {
                    ObjUtil.Write_UITrace($"HyperVRestoreViewModel.CloudRestoreCommandExecute - GetOnlineDevicelist failed: {listEx.Message}");
                    machines = null;
                }

                // ConfigureAwait(false) lets the await resume off the UI thread, so the bound
                // collection is replaced through the dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    StreamingRestoreMachineList = machines ?? new ObservableCollection<ComboBoxItemDeviceID>();
                });

                // SelectedMachine is assigned after the dispatcher call returns, on the thread the
                // await resumed on.
                ComboBoxItemDeviceID selected = StreamingRestoreMachineList.FirstOrDefault();

                SelectedMachine = selected;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.CloudRestoreCommandExecute: " + ex.Message);
            }
        }

    }

}
