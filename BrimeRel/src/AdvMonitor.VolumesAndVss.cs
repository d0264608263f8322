/*
 * Builds the disk and partition inventory for a whole-machine image backup, and gets the shadow
 * copy services it needs running. getAllVolumes picks a path by OS version and disk kind. It reads
 * the internal disk indices and hands dynamic disks to get_AllVolumes_for_dynamicDisk and basic
 * disks to getAllPartitions_wmi, falling back to get_AllVolumes_basicDisk_fallback when that
 * returns nothing. Each enumerator adds Disk elements to the caller's list and appends drive roots
 * to '#'-separated volume strings, skipping BitLocker-locked drives and aborting when the OS drive
 * is locked. initializevss uses check_vssservice and StartService to bring VSS and swprv to
 * Running; DeleteDBFile clears earlier backup files, and the RemoveExcluded methods filter the
 * volume string and disk XML by drive letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Collections;
using System.Management;
using System.Security.Cryptography;
using IDComponent.Utility;
using IDComponent;
using IDComponent.BackupRestore;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using Microsoft.Win32;
using System.Text;

namespace BrimeRel
{
    partial class AdvMonitor
    {
        /// <summary>
        /// Walks every WMI Win32_DiskDrive whose Index is in dynamicDisks and builds one Disk
        /// element per such disk. Each disk gets one Partition child per unlocked drive letter, or
        /// one per partition that has no drive letter. The return value and fallbackvolumes each
        /// gain "#X:\" per unlocked drive, e.g. "#C:\#D:\". A drive letter met on two partitions
        /// sets isSpannedDisk. A BitLocker-locked system drive sets isOsDriveLocked and returns
        /// empty at once. Any exception is traced and the volumes gathered so far are returned.
        /// </summary>
        public string get_AllVolumes_for_dynamicDisk(List<string> dynamicDisks, ref  List<XmlElement> diskXmlelement, XmlDocument report, ref bool isSpannedDisk, ref string fallbackvolumes, ref bool isOsDriveLocked)
        {
            string volumes = string.Empty;
            try
            {
                // The lookup further down takes the first character of a lowercased root such as
                // "c:\", so entries are found only under single lowercase drive letters.
                Dictionary<string, string> diskSpaceMap = GetDrivesUsedSpace();
               

                // The check below appends a backslash to the WMI logical disk name ("D:" becomes
                // "D:\") before searching this list.
                List<string> bitLockedDrivesl = getBitLockedDrives();
                

               // Drive letters already emitted across all dynamic disks. A second sighting means
               // one volume sits on several partitions, which is how this method detects a spanned
               // volume.
               List<string> listOfVolumesAdded = new List<string>();
                objUtil.Write_Trace("entered get_AllVolumes_for_dynamicDisk");
                // SystemDrive has the form "C:", the same form as the WMI logical disk Name it is
                // compared with below.
                String systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                // Disk indices that already have a Disk element, so each disk gets exactly one
                // even though the test runs once per partition.
                List<string> DisksExplored = new List<string>();
                ManagementObjectSearcher win32_DiskDrive_1 = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                foreach (ManagementObject win32_DiskDriveinstance_1 in win32_DiskDrive_1.Get())
                {
                    string partitionType = "RAW";
                    UInt32 dindex = (UInt32)(win32_DiskDriveinstance_1.Properties["Index"].Value);
                    // The index is compared as a decimal string, so dynamicDisks must hold entries
                    // such as "0" or "2".
                    if (dynamicDisks.Contains(dindex.ToString()))
                    {
                        XmlElement nodeDisk = null;

                        Hashtable htablePartInfo = new Hashtable();
                        // ListPartition sets partitionType, which stays "RAW" if it is not
                        // changed, and fills a table of partition names keyed by the 1-based
                        // partition number as a string.
                        ListPartition(Convert.ToInt32(dindex), ref partitionType, ref htablePartInfo);
                        ManagementObjectSearcher win32_DiskPartition = new ManagementObjectSearcher(string.Format("associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition", (win32_DiskDriveinstance_1.Path.RelativePath)));
                        foreach (ManagementObject Winpartitioninstance in win32_DiskPartition.Get())
                        {
                            UInt32 diskIndex = (UInt32)Winpartitioninstance.Properties["DiskIndex"].Value;
                            UInt32 partitionindex = (UInt32)Winpartitioninstance.Properties["Index"].Value;
                            // The WMI partition Index starts at 0 while the name table starts at
                            // 1, so partition Index 0 is looked up under "1".
                            partitionindex = partitionindex + 1;
                            Boolean bootable = (Boolean)Winpartitioninstance.Properties["Bootable"].Value;
                            Boolean bootPartition = (Boolean)Winpartitioninstance.Properties["BootPartition"].Value;
                            string isSystem = "";
                            string partitionName = "System";
                            string isBoot = "false";
                            string typestr = (string)Winpartitioninstance.Properties["Type"].Value;

                            // A partition counts as system only when WMI marks it both Bootable
                            // and BootPartition; further down, the flag passes to its first
                            // lettered volume only.
                            if (bootable && bootPartition != false)
                            {
                                isSystem = "true";
                            }
                            else
                            {
                                isSystem = "false";
                            }


                            // On MBR disks the bootable system partition is named System_MBR and
                            // the others take the WMI Type text. On other layouts the name comes
                            // from the ListPartition table and is null when the table lacks that
                            // number.
                            if (bootable && bootPartition != false && partitionType=="MBR")
                            {
                                partitionName = "System_MBR";
                            }
                            else if (partitionType == "MBR")
                            {
                                partitionName = typestr;
                            }
                            else
                            {
                                partitionName = (string)htablePartInfo["" + partitionindex];
                            }
                            
                            ulong partitionSize = (ulong)Winpartitioninstance.Properties["Size"].Value;

                            // nodeDisk is created on the disk's first partition, and later
                            // partitions of the same disk reuse it. BootFromdisk, Size and
                            // physicalSectorSize are set only when InternalDiskInfo has an entry
                            // for the index.
                            if (!DisksExplored.Contains(diskIndex.ToString()))
                            {
                                nodeDisk = report.CreateElement("Disk");

                                nodeDisk.SetAttribute("DiskType", "Dynamic");

                                nodeDisk.SetAttribute("Index", diskIndex.ToString());
                                nodeDisk.SetAttribute("PartitionType", partitionType);
                                DiskInfo diskInfo;
                                InternalDiskInfo.TryGetValue(diskIndex.ToString(), out diskInfo);
                                if (diskInfo != null)
                                {
                                    nodeDisk.SetAttribute("BootFromdisk", "false");
                                    nodeDisk.SetAttribute("Size", diskInfo.size);
                                    nodeDisk.SetAttribute("physicalSectorSize", diskInfo.physicalSectorSize);
                                }

                                DisksExplored.Add(diskIndex.ToString());
                            }
                            // This element stands for the partition itself and is appended only
                            // when the partition has no drive letter (vols == 0). Its
                            // PartitionNumber is the disk's current child count plus one, so
                            // numbers follow append order: with two children already, it becomes
                            // 3.
                            XmlElement nodebasicswitchpartition = report.CreateElement("Partition");

                            int count = nodeDisk.ChildNodes.Count;
                            count = count + 1;
                          
                            nodebasicswitchpartition.SetAttribute("PartitionNumber", count.ToString());

                            nodebasicswitchpartition.SetAttribute("Size", partitionSize.ToString());
                            nodebasicswitchpartition.SetAttribute("IsSystem", isSystem);
                            nodebasicswitchpartition.SetAttribute("IsBoot", isBoot);
                            nodebasicswitchpartition.SetAttribute("PartitionType", partitionType);
                            nodebasicswitchpartition.SetAttribute("PartitionName", partitionName);

                            

                            ManagementObjectSearcher win32_LogicalDiskLocal_to_Partition = new ManagementObjectSearcher(string.Format("associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition", (Winpartitioninstance.Path.RelativePath)));
                            // Get() runs once here to count and again for the loop, so the count
                            // and the iteration come from separate WMI queries.
                            int vols = win32_LogicalDiskLocal_to_Partition.Get().Count;

                            foreach (ManagementObject win32_partition_disk in win32_LogicalDiskLocal_to_Partition.Get())
                            {
                                string partitionDrivename = System.Convert.ToString(win32_partition_disk.Properties["Name"].Value);
                                // Locked drives are left out of the XML and the volume strings;
                                // only unlocked ones reach the branch below.
                                if (!(bitLockedDrivesl.Contains(partitionDrivename + "\\")))
                                {
                                    partitionName = partitionDrivename;
                                    if (!listOfVolumesAdded.Contains(partitionDrivename))
                                    {
                                        listOfVolumesAdded.Add(partitionDrivename);
                                    }
                                    else
                                    {
                                        isSpannedDisk = true;
                                    }
                                    // isBoot is reset for each lettered volume. Only the volume
                                    // equal to SystemDrive is marked as boot, and that also flags
                                    // the whole disk as BootFromdisk.
                                    isBoot = "false";
                                    if (partitionDrivename == systemDrive)
                                    {
                                        isBoot = "true";
                                        nodeDisk.SetAttribute("BootFromdisk", "true");
                                    }
                                    string fileSystem = System.Convert.ToString(win32_partition_disk.Properties["FileSystem"].Value);
                                    UInt64 partSize = System.Convert.ToUInt64(win32_partition_disk.Properties["Size"].Value);

                                    XmlElement nodebasicswitchpartition1 = report.CreateElement("Partition");

                                    int count1 = nodeDisk.ChildNodes.Count;
                                    count1 = count1 + 1;
                                   
                                    nodebasicswitchpartition1.SetAttribute("PartitionNumber", count1.ToString());

                                    nodebasicswitchpartition1.SetAttribute("Size", partSize.ToString());
                                    nodebasicswitchpartition1.SetAttribute("IsSystem", isSystem);

                                    // Clearing isSystem after the first lettered volume keeps
                                    // IsSystem true on at most one volume of a system partition.
                                    if (string.Equals(isSystem, "true", StringComparison.OrdinalIgnoreCase))
                                    {
                                        isSystem = "false";
                                    }
                                    // Names become drive roots, e.g. "C:" becomes "C:\", which is
                                    // the form RemoveExcludedVolumes and the XML filters match on.
                                    partitionName = partitionName + "\\";

                                    nodebasicswitchpartition1.SetAttribute("IsBoot", isBoot);
                                    nodebasicswitchpartition1.SetAttribute("PartitionType", partitionType);
                                    nodebasicswitchpartition1.SetAttribute("PartitionName", partitionName);
                                    nodebasicswitchpartition1.SetAttribute("FileSystem", fileSystem);

                                    string partDiskFree;
                                    // Example: "C:\" lowercased gives "c:\", and its first
                                    // character "c" is the key. A missing key leaves UsedSpace off
                                    // the element.
                                    diskSpaceMap.TryGetValue(partitionName.ToLowerInvariant().Substring(0, 1), out partDiskFree);
                                    if (partDiskFree != null)
                                    {
                                        nodebasicswitchpartition1.SetAttribute("UsedSpace", partDiskFree);
                                    }

                                    // Both strings grow in step with a '#' before each root, so
                                    // drives C and D give "#C:\#D:\".
                                    volumes = volumes + "#" + partitionName;
                                    fallbackvolumes = fallbackvolumes + "#" + partitionName;
                                    nodeDisk.AppendChild(nodebasicswitchpartition1);
                                }
                                else
                                {
                                    objUtil.Write_Trace(partitionDrivename + "is a bit locked drive , skipping the backup for this drive");

                                    // A locked system drive aborts the whole walk: the caller gets
                                    // empty volumes, and the Disk elements already added to
                                    // diskXmlelement stay in the list.
                                    if(partitionDrivename== systemDrive)
                                    {
                                        objUtil.Write_Trace("Os drive is a bit locked, skipping the backup ");
                                        isOsDriveLocked = true;
                                        return string.Empty;
                                    }
                                    try
                                    {
                                        // Other locked drives are appended, one root per line in
                                        // UTF-16, to BitlockedVolumes.txt in the entry assembly's
                                        // folder. A failure to write it is ignored, so the walk
                                        // continues.
                                        using (FileStream fs3 = File.Open(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\" + "BitlockedVolumes.txt", FileMode.Append, FileAccess.Write, FileShare.Read))
                                        using (StreamWriter writer = new StreamWriter(fs3, Encoding.Unicode))
                                        {
                                            writer.WriteLine(partitionDrivename + "\\");
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }

                            if (vols == 0)
                            {

                                nodeDisk.AppendChild(nodebasicswitchpartition);
                            }

                        }
                        // The disk is added only after all its partitions are handled, so a locked
                        // OS drive found partway through leaves this disk out of the list.
                        diskXmlelement.Add(nodeDisk);
                    }
                }

                objUtil.Write_Trace("get_AllVolumes_for_dynamicDisk completed successfully");
            }
            catch (Exception ssException)
            {
                objUtil.Write_Trace("error in get_AllVolumes_for_dynamicDisk " + ssException.ToString());

            }
            return volumes;
        }

        /// <summary>
        /// Returns the '#'-separated drive roots to back up, and fills diskXmlelement,
        /// fallbackvolumes and version_os. spandisk is set to "1" when a dynamic volume spans
        /// partitions and to "2" when the OS drive is BitLocker-locked; both cases return empty.
        /// Versions below 6.1 return empty and leave spandisk as it was. Any exception is traced,
        /// and whatever volumes were gathered are returned.
        /// </summary>
        public string getAllVolumes(ref List<XmlElement> diskXmlelement, XmlDocument report, ref string fallbackvolumes, ref string spandisk, ref double version_os)
        {
            string volumes = string.Empty;

            try
            {
                bool isOsDriveLocked = false;
           
                objUtil.Write_Trace("entered getAllVolumes new");
                // When GetOsVersion yields 0.0, the version is rebuilt from the registry as major
                // plus minor / 10: 10 and 0 give 10.0, and 6 and 3 give 6.3. If a read fails
                // partway, the version keeps whatever was read so far, and 0.0 then fails the 6.1
                // test.
                double OSversion = GetOsVersion(diskXmlelement, report);

                
                objUtil.Write_Trace("os version is " + OSversion.ToString());
                try
                {
                    if (OSversion == 0.0)
                    {
                        objUtil.Write_Trace("AvdMonitor.getAllVolumes: version = 0.0");
                        object objects = null;
                        String minorVersion = string.Empty;

                        objects = IDComponent.Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber");
                        if (objects != null)
                            OSversion = Convert.ToDouble(objects.ToString());

                        objects = IDComponent.Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber");
                        if (objects != null)
                        {
                            minorVersion = objects.ToString();
                            OSversion += Convert.ToDouble(minorVersion) / 10;
                        }
                        objUtil.Write_Trace("AvdMonitor.getAllVolumes: After reading registry. version = " + Convert.ToString(OSversion));
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error in AvdMonitor.getAllVolumes: version = 0.0" + ex.ToString());
                }

                version_os = OSversion;

                // The version is compared as a double, so 10.0 and 6.3 pass while 6.0 does not.
                if (OSversion >= 6.1)
                {
                    // internaldisk holds the disk indices as strings. Dynamic ones are removed
                    // from it later, so basic and dynamic disks are enumerated by different
                    // methods.
                    List<string> internaldisk = GetDiskInformation();

                    List<string> dynamicDisks = GetDynamicDisks(internaldisk);

                    if (dynamicDisks.Count == 0)
                    {
                        // Basic disks go through getAllPartitions_wmi first. Only an empty result
                        // starts the fallback, and only then is one trailing backslash added to
                        // each non-empty string, e.g. "#C:\#D:\" becomes "#C:\#D:\\".
                        volumes = getAllPartitions_wmi(internaldisk, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                        if (string.IsNullOrEmpty(volumes))
                        {
                            volumes+= get_AllVolumes_basicDisk_fallback(internaldisk, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                            if (volumes.Length > 0)
                            {
                                volumes = volumes + "\\";

                            }
                            if (fallbackvolumes.Length > 0)
                            {
                                fallbackvolumes = fallbackvolumes + "\\";
                            }
                        }
                        // The lock flag is checked whether or not the fallback ran, since either
                        // enumerator can set it.
                        if (isOsDriveLocked)
                        {
                            spandisk = "2";
                            return string.Empty;
                        }
                    }

                    else if (dynamicDisks.Count > 0)
                    {
                        objUtil.Write_Trace("entered dynamicDisk count :{0} " + dynamicDisks.Count.ToString());
                        // remove the dynamic disk hreare
                        foreach (string dyDisk in dynamicDisks)
                        {
                            internaldisk.Remove(dyDisk);
                        }
                        bool isSpannedDisk = false;
                        volumes = get_AllVolumes_for_dynamicDisk(dynamicDisks, ref diskXmlelement, report,ref isSpannedDisk,ref fallbackvolumes,ref isOsDriveLocked);

                        if (isOsDriveLocked)
                        {
                            spandisk = "2";
                            return string.Empty;
                        }
                        // A spanned dynamic volume rejects the whole backup, even when other
                        // volumes were found.
                        if (isSpannedDisk)
                        {
                            objUtil.Write_Trace("skipping the backUp  for spanned dynamic disk" + dynamicDisks.Count.ToString());

                            spandisk = "1";
                            return string.Empty;
                        }
                        else
                        {
                            objUtil.Write_Trace("dynamic volumes are " + volumes);
                            // With basic disks left over, their roots are appended after the
                            // dynamic ones. Here the trailing backslash is added only when the
                            // basic fallback ran; with no basic disks, the else branch adds it to
                            // the dynamic list.
                            if (internaldisk.Count > 0)
                            {
                                string basicVolumes = getAllPartitions_wmi(internaldisk, ref diskXmlelement, report,ref fallbackvolumes, ref isOsDriveLocked);

                                if (string.IsNullOrEmpty(basicVolumes))
                                {
                                    basicVolumes =basicVolumes+ get_AllVolumes_basicDisk_fallback(internaldisk, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                                    if (basicVolumes.Length > 0)
                                    {
                                        basicVolumes = basicVolumes + "\\";

                                    }
                                    if (fallbackvolumes.Length > 0)
                                    {
                                        fallbackvolumes = fallbackvolumes + "\\";
                                    }
                                }

                                volumes += basicVolumes;

                                // The basic enumeration can also find a locked OS drive, so the
                                // flag is checked again after it.
                                if (isOsDriveLocked)
                                {
                                    spandisk = "2";
                                    return string.Empty;
                                }
                                objUtil.Write_Trace("dynamic volumes + basic volumes are " + volumes);
                            }
                            else
                            {
                                if (volumes.Length > 0)
                                {
                                    volumes = volumes + "\\";

                                }
                                if (fallbackvolumes.Length > 0)
                                {
                                    fallbackvolumes = fallbackvolumes + "\\";
                                }
                            }
                        }
                    }
                }
                else
                {
                    objUtil.Write_Trace("brivedor Entire Machine Backup is not supported for operating system version => " + OSversion.ToString());
                }
                objUtil.Write_Trace(" getAllVolumes successfully completed");
            }
            catch (Exception ssException)
            {
                objUtil.Write_Trace("error in getAllVolumes " + ssException.ToString());
            }

            return volumes;
        }

        // volume enumeration alternative if wmi based volumes backup fails
        public string get_AllVolumes_basicDisk_fallback(List<string> internaldisk, ref  List<XmlElement> diskXmlelement, XmlDocument report, ref string fallbackvolumes, ref bool isOsDriveLocked)
        {
            // Same walk as get_AllVolumes_for_dynamicDisk but over the basic disks in
            // internaldisk, with DiskType "Basic" and no spanned check, so a drive letter seen
            // twice is listed twice. A locked drive is written to BitlockedVolumes.txt before the
            // system-drive test, and a write error is not caught locally. It reaches the outer
            // catch, which ends the walk and returns the volumes gathered so far.
            string volumes = string.Empty;
            try
            {
                Dictionary<string, string> diskSpaceMap = GetDrivesUsedSpace();
                
                List<string> bitLockedDrivesl = getBitLockedDrives();

                objUtil.Write_Trace("entered get_AllVolumes_basicDisk_fallback");

                String systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                List<string> DisksExplored = new List<string>();
                ManagementObjectSearcher win32_DiskDrive_1 = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                foreach (ManagementObject win32_DiskDriveinstance_1 in win32_DiskDrive_1.Get())
                {
                    objUtil.Write_Trace("first loop");
                    string partitionType = "RAW";
                    UInt32 dindex = (UInt32)(win32_DiskDriveinstance_1.Properties["Index"].Value);
                    // Only disks listed in internaldisk are taken; getAllVolumes removes the
                    // dynamic disks from that list before calling this method.
                    if (internaldisk.Contains(dindex.ToString()))
                    {
                        XmlElement nodeDisk = null;

                        Hashtable htablePartInfo = new Hashtable();
                        ListPartition(Convert.ToInt32(dindex), ref partitionType, ref htablePartInfo);
                        ManagementObjectSearcher win32_DiskPartition = new ManagementObjectSearcher(string.Format("associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition", (win32_DiskDriveinstance_1.Path.RelativePath)));
                        foreach (ManagementObject Winpartitioninstance in win32_DiskPartition.Get())
                        {
                            objUtil.Write_Trace("second loop");
                            UInt32 diskIndex = (UInt32)Winpartitioninstance.Properties["DiskIndex"].Value;
                            UInt32 partitionindex = (UInt32)Winpartitioninstance.Properties["Index"].Value;
                            partitionindex = partitionindex + 1;
                            Boolean bootable = (Boolean)Winpartitioninstance.Properties["Bootable"].Value;
                            Boolean bootPartition = (Boolean)Winpartitioninstance.Properties["BootPartition"].Value;
                            string isSystem = "";
                            string partitionName = "System";
                            string isBoot = "false";
                            string typestr = (string)Winpartitioninstance.Properties["Type"].Value;

                            if (bootable && bootPartition != false)
                            {
                                isSystem = "true";
                            }
                            else
                            {
                                isSystem = "false";
                            }


                            // Same naming as the dynamic walk: System_MBR for the bootable MBR
                            // partition, the WMI Type text for other MBR partitions, otherwise the
                            // ListPartition table entry, which can be null.
                            if (bootable && bootPartition != false && partitionType == "MBR")
                            {
                                partitionName = "System_MBR";
                            }
                            else if (partitionType == "MBR")
                            {
                                partitionName = typestr;
                            }
                            else
                            {
                                partitionName = (string)htablePartInfo["" + partitionindex];
                            }

                            ulong partitionSize = (ulong)Winpartitioninstance.Properties["Size"].Value;

                            if (!DisksExplored.Contains(diskIndex.ToString()))
                            {
                                nodeDisk = report.CreateElement("Disk");

                                nodeDisk.SetAttribute("DiskType", "Basic");

                                nodeDisk.SetAttribute("Index", diskIndex.ToString());
                                nodeDisk.SetAttribute("PartitionType", partitionType);
                                DiskInfo diskInfo;
                                InternalDiskInfo.TryGetValue(diskIndex.ToString(), out diskInfo);
                                if (diskInfo != null)
                                {
                                    nodeDisk.SetAttribute("BootFromdisk", "false");
                                    nodeDisk.SetAttribute("Size", diskInfo.size);
                                    nodeDisk.SetAttribute("physicalSectorSize", diskInfo.physicalSectorSize);
                                }

                                DisksExplored.Add(diskIndex.ToString());
                            }
                            XmlElement nodebasicswitchpartition = report.CreateElement("Partition");

                            // Numbers follow the order in which children are appended to this
                            // disk, not the WMI partition order.
                            int count = nodeDisk.ChildNodes.Count;
                            count = count + 1;

                            nodebasicswitchpartition.SetAttribute("PartitionNumber", count.ToString());

                            nodebasicswitchpartition.SetAttribute("Size", partitionSize.ToString());
                            nodebasicswitchpartition.SetAttribute("IsSystem", isSystem);
                            nodebasicswitchpartition.SetAttribute("IsBoot", isBoot);
                            nodebasicswitchpartition.SetAttribute("PartitionType", partitionType);
                            nodebasicswitchpartition.SetAttribute("PartitionName", partitionName);



                            ManagementObjectSearcher win32_LogicalDiskLocal_to_Partition = new ManagementObjectSearcher(string.Format("associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition", (Winpartitioninstance.Path.RelativePath)));
                            int vols = win32_LogicalDiskLocal_to_Partition.Get().Count;

                            foreach (ManagementObject win32_partition_disk in win32_LogicalDiskLocal_to_Partition.Get())
                            {
                                objUtil.Write_Trace("third loop");
                                string partitionDrivename = System.Convert.ToString(win32_partition_disk.Properties["Name"].Value);
                                if (!(bitLockedDrivesl.Contains(partitionDrivename + "\\")))
                                {
                                    partitionName = partitionDrivename;
                                    

                                    isBoot = "false";
                                    if (partitionDrivename == systemDrive)
                                    {
                                        isBoot = "true";
                                        nodeDisk.SetAttribute("BootFromdisk", "true");
                                    }
                                    string fileSystem = System.Convert.ToString(win32_partition_disk.Properties["FileSystem"].Value);
                                    UInt64 partSize = System.Convert.ToUInt64(win32_partition_disk.Properties["Size"].Value);

                                    XmlElement nodebasicswitchpartition1 = report.CreateElement("Partition");

                                    int count1 = nodeDisk.ChildNodes.Count;
                                    count1 = count1 + 1;

                                    nodebasicswitchpartition1.SetAttribute("PartitionNumber", count1.ToString());

                                    nodebasicswitchpartition1.SetAttribute("Size", partSize.ToString());
                                    nodebasicswitchpartition1.SetAttribute("IsSystem", isSystem);

                                    if (string.Equals(isSystem, "true", StringComparison.OrdinalIgnoreCase))
                                    {
                                        isSystem = "false";
                                    }
                                    partitionName = partitionName + "\\";

                                    nodebasicswitchpartition1.SetAttribute("IsBoot", isBoot);
                                    nodebasicswitchpartition1.SetAttribute("PartitionType", partitionType);
                                    nodebasicswitchpartition1.SetAttribute("PartitionName", partitionName);
                                    nodebasicswitchpartition1.SetAttribute("FileSystem", fileSystem);

                                    string partDiskFree;
                                    diskSpaceMap.TryGetValue(partitionName.ToLowerInvariant().Substring(0, 1), out partDiskFree);
                                    if (partDiskFree != null)
                                    {
                                        nodebasicswitchpartition1.SetAttribute("UsedSpace", partDiskFree);
                                    }

                                    volumes = volumes + "#" + partitionName;
                                    fallbackvolumes = fallbackvolumes + "#" + partitionName;
                                    nodeDisk.AppendChild(nodebasicswitchpartition1);
                                }
                                else
                                {
                                    objUtil.Write_Trace(partitionDrivename + "is a bit locked drive , skipping the backup for this drive");
                                    using (FileStream fs3 = File.Open(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\" + "BitlockedVolumes.txt", FileMode.Append, FileAccess.Write, FileShare.Read))
                                    using (StreamWriter writer = new StreamWriter(fs3, Encoding.Unicode))
                                    {
                                        writer.WriteLine(partitionDrivename + "\\");
                                    }

                                    // A locked system drive is still recorded in the file, and
                                    // then it aborts the walk with empty volumes and
                                    // isOsDriveLocked set.
                                    if (partitionDrivename == systemDrive)
                                    {
                                        objUtil.Write_Trace("Os drive is a bit locked, skipping the backup ");
                                        isOsDriveLocked = true;
                                        return string.Empty;
                                    }
                                }
                            }

                            // Partitions without a drive letter are kept as their own element so
                            // the disk layout stays complete in the report.
                            if (vols == 0)
                            {

                                nodeDisk.AppendChild(nodebasicswitchpartition);
                            }

                        }
                        diskXmlelement.Add(nodeDisk);
                    }
                }

                objUtil.Write_Trace("get_AllVolumes_for_BasicDisk fallback completed successfully::"+ volumes);
            }
            catch (Exception ssException)
            {
                objUtil.Write_Trace("error in get_AllVolumes_for_BasicDisk " + ssException.ToString());

            }
            return volumes;
        }


        /// <summary>
        /// Maps the service's current status to a word: Running, Stopped, Paused, Stopping or
        /// Starting; ContinuePending and PausePending give "Status Changing". Any error reading the
        /// status is traced and returns an empty string, which initializevss treats as neither
        /// Stopped nor Running.
        /// </summary>
        public string check_vssservice(String SERVICENAME)
        {
            try
            {
                objUtil.Write_Trace("entered AdvMonitor.check_vssservice(), service name is  " + SERVICENAME);
                ServiceController objService = new ServiceController(SERVICENAME);

                switch (objService.Status)
                {
                    case ServiceControllerStatus.Running:
                        return "Running";
                    case ServiceControllerStatus.Stopped:
                        return "Stopped";
                    case ServiceControllerStatus.Paused:
                        return "Paused";
                    case ServiceControllerStatus.StopPending:
                        return "Stopping";
                    case ServiceControllerStatus.StartPending:
                        return "Starting";
                    default:
                        return "Status Changing";
                }

            }
            catch (Exception ssException)
            {
                objUtil.Write_Trace("error in AdvMonitor.check_vssservice() " + ssException.ToString());
            }
            return "";
        }

        /// <summary>
        /// Starts the service and waits up to timeoutMilliseconds for Running. Every error is only
        /// traced, including a Start refused because the service already runs and a wait that times
        /// out, so callers must read the status again to learn the outcome.
        /// </summary>
        public void StartService(String serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                objUtil.Write_Trace("entered AdvMonitor.StartService(), service name is  " + serviceName);

                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);


                objUtil.Write_Trace(" AdvMonitor.StartService() completed");

            }
            catch (Exception ssException)
            {
                objUtil.Write_Trace("error in AdvMonitor.StartService() " + ssException.ToString());
            }

        }

        /// <summary>
        /// Returns true only when VSS and then swprv are both seen Running. A Stopped service is
        /// started with a 10-second wait and checked again. Any other VSS state (Paused, pending or
        /// unreadable) returns false without action. On the path where VSS was started, a stopped
        /// swprv can get two start attempts.
        /// </summary>
        public bool initializevss()
        {
            bool vssinitialized = false;

            try
            {
                objUtil.Write_Trace("Entered AdvMonitor.initializevss()");

                String vssstatus = check_vssservice("VSS");
                objUtil.Write_Trace("status of vss service is " + vssstatus);

                // Only a Stopped VSS is started here; a Running one goes to the else branch that
                // checks swprv alone.
                if (vssstatus == "Stopped")
                {
                    objUtil.Write_Trace("restarting vss service ");
                    StartService("VSS", 10000);
                    vssstatus = check_vssservice("VSS");
                    objUtil.Write_Trace("status of vss service after restart is " + vssstatus);

                    if (vssstatus == "Running")
                    {
                        vssstatus = check_vssservice("swprv");
                        objUtil.Write_Trace("status of swprv service is " + vssstatus);
                        if (vssstatus == "Stopped")
                        {
                            objUtil.Write_Trace("restarting swprv service ");
                            StartService("swprv", 10000);
                            // After the first swprv start, VSS is read again before swprv; if VSS
                            // is no longer Running, the result stays false.
                            vssstatus = check_vssservice("VSS");
                            if (vssstatus == "Running")
                            {
                                vssstatus = check_vssservice("swprv");
                                objUtil.Write_Trace("status of swprv service after restart is " + vssstatus);

                                if (vssstatus == "Stopped")
                                {
                                    StartService("swprv", 10000);
                                    vssstatus = check_vssservice("swprv");
                                    objUtil.Write_Trace("status of swprv service after restart is " + vssstatus);

                                    if (vssstatus == "Running")
                                        vssinitialized = true;
                                }
                                else if (vssstatus == "Running")
                                    vssinitialized = true;
                            }

                        }
                        else if (vssstatus == "Running")
                            vssinitialized = true;
                    }
                }
                else if (vssstatus == "Running")
                {
                    vssstatus = check_vssservice("swprv");
                    objUtil.Write_Trace("status of swprv service is " + vssstatus);
                    if (vssstatus == "Stopped")
                    {
                        StartService("swprv", 10000);
                        vssstatus = check_vssservice("swprv");
                        objUtil.Write_Trace("status of swprv service after restart is " + vssstatus);

                        if (vssstatus == "Running")
                            vssinitialized = true;
                    }
                    else if (vssstatus == "Running")
                        vssinitialized = true;
                }

                objUtil.Write_Trace("AdvMonitor.initializevss() completed");
            }
            catch (Exception ssException)
            {
                objUtil.Write_Trace("error in AdvMonitor.initializevss() " + ssException.ToString());
            }



            return vssinitialized;

        }

        /// <summary>
        /// Clears the previous run's files. The IDACL upload folder is force-deleted, recreated
        /// empty and passed to Compress_Directory, then zipPath and dbPath are each deleted.
        /// Missing items are skipped. Errors around the folder are ignored, and file errors are
        /// only traced, so the method does not throw for them.
        /// </summary>
        public void DeleteDBFile(string zipPath, string dbPath, string sIDACLUploadFolder)
        {
            if (Directory.Exists(sIDACLUploadFolder))
            {
                try
                {
                    objUtil.Write_SystemBkpRestrTrace("AdvMonitor:Full backup:Deleting IDACL folder:" + sIDACLUploadFolder, Util.Operation.advSchedule);
                    IDComponent.Utility.Util.ForceDeleteDirectory(sIDACLUploadFolder);
                    // The folder is recreated only when the force delete really removed it; if it
                    // survived, it is left as it is.
                    if (!Directory.Exists(sIDACLUploadFolder))
                    {
                        Directory.CreateDirectory(sIDACLUploadFolder);
                        EntireMachineBackupProcessManager system_obj = new EntireMachineBackupProcessManager();
                        system_obj.Compress_Directory(sIDACLUploadFolder);

                    }
                }
                catch
                {

                }
            }

            if (File.Exists(zipPath))
            {
                objUtil.Write_SystemBkpRestrTrace("AdvMonitor:Full backup:Deleting db:" + zipPath, Util.Operation.advSchedule);
                try
                {
                    File.Delete(zipPath);
                }
                catch (Exception ex)
                {
                    objUtil.Write_SystemBkpRestrTrace("DeleteDBFile:Exception " + ex.Message, Util.Operation.advSchedule);
                }

                // DeleteFileEx runs after File.Delete in every case as a second attempt. A file
                // that survives both is only traced.
                IDComponent.Utility.Util.DeleteFileEx(zipPath);
                if (File.Exists(zipPath))
                {
                    objUtil.Write_SystemBkpRestrTrace("AdvMonitor:db still exists after DeleteFileEx" + zipPath, Util.Operation.advSchedule);
                }
            }

            if (File.Exists(dbPath))
            {
                objUtil.Write_SystemBkpRestrTrace("AdvMonitor:Full backup:Deleting db:" + dbPath, Util.Operation.advSchedule);
                try
                {
                    File.Delete(dbPath);
                }
                catch (Exception ex)
                {
                    objUtil.Write_SystemBkpRestrTrace("DeleteDBFile:Exception " + ex.Message, Util.Operation.advSchedule);
                }
                // Same two-step delete as for zipPath, with the same trace when the file survives.
                IDComponent.Utility.Util.DeleteFileEx(dbPath);
                if (File.Exists(dbPath))
                {
                    objUtil.Write_SystemBkpRestrTrace("AdvMonitor:db still exists after DeleteFileEx" + dbPath, Util.Operation.advSchedule);
                }
            }
        }
        /// <summary>
        /// Drops from the '#'-separated volume list every root whose drive letter is in
        /// excludedVolumes. Example: volumes "#C:\#D:\#E:\" and excluded "#d:\" give "#C:\#E:\". A
        /// null or empty input in either argument returns volumes unchanged.
        /// </summary>
        private string RemoveExcludedVolumes(string volumes, string excludedVolumes)
        {
            try
            {
                if (string.IsNullOrEmpty(volumes) || string.IsNullOrEmpty(excludedVolumes))
                {
                    return volumes;
                }

                // Excluded entries lose trailing backslashes and are uppercased, so "#d:\#E:\"
                // yields D: and E:.
                List<string> excludedList = excludedVolumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.TrimEnd('\\').ToUpperInvariant()).ToList();
                objUtil.Write_Trace("AdvMonitor.RemoveExcludedVolumes() - Excluded drives: " + string.Join(", ", excludedList));

                List<string> volumeList = volumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Each volume is matched by its first two characters uppercased, so "d:\" and
                // "D:\\" both match an excluded D:. An entry shorter than two characters throws,
                // and the catch returns volumes unchanged.
                List<string> cleanedList = volumeList.Where(v => !excludedList.Contains(v.Substring(0, 2).ToUpperInvariant())).ToList();

                // The result always starts with '#' and is just "#" when every volume is excluded.
                // Kept entries, trailing backslashes included, are not changed.
                string result = "#" + string.Join("#", cleanedList);
                objUtil.Write_Trace("AdvMonitor.RemoveExcludedVolumes() - Result: " + result);

                return result;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in RemoveExcludedVolumes: " + ex.Message);
                return volumes;
            }
        }

        /// <summary>
        /// Removes from every listed disk the Partition elements whose PartitionName is a drive
        /// root in the excluded list, e.g. "D:\" when D: is excluded. Disks are kept even when
        /// emptied. Names such as System_MBR or a null table name never match.
        /// </summary>
        private void RemoveExcludedPartitionsFromXml1(List<XmlElement> diskXmlelement, string excludedVolumes)
        {
            try
            {
                List<string> excludedList = excludedVolumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.TrimEnd('\\').ToUpperInvariant()).ToList();
                objUtil.Write_Trace("RemoveExcludedPartitionsFromXml - Excluded: " + string.Join(", ", excludedList));
                foreach (XmlElement disk in diskXmlelement)
                {
                    List<XmlElement> partitionsToRemove = new List<XmlElement>();

                    foreach (XmlElement partition in disk.GetElementsByTagName("Partition"))
                    {
                        string partitionName = partition.GetAttribute("PartitionName");
                        // The name must look like "X:" plus at least one more character, so only
                        // drive-letter volumes are tested.
                        if (!string.IsNullOrEmpty(partitionName) && partitionName.Length >= 3 && partitionName[1] == ':')

                        {
                            string driveLetter = partitionName.Substring(0, 2).ToUpperInvariant();

                            if (excludedList.Contains(driveLetter))
                            {
                                partitionsToRemove.Add(partition);
                                objUtil.Write_Trace("RemoveExcludedPartitionsFromXml - Removing: " + partitionName);
                            }
                        }
                    }

                    // Removals are gathered first and done after the loop, because
                    // GetElementsByTagName returns a live list that would shift as nodes are
                    // removed.
                    foreach (XmlElement partition in partitionsToRemove)
                    {
                        disk.RemoveChild(partition);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in RemoveExcludedPartitionsFromXml: " + ex.Message);
            }
        }
        /// <summary>
        /// Applies the same partition filter as RemoveExcludedPartitionsFromXml1, then drops from
        /// the list any disk left without a drive-letter partition, even if it still holds others.
        /// For example, a disk with only System_MBR and an excluded D: is removed. A null
        /// excludedVolumes throws at Split and is traced, leaving the list unchanged.
        /// </summary>
        private void RemoveExcludedPartitionsFromXml(List<XmlElement> diskXmlelement, string excludedVolumes)
        {
            try
            {
                List<string> excludedList = excludedVolumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(d => d.TrimEnd('\\').ToUpperInvariant()).ToList();

                objUtil.Write_Trace("RemoveExcludedPartitionsFromXml - Excluded: " + string.Join(", ", excludedList));

                List<XmlElement> disksToRemove = new List<XmlElement>();

                foreach (XmlElement disk in diskXmlelement)
                {
                    List<XmlElement> partitionsToRemove = new List<XmlElement>();

                    foreach (XmlElement partition in disk.GetElementsByTagName("Partition"))
                    {
                        string partitionName = partition.GetAttribute("PartitionName");
                        if (!string.IsNullOrEmpty(partitionName) && partitionName.Length >= 3 && partitionName[1] == ':')
                        {
                            string driveLetter = partitionName.Substring(0, 2).ToUpperInvariant();

                            if (excludedList.Contains(driveLetter))
                            {
                                partitionsToRemove.Add(partition);
                                objUtil.Write_Trace("RemoveExcludedPartitionsFromXml - Removing partition: " + partitionName);
                            }
                        }
                    }

                    // Removal happens only after the scan, since the live element list would skip
                    // nodes if changed while being read.
                    foreach (XmlElement partition in partitionsToRemove)
                    {
                        disk.RemoveChild(partition);
                    }

                    // The test reuses the drive-root shape check, so the partitions left without a
                    // drive letter do not keep a disk in the list.
                    if (!disk.GetElementsByTagName("Partition").Cast<XmlElement>().Any(p =>
                    {
                        string pname = p.GetAttribute("PartitionName");
                        return !string.IsNullOrEmpty(pname) && pname.Length >= 3 && pname[1] == ':';
                    }))
                    {
                        disksToRemove.Add(disk);
                        objUtil.Write_Trace("RemoveExcludedPartitionsFromXml - Removing empty disk: Index=" + disk.GetAttribute("Index"));
                    }
                }

                // Disks are removed after the loop over the list, because a List cannot be changed
                // during foreach. This removes them from the list only.
                foreach (XmlElement disk in disksToRemove)
                {
                    diskXmlelement.Remove(disk);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in RemoveExcludedPartitionsFromXml: " + ex.Message);
            }
        }

    }
}
