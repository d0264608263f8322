/*
 * Decides whether the main window may close or the user may disconnect, and runs the last shutdown
 * steps. Every check reads shared flags on ViewModelService.Instance and GetOperationStatus, asks
 * the user through Yes/No dialogs, and returns false to keep the application running. Restores in
 * progress are found by marker files in the IBCOMMON folder under the log path. Cancelling one
 * reads its marker, deletes it, writes the session log and history record, and calls
 * Util.IsExeRunning on the related executables. For a disconnect, IsUserDisconnecting calls
 * TerminateAllOperations and then CheckforOperationComplete, which hands off to StopOperation to
 * write the terminate files.
 */
using System;
using System.Threading;
using Client.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.ViewModelServices;
using System.Diagnostics;

namespace BriveDor.ViewModels.Utility
{
    using System.IO;
    using System.Text;
    using IDComponent;
    using IDComponent.TCP;
    using IDUserControlLib.ViewModels.MessageBoxServices;
    using IDUserControlLib.ViewModels.Utility;
    using Microsoft.Win32;
    using Sync;
    using static Client.Utility.GlobalOperation;
    using static BriveDor.ViewModels.ViewModelServices.ViewModelService;
    using static IDComponent.Utility.Constants;
    using static Client.Utility.UserDetails;

    /// <summary>
    /// Holds one Util and one GlobalOperation per instance; most methods also build their own
    /// GlobalOperation, so paths are read fresh on each call.
    /// </summary>
    class ApplicationClose
    {
        /// <summary>
        /// Built in the constructor from the log path, exe path and current profile name, and used
        /// for logging and file I/O by every method except ApplicationCloseFunc, which builds its
        /// own local Util.
        /// </summary>
        private Util objUtil;
        /// <summary>
        /// Shadowed by locals in IsUserDisconnecting, ApplicationCloseFunc and WriteTerminateFile;
        /// the field itself is read only by the search-terminate calls in ApplicationExit and
        /// CheckforOperationComplete.
        /// </summary>
        private GlobalOperation GlobalOp = null;
        public ApplicationClose()
        {
            GlobalOp = new GlobalOperation();
            objUtil = new Util(GlobalOp.sLogPath, GlobalOp.sEXEPath, CurrentUserData.ProfileName);
        }
        /// <summary>
        /// Returns true to let the window close and false to keep it open. The checks run in this
        /// order: scheduler tab, reindexing, backup or restore for this profile, restore marker
        /// files, and finally search. The first check that shows a dialog decides the result,
        /// except for the reindex prompt, which continues on Yes.
        /// </summary>
        public bool ApplicationExit()
        {
            GlobalOperation objOper = new GlobalOperation();

            string strMessage = string.Empty;
            bool skipRestoreChecks = false;
            try
            {
                // The flag is set before the scheduler-tab test, so it stays set even when the
                // close is refused.
                Instance.IsAllTabsUnSelected = true;
                if (Instance.IsStaySchedulerTabSelected)
                {
                    return false;
                }
                // On Yes, "2" is written to terminate_reindex.txt in the user's IDTEMP folder and
                // the status is marked complete so the close can go on. On No, the window stays
                // open.
                if (!GetOperationStatus.IsReindexingComplete)
                {
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_STOPREINDEXING"), PopupType.Question))
                    {
                        objUtil.WriteFile(objOper.sAppPath + Util.CurrentUser(objUtil.APPDATA_PATH) + "\\IDTEMP\\", "terminate_reindex.txt", "2", Encoding.Unicode, false);
                        BriveDor.ViewModels.ViewModelServices.ViewModelService.GetOperationStatus.IsReindexingComplete = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                // Skipped entirely while a scheduled backup runs. Inside it, a manual backup, a
                // restore or an unfinished local backup counts only when it belongs to the profile
                // currently loaded.
                if (!Instance.SchBackupIsRunning)
                {
                    if ((Instance.IsBackupInProgress && !BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.SchBackupIsRunning) || Instance.IsRestoreInProgress || (!GetOperationStatus.IsLocalBackupComplete))
                    {
                        if (Instance.Bckuprunningforprofile == objOper.sprofilename || Instance.Restrunningforprofile == objOper.sprofilename)
                        {
                            // Names the running work for the prompt. For example, a manual backup
                            // plus a restore gives the backup text, " / ", then the restore text;
                            // a restore alone gives only the restore text.
                            string strMode = string.Empty;
                            if ((Instance.IsBackupInProgress && !BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.SchBackupIsRunning) || !GetOperationStatus.IsLocalBackupComplete)
                            {
                                if (Instance.IsRestoreInProgress)
                                {
                                    strMode = LocalizationUtility.GetLocalizedMessage("MSG_BKP") + " / " + LocalizationUtility.GetLocalizedMessage("MSG_RESTORE");
                                }
                                else
                                {
                                    strMode = LocalizationUtility.GetLocalizedMessage("MSG_BKP");
                                }
                            }
                            else if (Instance.IsRestoreInProgress)
                            {
                                strMode = LocalizationUtility.GetLocalizedMessage("MSG_RESTORE");
                            }

                            strMessage = LocalizationUtility.GetLocalizedMessage("MSG_APPCLOSEWARNING");

                            // Within this profile block the SQL, Microsoft 365 and Oracle markers
                            // are tested in that order, and the first one found decides the
                            // result.
                            if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\sqlrst.txt"))
                            {
                                strMessage = "SQL Server restore operation is in progress. Would you like to close the application?\n\n[SQL Server restore operation will be cancelled]";
                                if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                                {
                                    EndSQLRestore(objOper);
                                    return true;
                                }
                                else
                                    return false;
                            }

                            // Uses += so that the prompt shows the MSG_APPCLOSEWARNING text first
                            // and the Microsoft 365 text after it.
                            if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\ofc365rst.txt"))
                            {
                                strMessage += "The Microsoft 365 restore operation is currently in progress." +
                                              "Quitting the application now will cancel the restore.\n\nDo you want to continue?";
                                if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                                {
                                    // On Yes, only the marker and the progress file are removed
                                    // before the close is allowed; nothing else is signalled from
                                    // here.
                                    Util.DeleteFileEx(CurrentUserData.AppPath + "\\IBCOMMON\\ofc365rst.txt");
                                    Util.DeleteFileEx(CurrentUserData.AppPath + objUtil.IBCOMMON + "\\Office365Progress.txt");
                                    return true;
                                }

                                return false;
                            }

                            if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\oracle_restore.txt"))
                            {
                                strMessage += LocalizationUtility.GetLocalizedMessage("ORACLE_APPCLOSE_CANCEL_CONFIRMATION_1") + "\n\n";
                                strMessage += LocalizationUtility.GetLocalizedMessage("ORACLE_APPCLOSE_CANCEL_CONFIRMATION_2");
                                // strMode is passed to string.Format here, so any format
                                // placeholder in the combined localized text receives the backup
                                // or restore mode.
                                if (BriveDorMessageBoxForm.ShowYesNoDialog(string.Format(strMessage, strMode), PopupType.Question))
                                {
                                    Instance.RaiseStopRestore();
                                    Util.DeleteFileEx(objOper.sLogPath + objUtil.IBCOMMON + "\\oracle_restore.txt");
                                    return true;
                                }
                                return false;
                            }
                            else
                            {
                                // Reached when none of the three markers exists. The running work
                                // is announced over TCP as CLOSE_UI_NOTIFICATIONS with
                                // "MSG_BCKUPRESTRUNNING:" plus the mode, and the close goes ahead
                                // without a prompt.
                                if (((Instance.IsBackupInProgress && !BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.SchBackupIsRunning) || Instance.IsRestoreInProgress || (!GetOperationStatus.IsLocalBackupComplete)))
                                {
                                    TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.CLOSE_UI_NOTIFICATIONS, "MSG_BCKUPRESTRUNNING:" + strMode));
                                }
                            }
                            // Once set, this suppresses the VMware, Hyper-V, SQL and Microsoft 365
                            // marker checks below, but not the second VMware check or the Oracle
                            // check.
                            skipRestoreChecks = true;
                        }
                    }
                }

                // Yes cancels the VMware restore through EndVMwareRestore and closes. No keeps the
                // window open.
                if (!skipRestoreChecks && File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\vmwrst.txt"))
                {
                    strMessage = LocalizationUtility.GetLocalizationString("MSG_VMWARE_APPEXIT");
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                    {
                        EndVMwareRestore(objOper);
                        return true;
                    }
                    else
                        return false;
                }

                if (!skipRestoreChecks && File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\hypvrst.txt"))
                {
                    strMessage = "Hyper-V restore operation is in progress. Would you like to close the application?\n\n[Hyper-V restore operation will be cancelled]";
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                    {
                        EndHyperVRestore(objOper);
                        return true;
                    }
                    else
                        return false;
                }

                // Here strMessage is assigned rather than appended, so the SQL prompt never
                // carries the earlier warning text.
                if (!skipRestoreChecks && File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\sqlrst.txt"))
                {
                    strMessage = "SQL Server restore operation is in progress. Would you like to close the application?\n\n[SQL Server restore operation will be cancelled]";
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                    {
                        EndSQLRestore(objOper);
                        return true;
                    }
                    else
                        return false;
                }

                if (!skipRestoreChecks && File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\ofc365rst.txt"))
                {
                    // Any earlier branch that set strMessage has returned by this point or has set
                    // skipRestoreChecks, so the prompt here is only the Microsoft 365 text.
                    strMessage += "The Microsoft 365 restore operation is currently in progress." +
                                  "Quitting the application now will cancel the restore.\n\nDo you want to continue?";
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                    {
                        Util.DeleteFileEx(CurrentUserData.AppPath + "\\IBCOMMON\\ofc365rst.txt");
                        Util.DeleteFileEx(CurrentUserData.AppPath + objUtil.IBCOMMON + "\\Office365Progress.txt");
                        return true;
                    }

                    return false;
                }

                // Without the skip flag this test cannot match, because the same marker would
                // already have returned above. It takes effect only after the profile block has
                // set skipRestoreChecks.
                if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\vmwrst.txt"))
                {
                    strMessage = LocalizationUtility.GetLocalizationString("MSG_VMWARE_APPEXIT");
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                    {
                        EndVMwareRestore(objOper);
                        return true;
                    }
                    else
                        return false;
                }

                // Unlike the Oracle branch in the profile block, this one cancels through
                // EndOracleRestore, which writes a history record, and does not raise the
                // stop-restore event.
                if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\oracle_restore.txt"))
                {
                    strMessage = "Oracle restore operation is in progress. Would you like to close the application?\n\n[Oracle restore operation will be cancelled]";
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(strMessage, PopupType.Question))
                    {
                        EndOracleRestore(objOper);
                        return true;
                    }
                    else
                        return false;
                }

                // An unfinished search does not block the close. A terminate file named after the
                // current user is written with "3" through RestoreViewModelService, and the close
                // proceeds.
                if (!GetOperationStatus.IsSearchComplete)
                {
                    RestoreViewModelService.Instance.WriteTerminateFile("search_term_" + Util.CurrentUser(GlobalOp.sAppPath) + ".txt", "3");
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception while checking is logged, and then the current process is killed
                // instead of returning to the caller.
                objUtil.Write_UITrace("ApplicationExit(): " + ex.Message + ex.ToString());
                Process.GetCurrentProcess().Kill();
                return true;
            }


        }


        /// <summary>
        /// Expects vmwrst.txt as Unicode lines: mode, start time in ticks, session id, then further
        /// entries. The marker is deleted before the lines are parsed, so a parse failure still
        /// leaves it removed.
        /// </summary>
        private void EndVMwareRestore(GlobalOperation objOper)
        {
            try
            {
                string Mode = string.Empty;
                if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\vmwrst.txt"))
                {
                    string temp = string.Empty;
                    objUtil.Read_File(objOper.sLogPath + objUtil.IBCOMMON + "\\", "vmwrst.txt", Encoding.Unicode, ref temp);

                    Util.DeleteFileEx(objOper.sLogPath + objUtil.IBCOMMON + "\\vmwrst.txt");
                    string[] valuesVMWare = temp.Trim().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    // An empty or missing marker leaves Mode empty, which selects the vmdisk
                    // branch below.
                    Mode = valuesVMWare.Length > 0 ? valuesVMWare[0] : string.Empty;


                    if (valuesVMWare.Length >= 3)
                    {
                        // A non-numeric tick value throws here. The catch below logs it, so the
                        // executable handling after this block is skipped in that case.
                        DateTime startTime = new DateTime(Convert.ToInt64(valuesVMWare[1]));
                        string sessionId = valuesVMWare[2];

                        if (valuesVMWare.Length >= 3)
                        {
                            // Starts at index 2, so the session id line itself is written to the
                            // session log along with every later entry.
                            for (int i = 2; i <= valuesVMWare.Length - 1; i++)
                            {
                                // The session log path is \<user>\Session\Restore\<sessionId>.
                                // Entries go in at level 0, and the cancel message below uses
                                // level 2.
                                objUtil.Write_Log(string.Format("\\{0}\\{1}\\{2}\\{3}", Util.CurrentUser(objOper.sLogPath), "Session", "Restore", sessionId), valuesVMWare[i], 0);
                            }

                        }
                        objUtil.Write_Log(string.Format("\\{0}\\{1}\\{2}\\{3}", Util.CurrentUser(objOper.sLogPath), "Session", "Restore", sessionId), "VMware restore operation canceled by user.", 2);
                        // The record uses status 3 and an item count of (lines - 2) / 2; for
                        // example, 7 lines give 5 / 2 = 2 in integer division.
                        objUtil.WriteToXMLFile(startTime, DateTime.Now.ToLocalTime(), objOper.sUsername, sessionId, 3, ((valuesVMWare.Length - 2) / 2), 0, 0, 0, "VMware restore", "string");
                    }
                }
                // The folder-backup mode selects VmwareStreamingClient.exe. Any other mode,
                // including an empty one, selects both vmdisk executables.
                if (!string.IsNullOrEmpty(Mode) && Mode == VMWARE_BKP_FOLDER_BKP)
                {
                    Util.IsExeRunning("VmwareStreamingClient.exe", true);
                }
                else
                {
                    Util.IsExeRunning("vmdisk.exe", true);
                    Util.IsExeRunning("vmdisk6.5.exe", true);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("EndVMwareRestore(): " + ex.Message + ex.ToString());
            }
        }

        /// <summary>
        /// Expects hypvrst.txt as Unicode lines: start time in ticks, session id, then entries. Two
        /// lines are enough for a history record, and entries from index 2 onward are copied to the
        /// session log.
        /// </summary>
        private void EndHyperVRestore(GlobalOperation objOper)
        {
            try
            {
                string delfilename;
                if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\hypvrst.txt"))
                {
                    string temp = string.Empty;
                    objUtil.Read_File(objOper.sLogPath + objUtil.IBCOMMON + "\\", "hypvrst.txt", Encoding.Unicode, ref temp);

                    Util.DeleteFileEx(objOper.sLogPath + objUtil.IBCOMMON + "\\hypvrst.txt");
                    string[] valuesHyperV = temp.Trim().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    objUtil.Write_Trace($@"EndHyperVRestore(): arrFileContent Length: {valuesHyperV.Length}, Content::{temp}");
                    if (valuesHyperV.Length >= 2)
                    {

                        DateTime startTime = new DateTime(Convert.ToInt64(valuesHyperV[0]));
                        string sessionId = valuesHyperV[1];

                        if (valuesHyperV.Length >= 3)
                        {
                            for (int i = 2; i <= valuesHyperV.Length - 1; i++)
                            {
                                objUtil.Write_Log(string.Format("\\{0}\\{1}\\{2}\\{3}", Util.CurrentUser(objOper.sLogPath), "Session", "Restore", sessionId), valuesHyperV[i], 0);
                            }

                        }

                        objUtil.Write_Log(string.Format("\\{0}\\{1}\\{2}\\{3}", Util.CurrentUser(objOper.sLogPath), "Session", "Restore", sessionId), "HyperV restore operation canceled by user.", 2);
                        objUtil.Write_Trace($@"EndHyperVRestore(): XMLContent srtme: {startTime}, session::{sessionId}");

                        // Unlike the VMware and Oracle records, the item count here is fixed at 0.
                        objUtil.WriteToXMLFile(startTime, DateTime.Now.ToLocalTime(), objOper.sUsername, sessionId, 3, 0, 0, 0, 0, "HyperV restore", "string");
                    }
                }

                // Built from the application-data path rather than the log path used for the
                // restore marker.
                delfilename = String.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), "IBCOMMON", "hyperv_rest_sch_term.txt");
                Util.IsExeRunning("hypervdisk.exe", true);

                // Polls every 100 ms on the calling thread and has no timeout; the loop ends only
                // once the file is gone.
                while (System.IO.File.Exists(delfilename))
                {
                    Thread.Sleep(100);
                }
                Util.DeleteFileEx(objOper.sLogPath + objUtil.IBCOMMON + "\\hypvrst.txt");
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("EndHyperVRestore(): " + ex.Message + ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing when sqlrst.txt is absent. Otherwise it calls IsExeRunning on
        /// id_sqlbackup.exe, leaves an empty sqlrstcancel.txt, and removes the marker.
        /// </summary>
        private void EndSQLRestore(GlobalOperation objOper)
        {
            try
            {
                if (File.Exists(objOper.sLogPath + objUtil.IBCOMMON + "\\sqlrst.txt"))
                {
                    Util.IsExeRunning("id_sqlbackup.exe", true);
                    SecureFile.WriteAllText(objOper.sLogPath + objUtil.IBCOMMON + "\\sqlrstcancel.txt", "");
                    Util.DeleteFileEx(objOper.sLogPath + objUtil.IBCOMMON + "\\sqlrst.txt");
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("EndSQLRestore(): " + ex.Message + ex.ToString());
            }
        }


        /// <summary>
        /// The marker is removed whenever it exists. A history record is written only when it has
        /// at least four lines, with start ticks and session id on the first two.
        /// </summary>
        private void EndOracleRestore(GlobalOperation objOper)
        {
            try
            {
                string fileName = objOper.sLogPath + objUtil.IBCOMMON + "\\oracle_restore.txt";

                if (File.Exists(fileName))
                {
                    string temp = string.Empty;
                    objUtil.Read_File(objOper.sLogPath + objUtil.IBCOMMON + "\\", "oracle_restore.txt", Encoding.Unicode, ref temp);

                    Util.DeleteFileEx(fileName);
                    string[] values = temp.Trim().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    if (values.Length >= 4)
                    {
                        DateTime startTime = new DateTime(Convert.ToInt64(values[0].Trim()));
                        string strSessionID = values[1].Trim();

                        // The item count is (lines - 2) / 2; for example, 4 lines give 1 and 5
                        // lines give 1.
                        objUtil.WriteToXMLFile(startTime, DateTime.Now.ToLocalTime(),
                                                            objOper.sUsername, strSessionID,
                                                            0,
                                                            (values.Length - 2) / 2,
                                                            0, 0, 0,
                                                            "Oracle restore", "string");
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("EndOracleRestore(): " + ex.Message + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true to allow the disconnect. The checks run in order: reindexing, backup or
        /// restore, remaining operations, then the scheduler tab. A Yes to the reindex prompt
        /// returns true at once, so the later checks are skipped in that case.
        /// </summary>
        public bool IsUserDisconnecting()
        {
            GlobalOperation GlobalOp = new GlobalOperation();
            try
            {
                if (!GetOperationStatus.IsReindexingComplete)
                {
                    if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_STOPREINDEXING"), PopupType.Question))
                    {
                        objUtil.WriteFile(GlobalOp.sAppPath + Util.CurrentUser(GlobalOp.sAppPath) + "\\IDTEMP\\", "terminate_reindex.txt", "2", Encoding.Unicode, false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                // This test also counts scheduled backups. TerminateAllOperations then applies its
                // own narrower test, which leaves those out.
                if ((Instance.IsRestoreInProgress || Instance.IsBackupInProgress || !GetOperationStatus.IsLocalBackupComplete))
                {
                    if (!TerminateAllOperations())
                    {
                        return false;
                    }
                }

                if (!CheckforOperationComplete())
                {
                    return false;
                }

                Instance.IsAllTabsUnSelected = true;
                if (Instance.IsStaySchedulerTabSelected)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure refuses the disconnect, the opposite of ApplicationExit and
                // CheckforOperationComplete, which let the close go ahead on error.
                objUtil.Write_Trace("Error in ApplicationClose.IsUserDisconnecting: " + ex.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns true when no manual backup, restore or unfinished local backup belongs to the
        /// current profile, or when the user agrees to stop it. Returns false on No or on an
        /// exception.
        /// </summary>
        public bool TerminateAllOperations()
        {
            bool isLogout = true;
            try
            {
                if ((Instance.IsBackupInProgress && !Instance.SchBackupIsRunning) || Instance.IsRestoreInProgress || (!GetOperationStatus.IsLocalBackupComplete))
                {
                    if (Instance.Bckuprunningforprofile == GetUserDetailsObj().sProfilename || Instance.Restrunningforprofile == GetUserDetailsObj().sProfilename)
                    {
                        // One prompt covers both kinds of work. On Yes, a stop is raised for each
                        // of backup and restore whose recorded profile matches, so both can be
                        // stopped together.
                        isLogout = BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_STOPBACKUPRESTORE"), PopupType.Question);
                        if (isLogout)
                        {
                            if (Instance.Bckuprunningforprofile == GetUserDetailsObj().sProfilename)
                            {
                                Instance.RaiseStopBackup(true, "");
                            }
                            if (Instance.Restrunningforprofile == GetUserDetailsObj().sProfilename)
                            {
                                Instance.RaiseStopRestore();
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return isLogout;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("TerminateAllOperations: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Runs the last shutdown steps. The TCP notices and profile updates sit in an inner try,
        /// so their failure still lets the temp folder cleanup and the event detach run.
        /// </summary>
        public void ApplicationCloseFunc()
        {
            try
            {
                GlobalOperation GlobalOp = new GlobalOperation();
                string strDBName = "";
                // This local Util is built from the app path and the stripped profile name and
                // hides the field; the outer catch still logs through the field.
                Util objUtil = new Util(GlobalOp.sAppPath, GlobalOp.sEXEPath, Util.StripSpecialChars(GlobalOp.sprofilename));
                try
                {
                    // MINIMIZE_UI is sent only when the tray executable is running.
                    // RELEASE_RESOURCE for "MAINUI" is sent in every case.
                    if (Util.IsExeRunning(UserDetails.strTrayExeName, false))
                        TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.MINIMIZE_UI, "MainAppMin"));
                    TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.RELEASE_RESOURCE, "MAINUI"));

                    // StatusKey is read from the ini under the log path, and when it is "0" the
                    // Loggedin key is reset to "0" in the ini under the app path.
                    objUtil.ReadUserProfile(GlobalOp.sLogPath + objUtil.IBCOMMON + "\\", objUtil.IBWINIDRIVEINI, objUtil.ELMERAIDRIVE, "StatusKey", ref strDBName);
                    if (strDBName == "0")
                    {
                        objUtil.WriteUserProfile(GlobalOp.sAppPath + objUtil.IBCOMMON + "\\", objUtil.IBWINIDRIVEINI, objUtil.ELMERAIDRIVE, "Loggedin", "0");
                        try
                        {
                            // For sync app
                            string userName = GlobalOp.sUsername;
                            // Falls back to the UserName key in the same ini when the session has
                            // no user name.
                            if (String.IsNullOrEmpty(userName))
                            {
                                objUtil.ReadUserProfile(GlobalOp.sAppPath + objUtil.IBCOMMON + "\\", objUtil.IBWINIDRIVEINI, objUtil.ELMERAIDRIVE, "UserName", ref userName);
                            }

                            string syncAppDataFullFilePath = PathEngine.GetSyncAppDataFullFilePath(userName);
                            // The sync settings flag is written only when both the user name and
                            // the sync file path are non-empty.
                            if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(syncAppDataFullFilePath))
                            {
                                UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFullFilePath, ConfigurationKey.DIFF_USER_LOGGEDIN,
                                    "true");
                            }

                        }
                        catch
                        {
                            // this is wrapped in try/catch to make sure app closes
                            // fine even if sync app write to file fails
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Inner failures are logged here and do not stop the steps below.
                    TCPServer.WriteLog("App Close " + ex.Message + Environment.NewLine);
                }

                if (Directory.Exists(GlobalOp.sAppPath + GlobalOp.sLocalTemp))
                {
                    // Deletes recursively. A locked file makes Directory.Delete throw, and the
                    // outer catch then skips the TimeChanged detach.
                    Directory.Delete(GlobalOp.sAppPath + GlobalOp.sLocalTemp, true);
                }
                // SystemEvents is static, so a handler left attached would keep this instance
                // reachable.
                SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("ApplicationCloseFunc: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears cached time-zone and culture data so that later local-time conversions use the
        /// changed system clock settings.
        /// </summary>
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                objUtil.Write_Trace("SystemEvents TimeChanged triggered from MainUI");
                TimeZoneInfo.ClearCachedData();
                System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("SystemEvents_TimeChanged MainUI: " + ex.Message);
            }
        }

        /// <summary>
        /// Deals with only the first unfinished operation in the order delete, put-back, search,
        /// snapshots. StopOperation then signals every operation still flagged as incomplete, not
        /// just the one asked about.
        /// </summary>
        public bool CheckforOperationComplete()
        {
            try
            {
                if (!GetOperationStatus.IsDeleteComplete)
                {
                    if (!BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_STOPDELETE"), PopupType.Question))
                    {
                        return (false);
                    }
                    else
                    {
                        StopOperation();
                        return (true);
                    }
                }
                else if (!GetOperationStatus.IsMTOComplete)
                {
                    // In the put-back and snapshot branches, as in the delete branch above, a "No"
                    // answer returns false and keeps the app open, while "Yes" stops the operations.
                    if (!BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_STOPPUTBACK"), PopupType.Question))
                    {
                        return (false);
                    }
                    else
                    {
                        StopOperation();
                        return (true);
                    }
                }
                else if (!GetOperationStatus.IsSearchComplete)
                {
                    // A search is ended without asking, through RestoreViewModelService's
                    // terminate writer and the field's app path.
                    RestoreViewModelService.Instance.WriteTerminateFile("search_term_" + Util.CurrentUser(GlobalOp.sAppPath) + ".txt", "3");
                    return true;
                }
                else if (!GetOperationStatus.IsSnapshotsComplete)
                {
                    if (!BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_STOPSNAPSHOT"), PopupType.Question))
                    {
                        return (false);
                    }
                    else
                    {
                        StopOperation();
                        return (true);
                    }
                }
                return (true);
            }
            catch (Exception ex)
            {
                // An exception lets the caller go ahead, because true is returned.
                objUtil.Write_UITrace("CheckforOperationComplete: " + ex.Message);
                return (true);
            }
        }

        /// <summary>
        /// For each operation still flagged incomplete, writes "&lt;operation&gt;_term_&lt;stripped
        /// profile&gt;.txt" containing "3" and marks the flag complete. The reindex file alone
        /// carries no profile suffix. An exception stops the rest, while flags already set stay
        /// set.
        /// </summary>
        private void StopOperation()
        {
            try
            {
                if (!GetOperationStatus.IsRenameComplete)
                {
                    WriteTerminateFile("rename_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsRenameComplete = true;
                }


                if (!GetOperationStatus.IsAuthlistComplete)
                {
                    WriteTerminateFile("authlist_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsAuthlistComplete = true;
                }


                if (!GetOperationStatus.IsGetFldSizeComplete)
                {
                    WriteTerminateFile("GetSize_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsGetFldSizeComplete = true;
                }

                if (!GetOperationStatus.IsVersionHistryComplete)
                {
                    WriteTerminateFile("version_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsVersionHistryComplete = true;
                }
                if (!GetOperationStatus.IsGetPropertiesComplete)
                {
                    WriteTerminateFile("GetProperties_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsGetPropertiesComplete = true;
                }

                if (!GetOperationStatus.IsMTOComplete)
                {
                    WriteTerminateFile("mto_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsMTOComplete = true;
                }

                if (!GetOperationStatus.IsSnapshotsComplete)
                {
                    WriteTerminateFile("snapshot_term_" + Util.StripSpecialChars(GetUserDetailsObj().sProfilename) + ".txt", "3");
                    GetOperationStatus.IsSnapshotsComplete = true;
                }

                if (!GetOperationStatus.IsReindexingComplete)
                {
                    WriteTerminateFile("reindex_term.txt", "3");
                    GetOperationStatus.IsReindexingComplete = true;
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("StopOperation :  " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the file as UTF-8 into the app path folder. A failure is logged under "StopWrite"
        /// and not passed on, so callers cannot tell if the write failed.
        /// </summary>
        public void WriteTerminateFile(string file, string data)
        {
            GlobalOperation GlobalOp = new GlobalOperation();
            try
            {
                objUtil.WriteintoUTF8file(GlobalOp.sAppPath, file, data, true);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("StopWrite :  " + ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the user name actually changed. If the previous user's server ini has
        /// PAUSEBACKUP set to "1", STOP_SCHEDULER is sent for that user. Then any backup or restore
        /// recorded for the loaded profile is stopped. Every exception is swallowed.
        /// </summary>
        public void LoginChanged(object sender, Util.UserChangedEventArgs e)
        {

            try
            {
                GlobalOperation objGolOp = new GlobalOperation();

                String PrevUserName = e.PrevUserName;
                String CurrentUserName = e.CurrentUser;

                if (PrevUserName != CurrentUserName)
                {
                    string sIsPauseBackupSchedule = string.Empty;
                    // Reads from the previous user's own subfolder under IBCOMMON, not from the
                    // shared ini used elsewhere in this class.
                    objUtil.ReadUserProfile(objGolOp.sAppPath + objUtil.IBCOMMON + "\\" + PrevUserName + "\\", objUtil.IBWINSERVERINI, objUtil.ELMERAIDRIVE, "PAUSEBACKUP", ref sIsPauseBackupSchedule);
                    if (sIsPauseBackupSchedule == "1")
                    {
                        TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.STOP_SCHEDULER, PrevUserName));
                    }


                    if (Instance.Bckuprunningforprofile == objGolOp.sprofilename)
                    {
                        Instance.RaiseStopBackup(true, PrevUserName);
                        // Marking the local backup complete clears the flag that ApplicationExit
                        // and IsUserDisconnecting test, so the next close or disconnect is not
                        // held up by this backup.
                        GetOperationStatus.IsLocalBackupComplete = true;
                    }

                    if (Instance.Restrunningforprofile == objGolOp.sprofilename)
                    {
                        Instance.RaiseStopRestore();
                    }
                }
            }
            catch
            {

            }
        }
    }
}
