/*
 * Runs a disk image backup of one source drive to a local or UNC destination, and answers client
 * TCP requests for SQL database lists, drive lists, Hyper-V and SQL restores and Office 365
 * mailboxes. DoDiskImageBackup turns a UNC destination into a connected drive letter using stored
 * mapping credentials. It then checks free space against the source drive's full size, checks the
 * destination file system, prepares the per-computer folder and its Backup.ini, and hands a
 * six-line job text to ServerOperationsManager.StartDiskImageBackup before reading the outcome
 * back from Backup.ini. ClearBackupFolder and CheckForFileWriteAccess serve the full and
 * incremental branches. OnClientRequest dispatches on the message type; GetSQLDatabaseList fills
 * the shared sqlDatabases field, which the login response reads right after the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web.Script.Serialization;

using BriveDor.DiskImageBackup;
using IDComponent.Utility;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        #region DISKIMAGE
        /// <summary>
        /// Returns true only when StartDiskImageBackup returns true; every early exit returns
        /// false. strSourceDiveLetter must have at least two characters, because its first
        /// character names the image and Substring(0, 2) is compared with the OS drive.
        /// </summary>
        public bool DoDiskImageBackup(string username, string strDiskImgDestPath, string strSourceDiveLetter, string strDiskId, bool bSchedule, string sSessionFile)
        {
            bool bDiskImgResult = false;
            try
            {
                // Program folder with a trailing backslash; at the launch step it is joined with
                // IBID_DISKIMAGEBACKUPEXE into the quoted executable path.
                string ssCommand = objUtil.EXEPATH + "\\";
                string ssCmd = string.Empty;
                string sDestinationDrivePath = strDiskImgDestPath;
                // For a source of "C:\" this gives "DiskImage[C].img"; the single-partition branch
                // may insert a disk type prefix later.
                string ssDiskImgFileName = "DiskImage[" + strSourceDiveLetter[0].ToString() + "].img";
                bool bIncremental = false;
                string sIniVal = string.Empty;
                // Set to MapedDriveAcessError on a net use failure and checked again before the
                // final connection delete.
                IDComponent.Utility.ErrorCodes erroCode = ErrorCodes.Success;
                // Receives the drive letter that CheckNetUseCommand connects; if it is still
                // non-empty at the end, the net use connection is removed.
                string driveletter = string.Empty;
                // Holds either a newly created time-stamped log path or the caller's session file,
                // so scheduled and interactive runs write to different logs.
                string sLogfile = string.Empty;

                //if silent process then check in specified parameters
                if (string.IsNullOrEmpty(sSessionFile))
                    IDComponent.Utility.Util.CreateTimeStampFile(ref sLogfile);
                else
                    sLogfile = sSessionFile;

                //Create backup start trace
                objUtil.Write_Log(sLogfile, "[HEADER:]", 0);

                //check destination is mapped drive
                if(strDiskImgDestPath.StartsWith(@"\\"))
                {
                    // bIpHaveData records a hit in the first mapping source and bHnHaveData a hit
                    // in the second; if both stay false, the backup stops.
                    bool bIpHaveData = false;
                    bool bHnHaveData = false;
                    // Trailing backslashes are stripped so "\\host\share\" and "\\host\share" look
                    // up and compare the same way.
                    string sUNCpath = strDiskImgDestPath.TrimEnd(new char[] { '\\' });

                    // First lookup is by the UNC path as given; the drive letter argument is
                    // empty.
                    MapDriveUNCInfo objMapUNCDetails = objUtil.ReadMapInformation(string.Empty, sUNCpath);

                    //If no details are found, try again with the IP address and host name toggled.
                    if (string.IsNullOrEmpty(objMapUNCDetails.UNCPath))
                    {
                        // Retries with the server part switched between IP address and host name,
                        // so a mapping saved under the other form still matches.
                        string sOthPath = objUtil.ToggleIPAddressHostName(sUNCpath);
                        objMapUNCDetails = objUtil.ReadMapInformation(string.Empty, sOthPath);
                    }

                    // A mapping counts as found only if it carries a drive letter; a hit here
                    // skips the second source entirely.
                    if (objMapUNCDetails != null && !String.IsNullOrEmpty(objMapUNCDetails.DriveLetter))
                    {
                        bIpHaveData = true;

                        List<string> _lstNetuseExitCodes = new List<string>();
                        // Connects with the stored user name and password; on success driveletter
                        // holds the connected letter and the exit codes list stays for error
                        // reporting.
                        if (!objUtil.CheckNetUseCommand(sUNCpath, objMapUNCDetails.UserName, objMapUNCDetails.Password, ref _lstNetuseExitCodes, ref driveletter, ""))
                        {
                            // Picks one message out of the collected net use exit codes for the
                            // log.
                            string sErrMsg = objUtil.GetErrorByPriority(_lstNetuseExitCodes);
                            string sMsg = "Unable to continue disk image backup. " + "Reason: Unable to connect to network drive : " + driveletter + " " + "Error: " + sErrMsg;
                            objUtil.Write_Trace(sMsg + " Because of Net Use error.");
                            objUtil.Write_Log(sLogfile, sMsg, 2);
                            erroCode = ErrorCodes.MapedDriveAcessError;
                            // "3" in map_perm.txt marks a failed net use connection; the value is
                            // written before returning false.
                            File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");
                            return bDiskImgResult;
                        }
                        else
                        {
                            // From here the destination is the connected drive letter, so the
                            // space and file system checks below treat it as a local drive; the
                            // copy in sDestinationDrivePath gets exactly one trailing backslash.
                            strDiskImgDestPath = driveletter;
                            sDestinationDrivePath = strDiskImgDestPath;
                            sDestinationDrivePath = sDestinationDrivePath.TrimEnd(new char[] { '\\' }) + "\\";
                        }
                    }

                    if(!bIpHaveData)
                    {
                        objUtil.Write_Trace("[DoDiskImageBackup] : Did not find map data in First file. Trying in second file.");
                        // Second mapping source, read only when the first gave no drive letter.
                        List<MapDetails> lstbSet = objUtil.GetMapDriveDetails();
                        string sUNCPath = strDiskImgDestPath.TrimEnd(new char[] { '\\' });

                        // The loop does not stop at a match, so every matching entry is connected
                        // in turn and the last successful one decides driveletter.
                        foreach (MapDetails _BriveDorMapping in lstbSet)
                        {
                            string sPath = _BriveDorMapping.RemotePath;

                            sPath = sPath.TrimEnd(new char[] { '\\' });
                            string sPath1 = sUNCPath;
                            // Comparison is case-insensitive; when the direct path differs, the
                            // IP/host-name switched form is compared instead.
                            if (sPath1.ToLowerInvariant() != sPath.ToLowerInvariant())
                            { sPath1 = objUtil.ToggleIPAddressHostName(sUNCPath); }

                            if (sPath1.ToLowerInvariant() == sPath.ToLowerInvariant())
                            {
                                bHnHaveData = true;
                                List<string> _lstNetuseExitCodes = new List<string>();
                                if (!objUtil.CheckNetUseCommand(sUNCPath, _BriveDorMapping.UserName, _BriveDorMapping.Password, ref _lstNetuseExitCodes, ref driveletter, ""))
                                {
                                    string sErrMsg = objUtil.GetErrorByPriority(_lstNetuseExitCodes);
                                    string sMsg = "Unable to continue disk image backup. " + "Reason: Unable to connect to network drive : " + driveletter + " " + "Error: " + sErrMsg;
                                    objUtil.Write_Trace(sMsg + " Because of Net Use error.");
                                    objUtil.Write_Log(sLogfile, sMsg, 2);
                                    erroCode = ErrorCodes.MapedDriveAcessError;
                                    File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");
                                    return bDiskImgResult;
                                }
                                else
                                {
                                    strDiskImgDestPath = driveletter;
                                    sDestinationDrivePath = strDiskImgDestPath;
                                    sDestinationDrivePath = sDestinationDrivePath.TrimEnd(new char[] { '\\' }) + "\\";
                                }
                            }
                        }
                    }


                    // No mapping in either source: "2" is written to map_perm.txt and the backup
                    // stops.
                    if (!bIpHaveData && !bHnHaveData)
                    {
                        string sMsg = "Unable to continue disk image backup. " + "Reason: Unable to connect to network drive : " + strDiskImgDestPath;
                        objUtil.Write_Trace(sMsg + " Because Mapped drive details file not found.");
                        objUtil.Write_Log(sLogfile, sMsg, 2);
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "2");
                        return bDiskImgResult;
                    }
                }

                long driveSize = 0;
                bool bBackUpOSDrive = false;
                string compName = string.Empty;
                string backupfoldername = string.Empty;

                // The machine name becomes a folder level in the destination; GetCompName for the
                // user is the fallback when it is empty.
                compName = System.Environment.MachineName;
                
                if (string.IsNullOrEmpty(compName))
                {
                    compName = objUtil.GetCompName(username);
                }

                try
                {
                    // Deletes an image of the same name lying directly under IBIDDISKIMAGEDATA at
                    // the destination root; a failed delete is only traced.
                    if (File.Exists(sDestinationDrivePath + IBIDDISKIMAGEDATA + "\\" + ssDiskImgFileName))
                    {
                        File.Delete(sDestinationDrivePath + IBIDDISKIMAGEDATA + "\\" + ssDiskImgFileName);
                    }
                }
                catch (Exception exc)
                {
                    objUtil.Write_Trace("Delete exception" + exc.Message);
                    objUtil.Write_Trace(objUtil.FormatExceptionData(exc));
                }

                try
                {
                    // Per-computer, per-drive folder, e.g. E:\ + IBIDDISKIMAGEDATA + \PC1\C for
                    // source C on destination E; Backup.ini is read from and written to this
                    // folder.
                    backupfoldername = sDestinationDrivePath + IBIDDISKIMAGEDATA + "\\" + compName + Path.DirectorySeparatorChar + strSourceDiveLetter[0].ToString();

                    sIniVal = string.Empty;
                    // Unless the last BackupStatus is "success" (case and surrounding spaces
                    // ignored), the folder's files are deleted before this run, and a missing key
                    // counts the same way.
                    objUtil.ReadUserProfile(backupfoldername + "\\", "Backup.ini", "DiskBackup", "BackupStatus", ref sIniVal);
                    if (sIniVal.ToLowerInvariant().Trim() != "success".Trim())
                    {
                        ClearBackupFolder(backupfoldername);
                    }
                    // Reset to True on each run; the space check below writes False when the
                    // destination is too small.
                    objUtil.WriteDiskBackupIniFile(backupfoldername + @"\", "Backup.ini", "DiskBackup", "BackupDiskSpaceAvailable", "True");

                    sIniVal = string.Empty;
                    objUtil.ReadUserProfile(backupfoldername + "\\", "Backup.ini", "DiskBackup", "IsSinglePartition", ref sIniVal);
                    objUtil.Write_Trace("sIniVal: " + sIniVal);
                    // For a single-partition layout the disk type from Backup.ini goes into the
                    // image name: with DiskType X, "DiskImage[C].img" becomes
                    // "DiskImage[X_C].img".
                    if (sIniVal.Trim().ToLowerInvariant() == "true")
                    {
                        string sDiskType = string.Empty;
                        objUtil.ReadUserProfile(backupfoldername + "\\", "Backup.ini", "DiskBackup", "DiskType", ref sDiskType);
                        ssDiskImgFileName = ssDiskImgFileName.Replace("DiskImage[", "DiskImage[" + sDiskType + "_");
                        objUtil.Write_Trace("checking image file name for single partition in ssDiskImgFileName " + ssDiskImgFileName);
                        objUtil.Write_Trace("checking image file name for single partition in single parition size " + sDestinationDrivePath);
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Exception in inival single part " + ex.ToString());
                }
                // From here sDestinationDrivePath is the same folder as backupfoldername, without
                // a trailing backslash.
                sDestinationDrivePath = sDestinationDrivePath + IBIDDISKIMAGEDATA + "\\" + compName + Path.DirectorySeparatorChar + strSourceDiveLetter[0].ToString();

                string sMsgIn = string.Empty;
                long LTempFreeSpace = 0;
                long ActualFreespace = 0;
                long totalNeededSpace = 0;
                long requiredSpace = 0;
                ulong updatedDriveSize = 0;

                //check required disk space
                try
                {
                    DriveInfo di = null;
                    objUtil.Write_Trace("AdvMonitor.DoDiskImageBackup() : strDiskImgDestPath: " + strDiskImgDestPath);
                    // Reached with a UNC destination; GetDriveFreeSpace reports its free bytes,
                    // and zero stops the backup with "1" in map_perm.txt.
                    if (strDiskImgDestPath.StartsWith("\\"))
                    {
                        updatedDriveSize = Util.GetDriveFreeSpace(strDiskImgDestPath);
                        objUtil.Write_Trace("DiskImage Backup - Available free space for mapped Drive : " + Convert.ToString(updatedDriveSize));
                        if (updatedDriveSize <= 0)
                        {
                            sMsgIn = "Unable to continue disk image backup to the mapped drive: " + strDiskImgDestPath + " Run ElmeRa service in Administrator mode.";
                            objUtil.Write_Trace(sMsgIn);
                            objUtil.Write_Log(sLogfile, sMsgIn, 2);
                            File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "1");
                            return bDiskImgResult;
                        }
                    }
                    else
                    {
                        objUtil.Write_Trace("AdvMonitor.DoDiskImageBackup() : Inside else condition - strDiskImgDestPath: " + strDiskImgDestPath);
                        // Uses the first three characters as the root, e.g. "E:\", so the
                        // destination must begin with a drive letter here.
                        di = new DriveInfo(strDiskImgDestPath.Substring(0, 3));

                        if (!di.IsReady)
                        {
                            objUtil.Write_Trace("AdvMonitor.DoDiskImageBackup() : Drive not ready condition - Drive: " + strDiskImgDestPath.Substring(0, 3));
                            sMsgIn = string.Format("Selected drive {0} is not ready.", strDiskImgDestPath.Substring(0, 3));
                            objUtil.Write_Trace(sMsgIn);
                            objUtil.Write_Log(sLogfile, sMsgIn, 2);
                            return bDiskImgResult;
                        }

                        // TotalFreeSpace is the whole free space on the volume, not the per-user
                        // quota value.
                        updatedDriveSize = Convert.ToUInt64(di.TotalFreeSpace);
                    }

                    try
                    {
                        // An existing image of the same name will be replaced, so its size is
                        // added to the free space: 40 GB free plus a 10 GB old image gives 50 GB
                        // available.
                        string destForDiskimg = sDestinationDrivePath;
                        destForDiskimg = destForDiskimg + "\\" + ssDiskImgFileName;
                        if (File.Exists(destForDiskimg))
                        {
                            FileInfo info = new FileInfo(destForDiskimg);
                            ActualFreespace = info.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        //No update required on exception
                        objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
                    }

                    LTempFreeSpace = ActualFreespace;
                    totalNeededSpace = Convert.ToInt64(updatedDriveSize) + LTempFreeSpace;

                    // driveSize is the source drive's total capacity, not its used space, so the
                    // requirement is the whole partition size.
                    di = new DriveInfo(strSourceDiveLetter);
                    driveSize = di.TotalSize;
                    requiredSpace = driveSize;

                    DiskBackup objBackup = new DiskBackup();
                    string OSDriveSys = objBackup.GetOSDrive();

                    // Compares the first two characters, e.g. "C:", with the OS drive reported by
                    // DiskBackup.
                    bBackUpOSDrive = OSDriveSys.Equals(strSourceDiveLetter.Substring(0, 2));
                    if (bBackUpOSDrive)
                    {
                        // The static destination path is set before the partition queries that
                        // follow.
                        DiskBackup.DiskImageDestinationPath = sDestinationDrivePath;
                        if (!objBackup.IsSingleSystemOSPartition())
                        {
                            string cmd = objBackup.GetDiskIndex(OSDriveSys);
                            List<DiskBackup.PartitionInfo> partInfoList = objBackup.GetBootablePartitionInfo(cmd);
                            if (partInfoList != null && partInfoList.Count > 0)
                            {
                                // The first bootable partition's size is blocks times block size,
                                // e.g. 204800 × 512 = 104857600 bytes, and is added to the
                                // requirement only when the OS is not on a single partition.
                                ulong sysPartSize = partInfoList[0].NumberOfBlocks * partInfoList[0].BlockSize;
                                requiredSpace = requiredSpace + Convert.ToInt64(sysPartSize);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while measuring space ends the backup with false.
                    objUtil.Write_Trace("Error in AdvMonitor.DoDiskImageBackup DriveInfo" + objUtil.FormatExceptionData(ex));
                    return bDiskImgResult;
                }

                //check file system of destination drive
                try
                {
                    // The destination format is read from the first character of
                    // strDiskImgDestPath, so it is a drive letter by this point.
                    objUtil.GetDriveFormat(strSourceDiveLetter);
                    string targetFSType = objUtil.GetDriveFormat(strDiskImgDestPath[0].ToString());

                    // An empty format passes; otherwise the name must contain ntfs, fat or refs,
                    // and "fat" also admits FAT32 and exFAT names.
                    if (!string.IsNullOrEmpty(targetFSType) && !targetFSType.ToLowerInvariant().Contains("ntfs") 
                        && !targetFSType.ToLowerInvariant().Contains("fat")
                        && !targetFSType.ToLowerInvariant().Contains("xfat") && !targetFSType.ToLowerInvariant().Contains("refs"))
                    {
                        // The message names the first character of the destination folder path,
                        // which is the drive letter.
                        sMsgIn = string.Format("File system type of destination location is not supported. You may try again by changing the destination location from \"{0}:\" drive to any other drive of your choice.", sDestinationDrivePath[0].ToString());
                        objUtil.Write_Trace(sMsgIn);
                        objUtil.Write_Log(sLogfile, sMsgIn, 2);
                        return bDiskImgResult;
                    }
                }
                catch(Exception ex)
                {
                    // A failure while reading the file system is only traced and the backup goes
                    // on.
                    objUtil.Write_Trace("Error in AdvMonitor.DoDiskImageBackup GetDriveFormat" + objUtil.FormatExceptionData(ex));
                }

                // Equal sizes also fail: 50 GB available against a 60 GB source, or exactly 60 GB,
                // stops the backup and writes BackupDiskSpaceAvailable=False.
                if (totalNeededSpace <= requiredSpace)
                {
                    string sBootingPart = bBackUpOSDrive ? IDComponent.Utility.Util.FormatSize(requiredSpace) + " (OS + MBR/GPT)" : IDComponent.Utility.Util.FormatSize(requiredSpace);
                    
                    string sMessage = string.Format("Unable to create Disk Image. \n\nReason: Available disk space ({0}) on selected drive ({1}) is lesser than the space required ({2}) for creating Disk Image of ({3}) drive.",
                            IDComponent.Utility.Util.FormatSize(totalNeededSpace),
                            strDiskImgDestPath.StartsWith("\\") ? strDiskImgDestPath.ToString() : strDiskImgDestPath[0].ToString(), 
                            sBootingPart,
                            strSourceDiveLetter);

                    objUtil.Write_Trace(sMessage);
                    objUtil.Write_Log(sLogfile, sMessage, 2);

                    objUtil.WriteDiskBackupIniFile(backupfoldername + @"\", "Backup.ini", "DiskBackup", "BackupDiskSpaceAvailable", "False");
                    return bDiskImgResult;
                }
                Thread.Sleep(100);
                
                //create destination folder before backup
                try
                {
                    // Creates the folder through the long-path helpers; returns false only when
                    // the folder is missing and CreateDirStructure also fails.
                    if (!string.IsNullOrEmpty(sDestinationDrivePath) && !Util.DirectoryExists_Long(sDestinationDrivePath) && !Util.CreateDirStructure(sDestinationDrivePath + "\\"))
                    {
                        string sMsg = string.Format("Unable to continue the operation. Ensure that you have write access permission for the destination location");
                        objUtil.Write_Trace(sMsg);
                        objUtil.Write_Log(sLogfile, sMsg, 2);
                        return bDiskImgResult;
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
                    return bDiskImgResult;
                }

                try
                {
                    // A second attempt with the standard Directory API; an exception here also
                    // ends the run.
                    if (!Directory.Exists(sDestinationDrivePath))
                    {
                        Directory.CreateDirectory(sDestinationDrivePath);
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
                    return bDiskImgResult;
                }

                // The executable path is wrapped in quotes so spaces in the program folder survive
                // the command line.
                string sExeCmd = string.Format("\"{0}{1}\"", ssCommand, IBID_DISKIMAGEBACKUPEXE);
                string TempPath = sDestinationDrivePath;
                string sIniFilePath = sDestinationDrivePath + "\\" + "Backup.ini";
                string DiskImageFilePath = TempPath + "\\" + ssDiskImgFileName;
                // Every '?' in the disk id becomes '.', and trailing backslashes are removed; the
                // id is only used in the trace below.
                strDiskId = strDiskId.Replace(@"?", @".");
                strDiskId = strDiskId.TrimEnd('\\');

                // CheckForIncremental decides from the source size, the folder, Backup.ini and the
                // existing image whether this run is incremental.
                bIncremental = objUtil.CheckForIncremental(driveSize, TempPath, sIniFilePath, DiskImageFilePath);
                objUtil.Write_Trace("DiskImageControl.DoDiskImageBackup - Incrementalbackup = " + (bIncremental ? "true" : "false"));

                //Write session started log
                string sTempMsg = "Started disk image " + (bIncremental ? "incremental" : "full") + " backup of " + strSourceDiveLetter + " drive to " + strDiskImgDestPath;
                objUtil.Write_Log(sLogfile, sTempMsg, 1);
                objUtil.Write_Trace(sTempMsg);

                ulong ulBackupVal;
                DiskBackup bObject = new DiskBackup();
                objUtil.Write_Trace("\n\n\n[New Disk Image]: Start ********************************************************************************************************");

                // Builds the backup arguments for the source and image path; ulBackupVal comes out
                // here and becomes the last line of the job text.
                ssCmd = bObject.PrepareDriveBackupCommand(strSourceDiveLetter, DiskImageFilePath, out ulBackupVal, bIncremental);

                ssCmd = ssCmd + " srcdrive=" + strSourceDiveLetter;
                objUtil.Write_Trace("Disk Image Backup Cmdline : " + ssCmd);
                objUtil.Write_Trace("Started Disk Image backup for '" + strSourceDiveLetter + "' drive with disk name: " + strDiskId);

                if (bIncremental)
                {
                    // An incremental run updates the existing image, so a read-only file or any
                    // Deny rule stops it.
                    if (!CheckForFileWriteAccess(DiskImageFilePath))
                    {
                        sMsgIn = "There is no write permission for the file " + DiskImageFilePath + "Incremental backup cannot continue.";
                        objUtil.Write_Trace(sMsgIn);
                        objUtil.Write_Log(sLogfile, sMsgIn, 2);
                        return bDiskImgResult;
                    }
                }
                else
                {
                    // A full run empties the folder, writes BackupDiskSpaceAvailable=True again,
                    // and stops if the old image still exists after the clearing.
                    ClearBackupFolder(TempPath);
                    objUtil.WriteDiskBackupIniFile(backupfoldername + @"\", "Backup.ini", "DiskBackup", "BackupDiskSpaceAvailable", "True");
                    if (File.Exists(DiskImageFilePath))
                    {
                        sMsgIn = "Unable to continue backup as " + DiskImageFilePath + " file could not be deleted. " +
                            "\n\nTry deleting the file manually and then try the backup again.";

                        objUtil.Write_Trace(sMsgIn);
                        objUtil.Write_Log(sLogfile, sMsgIn, 2);
                        return bDiskImgResult;
                    }

                    // Write count in init file if full backup
                    objUtil.WriteDiskBackupCount(TempPath, "Backup.ini", 0);
                }

                // Status and output files from earlier runs are removed before the new job starts.
                Util.DeleteFileEx(objUtil.APPDATA_PATH + IBCOMMON + "\\DiskImgOpFile.txt");
                Util.DeleteFileEx(objUtil.APPDATA_PATH + IBCOMMON + "\\PermissionError.txt");
                if(File.Exists(objUtil.APPDATA_PATH + "sch_term_diskimg.txt"))
                {
                    File.Delete(objUtil.APPDATA_PATH + "sch_term_diskimg.txt");
                }

                // Six CRLF-separated lines in fixed order: the "DiskBackup" tag, quoted
                // executable, arguments, source drive, image path and ulBackupVal.
                string fileData = string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}", "DiskBackup", sExeCmd, ssCmd, strSourceDiveLetter, DiskImageFilePath, ulBackupVal);

                // DeleteFileEx is tried first; if the file is still there, DeleteBackupFile is the
                // fallback.
                Util.DeleteFileEx(objUtil.APPDATA_PATH + IBCOMMON + "\\disk_output.txt");
                if (File.Exists(objUtil.APPDATA_PATH + IBCOMMON + "\\disk_output.txt"))
                {
                    Util.DeleteBackupFile(objUtil.APPDATA_PATH + IBCOMMON + "\\disk_output.txt");
                }



                // Its return value becomes the method's result; Backup.ini is read right after for
                // the status that is logged.
                bDiskImgResult = IDComponent.TCP.ServerOperationsManager.Instance.StartDiskImageBackup(fileData, username,"");



                //Will only remove the Net Use connection here at the end of the backup process.
                if (!string.IsNullOrEmpty(driveletter) && erroCode != ErrorCodes.MapedDriveAcessError)
                {
                    string sNetUseError = string.Empty;
                    if (objUtil.CheckNetUse_Delete(driveletter, ref sNetUseError, ""))
                    {
                        objUtil.Write_Trace("[ExecuteNetUseCommands]: Connection deleted successfully. ");
                    }
                    else
                    {
                        objUtil.Write_Trace("[ExecuteNetUseCommands]: Connection could not be deleted. Error:" + sNetUseError);
                    }
                }

                string sBackupStatus = string.Empty;
                objUtil.ReadUserProfile(backupfoldername + @"\", "Backup.ini", "DiskBackup", "BackupStatus", ref sBackupStatus);
                // BackupStatus decides only what is logged; it does not change the returned value.
                if (sBackupStatus.ToLowerInvariant().Trim() == "success".Trim())
                {
                    objUtil.Write_Trace("Completed disk image backup of " + strSourceDiveLetter + " drive.");
                    objUtil.Write_Log(sLogfile, "Completed disk image backup of " + strSourceDiveLetter + " drive to " + DiskImageFilePath, 1);
                }
                else
                {
                    objUtil.Write_Trace("Disk image backup failed for " + strSourceDiveLetter + " drive.");
                    objUtil.Write_Log(sLogfile, "Disk image backup failed for " + strSourceDiveLetter + " drive to " + DiskImageFilePath, 2);
                }

                string sData = string.Empty;
                string sdiskType = string.Empty;
                // When DiskType is set, the key <DiskType>_BackupStatus holds the boot partition
                // result, and any non-empty value other than "success" logs the MBR/GPT warning.
                objUtil.ReadUserProfile(backupfoldername + @"\", "Backup.ini", "DiskBackup", "DiskType", ref sdiskType);
                if (!string.IsNullOrEmpty(sdiskType))
                {
                    objUtil.ReadUserProfile(backupfoldername + @"\", "Backup.ini", "DiskBackup", sdiskType + "_BackupStatus", ref sData);
                    if (!string.IsNullOrEmpty(sData))
                    {
                        if(sData.Trim().ToLowerInvariant() != "success")
                        {
                            objUtil.Write_Log(sLogfile, "MBR/GPT Partition backup of drive failed. MBR/GPT Partition is required for restoring Operating System drive on dissimilar hardware[different computer].", 2);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // Any unexpected exception is traced and the current result is returned: false
                // unless StartDiskImageBackup already returned true.
                objUtil.Write_Trace("Error in AdvMonitor.DoDiskImageBackup : " + ex.ToString());
            }
            return bDiskImgResult;
        }

        /// <summary>
        /// Returns false for a read-only file, for any Deny rule on it, or for any exception such
        /// as a missing file; otherwise true.
        /// </summary>
        private static bool CheckForFileWriteAccess(string sDestinationpath)
        {
            try
            {
                string filepath = sDestinationpath;
                FileInfo info = new FileInfo(filepath);

                if (info.IsReadOnly)
                {
                    return false;
                }
                // Explicit and inherited rules are both read, and a Deny rule for any account
                // counts, even one that does not apply to the caller.
                foreach (FileSystemAccessRule fileSecurity in info.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (fileSecurity.AccessControlType == AccessControlType.Deny)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes only the files directly in the folder; subfolders stay, and a missing folder is
        /// a no-op.
        /// </summary>
        private void ClearBackupFolder(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    return;

                foreach (string s in Directory.GetFiles(path))
                {
                    objUtil.Write_Trace("DiskImageControl.ClearBackupFolder - ::" + s);
                    Util.DeleteFileEx(s);
                    // After a 100 ms pause, a file still present is retried with DeleteBackupFile;
                    // failures are only traced.
                    Thread.Sleep(100);

                    if (File.Exists(s))
                    {
                        Util.DeleteBackupFile(s);
                    }
                }
            }
            catch (Exception exc)
            {
                objUtil.Write_Trace("Error in AdvMonitor.ClearBackupFolder:" + exc.Message.ToString());
            }
        }

        #endregion

        #region SQL database

        /// <summary>
        /// Returns database names, or an empty list on an error file, a set Error value or an
        /// exception; the full details are kept in sqlDatabases.
        /// </summary>
        private List<string> GetSQLDatabaseList(string servername, string username, string password)
        {
            List<string> lstDBList = new List<string>();
            List<IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail> dbname = new List<IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail>();
            try
            {
                string sError = string.Empty;
                IDComponent.AdvanceBackup.SQL.SQLInstance objServer = new IDComponent.AdvanceBackup.SQL.SQLInstance();
                objServer.ServerName = servername;
                objServer.Username = username;
                objServer.Password = password;
                objServer.TraceFile = "SQLTraceFile.txt";
                objServer.ErrorLog = "SQLError.txt";
                objServer.OutputLog = "SQLDBList.txt";
                objServer.Error = sError;
                // Trace, error and output files are all placed in the component's local
                // application folder.
                objServer.AppPath = objServer.LocalAppPath + "\\";

                string errorFile = string.Format("{0}{1}", objServer.AppPath, objServer.ErrorLog);
                string traceFile = string.Format("{0}{1}", objServer.AppPath, objServer.TraceFile);
                string outputFile = string.Format("{0}{1}", objServer.AppPath, objServer.OutputLog);

                // Old output files are deleted first, so an error file from an earlier call is not
                // mistaken for this one.
                Util.Delete(false, errorFile);
                Util.Delete(false, traceFile);
                Util.Delete(false, outputFile);

                objServer.GetDatabaseFromDLL();
                // The list is read only when Error is empty and no error file was written; an
                // error file alone means failure.
                if (string.IsNullOrEmpty(objServer.Error))
                {
                    if (File.Exists(errorFile))
                    {
                        StreamReader errorSR = new StreamReader(errorFile);
                        if (errorSR != null)
                        {
                            sError = errorSR.ReadToEnd();
                            errorSR.Close();
                        }
                    }
                    else
                        dbname = objServer.GetDatabaseList();
                }

                // Side effect read by OnClientRequest: the full detail list, or an empty list when
                // nothing was read.
                sqlDatabases = dbname;
                if (dbname.Count > 0)
                {
                    foreach (IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail dtDetail in dbname)
                        lstDBList.Add(dtDetail.Name);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("SQL backup - Error in AdvMonitor.GetSQLDatabaseList: " + ex.ToString());
            }
            return lstDBList;
        }

        /// <summary>
        /// Set by GetSQLDatabaseList and reset to null by OnClientRequest before each login lookup.
        /// </summary>
        private List<IDComponent.AdvanceBackup.SQLUserDefinedTypes.DatabaseDetail> sqlDatabases;

        /// <summary>
        /// The service's handler of client requests: a SQLLoginCommand gets the GetDatabaseList
        /// answer (no databases means the sign-in failed), a DiskImageList the GET_DRIVE_LIST answer;
        /// a HyperVRestoreCommand starts the Hyper-V restore program it names, as that user's restore;
        /// a SQLParseDMP gets the dump's details (GetDMPDetails), a SQL_RESTORE command restores the listed dumps;
        /// an Office365LoginCommand (the login page's, after it left user.txt and tenant.txt) gets the tenant's
        /// mailboxes (GetOffice365MailBoxList).
        /// </summary>
        internal void OnClientRequest(object sender, IDComponent.TCP.TCPMessage message)
        {
            IDComponent.TCP.AdvanceBackupResponse response = null;
            IDComponent.TCP.SQLLoginCommand login = message as IDComponent.TCP.SQLLoginCommand;
            if (login != null)
            {
                // Cleared first, so an exception inside GetSQLDatabaseList leaves null instead of
                // an earlier server's list.
                sqlDatabases = null;
                List<string> names = GetSQLDatabaseList(login.Server, login.UserName, login.Password);
                // Success means at least one name; the detail list is sent only then, with the
                // plain names always attached.
                response = new IDComponent.TCP.AdvanceBackupResponse(IDComponent.TCP.AdvanceCommands.GetDatabaseList, names.Count > 0, names.Count > 0 ? sqlDatabases : null) { SimpleDBList = names };
            }
            else if (message is IDComponent.TCP.DiskImageList)
            {
                List<IDComponent.AdvanceBackup.DiskImage.DriveInfoDetails> drives = new List<IDComponent.AdvanceBackup.DiskImage.DriveInfoDetails>();
                // Only ready drives are listed, leaving out CD-ROM, network and no-root-directory
                // drives; the sizes are formatted for display.
                foreach (DriveInfo d in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType != DriveType.CDRom && d.DriveType != DriveType.Network && d.DriveType != DriveType.NoRootDirectory))
                    drives.Add(new IDComponent.AdvanceBackup.DiskImage.DriveInfoDetails { DriveName = d.Name, DriveID = d.Name, DriveType = d.DriveType.ToString(), FileSystem = d.DriveFormat, TotalSpace = Util.FormatSize(d.TotalSize), FreeSpace = Util.FormatSize(d.AvailableFreeSpace) });
                response = new IDComponent.TCP.AdvanceBackupResponse(IDComponent.TCP.AdvanceCommands.GET_DRIVE_LIST, true, drives);
            }
            else if (message is IDComponent.TCP.HyperVRestoreCommand)
            {
                // Contents is the quoted path of the restore program (in Windows form); it reads its job from
                // HypervInput.dat and answers through files in IBCOMMON, which the main app waits on. It is given
                // the profile's account user, whose IBCOMMON folder holds the same-or-new VM choice.
                string user = message.ProfileName, account;
                // The lookup key is the profile name with special characters stripped; if it is
                // not found, account stays null and the program receives "" as its argument.
                objUtil.GetLoggedInProfileUsers().TryGetValue(Util.StripSpecialChars(user), out account);
                // Runs in the background and builds no response, so the caller gets no reply to
                // this message here.
                System.Threading.Tasks.Task.Run(() =>
                {
                    IDComponent.TCP.ServerOperationsManager.Instance.OperationStarted(account, user, "restore");
                    try
                    {
                        // Outer quotes are trimmed and backslashes turned into the platform
                        // separator; the call waits for the program to exit before the checks in
                        // finally.
                        using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(message.Contents.Trim().Trim('"').Replace('\\', Path.DirectorySeparatorChar), "\"" + account + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                        {
                            p.WaitForExit();
                            objUtil.Write_Trace("Hyper-V restore " + message.Contents + " ended with code " + p.ExitCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_Trace("Error in AdvMonitor.OnClientRequest, Hyper-V restore " + message.Contents + ": " + ex.Message);
                    }
                    finally
                    {
                        // the main app waits until hypvrest.txt appears: a program that did not start, or ended
                        // without writing it, leaves the app a failure to read
                        if (!File.Exists(strLocalPath + IBCOMMON + "\\hypvrest.txt"))
                            objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", "hypvrest.txt", "failed::the restore program gave no result", System.Text.Encoding.UTF8);
                        // Pairs with OperationStarted above and runs even when the start fails.
                        IDComponent.TCP.ServerOperationsManager.Instance.OperationEnded(account, "restore");
                    }
                });
            }
            else if (message is IDComponent.TCP.Office365LoginCommand)
            {
                // Success means at least one mailbox was listed.
                List<string> mailboxes = ListOffice365MailBoxes();
                response = new IDComponent.TCP.AdvanceBackupResponse(IDComponent.TCP.AdvanceCommands.GetOffice365MailBoxList, mailboxes.Count > 0, mailboxes);
            }
            else if (message is IDComponent.TCP.SQLParseDMP)
            {
                // the screen lists a dump with what the server reads in it; its server and sign-in serve the SQL_RESTORE that follows
                sqlRestoreLogin = (IDComponent.TCP.SQLParseDMP)message;
                IDComponent.AdvanceBackup.SQLUserDefinedTypes.DMPDetails dump;
                // The dump details go in the response only when ReadSQLDump succeeds; otherwise
                // the payload is null.
                bool read = ReadSQLDump(sqlRestoreLogin, out dump);
                response = new IDComponent.TCP.AdvanceBackupResponse(IDComponent.TCP.AdvanceCommands.GetDMPDetails, read, read ? (object)dump : null);
            }
            else if (message is IDComponent.TCP.TCPCommand && ((IDComponent.TCP.TCPCommand)message).Command == IDComponent.TCP.Commands.ExecCommand && (message.Contents ?? string.Empty).StartsWith("SQL_RESTORE::"))
            {
                // SQL_RESTORE::<user>::<file of the dumps to restore>
                string[] parts = message.Contents.Split(new string[] { "::" }, StringSplitOptions.None);
                string profile = message.ProfileName;
                // The restore runs in the background with no response, and OperationEnded runs in
                // finally even if RestoreSQLDumps throws.
                System.Threading.Tasks.Task.Run(() =>
                {
                    IDComponent.TCP.ServerOperationsManager.Instance.OperationStarted(parts[1], profile, "restore");
                    try
                    {
                        RestoreSQLDumps(parts[1], parts[2], profile);
                    }
                    finally
                    {
                        IDComponent.TCP.ServerOperationsManager.Instance.OperationEnded(parts[1], "restore");
                    }
                });
            }
            // Only the login, drive list, Office 365 and dump branches build a response; it is
            // returned under the request's profile name.
            if (response != null)
            {
                response.ProfileName = message.ProfileName;
                IDComponent.TCPIP.Instance.SendMessage(response);
            }
        }
        #endregion
    }
}
