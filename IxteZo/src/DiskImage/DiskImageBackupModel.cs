/*
 * Lists drives and whole disks for disk-image backup and works out how much space a backup needs
 * and how much the destination offers. GetDriveImageDetails asks the running service over TCP for
 * the drive list. The constructor's MessageReceived subscription fills lstdriveinfo and sets
 * bTcpRespReceived, which that method polls for about 300 ms. When the service is not running,
 * FillDrivesListView builds the list locally from DriveInfo, kernel32 volume names and mountvol
 * output. GetRequiredSize and GetRequiredSizeHDD sum the selected sources, and
 * GetDestinationFreeSize returns destination free bytes plus the lengths of image files already
 * present. The size and g_size fields carry the running total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using IDComponent.Utility;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using IDComponent.AppResource;
using BriveDor.DiskImageBackup;
using System.Diagnostics;
using IDComponent.TCP;
using IDComponent.AdvanceBackup.DiskImage;

namespace IxteZo.DiskImage
{
    /// <summary>
    /// Each instance subscribes to the TCPClientWrapper singleton in its constructor, so every
    /// instance sees every message that wrapper raises.
    /// </summary>
    public class DiskImageBackupModel : IDiskImageBackupModel
    {
        public delegate void ParameterizedMethodInvoker(object param, TCPMessage message);
        Util objUtil;
        /// <summary>
        /// Folder names under the destination for drive-image and whole-disk image data;
        /// GetDestinationFreeSize joins them with the machine name and drive or disk name to find
        /// existing images.
        /// </summary>
        private string IBIDDISKIMAGEDATA = string.Empty;
        private string IBIDSYSTEMIMAGEDATA = string.Empty;
        private string IBID_DISKIMAGEBACKUPEXE = string.Empty;

        public DiskImageBackupModel(Util objUtil)
        {
            this.objUtil = objUtil;

            this.IBIDDISKIMAGEDATA = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA");
            this.IBIDSYSTEMIMAGEDATA = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDSYSTEMIMAGEDATA");

            // On a dedup server, fixed folder names replace the resource values, so image paths
            // built later in this class differ by server type.
            if (UtilDedup.Instance.IsDedupServer)
            {
                this.IBIDDISKIMAGEDATA = "IDDriveImage";
                this.IBIDSYSTEMIMAGEDATA = "IDHDImage";
            }
            else
            {
                this.IBIDDISKIMAGEDATA = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA");
                this.IBIDSYSTEMIMAGEDATA = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDSYSTEMIMAGEDATA");
            }
            this.IBID_DISKIMAGEBACKUPEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBID_DISKIMAGEEXE");

            // Routes service replies to Instance_MessageReceived, which is the only writer of
            // lstdriveinfo and bTcpRespReceived outside GetDriveImageDetails.
            TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
        }

        public event ShowMessageHandler ShowMessage;
        public delegate void ShowMessageHandler(string strMessage);
        /// <summary>
        /// Raised with status "0" on every AdvanceBackupResponse, whatever its command type.
        /// </summary>
        public event EventHandler<Util.StatusEventArgs> StopServicePolling;
        /// <summary>
        /// Replaced as a whole by the message handler; GetDriveImageDetails resets it to an empty
        /// list before waiting, so a timed-out request yields no rows.
        /// </summary>
        List<DriveInfoDetails> lstdriveinfo = new List<DriveInfoDetails>();
        /// <summary>
        /// Running total for GetDestinationFreeSize; each call first overwrites it with free space
        /// (or 0 or -1) before adding image lengths, so values from earlier calls do not carry
        /// over.
        /// </summary>
        private long size;
        /// <summary>
        /// Set by the message handler when a drive-list reply arrives; cleared by
        /// GetDriveImageDetails before it polls.
        /// </summary>
        bool bTcpRespReceived = false;
        /// <summary>
        /// Kept equal to size at each point where GetDestinationFreeSize changes it.
        /// </summary>
        long g_size;


        /// <summary>
        /// Any exception while handling a message is written to the UI trace and not rethrown.
        /// </summary>
        private void Instance_MessageReceived(object sender, TCPMessage message)
        {
            try
            {
                if (message is AdvanceBackupResponse)
                {
                    if (StopServicePolling != null)
                    {
                        StopServicePolling(this, new Util.StatusEventArgs("0"));
                    }

                    AdvanceBackupResponse resp = message as AdvanceBackupResponse;
                    if (resp.CommandType == AdvanceCommands.GET_DRIVE_LIST)
                    {
                        // The list is replaced only when the reply succeeded and carries a
                        // List<DriveInfoDetails>; otherwise it keeps the empty list set by the
                        // caller.
                        if (resp.IsSuccess && resp.Response != null && resp.Response is List<DriveInfoDetails>)
                        {
                            lstdriveinfo = resp.Response as List<DriveInfoDetails>;
                        }

                        // Set even for a failed reply, so the polling loop stops early instead of
                        // running to its timeout and then returns an empty list.
                        bTcpRespReceived = true;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageBackupModel.Instance_MessageReceived: " + ex.Message.ToString());
            }
        }
 
        /// <summary>
        /// Returns the service's drive list, an empty list when no reply arrives in time, a locally
        /// built list when the service is absent or the check throws, and null when the TCP part
        /// throws.
        /// </summary>
        public async System.Threading.Tasks.Task<List<DiskImgListViewDetails>> GetDriveImageDetails()
        {
            // Check if the service is running
            try
            {
                if (!Util.IsExeRunning(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("SERVICEEXE"), false))
                {
                    // Service not running, fallback to default behavior
                    objUtil.Write_UITrace("Service check: brimerel.exe is not running. Falling back to FillDrivesListView.");
                    return this.FillDrivesListView();
                }   
            }            
            catch (Exception ex)
            {
                objUtil.Write_UITrace(string.Format("Error checking service status in GetDriveImageDetails: {0}", ex));
                return this.FillDrivesListView();                
            }            
            try
            {
                // Service is running, proceed with TCP communication                
                TCPClientWrapper.Instance.SendMessage(new DiskImageList() { });

                bTcpRespReceived = false;
                lstdriveinfo = new List<DriveInfoDetails>();

                int cnt = 0;
                // Checks the flag after each 100 ms delay, at most three times; for example, a
                // reply at 150 ms is seen on the second check, and one at 400 ms is missed.
                do
                {
                    await Task.Delay(100).ConfigureAwait(false);
                    if (bTcpRespReceived)
                        break;
                } while (++cnt < 3);
                // Copies each service record field by field into a list-view row; sizes are taken
                // as the service sent them, with no formatting here.
                List<DiskImgListViewDetails> details = new List<DiskImgListViewDetails>();
                foreach (var item in lstdriveinfo)
                {
                    DiskImgListViewDetails info = new DiskImgListViewDetails();

                    info.Name = item.DriveName;
                    info.FreeSpace = item.FreeSpace;
                    info.TotalSize = item.TotalSpace;
                    info.DiskId = item.DriveID;
                    info.Type = item.DriveType;
                    info.Bitlocked = item.Bitlocked;
                    info.BitlockedSize = item.BitlockedSize;
                    info.FileSystem = item.FileSystem;
                    details.Add(info);
                }
                return details;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageBackupModel.GetDriveImageDetails: " + ex.Message.ToString());
                return null;
            }
        }
        

        /// <summary>
        /// Builds one whole-disk row per DiskData entry, ordered by Index; on any exception the
        /// rows built so far are returned, never null.
        /// </summary>
        public List<SystemImgListViewDetails> UpdateHDDBackupListView(IEnumerable<DiskData> collection)
        {
            List<SystemImgListViewDetails> sysImgDetails = new List<SystemImgListViewDetails>();

            try
            {
                var IEListCollection = collection.OrderBy(x => x.Index);
                // Count() enumerates the ordered sequence once for the trace, and the foreach
                // below enumerates it again.
                objUtil.Write_UITrace("HDD Backup - ListView collection count: " + IEListCollection.Count().ToString());

                foreach (var item in IEListCollection)
                {
                    SystemImgListViewDetails sysImgDetail = new SystemImgListViewDetails();

                    // Display name from the index, for example Index "0" gives "Disk 0";
                    // GetDestinationFreeSize uses this name as a folder name.
                    sysImgDetail.DiskName = "Disk " + item.Index;
                    sysImgDetail.DiskDeviceId = item.DeviceID;

                    // An empty or null Size shows as "0"; a non-numeric Size throws in
                    // Convert.ToInt64 and ends the loop through the catch below.
                    string strSize = !string.IsNullOrEmpty(item.Size) ? IDComponent.Utility.Util.FormatSize(Convert.ToInt64(item.Size)) : "0";

                    sysImgDetail.DiskSize = strSize;
                    sysImgDetail.Size = item.Size;
                    sysImgDetail.Index = item.Index;
                    sysImgDetail.DiskType = item.MediaType;

                    sysImgDetails.Add(sysImgDetail);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.UpdateHDDBackupListView: " + ex.Message);
                objUtil.Write_UITrace(objUtil.FormatExceptionData(ex));
            }
            return sysImgDetails;
        }
  
        /// <summary>
        /// Expects a bare letter such as "C", turns it into "C:" to match the Win32_Volume
        /// DriveLetter property, and compares without regard to case; returns an empty string when
        /// nothing matches or the WMI query throws.
        /// </summary>
        public string GetDriveID(string strDriveLetter)
        {
            string driveId = string.Empty;

            try
            {

                strDriveLetter += ":";

                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("Select * from Win32_Volume");
                ManagementObjectCollection ManagementObjCollection = moSearcher.Get();
                foreach (ManagementObject moObject in ManagementObjCollection)
                {
                    var sDeviceId = moObject["DeviceID"].ToString();
                    var sDriveLetter = moObject["DriveLetter"];
                    // Volumes without a drive letter (for example, folder mounts) are skipped.
                    if (sDriveLetter == null)
                        continue;
                    if (strDriveLetter.ToLowerInvariant() == sDriveLetter.ToString().ToLowerInvariant())
                    {
                        driveId = sDeviceId.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.GetDriveID: " + ex.Message);
            }
            return driveId;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, int cchBufferLength);

        /// <summary>
        /// Builds drive rows without the service; CD-ROM, network and no-root drives are left out,
        /// and a drive that is not ready gets placeholder text instead of sizes.
        /// </summary>
        private List<DiskImgListViewDetails> FillDrivesListView()
        {
            string strGUID = string.Empty;
            StringBuilder Buffer = new StringBuilder(50);
            
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            string[] MountedVOs = new string[] { };
            // mountvol runs once per call, before the loop, and its lines serve as the GUID
            // fallback for every drive.
            MountedVOs = GetMountVolOp();
            List<DiskImgListViewDetails> Drivedetails = new List<DiskImgListViewDetails>();
            DiskBackup du = new DiskBackup();
            try
            {
                foreach (DriveInfo d in allDrives)
                {
                    DiskImgListViewDetails driveinfo = new DiskImgListViewDetails();
                    if (d.DriveType == DriveType.CDRom || d.DriveType == DriveType.Network || d.DriveType == DriveType.NoRootDirectory)
                        continue;
                    // DriveInfo.ToString gives the root, for example "C:\", which is both the row
                    // name and the mount point passed to the volume-name call.
                    driveinfo.Name = d.ToString();
                    driveinfo.Type = d.DriveType.ToString();
                    
                    try
                    {
                        if (d.IsReady)
                        {
                            driveinfo.TotalSize = Util.FormatSize(d.TotalSize);
                            driveinfo.FreeSpace = Util.FormatSize(d.AvailableFreeSpace);
                            driveinfo.FileSystem = d.DriveFormat;
                        }
                        else
                        {
                            driveinfo.TotalSize = MKeys.DISKIMG_DRIVE_NOT_READY;
                            driveinfo.FreeSpace = MKeys.DISKIMG_DRIVE_NOT_READY;
                            driveinfo.FileSystem = MKeys.DISKIMG_FILESYSTEM_NOT_AVAIBLE;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure leaves empty size strings and no file system value, but
                        // the drive is still listed.
                        driveinfo.TotalSize = string.Empty;
                        driveinfo.FreeSpace = string.Empty;
                    }
                    // Reset for each drive so that a GUID found for an earlier drive is not
                    // reused.
                    strGUID = string.Empty;
                    // The 50-character buffer holds a volume GUID path. When the API call fails,
                    // the GUID is taken from the mountvol output line just before the matching
                    // mount point. Where kernel32 can't be loaded the call counts as failed.
                    bool bVolumeName;
                    try { bVolumeName = GetVolumeNameForVolumeMountPoint(d.ToString(), Buffer, 50); }
                    catch (Exception) { bVolumeName = false; }
                    if (bVolumeName)
                    {
                        strGUID = Buffer.ToString().Trim();
                    }
                    else
                    {
                        // Trim removes the leading spaces mountvol puts before mount points, so "
                        // C:\" compares equal to "C:\"; the loop does not stop at a match, so the
                        // last matching line wins.
                        for (int cnt = 0; cnt < MountedVOs.Length; cnt++)
                        {
                            if (d.ToString().ToLowerInvariant() == MountedVOs[cnt].Trim().ToLowerInvariant())
                            {
                                strGUID = MountedVOs[cnt - 1].Trim();
                            }
                        }
                    }

                    driveinfo.DiskId = strGUID;
                    Drivedetails.Add(driveinfo);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.FillDrivesListView: " + ex.Message);
            }
            return Drivedetails;
        }

        /// <summary>
        /// Runs "cmd.exe /c mountvol" with no window and returns its non-empty output lines split
        /// on CRLF; any failure gives an empty array, which leaves FillDrivesListView without
        /// fallback GUIDs.
        /// </summary>
        private string[] GetMountVolOp()
        {
            try
            {
                string op = string.Empty;
                string strCommand = "/c mountvol";

                Process proc = new Process
                {
                    StartInfo =
                {
                    FileName = "cmd.exe",
                    Arguments = strCommand,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
                };

                proc.Start();
                // The output is read to the end before waiting, so its size is not limited by the
                // pipe buffer.
                op = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                proc.Close();
                proc.Dispose();
                string[] seperators = { "\r\n" };
                string[] words = op.Split(seperators, StringSplitOptions.RemoveEmptyEntries);

                return words;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.GetMountVolOp: " + ex.Message);
                return new string[] { };
            }
        }

        /// <summary>
        /// Returns free bytes at the destination plus the lengths of image files already there for
        /// the selected items. It returns -1 when a local destination drive is not ready, and the
        /// free-space part is 0 when a UNC path can't be reached. NewUNCList is the caller's list
        /// and gains any connected path.
        /// </summary>
        public long GetDestinationFreeSize(bool BackupHDDTab, string userName, string destinationPath, List<string> NewUNCList, List<DiskImgListViewDetails> checkedItem, List<SystemImgListViewDetails> sysCheckedItems)
        {
            string destinationDrive = null;

            try
            {
                string machineName = string.Empty;
                // The machine name is part of every image path built below, so an empty name falls
                // back to the one GetCompName derives from the user name.
                machineName = Environment.MachineName;

                if (string.IsNullOrEmpty(machineName))
                {
                    machineName = objUtil.GetCompName(userName);
                }

                string strOSDrive = new DiskBackup().GetOSDrive();
                char dirSeperator = Path.DirectorySeparatorChar;
                string strOSDrivePath = strOSDrive + dirSeperator;

                destinationDrive = destinationPath;

                // Old folder will be deleted while doing backup after delete old backup set
                try
                {
                    // Only on a dedup server is the earlier backup-set folder for the chosen tab
                    // deleted; it is deleted only when it exists and its path is longer than three
                    // characters, so a bare root such as "D:\" never qualifies.
                    if (UtilDedup.Instance.IsDedupServer)
                    {
                        string strParentDir = string.Empty;
                        if (!BackupHDDTab)
                        {
                            // Delete earlier DiskImage backupsets
                            strParentDir = destinationDrive + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA");

                            if (Directory.Exists(strParentDir) && strParentDir.Length > 3)
                                Util.DeleteBackupsetfolder(strParentDir);
                        }
                        if (BackupHDDTab)
                        {
                            // Delete earlier HDDImage backupsets
                            strParentDir = destinationDrive + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDSYSTEMIMAGEDATA");
                            if (Directory.Exists(strParentDir) && strParentDir.Length > 3)
                                Util.DeleteBackupsetfolder(strParentDir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_UITrace("Error in deleting old disk image folder:" + ex.ToString());
                }
                Task.Delay(100);

                // UNC destination: the path is given exactly one trailing backslash, for example
                // "\\srv\share\\" becomes "\\srv\share\", before free space is queried.
                if (destinationPath.StartsWith(@"\\"))
                {
                    ulong FreeBytesAvailable = 0;
                    ulong TotalNumberOfBytes = 0;
                    ulong TotalNumberOfFreeBytes = 0;
                    string sGetDriveSpace = destinationPath.TrimEnd('\\') + '\\';
                    if (Directory.Exists(sGetDriveSpace))
                    {
                        objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize directory exists" + sGetDriveSpace);
                        objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize - Before calling GetDiskFreeSpaceEx()");
                        Util.GetDiskFreeSpaceEx(sGetDriveSpace, ref FreeBytesAvailable, ref TotalNumberOfBytes, ref TotalNumberOfFreeBytes);
                        objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize - After calling GetDiskFreeSpaceEx()");
                        size = (long)TotalNumberOfFreeBytes;
                        g_size = size;
                    }
                    else
                    {
                        g_size = size = 0;
                    }

                    // When the share is missing or reports no free space, credentials come from
                    // GetUNCPath and a net use connection is tried; on success free space is read
                    // again through the returned newUncPath.
                    if (size <= 0)
                    {
                        //Do Checknet for UNC path
                        objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize free space size <= 0 for the path startswith \\");
                        string strAuthUser = string.Empty;
                        string strAuthPswd = string.Empty;
                        List<string> strMsgArray = new List<string>();
                        string newUncPath = string.Empty;
                        string adminShare = string.Empty;
                        objUtil.GetUNCPath(destinationDrive, ref strAuthUser, ref strAuthPswd, true);
                        objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize - destinationDrive=" + destinationDrive + " uerNme=" + strAuthUser + " psWord=****");
                        if (objUtil.CheckNetUseCommand_upload(destinationDrive.TrimEnd('\\'), strAuthUser, strAuthPswd, ref strMsgArray, ref newUncPath, adminShare))
                        {
                            objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize1 - Connected to servenewUncPathr: " + newUncPath);

                            sGetDriveSpace = newUncPath.TrimEnd('\\') + '\\';


                            objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize - Before calling GetDiskFreeSpaceEx()");
                            Util.GetDiskFreeSpaceEx(sGetDriveSpace, ref FreeBytesAvailable, ref TotalNumberOfBytes, ref TotalNumberOfFreeBytes);
                            objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize - After calling GetDiskFreeSpaceEx()");
                            size = (long)TotalNumberOfFreeBytes;
                            g_size = size;
                            objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize2 - free space of " + newUncPath + " is = " + Convert.ToString(size));
                        }
                        else
                        {
                            objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize - Could not connect  to server: " + destinationDrive);
                        }
                        // The path is added once, whether or not the connection succeeded, so
                        // repeated calls do not duplicate entries.
                        if (!NewUNCList.Contains(newUncPath))
                        {
                            NewUNCList.Add(newUncPath);
                        }
                    }
                    else
                    {
                        objUtil.Write_UITrace("DiskImageModel.GetDestinationFreeSize got free space size without checknet");
                    }
                }
                else
                {
                    // Local destination: TotalFreeSpace of the drive holding the path is the
                    // starting total.
                    DriveInfo selectedTarget = new DriveInfo(destinationDrive);
                    if (selectedTarget.IsReady)
                    {
                        g_size = this.size = selectedTarget.TotalFreeSpace;
                    }
                    else
                    {
                        // Drive not available
                        Task.Run(() =>
                        { 
                            ShowMessage?.Invoke("Unable to continue the Disk image backup. \n\nReason: " +
                            "Drive " + destinationDrive[0] + ": is not ready / not connected.");
                        }); 

                        g_size = this.size = -1;
                        return size;
                    }
                }

                // Whole-disk tab: for each disk, the image type comes from Backup.ini in
                // <destination><system folder>\<machine>\<DiskName>, and the file
                // DiskImage_<type>[<DiskName>].img is counted if present.
                if (BackupHDDTab)
                {
                    string IncDiskType = string.Empty;
                    string strParentDir = string.Empty;
                    string Imgpath = string.Empty;
                    foreach (var item in sysCheckedItems)
                    {
                        IncDiskType = string.Empty;
                        strParentDir = destinationDrive + IBIDSYSTEMIMAGEDATA + "\\" + machineName + "\\" + item.DiskName.ToString();
                        objUtil.ReadDiskBackupIniFile(strParentDir, "Backup.ini", "DiskBackup", "DiskType", ref IncDiskType);
                        Imgpath = strParentDir + "\\DiskImage_" + IncDiskType + "[" + item.DiskName.ToString() + "].img";
                        if (File.Exists(Imgpath))
                        {
                            FileInfo finfo = new FileInfo(Imgpath);
                            size += finfo.Length;
                        }
                        else if (string.IsNullOrEmpty(IncDiskType))
                        {
                            IncDiskType = "MBR";
                            Imgpath = strParentDir + "\\DiskImage_" + IncDiskType + "[" + item.DiskName.ToString() + "].img";
                            if (File.Exists(Imgpath))
                            {
                                FileInfo finfo = new FileInfo(Imgpath);
                                size += finfo.Length;
                            }
                            else
                            {
                                IncDiskType = "GPT";
                                Imgpath = strParentDir + "\\DiskImage_" + IncDiskType + "[" + item.DiskName.ToString() + "].img";
                                if (File.Exists(Imgpath))
                                {
                                    FileInfo finfo = new FileInfo(Imgpath);
                                    size += finfo.Length;
                                }
                                else
                                {
                                    IncDiskType = "RAW";
                                    Imgpath = strParentDir + "\\DiskImage_" + IncDiskType + "[" + item.DiskName.ToString() + "].img";
                                    if (File.Exists(Imgpath))
                                    {
                                        FileInfo finfo = new FileInfo(Imgpath);
                                        size += finfo.Length;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in checkedItem)
                    {
                        // Adds a trailing backslash so that Path.Combine and the string joins
                        // below produce valid paths under the destination.
                        if(!destinationDrive.EndsWith("\\"))
                        {
                            destinationDrive = destinationDrive + "\\";
                        }

                        // Turns a row name such as "C:\" into "C", which names both the image
                        // folder and the file, giving ...\<machine>\C\DiskImage[C].img.
                        var driLetter = item.Name.ToString().TrimEnd(':', '\\');
                        var ImgDir = (strOSDrive.Equals(item.Name) && true) ?
                                    Path.Combine(destinationDrive, BackupHDDTab ? IBIDSYSTEMIMAGEDATA : IBIDDISKIMAGEDATA, machineName, driLetter):
                                    Path.Combine(destinationDrive, BackupHDDTab ? IBIDSYSTEMIMAGEDATA : IBIDDISKIMAGEDATA, machineName, driLetter);
                        string ImgFile = string.Format("DiskImage[{0}].img", driLetter);
                        string dImagePath = ImgDir + @"\" + ImgFile;
                        /* Case: Starting a resume operation. If sucessfull all index files will be rename to _000 
                         * If anything happens. Index file will be in _000 -> confuses with older image
                         */
                        if (File.Exists(dImagePath + "_0000"))
                        {
                            File.Move(dImagePath + "_0000", dImagePath);
                        }
                        if (File.Exists(ImgDir + @"\" + "Backup.ini" + "_0000"))
                        {
                            File.Move(ImgDir + @"\" + "Backup.ini" + "_0000", ImgDir + @"\" + "Backup.ini");
                        }

                       // Counted only after any "_0000" copies are renamed back, so the length is
                       // that of the restored file.
                       if (File.Exists(dImagePath))
                        {
                            FileInfo finfo = new FileInfo(dImagePath);
                            size += finfo.Length;
                        }
                        // For the OS drive (for example "C:\"), MBR.img and GPT.img in the same
                        // folder are also restored from "_0000" names and their lengths added.
                        if (strOSDrivePath.Equals(item.Name))
                        {
                            var mbrPath = ImgDir + @"\" + "MBR.img";
                            var gptPath = ImgDir + @"\" + "GPT.img";

                            if (File.Exists(mbrPath + "_0000"))
                            {
                                File.Move(mbrPath + "_0000", mbrPath);
                            }
                            if (File.Exists(gptPath + "_0000"))
                            {
                                File.Move(gptPath + "_0000", gptPath);
                            }
                            if (File.Exists(mbrPath))
                            {
                                FileInfo finfo = new FileInfo(mbrPath);
                                size += finfo.Length;
                            }
                            if (File.Exists(gptPath))
                            {
                                FileInfo finfo = new FileInfo(gptPath);
                                size += finfo.Length;
                            }
                        }
                    }
                }
                // Exceptions caught below skip this line, leaving the field with whatever partial
                // total was reached.
                g_size = size;
            }

            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.GetDestinationFreeSize: " + ex.Message);
            }
            return size;
        }

        /// <summary>
        /// Sums the full capacity (not used space) of each ready selected drive. When the OS drive
        /// is selected on a system with more than one system partition, it also adds the first
        /// bootable partition's size. Drives that are not ready add nothing.
        /// </summary>
        public long GetRequiredSize(List<DiskImgListViewDetails> checkedItem)
        {
            long requiredsize = 0;
            try
            {
                objUtil.Write_Trace("entered Required Size ");
                DiskBackup objDisk = new DiskBackup();
                string strOSDrive = objDisk.GetOSDrive();
                char dirSeperator = Path.DirectorySeparatorChar;
                string strOSDrivePath = strOSDrive + dirSeperator;

                foreach (var item in checkedItem)
                {                    
                    DriveInfo driveSel = new DriveInfo(item.Name.ToString());
                    if (driveSel.IsReady)
                    {                        
                        requiredsize += driveSel.TotalSize;
                    }
                    // Checking whether is OS drive and adding boot partition size along with OS drive size
                    if (strOSDrivePath.Equals(item.Name) && !objDisk.IsSingleSystemOSPartition())
                    {                        
                        string diskindex = objDisk.GetDiskIndex(strOSDrivePath);                        
                        List<DiskBackup.PartitionInfo> strpartinfo = objDisk.GetBootablePartitionInfo(diskindex);
                        if (strpartinfo != null && strpartinfo.Count > 0)
                        {
                            // Partition bytes are blocks times block size, for example 204800
                            // blocks of 512 bytes give 104857600; Convert.ToInt64 throws for
                            // values above long.MaxValue, which the catch turns into a partial
                            // total.
                            ulong size = strpartinfo[0].NumberOfBlocks * strpartinfo[0].BlockSize;
                            objUtil.Write_UITrace(string.Format("Bootable partition Size {0}", size));
                            requiredsize += Convert.ToInt64(size);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.GetRequiredSize: " + ex.Message);
            }
            return requiredsize;
        }

        /// <summary>
        /// Parses each row's Size string as bytes and adds them, for example "500107862016" plus
        /// "256060514304" gives 756168376320; a null or non-numeric Size throws, and the total up
        /// to that row is returned.
        /// </summary>
        public long GetRequiredSizeHDD(List<SystemImgListViewDetails> checkedItems)
        {
            long requiredsize = 0;
            try
            {
                foreach (var item in checkedItems)
                {
                    requiredsize = requiredsize + Convert.ToInt64(item.Size.ToString());
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DiskImageModel.GetRequiredSizeHDD: " + ex.Message);
                objUtil.Write_UITrace(objUtil.FormatExceptionData(ex));
            }
            return requiredsize;
        }
    }
}
