/*
 * Runs a VMware disk restore and keeps the restore-tree selection in step for the VMware restore
 * view model. DoVMwareRestore walks a dictionary of backslash-separated disk keys. For each disk
 * it builds a command line for the vmdisk executable, writes the encrypted password to psd.txt,
 * and calls ShellExeVMRestore. That method starts the process and polls a progress file every 1.5
 * seconds until the process exits, feeding percent and times to the progress view model. After
 * each run, the presence of inc_stat.txt decides success or failure, and results go to the success
 * and failure lists and to the vmwrst.txt log, which the completion handler deletes. The other
 * members turn checked tree nodes into restore-set strings or VM names, write them to named
 * restore-set data, and toggle Next-button, snapshot and header state.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using BriveDor.ViewModels.Utility;
using IDComponent;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using System.Windows.Controls;
using BriveDor.ViewModels.EVSOperations;
using System.Net.Http;
using TreeControls.Tree;
using IDUserControlLib.ViewModels.Utility;
using static TreeControls.Tree.TreeDetails;
using IDUserControlLib.ViewModels.MessageBoxServices;
using System.Reflection;
using System.ComponentModel.DataAnnotations;


namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel : BaseViewModel, ITreeModel
    {
        #region Private Method
        private void ShellExeVMRestore(string executablepath, string cmdlineargs, string srtVMVersion, long vmSize, long totalSizeRestored, long currentVmdkSize, Stopwatch swStopWatch, int nCompletedFiles, int nRemainingFiles)
        {
            try
            {
                long x = 0;
                Int64 nProgressPercent = 0;
                ProcessStartInfo vmRestoreProcessInfo = new ProcessStartInfo(executablepath, cmdlineargs);
                vmRestoreProcessInfo.UseShellExecute = false;
                vmRestoreProcessInfo.ErrorDialog = false;
                vmRestoreProcessInfo.CreateNoWindow = true;
                vmRestoreProcessInfo.RedirectStandardOutput = false;
                vmRestoreProcessInfo.Verb = "runas";
                vmRestoreProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // If Process.Start throws, the outer catch traces it and the method returns
                // without any progress update.
                var p = Process.Start(vmRestoreProcessInfo);
                TimeSpan timeSpanElapsed = TimeSpan.Zero;
                TimeSpan timeSpanEstimated = TimeSpan.Zero;
                int count = 0;
                do
                {
                    // The pause comes before the first read, so the process has time to write the
                    // progress file, and UI updates happen at most once per interval.
                    Thread.Sleep(1500);
                    try
                    {
                        count++;
                        if (srtVMVersion.StartsWith("6.5") || srtVMVersion.StartsWith("6.7") || srtVMVersion.StartsWith("7.0") || srtVMVersion.StartsWith("8.0") || srtVMVersion.StartsWith("9.0"))
                        {
                            count = 0;
                            x = 0;
                            // The file sits in a bin folder beside the executing assembly, and its
                            // first line is this disk's percent. A missing file or a non-numeric
                            // line throws into the inner catch, so that tick is skipped and
                            // polling goes on.
                            StreamReader objStreamReader = new System.IO.StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\bin\\VMRestoreProgress.txt");
                            if (objStreamReader != null)
                            {
                                // The int percent times the long disk size is a long product, so
                                // the division by 100 gives the bytes of this disk restored so
                                // far.
                                x = (Convert.ToInt32(objStreamReader.ReadLine()) * currentVmdkSize) / 100;
                                objStreamReader.Close();
                            }
                            nProgressPercent = 0;
                            // If vmSize is zero this throws DivideByZeroException, which the inner
                            // catch swallows, so no progress is shown for that VM.
                            nProgressPercent = ((x + totalSizeRestored) * 100) / vmSize;
                            // update status text file
                            SecureFile.WriteAllText(Util.GetAppDataPath() + "IBCOMMON\\VMWareProgress.txt", nProgressPercent.ToString());

                            // update UI elements
                            if (string.IsNullOrEmpty(nProgressPercent.ToString()))
                                return;

                            try
                            {
                                Int64 nSizeUpload = 0;
                                Int32 nProgress = 0;

                                try
                                {
                                    // The value is clamped to 100, so the bar and label never pass
                                    // 100 even if finished disks plus this disk's share exceed
                                    // vmSize.
                                    nProgress = Convert.ToInt32(nProgressPercent);

                                    if (nProgress > 100)
                                    {
                                        nProgress = 100;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ObjUtil.Write_Trace("Error in AdvanceBackupInterface.CalculateHyperVRestoreProgress - CalculateHyperVRestoreProgress - Percentage Value: " + ex.ToString());
                                }

                                try
                                {
                                    // The uploaded size is derived again from the clamped percent,
                                    // not from x, so it never exceeds vmSize. Example: vmSize 1000
                                    // and nProgress 50 give 500.
                                    nSizeUpload = ((vmSize * nProgress) / 100);
                                }
                                catch { }

                                timeSpanElapsed = swStopWatch.Elapsed;

                                // TimeSpan.Hours is only the hours component (0 to 23), so whole
                                // days are not part of the displayed text.
                                string strElapsed = string.Format("{0:00}:{1:00}:{2:00}", timeSpanElapsed.Hours, timeSpanElapsed.Minutes, timeSpanElapsed.Seconds);

                                // The sizes are passed as strings with the elapsed time, and the
                                // result is read as seconds for the remaining-time estimate.
                                timeSpanEstimated = TimeSpan.FromSeconds(Convert.ToDouble(CalculateEstimatedTime(vmSize.ToString(), nSizeUpload.ToString(), timeSpanElapsed)));
                                string strEstimated = string.Format("{0:00}:{1:00}:{2:00}", timeSpanEstimated.Hours, timeSpanEstimated.Minutes, timeSpanEstimated.Seconds);

                                // These setters run on the thread that runs the restore loop; any
                                // exception they throw is ignored so polling continues.
                                try
                                {
                                    VmwareRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_PROGRESS");
                                    VmwareRestoreProgressInstance.ElapsedTime = strElapsed;
                                    VmwareRestoreProgressInstance.ProgressPercent = nProgress.ToString() + "%";
                                    VmwareRestoreProgressInstance.ProgressBarValue = nProgress;
                                    VmwareRestoreProgressInstance.EstimatedTimeLeft = strEstimated;
                                    // The file counts are passed by value, so they stay fixed
                                    // during one process run and change only between disks in
                                    // DoVMwareRestore.
                                    VmwareRestoreProgressInstance.CompletedFiles = nCompletedFiles.ToString();
                                    VmwareRestoreProgressInstance.RemainingFiles = nRemainingFiles.ToString();
                                }
                                catch { }
                            }
                            catch (Exception ex)
                            {
                                ObjUtil.Write_Trace("Error in AdvanceBackupInterface.CalculateHyperVRestoreProgress - CalculateProgress: " + ex.ToString());
                            }
                        }
                    }
                    catch
                    { }
                }
                while (p.HasExited == false);

            }
            catch (Exception ex)
            {
                // Failures outside the polling loop, such as a failed process start, end up here,
                // and control returns to DoVMwareRestore.
                ObjUtil.Write_Trace("Error in VMwareControl.ShellExeVMRestore: " + ex.ToString());
            }
        }

        /// <summary>
        /// Restores each disk listed in lstVMDetailsDictionary, whose keys encode one disk each and
        /// whose values are VM names. Disks run one after another, each through a blocking
        /// ShellExeVMRestore call. vmSize is the total bytes used for overall progress, and
        /// remainingFiles seeds the remaining-file counter. Outcomes go to VmwarerestoreVMSuccess
        /// or VMwarerestoreVMFailure keyed by the VM reference parsed from the key.
        /// </summary>
        private void DoVMwareRestore(Dictionary<string, string> lstVMDetailsDictionary, bool bSecondTry, string id_timeTick, long vmSize, int remainingFiles)
        {
            ObjUtil.Write_Trace("Entered DoVMwareRestore()");
            // Set back to true at the start of every key, so each disk is judged on its own.
            bool bVMRestore = true;
            try
            {
                //Parameters
                string szSourceIP = string.Empty;
                string szDestIP = string.Empty;
                string strcmdlineargs = string.Empty;           //cmdlineargs
                string strcmdlineargs_display = string.Empty;   //cmdlineargs for display
                string strVMRef = string.Empty;
                string backuppath = string.Empty;
                string strVmdkName = string.Empty;
                string szCloneSnap = string.Empty;
                string originalvmName = string.Empty;
                string SelectedBackupPathWithVMFolder = string.Empty;
                long nTotalSizeRestored = 0;
                // By default both the executable and the working folder sit under the install bin
                // folder; newer version prefixes only swap the executable name.
                string strExePath = CurrentUserData.ExePath + "\\bin\\";
                string imagename = VMWareBackupSetFolder.Trim();
                string executablepath = CurrentUserData.ExePath + "\\bin\\vmdisk.exe";

                if (VMVersion.StartsWith("6.5") || VMVersion.StartsWith("6.7") || VMVersion.StartsWith("7.0") || VMVersion.StartsWith("8.0") || VMVersion.StartsWith("9.0"))
                {
                    executablepath = CurrentUserData.ExePath + "\\bin\\vmdisk6.5.exe";
                    strExePath = CurrentUserData.ExePath + "\\bin\\";
                }
                // A single stopwatch covers all disks, so elapsed and estimated times describe the
                // whole restore and not one disk.
                Stopwatch swStopWatch = new Stopwatch();
                swStopWatch.Reset();
                swStopWatch.Start();
                int nCompletedFiles = 0;
                int nRemainingFiles = remainingFiles;
                ObjUtil.Write_Trace("nRemainingFiles + " + nRemainingFiles.ToString());
                // Each key has its own try block, so an exception on one disk marks only that disk
                // as failed and the loop moves on.
                foreach (string strKey in lstVMDetailsDictionary.Keys)
                {
                    try
                    {
                        bVMRestore = true;
                        // Cancellation is checked only between disks; a vmdisk process that is
                        // already running is not stopped here.
                        if (CheckForRestoreCancel())
                        {
                            bgwVMwareRestore.CancelAsync();
                            break;
                        }

                        string strvmName = lstVMDetailsDictionary[strKey];
                        originalvmName = strvmName;
                        ObjUtil.Write_Trace("originalvmName + " + strvmName);
                        // RemoveEmptyEntries keeps doubled or leading backslashes from shifting
                        // the segment indexes. Example with four parts: "vmdk=D\S\R\ds/dir/f.vmdk"
                        // gives vmdk name D, source S, VM reference R, destination "ds/dir/f.vmdk"
                        // and backuppath "f.vmdk".
                        string[] strArrySplitPath = strKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        if (strArrySplitPath.Length == 4)
                        {
                            strVmdkName = strArrySplitPath[0].ToString().Replace("vmdk=", string.Empty);
                            szSourceIP = strArrySplitPath[1].ToString().Trim();
                            szDestIP = strArrySplitPath[3].ToString().Trim();
                            // backuppath is the text after the last '/'; with no '/' the
                            // LastIndexOf result -1 plus 1 is 0, so the whole segment is used.
                            backuppath = strArrySplitPath[3].ToString().Trim().Substring(strArrySplitPath[3].ToString().Trim().LastIndexOf("/") + 1);
                            strVMRef = strArrySplitPath[2].ToString().Trim();
                            // The backed-up disk file path is the set folder, then the vmdk name,
                            // then a folder named "source vmname", then the disk file name.
                            szCloneSnap = imagename + "\\" + strVmdkName + "\\" + szSourceIP + " " + strvmName + "\\" + backuppath;
                            SelectedBackupPathWithVMFolder = imagename + "\\" + strVmdkName + "\\" + szSourceIP + " " + strvmName;
                        }
                        else if (strArrySplitPath.Length == 3)
                        {
                            // In the three-part form the first segment, with "vmdk=" removed, is
                            // the source, and there is no vmdk-name folder level in the path.
                            szSourceIP = strArrySplitPath[0].ToString().Replace("vmdk=", string.Empty);
                            szDestIP = strArrySplitPath[2].ToString().Trim();
                            backuppath = strArrySplitPath[2].ToString().Trim().Substring(strArrySplitPath[2].ToString().Trim().LastIndexOf("/") + 1);
                            strVMRef = strArrySplitPath[1].ToString().Trim();
                            szCloneSnap = imagename + "\\" + szSourceIP + " " + strvmName + "\\" + backuppath;
                            SelectedBackupPathWithVMFolder = imagename + "\\" + szSourceIP + " " + strvmName;
                        }
                        // A disk file that does not exist brings up an error box naming the path
                        // and marks this disk failed without starting any process.
                        if (File.Exists(szCloneSnap) == true)
                        {
                            // Prepare Command line & Start Restore
                            string szPassWordEncrpyted = ObjUtil.EncryptVmwarePassWord(VMWarePassword);
                            // Two versions of the command are built: the display one masks the
                            // password for logs, and only strcmdlineargs carries the encrypted
                            // value.
                            strcmdlineargs_display = "-clone \"" + szCloneSnap + "\" -host \"" + VMWareIPAdress + "\" -user \"" +
                                                VMWareUserName + "\" -password \"******\" " + "\"" + szDestIP + "\"";
                            strcmdlineargs = "-clone \"" + szCloneSnap + "\" -host \"" + VMWareIPAdress + "\" -user \"" +
                                                VMWareUserName + "\" -password \"" + szPassWordEncrpyted + "\" " + "\"" + szDestIP + "\"";
                            // Newer versions also need the VM's managed-object reference and the
                            // host thumbprint. The reference map is fetched again for every disk
                            // and indexed by the VM reference parsed from the key.
                            if (VMVersion.StartsWith("6.5") || VMVersion.StartsWith("6.7") || VMVersion.StartsWith("7.0") || VMVersion.StartsWith("8.0") || VMVersion.StartsWith("9.0"))
                            {
                                string ThumbPrint = string.Empty;
                                string VMMoref = string.Empty;
                                Hashtable vms = new Hashtable();
                                VmwareBackup.Vmware VMobj = new VmwareBackup.Vmware();
                                vms = VMobj.CLONE_MOREF_all(VMWareIPAdress, VMWareUserName, VMWarePassword, VMWarePort,null,null);
                                ThumbPrint = VMobj.getThumbprint(VMWareIPAdress);
                                VMMoref = (string)vms[strVMRef];
                               
                                // When no reference is found, a pair of quote characters is used,
                                // so the moref argument still appears in the command line.
                                if (String.IsNullOrEmpty(VMMoref)) VMMoref = "\"\"";
                                ObjUtil.Write_Trace("vmware restore 6.5/6.7/7.0");
                                ObjUtil.Write_Trace("VMware Restore HASH_VMRestore:: ");
                                ObjUtil.File_WriteAppend(CurrentUserData.ExePath + "\\bin\\", "vmwrestoretrace6.5.txt", "VMware Restore HASH_VMRestore:: ", true, true, 6, Encoding.ASCII, false);
                                // Each map entry is traced to both the general trace and
                                // vmwrestoretrace6.5.txt, so the reference lookup can be checked
                                // against the command line.
                                foreach (DictionaryEntry entry in vms)
                                {
                                    ObjUtil.Write_Trace(string.Format("{0} = {1}", entry.Key, entry.Value));
                                    ObjUtil.File_WriteAppend(CurrentUserData.ExePath + "\\bin\\", "vmwrestoretrace6.5.txt", string.Format("{0} = {1}", entry.Key, entry.Value), true, true, 6, Encoding.ASCII, false);
                                }
                                strcmdlineargs_display = "-clone \"" + szCloneSnap + "\" -host \"" + VMWareIPAdress + "\" -user \"" +
                                               VMWareUserName + "\" -password \"******\" -vm moref=\"" + VMMoref + "\" -thumb \"" + ThumbPrint + "\" \"" + szDestIP + "\"";
                                strcmdlineargs = "-clone \"" + szCloneSnap + "\" -host \"" + VMWareIPAdress + "\" -user \"" +
                                                   VMWareUserName + "\" -password \"" + szPassWordEncrpyted + "\" " + "-vm moref=\"" + VMMoref + "\" -thumb \"" + ThumbPrint + "\" " + "\"" + szDestIP + "\"";
                            }

                            // psd.txt is removed and then written again with the encrypted
                            // password before launch; it is deleted again once the process
                            // returns.
                            if (File.Exists(strExePath + "psd.txt") == true)
                            {
                                Util.DeleteFileEx(strExePath + "psd.txt");
                            }

                            StreamWriter objPassword = new StreamWriter(strExePath + "psd.txt", false);
                            if (objPassword != null)
                            {
                                objPassword.Write(szPassWordEncrpyted);
                                objPassword.Close();
                            }

                            // The start entry goes to the on-screen log list and to vmwrst.txt in
                            // IBCOMMON, which the completion handler deletes later.
                            VMWareRestoreLogList.Add(LocalizationUtility.GetLocalizationString("VMW_REST_STARTED") + szDestIP);
                            ObjUtil.WriteFile_Append(Util.GetAppDataPath() + "IBCOMMON\\", "vmwrst.txt", "Started VMware Restore '" + szDestIP + "\n", Encoding.Unicode, false);

                            string strDestPath = @"bin\";
                            string strDestEXE = @"vmdisk.exe";

                            if (VMVersion.StartsWith("6.5") || VMVersion.StartsWith("6.7") || VMVersion.StartsWith("7.0") || VMVersion.StartsWith("8.0") || VMVersion.StartsWith("9.0"))
                            {
                                strDestEXE = @"vmdisk6.5.exe";
                                strDestPath = @"bin\";
                            }

                            // Checked by executable name before the copy below overwrites that
                            // executable in the bin folder.
                            Util.IsExeRunning(strDestEXE, true);
                            string txtExePath = CurrentUserData.ExePath.ToString().Trim() + "\\";
                            try
                            {
                                // The executable is copied from the install root into bin,
                                // overwriting, and its attributes are reset to Normal.
                                // executablepath already points into bin, so the copy is what gets
                                // launched. Copy errors are ignored, and any existing bin copy is
                                // used.
                                if (File.Exists(txtExePath + strDestEXE))
                                {
                                    SecureFile.Copy(txtExePath + strDestEXE, txtExePath + strDestPath + strDestEXE, true);

                                    File.SetAttributes(txtExePath + strDestPath + strDestEXE, FileAttributes.Normal);
                                }
                            }
                            catch (Exception)
                            {}

                            ObjUtil.Write_Trace("New VMware Restore commands:: cmdlineargs: " + strcmdlineargs_display);

                            //restore command
                            string strPath = string.Empty;
                            // Both branches use the same bin folder and differ only in which trace
                            // file gets the masked command line.
                            if (VMVersion.StartsWith("6.5") || VMVersion.StartsWith("6.7") || VMVersion.StartsWith("7.0") || VMVersion.StartsWith("8.0") || VMVersion.StartsWith("9.0"))
                            {
                                strPath = CurrentUserData.ExePath + "\\bin\\";
                                ObjUtil.File_WriteAppend(strPath, "vmwrestoretrace6.5.txt", "VMware Restore commands from GUI:: " + strcmdlineargs_display, true, true, 6, Encoding.ASCII, false);
                            }
                            else
                            {
                                strPath = CurrentUserData.ExePath + "\\bin\\";
                                ObjUtil.File_WriteAppend(strPath, "vmwrestoretrace.txt", "VMware Restore commands from GUI:: " + strcmdlineargs_display, true, true, 6, Encoding.ASCII, false);
                            }

                            // inc_stat.txt is removed before launch, so finding it after the
                            // process exits is the only sign that this disk succeeded.
                            string szFileStatFullPath = strPath + "inc_stat.txt";
                            if (File.Exists(szFileStatFullPath) == true)
                            {
                                Util.DeleteFileEx(szFileStatFullPath);
                            }

                            string strSize = string.Empty;
                            Int64 i64vmprogress = 0;

                            // The recorded disk size is read from backup.ini in the VM folder. If
                            // none is recorded, i64vmprogress stays 0 and this disk adds nothing
                            // to the size-weighted progress.
                            ObjUtil.ReadUserProfile(SelectedBackupPathWithVMFolder, "backup.ini", "Size_vmdk", backuppath, ref strSize);
                            if (!string.IsNullOrEmpty(strSize))
                            {
                                i64vmprogress = Util.GetSizeinBytesWithCulture(strSize);
                            }
                            
                            try
                            {
                                // This blocks until vmdisk exits. The finally block advances the
                                // completed and remaining counters even if the call throws.
                                ShellExeVMRestore(executablepath, strcmdlineargs, VMVersion, vmSize, nTotalSizeRestored, i64vmprogress, swStopWatch, nCompletedFiles, nRemainingFiles);


                                if (File.Exists(strExePath + "psd.txt") == true)
                                {
                                    Util.DeleteFileEx(strExePath + "psd.txt");
                                }
                            }
                            finally
                            {
                                nCompletedFiles++;
                                nRemainingFiles--;
                            }

                            string title = string.Empty;
                            // No status file means failure. If the VM reference differs from the
                            // VM name, the message shows both names, and VMWareAnyOneRestoreFail
                            // is set for later reporting.
                            if (!File.Exists(szFileStatFullPath))
                            {
                                if (!string.IsNullOrEmpty(strVMRef) && strVMRef != strvmName)
                                {
                                    title = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_FAILED_ORGNAME") + strvmName + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("UPDATED_VMNAME") + strVMRef +
                                              " Vmdk:" + backuppath + " SourceIP: " + szSourceIP + " DestinationIP: " + VMWareIPAdress;
                                }
                                else
                                {
                                    title = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_FAILED") + strVMRef +
                                             " Vmdk:" + backuppath + " SourceIP: " + szSourceIP + " DestinationIP: " + VMWareIPAdress;
                                }
                                title = title + Environment.NewLine + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("NETWORK_LICENSE_ISSUE");
                                bVMRestore = false;
                                VMWareAnyOneRestoreFail = true;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(strVMRef) && strVMRef != strvmName)
                                {
                                    title = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_COMPLETED_ORGNAME") + strvmName + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("UPDATED_VMNAME") + strVMRef +
                                              " Vmdk:" + backuppath + " SourceIP: " + szSourceIP + " DestinationIP: " + VMWareIPAdress;
                                }
                                else
                                {
                                    title = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("VMDK_UPLOAD_COMPLETED") + strVMRef +
                                             " Vmdk:" + backuppath + " SourceIP: " + szSourceIP + " DestinationIP: " + VMWareIPAdress;
                                }

                                // Adds this disk's size to the running total, so the next disk's
                                // percent starts there. Example: disks of 300 and 700 with vmSize
                                // 1000; after the first, the total is 300, and the second at 50%
                                // shows (350 + 300) * 100 / 1000 = 65%.
                                nTotalSizeRestored += i64vmprogress;
                                
                                // The progress file is reset to 0 so the next disk's first poll
                                // does not read this disk's final percent.
                                System.IO.StreamWriter objStreamWriter = new System.IO.StreamWriter(CurrentUserData.ExePath + "\\bin\\VMRestoreProgress.txt", false);
                                if (objStreamWriter != null)
                                {
                                    objStreamWriter.WriteLine("0");
                                    objStreamWriter.Close();
                                }

                                SecureFile.WriteAllText(System.IO.Path.Combine(CurrentUserData.ExePath, "bin\\VMRestoreProgress.txt"), "0" + Environment.NewLine);
                            }

                            ObjUtil.Write_Trace("[DoVMwareRestore]: " + title);

                            VMWareRestoreLogList.Add(title);
                            ObjUtil.WriteFile_Append(Util.GetAppDataPath() + "IBCOMMON\\", "vmwrst.txt", title + "\n", Encoding.Unicode, false);

                            // Applies the per-VM bkupini_<name>.txt from IBCOMMON to the VM's
                            // backup folder after a run.
                            string restoredIniFile = System.IO.Path.Combine(Util.GetAppDataPath(), "IBCOMMON", "bkupini_" + originalvmName + ".txt");
                            RestoreBackupIni(restoredIniFile, SelectedBackupPathWithVMFolder);
                        }
                        else
                        {
                            IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMWARE_VMDK_NOT_FOUND") + "\n" + szCloneSnap, PopupType.ERROR_ALERT, WindowType.SINGLEBUTTON, false);
                            bVMRestore = false;
                        }
                        // This runs whatever the file check found, including when the disk file
                        // was missing, using the VM name from this key.
                        string file = System.IO.Path.Combine(Util.GetAppDataPath(), "IBCOMMON", "bkupini_" + originalvmName + ".txt");
                        RestoreBackupIni(file, SelectedBackupPathWithVMFolder);
                    }
                    catch (Exception exp)
                    {
                        // Only the exception message is traced, and the disk counts as failed.
                        ObjUtil.Write_Trace("[DoVMwareRestore] : " + exp.Message.ToString());
                        bVMRestore = false;
                    }

                    if (bVMRestore)
                    {
                        // The result lists are filled only when a VM reference was parsed; keys in
                        // neither the three-part nor the four-part form may add nothing.
                        if (!String.IsNullOrEmpty(strVMRef))
                        {
                            VmwarerestoreVMSuccess.Add(strVMRef);
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(strVMRef))
                        {
                            VMwarerestoreVMFailure.Add(strVMRef);
                        }
                    }
                }

                ObjUtil.Write_Trace("Exited DoVMwareRestore()");
            }
            catch (Exception)
            {
            }
            finally
            {
                // The host selection is hidden whether the loop finished, was cancelled or threw.
                IsHostSelectionVisible = false;
            }
        }

        /// <summary>
        /// Runs when the background restore finishes. It hides the progress text and tab, reports
        /// the stop to the service, enables the VMware restore tab again and clears the
        /// login-success flag. IsVMWareRestoreInProgress is set synchronously through uiContext,
        /// and is skipped if uiContext is null. The vmwrst.txt session log is then deleted.
        /// </summary>
        private void bgVMwRestore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                IsRestoreProgressTextVisible = false;
                IsRestoreProgressTabVisible = false;
                ViewModelService.Instance.ServerRestoreStartStopStatus(false,"");
                ServerBackupViewModel.Instance.IsVMwareRestoreTabEnabled = true;
                ServerBackupViewModel.Instance.IsVMwareLoginSuccess = false;
                if (uiContext != null)
                {
                    uiContext.Send(x =>
                    {
                        IsVMWareRestoreInProgress = false;
                    }, null);
                }
                Util.DeleteFileEx(Util.GetAppDataPath() + "IBCOMMON\\vmwrst.txt");
            }
            catch (Exception)
            { }
        }

        #endregion

        /// <summary>
        /// Handles the restore tree's any-item-checked event. Unchecking everything writes an empty
        /// list to VMwareStreamingRestoresetData, which clears the stored set; any checked item
        /// rebuilds the set through UpdateRestoreTreeCheckedStates.
        /// </summary>
        private void VMwareStreamingRestore_IsRestoreTreeAnyItemIsCheckedEvent(bool anyItemChecked)
        {
            try
            {
                IsAnyItemChecked = anyItemChecked;
                UpdateUIBasedOnCheckboxState(anyItemChecked);

                // Clear restore set when unchecking all items
                if (!anyItemChecked)
                {
                    try
                    {
                        var restoreSet = new List<string>();
                        string fileName = "VMwareStreamingRestoresetData";
                        ViewModelUtility.WriteRestoreSetData(restoreSet, fileName);
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_UITrace("Failed to clear restore-set file: " + ex.Message);
                    }
                }
                else
                {
                    UpdateRestoreTreeCheckedStates(IsAnyItemChecked);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in checkbox event handler: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds restore-set strings from the checked nodes after ReverifyFiles removes roots and
        /// covered children. Files become "path:size" and other nodes "path". The
        /// WimlibLocalTreeview type appends ":indexes", so a file /a/b of size 10 with indexes 1
        /// becomes "/a/b:10:1". After an exception the list built so far, or an empty list, is
        /// returned.
        /// </summary>
        internal List<string> GetRestoreSetList()
        {
            List<string> restoreSet = new List<string>();
            try
            {
                // list is a deferred query, so it is enumerated again when the Wimlib form
                // replaces the first result.
                var list = ReverifyFiles(_treeList1.CheckedNodes).Select(x => x.Tag);

                restoreSet = list.Select(x =>
                (x.ResType == TreeDetails.ResourceType.File) ?
                 x.FullPath + ":" + x.Size : x.FullPath).ToList();


                if (RestoreType == AuthListType.WimlibLocalTreeview)
                {
                    restoreSet = list.Select(x =>
                    (x.ResType == TreeDetails.ResourceType.File) ?
                     x.FullPath + ":" + x.Size + ":" + x.Indexes : x.FullPath + ":" + x.Indexes).ToList();
                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetRestoreSetList: " + ex.Message.ToString());
            }

            return restoreSet;
        }


        /// <summary>
        /// Returns distinct VM names from the checked restore nodes, in the order first found. A
        /// level-3 node is the VM itself, deeper nodes climb to their level-3 ancestor, and
        /// shallower nodes fall back to the third segment of their FullPath. Errors are traced, and
        /// the names collected so far are returned.
        /// </summary>
        internal List<string> ExtractVmNamesFromCheckedNodes()
        {
            List<string> restoreVmNames = new List<string>();
            try
            {
                // Get checked restore nodes from restore tree
                var checkedRestoreItems = _treeList1.CheckedNodes; // Restore tree checked nodes
                // A null or empty checked collection gives an empty list.
                if (checkedRestoreItems == null || checkedRestoreItems.Count == 0)
                    return restoreVmNames;
               
                foreach (var selectedNode in checkedRestoreItems)
                {
                    // Get the VM name directly from the Name property for more reliable extraction
                    if (selectedNode?.Tag != null)
                    {
                        string vmName = string.Empty;
                        if (selectedNode.Level == 3)
                        {
                            vmName = selectedNode.Tag.Name;
                        }
                        else if (selectedNode.Level > 3)
                        {
                            // find first existing ancestor
                            var parent = selectedNode;
                            while (parent != null && parent.Level > 3) parent = parent.Parent;
                            // A node is skipped if climbing ends without a level-3 ancestor that
                            // has a Tag.
                            if (parent != null && parent.Level == 3 && parent.Tag != null)
                            {
                                vmName = parent.Tag.Name;
                            }
                        }
                        else
                        {
                            // fallback: parse FullPath
                            string fullPath = selectedNode.Tag.FullPath ?? string.Empty;
                            int colonIndex = fullPath.IndexOf(':');
                            // Text from the first colon on, such as an appended size, is removed;
                            // a colon at index 0 is left alone. Example: "host/dc/vmA/disk:123"
                            // becomes "host/dc/vmA/disk", and the third segment gives "vmA".
                            if (colonIndex > 0)
                            {
                                fullPath = fullPath.Substring(0, colonIndex);
                            }

                            string[] parts = fullPath.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 3)
                            {
                                vmName = parts[2];
                            }
                        }

                        if (!string.IsNullOrEmpty(vmName) && !restoreVmNames.Contains(vmName))
                        {
                            restoreVmNames.Add(vmName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ExtractVmNamesFromCheckedNodes: " + ex.Message);
            }

            return restoreVmNames;
        }
        /// <summary>
        /// Writes the current restore set to storage named by restore type:
        /// VMwareStreamingRestoresetData for OnlineTreeview and ListViewRestoreSet for
        /// SnaphotTreeview. Any other type writes nothing.
        /// </summary>
        private void UpdateRestoreTreeCheckedStates(bool x)
        {
            try
            {
                var restoreSet = new List<string>();
                restoreSet = GetRestoreSetList();
                string fileName = "VMwareStreamingRestoresetData";
                if (RestoreType.Equals(AuthListType.OnlineTreeview))
                {
                    ViewModelUtility.WriteRestoreSetData(restoreSet, fileName);
                }
                else
                {
                    string listviewfilename = "ListViewRestoreSet";
                    if (RestoreType.Equals(AuthListType.SnaphotTreeview))
                    {
                        ViewModelUtility.WriteRestoreSetData(restoreSet, listviewfilename);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreViewModel.UpdateRestoreTreeCheckedStates: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Keeps only the checked nodes that need listing on their own. Root nodes are dropped. A
        /// node is kept if it has no parent, if its parent is unchecked or indeterminate (IsChecked
        /// null), or if its checked parent is the root. Example: root, checked folder F, checked
        /// file f in F: F is kept and f is dropped because F already covers it.
        /// </summary>
        public List<TreeNode> ReverifyFiles(IEnumerable<TreeNode> selectedNodes)
        {
            var finalSelectedNodes = new List<TreeNode>();
            try
            {
                foreach (var node in selectedNodes)
                {
                    if (node.Tag.ResType != TreeDetails.ResourceType.Root)
                    {
                        if (node.Parent != null)
                        {
                            if (node.Parent.IsChecked != null && node.Parent.IsChecked.Value == true)
                            {
                                if (node.Parent.Tag.ResType == TreeDetails.ResourceType.Root)
                                {
                                    finalSelectedNodes.Add(node);
                                }
                            }
                            else
                            {
                                finalSelectedNodes.Add(node);
                            }
                        }
                        else
                        {
                            finalSelectedNodes.Add(node);
                        }
                    }
                }

                return finalSelectedNodes;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.Delete_RestoreDeleteSucessEvent: " + ex.Message.ToString());
            }

            return finalSelectedNodes;
        }


        /// <summary>
        /// Next is enabled only when something is checked and the tree holds more than one
        /// top-level item.
        /// </summary>
        private void UpdateUIBasedOnCheckboxState(bool hasCheckedItems)
        {
            try
            {
                NextButtonEnabled = hasCheckedItems && !IsOnlyRootNodePresent();

                if (RestoreCommonHeaderVM != null)
                {
                    RestoreCommonHeaderVM.IsAnyItemChecked = hasCheckedItems;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error updating UI based on checkbox state: " + ex.Message);
            }
        }
        /// <summary>
        /// Counts the tree's top-level items. Zero or one gives true. If the tree or its Items is
        /// null, the lifted comparison null &lt;= 1 is false, so the result is false.
        /// </summary>
        public bool IsOnlyRootNodePresent()
        {
            try
            {
                ItemsControl item = _treeList1;
                var ItemCount = item?.Items?.Count;
                return ItemCount <= 1 ? true : false;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Disables Next on the VMwareRestoreVM held by the VMWareViewModel singleton, then shows
        /// the snapshot view.
        /// </summary>
        private void SnapShotsCommandExecute(object o)
        {
            if (VMWareViewModel.Instance.VMwareRestoreVM.NextButtonEnabled)
            {
                VMWareViewModel.Instance.VMwareRestoreVM.NextButtonEnabled = false;
            }
            IsSnapshotViewVisible = true;
        }
        /// <summary>
        /// Raises change notification only when the value actually changes, so repeated checkbox
        /// events do not notify again.
        /// </summary>
        public bool IsAnyItemChecked
        {
            get { return _isAnyItemChecked; }
            set
            {
                if (_isAnyItemChecked != value)
                {
                    _isAnyItemChecked = value;
                    RaisePropertyChanged(nameof(IsAnyItemChecked));
                }
            }
        }
       

        /// <summary>
        /// Forwards to the snapshot header view model. With no header the getter returns null and
        /// the setter does nothing.
        /// </summary>
        public string SnapShotDateTime
        {
            get
            {
                return RestoreSnapShotHeaderVM?.SnapShotDateTime;
            }
            set
            {
                if (RestoreSnapShotHeaderVM is not null &&
                    RestoreSnapShotHeaderVM.SnapShotDateTime != value)
                {
                    RestoreSnapShotHeaderVM.SnapShotDateTime = value;
                    RaisePropertyChanged(nameof(SnapShotDateTime));
                }
            }
        }
        /// <summary>
        /// Forwards to the snapshot header; with no header it reads as false and ignores writes.
        /// </summary>
        public bool IsSnapshotBackButtonEnabled
        {
            get
            {
                return RestoreSnapShotHeaderVM?.IsSnapshotBackButtonEnabled ?? false;
            }
            set
            {
                if (RestoreSnapShotHeaderVM is not null &&
                    RestoreSnapShotHeaderVM.IsSnapshotBackButtonEnabled != value)
                {
                    RestoreSnapShotHeaderVM.IsSnapshotBackButtonEnabled = value;
                    RaisePropertyChanged(nameof(IsSnapshotBackButtonEnabled));
                }
            }
        }
        /// <summary>
        /// Only true switches both the local and the shared list type to OnlineTreeview; false
        /// leaves them as they are.
        /// </summary>
        private void Instance_TabSelectedStatusReceived(bool isOnlineRestore)
        {
            try
            {
                if (isOnlineRestore)
                {
                    RestoreType = AuthListType.OnlineTreeview;
                    ViewModelService.Instance.authlistType = AuthListType.OnlineTreeview;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreViewModel.Instance_TabSelectedStatusReceived: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Closing the snapshot view returns to online restore mode and refreshes the device list
        /// with false.
        /// </summary>
        private void Instance_SnapShotViewClosed()
        {
            IsSnapshotViewVisible = false;
            Instance_TabSelectedStatusReceived(isOnlineRestore: true);
            RefreshCommandExecuteDevice(false);
        }
        /// <summary>
        /// The setter notifies on every assignment, including the same instance again.
        /// </summary>
        public VmSnapShotViewModel RestoreSnapShotHeaderVM
        {
            get { return rrestoreSnapShotHeaderVM; }
            set
            {
                rrestoreSnapShotHeaderVM = value;
                RaisePropertyChanged(nameof(RestoreSnapShotHeaderVM));
            }
        }
        /// <summary>
        /// Puts the shared list type into snapshot mode first. Only when OpenSnapShotsView returns
        /// false is the local view switched: snapshot view shown, tree cleared, back button
        /// enabled, list tasks cleared, restore type set and the tree rebuilt. A null header
        /// throws, and the exception is traced.
        /// </summary>
        private void Instance_SnapShotViewOpened()
        {
            try
            {   
                ViewModelService.Instance.authlistType = AuthListType.SnaphotTreeview;
                if (RestoreSnapShotHeaderVM.OpenSnapShotsView() == false)
                {
                    RestoreSnapShotHeaderVM.IsSnapshotViewVisible = true;
                    _treeList1.ClearItems();
                    IsSnapshotBackButtonEnabled = true;
                    ClearAuthListTasks();
                    RestoreType = AuthListType.SnaphotTreeview;
                    UpdateTreeView();
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreViewModel.ChangeRestoreLocation: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// After the user picks a backup location, Next is evaluated again, since the chosen path
        /// may change whether it can be enabled.
        /// </summary>
        private void BackupSetFileBrowserCommandExecute(object o)
        {
            
            string szDscription = LocalizationUtility.GetLocalizedMessage("VMWARE_RESTORE_DESCRIPTION_1");
            GetSelectedPathforRestore(szDscription, o);
            EvaluateNextButtonEnabledProp();
        }

        /// <summary>
        /// Collects checked VM disk paths from VMWareTreeRestoreData and sets IsAnyVMChecked.
        /// Backup-folder mode asks each top-level item for its checked VM paths. Otherwise the
        /// checked nodes of each item's children come back as newline-separated text, and only
        /// lines starting with "vmdk=" are kept.
        /// </summary>
        private bool OnRestoreTreeCheckedChanged(bool showpop = false)
        {
            List<string> checkedVmPaths = new List<string>();

            // Instead of checking only CheckedNodes, iterate over whole tree
            if (IsRestoreFromBKPFolder)
            {
                for (int i = 0; i < VMWareTreeRestoreData.Count; i++)
                {
                    var checkedPaths = VMWareVirtualMachinesModel.GetCheckedVmPaths(new ObservableCollection<VMWareVirtualMachinesModel> { VMWareTreeRestoreData[i] }, "");
                    checkedVmPaths.AddRange(checkedPaths);
                }
            }
            else
            {
                for (int i = 0; i < VMWareTreeRestoreData.Count; i++)
                {
                    // Get all checked nodes (not just top-level ones)
                    string checkedNodes = VMWareVirtualMachinesModel.GetCheckedNodes(VMWareTreeRestoreData[i].Children, false, true);

                    // Parse checked nodes and keep only those starting with "vmdk="
                    var items = checkedNodes.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in items)
                    {
                        if (item.StartsWith("vmdk="))
                        {
                            checkedVmPaths.Add(item);
                        }
                    }
                }
            }

            if (checkedVmPaths.Capacity <= 0)
            {
                // With no collected paths, an optional error popup asks the user to select a VM,
                // the progress display is hidden and the restore button is enabled again.
                if (showpop == true)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMWARE_SEL_VM_4_RESTORE"), PopupType.ERROR_ALERT, WindowType.SINGLEBUTTON, false);
                }
                IsRestoreProgressTextVisible = false;
                IsRestoreProgressTabVisible = false;
                IsVMWareRestoreButtonEnabled = true;
                IsAnyVMChecked = false;
            }
            else
            {
                IsAnyVMChecked = true;
            }
            return IsAnyVMChecked;
        }


        /// <summary>
        /// Notifies only when the visibility flag changes.
        /// </summary>
        public bool IsCommonHeaderVisible
        {
            get { return _isCommonHeaderVisible; }
            set
            {
                if (_isCommonHeaderVisible != value)
                {
                    _isCommonHeaderVisible = value;
                    RaisePropertyChanged(nameof(IsCommonHeaderVisible));
                }
            }
        }


    }
}
