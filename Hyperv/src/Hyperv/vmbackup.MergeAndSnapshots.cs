/*
 * Merges 512 MiB split chunk files back into VHD or VHDX images, and drives Hyper-V through WMI
 * and PowerShell to find snapshots, turn them into reference points and read resilient change
 * tracking identifiers and disk settings. It also decides between full and incremental backup from
 * an INI state file, and it reads and writes that file through readini and writeini, which open
 * and flush the file on each call. It deletes backup folders with retries and runs external tools
 * while polling for cancellation and writing progress percentages to files under the IBCOMMON
 * folder. Shared state lives outside these methods, in HyperVSplit.Instance flags, rollbackManager
 * and those progress files. Most methods catch exceptions, write a trace and return a default
 * value, but executeprocess, DeleteBackupsetfolder on its last attempt and
 * GetLastVirtualSystemSnapshot pass exceptions on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Management;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Linq;
using System.Xml;
using DiscUtils.Streams;
using DiscUtils.Vhd;
using DiscUtils.Vhdx;
using System.Management.Automation;
using System.Security.AccessControl;

using HypervBackup;


namespace Hyperv
{
    public partial class vmbackup
    {
        /// <summary>
        /// Copies one split file into its place inside a virtual disk. The chunk index is the
        /// digits after the last underscore of the source file name, and the destination is opened
        /// as VHD or VHDX by its extension. The copy starts at chunk times 512 MiB and is capped at
        /// the disk end, moving readChunkSize bytes per step. Returns false on a bad name, an
        /// unsupported extension, an abort or any exception, and true after the loop ends.
        /// ErrorMessage is set on every failure except an abort.
        /// </summary>
        public static bool MergeSplitFileIntoMasterHyperv(string sourceFilePath, string destinationFilePath, long readChunkSize
                                                         , int _abortCheckFreq, int _coolDownCPUTimeSlices, 
                                                         ref bool isAborted, ref string ErrorMessage)
        {
            // These are declared outside the try so the catch block can report them in
            // ErrorMessage and the trace.
            long diskCapacity = 0;
            long minBytestoRead = 0;

            try
            {
                writetrace("[MergeSplitFileIntoMasterHyperv] : Entered MergeSplitFileIntoMasterHyperv ");
                string sourceFileName = Path.GetFileName(sourceFilePath);
                // The search uses the last underscore, so other underscores in the name are
                // allowed, for example "vm_disk_7" yields the text "7".
                int separatorIndex = sourceFileName.LastIndexOf('_');
                if (separatorIndex == -1)
                {
                    ErrorMessage = "Invalid split file format - missing chunk number";
                    throw new InvalidOperationException("[MergeSplitFileIntoMasterHyperv] : Invalid split file format - missing chunk number");
                }

                // The parsed text includes any extension, so "disk_3" gives 3 but "disk_3.bin"
                // fails to parse and becomes the -1 marker. A literal suffix of "-1" is treated
                // the same way as a missing number.
                long chunkNumber = long.TryParse(sourceFileName.Substring(separatorIndex + 1), out long parsed) ? parsed : -1;

                if (chunkNumber == -1)
                {
                    ErrorMessage = "Invalid split file format - chunk number not found";
                    throw new InvalidOperationException("[MergeSplitFileIntoMasterHyperv] : Invalid split file format - chunk number not found");
                }

                // The extension is lowercased so ".VHDX" and ".vhdx" choose the same disk type.
                string extension = Path.GetExtension(destinationFilePath).ToLowerInvariant();
                DiscUtils.VirtualDisk disk = null;
                if (extension == ".vhd" || extension == ".avhd")
                {
                    disk = new DiscUtils.Vhd.Disk(destinationFilePath, FileAccess.ReadWrite);

                }
                else if (extension == ".vhdx" || extension == ".avhdx")
                {
                    disk = new DiscUtils.Vhdx.Disk(destinationFilePath, FileAccess.ReadWrite);
                }
                else
                {
                    // An unsupported extension returns at once without throwing, before any disk
                    // object exists.
                    ErrorMessage = $"[MergeSplitFileIntoHyperVDisk] Extension {extension} not supported for file: {destinationFilePath}";
                    writetrace($"[MergeSplitFileIntoMasterHyperv] Extension {extension} not supported for file: {destinationFilePath}");
                    return false;
                }

                // A failed Capacity read is not fatal. diskCapacity stays 0, and the copy then
                // uses the full split size.
                try
                {
                    diskCapacity = disk.Capacity;
                }
                catch (Exception e)
                {
                    ErrorMessage = "[MergeSplitFileIntoHyperVDisk] Unable to determine Capacity of the Virtual Disk. Continuing Assuming it's multiple of split size";
                    writetrace($"[MergeSplitFileIntoHyperVDisk] Unable to determine Capacity {diskCapacity} of the Virtual Disk. Continuing Assuming it's multiple of split size: {e.Message}");
                }

                // Both the disk and its content stream are disposed when this block exits,
                // including the early return on abort.
                using (disk)
                using (SparseStream destinationStream = disk.Content)
                {
                    // Each split file covers 0x20000000 bytes (512 MiB) of the disk, so chunk N
                    // starts at N * 512 MiB. For example, chunk 3 writes from offset 1,610,612,736.
                    const long BYTES_PER_SPLIT = 0x20000000L; //512 * 1024 * 1024 L
                    long offset = chunkNumber * BYTES_PER_SPLIT;

                    // The seek must run before the first write, or the chunk would land at offset
                    // 0.
                    destinationStream.Seek(offset, SeekOrigin.Begin);

                    // One buffer of readChunkSize bytes is reused for every read. The count passed
                    // to Read is cast to int, so each read size must fit in an int.
                    byte[] buffer = new byte[readChunkSize];

                    int bytesRead;
                    int chunkcounter = 0;
                    // This caps the copy at the disk's end so the last chunk does not write past
                    // capacity. For example, a 1,800 MiB disk with chunk 3 at 1,536 MiB gives
                    // min(512, 264) MiB. If Capacity could not be read, diskCapacity stays 0 and
                    // the full split size is used.
                    minBytestoRead = diskCapacity > 0 ? Math.Min(BYTES_PER_SPLIT, diskCapacity - offset) : BYTES_PER_SPLIT;
                    writetrace($"[MergeSplitFileIntoHyperVDisk] : Merging Split File: {sourceFilePath} into Virtual Disk: {destinationFilePath} at Offset: {offset}, Bytes to Merge: {minBytestoRead}");
                    // totalRemainingBytes counts down so the last read asks only for what is left
                    // of this chunk.
                    long totalRemainingBytes = minBytestoRead;
                    // FileShare.ReadWrite lets the split file be opened even while another handle
                    // has it open for writing.
                    using (Stream sourceStream = File.Open(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (BinaryReader sourceReader = new BinaryReader(sourceStream))
                    {

                        // The loop ends when Read returns 0, either at the end of the source or
                        // when the requested count drops to 0. For example, with 64 MiB reads and
                        // 264 MiB to merge, the reads are 64, 64, 64, 64 and 8 MiB, then a request
                        // of 0 ends the loop. A source shorter than the cap stops early and still
                        // returns true. A negative cap, from a chunk past the disk end, makes Read
                        // throw, which is caught and returns false.
                        while ((bytesRead = sourceReader.Read(buffer, 0, (int)Math.Min(readChunkSize, totalRemainingBytes))) > 0)
                        {
                            // The abort flag and the pause are handled once every _abortCheckFreq
                            // writes. With a value of 10, the check runs before the 11th, 21st and
                            // later writes, because the counter is reset to 0 here and counts back
                            // up. The value is a modulus, so it must be nonzero. A zero makes the
                            // first check throw, which returns false.
                            if (chunkcounter > 0 && chunkcounter % _abortCheckFreq == 0)
                            {
                                if (isAborted)
                                {
                                    writetrace($"[MergeSplitFileIntoMasterHyperv] : Stopping MergeProcess as Operation Aborted for SourceFile: {sourceFilePath}, destinationFile: {destinationFilePath}");
                                    // An abort returns false with ErrorMessage unchanged. Data
                                    // already written to the disk stays there.
                                    return false;
                                }

                                // The sleep length is in milliseconds, as Thread.Sleep takes it,
                                // and it runs on every check that is not aborted.
                                Thread.Sleep(_coolDownCPUTimeSlices);
                                chunkcounter = 0;
                            }

                            destinationStream.Write(buffer, 0, bytesRead);
                            totalRemainingBytes -= bytesRead;
                            chunkcounter++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad split name, a disk that cannot be opened or a read
                // error, ends up here and returns false.
                ErrorMessage = $"Exception in [MergeSplitFileIntoHyperVDisk] : {ex.Message}, Calculated Disk Capacity:{diskCapacity}, MinBytestoRead:{minBytestoRead}";
                writetrace($"[MergeSplitFileIntoMasterHyperv] : Exception in MergeSplitFileIntoMasterHyperv : {ex.Message}, Calculated Disk Capacity:{diskCapacity}, MinBytestoRead:{minBytestoRead}");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Asks WMI for the Msvm_MostCurrentSnapshotInBranch association, with the VM as Dependent
        /// and the snapshot setting data as Antecedent. It traces each result's path and
        /// ElementName and returns the last one enumerated, or null when there is none. Exceptions
        /// are thrown again to the caller.
        /// </summary>
        static ManagementObject GetLastVirtualSystemSnapshot(ManagementObject vm)
        {
            try
            {
                // Retrieve VM Snapshot Settings Data Related to the Virtual Machine
                // https://msdn.microsoft.com/en-us/library/hh850176(VS.85).aspx
                var snapshots = vm.GetRelated(
                    "Msvm_VirtualSystemSettingData",
                    "Msvm_MostCurrentSnapshotInBranch",
                    null,
                    null,
                    "Dependent",
                    "Antecedent",
                    false,
                    null
                    );
                ManagementObject lastsnap1 = null;
                foreach (ManagementObject snap in snapshots)
                {
                    writetrace(snap.Path.Path);
                    writetrace(snap["ElementName"].ToString());
                    lastsnap1 = snap;
                }
                return lastsnap1;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Sets full_inc to "FULLBACKUP" or "INCBACKUP" from the INI state under section key, the
        /// disk size lines under section vm_id, the Allvhds list and the files under backuppath.
        /// Any failed check returns full at once. m_inc gets the stored Backupcount, or "1" when a
        /// new full cycle starts, when the INI is missing or when an exception occurs. An early
        /// full return keeps the stored count in m_inc rather than "1".
        /// </summary>
        public void getFull_IncStatus(string vmname, string vm_id, string inipath, string key, ref string full_inc, ref string m_inc, Hashtable diskcollection, string backuppath, ref string changeid)
        {
            m_inc = "";
            try
            {
                if (File.Exists(inipath) == true)
                {
                    INIFile ini = new INIFile(inipath);
                    m_inc = ini.GetValue(key, "Backupcount", "");
                    // The status check ignores case, and a missing status reads as empty, which
                    // also forces a full backup.
                    if (ini.GetValue(key, "status", "").ToLower() != "success")
                    {
                        full_inc = "FULLBACKUP";
                        return;
                    }
                    int ic = 0;
                    if (!string.IsNullOrEmpty(m_inc))
                    {
                        // A Backupcount that is not numeric throws here, and the catch turns that
                        // into a full backup with m_inc "1".
                        ic = Convert.ToInt32(m_inc);
                    }
                    foreach (DictionaryEntry dicitem in diskcollection)
                    {
                        string disksize = dicitem.Value.ToString();
                        string diskpath = dicitem.Key.ToString();
                        // The INI key is the disk path with each backslash replaced by a space,
                        // for example "D:\VMs\a.vhdx" becomes "D: VMs a.vhdx". The stored size is
                        // compared as text ignoring case, so a disk missing from the INI reads as
                        // empty and differs from any nonempty size.
                        diskpath = diskpath.Replace(@"\", @" ");
                        if (readini(inipath, vm_id, diskpath, "").ToLower().ToString() != disksize.ToLower().ToString())
                        {
                            full_inc = "FULLBACKUP";
                            return;
                        }
                    }
                    bool flag = true;
                    // readini returns empty when the file or key is absent, and this empty list is
                    // handled by the else branch below.
                    string l_file = readini(inipath, "Allvhds", "list", "");
                    if (l_file.Length > 0)
                    {
                        // ch_6 is passed to Regex.Split as a pattern, and the empty pieces it
                        // leaves are skipped below.
                        string[] strsplit = System.Text.RegularExpressions.Regex.Split(l_file, ch_6.ToString());
                        if (strsplit.Length != 0)
                        {
                            for (int i = 0; i < strsplit.Length; i++)
                            {
                                if (strsplit[i] != "")
                                {
                                    // Each listed name is joined to backuppath with a backslash.
                                    // The first one missing stops the scan and forces a full
                                    // backup.
                                    if (!File.Exists(backuppath + "\\" + strsplit[i]))
                                    {
                                        flag = false;
                                        writetrace("Disk doesn't exist on selected path, going for full in full in Full_IncStatus");
                                        full_inc = "FULLBACKUP";
                                        break;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        full_inc = "FULLBACKUP";
                        writetrace("Can't read path,Path length is 0,going for full in full in Full_IncStatus");
                        return;
                    }
                    if (flag == false)
                    {
                        full_inc = "FULLBACKUP";
                        writetrace("Path not found,going for full in full in Full_IncStatus");
                        return;
                    }
                    // A count of 15 or more, or 0 from an empty value, starts a new full cycle and
                    // resets m_inc to "1". For example, "15" gives full and "3" gives incremental.
                    // On the incremental path m_inc keeps the stored value unchanged.
                    if (ic >= 15 || ic == 0)
                    {
                        writetrace("Full Backup option selected");
                        full_inc = "FULLBACKUP";
                        m_inc = "1";
                    }
                    else
                    {
                        writetrace("Incremental Backup option selected");
                        full_inc = "INCBACKUP";
                        // The incremental choice is dropped back to full when
                        // check_for_virtualmachine(backuppath) returns false.
                        if (check_for_virtualmachine(backuppath) == false)
                            full_inc = "FULLBACKUP";
                    }
                }
                else
                {
                    // With no INI file there is no earlier state, so a full backup starts as count
                    // 1.
                    writetrace("Ini file not found");
                    full_inc = "FULLBACKUP";
                    m_inc = "1";
                    writetrace("Full Backup option selected");
                }
            }
            catch (Exception ex)
            {
                writetrace("error in getFull_IncStatus +::" + ex.ToString());
                full_inc = "FULLBACKUP";
                m_inc = "1";
            }
        }

        /// <summary>
        /// Opens the INI, sets one value and flushes it to disk at once. Errors are only traced, so
        /// a caller cannot tell that a write failed.
        /// </summary>
        public static void writeini(string inipath, string section, string key, string value)
        {
            try
            {
                INIFile ini = new INIFile(inipath);
                ini.SetValue(section, key, value);
                ini.Flush();
            }
            catch (Exception ex)
            {
                writetrace("Error in writeini: " + ex.ToString());
            }
        }

        /// <summary>
        /// Calls DestroyReferencePoint on the reference point service in root\virtualization\v2. A
        /// return of 0 means the call completed and gives true. A return of 4096 means an
        /// asynchronous job was started, and the result then depends on
        /// WmiUtilities.ValidateOutput. Any other code or exception gives false.
        /// </summary>
        public static bool destroy_referencepoint(ManagementObject referencepoint)
        {
            try
            {
                ManagementScope scope = new ManagementScope(@"root\virtualization\v2");
                ManagementObject Service = WmiUtilities.GetVirtualSystemReferencePointService(scope);
                ManagementBaseObject inParams = Service.GetMethodParameters("DestroyReferencePoint");
                ManagementBaseObject outParams;
                inParams["AffectedReferencePoint"] = referencepoint;
                outParams = Service.InvokeMethod("DestroyReferencePoint", inParams, null);
                writetrace(string.Format("PS::Job return value : {0}", (uint)outParams["ReturnValue"]));
                if ((uint)outParams["ReturnValue"] == 4096u)
                {
                    if (WmiUtilities.ValidateOutput(outParams, scope))
                    {
                        var job = new ManagementObject((string)outParams["Job"]);
                        return true;
                    }
                    writetrace("PS::Refer Validate Output Error Message");
                    return false;
                }
                else if ((uint)outParams["ReturnValue"] == 0u)
                {
                    writetrace("PS::destroy_referencepoint success");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in destroy_referencepoint " + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Finds the snapshot settings whose ElementName matches hypervDiskData.snapshotId and
        /// whose VirtualSystemIdentifier matches vid, ignoring case, and converts each match to a
        /// reference point. When the conversion job validates, it collects every nonempty resilient
        /// change tracking identifier from the reference points tied to the job. The collected list
        /// is returned, and it is empty when nothing matched or the call did not go through the job
        /// path. An exception partway returns whatever was collected so far.
        /// </summary>
        public static List<string> convert_referencepoint(HypervDiskData hypervDiskData,string vid)
        {
            // snapshotId is read before the try, so a null hypervDiskData throws straight to the
            // caller.
            var element = hypervDiskData.snapshotId;
            List<string> resilence_changeid = new List<string>();
            try
            {
                writetrace("Enetered convert_referencepoint element :: " + element);
                writetrace("Enetered convert_referencepoint vid " + vid);
                ManagementScope scope = new ManagementScope(@"root\virtualization\v2");
                ManagementScope scope1 = new ManagementScope(@"\\.\root\virtualization\v2");
                ManagementObject Service = WmiUtilities.GetVirtualMachineSnapshotService(scope);

                foreach (ManagementObject instance in Service.GetRelated("Msvm_VirtualSystemsettingData"))
                {
                    PropertyDataCollection props = instance.Properties;
                    String value = (string)instance["ElementName"];
                    ManagementObject refpoint = null;
                    var guid =(string)instance["VirtualSystemIdentifier"];
                    // A match needs both the name and the VM id to be equal. Enumeration continues
                    // after a match, so every matching instance is converted.
                    if (element.ToLower().ToString() == value.ToLower().ToString() && guid.ToLower().ToString() == vid.ToLower().ToString())
                    {
                        instance.GetRelated("Msvm_VirtualSystemSettingData");
                        writetrace("Getting MethodParameters for ConvertToReferencePoint");
                        ManagementBaseObject inParams1 = Service.GetMethodParameters("ConvertToReferencePoint");
                        inParams1["AffectedSnapshot"] = instance;
                        ManagementBaseObject outParams1;
                        outParams1 = Service.InvokeMethod("ConvertToReferencePoint", inParams1, null);
                        writetrace(string.Format("Job return value : {0}", (uint)outParams1["ReturnValue"]));
                        // Only the 4096 job path reads reference points. A return of 0 or a
                        // failure code leaves the list empty and refpoint null.
                        if ((uint)outParams1["ReturnValue"] == 4096u)
                        {
                            writetrace("convert_referencepoint is returned 4096");
                            if (WmiUtilities.ValidateOutput(outParams1, scope))
                            {
                                var job = new ManagementObject((string)outParams1["Job"]);
                                writetrace("convert_referencepoint Job was success");
                                foreach (ManagementBaseObject Object in job.GetRelated("Msvm_VirtualSystemReferencePoint"))
                                {
                                    refpoint = (ManagementObject)Object;
                                    PropertyDataCollection props1 = refpoint.Properties;
                                    string[] resilence_id;
                                    // A null identifier array throws here and is caught by the
                                    // outer handler, which ends the scan.
                                    resilence_id = (string[])refpoint["ResilientChangeTrackingIdentifiers"];
                                    for (int l = 0; l < resilence_id.Length; l++)
                                    {
                                        if (resilence_id[l].Length > 0)
                                        {
                                            writetrace("Entered resilence_changeid element " + element);
                                            resilence_changeid.Add(resilence_id[l]);
                                            writetrace("Enetered resilence_changeid vid " + resilence_id[l]);
                                        }                                        
                                    }                                    
                                }
                            }
                            else
                            {
                                writetrace("PS::Refer Validate Output Error Message for convert_referencepoint");
                            }
                        }
                        else if ((uint)outParams1["ReturnValue"] == 0u)
                        {
                            writetrace("PS::convert_referencepoint JOB success");
                        }
                        else
                        {
                            writetrace("PS::convert_referencepoint JOB failure");
                        }

                        // refpoint holds the last reference point enumerated for this match, and
                        // it is destroyed only once HyperVSplit.Instance reports the backup
                        // operation completed.
                        if (refpoint != null)
                        {
                            writetrace("Entered destroy_referencepoint element " + element);
                            writetrace("Entered destroy_referencepoint  " + refpoint?.ToString());
                            if (HyperVSplit.Instance.isBackupOperationCompleted)
                            {
                                var result = destroy_referencepoint(refpoint);
                                writetrace(string.Format("PS::destroy_referencepoint result:{0}",result));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in convert_referencepoint  " + ex.ToString());
            }
            return resilence_changeid;
        }
        /// <summary>
        /// Converts the first snapshot matching element and vid to a reference point and destroys
        /// the resulting reference points. It returns on that first match. A return of 0 from the
        /// conversion gives true without destroying anything, a failure code gives false, and no
        /// match or an exception gives false.
        /// </summary>
        private static bool Delete_RestoreRecoveryPoint(string element, string vid)
        {
            bool result = false;
            List<string> resilence_changeid = new List<string>();
            try
            {
                writetrace("Enetered Delete_RestoreRecoveryPoint element :: " + element);
                writetrace("Enetered Delete_RestoreRecoveryPoint vid " + vid);
                ManagementScope scope = new ManagementScope(@"root\virtualization\v2");
                ManagementScope scope1 = new ManagementScope(@"\\.\root\virtualization\v2");
                ManagementObject Service = WmiUtilities.GetVirtualMachineSnapshotService(scope);
                {
                    foreach (ManagementObject instance in Service.GetRelated("Msvm_VirtualSystemsettingData"))
                    {
                        PropertyDataCollection props = instance.Properties;
                        String value = (String)instance["ElementName"];
                        ManagementObject refpoint = null;
                        var guid = (String)instance["VirtualSystemIdentifier"];
                        if (element.ToLower().ToString() == value.ToLower().ToString() && guid.ToLower().ToString() == vid.ToLower().ToString())
                        {
                            instance.GetRelated("Msvm_VirtualSystemSettingData");
                            writetrace("Getting MethodParameters for ConvertToReferencePoint in Delete_RestoreRecoveryPoint");
                            ManagementBaseObject inParams1 = Service.GetMethodParameters("ConvertToReferencePoint");
                            inParams1["AffectedSnapshot"] = instance;
                            ManagementBaseObject outParams1;
                            outParams1 = Service.InvokeMethod("ConvertToReferencePoint", inParams1, null);
                            writetrace(string.Format("Job return value : {0}", (uint)outParams1["ReturnValue"]));
                            if ((uint)outParams1["ReturnValue"] == 4096u)
                            {
                                writetrace("ConvertToReferencePoint JOB in Delete_RestoreRecoveryPoint has returned 4096");
                                if (WmiUtilities.ValidateOutput(outParams1, scope))
                                {
                                    var job = new ManagementObject((string)outParams1["Job"]);
                                    writetrace("PS::ConvertToReferencePoint JOB in Delete_RestoreRecoveryPoint success");

                                    foreach (ManagementBaseObject Object in job.GetRelated("Msvm_VirtualSystemReferencePoint"))
                                    {
                                        refpoint = (ManagementObject)Object;
                                        PropertyDataCollection props1 = refpoint.Properties;
                                        string[] resilence_id;
                                        resilence_id = (string[])refpoint["ResilientChangeTrackingIdentifiers"];
                                        // The break leaves only this inner loop, so each reference
                                        // point with at least one identifier is destroyed once,
                                        // and result holds the outcome of the last one. A
                                        // reference point with an empty identifier array is not
                                        // destroyed.
                                        for (int l = 0; l < resilence_id.Length; l++)
                                        {
                                            if (refpoint != null)
                                            {
                                                writetrace("Entered destroy_referencepoint element " + element);
                                                writetrace("Entered destroy_referencepoint  " + refpoint?.ToString());
                                                result = destroy_referencepoint(refpoint);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    writetrace("PS::Delete_RestoreRecoveryPoint Convert reference Job: Refer Validate Output Error Message");
                                }
                            }
                            else
                            {
                                if ((uint)outParams1["ReturnValue"] == 0u)
                                {
                                    writetrace("PS::Delete_RestoreRecoveryPoint success");
                                    result = true;
                                    return result;
                                }
                                else
                                {
                                    writetrace("PS::Delete_RestoreRecoveryPoint Job Failed");
                                    result = false;
                                    return result;
                                }
                            }
                            // Processing stops after the first matching instance, even when
                            // validation failed and result is still false.
                            return result;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in Delete_RestoreRecoveryPoint  " + ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// Returns the stored value, or empty when the file is missing, the key is absent or
        /// reading fails. The value argument appears only in the trace text, and the default passed
        /// to GetValue is always empty.
        /// </summary>
        public static string readini(string inipath, string section, string key, string value)
        {
            string data = string.Empty;
            try
            {
                if (File.Exists(inipath))
                {
                    INIFile ini = new INIFile(inipath);
                    data = ini.GetValue(section, key, string.Empty);
                }
            }
            catch (Exception ex)
            {
                writetrace($"Error in readini - section: {section}, value: {value}, error: {ex}");
            }
            return data;
        }

        /// <summary>
        /// This returns the text after the last backslash or slash, or empty when there is none.
        /// </summary>
        public string getlastindexvhd(string vhdpath)
        {
            try
            {
                // Both separators count, so "D:\VMs\a.vhdx" and "D:/VMs/a.vhdx" both give
                // "a.vhdx". A null path throws and is turned into an empty result.
                int vst = vhdpath.LastIndexOfAny(new[] { '\\', '/' });
                return vst >= 0 ? vhdpath.Substring(vst + 1) : string.Empty;
            }
            catch (Exception ex)
            {
                writetrace($"Error in getlastindexvhd: {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the text before the last backslash, for example "D:\VMs\a.vhdx" gives "D:\VMs"
        /// and "C:\a.vhdx" gives "C:". Unlike getlastindexvhd, forward slashes are not separators,
        /// so "D:/VMs/a.vhdx" gives empty.
        /// </summary>
        public string getdirindexvhd(string vhdpath)
        {
            try
            {
                int vst = vhdpath.LastIndexOf('\\');
                return vst >= 0 ? vhdpath.Substring(0, vst) : string.Empty;
            }
            catch (Exception ex)
            {
                writetrace($"Error in getdirindexvhd: {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Tries up to 7 times to remove the folder, pausing one second after each try that leaves
        /// it in place. A folder still present after the last try is left without error. Only an
        /// exception on the seventh attempt is thrown again.
        /// </summary>
        public static void DeleteBackupsetfolder(string Folderpath)
        {
            if (!Directory.Exists(Folderpath)) return;

            for (int attempt = 0; attempt < 7; attempt++)
            {
                try
                {
                    ForceDeleteDirectory(Folderpath);

                    if (!Directory.Exists(Folderpath))
                        break;

                    Thread.Sleep(1000);
                }
                catch
                {
                    if (attempt == 6) throw;
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Walks the tree with an explicit stack and no recursion. It clears attributes on each
        /// directory and file and deletes the files, then a recursive delete removes the emptied
        /// directories. Every failure is swallowed, so callers must check whether the path still
        /// exists.
        /// </summary>
        public static void ForceDeleteDirectory(string path)
        {
            if (!Directory.Exists(path)) return;

            var dir = new DirectoryInfo(path);
            var stack = new Stack<DirectoryInfo>();
            stack.Push(dir);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                try
                {
                    // Setting Normal clears the read-only attribute, which would otherwise make
                    // the deletes fail.
                    current.Attributes = FileAttributes.Normal;

                    foreach (var subDir in current.GetDirectories())
                        stack.Push(subDir);

                    foreach (var file in current.GetFiles())
                    {
                        try
                        {
                            file.Attributes = FileAttributes.Normal;
                            file.Delete();
                        }
                        catch { }
                    }
                }
                catch { }
            }

            try
            {
                // The recursive delete removes the directories left after the file pass, along
                // with any file that pass could not delete but this call can.
                dir.Delete(true);
            }
            catch { }
        }
        /// <summary>
        /// Starts a hidden child process and polls every 100 ms until it exits or a cancel is seen.
        /// On cancel it sets HyperVSplit.Instance.cancelSplitOp and kills the child. For "RawIO"
        /// command lines it also writes a progress percentage file on each poll. Returns the
        /// child's exit code, and exceptions are traced and thrown again.
        /// </summary>
        public static int executeprocess(string exepath, string strcmdline, long backedupSize = 0)
        {
            // This check sits outside the try, so the ArgumentNullException goes to the caller
            // without a trace.
            if (string.IsNullOrWhiteSpace(exepath))
                throw new ArgumentNullException(nameof(exepath));

            try
            {
                var startInfo = new ProcessStartInfo(exepath, strcmdline)
                {
                    UseShellExecute = false,
                    ErrorDialog = false,
                    CreateNoWindow = true,
                    Verb = "runas",
                    RedirectStandardOutput = true
                };

                using (var process = Process.Start(startInfo))
                {
                    // Stdout is redirected, so it must be read, or the child could block once the
                    // pipe buffer fills. Asynchronous reading drains it without tying up this
                    // polling loop.
                    process.BeginOutputReadLine();
                    string localPath = get_iblocalpath();
                    long totalSize = 0;

                    try
                    {
                        string sizeFile = Path.Combine(localPath, "IBCOMMON", "HypervTotalSize.txt");
                        if (File.Exists(sizeFile))
                        {
                            // The total size is read once before polling. If the file is missing
                            // or unreadable it stays 0, and no percentage is written.
                            totalSize = Convert.ToInt64(File.ReadAllText(sizeFile));
                        }
                    }
                    catch (Exception ex)
                    {
                        writetrace("Error reading total size: " + ex.Message);
                    }

                    while (!process.HasExited)
                    {
                        if (checkforcancel())
                        {
                            HyperVSplit.Instance.cancelSplitOp = true;
                            writetrace("Checkforcancel returned true");
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception ex)
                            {
                                writetrace("Error killing process: " + ex.Message);
                            }
                            break;
                        }

                        // Progress files are only read for command lines starting with "RawIO",
                        // with the prefix compared case-sensitively.
                        if (strcmdline.StartsWith("RawIO"))
                        {
                            try
                            {
                                string progressFile = Path.Combine(localPath, "IBCOMMON", "HypervProgress.txt");
                                if (File.Exists(progressFile))
                                {
                                    writetrace("from rawio executeprocess");
                                    long currentBackupSize = 0;
                                    string backupSizeFile = Path.Combine(localPath, "IBCOMMON", "HypervBackupSize.txt");
                                    if (File.Exists(backupSizeFile))
                                    {
                                        currentBackupSize = Convert.ToInt64(File.ReadAllText(backupSizeFile));
                                    }

                                    string fileContent = File.ReadAllText(progressFile);
                                    // Progress adds the size from HypervBackupSize.txt, the
                                    // backedupSize argument and the number in HypervProgress.txt.
                                    // For example, 200 + 100 + 200 against a total of 1000 writes
                                    // "50".
                                    long totalBackeupSize = currentBackupSize + backedupSize + Convert.ToInt64(fileContent);

                                    // The check on totalSize avoids dividing by zero when no total
                                    // is known. Integer division truncates, so 999 of 1000 writes
                                    // "99".
                                    if (totalSize > 0)
                                    {
                                        File.WriteAllText(
                                            Path.Combine(localPath, "IBCOMMON", "HypervProgressPercentage.txt"),
                                            ((totalBackeupSize * 100) / totalSize).ToString()
                                        );
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                writetrace("Exception in progress update: " + ex.Message);
                            }
                        }

                        // The 100 ms sleep sets how often cancellation and progress are checked.
                        Thread.Sleep(100);
                    }

                    writetrace($"Process {exepath} exited with code: {process.ExitCode}");
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in executeprocess: " + ex.Message);
                throw;
            }
        }
      

        /// <summary>
        /// Runs a restore tool hidden and polls every 100 ms until it exits. On a user cancel it
        /// records "cancelled", kills the tool, waits for it, then runs rollbackManager.Rollback
        /// and clears the manager. The exit code is only traced, and exceptions are traced but not
        /// thrown again.
        /// </summary>
        public static void executeprocess_restore(string exepath, string strcmdline)
        {
            try
            {
                var startInfo = new ProcessStartInfo(exepath, strcmdline)
                {
                    UseShellExecute = false,
                    ErrorDialog = false,
                    CreateNoWindow = true,
                    Verb = "runas",
                    RedirectStandardOutput = true
                };

                using (var process = Process.Start(startInfo))
                {
                    process.BeginOutputReadLine();
                    do
                    {
                        // The sleep comes before the cancel check, so the first check happens 100
                        // ms after start.
                        Thread.Sleep(100);
                        if (checkforRestorecancel() == true)
                        {
                            writetrace("Returning vm_restore >> Cancelled by User");
                            writerestoreresult("cancelled");
                            process.Kill();
                            // Waiting for exit makes the rollback start only after the tool has
                            // stopped, and the loop condition then ends the loop.
                            process.WaitForExit();
                            rollbackManager.Rollback();
                            if (rollbackManager.HasErrors)
                            {
                                writetrace($"Error while rolling back:: {rollbackManager.RollbackErrors}");
                            }

                            // Clear runs even when the rollback reported errors, which are only
                            // traced.
                            rollbackManager.Clear(false);
                        }
                    } while (!process.HasExited);

                    writetrace("New Process:" + exepath + " value: " + Convert.ToString(process.ExitCode));
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in executeprocess" + ex.ToString());
            }
        }
        /// <summary>
        /// Connects the scope and returns the first instance of the named WMI class, or null when
        /// there are no instances or an error occurs. Callers that invoke methods on the result get
        /// a NullReferenceException when it is null.
        /// </summary>
        public static ManagementObject GetServiceObject(ManagementScope scope, string serviceName)
        {
            try
            {
                writetrace("Entered GetServiceObject");
                scope.Connect();
                var managementPath = new ManagementPath(serviceName);
                using (var serviceClass = new ManagementClass(scope, managementPath, null))
                {
                    using (var instances = serviceClass.GetInstances())
                    {
                        foreach (ManagementBaseObject baseObject in instances)
                        {
                            return (ManagementObject)baseObject;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace($"Error in GetServiceObject: {ex}");
            }
            return null;
        }
        private static string GetCurrentUserAccountDetails()
        {
            try
            {
                var currentUser = WindowsIdentity.GetCurrent().Name;
                writetrace("Current User: " + currentUser);
                return currentUser;
            }
            catch (Exception ex)
            {
                writetrace($"Exception getting User Account: {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds a full-control rule for the current user along the directory chain of diskPath, so
        /// the ACLs are changed, not only checked. It walks up from the disk's directory to the
        /// first directory where the rule can be added, and it returns true at once when that
        /// directory is the disk's own. Otherwise it walks down from the root adding the rule to
        /// every directory except that first one. It returns false if any of those adds fails, if
        /// the upward walk reaches the root or on an exception.
        /// </summary>
        private static bool GetUserAccesstoHarkDiskLocationPathRecursive(string diskPath)
        {
            try
            {
                var currentUser = GetCurrentUserAccountDetails();
                writetrace("diskPath: " + diskPath);

                var actualPath = Path.GetDirectoryName(diskPath);
                var root = Path.GetPathRoot(actualPath);
                var dirInfo = new DirectoryInfo(actualPath);

                // The rule is attempted before the root comparison, so the root itself is tried.
                // Reaching the root still returns false below, even when the add there succeeded.
                while (!GetUserAccesstoHardDiskLocation(dirInfo.FullName, currentUser) &&
                       dirInfo.FullName != root)
                {
                    dirInfo = dirInfo.Parent;
                }

                if (dirInfo.FullName == root)
                {
                    return false;
                }

                var firstAccessiblePath = dirInfo.FullName;
                if (firstAccessiblePath == actualPath)
                {
                    return true;
                }

                // For example "D:\VMs\A".Split gives "D:", "VMs" and "A". The drive part is
                // skipped because it contains ':', and the path is rebuilt as "D:\VMs" and then
                // "D:\VMs\A".
                var pathSegments = actualPath.Split(Path.DirectorySeparatorChar);
                var currentPath = root;

                foreach (var segment in pathSegments)
                {
                    if (!string.IsNullOrEmpty(segment) && !segment.Contains(':'))
                    {
                        currentPath = Path.Combine(currentPath, segment);
                        // Directories both above and below the first accessible one get the rule,
                        // including those that failed on the upward walk, which are tried again.
                        if (currentPath == firstAccessiblePath)
                        {
                            continue;
                        }

                        if (!GetUserAccesstoHardDiskLocation(currentPath, currentUser))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                writetrace($"Exception checking disk access: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Reads the directory ACL, adds an allow rule giving userAccount full control inherited by
        /// files and subfolders, and writes the ACL back. It returns true only if all of this
        /// succeeds. A missing directory, denied rights or an empty account name make it return
        /// false.
        /// </summary>
        private static bool GetUserAccesstoHardDiskLocation(string diskPath, string userAccount)
        {
            try
            {
                writetrace("Attempting to get Access for path: " + diskPath);

                var dirInfo = new DirectoryInfo(diskPath);
                var dirSecurity = dirInfo.GetAccessControl();

                var permission = new FileSystemAccessRule(
                    userAccount,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                dirSecurity.AddAccessRule(permission);
                dirInfo.SetAccessControl(dirSecurity);

                return true;
            }
            catch (Exception ex)
            {
                writetrace($"Exception while getting User Account Access to Disk: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Runs Get-VMHardDiskDrive for vmname and keeps drives whose VMId matches vmid, ignoring
        /// case, and whose VMName matches exactly. For each one it writes [Attach_disk]
        /// "type,number,location" = path and appends "#" plus that id to a list stored as
        /// [Attach_controller] ID. For example, two SCSI drives give "#SCSI,0,0#SCSI,0,1". No
        /// matches store an empty ID, and an exception skips the ID line entirely.
        /// </summary>
        public static void getvirtualharddiskdrive(string vmid, string vmname, string inipath)
        {
            try
            {
                writetrace("Entered getvirtualharddiskdrive");
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.AddCommand("Get-VMHardDiskDrive").AddParameter("VMName", vmname);
                    string ids = string.Empty;

                    foreach (PSObject psObject in powerShell.Invoke())
                    {
                        string vmidps = psObject.Properties["VMId"].Value.ToString();
                        string vm_name = psObject.Properties["VMName"].Value.ToString();
                        if (vmid.Equals(vmidps, StringComparison.OrdinalIgnoreCase) && vm_name == vmname)
                        {
                            string ctype = psObject.Properties["ControllerType"].Value.ToString();
                            string cnum = psObject.Properties["ControllerNumber"].Value.ToString();
                            string cloc = psObject.Properties["ControllerLocation"].Value.ToString();
                            string cpath = psObject.Properties["Path"].Value.ToString();
                            string id = ctype + "," + cnum + "," + cloc;
                            writeini(inipath, "Attach_disk", id, cpath);
                            ids = ids + "#" + id;
                        }
                    }
                    writeini(inipath, "Attach_controller", "ID", ids);
                }
            }
            catch (Exception ex)
            {
                writetrace($"Error in getvirtualharddiskdrive: {ex}");
            }
        }

        /// <summary>
        /// Runs Get-VM for vmname and, for the entry whose VMId and Name both match, stores
        /// Generation and MemoryStartup as text under section vmid. No match writes nothing, and a
        /// null property ends the method through the catch.
        /// </summary>
        public static void getvirtualmachinegeneration(string vmid, string vmname, string inipath)
        {
            try
            {
                writetrace("Entered getvirtualmachinegeneration");
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.AddCommand("get-vm").AddParameter("VMName", vmname);

                    foreach (PSObject psObject in powerShell.Invoke())
                    {
                        string vmidps = psObject.Properties["VMId"].Value.ToString();
                        string vmname1 = psObject.Properties["Name"].Value.ToString();
                        if (vmid.Equals(vmidps, StringComparison.OrdinalIgnoreCase) && vmname1 == vmname)
                        {
                            string Gen = psObject.Properties["Generation"].Value.ToString();
                            string memory = psObject.Properties["MemoryStartup"].Value.ToString();
                            writeini(inipath, vmid, "Generation", Gen);
                            writeini(inipath, vmid, "MemoryStartup", memory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace($"Error in getvirtualmachinegeneration: {ex}");
            }
        }

        /// <summary>
        /// First adds the current user's access rules along the disk path, ignoring the result. It
        /// then asks Msvm_ImageManagementService for the disk's setting data. The returned XML is
        /// parsed for MaxInternalSize, and filesize is set only when exactly one such value is
        /// present, otherwise it stays unchanged. Errors are traced and swallowed.
        /// </summary>
        public static void GetVirtualHardDiskInfo(string path, ref string filesize, ref string physicalsize)
        {
            ManagementScope scope = null;
            ManagementObject Service = null;
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                writetrace("Entered GetVirtualHardDiskInfo for path: " + path);
                GetUserAccesstoHarkDiskLocationPathRecursive(path);
                scope = new ManagementScope(@"root\virtualization\v2");
                Service = GetServiceObject(scope, "Msvm_ImageManagementService");
                inParams = Service.GetMethodParameters("GetVirtualHardDiskSettingData");
                inParams["Path"] = path;
                outParams = Service.InvokeMethod("GetVirtualHardDiskSettingData", inParams, null);
                if (outParams != null && WmiUtilities.ValidateOutput(outParams, scope))
                {
                    string diskInfo = (string)outParams["SettingData"];
                    writetrace($"diskInfoLength: {diskInfo.Length}");
                    var xmldoc = new XmlDocument();
                    // A null resolver keeps LoadXml from fetching any external resource named in
                    // the returned text.
                    xmldoc.XmlResolver = null;
                    xmldoc.LoadXml(diskInfo);
                    // The XPath picks the text of the VALUE under the PROPERTY named
                    // MaxInternalSize, wherever it sits in the document.
                    XmlNodeList pdatax = xmldoc.SelectNodes(@"//PROPERTY[@NAME='MaxInternalSize']/VALUE/child::text()");
                    if (pdatax != null && pdatax.Count == 1)
                    {
                        filesize = pdatax[0].Value;
                        writetrace("DiskFileSizeMax: " + filesize);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                writetrace($"Error in GetVirtualHardDiskInfo: {ex}\nStack Trace: {ex.StackTrace}");
                return;
            }
            finally
            {
                // The WMI objects are disposed on every path, including when GetServiceObject
                // returned null and the method call threw.
                outParams?.Dispose();
                inParams?.Dispose();
                Service?.Dispose();
            }
        }

    }
}
