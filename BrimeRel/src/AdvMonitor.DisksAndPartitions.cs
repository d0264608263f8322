/*
 * Gathers disk, partition and volume details through WMI queries and one raw drive-layout call,
 * and turns them into XML Disk and Partition elements plus '#'-separated path strings.
 * GetDiskInformation picks the fixed disks, records each one in the shared InternalDiskInfo map
 * and returns their indexes, which GetDynamicDisks, getExtendedLogicaldrives and
 * getAllPartitions_wmi then use as a filter. getAllPartitions_wmi first collects file systems,
 * locked volumes, extended-partition drives and used space from the other methods, then walks
 * MSFT_Partition to build the report. It reads InternalDiskInfo to fill in the disk attributes, so
 * GetDiskInformation must run before it for those attributes to appear. Every method catches its
 * own exceptions, logs them through objUtil.Write_Trace and returns whatever it had collected up
 * to that point.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {

        
        /// <summary>
        /// Returns the Win32_DiskDrive indexes, as strings such as "0", of disks whose MediaType is
        /// fixed hard disk media and that physicaldiskinclude accepts. For each such disk it also
        /// stores a DiskInfo entry in InternalDiskInfo, and getAllPartitions_wmi later copies those
        /// values onto each Disk element.
        /// </summary>
        public List<string> GetDiskInformation()
        {
            // Holds indexes in the order WMI returns the disks. The other methods only test this
            // list with Contains, so its order does not matter to them.
            List<string> internaldisks = new List<string>();
            try
            {
                objUtil.Write_Trace("entered GetDiskInformation to get the internal disks list ");

                //*****************Query to get physical drive information****************************
                ManagementObjectSearcher hdd = new ManagementObjectSearcher("Select * FROM Win32_DiskDrive");
                //*****************Foreach loop for physical drive information****************************
                foreach (var hdd1 in hdd.Get())
                {
                    // Convert.ToString turns a missing WMI value into an empty string rather than
                    // throwing, so a disk with no Size or BytesPerSector is still recorded, with
                    // empty attributes.
                    string diskindex = Convert.ToString(hdd1["Index"]);
                    string mediatype = Convert.ToString(hdd1["MediaType"]);
                    string diskSize = Convert.ToString(hdd1["Size"]);
                    string physicalSectorSize = Convert.ToString(hdd1["BytesPerSector"]);

                    #region Hyperv Support
                    //*************** Check whether disk is Fixed hard disk media or not ****************

                    string mediatype1 = "Fixed hard disk media";

                    // The media type comparison ignores case. Both conditions must hold, and
                    // physicaldiskinclude is only called after the media type matches, because &&
                    // short-circuits.
                    if (string.Equals(mediatype, mediatype1, StringComparison.OrdinalIgnoreCase) && physicaldiskinclude(diskindex))
                    {
                        #region Internal Disk Information
                        string isbootfromdisk = string.Empty;
                        // The string this returns is stored as is and later written out unchanged
                        // as the BootFromdisk attribute.
                        isbootfromdisk = isbootFromdisk(diskindex);

                        //Update the disk information
                        DiskInfo diskinfo = new DiskInfo();

                        diskinfo.index = diskindex;
                        diskinfo.bootFromdisk = isbootfromdisk;
                        diskinfo.size = diskSize;
                        diskinfo.physicalSectorSize = physicalSectorSize;
                        // The index goes into the returned list before InternalDiskInfo.Add runs.
                        // If that index is already a key in the map, Add throws, the catch ends
                        // the scan, and the list still contains that index.
                        internaldisks.Add(diskindex);
                        // InternalDiskInfo is keyed by the same index string that MSFT_Partition
                        // reports as DiskNumber. This shared key is what lets getAllPartitions_wmi
                        // find a disk's entry by its disk number.
                        InternalDiskInfo.Add(diskindex, diskinfo);
                        #endregion
                    }
                    #endregion
                }
                objUtil.Write_Trace("GetDiskInformation completed successfully ");
            }
            #region catch
            catch (Exception ex)
            {
                // If an error occurs partway through, the disks found before it are still
                // returned.
                objUtil.Write_Trace("error in GetDiskInformation" + ex.ToString());
            }
            #endregion
            return internaldisks;
        }

        

        /// <summary>
        /// Returns the indexes from internalDisks that have at least one partition whose
        /// Win32_DiskPartition Type contains "logical disk manager", ignoring case. Each index
        /// appears once. An empty input list returns an empty list without running any query.
        /// </summary>
        public List<string> GetDynamicDisks(List<string> internalDisks)
        {
            List<string> Dynamicdisks = new List<string>();
            try
            {
                objUtil.Write_Trace("entered GetDynamicDisks ");
                if (internalDisks.Count > 0)
                {
                    ManagementObjectSearcher partitionextendVolume = new ManagementObjectSearcher("select * from Win32_DiskPartition");

                    foreach (ManagementObject partitionvalue in partitionextendVolume.Get())
                    {
                        // DiskIndex is converted with ToString on the value, not with
                        // Convert.ToString, so a partition with no DiskIndex throws. The catch
                        // then ends the scan and returns the disks found so far.
                        string partitiondiskindex = partitionvalue.Properties["DiskIndex"].Value.ToString();
                        string gpttype = (string)partitionvalue.Properties["Type"].Value;

                        #region Dynamic Disk Check
                        //Check if the partition is a dynamic disk
                        if ((!Dynamicdisks.Contains(partitiondiskindex)) && internalDisks.Contains(partitiondiskindex) && (gpttype.IndexOf("logical disk manager", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            // The Contains check before this line keeps a disk with several LDM
                            // partitions from being listed more than once; for example, two
                            // matching partitions on disk "1" give a single "1".
                            Dynamicdisks.Add(partitiondiskindex);
                        }
                        #endregion
                    }
                    objUtil.Write_Trace("GetDynamicDisks completed successfully ");
                }

            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetDynamicDisk " + ex.Message);
            }
            #endregion
            return Dynamicdisks;
        }

        /// <summary>
        /// Maps every volume from the Windows Storage WMI namespace to its FileSystem string. A
        /// volume with a letter is keyed like "C:\", which is the same form that AccessPaths uses
        /// in getAllPartitions_wmi. A volume without a letter is keyed by its volume Path.
        /// </summary>
        public Dictionary<String, String> GetFilesystem()
        {
            Dictionary<string, string> driverandFileSystemanddisk = new Dictionary<string, string>();
            try
            {
                objUtil.Write_Trace("entered GetFilesystem");

                //***************Fetch the namespace for windows 8 and above*************************
                string ns = @"Root\Microsoft\Windows\Storage";

                new ManagementScope(ns, null);

                //***************Query to get volume information Windows 8 and above*************************
                ManagementObjectSearcher msvol = new ManagementObjectSearcher(ns, "Select * from MSFT_Volume  ");

                //***************Foreach Loop to get volume information*************************
                foreach (var msvol1 in msvol.Get())
                {
                    // Convert.ToString gives an empty string when DriveLetter is null, which sends
                    // the volume to the Path branch below.
                    string driveletter = System.Convert.ToString(msvol1.Properties["DriveLetter"].Value);
                    string path = System.Convert.ToString(msvol1.Properties["Path"].Value);
                    string filesystem = System.Convert.ToString(msvol1.Properties["FileSystem"].Value);

                    if (driveletter.Length > 0)
                    {
                        // Turns a letter such as "D" into "D:\" so the key matches the access-path
                        // strings that getAllPartitions_wmi uses for lookups.
                        driveletter = driveletter + ":" + "\\";
                        // Dictionary.Add throws on a duplicate key. The outer catch then stops the
                        // scan and returns the entries gathered so far.
                        driverandFileSystemanddisk.Add(driveletter, filesystem);
                    }
                    else if (driveletter.Length == 0)
                    {
                        // Volumes without a letter are keyed by their full volume path. This
                        // matches the "\\?\Volume{...}\" access paths looked up in
                        // getAllPartitions_wmi.
                        driverandFileSystemanddisk.Add(path, filesystem);
                    }

                }
                objUtil.Write_Trace(" GetFilesystem completed successfully");
            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetFilesystem" + ex.ToString());
            }
            #endregion
            return driverandFileSystemanddisk;
        }
        /// <summary>
        /// Maps a GPT partition-type GUID string, without braces, to a short name by
        /// case-insensitive comparison against the six strings below. Any other value returns an
        /// empty string. getAllPartitions_wmi strips the braces before calling, and ListPartition
        /// passes Guid.ToString(), whose default format is lowercase without braces.
        /// </summary>
        public string GetGptPartitionType(string type)
        {
            string partitiontype = string.Empty;
            try
            {
                objUtil.Write_Trace("entered GetGptPartitionType");
                string ESP = "c12a7328-f81f-11d2-ba4b-00a0c93ec93b";
                string MSR = "e3c9e316-0b5c-4db8-817d-f92df00215ae";
                string Basic = "ebd0a0a2-b9e5-4433-87c0-68b6b72699c7";
                string LdmMetaData = "5808c8aa-7e8f-42e0-85d2-e1e90434cfb3";
                string LdmData = "af9b60a0-1431-4f62-bc68-3311714a69ad";
                string WinRE = "de94bba4-06d1-4d40-a16a-bfd50179d6ac";

                // The branches are mutually exclusive, so their order only affects how many
                // comparisons run. The string "System" returned here is what getAllPartitions_wmi
                // tests to fall back to FAT32.
                if (string.Equals(type, ESP, StringComparison.OrdinalIgnoreCase))
                {
                    partitiontype = "System";
                }
                else if (string.Equals(type, WinRE, StringComparison.OrdinalIgnoreCase))
                {
                    partitiontype = "Recovery";
                }

                else if (string.Equals(type, MSR, StringComparison.OrdinalIgnoreCase))
                {
                    partitiontype = "Reserved";
                }
                else if (string.Equals(type, Basic, StringComparison.OrdinalIgnoreCase))
                {
                    partitiontype = "Basic";
                }
                else if (string.Equals(type, LdmMetaData, StringComparison.OrdinalIgnoreCase))
                {
                    partitiontype = "LdmMetadata";
                }
                else if (string.Equals(type, LdmData, StringComparison.OrdinalIgnoreCase))
                {
                    partitiontype = "LdmData";
                }
                objUtil.Write_Trace("GetGptPartitionType completed successfully");
            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetGptPartitionType" + ex.ToString());
            }
            #endregion
            return partitiontype;

        }
        /// <summary>
        /// Maps an MBR partition type byte to a name. Both 0x05 and 0x0F give "Extended", and any
        /// value not listed gives "Unknown", unlike the GPT method, which returns an empty string
        /// for unmatched input.
        /// </summary>
        public string GetMbrPartitionType(ushort type)
        {
            string partitiontype = string.Empty;
            try
            {
                objUtil.Write_Trace("entered GetMbrPartitionType ");
                switch (type)
                {
                    case 0x01: partitiontype = "FAT12"; break;
                    case 0x04: partitiontype = "FAT16"; break;
                    case 0x05: partitiontype = "Extended"; break; // Same as PARTITION_EXTENDED - should not really appear in this list for a disk but will since it is the type listed at the partition... whereas the GPT types are "actual" partition types
                    case 0x06: partitiontype = "Huge"; break;
                    case 0x07: partitiontype = "IFS"; break;
                    case 0x0C: partitiontype = "FAT32"; break;
                    case 0x0F: partitiontype = "Extended"; break; // Extended: LBA where "05" = CHS
                    default: partitiontype = "Unknown"; break;
                }
                objUtil.Write_Trace("GetMbrPartitionType completed successfully");
            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetMbrPartitionType" + ex.ToString());
            }
            #endregion
            return partitiontype;
        }

        /// <summary>
        /// Lists the volumes whose Win32_EncryptableVolume ProtectionStatus is 2. A volume with a
        /// two-character letter is returned as "C:\", and any other volume by its DeviceID.
        /// getAllPartitions_wmi compares this list with the first AccessPaths entry of each
        /// partition.
        /// </summary>
        public List<string> getBitLockedDrives()
        {
            List<string> bitLockedDrives = new List<string>();

            try
            {
                objUtil.Write_Trace("Entered AdvMonitor.getBitLockedDrives");

                // Queries the BitLocker WMI namespace. If that namespace cannot be queried, the
                // exception goes to the catch and an empty list is returned.
                ManagementObjectSearcher bitlockerVolume = new ManagementObjectSearcher(@"Root\CIMV2\Security\MicrosoftVolumeEncryption", @"Select * from Win32_EncryptableVolume ");

                foreach (var volume in bitlockerVolume.Get())
                {
                    // Unboxing to UInt32 throws if ProtectionStatus is null or of another type,
                    // which ends the whole scan in the catch.
                    UInt32 protectionStatus = (UInt32)volume.Properties["ProtectionStatus"].Value;
                    object objdriveLetter = volume.Properties["DriveLetter"].Value;
                    object objdeviceID = volume.Properties["DeviceID"].Value;

                    string driveLetter = string.Empty;
                    string deviceID = string.Empty;
                    // DriveLetter and DeviceID can be null, so they default to empty strings. An
                    // empty letter fails the length-2 test below, and the DeviceID is used
                    // instead.
                    if (objdriveLetter != null)
                        driveLetter = objdriveLetter.ToString();
                    if (objdeviceID != null)
                        deviceID = objdeviceID.ToString();

                    objUtil.Write_Trace("AdvMonitor.getBitLockedDrives: driveLetter::" + driveLetter.ToString() + " Protection Status: "+ Convert.ToString(protectionStatus));

                    if (protectionStatus == 2)  //protection status will be 2 for locked drive
                    {
                        if (driveLetter.Length == 2)   // will return drivetter like "c:"
                        {
                            // The trailing backslash turns "C:" into "C:\", so the entry equals
                            // the AccessPaths form it is compared against.
                            bitLockedDrives.Add(driveLetter + "\\");
                            objUtil.Write_Trace("Bit locked drives : " + driveLetter);

                        }
                        else   // will return the volume in form of \\?\Volume{f9731b38-8d30-483d-9cf3-fabaf8119318}\
                        {
                            // If DeviceID was null, an empty string is added here.
                            bitLockedDrives.Add(deviceID);
                            objUtil.Write_Trace("Bit locked drive : " + deviceID);
                        }
                    }
                    // Status 1 is only logged and does not add anything to the result.
                    if (protectionStatus == 1)    // protection status will be 1 for unlocked volumes
                    {
                        objUtil.Write_Trace("Protection status is unlocked for the volume: " + driveLetter);
                    }
                }
                objUtil.Write_Trace("getBitLockerDrive successfully completed");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in getBitLockedDrives " + ex.ToString());
            }

            return bitLockedDrives;
        }

        /// <summary>
        /// Gets a list of drives that are currently protected by BitLocker.
        /// Includes volume paths for volumes that may not have a drive letter mapped.
        /// </summary>
        /// <returns>List of paths to volumes that are protected by BitLocker.</returns>
        public List<string> getBitLockedDrivesForDiskImageBackup()
        {
            // Unlike getBitLockedDrives, this method keeps volumes whose ProtectionStatus is 1,
            // and it returns lettered drives without a trailing backslash, as "C:".
            List<string> bitLockedDriveVolumes = new List<string>();

            try
            {
                objUtil.Write_Trace("Starting BitLocker drive detection");

                // The searcher is disposed by the using block, and each returned object is
                // disposed in the finally below, even when reading its properties throws.
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    @"Root\CIMV2\Security\MicrosoftVolumeEncryption",
                    "SELECT * FROM Win32_EncryptableVolume"))
                {
                    foreach (System.Management.ManagementObject volume in searcher.Get())
                    {
                        try
                        {
                            // Reading a property through the indexer and unboxing to uint throws
                            // if the value is null. The inner try has no catch, so that exception
                            // leaves the loop and is logged by an outer catch, which returns the
                            // volumes found so far.
                            uint protectionStatus = (uint)volume["ProtectionStatus"];
                            // The null-conditional calls turn a missing letter or ID into null
                            // instead of throwing. Trim removes surrounding whitespace before the
                            // length checks.
                            string driveLetter = volume["DriveLetter"]?.ToString()?.Trim();
                            string deviceID = volume["DeviceID"]?.ToString()?.Trim();

                            // Only volumes whose status is exactly 1 go on to be collected.
                            if (protectionStatus != 1) continue; // Skip unprotected volumes

                            // Process volumes with drive letters
                            if (!string.IsNullOrEmpty(driveLetter))
                            {
                                // A bare letter is normalized: "E" becomes "E:", while "E:" stays
                                // as it is.
                                string normalizedDrive = driveLetter.Length == 1
                                    ? driveLetter + ":"
                                    : driveLetter;

                                // Only a two-character value that starts with a letter is added. A
                                // lettered volume that fails this test is skipped and does not
                                // fall through to its DeviceID.
                                if (normalizedDrive.Length == 2 &&
                                    char.IsLetter(normalizedDrive[0]))
                                {
                                    bitLockedDriveVolumes.Add(normalizedDrive);
                                    objUtil.Write_Trace("Found BitLocker protected drive: " + normalizedDrive);
                                }
                            }
                            // Process volumes without drive letters (use DeviceID)
                            else if (!string.IsNullOrEmpty(deviceID))
                            {
                                bitLockedDriveVolumes.Add(deviceID);
                                objUtil.Write_Trace("Found BitLocker protected volume: " + deviceID);
                            }
                        }
                        finally
                        {
                            volume.Dispose();
                        }
                    }
                }
            }
            catch (System.Management.ManagementException mex)
            {
                objUtil.Write_Trace("WMI Error in getBitLockedDrives: " + mex.Message);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("General Error in getBitLockedDrives: " + ex.Message);
            }

            // Runs after either catch as well, so the count that is logged is whatever was
            // collected before any failure.
            objUtil.Write_Trace($"BitLocker detection completed. Found {bitLockedDriveVolumes.Count} protected volumes");
            return bitLockedDriveVolumes;
        }

        /// <summary>
        /// Returns the drive roots, such as "E:\", of logical drives that live inside an extended,
        /// non-primary partition on one of the given disks. Win32_LogicalDiskToPartition links each
        /// partition to its logical disks.
        /// </summary>
        public List<string> getExtendedLogicaldrives(List<string> internaldisks)
        {

            List<string> logicaldrives = new List<string>();

            try
            {
                objUtil.Write_Trace("entered getExtendedLogicaldrives ");

                ManagementObjectSearcher partitionextendVolume = new ManagementObjectSearcher("select * from Win32_DiskPartition");

                foreach (ManagementObject partitionvalue in partitionextendVolume.Get())
                {
                    //----Join the Logical disk and partition
                    string gpttype = (string)partitionvalue.Properties["Type"].Value;
                    // The unboxing cast throws if PrimaryPartition is null, and the catch then
                    // ends the scan.
                    bool isprimarypartition = (bool)partitionvalue.Properties["PrimaryPartition"].Value;
                    string partitiondiskindex = partitionvalue.Properties["DiskIndex"].Value.ToString();

                    #region Extended Partition Check
                    int isprimarypartition_extend;
                    // Needs both conditions: the Type text contains "extended", ignoring case, and
                    // the partition is not primary. The int flag below is then turned back into
                    // the same boolean.
                    if ((gpttype.IndexOf("extended", StringComparison.OrdinalIgnoreCase) >= 0) && (!isprimarypartition))
                    {
                        isprimarypartition_extend = 1;
                    }
                    else
                    {
                        isprimarypartition_extend = 0;
                    }

                    bool isprimarypartition_extendbool = (isprimarypartition_extend != 0);
                    #endregion

                    #region Logical drive for each partition of selected disks
                    // The non-short-circuit & evaluates both sides. That has no effect here,
                    // because both sides are plain booleans.
                    if (internaldisks.Contains(partitiondiskindex) & isprimarypartition_extendbool)
                    {
                        // Builds an associators query from the partition's relative WMI path,
                        // returning the logical disks mapped onto that partition.
                        ManagementObjectSearcher partitionextendVolume1 = new ManagementObjectSearcher("associators of {" + partitionvalue.Path.RelativePath + "} where AssocClass = Win32_LogicalDiskToPartition");

                        #region Foreach Loop for Logical disk and partition
                        foreach (ManagementBaseObject volume in partitionextendVolume1.Get())
                        {
                            ManagementObject drive1 = (ManagementObject)volume;

                            // Name is a value like "E:". Adding a backslash gives "E:\", which is
                            // the form getAllPartitions_wmi compares against AccessPaths.
                            string driveletter = System.Convert.ToString(drive1.Properties["Name"].Value);
                            driveletter += "\\";
                            logicaldrives.Add(driveletter);
                        }
                        #endregion
                    }
                    #endregion
                }
                objUtil.Write_Trace("getExtendedLogicaldrives completed successfully");
            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in getExtendedLogicaldrives " + ex.ToString());
            }
            #endregion
            return logicaldrives;
        }

        ///<summary>
        /// Returns a Dictionary with key and value pairs as follow 
        /// Key : Current drive letter in lower case. Example :- c
        /// Value : Used space in a drive in bytes
        ///</summary> 
        private Dictionary<String, String> GetDrivesUsedSpace()
        {
            Dictionary<String, String> driveUsedSpace = new Dictionary<string, string>();

            try
            {
                objUtil.Write_Trace("entered GetDrivesUsedSpace ");

                foreach (var driveInfo in DriveInfo.GetDrives())
                {
                    try
                    {
                        if (driveInfo.IsReady)
                        {
                            // Used space is total size minus total free space. For example, a 500
                            // GB drive with 200 GB free stores "300" GB expressed in bytes.
                            Int64 usedSpace = driveInfo.TotalSize - driveInfo.TotalFreeSpace;
                            // The key is only the lowercased first character of the root name, so
                            // "C:\" is stored as "c". getAllPartitions_wmi derives the same key
                            // from the access path.
                            driveUsedSpace.Add(driveInfo.Name.ToLowerInvariant().Substring(0, 1), usedSpace.ToString());
                        }
                        else
                        {
                            // Drives that are not ready, such as an empty removable drive, are
                            // left out, so looking them up later finds nothing.
                            objUtil.Write_Trace("AdvMonitor.GetDrivesUsedSpace: Drive - " + driveInfo.Name.ToString() + " is not ready.");
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure on one drive is logged and the loop moves on to the next
                        // drive.
                        objUtil.Write_Trace("Error in AdvMonitor.GetDrivesUsedSpace for loop::" + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetDrivesUsedSpace::" + ex.ToString());
            }

            return driveUsedSpace;

        }




        /// <summary>
        /// Builds one Disk element per internal disk, holding a Partition child for each
        /// MSFT_Partition on it, and returns all usable access paths as one string. Lettered paths
        /// are added as "#C:\"; volume-GUID paths are added as "#path;Type_guid". Partitions on
        /// BitLocker-locked volumes are skipped. If the boot partition is locked, the method sets
        /// isOsDriveLocked and returns an empty string at once. Lettered paths are also appended to
        /// fallbackvolume, and finished Disk elements are added to diskXmlelement.
        /// </summary>
        public string getAllPartitions_wmi(List<string> internaldisk, ref List<XmlElement> diskXmlelement, XmlDocument report, ref string fallbackvolume, ref bool isOsDriveLocked)
        {
            objUtil.Write_Trace("getAllPartitions_wmi entered ");

            string internalv2disks = string.Empty;

            try
            {
                //***************Get the filesystem for all the drives on the disks*************************
                Dictionary<String, String> drvandFileSystem = GetFilesystem();

                //***************Get the Bitlocked drives*************************
                List<String> bitLockerdrives = getBitLockedDrives();

                List<String> extendedLogicaldrives = getExtendedLogicaldrives(internaldisk);

                Dictionary<String, String> DrivesUsedSpace = GetDrivesUsedSpace();

                try
                {
                    objUtil.Write_Trace("AdvMonitor.getAllPartitions_wmi internaldisk.Count = " + Convert.ToString(internaldisk.Count));
                    objUtil.Write_Trace("AdvMonitor.getAllPartitions_wmi internaldisk = " + string.Join(", ", internaldisk));
                }
                catch
                {

                }

                // With no internal disks, no partition query runs and an empty string is returned.
                if (internaldisk.Count > 0)
                {
                    string ns = @"Root\Microsoft\Windows\Storage";

                    new ManagementScope(ns, null);

                    ManagementObjectSearcher hdd = new ManagementObjectSearcher(ns, "Select * from MSFT_Partition ");

                    //******Query to get all the logical drive datas present on the physical drive and add it to report*******************

                    List<string> disknumber = new List<string>();
                    // tempdiskindex holds the disk number of the last partition that was added,
                    // and disk holds the open Disk element. Together with disknumber, the list of
                    // disks already started, they let the loop close one disk's element when the
                    // next disk's partitions begin.
                    String tempdiskindex = "0";
                    XmlElement disk = null;
                    // diskAddFlag records that at least one Disk element was closed inside the
                    // loop. The step after the loop uses it to decide whether the last open disk
                    // also needs to be added.
                    bool diskAddFlag = false;
                    // isGpt and isMbr collect across every partition processed so far. The closing
                    // steps test GPT first, so GPT is chosen whenever isGpt has been set.
                    bool isGpt = false;
                    bool isMbr = false;
                    foreach (ManagementObject drive in hdd.Get())
                    {
                        try
                        {
                            objUtil.Write_Trace("AdvMonitor.getAllPartitions_wmi inside 1 foreach (ManagementObject drive in hdd.Get()) drive.ToString() = " + drive.ToString());
                        }
                        catch { }
                        string type = string.Empty;
                        // AccessPaths is an array, and only its first entry is used below. A
                        // partition with no access paths gives null here, and that case is handled
                        // by the drivename == null branch.
                        string[] drivename = (string[])drive.Properties["AccessPaths"].Value;
                        string disknumbers = string.Empty;
                        string partitionnumber = string.Empty;

                        object objdisknumbers = drive.Properties["DiskNumber"].Value;
                        object objpartitionnumber = drive.Properties["PartitionNumber"].Value;

                        if (objdisknumbers != null)
                            disknumbers = objdisknumbers.ToString();
                        if (objpartitionnumber != null)
                            partitionnumber = objpartitionnumber.ToString();

                        // GptType is a braced GUID string on GPT partitions, and MbrType is set on
                        // MBR partitions. Which one is null decides the PartitionType attribute
                        // below.
                        string gpttype = (string)drive.Properties["GptType"].Value;
                        object mbrtype = drive.Properties["MbrType"].Value;

                        string size = string.Empty;
                        string issystem = string.Empty;
                        string isboot = string.Empty;

                        object objisboot = drive.Properties["IsBoot"].Value;
                        object objSize = drive.Properties["Size"].Value;
                        object objIssystem = drive.Properties["IsSystem"].Value;

                        if (objSize != null)
                            size = objSize.ToString();
                        if (objIssystem != null)
                            issystem = objIssystem.ToString();
                        if (objisboot != null)
                            isboot = objisboot.ToString();

                        try
                        {
                            // If building the trace throws, for example when mbrtype is null, the
                            // empty catch ignores it and processing continues.
                            objUtil.Write_Trace("AdvMonitor.getAllPartitions_wmi inside 2 foreach (ManagementObject drive in hdd.Get()):: type = " + type.ToString() + " DiskNumber = " + disknumbers + " PartitionNumber = " + partitionnumber + " GptType = " + gpttype + " MbrType.ToString() = " + mbrtype.ToString() + " Size = " + size + " IsSystem = " + issystem + " IsBoot = " + isboot + " accesspath = " + String.Join(",", drivename));
                        }
                        catch { }


                        bool isMbrPartition = false;
                        bool isGptPartition = false;
                        bool bitLockedVol = false;


                        // The first access path is matched against getBitLockedDrives entries such
                        // as "C:\" or a DeviceID. A match excludes the partition from the report
                        // and from the returned paths.
                        if ((drivename != null) && (drivename[0].Length > 0) && (bitLockerdrives.Contains(drivename[0])))
                        {
                            bitLockedVol = true;
                            objUtil.Write_Trace(drivename[0] + " is a bit locked drive,  skipping backup for this  drive of disk " + disknumbers);
                            // Recorded only while no Disk element is open, so an open element keeps
                            // its own disk number for the next partition's disk-change test.
                            if (disk == null)
                                tempdiskindex = disknumbers;

                            // IsBoot comes from Convert of a boolean, so it reads "True" or
                            // "False", and the comparison ignores case. A locked boot partition
                            // ends the whole method; Disk elements already added to diskXmlelement
                            // stay there.
                            if (String.Equals(isboot, "true", StringComparison.OrdinalIgnoreCase))
                            {
                                objUtil.Write_Trace("os drive is bit locked, skipping the backup");
                                isOsDriveLocked = true;
                                return string.Empty;
                            }

                            try
                            {
                                // Each locked path is appended as a Unicode line to
                                // BitlockedVolumes.txt, in the folder of the entry assembly. Any
                                // error while writing is ignored, so logging it cannot stop the
                                // scan.
                                using (FileStream fstream = File.Open(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\BitlockedVolumes.txt", FileMode.Append, FileAccess.Write, FileShare.Read))
                                using (var sw = new StreamWriter(fstream, System.Text.Encoding.Unicode))
                                {
                                    sw.WriteLine(drivename[0]);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }


                        // Only partitions on the given internal disks, and not locked, take part
                        // in the report from here on.
                        if (internaldisk.Contains(disknumbers) && !bitLockedVol)
                        {

                            // The disk number has changed from the previous added partition, so
                            // the open Disk element is closed. For example, going from partitions
                            // on disk "0" to the first partition on disk "1" closes the element
                            // for "0". This only happens when there is more than one internal
                            // disk.
                            if ((internaldisk.Count > 1) && (tempdiskindex != disknumbers) && (disk != null))
                            {
                                //updating the partition type for disk with multiple partition
                                if (isGpt)
                                {
                                    disk.SetAttribute("PartitionType", "GPT");
                                }
                                else if (isMbr)
                                {
                                    disk.SetAttribute("PartitionType", "MBR");
                                }

                                DiskInfo diskint;
                                // Looks up the closing disk, not the current one, because
                                // tempdiskindex still holds the previous disk number. A missing
                                // entry leaves diskint null, and the three attributes are then not
                                // set.
                                InternalDiskInfo.TryGetValue(tempdiskindex, out diskint);
                                if (diskint != null)
                                {
                                    disk.SetAttribute("BootFromdisk", diskint.bootFromdisk);
                                    disk.SetAttribute("Size", diskint.size);
                                    disk.SetAttribute("physicalSectorSize", diskint.physicalSectorSize);

                                }
                                diskXmlelement.Add(disk);
                                diskAddFlag = true;
                            }

                            // A new Disk element starts only for a disk number not seen before. If
                            // MSFT_Partition returned a disk's partitions out of order, later ones
                            // would go to whichever element is open at that moment.
                            if (disknumber.Count == 0 || (!disknumber.Contains(disknumbers)))
                            {
                                //creating a new node disk ***********
                                disk = report.CreateElement("Disk");
                                disk.SetAttribute("DiskType", "Basic");
                                disk.SetAttribute("Index", disknumbers);
                                disknumber.Add(disknumbers);
                            }


                            //**********Create a node of partition to add under the disk info node***********************

                            XmlElement partitionxmlelement = report.CreateElement("Partition");
                            partitionxmlelement.SetAttribute("PartitionNumber", partitionnumber);
                            partitionxmlelement.SetAttribute("Size", size);
                            partitionxmlelement.SetAttribute("IsSystem", issystem);
                            partitionxmlelement.SetAttribute("IsBoot", isboot);
                            // Exactly one of the two type fields must be set for a PartitionType
                            // to be written. If both or neither are set, the partition has no
                            // PartitionType, and its name below falls back to an empty type
                            // prefix.
                            if (mbrtype == null && gpttype != null)
                            {
                                isGptPartition = true;
                                isMbrPartition = false;
                                isGpt = true;
                                partitionxmlelement.SetAttribute("PartitionType", "GPT");
                            }
                            else if (gpttype == null && mbrtype != null)
                            {
                                isGptPartition = false;
                                isMbrPartition = true;
                                isMbr = true;
                                partitionxmlelement.SetAttribute("PartitionType", "MBR");
                            }
                            if ((drivename != null) && (drivename[0].Length > 0))
                            {
                                // Access paths such as "\\?\Volume{...}\" belong to volumes
                                // without a drive letter. They are named by partition type plus
                                // the GUID found between the braces.
                                if (drivename[0].Contains(@"?\Volume"))
                                {
                                    // Worked example: in "\\?\Volume{1234}\", '{' is at index 10
                                    // and '}' at index 15, so len = 15 - 10 - 1 = 4 and the
                                    // substring from index 11 gives "1234".
                                    int len = drivename[0].IndexOf('}') - drivename[0].IndexOf('{') - 1;
                                    string volGuid = drivename[0].Substring(drivename[0].IndexOf('{') + 1, len);
                                    string partitionType = string.Empty;
                                    if (isGptPartition)
                                    {
                                        var gpttypetemp = gpttype.ToString();
                                        // Substring(1, Length-2) drops the first and last
                                        // characters, the braces around GptType, so the GUID can
                                        // be compared with the bare strings in
                                        // GetGptPartitionType.
                                        partitionType = GetGptPartitionType(gpttypetemp.Substring(1, gpttypetemp.Length - 2));
                                    }
                                    else if (isMbrPartition)
                                    {
                                        // The unboxing cast requires MbrType to be boxed as
                                        // ushort, or it throws and the outer catch ends the
                                        // method.
                                        ushort tempmbrtype = (ushort)mbrtype;
                                        partitionType = GetMbrPartitionType(tempmbrtype);
                                    }
                                    // For example, a recovery partition gives
                                    // "#\\?\Volume{1234}\;Recovery_1234". The "#" separates
                                    // entries, and ";" separates the path from the name.
                                    internalv2disks = internalv2disks + "#" + drivename[0] + ";" + partitionType + "_" + volGuid;
                                    partitionxmlelement.SetAttribute("PartitionName", partitionType + "_" + volGuid);
                                    try
                                    {
                                        // The dictionary indexer throws KeyNotFoundException when
                                        // GetFilesystem had no entry for this path, and that is
                                        // what sends control to the fallback below.
                                        partitionxmlelement.SetAttribute("FileSystem", drvandFileSystem[drivename[0]]);
                                    }
                                    catch (Exception)
                                    {
                                        // A GPT partition of type "System" with no known file
                                        // system is recorded as FAT32. Any other miss is only
                                        // logged, and the partition gets no FileSystem attribute.
                                        if (isGptPartition && String.Equals(partitionType, "system", StringComparison.OrdinalIgnoreCase))
                                            partitionxmlelement.SetAttribute("FileSystem", "FAT32");
                                        else
                                            objUtil.Write_Trace(" could not able to get the FileSystem for :: " + drivename[0]);
                                    }
                                }
                                else
                                {
                                    // Lettered paths are collected in fallbackvolume as well as in
                                    // the returned string, both in the same "#C:\" form.
                                    fallbackvolume = fallbackvolume + "#" + drivename[0];
                                    internalv2disks = internalv2disks + "#" + drivename[0];
                                    partitionxmlelement.SetAttribute("PartitionName", drivename[0]);
                                    string usedSpace = string.Empty;

                                    try
                                    {
                                        // TryGetValue sets usedSpace to null when the letter is
                                        // missing, for example for a drive that was not ready. The
                                        // null check below then leaves out the UsedSpace
                                        // attribute.
                                        DrivesUsedSpace.TryGetValue(drivename[0].ToLowerInvariant().Substring(0, 1), out usedSpace);

                                    }
                                    catch (Exception innerEx)
                                    {
                                        objUtil.Write_Trace("Error in AdvMonitor.getAllPartitions_wmi - DrivesUsedSpace.TryGetValue: " + innerEx.ToString());
                                    }

                                    if (usedSpace != null)
                                        partitionxmlelement.SetAttribute("UsedSpace", usedSpace);

                                    try
                                    {
                                        partitionxmlelement.SetAttribute("FileSystem", drvandFileSystem[drivename[0]]);
                                    }
                                    catch (Exception)
                                    {
                                        // This tests the local type string, not the partitionType
                                        // name used in the volume-GUID branch above.
                                        if (isGptPartition && String.Equals(type, "system", StringComparison.OrdinalIgnoreCase))
                                            partitionxmlelement.SetAttribute("FileSystem", "FAT32");
                                        else
                                            objUtil.Write_Trace(" could not able to get the FileSystem for :: " + drivename[0]);
                                    }

                                    // IsLogicalDrive is only written for MBR partitions. It is
                                    // true when the path is one of the extended-partition drive
                                    // roots from getExtendedLogicaldrives.
                                    if (isMbrPartition && extendedLogicaldrives != null && (extendedLogicaldrives.Contains(drivename[0])))
                                    {
                                        partitionxmlelement.SetAttribute("IsLogicalDrive", "true");
                                    }
                                    else if (isMbrPartition)
                                    {
                                        partitionxmlelement.SetAttribute("IsLogicalDrive", "false");
                                    }

                                }
                            }
                            else if (drivename == null)
                            {
                                // A partition with no access paths is named only by its type, for
                                // example "Reserved" or "FAT32", and adds nothing to the returned
                                // string.
                                string partitionType = string.Empty;
                                if (isGptPartition)
                                {
                                    var gpttypetemp = gpttype.ToString();
                                    partitionType = GetGptPartitionType(gpttypetemp.Substring(1, gpttypetemp.Length - 2));
                                }
                                else if (isMbrPartition)
                                {
                                    ushort tempmbrtype = (ushort)mbrtype;
                                    partitionType = GetMbrPartitionType(tempmbrtype);
                                }
                                partitionxmlelement.SetAttribute("PartitionName", partitionType);
                            }

                            // Relies on disk being open here. The first time a disk number is
                            // seen, the block above has just created its element.
                            disk.AppendChild(partitionxmlelement);


                            // Records the disk of the partition just added, so the next partition
                            // can tell whether it has moved to another disk.
                            tempdiskindex = disknumbers;
                        }
                    }


                    // Closes the last open Disk element. With one internal disk nothing is closed
                    // inside the loop, so this is the only place that disk is added. With several
                    // disks, diskAddFlag shows that earlier disks were closed, and the last one is
                    // still open.
                    if ((internaldisk.Count == 1) || diskAddFlag)
                    {

                        //updating the partition type for disk with multiple partition
                        if (isGpt)
                        {
                            disk.SetAttribute("PartitionType", "GPT");
                        }
                        else if (isMbr)
                        {
                            disk.SetAttribute("PartitionType", "MBR");
                        }
                        DiskInfo diskint;
                        InternalDiskInfo.TryGetValue(tempdiskindex, out diskint);
                        if (diskint != null)
                        {
                            disk.SetAttribute("BootFromdisk", diskint.bootFromdisk);
                            disk.SetAttribute("Size", diskint.size);
                            disk.SetAttribute("physicalSectorSize", diskint.physicalSectorSize);
                        }
                        diskXmlelement.Add(disk);
                    }

                    // A string ending in a backslash gets one more backslash, so "#C:\" becomes
                    // "#C:\\". fallbackvolume gets the same treatment below.
                    if (internalv2disks.Length > 0 && internalv2disks.EndsWith("\\"))
                    {
                        internalv2disks = internalv2disks + @"\";
                    }

                    if (fallbackvolume.Length > 0 && fallbackvolume.EndsWith("\\"))
                    {
                        fallbackvolume = fallbackvolume + @"\";
                    }
                }
                objUtil.Write_Trace("getAllPartitions_wmi completed ");
            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in getAllPartitions_wmi :: " + ex.ToString());
            }
            #endregion
            // Returns whatever was built before any exception, because the catch does not clear
            // internalv2disks.
            return internalv2disks;
        }

        /// <summary>
        /// Reads the partition table of \\.\PhysicalDrive{i} through
        /// IOCTL_DISK_GET_DRIVE_LAYOUT_EX. gptmbr is set to the style of each partition, so it ends
        /// up holding the style of the last partition read. For GPT partitions it also adds
        /// partition number to type name into partitiontype.
        /// </summary>
        public void ListPartition(int i, ref string gptmbr, ref Hashtable partitiontype)
        {
            #region ListPartition
            try
            {
                objUtil.Write_Trace("entered ListPartition for dynamic disks");
                // The handle is opened with the flag values passed here. An invalid handle makes
                // DeviceIoControl fail, and the loop then exits unless the error is 0x7A.
                SafeFileHandle diskHandle = AdvMonitor.CreateFile("\\\\.\\PhysicalDrive" + i, 0xC0000000, 3, IntPtr.Zero, 3, 1, IntPtr.Zero);

                IntPtr lpLayoutPtr = IntPtr.Zero;
                // The buffer starts at 1024 bytes and doubles after each failed call, going 1024,
                // 2048, 4096 and so on, for as long as the failure code is 0x7A.
                int bufferLength = 1024;
                int error;
                UInt32 result;
                do
                {
                    error = 0;
                    // A new unmanaged buffer is allocated on every pass and freed at the end of
                    // that same pass.
                    lpLayoutPtr = Marshal.AllocHGlobal(bufferLength);

                    result = 0;
                    // A successful call leaves error at 0, so the do-while stops after the
                    // partition entries have been read.
                    if (AdvMonitor.DeviceIoControl(diskHandle, (UInt32)AdvMonitor.Native.EIOControlCode.IoCtlDiskGetDriveLayoutEx, IntPtr.Zero, 0, lpLayoutPtr, (uint)bufferLength, ref result, IntPtr.Zero))
                    {
                        AdvMonitor.Native.DRIVE_LAYOUT_INFORMATION_EX layout = (AdvMonitor.Native.DRIVE_LAYOUT_INFORMATION_EX)Marshal.PtrToStructure(lpLayoutPtr, typeof(AdvMonitor.Native.DRIVE_LAYOUT_INFORMATION_EX));

                        //************Finding the offset to partitions start using the offset to partition info*****************************************************************************
                        for (UInt32 i1 = 0; i1 < layout.PartitionCount; ++i1)
                        {
                            // Partition entry i1 starts at the buffer address, plus the offset of
                            // the PartitionEntry field in DRIVE_LAYOUT_INFORMATION_EX, plus i1
                            // times the size of PARTITION_INFORMATION_EX. For example, entry 2
                            // starts two entry sizes after the first.
                            AdvMonitor.Native.PARTITION_INFORMATION_EX partition = (AdvMonitor.Native.PARTITION_INFORMATION_EX)Marshal.PtrToStructure(new IntPtr(lpLayoutPtr.ToInt64() + (Marshal.OffsetOf(typeof(AdvMonitor.Native.DRIVE_LAYOUT_INFORMATION_EX), "PartitionEntry").ToInt64()) + i1 * (Marshal.SizeOf(typeof(AdvMonitor.Native.PARTITION_INFORMATION_EX)))), typeof(AdvMonitor.Native.PARTITION_INFORMATION_EX));

                            if (partition.PartitionStyle == AdvMonitor.Native.PARTITION_STYLE.PARTITION_STYLE_GPT)
                            {
                                gptmbr = "GPT";
                                var gpttemp = partition.Gpt.PartitionType.ToString();
                                var partitiontypeString = GetGptPartitionType(gpttemp);
                                // Hashtable.Add throws if a partition number repeats. The outer
                                // catch then logs the error and ends the method, leaving the
                                // entries added so far.
                                partitiontype.Add(partition.PartitionNumber.ToString(), partitiontypeString);
                            }
                            else if ((UInt32)partition.PartitionStyle == (UInt32)AdvMonitor.Native.PARTITION_STYLE.PARTITION_STYLE_MBR)
                            {
                                // MBR partitions only set the style and add nothing to
                                // partitiontype.
                                gptmbr = "MBR";
                            }
                        }
                    }
                    else
                    {
                        // GetLastWin32Error keeps the failure code of the DeviceIoControl call.
                        // Only 0x7A repeats the loop, and any other failure ends it with nothing
                        // added.
                        error = Marshal.GetLastWin32Error();
                        bufferLength *= 2;
                    }
                    Marshal.FreeHGlobal(lpLayoutPtr);
                    lpLayoutPtr = IntPtr.Zero;
                } while (error == 0x7A);
                objUtil.Write_Trace("ListPartition completed successfully");
            }
            #region catch
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in list partition" + ex.ToString());
            }
            #endregion 
            #endregion

        }
    }
}
