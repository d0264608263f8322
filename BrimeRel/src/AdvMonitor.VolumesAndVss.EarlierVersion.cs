/*
 * Finds the disks and lettered volumes for an entire-machine backup, builds Disk and Partition XML
 * elements for a report and a '#'-joined volume string, and handles work before and after the
 * backup. getAllVolumes reads the OS version and splits disks into dynamic and basic. Basic disks
 * go first to the WMI partition reader and, when that returns nothing, to
 * get_AllVolumes_basicDisk_fallback. A BitLocked OS drive or a spanned dynamic disk aborts with a
 * code in spandisk. initializevss uses check_vssservice and StartService to get the VSS and swprv
 * services running, DeleteDBFile removes the zip, db and IDACL files after a backup, and the
 * exclusion helpers strip excluded drive letters from the volume string and from the disk XML
 * list.
 */
using IDComponent;

#region namespace

using ExchDBBkp;

using IDComponent.BackupRestore;

using System.Management;

using System;

using System.Collections.Generic;

using System.Collections;

using System.Linq;

using System.Text;

using BriveDorWindows;


using System.ServiceProcess;

using System.IO;

using System.Xml;

using System.Data;



using Microsoft.Win32;


using IDComponent.Utility;
using System.Reflection;
#endregion

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        /// <summary>
        /// Returns '#'-joined volume paths such as "#C:\#D:\\", adds Disk elements to
        /// diskXmlelement and sets version_os. It returns empty and sets spandisk to "2" when the
        /// OS drive is BitLocked, or to "1" when a dynamic disk is spanned; otherwise spandisk is
        /// left as the caller passed it. An exception is only traced, and the string built up to
        /// that point is returned.
        /// </summary>
        public string getAllVolumes(ref List<XmlElement> diskXmlelement, XmlDocument report, ref string fallbackvolumes, 
            ref string spandisk, ref double version_os)
        {
            string returnstring = string.Empty;
            string internal_path = string.Empty;
            try
            {
                // Set by the volume readers when the system drive is BitLocked, and checked after
                // every reader call so that the whole enumeration can be abandoned.
                bool isOsDriveLocked = false;
                objUtil.Write_Trace("entered getAllVolumes new");

                // A result of 0 triggers the registry fallback below.
                Double version = GetOsVersion(diskXmlelement, report);
                objUtil.Write_Trace("os version is " + version.ToString());

                #region read version from registry
                try
                {
                    // Builds major plus minor/10 from the registry: CurrentMajorVersionNumber 10
                    // with minor 0 gives 10.0, and 6 with minor 3 would give 6.3. If the major
                    // value is missing, version stays 0 and the enumeration below is skipped.
                    if (version == 0)
                    {
                        objUtil.Write_Trace("AvdMonitor.getAllVolumes: version = 0.0");

                        object regValue;
                        string strVersionMinor;

                        regValue = Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber");
                        if (regValue != null)
                            version = Convert.ToDouble(regValue.ToString());

                        regValue = Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber");
                        if (regValue != null)
                        {
                            strVersionMinor = regValue.ToString();
                            version += (Convert.ToDouble(strVersionMinor) / 10);
                        }

                        objUtil.Write_Trace("AvdMonitor.getAllVolumes: After reading registry. version = " + Convert.ToString(version));
                    }
                }
                catch (Exception exp)
                {
                    // A registry failure is only traced, and version keeps whatever was read
                    // before the failure.
                    objUtil.Write_Trace("Error in AvdMonitor.getAllVolumes: version = 0.0" + exp.ToString());
                }
                #endregion
                // Passed back to the caller in every branch, including the unsupported-version
                // case.
                version_os = version;
                // Only 6.1 and later are enumerated; older versions return an empty string with a
                // trace.
                if (version >= 6.1)
                {
                    List<string> allDisks = GetDiskInformation();
                    List<string> dynamicdisks = GetDynamicDisks(allDisks);


                    // With no dynamic disks, every disk in allDisks is treated as basic.
                    if (dynamicdisks.Count == 0)//basic disk
                    {
                        #region new winmanagement
                        // The WMI reader is tried first. Only an empty result falls back, and the
                        // fallback string then gets a trailing backslash: "#C:\#D:\" becomes
                        // "#C:\#D:\\". fallbackvolumes gets the same ending.
                        returnstring = getAllPartitions_wmi(allDisks, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                        if (string.IsNullOrEmpty(returnstring))
                        {
                            returnstring += get_AllVolumes_basicDisk_fallback(allDisks, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                            if (returnstring.Length > 0)
                                returnstring = returnstring + "\\";

                            if (fallbackvolumes.Length > 0)
                                fallbackvolumes = fallbackvolumes + "\\";
                        }
                        // Checked after the fallback because either reader can set the flag.
                        if (isOsDriveLocked)
                        {
                            spandisk = "2";
                            return string.Empty;
                        }
                        #endregion
                    }
                    else if (dynamicdisks.Count > 0)
                    {
                        objUtil.Write_Trace("entered dynamicDisk count :{0} " + dynamicdisks.Count.ToString());

                        // Dynamic disks are removed from allDisks so that the basic-disk readers
                        // below see only the remaining disks.
                        foreach (string disk in dynamicdisks)
                        {
                            allDisks.Remove(disk);
                        }

                        bool isSpanned = false;

                        // Both isSpanned and isOsDriveLocked are filled here and checked before
                        // any basic disk is read.
                        returnstring = get_AllVolumes_for_dynamicDisk(dynamicdisks, ref diskXmlelement, report, ref isSpanned, ref fallbackvolumes, ref isOsDriveLocked);

                        if (isOsDriveLocked)
                        {
                            //skip the backup
                            spandisk = "2";
                            return string.Empty;
                        }

                        // Tested after the lock check, so a locked OS drive wins with "2" over a
                        // spanned disk's "1".
                        if (isSpanned)
                        {
                            objUtil.Write_Trace("skipping the backUp  for spanned dynamic disk" + dynamicdisks.Count.ToString());
                            //skip the backup
                            spandisk = "1";
                            return string.Empty;
                        }
                        #region new dynamic volumes
                        objUtil.Write_Trace("dynamic volumes are " + returnstring);
                        // On mixed systems the basic volumes are appended after the dynamic ones:
                        // dynamic "#E:\" plus a fallback "#C:\\" gives "#E:\#C:\\".
                        if (allDisks.Count > 0)
                        {
                            #region new winmanagement
                            string temp = getAllPartitions_wmi(allDisks, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                            if (string.IsNullOrEmpty(temp))
                            {
                                temp = get_AllVolumes_basicDisk_fallback(allDisks, ref diskXmlelement, report, ref fallbackvolumes, ref isOsDriveLocked);

                                if (temp.Length > 0)
                                    temp = temp + "\\";

                                if (fallbackvolumes.Length > 0)
                                    fallbackvolumes = fallbackvolumes + "\\";
                            }

                            returnstring += temp;

                            // Checked after appending, so a BitLocked OS drive on a basic disk
                            // still discards the dynamic volumes found earlier.
                            if (isOsDriveLocked)
                            {
                                spandisk = "2";
                                return string.Empty;
                            }

                            objUtil.Write_Trace("dynamic volumes + basic volumes are " + returnstring);

                            #endregion
                        }
                        else
                        {
                            // With only dynamic disks, the same trailing backslash is added here
                            // as after the basic-disk fallback.
                            if (returnstring.Length > 0)
                                returnstring = returnstring + "\\";

                            if (fallbackvolumes.Length > 0)
                                fallbackvolumes = fallbackvolumes + "\\";
                        }
                        #endregion new dynamic volumes       
                    }


                }
                else
                    objUtil.Write_Trace("brivedor Entire Machine Backup is not supported for operating system version => " + version.ToString());
                objUtil.Write_Trace(" getAllVolumes successfully completed");

            }
            catch (Exception exp)
            {
                // Errors are only traced; the caller gets whatever returnstring held when the
                // exception occurred.
                objUtil.Write_Trace("error in getAllVolumes " + exp.ToString());
            }

            return returnstring;
        }
        /// <summary>
        /// Walks WMI associations from Win32_DiskDrive to Win32_DiskPartition to Win32_LogicalDisk
        /// for each disk whose index is in internaldisk. It adds one Disk element per disk and
        /// appends "#X:\" to both the return string and fallbackvolumes for each lettered volume
        /// that is not BitLocked. A BitLocked system drive sets isOsDriveLocked and returns empty;
        /// other errors are traced and the partial string is returned.
        /// </summary>
        public string get_AllVolumes_basicDisk_fallback(List<string> internaldisk, ref List<XmlElement> diskXmlelement, XmlDocument report, ref string fallbackvolumes, ref bool isOsDriveLocked)
        {
            string returnstring = string.Empty;

            try
            {
                // Looked up below by a single lower-case letter, such as "c" for C:\; a missing
                // key just leaves out the UsedSpace attribute.
                Dictionary<string, string> DrvUsedSpaceN = GetDrivesUsedSpace();
                List<string> bitLockedDrives = new List<string>();
                
                // Entries are matched in the form "X:\", with the trailing backslash.
                bitLockedDrives = getBitLockedDrives();
                List<string> allDisks = new List<string>();
                objUtil.Write_Trace("entered get_AllVolumes_basicDisk_fallback");

                // SystemDrive has the form "C:", the same form as a Win32_LogicalDisk Name, so a
                // plain equality test marks the boot volume.
                string systemdrive = Environment.GetEnvironmentVariable("SystemDrive");
                // Holds the disk indexes that already have a Disk element, so each element is
                // created once, on the disk's first partition.
                List<string> diskIndexList = new List<string>();


                #region new winmanagement

                ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                foreach (ManagementObject dm in searcher2.Get())
                {
                    objUtil.Write_Trace("first loop");
                    string partitionType = "RAW";

                    UInt32 diskIndex = (UInt32)dm.Properties["Index"].Value;

                    // The WMI Index is compared as a string against the caller's list, so unlisted
                    // disks are skipped entirely.
                    if (internaldisk.Contains(Convert.ToString(diskIndex)))
                    {
                        XmlElement diskxml = null;

                        Hashtable newPartition = new Hashtable();

                        // ListPartition can replace partitionType (which starts as "RAW") and
                        // fills newPartition, which is read below with 1-based partition numbers
                        // as string keys.
                        ListPartition(Convert.ToInt32(diskIndex), ref partitionType, ref newPartition);

                        // Doubled braces in String.Format produce literal braces, so the WQL
                        // ASSOCIATORS OF query wraps the drive's relative path in {} as the syntax
                        // requires.
                        ManagementObjectSearcher searcher3 = new ManagementObjectSearcher(String.Format("associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition", dm.Path.RelativePath));

                        foreach (ManagementObject volume in searcher3.Get())
                        {
                            objUtil.Write_Trace("second loop");
                            UInt32 diskIndex2 = (UInt32)volume.Properties["DiskIndex"].Value;
                            UInt32 PartitonIndex = (UInt32)volume.Properties["Index"].Value;
                            // Win32_DiskPartition Index is zero-based; adding 1 matches
                            // newPartition's keys, so Index 0 looks up "1".
                            PartitonIndex = PartitonIndex + 1;
                            bool CIsSys = (bool)volume.Properties["Bootable"].Value;
                            bool CIsBoot = (bool)volume.Properties["BootPartition"].Value;

                            String IsSystem = "";
                            String PartitionName = "System";
                            String IsBoot = "false";
                            String firmwatetype = (string)volume.Properties["Type"].Value;

                            // A partition counts as system only when WMI reports it as both
                            // Bootable and BootPartition.
                            if (CIsSys && CIsBoot != false)
                                IsSystem = "true";
                            else
                                IsSystem = "false";
                            // An MBR system partition is named "System_MBR", any other MBR
                            // partition takes the WMI Type text, and every other layout takes the
                            // name ListPartition stored. The Hashtable indexer gives null when no
                            // key matches.
                            if (CIsSys && CIsBoot != false && partitionType == "MBR")
                                PartitionName = "System_MBR";
                            else if (partitionType == "MBR")
                                PartitionName = firmwatetype;
                            else
                                PartitionName = (string)newPartition[PartitonIndex.ToString()];


                            UInt64 partitionSize = (UInt64)volume.Properties["Size"].Value;




                            if (!diskIndexList.Contains(diskIndex2.ToString()))
                            {
                                diskxml = report.CreateElement("Disk");
                                diskxml.SetAttribute("DiskType", "Basic");
                                diskxml.SetAttribute("Index", diskIndex2.ToString());
                                diskxml.SetAttribute("PartitionType", partitionType);

                                DiskInfo diskInfo;
                                this.InternalDiskInfo.TryGetValue(diskIndex2.ToString(), out diskInfo);


                                // Size and sector size come from InternalDiskInfo only when the
                                // index is found there; otherwise the Disk element gets no size
                                // attributes, and BootFromdisk is set only when a system-drive
                                // letter is seen.
                                if (diskInfo != null)
                                {
                                    diskxml.SetAttribute("BootFromdisk", "false");
                                    diskxml.SetAttribute("Size", diskInfo.size);
                                    diskxml.SetAttribute("physicalSectorSize", diskInfo.physicalSectorSize);
                                }

                                diskIndexList.Add(diskIndex2.ToString());
                            }

                            // Used only for a partition with no drive letter. PartitionNumber is
                            // the next position in the disk, so it is 3 when two partitions come
                            // before it.
                            XmlElement Partitionxml = report.CreateElement("Partition");
                            int pcount = diskxml.ChildNodes.Count + 1;
                            Partitionxml.SetAttribute("PartitionNumber", pcount.ToString());
                            Partitionxml.SetAttribute("Size", partitionSize.ToString());
                            Partitionxml.SetAttribute("IsSystem", IsSystem);
                            Partitionxml.SetAttribute("IsBoot", IsBoot);
                            Partitionxml.SetAttribute("PartitionType", partitionType);
                            Partitionxml.SetAttribute("PartitionName", PartitionName);


                            ManagementObjectSearcher searcher4 = new ManagementObjectSearcher(String.Format("associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition", volume.Path.RelativePath));
                            // Counted before the loop so that the letterless case can be told
                            // apart. If a partition has letters and all of them are BitLocked,
                            // neither element is appended for it.
                            int logicalDriveCount = searcher4.Get().Count;
                            foreach (ManagementObject logical in searcher4.Get())
                            {
                                objUtil.Write_Trace("third loop");
                                string driveletter = Convert.ToString(logical.Properties["Name"].Value);
                                // A logical disk Name is "X:", so a backslash is added before
                                // checking the BitLocked list.
                                if (!bitLockedDrives.Contains(driveletter + "\\"))
                                {
                                    #region new partition with driveletter

                                    PartitionName = driveletter;
                                    IsBoot = "false";

                                    // The volume on the system drive is marked IsBoot, and its
                                    // disk gets BootFromdisk="true".
                                    if (driveletter == systemdrive)
                                    {
                                        IsBoot = "true";
                                        diskxml.SetAttribute("BootFromdisk", "true");
                                    }

                                    string partitionfilesystem = Convert.ToString(logical.Properties["FileSystem"].Value);
                                    UInt64 partitionsize = Convert.ToUInt64(logical.Properties["Size"].Value);


                                    XmlElement partitionxmlnew = report.CreateElement("Partition");

                                    // Numbered after every element already in the disk, counting
                                    // both lettered and letterless partitions.
                                    int j = diskxml.ChildNodes.Count + 1;
                                    partitionxmlnew.SetAttribute("PartitionNumber", j.ToString());
                                    partitionxmlnew.SetAttribute("Size", partitionsize.ToString());
                                    partitionxmlnew.SetAttribute("IsSystem", IsSystem);

                                    // The first lettered volume takes the partition's IsSystem
                                    // flag; any further letter on the same partition is written as
                                    // not system.
                                    if (IsSystem.ToLower() == "true")
                                        IsSystem = "false";
                                    PartitionName = PartitionName + "\\";
                                    partitionxmlnew.SetAttribute("IsBoot", IsBoot);
                                    partitionxmlnew.SetAttribute("PartitionType", partitionType);
                                    partitionxmlnew.SetAttribute("PartitionName", PartitionName);
                                    partitionxmlnew.SetAttribute("FileSystem", partitionfilesystem);
                                    string usedSpace;
                                    // The lower-cased first letter is the key, so "C:\" is looked
                                    // up as "c".
                                    DrvUsedSpaceN.TryGetValue(PartitionName.ToLower().Substring(0, 1), out usedSpace);
                                    if (usedSpace != null)
                                        partitionxmlnew.SetAttribute("UsedSpace", usedSpace);

                                    // Each volume adds "#X:\", so C then D gives "#C:\#D:\".
                                    // fallbackvolumes is never cleared here, so it keeps growing
                                    // across calls.
                                    returnstring = returnstring + "#" + PartitionName;
                                    fallbackvolumes = fallbackvolumes + "#" + PartitionName;    //fall back volumes

                                    diskxml.AppendChild(partitionxmlnew);
                                    #endregion
                                }
                                else
                                {
                                    objUtil.Write_Trace(driveletter + "is a bit locked drive , skipping the backup for this drive");
                                    // BitLocked letters are appended one per line, as "X:\" in
                                    // UTF-16, to BitlockedVolumes.txt next to the entry assembly;
                                    // FileMode.Append creates the file when it is missing.
                                    using (FileStream s = File.Open(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\BitlockedVolumes.txt", FileMode.Append, FileAccess.Write, FileShare.Read))
                                    {
                                        using (StreamWriter writer = new StreamWriter(s, Encoding.Unicode))
                                        {
                                            writer.WriteLine(driveletter + @"\");
                                        }
                                    }
                                    // A BitLocked system drive stops the whole scan. Disk elements
                                    // already added for earlier disks stay in diskXmlelement.
                                    if (driveletter == systemdrive)
                                    {
                                        objUtil.Write_Trace("Os drive is a bit locked, skipping the backup ");
                                        isOsDriveLocked = true;
                                        return string.Empty;
                                    }
                                }
                            }
                            if (logicalDriveCount == 0)
                            {
                                #region new partition without driveletter

                                diskxml.AppendChild(Partitionxml);
                                #endregion
                            }
                        }
                        // Added after all of the disk's partitions have been appended.
                        diskXmlelement.Add(diskxml);
                    }
                }

                objUtil.Write_Trace("get_AllVolumes_for_BasicDisk fallback completed successfully::" + returnstring);
                #endregion
            }
            catch (Exception exp)
            {
                objUtil.Write_Trace("error in get_AllVolumes_for_BasicDisk " + exp.ToString());
            }

            return returnstring;
        }

        /// <summary>
        /// Maps the service's current status to a word that initializevss compares: "Running",
        /// "Stopped", "Paused", "Stopping", "Starting", or "Status Changing" for the pause and
        /// continue pending states. Returns "" when reading the status throws, for example for a
        /// service name that does not exist.
        /// </summary>
        public string check_vssservice(string SERVICENAME)
        {
            // Declare service controller object.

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
            catch (Exception exp)
            {
                objUtil.Write_Trace("error in AdvMonitor.check_vssservice() " + exp.ToString());
            }
            return "";
        }

        // This method starts the given service and waits for it to reach
        // the running status for number of milliseconds passed (timeoutMilliseconds).
        public void StartService(string serviceName, int timeoutMilliseconds)
        {
            // Start throws if the service is already running or cannot start, and WaitForStatus
            // throws when Running is not reached within the timeout. Both are only traced, so
            // callers must read the status again afterwards.
            ServiceController service = new ServiceController(serviceName);
            try
            {
                objUtil.Write_Trace("entered AdvMonitor.StartService(), service name is  " + serviceName);
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                objUtil.Write_Trace(" AdvMonitor.StartService() completed");
            }
            catch (Exception exp)
            {
                objUtil.Write_Trace("error in AdvMonitor.StartService() " + exp.ToString());
            }
        }

        /// <summary>
        /// Returns true only when VSS and swprv both end up Running; a Stopped service is started
        /// with a 10-second wait. Any other status, such as "Starting" or "", gives false without
        /// any start attempt.
        /// </summary>
        public bool initializevss()
        {
            bool returnvalue = false;
            try
            {
                objUtil.Write_Trace("Entered AdvMonitor.initializevss()");
                string status;
                status = check_vssservice("VSS");
                objUtil.Write_Trace("status of vss service is " + status);
                if (status == "Stopped")
                {

                    objUtil.Write_Trace("restarting vss service ");
                    StartService("VSS", 10000);
                    // Read again because StartService swallows failures and timeouts.
                    status = check_vssservice("VSS");
                    objUtil.Write_Trace("status of vss service after restart is " + status);
                    if (status == "Running")
                    {
                        #region check writer service
                        status = check_vssservice("swprv");
                        objUtil.Write_Trace("status of swprv service is " + status);
                        if (status == "Stopped")
                        {
                            objUtil.Write_Trace("restarting swprv service ");
                            StartService("swprv", 10000);
                            // After swprv is started, VSS is read again before swprv is checked,
                            // and swprv gets one more start if it is still Stopped.
                            status = check_vssservice("VSS");
                            if (status == "Running")
                            {
                                status = check_vssservice("swprv");
                                objUtil.Write_Trace("status of swprv service after restart is " + status);
                                if (status == "Stopped")
                                {
                                    StartService("swprv", 10000);
                                    status = check_vssservice("swprv");
                                    objUtil.Write_Trace("status of swprv service after restart is " + status);
                                    if (status == "Running")
                                    {
                                        returnvalue = true;
                                    }
                                }
                                else if (status == "Running")
                                {
                                    returnvalue = true;
                                }
                            }
                        }
                        else if (status == "Running")
                        {
                            returnvalue = true;
                        }

                        #endregion
                    }
                }
                else if (status == "Running")
                {
                    #region check writer service
                    // With VSS already running, only swprv is checked, with a single start
                    // attempt.
                    status = check_vssservice("swprv");
                    objUtil.Write_Trace("status of swprv service is " + status);
                    if (status == "Stopped")
                    {
                        StartService("swprv", 10000);
                        status = check_vssservice("swprv");
                        objUtil.Write_Trace("status of swprv service after restart is " + status);
                        if (status == "Running")
                        {
                            returnvalue = true;
                        }
                    }
                    else if (status == "Running")
                    {
                        returnvalue = true;
                    }

                    #endregion
                }

                objUtil.Write_Trace("AdvMonitor.initializevss() completed");
            }
            catch (Exception exp)
            {
                objUtil.Write_Trace("error in AdvMonitor.initializevss() " + exp.ToString());
            }
            return returnvalue;
        }


        //Delete zip and db file after backing up the db
        public void DeleteDBFile(string zipPath, string dbPath, string sIDACLUploadFolder)
        {
	    // Delete Windows IDACL files here
            if (Directory.Exists(sIDACLUploadFolder))
            {
                // The IDACL folder is force-deleted and, only if it is then gone, recreated empty
                // and passed to Compress_Directory; any exception in this step is swallowed
                // without a trace.
                try
                {
                    objUtil.Write_SystemBkpRestrTrace("AdvMonitor:Full backup:Deleting IDACL folder:" + sIDACLUploadFolder, Util.Operation.SystemBkpDBDelete);
                    Util.ForceDeleteDirectory(sIDACLUploadFolder);

                    if (Directory.Exists(sIDACLUploadFolder) == false)
                    {
                        Directory.CreateDirectory(sIDACLUploadFolder);
                        EntireMachineBackupProcessManager systemBackupRestoreProcessManagerObj = new EntireMachineBackupProcessManager();
                        systemBackupRestoreProcessManagerObj.Compress_Directory(sIDACLUploadFolder);
                    }
                }
                catch { }
            }

            // File.Delete is followed by Util.DeleteFileEx even when the first delete succeeded; a
            // file that still exists afterwards is only traced, never raised.
            if (File.Exists(zipPath))
            {
                objUtil.Write_SystemBkpRestrTrace("AdvMonitor:Full backup:Deleting db:" + zipPath, Util.Operation.SystemBkpDBDelete);
                try
                {
                    File.Delete(zipPath);
                }
                catch (Exception e)
                {
                    objUtil.Write_SystemBkpRestrTrace("DeleteDBFile:Exception " + e.Message, Util.Operation.SystemBkpDBDelete);
                }

                
                Util.DeleteFileEx(zipPath);
                if (File.Exists(zipPath))
                {
                    objUtil.Write_SystemBkpRestrTrace("AdvMonitor:db still exists after DeleteFileEx" + zipPath, Util.Operation.SystemBkpDBDelete);
                }
            }

            // Same two-step removal as the zip file, applied to the database file.
            if (File.Exists(dbPath))
            {
                objUtil.Write_SystemBkpRestrTrace("AdvMonitor:Full backup:Deleting db:" + dbPath, Util.Operation.SystemBkpDBDelete);
                try
                {
                    File.Delete(dbPath);
                }
                catch (Exception e)
                {
                    objUtil.Write_SystemBkpRestrTrace("DeleteDBFile:Exception " + e.Message, Util.Operation.SystemBkpDBDelete);
                }

                
                Util.DeleteFileEx(dbPath);
                if (File.Exists(dbPath))
                {
                    objUtil.Write_SystemBkpRestrTrace("AdvMonitor:db still exists after DeleteFileEx" + dbPath, Util.Operation.SystemBkpDBDelete);
                }
            }
            
        }

        #region Exclusion Implementation Methods

        /// <summary>
        /// Remove excluded volumes from the result string
        /// </summary>
        
        private string RemoveExcludedVolumes(string volumes, string excludedVolumes)
        {
            // Both inputs are '#'-separated. Excluded entries have backslashes trimmed and are
            // upper-cased, and volumes are matched on their first two characters. For example,
            // volumes "#C:\#D:\\" with excluded "#d:\" give ["D:"] and the result "#C:\". Any
            // exception, such as a volume entry shorter than two characters, returns volumes
            // unchanged.
            try
            {
                // If either side is null or empty, volumes is returned untouched.
                if (string.IsNullOrEmpty(volumes) || string.IsNullOrEmpty(excludedVolumes))
                    return volumes;

                var excludedList = excludedVolumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(d => d.TrimEnd('\\').ToUpperInvariant()).ToList();

                objUtil.Write_Trace($"AdvMonitor.RemoveExcludedVolumes() - Excluded drives: {string.Join(", ", excludedList)}");

                // Remove volumes that start with excluded drive letters
                var resultList = volumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                    .Where(v => !excludedList.Contains(v.Substring(0, 2).ToUpperInvariant())).ToList();

                // The result always starts with "#" and is just "#" when every volume is excluded;
                // the entries that are kept keep their own trailing backslashes.
                string result = "#" + string.Join("#", resultList);

                objUtil.Write_Trace($"AdvMonitor.RemoveExcludedVolumes() - Result: {result}");

                return result;
            }
            catch (Exception exp)
            {
                objUtil.Write_Trace("Error in RemoveExcludedVolumes: " + exp.Message);
                return volumes;
            }
        }

        /// <summary>
        /// Remove excluded partition XmlElements from the diskXmlelement list
        /// </summary>
        private void RemoveExcludedPartitionsFromXml1(List<XmlElement> diskXmlelement, string excludedVolumes)
        {
            // Removes, inside each Disk element, every Partition whose name starts with an
            // excluded drive letter; emptied Disk elements stay in the list. Only names of the
            // form "X:..." with at least three characters are tested, so names such as
            // "System_MBR" are never removed.
            try
            {
                List<string> excludedList = excludedVolumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(d => d.TrimEnd('\\').ToUpperInvariant()).ToList();

                objUtil.Write_Trace($"RemoveExcludedPartitionsFromXml - Excluded: {string.Join(", ", excludedList)}");

                foreach (XmlElement disk in diskXmlelement)
                {
                    // Matches are collected first because the XmlNodeList from
                    // GetElementsByTagName is live and would shift if children were removed during
                    // the loop.
                    List<XmlElement> excludedPartitions = new List<XmlElement>();

                    foreach (XmlElement partition in disk.GetElementsByTagName("Partition"))
                    {
                        string partitionName = partition.GetAttribute("PartitionName");
                        if (!string.IsNullOrEmpty(partitionName) && partitionName.Length >= 3 && partitionName[1] == ':')
                        {
                            string drive = partitionName.Substring(0, 2).ToUpperInvariant();
                            if (excludedList.Contains(drive))
                            {
                                excludedPartitions.Add(partition);
                                objUtil.Write_Trace($"RemoveExcludedPartitionsFromXml - Removing: {partitionName}");
                            }
                        }
                    }

                    foreach (var ep in excludedPartitions)
                    {
                        disk.RemoveChild(ep);
                    }
                }
            }
            catch (Exception exp)
            {
                objUtil.Write_Trace("Error in RemoveExcludedPartitionsFromXml: " + exp.Message);
            }
        }
        
        /// <summary>
        /// Removes partitions the same way as RemoveExcludedPartitionsFromXml1, then drops from the
        /// list every Disk element left without a lettered partition, including disks that only
        /// ever held letterless partitions. A null excludedVolumes throws inside the try and is
        /// only traced, leaving the list as it was.
        /// </summary>
        private void RemoveExcludedPartitionsFromXml(List<XmlElement> diskXmlelement, string excludedVolumes)
        {
            try
            {
                List<string> excludedList = excludedVolumes.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(d => d.TrimEnd('\\').ToUpperInvariant()).ToList();
                objUtil.Write_Trace($"RemoveExcludedPartitionsFromXml - Excluded: {string.Join(", ", excludedList)}");

                // Disks are collected and removed after the loop, because changing a List<T>
                // during foreach throws.
                List<XmlElement> diskToRemove = new List<XmlElement>();

                foreach (XmlElement disk in diskXmlelement)
                {
                    List<XmlElement> excludedPartitions = new List<XmlElement>();

                    foreach (XmlElement partition in disk.GetElementsByTagName("Partition"))
                    {
                        string partitionName = partition.GetAttribute("PartitionName");
                        if (!string.IsNullOrEmpty(partitionName) && partitionName.Length >= 3 && partitionName[1] == ':')
                        {
                            string driveLetter = partitionName.Substring(0, 2).ToUpperInvariant();
                            if (excludedList.Contains(driveLetter))
                            {
                                excludedPartitions.Add(partition);
                                objUtil.Write_Trace($"RemoveExcludedPartitionsFromXml - Removing partition: {partitionName}");
                            }
                        }
                    }

                    foreach (var ep in excludedPartitions)
                    {
                        disk.RemoveChild(ep);
                    }

                    // Check if disk still has any valid (non-excluded) partitions
                    bool hasRemainingPartitions = disk.GetElementsByTagName("Partition").Cast<XmlElement>()
                        .Any(p =>
                        {
                            string name = p.GetAttribute("PartitionName");
                            return !string.IsNullOrEmpty(name) && name.Length >= 3 && name[1] == ':';
                        });

                    if (!hasRemainingPartitions)
                    {
                        diskToRemove.Add(disk);
                        objUtil.Write_Trace($"RemoveExcludedPartitionsFromXml - Removing empty disk: Index={disk.GetAttribute("Index")}");
                    }
                }

                // Cleanup: remove empty disk nodes
                foreach (var disk in diskToRemove)
                {
                    diskXmlelement.Remove(disk);
                }
            }
            catch (Exception exp)
            {
                objUtil.Write_Trace("Error in RemoveExcludedPartitionsFromXml: " + exp.Message);
            }
        }
        #endregion Exclusion Methods

    }
}
