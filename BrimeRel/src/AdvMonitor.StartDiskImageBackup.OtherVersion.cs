/*
 * Runs a series of disk or volume image backups described by one argument string, keeping a
 * progress file up to date and reporting the outcome. StartDiskImageBackup makes two passes over
 * the entries: the first adds up their sizes into a grand total, and the second backs each one up
 * through DoDiskImageBackup. After each entry it checks the termination file and rewrites
 * diskprogfiles.txt. The static DiskImageBackup counters are reset before and after the run, and
 * the elapsed time is stored in the user server profile. DeleteDisk_traceFile moves any earlier
 * Disk_trace.txt aside before each entry, so the trace read after a failure starts fresh.
 */
using IDComponent;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using System;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        #region StartDiskImageBackup
        /// <summary>
        /// Entries are separated by "||" and their fields by the backspace character '\b', in this
        /// order: destination, source drive letter, disk id and an optional size. Four fields mark
        /// a volume entry whose size is taken from the fourth field. Three fields mark a drive
        /// entry whose size is queried from the drive. The method returns true only when the
        /// termination file asked for a stop ("3"). It returns false on a normal finish and on any
        /// error.
        /// </summary>
        public bool StartDiskImageBackup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {

            try
            {
                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 1");
                string strDestination = string.Empty;
                string strSourceDriveLetter = string.Empty;
                string strDiskId = string.Empty;
                string strDiskSize = string.Empty;
                string driveSize = string.Empty;
                long totalSize = 0;
                long totalProcessedSize = 0;
                long totalRemainingSize = 0;
                long driveSizeLong = 0;
                string strTerm = string.Empty;
                bool bIsTheProcessTerminated = false;
                bool blnVol = false;
                string sLogfile = string.Empty;
                string strUserName = string.Empty;
                bool bBackupResult = false;
                string strFileContent = string.Empty;
                int nFilesCompleted = 0;
                int nFilesRemaining = 0;
                // Without a session file, a new timestamped log name is created and returned
                // through the ref argument.
                if (string.IsNullOrEmpty(sSessionFile))
                {
                    Util.CreateTimeStampFile(ref sLogfile);
                }
                else
                {
                    sLogfile = sSessionFile;
                }
                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 2");
                objUtil.Write_Log(sLogfile, "[HEADER:]", 0);
                // The shared counters are cleared before totalling, so nothing left over from an
                // earlier run leaks in.
                DiskImageBackup.nCountValCompleted = 0;
                DiskImageBackup.timeTaken = TimeSpan.Zero;
                DiskImageBackup.tmEstimatedTimeLeft = TimeSpan.Zero;

                // For example, "X\bC:\bd0\b1000||Y\bD:\bd1" gives two entries: the first adds 1000
                // to the total and the second adds the capacity of D:.
                string[] arglist = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string volinfo in arglist)
                {
                    try
                    {

                        string[] sInnerlist = volinfo.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                        // The first pass only sizes the entries. A parse or query error is traced
                        // and skipped, so that entry adds nothing to the total. Entries with fewer
                        // than three fields also add nothing here.
                        if (sInnerlist.Length >= 4)
                        {
                            totalSize = totalSize + System.Convert.ToInt64(sInnerlist[3]);
                        }
                        else if (sInnerlist.Length >= 3)
                        {
                            strSourceDriveLetter = sInnerlist[1].ToString();
                            // Drives with BitLocker enabled are sized through
                            // GetLockedVolumeTotalSize instead of the DiskBackup volume
                            // information.
                            if (IsDriveBitLockerEnabled(strSourceDriveLetter))
                            {
                                long lockedDriveSize = GetLockedVolumeTotalSize(strSourceDriveLetter);
                                totalSize = totalSize + lockedDriveSize;
                            }
                            else
                            {
                                BriveDor.DiskImageBackup.DiskBackup.VolumeInfo driveInfo = new BriveDor.DiskImageBackup.DiskBackup().GetVolumeInfo(strSourceDriveLetter);
                                totalSize = totalSize + (long)driveInfo.Capacity;
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: ex1" + ex1.ToString());
                    }
                }
                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 3");
                // driveSize holds the grand total, not one entry's size, and it is passed
                // unchanged to every DoDiskImageBackup call.
                totalRemainingSize = totalSize;
                driveSize = Convert.ToString(totalSize);

                // Each entry counts as one "file" in the progress text, so the initial content for
                // two entries reads "Completed files:0" and "Remaining files:2" followed by the
                // formatted total.
                nFilesRemaining = arglist.Length;
                strFileContent = "Completed files:" + Convert.ToString(nFilesCompleted) + Environment.NewLine + "Remaining files:" + Convert.ToString(nFilesRemaining) + " (" + IDComponent.Utility.Util.FormatSizeDiskImg2Digit(totalRemainingSize) + ")";
                objUtil.Write_Trace("Entered AdvMonitor.StartDiskImageBackup: 4");
                objUtil.Write_Trace("AdvMonitor.StartDiskImageBackup: " + "diskprogfiles.txt file path: " + objUtil.APPDATA_PATH + IBCOMMON + "\\\\" + "diskprogfiles.txt");

                objUtil.Write_Trace("AdvMonitor.StartDiskImageBackup: " + "Before writing diskprogfiles.txt");
                try
                {
                    // A failed write here is only traced; the backups still run.
                    File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\\\" + "diskprogfiles.txt", strFileContent);
                }
                catch (Exception ex2)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: ex2" + ex2.ToString());
                }
                objUtil.Write_Trace("AdvMonitor.StartDiskImageBackup: " + "After writing diskprogfiles.txt");
                objUtil.ReadUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);
                // The elapsed time stored in the server profile is blanked until this run
                // finishes.
                objUtil.WriteUserServerProfile("DISKIMAGETIMEELAPSED", "", strUserName);
                DiskImageBackup.nCountValCompleted = 0;
                DiskImageBackup.timeTaken = TimeSpan.Zero;
                DiskImageBackup.tmEstimatedTimeLeft = TimeSpan.Zero;
                DiskImageBackup.TotalTimeElaplsed = TimeSpan.Zero;
                // The second pass backs up the entries in their given order.
                foreach (string volinfo in arglist)
                {
                    try
                    {
                        //Delete Disk_trace.txt file before DiskBackup process start
                        DeleteDisk_traceFile(objUtil.APPDATA_PATH + IBCOMMON + "\\", "Disk_trace.txt");
                        string[] sInnerlist = volinfo.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                        if (sInnerlist.Length >= 4)
                        {
                            strDestination = sInnerlist[0].ToString();
                            strSourceDriveLetter = sInnerlist[1].ToString();
                            strDiskId = sInnerlist[2].ToString();
                            strDiskSize = sInnerlist[3].ToString();
                            blnVol = blnVol = true;
                            driveSizeLong = Convert.ToInt64(strDiskSize);

                        }
                        else if (sInnerlist.Length >= 3)
                        {
                            strDestination = sInnerlist[0].ToString();
                            strSourceDriveLetter = sInnerlist[1].ToString();
                            strDiskId = sInnerlist[2].ToString();
                            blnVol = blnVol = false;
                            if (!IsDriveBitLockerEnabled(strSourceDriveLetter))
                            {
                                DriveInfo driveInfo = new DriveInfo(strSourceDriveLetter);
                                driveSizeLong = driveInfo.TotalSize;
                            }
                            else
                            {
                                driveSizeLong = GetLockedVolumeTotalSize(strSourceDriveLetter);
                            }
                        }
                        else
                        {
                            objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: Arguments not received properly.");
                            // An entry with fewer than three fields ends the whole run at once.
                            // The result message, the elapsed time, the status file and the final
                            // counter reset are then all skipped.
                            return false;
                        }
                        objUtil.Write_Trace("AdvanceBackupInterfaces.StartDiskImageBackup. Parameters=> " + "strDestinationPath: " + strDestination + " strSourceDiveLetter: " + strSourceDriveLetter + " strDiskId: " + strDiskId + " strDiskSize: " + strDiskSize);
                        objUtil.ReadUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);
                        if (!DoDiskImageBackup(strUserName, strDestination, strSourceDriveLetter, strDiskId, strDiskSize, driveSize, blnVol, true, sLogfile))//error
                        {
                            // The reason comes from the first trace line that contains "invalid
                            // argument" together with "writing" or "reading", compared without
                            // regard to case. For example, "Invalid argument while writing" gives
                            // the target-write reason. If a line holds both words, "writing" wins.
                            // Lines that hold neither word are passed over.
                            string reason = string.Empty;
                            try
                            {
                                string Disk_tracePath = objUtil.APPDATA_PATH + IBCOMMON + "\\" + "Disk_trace.txt";
                                string Disk_traceData = string.Empty;
                                string[] DiskData = null;
                                if (File.Exists(Disk_tracePath))
                                {
                                    objUtil.File_ReadLineAll(objUtil.APPDATA_PATH + IBCOMMON + "\\", "Disk_trace.txt", false, Encoding.UTF8, 0, ref Disk_traceData);
                                    if (!string.IsNullOrEmpty(Disk_traceData))
                                    {
                                        DiskData = Disk_traceData.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                        if (DiskData != null && DiskData.Length >= 0)
                                        {
                                            foreach (string Error_string in DiskData)
                                            {
                                                if (Error_string.ToLowerInvariant().Contains("Invalid argument".ToLowerInvariant()))
                                                {
                                                    if (Error_string.ToLowerInvariant().Contains("writing".ToLowerInvariant()) || Error_string.ToLowerInvariant().Contains("reading".ToLowerInvariant()))
                                                    {
                                                        if (Error_string.ToLowerInvariant().Contains("writing".ToLowerInvariant()))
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
                            catch (Exception ex)
                            {
                                objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: Disk_trace.txt" + ex.ToString());
                            }
                            // If there is no trace, no matching line or a read error, a generic
                            // read/write reason is used.
                            if (string.IsNullOrEmpty(reason))
                            {
                                reason = "Reason: A disk read / write error occurred.";
                            }
                            // For volume entries the word "drive" is left out of the log message.
                            objUtil.Write_Log(sLogfile, "Disk Image Backup of " + strSourceDriveLetter + " " + (blnVol ? "" : "drive") + " to " + strDestination + " failed. " + reason, 2);
                        }
                        else
                        {
                            // The flag becomes true once any entry succeeds, and a later failure
                            // does not set it back to false.
                            bBackupResult = true;
                        }
                        Thread.Sleep(100);
                        // A "3" in the termination file breaks out of the loop before the counters
                        // are updated, so the entry just attempted is not counted as completed.
                        objUtil.ReadUTF8file(strLocalPath, termfile, ref strTerm, -1);
                        if (strTerm.Trim() == "3")
                        {
                            bIsTheProcessTerminated = true;
                            break;
                        }
                        Thread.Sleep(100);
                        nFilesCompleted++;
                        nFilesRemaining--;
                        // For example, with a total of 3000 and entries of 1000 and 2000, the
                        // first pass through here gives 1000 processed and 2000 remaining, and the
                        // second gives 3000 and 0.
                        totalProcessedSize = totalProcessedSize + driveSizeLong;
                        totalRemainingSize = totalSize - totalProcessedSize;
                        strFileContent = "Completed files:" + Convert.ToString(nFilesCompleted) + " (" + IDComponent.Utility.Util.FormatSizeDiskImg2Digit(totalProcessedSize) + ")" + Environment.NewLine + "Remaining files:" + Convert.ToString(nFilesRemaining) + " (" + IDComponent.Utility.Util.FormatSizeDiskImg2Digit(totalRemainingSize) + ")";
                        // Unlike the initial write, a failure here lands in the per-entry catch
                        // below, and the loop moves on to the next entry.
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\\\" + "diskprogfiles.txt", strFileContent);
                    }
                    catch (Exception ex3)
                    {
                        objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: ex3" + ex3.ToString());
                    }
                }
                // The operation type follows blnVol as set by the last entry parsed, and the
                // success flag is true if any entry succeeded.
                TCPIP.Instance.SendMessage(new BackupRestoreResult(bBackupResult, "", "", ((blnVol) ? OpType.DiskBackup_VOLUME.ToString() : OpType.DiskBackup.ToString()), false, false, strUserName, false) { ProfileName = Util.GetCurrentProfilename() });

                // Only hours, minutes and seconds are formatted; for example, 1 h 5 min 9 s
                // becomes "01:05:09".
                string strElapsedTime = String.Format("{0:00}:{1:00}:{2:00}", DiskImageBackup.TotalTimeElaplsed.Hours, DiskImageBackup.TotalTimeElaplsed.Minutes, DiskImageBackup.TotalTimeElaplsed.Seconds);
                objUtil.WriteUserServerProfile("DISKIMAGETIMEELAPSED", strElapsedTime, strUserName);

                // The status file gets "3" after a termination and "1" otherwise, written in
                // Unicode encoding.
                if (bIsTheProcessTerminated)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode, false);
                }
                else
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode, false);
                }
                // The counters are cleared again so that the next run and any reader of them start
                // from zero.
                DiskImageBackup.nCountValCompleted = 0;
                DiskImageBackup.timeTaken = TimeSpan.Zero;
                DiskImageBackup.tmEstimatedTimeLeft = TimeSpan.Zero;
                DiskImageBackup.TotalTimeElaplsed = TimeSpan.Zero;
                objUtil.Write_Trace("End of AdvMonitor.StartDiskImageBackup.");
                return bIsTheProcessTerminated;
            }
            catch (Exception ex)
            {
                // Any other error returns false without writing the status file or resetting the
                // counters.
                objUtil.Write_Trace("Error in AdvMonitor.StartDiskImageBackup: " + ex.Message.ToString());
                return false;
            }
        }
        #endregion
        #region DeleteDisk_traceFile
        /// <summary>
        /// The folder and the file name are joined directly, so sDisk_tracePath must end with a
        /// separator. The trace text is appended to Disk_trace_r.txt and then deleted. Errors are
        /// only traced; if the append fails, the delete is skipped and the old trace stays in
        /// place.
        /// </summary>
        private void DeleteDisk_traceFile(string sDisk_tracePath, string sDisk_traceFileName)
        {
            try
            {
                if (File.Exists(sDisk_tracePath + sDisk_traceFileName))
                {
                    objUtil.WriteFile_Append(sDisk_tracePath, "Disk_trace_r.txt", File.ReadAllText(sDisk_tracePath + sDisk_traceFileName), Encoding.UTF8, false);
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
