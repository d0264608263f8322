/*
 * Runs a Hyper-V restore on a BackgroundWorker thread. It first settles the backup folder path,
 * switching a mapped network drive to its UNC form after an authentication dialog. It then starts
 * a session log and resets the progress files in IBCOMMON, and writes the total disk-image size of
 * the selected VMs. Each VM goes through RestoreHyperV, whose outcome is read back from the shared
 * fields bHyperVRestoreSuccess and HyperVstrRestoreErrorMsg. Finally it writes the session log and
 * history record, deletes the scratch files and shows a summary. Dialogs and message boxes are
 * marshalled to the UI thread through the application Dispatcher.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;

using TreeControls.Tree;

using IDComponent.Utility;
using IDComponent.AdvanceBackup.HyperV;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.ViewModels.Folder_Selection;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.ViewModelServices;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModels.BaseViewModel, ITreeModel
    {
        /// <summary>
        /// DoWork handler. Any exception that escapes the per-VM and per-summary catches lands in
        /// the outer catch, which deletes the scratch files and hides the progress tab without
        /// showing a message.
        /// </summary>
        void bgwHyperVRestore_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Set when a VM folder holds Hypervbackup.ini and never cleared inside the loop. A
                // single VM with the file therefore sends the whole run to the detailed summary
                // branch.
                bool vmBackupInfoFileExists = false;
                Dictionary<string, string> dictResultMsg = new Dictionary<string, string>();
                List<RestoreDetails> lstRestoreDetails = new List<RestoreDetails>();
                // Keeps the folder path as it was before any UNC rewrite, so the ini lookup can
                // fall back to the drive-letter form.
                string sInelmeRaDir = string.Empty;

                string strBackupDirPath = _hyperVBackupSetFolder;
                // A backup set may keep its VM folders under a "Backup" subfolder. When that
                // subfolder exists, all later paths are built from it.
                if (System.IO.Directory.Exists(strBackupDirPath + "\\Backup"))
                    strBackupDirPath = strBackupDirPath + "\\Backup";

                sInelmeRaDir = strBackupDirPath;

                // Paths already starting with a backslash are taken as UNC and skip the
                // mapped-drive handling.
                if (!strBackupDirPath.StartsWith("\\"))
                {
                    string strSourceVMFile = strBackupDirPath;
                    string strDestDriveLetter = strSourceVMFile[0].ToString();
                    // Only a letter whose DriveInfo reports Network is converted. Local drives and
                    // non-letter first characters keep the path as is.
                    if (char.IsLetter(strDestDriveLetter, 0) && new DriveInfo(strDestDriveLetter).DriveType == DriveType.Network)
                    {
                        string strUNCPath = ObjUtil.LetterToUNCPath(strDestDriveLetter);
                        if (string.IsNullOrEmpty(strUNCPath.Trim()))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                var result = BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_VMREST_UNCERROR") + strDestDriveLetter, IDUserControlLib.ViewModels.MessageBoxServices.PopupType.MsgInformation,
                                        IDUserControlLib.ViewModels.MessageBoxServices.WindowType.AutoClose, false);
                                return;
                            }));
                            // The return inside the lambda only ends the dispatched action. This
                            // one ends the whole worker, before any session log or progress file
                            // has been created.
                            return;
                        }
                        // Substring(2) drops the "X:" prefix. For example, "Z:\B\Backup" with UNC
                        // root U becomes U + "\B\Backup".
                        strSourceVMFile = strUNCPath + strSourceVMFile.Substring(2);
                        ObjUtil.Write_Trace("HyperVRestore UNC Path - Old: " + strSourceVMFile);
                        // Set inside the dispatched dialog code and read back after Invoke
                        // returns. Dispatcher.Invoke is synchronous, so the flag is final by then.
                        bool bAuthFailed = false;

                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow objNetworkAuth = new IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow(strDestDriveLetter, (strUNCPath), true);
                            // The dialog is owned by the window whose ToString is
                            // "BriveDor.Shell", so it centres over the main shell. If no window
                            // matches, it has no owner.
                            foreach (Window wind in System.Windows.Application.Current.Windows)
                            {
                                if (wind.ToString().Equals("BriveDor.Shell"))
                                {
                                    objNetworkAuth.Owner = wind;
                                }
                            }
                            objNetworkAuth.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            objNetworkAuth.ShowDialog();
                            // A false Result means the user did not authenticate. The worker then
                            // stops without restoring anything.
                            if (!(objNetworkAuth.DataContext as MapDriveAuthWindowViewModel).Result)
                            {
                                ObjUtil.Write_Trace("result " + (objNetworkAuth.DataContext as MapDriveAuthWindowViewModel).Result);
                                bAuthFailed = true;
                                return;
                            }
                            // The dialog may report a different UNC root than the one derived from
                            // the drive letter. If it does, the source path is rebased onto that
                            // root.
                            if (!string.IsNullOrEmpty((objNetworkAuth.DataContext as MapDriveAuthWindowViewModel).UNCPath) && (objNetworkAuth.DataContext as MapDriveAuthWindowViewModel).UNCPath != strUNCPath)
                                strSourceVMFile = strSourceVMFile.Replace(strUNCPath, (objNetworkAuth.DataContext as MapDriveAuthWindowViewModel).UNCPath);
                        }));
                        if (bAuthFailed)
                            return;
                        ObjUtil.Write_Trace("HyperVRestore UNC Path: After update: " + strSourceVMFile);
                        strBackupDirPath = strSourceVMFile;
                    }
                }

                // The start time is kept for the history record written by WriteToXMLFile after
                // the loop.
                HyperVstartTime = DateTime.Now.ToLocalTime();
                Util.CreateTimeStampFile(ref sHyperVSessionlog);
                // Writes the header line to the per-user session restore log, whose name
                // CreateTimeStampFile has just placed in sHyperVSessionlog.
                ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sHyperVSessionlog), "[HEADER:]", 0);

                string strContext = string.Empty;
                // hypvrst.txt starts with the start ticks and the session log name on separate
                // lines. Per-VM status text is later written to the same file.
                strContext = HyperVstartTime.Ticks.ToString() + "\n";
                strContext = strContext + sHyperVSessionlog + "\n";

                ObjUtil.WriteFile(Util.GetAppDataPath() + "IBCOMMON\\", "hypvrst.txt", strContext, Encoding.Unicode, false);
                ObjUtil.Write_Trace("HyperV Restore: Created log file");

                IsRestoreProgressTabVisible = true;

                // Leftover progress and size files from an earlier run are removed, so the
                // progress display does not show stale numbers.
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervTotalSize.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrstsizefile.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgress.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgressPercentage.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\hyperv_rest_sch_term.txt");

                long totalDiskSizeforAllVMs = 0;
                // Adds up the .vhdx, .avhdx, .vhd and .avhd file sizes across all selected VM
                // folders for the overall progress total. A VM whose folder cannot be read is
                // logged and left out, which makes the total smaller.
                foreach (var VMInfo in HyperVVMSelectionList)
                {
                    try
                    {
                        VMBackupInfo objVMInfo = new VMBackupInfo();
                        // Each selection entry holds the VM name and VMID separated by the '\b'
                        // character. An entry with fewer than two parts throws on strVM[1] and is
                        // caught below.
                        string[] strVM = VMInfo.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                        objVMInfo.Name = strVM[0];
                        objVMInfo.VMID = strVM[1];

                        // VM folders are named as the converted machine name plus "_" plus the
                        // VMID.
                        var vmrestfolder = new DirectoryInfo(strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(objVMInfo.Name) + "_" + objVMInfo.VMID);
                        foreach (var item in vmrestfolder.GetFiles())
                        {
                            if (item.Name.EndsWith(".vhdx") || item.Name.EndsWith(".avhdx") || item.Name.EndsWith(".vhd") || item.Name.EndsWith(".avhd"))
                                totalDiskSizeforAllVMs += item.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_UITrace("HyperVRestoreViewModel.bgwHyperVRestore_DoWork - unable to calculate disk size for " + VMInfo + " : " + ex.Message);
                    }
                }
                SecureFile.WriteAllText(Util.GetAppDataPath() + "IBCOMMON\\HypervTotalSize.txt", totalDiskSizeforAllVMs.ToString());

                Stopwatch sw = new Stopwatch();
                sw.Reset();
                sw.Start();
                int CurrentRestoreVM = 0;
                // The counters go to RestoreHyperV for progress reporting. With three VMs, the
                // calls receive (0,3), then (1,2), then (2,1).
                int RemainingVMs = HyperVVMSelectionList.Count;
                HyperVRestoreProgressInstance.IsBackupProgress = true;
                IsProgressTabVisible = true;
                bool bRestoreToTempFolder = false;
                // Flags a restore as running application-wide while the VMs are processed.
                ViewModelService.Instance.IsRestoreInProgress = true;
                HyperVRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_INPROGRESS");
                HyperVRestoreProgressInstance.FileName = "";
                foreach (string oneVM in HyperVVMSelectionList)
                {
                    try
                    {
                        IsHyperVRestorePregressTextVisible = true;
                        RestoreDetails redataInstance = new RestoreDetails();
                        VMBackupInfo objVMInfo = new VMBackupInfo();
                        string[] strVM = oneVM.Trim().Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                        objVMInfo.Name = strVM[0];
                        objVMInfo.VMID = strVM[1];
                        objVMInfo.VHDFile = "";
                        // The metadata file is expected as IBHypMetadata.xml inside the VM's
                        // folder under the resolved backup path.
                        objVMInfo.MetaDataFile = strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(objVMInfo.Name) + "_" + objVMInfo.VMID + "\\" + "IBHypMetadata.xml";
                        ObjUtil.Write_Trace("strBackupDirPath :" + strBackupDirPath);
                        ObjUtil.Write_Trace("Restore ini path: " + strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(objVMInfo.Name) + "_" + objVMInfo.VMID + "\\Hypervbackup.ini");
                        // The ini file is looked up first under the resolved (possibly UNC) path,
                        // then under the pre-rewrite path kept in sInelmeRaDir.
                        if (File.Exists(strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(objVMInfo.Name) + "_" + objVMInfo.VMID + "\\Hypervbackup.ini"))
                        {
                            ObjUtil.Write_Trace("Restore ini file exists." + strBackupDirPath + "\\" + objVMInfo.Name + "_" + objVMInfo.VMID + "\\Hypervbackup.ini"); vmBackupInfoFileExists = true;

                        }
                        else if (File.Exists(sInelmeRaDir + "\\" + Util.ConvertMachineNameForHyperVStatic(objVMInfo.Name) + "_" + objVMInfo.VMID + "\\Hypervbackup.ini"))
                        {
                            ObjUtil.Write_Trace("Restore ini file exists" + strBackupDirPath + "\\" + objVMInfo.Name + "_" + objVMInfo.VMID + "\\Hypervbackup.ini"); vmBackupInfoFileExists = true;
                        }
                        try
                        {
                            ObjUtil.Write_Trace(string.Format("HyperVRestoreCancelled Flag: {0}", HyperVRestoreCancelled));
                            // The cancel flag is checked before each VM. Once it is set, the
                            // remaining VMs are only recorded as cancelled and RestoreHyperV is
                            // not called for them.
                            if (!HyperVRestoreCancelled)
                            {
                                string sT = "Started HyperV Restore for " + objVMInfo.Name + "_" + objVMInfo.VMID + "/" + objVMInfo.VHDFile;
                                HyperVRestoreLogList.Add(sT);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + "IBCOMMON\\", "hypvrst.txt", sT, Encoding.Unicode, false);
                                // RestoreHyperV reports its outcome through bHyperVRestoreSuccess
                                // and HyperVstrRestoreErrorMsg, which are read right after it
                                // returns.
                                RestoreHyperV(objVMInfo, strBackupDirPath, sw, CurrentRestoreVM, RemainingVMs);

                                sT = "HyperV Restore Completed for " + objVMInfo.Name;
                                HyperVRestoreLogList.Add(sT);
                            }

                            // The flag is checked again after the restore, so a VM cancelled
                            // during RestoreHyperV is also marked as failed.
                            if (HyperVRestoreCancelled)
                            {
                                redataInstance.vmName = objVMInfo.Name;
                                redataInstance.bSuccess = false;
                                redataInstance.sError = "Restore cancelled for machine: " + objVMInfo.Name;
                                HyperVRestoreLogList.Add(redataInstance.sError);
                            }
                        }
                        finally
                        {
                            // The counters advance in finally, so the next VM gets the right
                            // position even if RestoreHyperV throws.
                            CurrentRestoreVM++;
                            RemainingVMs--;
                        }

                        if (vmBackupInfoFileExists)
                        {
                              // The cancelled case replaces the per-machine text set above with a
                              // general cancellation message, and that message is also stored in
                              // HyperVstrRestoreErrorMsg.
                              if (HyperVRestoreCancelled)
                            {
                                HyperVstrRestoreErrorMsg = "Restore operation has been cancelled.";

                                redataInstance.vmName = objVMInfo.Name;
                                redataInstance.bSuccess = false;
                                redataInstance.sError = HyperVstrRestoreErrorMsg;
                                lstRestoreDetails.Add(redataInstance);
                                HyperVRestoreLogList.Add(HyperVstrRestoreErrorMsg);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + "IBCOMMON\\", "hypvrst.txt", HyperVstrRestoreErrorMsg, Encoding.Unicode, false);

                            }
                            else
                            {
                                redataInstance.vmName = objVMInfo.Name;

                                // Takes the result of the last RestoreHyperV call from the shared
                                // fields.
                                redataInstance.bSuccess = bHyperVRestoreSuccess;
                                redataInstance.sError = HyperVstrRestoreErrorMsg;
                                lstRestoreDetails.Add(redataInstance);
                                HyperVRestoreLogList.Add(HyperVstrRestoreErrorMsg);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + "IBCOMMON\\", "hypvrst.txt", HyperVstrRestoreErrorMsg, Encoding.Unicode, false);

                            }

                        }
                        else
                        {
                            // VMs without an ini file are listed by name for the closing message.
                            // Their VHDFile is always empty here, so each listed value is blank. A
                            // repeated name makes Add throw, and the catch below logs it.
                            dictResultMsg.Add(objVMInfo.Name, objVMInfo.VHDFile);
                        }                    
                        bRestoreToTempFolder = false;
                        // bRestoreToTempFolder becomes true when the log list is empty. The
                        // summary code also sets it for any failed VM, and it then selects the
                        // status code of the history record.
                        if (HyperVRestoreLogList.Count == 0)
                            bRestoreToTempFolder = true;
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreNowCommandExecute: " + ex.Message.ToString());
                    }
                    // The per-VM progress file is removed after each VM, so the next one starts
                    // its progress from scratch.
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgress.txt");
                }
                sw.Stop();
                sw.Reset();

                // Detailed summary branch, taken when at least one VM folder had Hypervbackup.ini.
                if (vmBackupInfoFileExists)
                {
                    string strMessage = LocalizationUtility.GetLocalizedMessage("HYPERV_RESTORE_SUMMARY1");
                    ObjUtil.Write_Trace(string.Format("Count of lstRestoreDetails: {0}", lstRestoreDetails.Count));
                    string strDetails = string.Empty;
                    string ctxHyperVFile = string.Empty;
                    if (lstRestoreDetails.Count > 0)
                    {
                        foreach (RestoreDetails redetail in lstRestoreDetails)
                        {
                            try
                            {
                                // Two texts are built in parallel: strDetails for the message box,
                                // which has an extra blank line per VM, and ctxHyperVFile for the
                                // session log.
                                strDetails += redetail.vmName;
                                ctxHyperVFile += redetail.vmName;
                                if (redetail.bSuccess)
                                {
                                    strDetails += " : ";
                                    strDetails += LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_SUCC");
                                    strDetails += "\n";
                                    ctxHyperVFile += " : ";
                                    ctxHyperVFile += LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_SUCC");
                                    ctxHyperVFile += "\n";
                                }
                                else if (redetail.sError.Contains("Completed"))
                                {
                                    strDetails += " : ";
                                    strDetails += LocalizationUtility.GetLocalizationString("LBL_COMPLETED");
                                    strDetails += "\n";
                                    ctxHyperVFile += " : ";
                                    ctxHyperVFile += LocalizationUtility.GetLocalizationString("LBL_COMPLETED");
                                    ctxHyperVFile += "\n";
                                }
                                else
                                {
                                    strDetails += " : ";
                                    strDetails += LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_FAIL");
                                    strDetails += "\n";
                                    strDetails += LocalizationUtility.GetLocalizationString("MSG_EMAIL_REASON");
                                    strDetails += redetail.sError;
                                    strDetails += "\n";
                                    ctxHyperVFile += " : ";
                                    ctxHyperVFile += LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_FAIL");
                                    ctxHyperVFile += "\n";
                                    ctxHyperVFile += LocalizationUtility.GetLocalizationString("MSG_EMAIL_REASON");
                                    ctxHyperVFile += redetail.sError;
                                    ctxHyperVFile += "\n";
                                    // Any failure shown in the summary marks the run as not fully
                                    // successful for the history record.
                                    bRestoreToTempFolder = true;
                                }
                                strDetails += System.Environment.NewLine;
                            }
                            catch (Exception ex)
                            {
                                ObjUtil.Write_UITrace("HyperVRestoreViewModel.bgwHyperVRestore_DoWork - unable to build summary for VM " + redetail.vmName + " : " + ex.Message);
                            }
                        }
                    }
                    try
                    {
                        if (HyperVRestoreLogList.Count == 0)
                            bRestoreToTempFolder = true;
                        // Adds the per-VM result lines to the session log that got the header
                        // before the loop.
                        ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sHyperVSessionlog), string.Join("\n", ctxHyperVFile), 0);
                        ObjUtil.Write_Trace(string.Format("HyperVCFlag:{0}, HyperVFFlag:{1}, HVSLog:{2}, HVLogCount:{3} ", HyperVRestoreCancelled, bRestoreToTempFolder, sHyperVSessionlog, HyperVVMSelectionList.Count));
                        // Status code: 3 if cancelled, 1 if no failure was flagged, otherwise 0.
                        // For example, two VMs with one failed and no cancel give 0.
                        ObjUtil.WriteToXMLFile(HyperVstartTime, DateTime.Now.ToLocalTime(), BriveDor.ViewModels.Utility.CurrentUserData.Username, sHyperVSessionlog, HyperVRestoreCancelled ? 3
                            : !bRestoreToTempFolder ? 1 : 0, HyperVVMSelectionList.Count, 0, 0, 0, "HyperV Restore", "string", true, false, null, null);
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_Trace("Exception occured while creating Hyper-V log " + ex.Message);
                    }
                    ObjUtil.Write_Trace("strDetails String: " + strDetails);
                    // The progress tabs are hidden and all scratch files deleted before the
                    // summary is shown.
                    IsProgressTabVisible = false;                                                
                    IsRestoreProgressTabVisible = false;
                    ViewModelService.Instance.IsRestoreInProgress = true;
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgress.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervTotalSize.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrstsizefile.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrst.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgressPercentage.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\hyperv_rest_sch_term.txt");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Message boxes must be created on the UI thread, while DoWork runs on a
                        // background thread, so the call goes through the Dispatcher.
                        var result = BriveDorMessageBoxForm.Show(strMessage + "\r\n\n" + strDetails, IDUserControlLib.ViewModels.MessageBoxServices.PopupType.MsgInformation,
                                IDUserControlLib.ViewModels.MessageBoxServices.WindowType.AutoClose, false);
                    }));
                }

                else
                {
                    // No VM had an ini file. The closing message lists each VM as "name - value"
                    // from dictResultMsg, one per line.
                    string strMessage = LocalizationUtility.GetLocalizedMessage("HYPERV_RST_FINISH");
                    string strVMs = string.Join(Environment.NewLine, dictResultMsg.Select(item => item.Key.Trim() + " - " + item.Value.Trim()).ToArray());
                    IsProgressTabVisible = false;
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgress.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervTotalSize.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrstsizefile.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrst.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgressPercentage.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\hyperv_rest_sch_term.txt");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var result = BriveDorMessageBoxForm.Show(strMessage + "\r\n " + strVMs, IDUserControlLib.ViewModels.MessageBoxServices.PopupType.MsgInformation,
                                IDUserControlLib.ViewModels.MessageBoxServices.WindowType.AutoClose, false);
                    }));
                    IsRestoreProgressTabVisible = false;
                }
            }
            catch (Exception ex)
            {
                // The same scratch files are deleted here, so a failed run leaves no stale
                // progress data for the next one.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.bgwHyperVRestore_DoWork: " + ex.Message.ToString());
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgress.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervTotalSize.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrstsizefile.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\" + "hypvrst.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\HypervProgressPercentage.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\hyperv_rest_sch_term.txt");
                IsRestoreProgressTabVisible = false;
            }
        }        
    }
}
