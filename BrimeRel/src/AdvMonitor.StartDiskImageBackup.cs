/*
 * Images a list of volumes passed as one argument string, reports progress to a text file and
 * sends one result for the whole run. The string is split on "||" into volume entries, and each
 * entry is split on character 8 into destination path, drive letter, disk id and an optional size.
 * A first pass adds up the sizes of all volumes for the progress totals. A second pass images each
 * volume through DoDiskImageBackup, checks the termination file and rewrites diskprogfiles.txt.
 * Static DiskImageBackup counters are reset before and after the run.
 */
using System;
using System.IO;
using System.Threading;

using BriveDor.DiskImageBackup;

using IDComponent.BackupRestore;
using IDComponent.Utility;
using IDComponent.TCP;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        #region Disk Image Backup

        /// <summary>
        /// This function is used for starting Disk Image Backup.
        /// </summary>
        public bool StartDiskImageBackup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            // The return value means "termination requested", not success; success or failure
            // reaches the client only through the BackupRestoreResult built after the loop. Any
            // exception that escapes to the outer catch returns false.
            try
            {
                //Write the log
                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 1");
                string strDestinationPath = string.Empty;
                string strDriveLetter = string.Empty;
                string strDiskId = string.Empty;
                string strDiskSize = string.Empty;
                string strDiskSizeTotal = string.Empty;
                long nDiskSizeTotal = 0, nDiskSizeCompleteCum = 0, nDiskSizeTotalCum = 0;
                long nOneGBTransfer = 0;
                bool bIsTermRequested = false;
              
                string strLVMStatus = string.Empty;
                bool bIsBackupOk = false;
                // This default is sent only when no volume reaches the failure branch and none
                // succeeds, for example when the argument string has no entries.
                string sFailReason = "Disk Image Backup failed: no volume was imaged.";
                string sSessionTime = string.Empty;
                string sUserName = string.Empty;

                // The flag is true for four-field entries and false for three-field ones. The
                // value left by the last entry processed picks the OpType of the result and the
                // wording of the failure log.
                bool bVSSFoldersCreated = false;

                //Create a new time stamp for each session
                if (string.IsNullOrEmpty(sSessionFile))
                {
                    // When no session is passed, a new time stamp is created. When one is passed,
                    // it is reused so that this run's log lines join that session.
                    Util.CreateTimeStampFile(ref sSessionTime);
                }
                else
                {
                    sSessionTime = sSessionFile;
                }

                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 2");
                objUtil.Write_Log(sSessionTime, "[HEADER:]", (int)Util._MESSAGELOCATION.MessageBoth);
                //Reset the Backup Counter to 0;
                DiskImageBackup.nCountValCompleted = 0;
                DiskImageBackup.timeTaken = TimeSpan.Zero;
                DiskImageBackup.tmEstimatedTimeLeft = TimeSpan.Zero;

                string[] sVolumesList;
                int nCompletedCount = 0, nRemainedCount = 0;
                string sProgStatus = string.Empty;
                // Example: "E:\img<8>C:<8>1<8>1000||E:\img<8>D:<8>2" gives two entries; the first
                // carries its own size and the second has only three fields.
                sVolumesList = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                

                foreach (string sVolume in sVolumesList)
                {
                    try
                    {
                        string[] sVolumeCommands = sVolume.Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries);
                        // Four fields: the caller's size is used as given. Three fields: the size
                        // is measured, through GetLockedVolumeTotalSize for a BitLocker drive and
                        // otherwise from GetVolumeInfo capacity. Fewer fields add nothing here,
                        // and a non-numeric size is caught below, so that volume counts as zero.
                        if (sVolumeCommands.Length >= 4)
                        {
                            nDiskSizeTotalCum += Convert.ToInt64(sVolumeCommands[3].ToString());
                        }
                        else if (sVolumeCommands.Length >= 3)
                        {
                            strDriveLetter = sVolumeCommands[1].ToString();
                            if (IsDriveBitLockerEnabled(strDriveLetter))
                            {
                                long nLockedVolumeTotalSize = GetLockedVolumeTotalSize(strDriveLetter);
                                nDiskSizeTotalCum += nLockedVolumeTotalSize;
                            }
                            else
                            {
                                DiskBackup.VolumeInfo vi = new DiskBackup().GetVolumeInfo(strDriveLetter);
                                nDiskSizeTotalCum += (long)vi.Capacity;
                            }
                        }
                    }
                    catch (Exception exd)
                    {
                        objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: ex1" + exd.ToString());
                    }
                }

                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 3");
                // nOneGBTransfer holds the bytes still to be imaged; before any volume is done it
                // equals the whole total.
                nOneGBTransfer = nDiskSizeTotalCum;
                strDiskSizeTotal = Convert.ToString(nDiskSizeTotalCum);
                nRemainedCount = sVolumesList.Length;
                sProgStatus = "Completed files:" + Convert.ToString(nCompletedCount) + Environment.NewLine + "Remaining files:" + Convert.ToString(nRemainedCount) + " (" + Util.FormatSizeDiskImg2Digit(nOneGBTransfer) + ")";
                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 4");
                objUtil.Write_Trace("AdvMonitor.StartDiskImageBackup: diskprogfiles.txt file path: " + objUtil.APPDATA_PATH + IBCOMMON + "\\\\diskprogfiles.txt");
                objUtil.Write_Trace("AdvMonitor.StartDiskImageBackup: Before writing diskprogfiles.txt");
                // A failed write of the first progress text is only traced, so the backup still
                // starts.
                try
                {
                    File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\\\diskprogfiles.txt", sProgStatus);
                }
                catch (Exception exd)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: ex2" + exd.ToString());
                }
                objUtil.Write_Trace("AdvMonitor.StartDiskImageBackup: After writing diskprogfiles.txt");
                // The user name read from the profile ini is used to clear the elapsed-time value
                // on the server profile before imaging begins.
                objUtil.ReadUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                objUtil.WriteUserServerProfile("DISKIMAGETIMEELAPSED", "", sUserName);

                //Reset the Backup Counter to 0;
                DiskImageBackup.nCountValCompleted = 0;
                DiskImageBackup.timeTaken = TimeSpan.Zero;
                DiskImageBackup.tmEstimatedTimeLeft = TimeSpan.Zero;
                // TotalTimeElaplsed is cleared here as well, because it is formatted and stored
                // after the loop as this run's elapsed time.
                DiskImageBackup.TotalTimeElaplsed = TimeSpan.Zero;
                foreach (string sVolume in sVolumesList)
                {
                    try
                    {
                        //Reset the Trace file.
                        DeleteDisk_traceFile(objUtil.APPDATA_PATH + IBCOMMON + "\\", "Disk_trace.txt");
                        string[] sVolumeCommands = sVolume.Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries);
                        if (sVolumeCommands.Length >= 4)
                        {
                            strDestinationPath = sVolumeCommands[0].ToString();
                            strDriveLetter = sVolumeCommands[1].ToString();
                            strDiskId = sVolumeCommands[2].ToString();
                            strDiskSize = sVolumeCommands[3].ToString();
                            bVSSFoldersCreated = bVSSFoldersCreated = true;
                            nDiskSizeTotal = Convert.ToInt64(strDiskSize);
                        }
                        else if (sVolumeCommands.Length >= 3)
                        {
                            strDestinationPath = sVolumeCommands[0].ToString();
                            strDriveLetter = sVolumeCommands[1].ToString();
                            strDiskId = sVolumeCommands[2].ToString();
                            bVSSFoldersCreated = bVSSFoldersCreated = false;
                            if (!IsDriveBitLockerEnabled(strDriveLetter))
                            {
                                DriveInfo d = new DriveInfo(strDriveLetter);
                                nDiskSizeTotal = d.TotalSize;
                            }
                            else
                            {
                                nDiskSizeTotal = GetLockedVolumeTotalSize(strDriveLetter);
                            }
                        }
                        else
                        {
                            // A malformed entry ends the whole method with false, before any
                            // result is sent, the status file is written or the counters are
                            // reset.
                            objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: Arguments not received properly.");
                            return false;
                        }
                        // Start the backup set backup process
                        objUtil.Write_Trace("AdvanceBackupInterfaces.StartDiskImageBackup. Parameters=> strDestinationPath: " + strDestinationPath + " strSourceDiveLetter: " + strDriveLetter + " strDiskId: " + strDiskId + " strDiskSize: " + strDiskSize);
                        objUtil.ReadUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                        // DoDiskImageBackup gets true as its fifth argument for every volume,
                        // together with the session time shared by all volumes.
                        if (DoDiskImageBackup(sUserName, strDestinationPath, strDriveLetter, strDiskId, true, sSessionTime) == false)
                        {
                            string reason = String.Empty;
                            try
                            {
                                string sDisk_trace = objUtil.APPDATA_PATH + IBCOMMON + "\\Disk_trace.txt";
                                string sDisk_traceData = string.Empty;
                                string[] lines = null;
                                // A missing or empty trace leaves reason empty, so the generic
                                // reason further down is used.
                                if (File.Exists(sDisk_trace))
                                {
                                    objUtil.File_ReadLineAll(objUtil.APPDATA_PATH + IBCOMMON + "\\", "Disk_trace.txt", false, System.Text.Encoding.UTF8, 0, ref sDisk_traceData);
                                    if (!string.IsNullOrEmpty(sDisk_traceData))
                                    {
                                        char[] separator = { '\n', '\r' };
                                        lines = sDisk_traceData.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                        if (lines != null && lines.Length >= 0)
                                        {
                                            foreach (string errline in lines)
                                            {
                                                // Matching is case-insensitive. The first line that
                                                // has "invalid argument" together with "writing" or
                                                // "reading" decides the reason, and "writing" wins
                                                // when both appear. For example, "Invalid argument
                                                // while writing" gives the target-disk reason.
                                                if (errline.ToLowerInvariant().Contains("Invalid argument".ToLowerInvariant()))
                                                {
                                                    if (errline.ToLowerInvariant().Contains("writing".ToLowerInvariant()) || errline.ToLowerInvariant().Contains("reading".ToLowerInvariant()))
                                                    {
                                                        if (errline.ToLowerInvariant().Contains("writing".ToLowerInvariant()))
                                                        {
                                                            reason = "Reason: Failed to write on the target disk.";
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            reason = "Reason: Failed to read the source disk.";
                                                            break;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exd)
                            {
                                objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: Disk_trace.txt" + exd.ToString());
                            }
                            // This generic reason covers a missing trace, a trace with no matching
                            // line, and an exception while reading the trace.
                            if (String.IsNullOrEmpty(reason)) { reason = "Reason: A disk read / write error occurred."; }
                            // Each failed volume overwrites sFailReason, so only the last
                            // failure's text reaches the client.
                            sFailReason = "Disk Image Backup of " + strDriveLetter + " to " + strDestinationPath + " failed. " + reason;
                            // The word "drive" is added to the log line only for three-field
                            // entries.
                            objUtil.Write_Log(sSessionTime, "Disk Image Backup of " + strDriveLetter + " " + (bVSSFoldersCreated ? "" : "drive") + " to " + strDestinationPath + " failed. " + reason, (int)Util._MESSAGELOCATION.MessageInFile);
                        }
                        else 
                        {
                            // A single successful volume is enough to mark the whole result as
                            // successful, even if other volumes failed.
                            bIsBackupOk = true;
                        }

                        Thread.Sleep(100);
                        // The termination file is read after each volume; a value of "3" stops the
                        // loop before that volume is counted as completed.
                        objUtil.ReadUTF8file(strLocalPath, termfile, ref strLVMStatus, -1);
                        if (strLVMStatus.Trim() == "3")
                        {
                            bIsTermRequested = true;
                            break;
                        }
                        Thread.Sleep(100);
                        // Progress example: with a total of 3000 bytes and volumes of 1000 and
                        // 2000, the first volume leaves completed 1 (1000) and remaining 1 (2000).
                        nCompletedCount += 1;
                        nRemainedCount -= 1;
                        nDiskSizeCompleteCum += nDiskSizeTotal;
                        nOneGBTransfer = nDiskSizeTotalCum - nDiskSizeCompleteCum;
                        sProgStatus = "Completed files:" + Convert.ToString(nCompletedCount) + " (" + Util.FormatSizeDiskImg2Digit(nDiskSizeCompleteCum) + ")" + Environment.NewLine + "Remaining files:" + Convert.ToString(nRemainedCount) + " (" + Util.FormatSizeDiskImg2Digit(nOneGBTransfer) + ")";
                        // This write sits inside the per-volume try, so a failure here is traced
                        // as ex3 and the loop moves on to the next volume.
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\\\diskprogfiles.txt", sProgStatus);
                        
                    }
                    catch (Exception exd)
                    {
                        objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: ex3" + exd.ToString());
                    }
                }
                // The first constructor argument is the failure flag, the inverse of bIsBackupOk;
                // the reason text is empty when the backup succeeded.
                BackupRestoreResult objResult = new BackupRestoreResult(!bIsBackupOk, bIsBackupOk ? "" : sFailReason, "", bVSSFoldersCreated ? OpType.ImageBackup.ToString() : OpType.CopyMethodBackUp.ToString(), false, false, sUserName, false) { ProfileName = Util.GetCurrentProfilename(), BackupSetName = sImageSetName };
                // an online job's result waits for its upload (RunImageJob), so the client gets one result
                if (onlineImageResult != null)
                    onlineImageResult = objResult;
                else
                    IDComponent.TCPIP.Instance.SendMessage(objResult);
                // Each field is the matching TimeSpan component, so hours range from 0 to 23 and
                // whole days do not appear in this text.
                string TotalTimeElaplsed = string.Format("{0:00}:{1:00}:{2:00}", IDComponent.BackupRestore.DiskImageBackup.TotalTimeElaplsed.Hours, IDComponent.BackupRestore.DiskImageBackup.TotalTimeElaplsed.Minutes, IDComponent.BackupRestore.DiskImageBackup.TotalTimeElaplsed.Seconds);
                objUtil.WriteUserServerProfile("DISKIMAGETIMEELAPSED", TotalTimeElaplsed, sUserName);
                // The admin status file gets "3" after a termination and "1" otherwise, written in
                // Unicode encoding to strAdmStatus under strLocalPath.
                if (bIsTermRequested)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", System.Text.Encoding.Unicode, false);
                }
                else {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", System.Text.Encoding.Unicode, false);
                }

                //Reset the Backup Counter to 0;
                DiskImageBackup.nCountValCompleted = 0;
                DiskImageBackup.timeTaken = TimeSpan.Zero;
                DiskImageBackup.tmEstimatedTimeLeft = TimeSpan.Zero;
                DiskImageBackup.TotalTimeElaplsed = TimeSpan.Zero;
                objUtil.Write_Trace("End of AdvMonitor.StartDiskImageBackup.");
                return bIsTermRequested;
            }
            catch (Exception exd)
            {
                // Only the exception message is traced here, while the inner catches trace the
                // full exception text.
                objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: " + exd.Message.ToString());
                return false;
            }
        }
        /// <summary>
        /// Appends the current trace to Disk_trace_r.txt and then deletes it. Errors are only
        /// traced, so if the delete fails the old lines stay and are searched again on the next
        /// failure.
        /// </summary>
        private void DeleteDisk_traceFile(string sDisk_tracePath, string sDisk_traceFileName)
        {
            try
            {
                if (File.Exists(sDisk_tracePath + sDisk_traceFileName))
                {
                    objUtil.WriteFile_Append(sDisk_tracePath, "Disk_trace_r.txt", File.ReadAllText(sDisk_tracePath + sDisk_traceFileName), System.Text.Encoding.UTF8, false);
                    Util.DeleteFileEx(sDisk_tracePath + sDisk_traceFileName);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.DeleteDisk_traceFile: " + ex.ToString());
            }
        }
        #endregion


    }
}
