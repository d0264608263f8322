/*
 * Runs an express Hyper-V restore on a background worker thread and then resets the view when the
 * worker finishes. DoWork resolves the backup-set folder, turning a network drive letter into a
 * UNC path after a credential dialog. It writes the session log header and job file and totals the
 * virtual disk sizes. It then restores each selected VM in turn and builds a per-VM summary for
 * the session log, the XML report and a message box. It reads HyperVRestoreCancelled,
 * bHyperVRestoreSuccess and HyperVstrRestoreErrorMsg after each per-VM restore. The completion
 * handler runs after every DoWork exit, including early returns, and clears the cancel flag for
 * the next run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using IDComponent.Utility;
using IDComponent.AdvanceBackup.HyperV;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, TreeControls.Tree.ITreeModel
    {
        #region HyperV Express Restore

        /// <summary>
        /// Runs on the BackgroundWorker thread, so every dialog goes through Dispatcher.Invoke,
        /// which blocks until the UI thread has finished it. e.Argument must be the catalog file
        /// path as a string; any other type makes the cast throw, and the outer catch only logs it
        /// and removes the progress files.
        /// </summary>
        private void bgwHyperVRestoreExpress_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool Restored = false;
                Dictionary<string, string> FailedVms = new Dictionary<string, string>();
                List<RestoreDetails> lstRestoreDetails = new List<RestoreDetails>();

                string strDestination = string.Empty;
                // The same catalog path is given to every VM as its MetaDataFile; a null argument
                // is passed on as null.
                string CatalogFile = (string)e.Argument;
                string strSourceVMFolder = _hyperVBackupSetFolder;
                // strDestination keeps the folder exactly as configured, while strSourceVMFolder
                // may be rewritten to a UNC path below; both are checked later when looking for
                // each VM's backup.ini.
                strDestination = strSourceVMFolder;
                #region check unc

                // A path starting with a backslash is taken to be UNC already and skips drive
                // mapping. For an empty folder string, indexing the first character throws and the
                // outer catch handles it.
                if (!strSourceVMFolder.StartsWith(@"\"))
                {
                    string strSourceVMFile = strSourceVMFolder;
                    string sDestDriveLetter = strSourceVMFile[0].ToString();

                    // Only a path whose first character is a letter is checked as a possible
                    // mapped network drive; local drives go through unchanged.
                    if (Char.IsLetter(sDestDriveLetter, 0))
                    {
                        DriveInfo objDestDriveInfo = new DriveInfo(sDestDriveLetter);

                        if (objDestDriveInfo.DriveType == DriveType.Network)
                        {
                            string strUNCPath = ObjUtil.LetterToUNCPath(sDestDriveLetter);
                            // If the drive letter cannot be resolved to a UNC path, the user is
                            // told and DoWork ends before any log or progress file is created;
                            // RunWorkerCompleted still resets the UI.
                            if (string.IsNullOrEmpty(strUNCPath.Trim()))
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_VMREST_UNCERROR") + sDestDriveLetter, IDUserControlLib.ViewModels.MessageBoxServices.PopupType.INFORMATION, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.DEFAULT);
                                }));
                                return;
                            }
                            else
                            {
                                // Substring(2) drops the drive letter and colon, for example
                                // "Z:\Backups" with Z mapped to "\\host\share" becomes
                                // "\\host\share\Backups".
                                strSourceVMFile = strUNCPath + strSourceVMFile.Substring(2);
                                ObjUtil.Write_Trace("HyperVRestore UNC Path - Old: " + strSourceVMFile);
                                bool bMapDriveDeclined = false;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow objMapDriveAuth = new IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow(sDestDriveLetter, strUNCPath, true);
                                    // The dialog is owned by the window whose ToString is
                                    // "BriveDor.Shell"; if several match, the last one wins, and
                                    // if none match it opens without an owner.
                                    foreach (Window ownr in Application.Current.Windows)
                                    {
                                        if (ownr.ToString().Equals("BriveDor.Shell"))
                                        {
                                            objMapDriveAuth.Owner = ownr;
                                        }
                                    }

                                    objMapDriveAuth.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    objMapDriveAuth.ShowDialog();
                                    // The result is read from the dialog's DataContext only after
                                    // the modal ShowDialog call has returned.
                                    IDUserControlLib.ViewModels.Folder_Selection.MapDriveAuthWindowViewModel objMapDriveResult = (IDUserControlLib.ViewModels.Folder_Selection.MapDriveAuthWindowViewModel)objMapDriveAuth.DataContext;
                                    if (!objMapDriveResult.Result)
                                    {
                                        ObjUtil.Write_Trace("result " + objMapDriveResult.Result.ToString());
                                        // This return leaves only the dispatched action, not
                                        // DoWork. The flag set here makes DoWork return after
                                        // the dispatched action finishes.
                                        bMapDriveDeclined = true;
                                        return;
                                    }
                                    // When the user entered a different share than the mapped one,
                                    // only the UNC prefix is swapped, so the relative folder part
                                    // is kept.
                                    if (!string.IsNullOrEmpty(objMapDriveResult.UNCPath) && objMapDriveResult.UNCPath != strUNCPath)
                                    {
                                        strSourceVMFile = strSourceVMFile.Replace(strUNCPath, objMapDriveResult.UNCPath);
                                    }
                                }));
                                if (bMapDriveDeclined)
                                {
                                    return;
                                }
                                ObjUtil.Write_Trace("HyperVRestore UNC Path: After update: " + strSourceVMFile);
                                // From here on strSourceVMFolder holds the UNC form, and it is
                                // used for sizing, for finding backup.ini and as the restore
                                // source.
                                strSourceVMFolder = strSourceVMFile;
                            }
                        }
                    }
                }
                #endregion

                HyperVstartTime = DateTime.Now.ToLocalTime();
                // CreateTimeStampFile updates sHyperVSessionlog by ref, and the header is then
                // written under the current user's Session\Restore folder with that name.
                Util.CreateTimeStampFile(ref sHyperVSessionlog);
                ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sHyperVSessionlog), "[HEADER:]");

                string ZeroByte = string.Empty;
                // The job id is the tick count of the start time; hypvrst.txt receives that id on
                // one line and the session log name on the next.
                long jobid = HyperVstartTime.Ticks;
                ZeroByte = jobid.ToString() + "\n";
                ZeroByte = ZeroByte + sHyperVSessionlog + "\n";
                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", ZeroByte, System.Text.Encoding.Unicode);
                ObjUtil.Write_Trace("HyperV Restore: Created log file");

                // The progress tab is switched on through the dispatcher because this code runs on
                // the worker thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsRestoreProgressTabVisible = true;
                }));

                // Progress and termination files left over from an earlier run are removed before
                // new values are written.
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");


                long DestinationFolderSize = 0L;
                // First pass, used only for sizing: it sums the bytes of every virtual disk file
                // under each selected VM's folder.
                foreach (var item in HyperVVMSelectionList)
                {
                    try
                    {
                        VMBackupInfo vmBackupInfo = new VMBackupInfo();
                        // Each selection entry is split on the '\x08' character and the first
                        // field is the VM name. An empty entry leaves the array empty, so indexing
                        // throws and that VM is only logged and adds nothing to the total.
                        string[] backupInfo = item.Split(new char[] { '\x08' }, StringSplitOptions.RemoveEmptyEntries);
                        vmBackupInfo.Name = backupInfo[0];
                        vmBackupInfo.VMID = string.Empty;

                        DirectoryInfo Info = new DirectoryInfo(strSourceVMFolder + @"\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vmBackupInfo.Name));
                        foreach (FileInfo file in Info.EnumerateFiles("*.vhd*", SearchOption.AllDirectories).ToArray())
                        {
                            // The search pattern also matches names with text after ".vhd", so the
                            // EndsWith check keeps only files ending in one of the four listed
                            // extensions.
                            if (file.Name.EndsWith(".vhdx") || file.Name.EndsWith(".avhdx") || file.Name.EndsWith(".vhd") || file.Name.EndsWith(".avhd"))
                            {
                                DestinationFolderSize += file.Length;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        ObjUtil.Write_UITrace("HyperVRestoreViewModel.bgwHyperVRestoreExpress_DoWork - unable to calculate disk size for " + item + " : " + exp.Message);
                    }
                }

                // The total is persisted in bytes; for example, two VMs with 10 GiB and 5 GiB of
                // disks write "16106127360". VMs whose folder could not be read contribute 0.
                SecureFile.WriteAllText(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt", DestinationFolderSize.ToString());

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Reset();
                stopwatch.Start();

                // These counters are passed by value to RestoreHyperVExpress, so each call sees
                // the counts as they stood before that VM.
                int VMsCompleted = 0;
                int VMsPending = HyperVVMSelectionList.Count;

                HyperVRestoreProgressInstance.IsBackupProgress = true;
                IsProgressTabVisible = true;
                ViewModels.ViewModelServices.ViewModelService.Instance.IsRestoreInProgress = true;

                bool FFlag = false;
                HyperVRestoreProgressInstance.HeaderText = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_INPROGRESS");
                HyperVRestoreProgressInstance.FileName = "";
                // Second pass, which restores the VMs one at a time in selection order.
                foreach (string item in HyperVVMSelectionList)
                {
                    try
                    {
                        IsHyperVRestorePregressTextVisible = true;
                        RestoreDetails rd = new RestoreDetails();
                        VMBackupInfo vmBackupInfo = new VMBackupInfo();
                        string[] backupInfo = item.Trim().Split(new char[] { '\x08' }, StringSplitOptions.RemoveEmptyEntries);
                        vmBackupInfo.Name = backupInfo[0];
                        vmBackupInfo.VMID = string.Empty;
                        vmBackupInfo.VHDFile = "";
                        vmBackupInfo.MetaDataFile = CatalogFile;
                        ObjUtil.Write_Trace("strBackupDirPath :" + strSourceVMFolder);

                        ObjUtil.Write_Trace("Restore ini path: " + strSourceVMFolder + @"\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vmBackupInfo.Name) + @"\backup.ini");
                        // backup.ini is looked for first under the resolved, possibly UNC, folder
                        // and then under the folder as configured. If either is found, the GUID in
                        // the section named after the VM becomes the VMID.
                        if (File.Exists(strSourceVMFolder + @"\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vmBackupInfo.Name) + @"\backup.ini"))
                        {
                            ObjUtil.Write_Trace("Restore ini file exists." + strSourceVMFolder + @"\" + vmBackupInfo.Name + @"\backup.ini");
                            try
                            {
                                vmBackupInfo.VMID = ObjUtil.ReadIniFile(strSourceVMFolder + @"\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vmBackupInfo.Name) + @"\backup.ini", vmBackupInfo.Name, "GUID");
                            }
                            catch (Exception GUIDRerror)
                            {
                                ObjUtil.Write_Trace("HyperVRestoreViewModel.bgwHyperVRestoreExpress_DoWork - unable to read GUID from backup.ini for VM " + vmBackupInfo.Name + " : " + GUIDRerror.Message);
                            }
                            // Restored is never reset inside the loop, so once any VM has a
                            // backup.ini the summary branch below is taken for the whole run.
                            Restored = true;
                        }
                        else if (File.Exists(strDestination + @"\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vmBackupInfo.Name) + @"\backup.ini"))
                        {
                            ObjUtil.Write_Trace("Restore ini file exists" + strSourceVMFolder + @"\" + vmBackupInfo.Name + @"\backup.ini");
                            try
                            {
                                vmBackupInfo.VMID = ObjUtil.ReadIniFile(strDestination + @"\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(vmBackupInfo.Name) + @"\backup.ini", vmBackupInfo.Name, "GUID");
                            }
                            catch (Exception GUIDRerror)
                            {
                                ObjUtil.Write_Trace("HyperVRestoreViewModel.bgwHyperVRestoreExpress_DoWork - unable to read GUID from backup.ini for VM " + vmBackupInfo.Name + " : " + GUIDRerror.Message);
                            }
                            Restored = true;
                        }
                        try
                        {
                            ObjUtil.Write_Trace(string.Format("HyperVRestoreCancelled Flag: {0}", HyperVRestoreCancelled));
                            // The restore is attempted whether or not backup.ini was found, in
                            // which case VMID stays empty. When cancelled, no restore runs for
                            // this or any later VM.
                            if (HyperVRestoreCancelled == false)
                            {
                                string strLog = "Started HyperV Restore for " + vmBackupInfo.Name;
                                HyperVRestoreLogList.Add(strLog);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", strLog, System.Text.Encoding.Unicode);
                                // If this call throws, the finally block still advances the
                                // counters, but the result recording below is skipped and the
                                // per-VM catch logs the error.
                                RestoreHyperVExpress(vmBackupInfo, strSourceVMFolder, stopwatch, VMsCompleted, VMsPending);
                                strLog = "HyperV Restore Completed for " + vmBackupInfo.Name;
                                HyperVRestoreLogList.Add(strLog);
                            }
                            // The RestoreDetails filled here is added to the summary list only in
                            // the Restored branch below; otherwise it is dropped.
                            if (HyperVRestoreCancelled == true)
                            {
                                rd.vmName = vmBackupInfo.Name;
                                rd.bSuccess = false;
                                rd.sError = "Restore cancelled for machine: " + vmBackupInfo.Name;
                                HyperVRestoreLogList.Add(rd.sError);
                            }
                        }
                        finally
                        {
                            // The counters move even for cancelled or failed VMs, so the next VM
                            // sees completed plus pending equal to the selection count.
                            ++VMsCompleted;
                            --VMsPending;
                        }
                        if (Restored == true)
                        {
                            if (HyperVRestoreCancelled == true)
                            {
                                HyperVstrRestoreErrorMsg = "Restore operation has been cancelled.";
                                rd.vmName = vmBackupInfo.Name;
                                rd.bSuccess = false;
                                rd.sError = HyperVstrRestoreErrorMsg;
                                lstRestoreDetails.Add(rd);
                                HyperVRestoreLogList.Add(this.HyperVstrRestoreErrorMsg);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", HyperVstrRestoreErrorMsg, System.Text.Encoding.Unicode);
                            }
                            else
                            {
                                rd.vmName = vmBackupInfo.Name;
                                // Success and error text come from shared fields that are read
                                // right after RestoreHyperVExpress returns, so they describe the
                                // VM just processed.
                                rd.bSuccess = bHyperVRestoreSuccess;
                                rd.sError = HyperVstrRestoreErrorMsg;
                                lstRestoreDetails.Add(rd);
                                HyperVRestoreLogList.Add(this.HyperVstrRestoreErrorMsg);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", HyperVstrRestoreErrorMsg, System.Text.Encoding.Unicode);
                            }
                        }
                        else
                        {
                            // A name already in FailedVms makes Add throw; the per-VM catch logs
                            // it. VHDFile is always empty at this point.
                            FailedVms.Add(vmBackupInfo.Name, vmBackupInfo.VHDFile);
                        }
                        // FFlag is recomputed for each VM, so only the last VM's value carries
                        // into the summary pass.
                        FFlag = false;
                        if (HyperVRestoreLogList.Count == 0)
                        {
                            FFlag = true;
                        }
                    }
                    catch (Exception es)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreNowCommandExecute: " + es.Message.ToString());
                    }
                    // The per-VM progress file is removed after every VM, whatever the outcome.
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                }
                stopwatch.Stop();
                stopwatch.Reset();

                // The summary branch covers the whole run, not only VMs that succeeded, because
                // Restored only shows that at least one backup.ini was found.
                if (Restored == true)
                {
                    string strMessage = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("HYPERV_RESTORE_SUMMARY1");
                    ObjUtil.Write_Trace(string.Format("Count of lstRestoreDetails: {0}", lstRestoreDetails.Count));
                    string strDetails = string.Empty;
                    string strMessages = string.Empty;
                    if (lstRestoreDetails.Count > 0)
                    {
                        foreach (RestoreDetails rstrDetails in lstRestoreDetails)
                        {
                            try
                            {
                                // Two versions are built: strDetails for the message box, with an
                                // extra blank line after each VM, and strMessages for the fallback
                                // session log.
                                strDetails += rstrDetails.vmName;
                                strMessages += rstrDetails.vmName;
                                if (rstrDetails.bSuccess)
                                {
                                    strDetails += ":" + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_SUCC") + "\n";
                                    strMessages += ": " + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_SUCC") + "\n";
                                }
                                else
                                {
                                    // A failure whose error text contains "Completed" is shown as
                                    // completed and does not set FFlag, so it does not turn the
                                    // run into a failure.
                                    if (rstrDetails.sError.Contains("Completed"))
                                    {
                                        strDetails += ":" + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("LBL_COMPLETED") + "\n";
                                        strMessages += ": " + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("LBL_COMPLETED") + "\n";
                                    }
                                    else
                                    {
                                        strDetails += ":" + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_FAIL") + "\n" + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_EMAIL_REASON") + rstrDetails.sError + "\n";
                                        strMessages += ": " + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_FAIL") + "\n" + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_EMAIL_REASON") + rstrDetails.sError + "\n";
                                        // Any VM listed as failed marks the whole run as failed
                                        // for the XML status below.
                                        FFlag = true;
                                    }
                                }
                                strDetails += Environment.NewLine;

                            }
                            catch (Exception sumry)
                            {
                                ObjUtil.Write_UITrace("HyperVRestoreViewModel.bgwHyperVRestoreExpress_DoWork - unable to build summary for VM " + rstrDetails.vmName + " : " + sumry.Message);
                            }
                        }
                    }
                    try
                    {
                        if (HyperVRestoreLogList.Count == 0)
                        {
                            FFlag = true;
                        }
                        int DisksCount = 0;
                        int RestoredCount = 0;
                        int FailedCount = 0;
                        DateTime HyperVendTime = DateTime.Now.ToLocalTime();
                        try
                        {
                            // The helper returns the disk, restored and failed counts through out
                            // parameters. If it throws, the plain summary text is logged directly,
                            // disks are counted as the selection size, and restored and failed
                            // stay 0.
                            WriteExpressRestoreSessionLog(strSourceVMFolder, HyperVendTime, lstRestoreDetails, HyperVRestoreCancelled, out DisksCount, out RestoredCount, out FailedCount);
                        }
                        catch (Exception exHyperV)
                        {
                            ObjUtil.Write_Trace("Exception occured while writing the Express restore session log " + exHyperV.Message);
                            ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sHyperVSessionlog), string.Join("\n", strMessages));
                            DisksCount = HyperVVMSelectionList.Count;
                        }
                        ObjUtil.Write_Trace(string.Format("HyperVCFlag:{0}, HyperVFFlag:{1}, HVSLog:{2}, HVLogCount:{3}, Disks:{4}, Restored:{5}, Failed:{6} ", HyperVRestoreCancelled, FFlag, sHyperVSessionlog, HyperVVMSelectionList.Count, DisksCount, RestoredCount, FailedCount));
                        // The status code is 3 when cancelled, else 0 when FFlag is set, else 1;
                        // for example, one failed VM in a run that was not cancelled gives 0.
                        ObjUtil.WriteToXMLFile(HyperVstartTime, HyperVendTime, ViewModels.Utility.CurrentUserData.Username, sHyperVSessionlog, HyperVRestoreCancelled ? 3 : FFlag ? 0 : 1, DisksCount, RestoredCount, 0, FailedCount, "HyperV Restore");
                    }
                    catch (Exception HyperVL)
                    {
                        ObjUtil.Write_Trace("Exception occured while creating Hyper-V log " + HyperVL.Message);
                    }
                    ObjUtil.Write_Trace("strDetails String: " + strDetails);
                    IsProgressTabVisible = false;
                    IsRestoreProgressTabVisible = false;

                    // Unlike the removals at the start, this cleanup also removes hypvrst.txt, so
                    // no job file remains once the summary is shown.
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrst.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(strMessage + "\r\n\n" + strDetails, IDUserControlLib.ViewModels.MessageBoxServices.PopupType.INFORMATION, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.DEFAULT);
                    }));
                }
                else
                {
                    // This branch is taken only when no selected VM had a backup.ini in either
                    // location.
                    string message = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("HYPERV_RST_FINISH");
                    // Each line is "name - " followed by the VHD file, which is empty here, so
                    // "VM1" becomes "VM1 - ".
                    string sFailedVMs = string.Join("\r\n", FailedVms.Select(item => item.Key.Trim() + @" - " + item.Value.Trim()).ToArray());
                    IsProgressTabVisible = false;

                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrst.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                    IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(message + "\r\n " + sFailedVMs, IDUserControlLib.ViewModels.MessageBoxServices.PopupType.INFORMATION, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.DEFAULT);
                    }));
                    IsRestoreProgressTabVisible = false;
                }
            }
            catch (Exception es)
            {
                // On an unexpected error the user sees no message; the same IBCOMMON files are
                // removed and the progress tab is hidden.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.bgwHyperVRestore_DoWork: " + es.Message.ToString());
                IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrst.txt");
                IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");
                IDComponent.Utility.Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                IsRestoreProgressTabVisible = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends in any way. It hides the progress views, clears
        /// HyperVRestoreCancelled so the next run starts uncancelled, resets the progress control,
        /// re-enables the restore tab and reports restore as no longer in progress.
        /// </summary>
        private void bgwHyperVRestore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                IsHyperVRestorePregressTextVisible = false;
                IsRestoreProgressTabVisible = false;
                IsProgressTabVisible = false;
                HyperVRestoreCancelled = false;
                HyperVRestoreProgressInstance.ProgressReset(true);
                HyperVRestoreProgressInstance.IsBackupProgress = true;
                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;

                ViewModels.ViewModelServices.ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
                ViewModels.ViewModelServices.ViewModelService.Instance.IsRestoreInProgress = false;
            }
            catch (Exception exp)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.bgwHyperVRestore_RunWorkerCompleted: " + exp.Message.ToString());
            }
        }

        #endregion

    }

}
