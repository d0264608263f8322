/*
 * Backs up one Hyper-V virtual machine's disks, either as a full or an incremental backup. It
 * copies each disk file with hypervdisk.exe using RawIO, or in streaming mode hands it to
 * ConsoleVDCInterface.exe using split. Results are kept in a backup.ini that sits one folder above
 * the backup set. Later incremental runs read that file back to learn which disks have snapshot
 * chains and which change IDs were recorded. The helper programs report back through hyperop.txt
 * and hyperguid.txt in this assembly's folder, while running progress goes through text files
 * under IBCOMMON. HyperVSplit.Instance flags tell the split side whether work started, failed, was
 * cancelled or finished. The finally block runs IsRecoveryCheckPointExist on every exit, early
 * returns included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Management;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Linq;
using static ClassLibrary1.List_VM;

namespace Hyperv
{
    public partial class vmbackup
    {
        /// <summary>
        /// hard_disk maps each disk path to its chain of parent paths, joined and padded with ch_6,
        /// and GetVMMachines_Path may refill it by ref. The parent folder of backupfolder holds
        /// backup.ini. The error string is set only on some early failures and on exceptions; most
        /// failures are reported through the "status" key in the ini instead. ParentDiskName is
        /// passed unchanged to the split tool in streaming mode.
        /// </summary>
        public void vm_backup(string vmname, string vmid, string backupfolder, ref string error, List<string> hypervMachines, bool isStreaming, Hashtable hard_disk, HypervDiskData hypervDiskData, BackupType backuptype, string ParentDiskName = "")
        {
            try
            {
                writetrace("[vm_backup] : Entered Streaming vm_backup for vmname " + vmname);
                writetrace("[vm_backup] : Entered Streaming vm_backup for vmid " + vmid);

                // abort is a shared field, set to true further down when changefile.txt is missing
                // during an incremental run, so each call starts it cleared.
                abort = false;

                //Variables Declaration
                string configpath = string.Empty;

                // WMI namespace for the v2 virtualization provider, passed to GetVMMachines_Path
                // when collecting disk paths.
                string wmi_scope_str_v2 = @"\root\virtualization\v2";

                // The parent folder of the backup set is derived here. For example,
                // "D:\Backups\VM1\" is trimmed to "D:\Backups\VM1", its last backslash is at index
                // 10, so configpath becomes "D:\Backups".
                string instanceidfordriveletter = backupfolder;

                if (instanceidfordriveletter.EndsWith("\\"))
                {
                    instanceidfordriveletter = instanceidfordriveletter.TrimEnd(new char[] { '\\' });
                }
                // If the path has no backslash after index 0, configpath stays empty, and the
                // summary path below becomes "\backup.ini".
                int checkfor_lastLine = instanceidfordriveletter.LastIndexOf('\\');
                if (checkfor_lastLine > 0)
                {
                    instanceidfordriveletter = configpath = instanceidfordriveletter.Substring(0, checkfor_lastLine);
                    instanceidfordriveletter += "\\IDHypervsummary.ini";
                }

                // Holds the list of files to copy for the current disk: the disk first, then its
                // chain. Each disk loop clears it before refilling, so the result of
                // GetVMMachines_Path is replaced there.
                List<string> PathTOProcess = new List<string>();

                // All per-VM state lives in this parent folder: backup.ini, the exported
                // configuration and, in non-streaming mode, the copied disk files.
                string finalbackupfolder = configpath;

                //Hastable for Child Snapshot verification 
                Hashtable snapshots_before = new Hashtable();
                // Used only as a set of disk file names in the full branch. Hashtable.Add throws
                // on a repeated key, and that exception is how two disks with the same file name
                // are detected.
                Hashtable snapshots_after = new Hashtable();
                // Running byte count. In an incremental run, its final value is added to
                // HypervBackupSize.txt.
                long unknown_totalsiz = 0;

                // Root folder for the IBCOMMON progress files, which are shared with whatever
                // reads progress across several VMs.
                string iblocalpath = get_iblocalpath();

                // Every writeini and readini in this method targets this one file, in sections
                // keyed by vmid, "VMDET", "Exportstatus", "Allvhds" or a disk file name.
                string summaryfile_path = finalbackupfolder + "\\backup.ini";

                // Called with false here. The result only picks a trace line, and the backup
                // continues either way.
                if (IsRecoveryCheckPointExist(vmname, vmid, false))
                {
                    writetrace("[vm_backup] : Recovery snapshot found. Continue the backup.");
                }

                // Cleared before the disk collection and the duplicate checks run, so the test
                // further down sees only what those calls set during this run.
                ndisknot_found = false;

                writetrace("[vm_backup] : Going for getvmrec : " + vmname + " " + vmid);

                writetrace(string.Format("[vm_backup] : Hard Disk count : {0}", hard_disk.Count));

                // With no disks there is nothing to copy. cancelSplitOp stops the split side, and
                // the method returns with error set but no status written to the ini.
                if (hard_disk.Count == 0)
                {
                    HyperVSplit.Instance.cancelSplitOp = true;
                    error = "Hard Disk count is zero skipping backup";
                    writetrace("[vm_backup] : Hard Disk count is zero. Skipping the backup");
                    return;
                }

                //snapshot recursive files collection
                PathTOProcess = GetVMMachines_Path(wmi_scope_str_v2, vmid, ref hard_disk);

                // Creates the parent folder before any writeini, since backup.ini lives there.
                if (!Directory.Exists(finalbackupfolder))
                {
                    Directory.CreateDirectory(finalbackupfolder);
                }

                Hashtable diskcolletion = new Hashtable();

                // Hashtable.Clone makes a shallow copy. All later loops walk this copy, taken
                // after GetVMMachines_Path has updated hard_disk by ref.
                diskcolletion = (Hashtable)hard_disk.Clone();

                writetrace(string.Format("[vm_backup] : diskcolletion count2 : {0}", diskcolletion.Count));

                //Checking for Child and Duplicate
                if (checking_for_childdup(diskcolletion))
                {
                    // Two disks sharing a name in a child chain end the backup here.
                    // Multiple_name_vhd and a failure status are recorded for the restore side.
                    writetrace("[vm_backup] : Duplicate name child snapshot found skipping backup");
                    error = "Duplicate name child snapshot found skipping backup";
                    writeini(summaryfile_path, vmid, "Multiple_name_vhd", "true");
                    writeini(summaryfile_path, vmid, "status", "failure");
                    return;
                }

               // A duplicate parent/child name only sets a flag in the ini. Unlike the check
               // above, it does not stop the backup.
               bool dupli_child_snap= checkforduplicateparent_child(diskcolletion);
                if (dupli_child_snap)
                {
                    writetrace("Duplicate name child snapshotfound");
                    writeini(summaryfile_path, vmid, "Duplicate_Child_snap", "true");
                }

                // ndisknot_found is read only here, after the calls above have had a chance to set
                // it. A missing disk is recorded as Disk_error with a failure status.
                if (ndisknot_found)
                {
                    writetrace("Disk not found error");
                    error = "Disk not found error";
                    writeini(summaryfile_path, vmid, "Disk_error", "true");
                    writeini(summaryfile_path, vmid, "status", "failure");
                    return;
                }

                // Gates the "before" snapshot listing and is written as Exportstatus/Status.
                // Incremental runs treat it as true.
                bool final_export = false;

                //Full Backup - Backs up Exported Snpashot file,MachineID, VM Details
                if (backuptype == BackupType.FULL)
                {
                    // A full backup starts from an empty backup set: the folder is removed and
                    // then created again. The ini sits in the parent folder, so it survives this
                    // step.
                    if (Directory.Exists(backupfolder))
                    {
                        DeleteBackupsetfolder(backupfolder);
                    }
                    // If the folder still exists after DeleteBackupsetfolder, the method returns
                    // with only a trace line. No status and no error are set.
                    if (!Directory.Exists(backupfolder))
                    {
                        Directory.CreateDirectory(backupfolder);
                    }
                    else
                    {
                        writetrace("unable to delete the directory");
                        return;
                    }

                    // Writes the same flag as before the folder reset, with the same key and
                    // value.
                    if (dupli_child_snap)
                    {
                        writetrace("Duplicate name child snapshotfound");
                        writeini(summaryfile_path, vmid, "Duplicate_Child_snap", "true");
                    }

                    // Records the VM generation and the disk drive layout in backup.ini, for use
                    // when the VM is restored.
                    getvirtualmachinegeneration(vmid, vmname, summaryfile_path);
                    getvirtualharddiskdrive(vmid, vmname, summaryfile_path);

                    //Exportsnapshot the varies vm configuration files
                    string tempVal = "";
                    // Only non-streaming full backups export the VM configuration into a
                    // "configuration" subfolder. Streaming mode counts the export as done without
                    // running it.
                    if (!isStreaming)
                    {
                        final_export = exportsnapshot(vmname, vmid, finalbackupfolder + "\\configuration", summaryfile_path, ref tempVal);
                        Write_Configfile(finalbackupfolder + "\\configuration",summaryfile_path);
                    }
                    else
                    {
                        final_export = true;
                    }

                    // tempVal is filled by exportsnapshot through ref, so in streaming mode it
                    // stays empty and this branch is never taken. When it is taken, the trace says
                    // the backup is skipped, but the code goes on; only the Snapshottype marker is
                    // written.
                    if (tempVal.Length > 1)
                    {
                        writeini(summaryfile_path,"Exportstatus","Snapshottype","Recovery");
                        writetrace("Recovery snapshot found, skipping the backup");
                    }

                    writetrace("Updating Ini with Name:: " + vmname);
                    // The VMDET section identifies the VM for restore. It is written only on full
                    // backups.
                    writeini(summaryfile_path, "VMDET", "Name", vmname);
                    writeini(summaryfile_path, "VMDET", "VID", vmid);

                    string errMsg = "";

                    // A failure to read the configuration version is only traced. Whatever string
                    // comes back is written as Configversion either way.
                    string configVersion = get_VmConfigurationVersion(vmid, ref errMsg);

                    writeini(summaryfile_path, "VMDET", "Configversion", configVersion);

                    if (errMsg.Length > 0)
                    {
                        writetrace("ERRor in config version " + errMsg);
                    }

                    // The host name goes into VMDET/CompName. Any exception while reading it is
                    // swallowed so that it cannot abort the backup.
                    try
                    {
                        string computername = System.Environment.MachineName;
                        writeini(summaryfile_path, "VMDET", "CompName", computername);
                    }
                    catch (Exception e1)
                    {

                    }
                }
                else
                {
                    // Incremental backups reuse the configuration exported by the last full
                    // backup, so there is no export step here.
                    final_export = true;
                }

                // Exportstatus/Status records whether the configuration export succeeded. Later
                // code does not read it back, and a false value does not stop the copy loop below.
                if (final_export)
                {
                    writetrace("Exportsnapshot successfully backedup");
                    writeini(summaryfile_path, "Exportstatus", "Status", "true");
                }
                else
                {
                    writetrace("Export of config files failed, skipping the backup");
                    writeini(summaryfile_path, "Exportstatus", "Status", "false");
                }

                //To calculating size newly
                if (backuptype == BackupType.FULL)
                {
                    // backup_size_disk is a shared field. It is reset here and then filled by
                    // getbackupsetsize, so its value after the call is the total size of the
                    // disks.
                    backup_size_disk = 0;
                    getbackupsetsize(diskcolletion);
                    unknown_totalsiz += backup_size_disk;
                    writetrace(string.Format("Total data size inside: {0}, disksize: {1}",unknown_totalsiz,backup_size_disk));
                    long freespace_drive = 0;
                    // UNC paths such as \\server\share go through FreeSpace. Local paths use
                    // DriveInfo on the first three characters, for example "D:\" from
                    // "D:\Backups\VM1".
                    if (backupfolder.StartsWith(@"\\"))
                    {
                        freespace_drive = FreeSpace(backupfolder);
                    }
                    else
                    {
                        DriveInfo dInfo1 = new DriveInfo(backupfolder.Substring(0, 3));
                        freespace_drive = dInfo1.AvailableFreeSpace;
                    }

                    // A full backup needs space for every disk. With 40,000 bytes free and disks
                    // of 50,000, the run fails here, before any file is copied.
                    if (freespace_drive < backup_size_disk)
                    {
                        writetrace("Backup of disk failed due to freespace, skipping the backup");
                        writetrace("Backup of disk failed due to freespace of drive" + backupfolder.Substring(0,3)+"::"+Convert.ToString(freespace_drive));
                        // The backup ends here with a failure status. The Exportstatus written
                        // above keeps its value.
                        final_export = false;
                        writeini(summaryfile_path, vmid, "status", "failure");
                        return;
                    }
                }

                if (final_export)
                {
                    // The snapshot files are listed before the copy starts so they can be compared
                    // afterwards. If the export failed, this table stays empty.
                    GetVMMachinesvhdrecursive(vmname, vmid, ref snapshots_before);
                }

                // The total size of all VMs being backed up, used as the base for percentages. It
                // is read from the first line of HypervTotalSize.txt, and any read or parse error
                // leaves it at 0.
                long overallvhdbackupsize = 0;
                try
                {
                    if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervTotalSize.txt"))
                    {
                        StreamReader stream1 = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervTotalSize.txt");
                        if (stream1 != null)
                        {
                            overallvhdbackupsize = Convert.ToInt64(stream1.ReadLine());
                            stream1.Close();
                        }
                    }
                }
                catch
                {
                }
                // If no total was found, GetBackupTotalSize computes one for every machine in
                // hypervMachines and returns it by ref.
                if (overallvhdbackupsize == 0)
                {
                    writetrace("Calculating total size from vm_backup");
                    GetBackupTotalSize(hypervMachines, backupfolder, ref overallvhdbackupsize, isStreaming, backuptype);
                    writetrace(string.Format("Calculated total size from vm_backup : {0}", overallvhdbackupsize));
                }

                // Maps each source path that was copied to the text of hyperguid.txt read right
                // after it. These IDs are later written into the ini for the next incremental run.
                Hashtable changevalue = new Hashtable();

                // Both helper programs, and their hand-off files hyperop.txt, hyperguid.txt,
                // changefile.txt and TrackingId.txt, live in the folder of this assembly.
                string exefilepath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);


                //Checks for Incremental for each depends on changeID
                if (backuptype == BackupType.FULL)
                {
                    writetrace("Selected full_backup for vm" + vmname);

                    string vhdpath1 = "";

                    // Each disk's chain is saved under its path with backslashes turned into
                    // spaces. vhdpath1 collects the disk paths, each followed by ch_6. For disks
                    // "C:\a.vhdx" and "C:\b.vhdx" it becomes "C:\a.vhdx" + ch_6 + "C:\b.vhdx" +
                    // ch_6, in Hashtable enumeration order.
                    foreach (DictionaryEntry item in diskcolletion)
                    {
                        string diskvalue = item.Value.ToString();
                        vhdpath1 += item.Key?.ToString() + ch_6.ToString();
                        string temp1 = item.Key.ToString();
                        temp1 = temp1.Replace("\\", " ");
                        writeini(summaryfile_path, vmid, temp1, item.Value.ToString());
                    }

                    // The list of top-level disks is stored as parent_disk.
                    writeini(summaryfile_path, vmid, "parent_disk", vhdpath1);

                    string ParamsExe = "";
                    // Once false, migration_success stops the outer disk loop at its next pass.
                    // snapshot_found and isCompletePath also stay true for the rest of the run
                    // once any disk sets them.
                    bool migration_success = true;
                    bool snapshot_found = false;
                    bool isCompletePath = false;
                    // colp and colsnap are never reset between disks, so the Allvhds list and the
                    // vhdpath value grow to cover every file copied so far in this run.
                    string filename = "", colp = "", colsnap = "", message1 = "";
                    bool is_cancel = false;
                    string vhdpath = "";
                    // diskBackupSize is the number of bytes already copied for this VM. It is
                    // added to the live progress of the current file so that the percentage keeps
                    // rising from one file to the next.
                    long diskBackupSize = 0;
                    long totalBackupSize = 0;
                    StreamReader sReader = null;

                    // totalBackupSize is read again for the percentage calculation. If the file is
                    // missing it stays 0, and the percentage file is then never written.
                    if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervTotalSize.txt"))
                    {
                        sReader = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervTotalSize.txt");
                        if (sReader != null)
                        {
                            totalBackupSize = Convert.ToInt64(sReader.ReadLine());
                            sReader.Close();
                        }
                    }

                    // One pass per top-level disk. Each pass copies the disk and its snapshot
                    // chain, either the whole chain or only its last file in streaming mode.
                    foreach (DictionaryEntry entry in diskcolletion)
                    {
                        // is_cancel can be set inside the inner loops. Testing it here stops the
                        // remaining disks after a cancel.
                        if (is_cancel)
                        {
                            writetrace("Check for cancel returned true loop skip diskcolletion");
                            break;
                        }

                        if (!migration_success)
                        {
                            writetrace("previous backup failed true loop skip diskcolletion");
                            break;
                        }
                        writetrace("full_backup for disk " + vmname);

                        // The list is rebuilt for each disk, with the disk itself always first.
                        PathTOProcess.Clear();

                        string diskpath = entry.Key.ToString();

                        PathTOProcess.Add(diskpath);

                        // The file name is kept without its folder. For example,
                        // "C:\VMs\disk.vhdx" gives "disk.vhdx", which is used for the duplicate
                        // test below.
                        int lastIndex = diskpath.LastIndexOf("\\");

                        vhdpath = diskpath.Substring(lastIndex + 1);

                        try
                        {
                            // A second disk with the same file name makes Add throw. From then on,
                            // isCompletePath makes every later file keep its full path, so the
                            // copies cannot overwrite each other.
                            snapshots_after.Add(vhdpath, vhdpath);
                        }
                        catch (Exception e1)
                        {
                            isCompletePath = true;
                            writeini(summaryfile_path, vmid, "Duplicate_pfound", "true");
                        }


                        // The chain value is padded with ch_6 at both ends. For example, ch_6 +
                        // "P1" + ch_6 + "P2" + ch_6 is trimmed to "P1" + ch_6 + "P2" before it is
                        // split.
                        string parentpath = entry.Value.ToString();
                        if (parentpath.EndsWith(ch_6.ToString()))
                        {
                            parentpath = parentpath.TrimEnd(ch_6);
                            parentpath = parentpath.TrimStart(ch_6);
                        }

                        // A disk whose chain equals its own path has no parents. Otherwise
                        // Regex.Split always returns at least one element, so snapshot_found
                        // becomes true, and only the non-empty pieces are added.
                        if (diskpath != parentpath)
                        {
                            string[] vhd_split = Regex.Split(parentpath, ch_6.ToString());

                            for (int j = 0; j < vhd_split.Length; j++)
                            {
                                snapshot_found = true;
                                if (vhd_split[j] != "")
                                {
                                    PathTOProcess.Add(vhd_split[j]);
                                }
                            }
                        }

                        // Every path in the list is appended, with a ch_6 after each, and the
                        // growing string is saved as vhdpath.
                        for (int j = 0; j < PathTOProcess.Count; j++)
                        {
                            colsnap += PathTOProcess[j] + ch_6.ToString();
                        }

                        writeini(summaryfile_path, vmid, "vhdpath", colsnap);

                        // Snapshot_found is read back by the next incremental run. Because the
                        // flag stays set, a chainless disk processed after a chained one still
                        // writes "true".
                        if (snapshot_found)
                        {
                            writeini(summaryfile_path, vmid, "Snapshot_found", "true");
                        }
                        else
                        {
                            writeini(summaryfile_path, vmid, "Snapshot_found", "false");
                        }

                        // Streaming mode sends only the last path in the list to the split tool;
                        // otherwise every path is copied. For [disk, P1, P2], streaming starts at
                        // index 2 and copies only P2, while non-streaming runs from 0 to 2.
                        int count = isStreaming ? PathTOProcess.Count - 1 : 0;

                        for (int i = count; i < PathTOProcess.Count; i++)
                        {
                            // Cancellation is checked before each file is started, as well as
                            // during the copy below.
                            is_cancel = checkforcancel();
                            if (is_cancel)
                            {
                                HyperVSplit.Instance.cancelSplitOp = true;
                                migration_success = false;
                                writetrace("Checkforcancel returned true");
                                writeini(summaryfile_path, vmid, "status", "failure");
                                writeini(summaryfile_path, vmid, "chk_cancel", "true");
                                break;
                            }
                            writetrace("full_backup for disk " + PathTOProcess[i]);
                            filename = getlastindexvhd(PathTOProcess[i]);
                            string collectivepaths = "";

                            // In full-path mode the destination name is the source path without
                            // colons, for example "C:\VMs\a.vhdx" becomes "C\VMs\a.vhdx". The
                            // folder part is created under the parent folder, and the source path
                            // is appended to message1, separated by character code 6.
                            if (isCompletePath)
                            {
                                message1 = message1 + Convert.ToChar(6) + PathTOProcess[i];
                                string temppath1 = PathTOProcess[i];
                                filename = temppath1.Replace(":", "");
                                temppath1 = getdirindexvhd(filename);
                                System.IO.Directory.CreateDirectory(finalbackupfolder + "\\" + temppath1);
                            }

                            // Streaming command: split "backupfolder" "source" "ParentDiskName".
                            // Non-streaming command: RawIO "source" "destination" 4096 "". The
                            // empty last argument is where an incremental run passes
                            // changefile.txt.
                            if (isStreaming)
                            {
                                writetrace("Processing for Streaming i.e one step Hyperv");
                                string diskFileName = System.IO.Path.GetFileName(entry.Key.ToString());
                                string parentDisk = finalbackupfolder + "\\" + diskFileName;
                                ParamsExe = "split" + " " + "\"" + backupfolder + "\"" + " " + "\"" + PathTOProcess[i] + "\"" + " " + "\"" + ParentDiskName + "\"";
                            }
                            else
                            {
                                ParamsExe = "RawIO" + " " + "\"" + PathTOProcess[i] + "\"" + " " + "\"" + finalbackupfolder + "\\" + filename + "\"" + " " + "4096" + " " + "\"" + "\"";
                            }

                            // colp gains a leading ch_6 before each name. For example, after
                            // "a.vhdx" and "b.vhdx" it reads ch_6 + "a.vhdx" + ch_6 + "b.vhdx",
                            // and that string is written as Allvhds/list after each success.
                            collectivepaths = filename + ch_6.ToString() + collectivepaths;
                            colp = colp + ch_6.ToString() + filename;

                            writetrace("New ParamsExe :: " + ParamsExe);

                            ProcessStartInfo startInfo;

                            if (isStreaming)
                            {
                                startInfo = new ProcessStartInfo(exefilepath + "\\ConsoleVDCInterface.exe", ParamsExe);
                            }
                            else
                            {
                                startInfo = new ProcessStartInfo(exefilepath + "\\hypervdisk.exe", ParamsExe);
                            }

                            // UseShellExecute must be false to redirect standard output.
                            // BeginOutputReadLine then reads that output asynchronously while this
                            // thread polls.
                            startInfo.UseShellExecute = false;
                            startInfo.ErrorDialog = false;
                            startInfo.CreateNoWindow = true;
                            startInfo.Verb = "runas";
                            startInfo.RedirectStandardOutput = true;

                            Process procexecute;

                            // The helper writes its result to hyperop.txt, so any copy left from
                            // an earlier run is deleted first. A failed delete is only traced.
                            if (File.Exists(exefilepath + "\\hyperop.txt"))
                            {
                                try
                                {
                                    File.Delete(exefilepath + "\\hyperop.txt");
                                }
                                catch (Exception e1)
                                {
                                    writetrace("error in deleting hyperop.txt file " + e1.ToString());
                                }
                            }

                            procexecute = Process.Start(startInfo);
                            procexecute.BeginOutputReadLine();

                            // Polls once a second until the helper exits. On cancel the process is
                            // killed, and the loop keeps waiting for HasExited.
                            do
                            {
                                is_cancel = checkforcancel();
                                if (is_cancel)
                                {
                                    migration_success = false;
                                    HyperVSplit.Instance.cancelSplitOp = true;
                                    writetrace("Checkforcancel returned true");
                                    try
                                    {
                                        // Kill may throw if the process has already exited, or on
                                        // a later pass after it was already killed. Those
                                        // exceptions are ignored.
                                        procexecute.Kill();
                                    }
                                    catch (Exception e1)
                                    {

                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Progress is computed as bytes from earlier VMs
                                        // (HypervBackupSize.txt), plus earlier files of this VM,
                                        // plus the current file (HypervProgress.txt), divided by
                                        // the total. For example, (2,000 + 500 + 500) × 100 /
                                        // 10,000 = 30 is written to HypervProgressPercentage.txt.
                                        if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervProgress.txt"))
                                        {
                                            long unknown_progress1 = 0;
                                            long unknown_progress2 = 0;
                                            if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt"))
                                            {
                                                sReader = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt");
                                                if (sReader != null)
                                                {
                                                    unknown_progress2 = Convert.ToInt64(sReader.ReadLine());
                                                    sReader.Close();
                                                }
                                            }

                                            sReader = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervProgress.txt");
                                            if (sReader != null)
                                            {
                                                unknown_progress1 = unknown_progress2 + diskBackupSize + Convert.ToInt64(sReader.ReadLine());
                                                sReader.Close();
                                            }

                                            if (totalBackupSize > 0)
                                            {
                                                StreamWriter sWriter = new StreamWriter(iblocalpath + "\\IBCOMMON\\HypervProgressPercentage.txt", false);
                                                if (sWriter != null)
                                                {
                                                    sWriter.WriteLine(unknown_progress1 * 100 / totalBackupSize);
                                                    sWriter.Close();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e1)
                                    {

                                    }
                                    // isSplitStarted is set on every pass that was not cancelled,
                                    // so the split side sees the copy as running.
                                    HyperVSplit.Instance.isSplitStarted = true;
                                }

                                Thread.Sleep(1000);
                            }
                            while (!procexecute.HasExited);

                            // The exit code is only logged. Success or failure is decided from the
                            // text of hyperop.txt.
                            writetrace("New Process:HyperVDisk,  value: " + Convert.ToString(procexecute.ExitCode));

                            // After a cancel the inner loop stops. The outer disk loop then sees
                            // is_cancel and stops as well.
                            if (is_cancel)
                            {
                                HyperVSplit.Instance.isSplitGenerationFailed = true;
                                writeini(summaryfile_path, vmid, "status", "failure");
                                writeini(summaryfile_path, vmid, "chk_cancel", "true");
                                break;
                            }

                            if (File.Exists(exefilepath + "\\hyperop.txt"))
                            {
                                // Only the exact text "success", in any letter case, counts as
                                // success. Any other content, including extra whitespace, is
                                // treated as a failure.
                                if (File.ReadAllText(exefilepath + "\\hyperop.txt").ToString().ToLower() == "success")
                                {
                                    writetrace("Successfully completed full_backup for disk " + PathTOProcess[i]);
                                    writeini(summaryfile_path, vmid, "status", "success");
                                    // A full backup always writes Backupcount as 1. Incremental
                                    // runs raise it from there.
                                    writeini(summaryfile_path, vmid, "Backupcount", "1");
                                    writebackupvhd(filename, vmid, summaryfile_path);
                                    // A section named after the stored file name records where the
                                    // file came from, so a restore can map the copy back to its
                                    // source path.
                                    writeini(summaryfile_path, filename, "path", PathTOProcess[i]);
                                    writeini(summaryfile_path, "Allvhds", "list", colp);

                                    // The finished file's bytes are moved into diskBackupSize, and
                                    // HypervProgress.txt is reset to 0. Without the reset, the
                                    // next file's progress would count these bytes twice.
                                    if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervProgress.txt"))
                                    {
                                        sReader = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervProgress.txt");
                                        if (sReader != null)
                                        {
                                            diskBackupSize = diskBackupSize + Convert.ToInt64(sReader.ReadLine());
                                            writetrace("new vhdBackupSize => " + diskBackupSize.ToString());
                                            sReader.Close();
                                        }
                                        try
                                        {
                                            StreamWriter sWriter = new StreamWriter(iblocalpath + "\\IBCOMMON\\HypervProgress.txt", false);
                                            if (sWriter != null)
                                            {
                                                sWriter.WriteLine("0");
                                                sWriter.Close();
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            writetrace(e1.Message);
                                        }
                                    }

                                    // GetVirtualDiskInformation is run for the file just copied,
                                    // with three empty arguments. hyperguid.txt is then read to
                                    // pick up the disk's current ID.
                                    ParamsExe = "GetVirtualDiskInformation" + " " + "\"" + PathTOProcess[i] + "\"" + " " + "\"" + "" + "\"" + " " + "\"" + "" + "\"" + " " + "\"" + "" + "\"";

                                    writetrace("New ParamsExe:: " + ParamsExe);

                                    executeprocess(exefilepath + "\\hypervdisk.exe", ParamsExe, 0);

                                    if (File.Exists(exefilepath + "\\hyperguid.txt"))
                                    {
                                        // The ID is stored as raw text from the file. It is
                                        // written into the ini only after the reconciliation step
                                        // below.
                                        string recentid = File.ReadAllText(exefilepath + "\\hyperguid.txt");
                                        // Sets with the path as key; a repeated path keeps the
                                        // latest ID.
                                        changevalue[PathTOProcess[i]] = recentid;
                                    }
                                }
                                else
                                {
                                    // hyperop.txt existed but did not say success. The copy fails,
                                    // and the rest of this disk's chain is skipped.
                                    writetrace("Failure of  full_backup for disk " + PathTOProcess[i]);
                                    writeini(summaryfile_path, vmid, "status", "failure");
                                    migration_success = false;
                                    break;
                                }
                            }
                            else
                            {
                                // No hyperop.txt means the helper did not report a result, which
                                // is also treated as a failure.
                                HyperVSplit.Instance.isSplitGenerationFailed = true;
                                writetrace("Failure of  full_backup for disk " + PathTOProcess[i]);
                                writeini(summaryfile_path, vmid, "status", "failure");
                                migration_success = false;
                                break;
                            }
                        }
                    }

                    // The status is written again after the loop, so the failure status stays in
                    // the ini.
                    if (!migration_success)
                    {
                        HyperVSplit.Instance.isSplitGenerationFailed = true;
                        writeini(summaryfile_path, vmid, "status", "failure");
                        migration_success = false;
                    }
                    else
                    {
                        // On success, this VM's disk size is added to the running total in
                        // HypervBackupSize.txt, which later VMs use as their progress base. For
                        // example, 5,000 + 3,000 gives 8,000.
                        long totalVhdBackupSize = 0;
                        if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt"))
                        {
                            sReader = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt");
                            if (sReader != null)
                            {
                                totalVhdBackupSize = Convert.ToInt64(sReader.ReadLine());
                                sReader.Close();
                            }
                        }

                        StreamWriter sWriter1 = null;
                        sWriter1 = new StreamWriter(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt", false);
                        if (sWriter1 != null)
                        {
                            sWriter1.WriteLine(totalVhdBackupSize + backup_size_disk);
                            sWriter1.Close();
                        }
                    }

                    //Hashtable to compare before and after snapshot creation
                    Hashtable snapshots_after1 = new Hashtable();
                    // The snapshot files are listed again. Any difference from the list taken
                    // before the copy is recorded as othersnapshot_found, with a failure status.
                    GetVMMachinesvhdrecursive(vmname, vmid, ref snapshots_after1);

                    bool sucess_snapshot = comparehashtable(snapshots_before, snapshots_after1);
                    if (!sucess_snapshot)
                    {
                        writeini(summaryfile_path, vmid, "othersnapshot_found", "failure");
                        writeini(summaryfile_path, vmid, "status", "failure");
                    }
                    // Duplicate_parent lists every source path copied in full-path mode. The next
                    // incremental run relies on this when choosing file names.
                    writeini(summaryfile_path, vmid, "Duplicate_parent", message1);

                    // Streaming mode keeps its change tracking in TrackingId.txt, so this ini
                    // reconciliation runs only for RawIO backups.
                    if (!isStreaming)
                    {
                        List<string> changedid_list = new List<string>();
                        changedid_list = convert_referencepoint(hypervDiskData, vmid);

                        // Each collected ID is stored only if the part before its last ':' matches
                        // the same part of some ID returned by convert_referencepoint. For
                        // example, "abc:17" and "abc:9" both give "abc", so "abc:17" is written
                        // under the path with its backslashes removed.
                        if (changevalue.Count > 0 && changedid_list.Count > 0)
                        {
                            foreach (DictionaryEntry dict_item in changevalue)
                            {
                                string changeid_ready = dict_item.Value.ToString();
                                string str_changeID = "";
                                string str_dbChangeID = "";
                                for (int f = 0; f < changedid_list.Count; f++)
                                {
                                    // When an ID has no ':' after index 0, its prefix variable
                                    // keeps whatever value it had before. For str_dbChangeID, that
                                    // means the value left by an earlier entry of the list.
                                    int idx = changeid_ready.LastIndexOf(":");
                                    if (idx > 0)
                                    {
                                        str_changeID = changeid_ready.Substring(0, idx);
                                    }
                                    int idx1 = changedid_list[f].LastIndexOf(":");
                                    if (idx1 > 0)
                                    {
                                        str_dbChangeID = changedid_list[f].Substring(0, idx1);
                                    }
                                    if (str_changeID == str_dbChangeID)
                                    {
                                        string tempstr = dict_item.Key.ToString().Replace("\\", "");
                                        writeini(summaryfile_path, vmid, tempstr, changeid_ready);
                                    }
                                    // In a chained backup an empty ID is still written, keeping
                                    // the key present with an empty value. The incremental branch
                                    // treats an empty value as "skip this file".
                                    if (snapshot_found && changeid_ready == "")
                                    {
                                        writeini(summaryfile_path, vmid, dict_item.Key.ToString().Replace("\\", ""), changeid_ready);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With nothing copied or no reference IDs, no change IDs can be
                            // stored, so the backup is marked as failed.
                            writeini(summaryfile_path, vmid, "status", "failure");
                            writetrace("changed ID count " + Convert.ToString(changedid_list.Count));
                            migration_success = false;
                        }
                    }
                }
                else
                {
                    //INC backup
                    bool migration_success = true;
                    bool snapshot_found = false;
                    bool is_cancel = false;
                    long diskBackupSize = 0;
                    // Backup types other than FULL and INCREMENTAL do nothing here and go straight
                    // to the completion flags at the end.
                    if (backuptype == BackupType.INCREMENTAL)
                    {
                        writetrace("Entered INCBACKUP  for vmname " + vmname);
                        writetrace("Entered INCBACKUP  for vmid " + vmid);

                        // The chain of each disk is written again, keyed by its path with
                        // backslashes turned into spaces, so the ini reflects the current layout.
                        foreach (DictionaryEntry item in diskcolletion)
                        {
                            string temp1 = item.Key.ToString();
                            temp1 = temp1.Replace("\\", " ");
                            item.Value.ToString();
                            writeini(summaryfile_path, vmid, temp1, item.Value.ToString());
                        }

                        //Mmethod to calculate total backup size

                        backup_size_disk = 0;
                        getbackupsetsize(diskcolletion);

                        //Method to calculate total folder size
                        try
                        {
                            writetrace("calculating backupfolder directory size");
                            DirectoryInfo dInfo = new System.IO.DirectoryInfo(backupfolder);
                            diskBackupSize = total_filesize_vhd(backupfolder, isStreaming);
                        }
                        catch (Exception e1)
                        {
                            writetrace("Error in directory dInfo" + e1.ToString());
                            return;
                        }

                        writetrace("Total backupset folder size " + Convert.ToString(diskBackupSize));
                        //to calculate available free space in the drive of customer
                        long requiredspace = 0;
                        try
                        {
                            // Only the growth has to fit on the drive. For example, disks of
                            // 50,000 bytes with 30,000 already stored need 20,000, and a result of
                            // zero or less skips the space check.
                            requiredspace = backup_size_disk - diskBackupSize;
                            writetrace("requiredspace in INCbackup " + Convert.ToString(requiredspace));
                        }
                        catch (Exception e2)
                        {
                            writetrace("error in requiredspace" + e2.ToString());
                        }
                        if (requiredspace > 0)
                        {
                            long freespace_drive = 0;
                            if (backupfolder.StartsWith(@"\\"))
                            {
                                freespace_drive = FreeSpace(backupfolder);
                                writetrace("freespace_drive size in INC Backup" + Convert.ToString(freespace_drive));
                            }
                            else
                            {
                                try
                                {
                                    // If DriveInfo throws, freespace_drive stays 0. The comparison
                                    // below then fails the backup whenever any space is required.
                                    DriveInfo dInfo1 = new DriveInfo(backupfolder.Substring(0, 3));
                                    freespace_drive = dInfo1.AvailableFreeSpace;
                                    writetrace("freespace_drive size in INC Backup of drive " + backupfolder.Substring(0, 3)+"::"+Convert.ToString(freespace_drive));
                                }
                                catch(Exception e5)
                                {
                                    writetrace("error in getting freespace for Inc BackUP "+e5.ToString());
                                }
                            }
                            try
                            {
                                writetrace("freespace_drive in INCbackup" + Convert.ToString(freespace_drive));
                                // Too little free space ends the run with a failure status and a
                                // return, so no changed blocks are copied.
                                if (freespace_drive < requiredspace)
                                {
                                    writetrace("freespace is lessthan the required space for backup in INC backup skipping the backup");
                                    writeini(summaryfile_path, vmid, "status", "failure");
                                    return;
                                }
                            }
                            catch (Exception e3)
                            {
                                writetrace("error in getting freespace for Inc BackUP " + e3.ToString());
                            }
                        }


                        string filename1 = "", ParamsExe = "";

                        // idCountEx totals the bytes reported in HypervProgress.txt after each
                        // successful file. It is passed as the third argument of executeprocess.
                        long idCountEx = 0;

                        foreach (DictionaryEntry entry in diskcolletion)
                        {
                            // The list is cleared before the cancel and failure checks, so a
                            // stopped loop leaves it empty.
                            PathTOProcess.Clear();

                            if (is_cancel)
                            {
                                migration_success = false;
                                writetrace("Checkforcancel true return fromm loop diskcollection");
                                break;
                            }

                            if (!migration_success)
                            {
                                writetrace("previous backup failed true loop skip diskcolletion in INCBackup");
                                break;
                            }

                            // The value is read from the ini for every disk. Because the line
                            // further down writes "true" once a chain is found, later disks in the
                            // same run also see "true".
                            string temp2 = readini(summaryfile_path, vmid, "Snapshot_found", "");

                            string diskpath = entry.Key.ToString();

                            string vhdpath3 = getdirindexvhd(diskpath);

                            // Without a snapshot chain the disk itself is always copied. With one,
                            // the disk is added only if the last backup stored a change ID for it,
                            // under its path without backslashes.
                            if (temp2 != "true")
                            {
                                PathTOProcess.Add(diskpath);
                            }

                            if (temp2 == "true")
                            {
                                string temp3 = diskpath.Replace("\\", "");
                                if (readini(summaryfile_path, vmid, temp3, "") != "")
                                {
                                    PathTOProcess.Add(diskpath);
                                }
                            }

                            // The chain is parsed the same way as in the full branch: padding ch_6
                            // trimmed, pieces split, and empty pieces dropped.
                            string vhdpath1 = entry.Value.ToString();

                            if (vhdpath1.EndsWith(ch_6.ToString()))
                            {
                                vhdpath1 = vhdpath1.TrimEnd(ch_6);
                                vhdpath1 = vhdpath1.TrimStart(ch_6);
                            }

                            if (diskpath != vhdpath1)
                            {
                                string[] vhd_split = Regex.Split(vhdpath1, ch_6.ToString());

                                for (int j = 0; j < vhd_split.Length; j++)
                                {
                                    snapshot_found = true;
                                    if (vhd_split[j] != "")
                                    {
                                        PathTOProcess.Add(vhd_split[j]);
                                    }
                                }
                            }

                            // Only "true" is ever written here, so a Snapshot_found value left by
                            // the full backup is never reset to false by an incremental run.
                            if (snapshot_found)
                            {
                                writeini(summaryfile_path, vmid, "Snapshot_found", "true");
                            }

                            string vhd_fullsize = "";
                            string mbmap_size = "";

                            // A disk that matched neither of the two conditions above and has no
                            // chain leaves the list empty, and nothing is copied for it.
                            if (PathTOProcess.Any<string>())
                            {
                                string[] pathToBackup;

                                if (isStreaming)
                                {
                                    // Streaming mode sends only the last file, the same one the
                                    // full streaming backup copied. GetRange(Count - 1, 1) takes
                                    // just that entry.
                                    pathToBackup = PathTOProcess.GetRange(PathTOProcess.Count - 1, 1).ToArray();
                                }
                                else
                                {
                                    pathToBackup = PathTOProcess.ToArray();
                                }

                                writetrace(string.Format("PathTOProcess Count {0}", pathToBackup.Length));

                                foreach (string pathValue in pathToBackup)
                                {
                                    string readvalue = string.Empty;

                                    // Streaming mode requires TrackingId.txt, whose text is
                                    // expected to be two parts joined by '#'. If the file is
                                    // missing, the method returns at once with no status written.
                                    if (isStreaming)
                                    {
                                        var trackingFilePath = Path.Combine(exefilepath, "TrackingId.txt");
                                        if (File.Exists(trackingFilePath))
                                        {
                                            writetrace("incremental TrackingId.txt file");
                                            var finalId = File.ReadAllText(trackingFilePath).Split('#');
                                            if (finalId.Length == 2)
                                            {
                                                readvalue = finalId[0];
                                                var dbkey = finalId[1];
                                            }
                                        }
                                        else
                                        {
                                            writetrace("Error: incremental missing TrackingId.txt file i.e no changelist found aborting ");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // A chain file with no stored change ID is skipped. A
                                        // plain disk with no ID still goes ahead, since its
                                        // readvalue is never tested.
                                        string temp3 = pathValue.Replace("\\", "");
                                        readvalue = readini(summaryfile_path, vmid, temp3, "");
                                        if (snapshot_found && readvalue == "")
                                        {
                                            continue;
                                        }
                                    }

                                    vhd_fullsize = "";
                                    mbmap_size = "";

                                    // Disk size and map size are fetched before the copy. An empty
                                    // size is only traced, and the 10 second pause always follows.
                                    GetVirtualHardDiskInfo_ForBackup(pathValue, ref vhd_fullsize, ref mbmap_size);

                                    Thread.Sleep(10000);

                                    if (vhd_fullsize.Length <= 0)
                                    {
                                        writetrace("unable to get vhdfullsize " + pathValue);

                                    }

                                    // A hyperop.txt left from an earlier file is deleted, so the
                                    // result read after this copy is fresh.
                                    if (File.Exists(exefilepath + "\\hyperop.txt"))
                                    {
                                        try
                                        {
                                            File.Delete(exefilepath + "\\hyperop.txt");
                                        }
                                        catch (Exception e1)
                                        {
                                            writetrace("error in deleting hyperop.txt file " + e1.ToString());
                                        }
                                    }

                                    // Both helpers are started only when changefile.txt exists in
                                    // the assembly folder. Without it the run fails and the shared
                                    // abort field is set.
                                    if (File.Exists(exefilepath + "\\changefile.txt"))
                                    {

                                        writetrace("Entered INCBACKU changefile" + exefilepath + "\\changefile.txt");

                                        // The name is chosen the same way the full backup chose
                                        // it: if checkforduplicatepath finds the path among the
                                        // recorded duplicates, the full path without colons is
                                        // used, for example "D\VMs\a.avhdx".
                                        filename1 = getlastindexvhd(pathValue);
                                        if (checkforduplicatepath(summaryfile_path, vmid, pathValue))
                                        {
                                            filename1 = pathValue.Replace(":", "");
                                        }

                                        // Streaming command: split "parent folder\disk file name"
                                        // "source" inc "ParentDiskName". isSplitStarted is raised
                                        // before the helper is started.
                                        if (isStreaming)
                                        {
                                            string diskFileName = System.IO.Path.GetFileName(entry.Key.ToString());
                                            string parentDisk = finalbackupfolder + "\\" + diskFileName;

                                            ParamsExe = "split" + " " + "\"" + parentDisk + "\"" + " " + "\"" + pathValue + "\"" + " " + "inc" + " " + "\"" + ParentDiskName + "\"";
                                            writetrace("INCbackup for streaming commandline " + ParamsExe);
                                            HyperVSplit.Instance.isSplitStarted = true;
                                            executeprocess(exefilepath + "\\ConsoleVDCInterface.exe", ParamsExe, idCountEx);
                                        }
                                        else
                                        {
                                            // RawIO gets changefile.txt as its last argument,
                                            // which is the difference from the full-backup command
                                            // line.
                                            ParamsExe = "RawIO" + " " + "\"" + pathValue + "\"" + " " + "\"" + finalbackupfolder + "\\" + filename1 + "\"" + " " + "4096" + " " + "\"" + exefilepath + "\\changefile.txt" + "\"";
                                            writetrace("INCbackup   commandline " + ParamsExe);
                                            executeprocess(exefilepath + "\\hypervdisk.exe", ParamsExe, idCountEx);
                                        }

                                        writetrace("INC backup Completed by hyperv exe");
                                        // As in the full branch, only hyperop.txt reading exactly
                                        // "success" in any letter case counts. A missing file is a
                                        // failure too.
                                        if (File.Exists(exefilepath + "\\hyperop.txt"))
                                        {
                                            if (File.ReadAllText(exefilepath + "\\hyperop.txt").ToString().ToLower() == "success")
                                            {
                                                writetrace("Successfully completed INCBACKUP for vmname " + vmname);
                                                writetrace("Successfully completed INCBACKUP for path " + pathValue);
                                                writeini(summaryfile_path, vmid, "status", "success");
                                                // The Backupcount update for incremental runs
                                                // happens once after the loop, not per file as in
                                                // the full branch.
                                                writebackupvhd(filename1, vmid, summaryfile_path);

                                                StreamReader sReader = null;
                                                try
                                                {
                                                    // The finished file's bytes are added to idCountEx,
                                                    // and HypervProgress.txt is reset to 0 for the next
                                                    // file. Errors here are ignored.
                                                    if (File.Exists(iblocalpath + "\\IBCOMMON\\HypervProgress.txt"))
                                                    {
                                                        sReader = new StreamReader(iblocalpath + "\\IBCOMMON\\HypervProgress.txt");
                                                        if (sReader != null)
                                                        {
                                                            idCountEx = idCountEx + Convert.ToInt64(sReader.ReadLine());
                                                            sReader.Close();
                                                        }
                                                        StreamWriter sWriter = new StreamWriter(iblocalpath + "\\IBCOMMON\\HypervProgress.txt", false);
                                                        if (sWriter != null)
                                                        {
                                                            sWriter.WriteLine("0"); 
                                                            sWriter.Close();
                                                        }
                                                    }
                                                }
                                                catch (Exception e1)
                                                {

                                                }


                                                // The disk's current ID is fetched again after the
                                                // copy, so the next incremental run starts from this
                                                // point.
                                                ParamsExe = "GetVirtualDiskInformation" + " " + "\"" + pathValue + "\"" + " " + "\"" + "" + "\"" + " " + "\"" + "" + "\"" + " " + "\"" + "" + "\"";
                                                writetrace("INCbackup   GetVirtualDiskInformation recentid  " + ParamsExe);

                                                executeprocess(exefilepath + "\\hypervdisk.exe", ParamsExe, 0);

                                                // Cancellation is checked only after a file has
                                                // completed. This is unlike the full branch, which
                                                // also checks while the helper runs.
                                                is_cancel = checkforcancel();
                                                if (is_cancel)
                                                {
                                                    writeini(summaryfile_path, vmid, "status", "failure");
                                                    HyperVSplit.Instance.cancelSplitOp = true;
                                                    migration_success = false;
                                                    writeini(summaryfile_path, vmid, "status", "failure");
                                                    writeini(summaryfile_path, vmid, "chk_cancel", "true");
                                                    break;
                                                }
                                                if (File.Exists(exefilepath + "\\hyperguid.txt"))
                                                {
                                                    string body = File.ReadAllText(exefilepath + "\\hyperguid.txt");
                                                    writetrace("INCbackup   GetVirtualDiskInformation guid  " + body);
                                                    // The ID is stored by path, and a path seen twice
                                                    // keeps the later ID.
                                                    changevalue[pathValue] = body;
                                                }

                                                // isSplitGenerationCompleted is set after each
                                                // successful file, not only at the end of the run.
                                                HyperVSplit.Instance.isSplitGenerationCompleted = true;
                                            }
                                            else
                                            {
                                                HyperVSplit.Instance.isSplitGenerationFailed = true;
                                                writetrace("Failure of   INCBACKUP for vmname" + vmname);
                                                writetrace("Failure of   INCBACKUP for path" + pathValue);
                                                writeini(summaryfile_path, vmid, "status", "failure");
                                                // A non-success result stops this disk's remaining
                                                // files, and the outer loop stops at its next check.
                                                migration_success = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            HyperVSplit.Instance.isSplitGenerationFailed = true;
                                            writeini(summaryfile_path, vmid, "status", "failure");
                                            migration_success = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached when changefile.txt is missing. The break ends
                                        // this disk's files, and the failure flag stops the
                                        // remaining disks.
                                        writetrace("Failure of   getvirtualdisk information failed for vmname" + vmname);
                                        writeini(summaryfile_path, vmid, "status", "failure");
                                        migration_success = false;
                                        HyperVSplit.Instance.isSplitGenerationFailed = true;
                                        abort = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!migration_success)
                        {
                            writeini(summaryfile_path, vmid, "status", "failure");
                            migration_success = false;
                        }
                        else
                        {
                            // Only the growth is added to the shared total. For example, 50,000 -
                            // 30,000 adds 20,000 to HypervBackupSize.txt, and the value added can
                            // be negative if the backup set is larger than the disks.
                            unknown_totalsiz += backup_size_disk - diskBackupSize;

                            long totalVhdBackupSize = 0;
                            if (File.Exists(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt"))
                            {
                                StreamReader sReader = new StreamReader(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt");
                                if (sReader != null)
                                {
                                    totalVhdBackupSize = Convert.ToInt64(sReader.ReadLine());
                                    sReader.Close();
                                }
                            }

                            StreamWriter sWriter = null;
                            sWriter = new StreamWriter(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt", false);
                            if (sWriter != null)
                            {
                                sWriter.WriteLine(totalVhdBackupSize + unknown_totalsiz);
                                sWriter.Close();
                            }

                            // Backupcount goes up by one per successful incremental, for example
                            // "3" becomes "4", and an empty value starts at "1". A value that is
                            // not a number makes Convert.ToInt32 throw, which the outer catch
                            // handles.
                            string backupcheck = readini(summaryfile_path, vmid, "Backupcount", "");
                            if (backupcheck.Length > 0)
                            {
                                int count = Convert.ToInt32(backupcheck);
                                count++;
                                writeini(summaryfile_path, vmid, "Backupcount", count.ToString());
                            }
                            else
                            {
                                writeini(summaryfile_path, vmid, "Backupcount", "1");
                            }
                        }

                        //Hashtable to compare before and after snapshot creation
                        Hashtable snapshots_after1 = new Hashtable();
                        // The snapshot files are compared with the list taken before the copy,
                        // just as in the full branch.
                        GetVMMachinesvhdrecursive(vmname, vmid, ref snapshots_after1);

                        bool sucess_snapshot = comparehashtable(snapshots_before, snapshots_after1);
                        if (!sucess_snapshot)
                        {
                            writeini(summaryfile_path, vmid, "othersnapshot_found", "failure");
                            writeini(summaryfile_path, vmid, "status", "failure");
                        }

                        if (!isStreaming)
                        {
                            List<string> changedid_list = new List<string>();
                            changedid_list = convert_referencepoint(hypervDiskData, vmid);

                            // This check tests the disk count, not changevalue. So if no IDs were
                            // collected, the loop writes nothing and the backup is not marked
                            // failed.
                            if (diskcolletion.Count > 0 && changedid_list.Count > 0)
                            {

                                foreach (DictionaryEntry dict_item in changevalue)
                                {
                                    string changeid_ready = dict_item.Value.ToString();
                                    string str_changeID = "";
                                    string str_dbChangeID = "";
                                    // The matching rule is the same as in the full branch: the
                                    // text before the last ':' is compared, and a match rewrites
                                    // the stored ID for the next run.
                                    for (int f = 0; f < changedid_list.Count; f++)
                                    {
                                        int idx = changeid_ready.LastIndexOf(":");
                                        if (idx > 0)
                                        {
                                            str_changeID = changeid_ready.Substring(0, idx);
                                        }
                                        int idx1 = changedid_list[f].LastIndexOf(":");
                                        if (idx1 > 0)
                                        {
                                            str_dbChangeID = changedid_list[f].Substring(0, idx1);
                                        }
                                        if (str_changeID == str_dbChangeID)
                                        {
                                            string tempstr = dict_item.Key.ToString().Replace("\\", "");
                                            writeini(summaryfile_path, vmid, tempstr, changeid_ready);
                                        }
                                        if (snapshot_found && changeid_ready == "")
                                        {
                                            writeini(summaryfile_path, vmid, dict_item.Key.ToString().Replace("\\", ""), changeid_ready);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                writeini(summaryfile_path, vmid, "status", "failure");
                                writetrace("changed ID count " + Convert.ToString(changedid_list.Count));
                                migration_success = false;
                            }
                        }
                    }
                }
                // Every path that reaches this point raises both completion flags, failed runs
                // included. The early returns above skip them.
                HyperVSplit.Instance.isSplitGenerationCompleted = true;
                HyperVSplit.Instance.isSplitOperationCompleted = true;
                return;
            }
            catch (Exception e1)
            {
                writetrace("Error in vm_backup function" + e1.ToString());
                // Any exception that is not caught locally ends the run. Only the message goes
                // into error, while the trace gets the full exception text.
                error = e1.Message;
                return;
            }
            finally
            {
                // Runs after every return, early ones and the exception path included. This time
                // true is passed for non-streaming runs and false for streaming runs.
                IsRecoveryCheckPointExist(vmname, vmid, !isStreaming);
            }
        }
    }
}
