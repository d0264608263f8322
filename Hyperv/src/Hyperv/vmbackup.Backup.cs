/*
 * Backs up one Hyper-V virtual machine into a backup-set folder and records every outcome in the
 * set's Hypervbackup.ini, mostly in a section named by the machine id. vm_backup scans the
 * machine's disk chain and stops on duplicate names or a missing disk. It lets getFull_IncStatus
 * choose a full or incremental run, exports the configuration and checks free space on a full run,
 * then takes a checkpoint and copies each disk with hypervdisk.exe. A full run copies whole disks,
 * while an incremental run copies only the blocks listed in a change file built from the change ID
 * the previous run stored. Both end by storing fresh change IDs, so each incremental run depends
 * on what the run before it left. Sizes and progress pass between machines, runs and the copy tool
 * through text files in the local IBCOMMON folder, and the tool's result comes back in hyperop.txt
 * beside the assembly; GetIncrementalChanges runs the same change query for a single disk.
 */
using System;
using System.IO;
using System.Collections;
using System.Management;
using System.Collections.Generic; //For List 
using System.Xml; //For XML
using System.Diagnostics; //for process namespace
using System.Threading; //For thread namespace 
using System.Reflection; //For reflection assembly 
using System.Text.RegularExpressions;
using static ClassLibrary1.List_VM;


namespace Hyperv
{
    public partial class vmbackup  //Used for backingup all the vms present
    {

        /// <summary>
        /// Failures are reported through the trace and the ini file, not thrown. error receives
        /// text only on the duplicate-name and missing-disk exits and when an exception is caught.
        /// hypervMachines is used only to recompute the total size when HypervTotalSize.txt yields
        /// nothing. The method can return at several points after the checkpoint exists, and the
        /// finally block still runs on each of them.
        /// </summary>
        public void vm_backup(string vmname, string vmid, string backupfolder, ref string error, List<string> hypervMachines)
        {
            try
            {
                writetrace("Entered vm_backup for vmname " + vmname);
                writetrace("Entered vm_backup for vmid " + vmid);
                string networkbackup_folder = backupfolder;
                if (networkbackup_folder.EndsWith("\\"))
                {
                    networkbackup_folder = networkbackup_folder.TrimEnd('\\');
                }
                int yy = networkbackup_folder.LastIndexOf('\\');
                if (yy > 0)
                {
                    networkbackup_folder = networkbackup_folder.Substring(0, yy - 1);
                    networkbackup_folder = networkbackup_folder + "\\IDHypervsummary.ini";
                }
                List<string> path_list = new List<string>();
                // DifferentialBackup receives FULLBACKUP, INCBACKUP or another value from
                // getFull_IncStatus; only the first two lead to a copy.
                string DifferentialBackup = "";
                string prev_backupid = "";
                // snapshot_point stays empty unless CreateSnapshot_list names a checkpoint. It is
                // later handed to convert_referencepoint to fetch the reference points the change
                // IDs are matched against.
                string snapshot_point = "";
                // backupsetfolder and backupfolder hold the same path; both names are used below
                // for the same folder.
                string backupsetfolder = backupfolder;
                string snapshot_found = "";
                // Each key is a disk path. Its value is either that same path, when the disk has
                // no chain, or a ch_6-separated list of further disk files in its chain. Both copy
                // loops rely on this shape.
                Hashtable vhd_path_list = new Hashtable();
                Hashtable changeid_Tbl = new Hashtable();
                // duplicate_check collects the file names of the disks handled by the full-backup
                // loop; a second disk with the same name is detected through it.
                Hashtable duplicate_check = new Hashtable();
                // On an incremental run backup_df_size is exactly what gets added to
                // HypervBackupSize.txt; on a full run it is only traced.
                long backup_df_size = 0;
                // The IBCOMMON folder under this root holds HypervTotalSize.txt,
                // HypervBackupSize.txt, HypervProgress.txt and HypervProgressPercentage.txt. These
                // carry sizes and progress across machines and between this code and
                // hypervdisk.exe.
                string ibLocalPath = get_iblocalpath();
                // The ini file lives inside the backup-set folder, so when a full run deletes that
                // folder, every value written to the file so far goes with it.
                string inifile = backupsetfolder + "\\Hypervbackup.ini";
                // The entry call passes false, and its result only adds a trace line.
                if (IsRecoveryCheckPointExist(vmname, vmid, false))
                {
                    writetrace("Recovery snapshot found");
                }
                // The flag is cleared before the scan so a value from an earlier machine does not
                // carry over.
                ndisknot_found = false;
                writetrace("Going for getvmrec : " + vmname + " " + vmid);
                // This scan fills vhd_path_list and is where ndisknot_found can be set, so it must
                // stay between the reset above and the check below.
                GetVMMachinesvhdrecursive(vmname, vmid, ref vhd_path_list);
                writetrace(string.Format("count1 : {0}", vhd_path_list.Count));
                path_list = GetVMMachines_Path(@"\root\virtualization\v2", vmid, ref vhd_path_list);
                // The folder must exist before the duplicate and missing-disk checks, because
                // their failure paths write into the ini file inside it.
                if (!Directory.Exists(backupsetfolder))  //To create backupset folder if not present
                {
                    Directory.CreateDirectory(backupsetfolder);
                }
                // duplicate name child snapshot check 
                Hashtable vhd_path_list_duplicate = new Hashtable();
                // The checks and both copy paths work on this clone of the scanned chain.
                vhd_path_list_duplicate = (Hashtable)vhd_path_list.Clone();
                writetrace(string.Format("count2 : {0}", vhd_path_list_duplicate.Count));
                // A duplicate child name aborts before the backup folder is touched.
                // Multiple_name_vhd and failure are recorded.
                if (checking_for_childdup(vhd_path_list_duplicate))
                {
                    writetrace("Duplicate name child snapshot found skipping backup");
                    error = "Duplicate name child snapshot found skipping backup";
                    writeini(inifile, vmid, "Multiple_name_vhd", "true");
                    writeini(inifile, vmid, "status", "failure");
                    return;
                }
                // Unlike the check above, a parent/child clash is only recorded as
                // Duplicate_Child_snap, and the backup goes on.
                bool dup_found = checkforduplicateparent_child(vhd_path_list_duplicate);
                if (dup_found)
                {
                    writetrace("Duplicate name child snapshotfound" );
                    writeini(inifile, vmid, "Duplicate_Child_snap", "true");
                }
                // A missing disk found during the scan fails the machine before any export or
                // checkpoint.
                if ( ndisknot_found)
                {
                    writetrace("Disk not found error");
                    error = "Disk not found error";
                    writeini(inifile, vmid, "Disk_error", "true");
                    writeini(inifile, vmid, "status", "failure");
                    return;
                }
                // This sets DifferentialBackup. A value other than FULLBACKUP or INCBACKUP still
                // takes a checkpoint, but neither copy branch runs.
                getFull_IncStatus(vmname, vmid, inifile, vmid, ref DifferentialBackup, ref prev_backupid, vhd_path_list_duplicate, backupsetfolder, ref snapshot_found);

                // exportstatus gates the checkpoint. An incremental run sets it to true without
                // exporting, while a full run takes it from the export and may clear it when space
                // runs short.
                bool exportstatus = false;
                // A full backup starts from an empty folder. If the delete leaves the folder
                // behind, the method returns without writing a status.
                if (DifferentialBackup == "FULLBACKUP")
                {
                    if (Directory.Exists(backupfolder))
                    {
                        DeleteBackupsetfolder(backupfolder);
                    }
                    if (!Directory.Exists(backupfolder))  //To create backupset folder if not present
                    {
                        Directory.CreateDirectory(backupfolder);
                    }
                    else
                    {
                        writetrace("unable to delete the directory");
                        return;
                    }
                    // The flag is written a second time because the folder, and with it the ini
                    // file that held the first write, was just deleted.
                    if (dup_found)
                    {
                        writetrace("Duplicate name child snapshotfound");
                        writeini(inifile, vmid, "Duplicate_Child_snap", "true");
                    }                    
                    getvirtualmachinegeneration(vmid, vmname, inifile);
                    getvirtualharddiskdrive(vmid, vmname, inifile);
                    string snapshot_status = "";
                    // The configuration export goes to a configuration subfolder of the set;
                    // snapshot_status is filled by the call and checked just below.
                    exportstatus = exportsnapshot(vmname, vmid, backupsetfolder + "\\configuration", inifile, ref snapshot_status);
                    if (exportstatus)
                    {
                        writetrace("exportsnapshot successfully backedup");
                        // Export results go to a section named Exportstatus rather than to the
                        // vmid section.
                        writeini(inifile, "Exportstatus", "Status", "true");
                    }
                    // Runs whether or not the export succeeded.
                    Write_Configfile(backupsetfolder + "\\configuration", inifile);
                    // A status longer than one character is recorded as a Recovery snapshot type.
                    if(snapshot_status.Length > 1)
                    {
                        writeini(inifile, "Exportstatus", "Snapshottype", "Recovery");
                        writetrace("Recovery snapshot found, skipping the backup");
                    }
                    writetrace(" Updating Ini with Name:: " + vmname);
                    // The VMDET section holds the machine's name, id, configuration version and
                    // host name for the whole set.
                    writeini(inifile, "VMDET", "Name", vmname);
                    writeini(inifile, "VMDET", "VID", vmid);
                    string virtual_subsystem_identifier = "";
                    // A non-empty virtual_subsystem_identifier is only traced; the returned
                    // version is written either way.
                    string config_version = get_VmConfigurationVersion(vmid, ref virtual_subsystem_identifier);
                    writeini(inifile, "VMDET", "Configversion", config_version);
                    if (virtual_subsystem_identifier.Length > 0)
                    {
                        writetrace("ERRor in config version " + virtual_subsystem_identifier);
                    }
                    // A failure here is ignored, so the host name cannot stop the backup.
                    try
                    {
                        string computerName = System.Environment.MachineName;
                        writeini(inifile, "VMDET", "CompName", computerName);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // An incremental run has no export step, so it counts as passed and goes
                    // straight to the checkpoint.
                    exportstatus = true;
                }
                if (!exportstatus)
                {
                    writetrace("Export of config files failed, skipping the backup");
                    writeini(inifile, "Exportstatus", "Status", "false");
                }
                if (DifferentialBackup == "FULLBACKUP")
                {
                    // backup_size_disk is a class field, not a local. It is zeroed so that a value
                    // left by an earlier machine does not reach the free-space check.
                    backup_size_disk = 0;
                    getbackupsetsize(vhd_path_list_duplicate);
                    backup_df_size += backup_size_disk;
                    {
                        writetrace(string.Format("Total data size inside: {0}, disksize: {1}", backup_df_size, backup_size_disk));
                        long freespace_drive = 0;
                        // UNC paths use FreeSpace. Local paths take the first three characters as
                        // the drive root, so "E:\Backups" queries "E:\".
                        if (backupfolder.StartsWith(@"\\"))
                        {
                            freespace_drive = FreeSpace(backupfolder);
                        }
                        else
                        {
                            // A backupfolder shorter than three characters makes Substring throw,
                            // and the outer catch then ends the run with that message in error.
                            DriveInfo dInfo = new DriveInfo(backupfolder.Substring(0, 3));
                            freespace_drive = dInfo.AvailableFreeSpace;
                        }
                        // Only the disk size is checked here. On a shortfall exportstatus is
                        // cleared, which prevents the checkpoint and so the copy.
                        if (freespace_drive < backup_size_disk)
                        {
                            writetrace("Backup of disk failed due to freespace, skipping the backup");
                            writetrace("Backup of disk failed due to freespace of drive" + backupfolder.Substring(0, 3) + "::" + Convert.ToString(freespace_drive));
                            exportstatus = false;
                        }
                    }
                }
                if (exportstatus)
                {
                    // The checkpoint is taken only when the configuration export and the
                    // free-space check both passed. Otherwise snapshot_point stays empty and the
                    // run ends in the failure branch at the bottom.
                    CreateSnapshot_list(vmid, inifile, ref snapshot_point);    // Snpashottaking
                    // This is the disk chain as it stands right after our checkpoint. It is
                    // compared with a fresh scan once the copy ends. A difference means another
                    // checkpoint appeared during the backup, and the run is then marked
                    // othersnapshot_found and failure.
                    GetVMMachinesvhdrecursive(vmname, vmid, ref changeid_Tbl);
                }
                // CreateSnapshot_list is the only step that fills snapshot_point. Anything of
                // three characters or fewer, including the empty default, counts as "no
                // checkpoint".
                if (snapshot_point.Length > 3)
                {
                    writetrace("Successfully created snapshot for vmname" + vmname + "Snapshotname:: " + snapshot_point);
                    // setsize is the byte total of the whole backup across machines and serves as
                    // the denominator of the progress percentage.
                    long setsize = 0;

                    try
                    {
                        StreamReader sizereader = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervTotalSize.txt");
                        if (sizereader != null)
                        {
                            // Convert.ToInt64 turns a null line, from an empty file, into 0, which
                            // triggers the recomputation below.
                            setsize = Convert.ToInt64(sizereader.ReadLine());
                            sizereader.Close();
                        }
                    }
                    catch { }
                    // A missing, unreadable or zero total makes the size be recomputed from the
                    // list of machines.
                    if (setsize == 0)
                    {
                        // Fallback
                        writetrace("Calculating total size from vm_backup");
                        GetBackupTotalSize(hypervMachines, backupfolder, ref setsize);
                        writetrace(string.Format("Calculated total size from vm_backup : {0}", setsize));
                    }

                    // recentid_Tbl maps each copied disk path to the ID read from hyperguid.txt
                    // after its copy; these IDs are stored for the next incremental run.
                    Hashtable recentid_Tbl = new Hashtable();
                    // hypervdisk.exe and its exchange files hyperop.txt, hyperguid.txt and
                    // changefile.txt are all expected in the folder of this assembly.
                    string strDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    if (DifferentialBackup == "FULLBACKUP")
                    {
                        writetrace("Selected full_backup for vm" + vmname);
                        string parent_disk = "";
                        foreach (DictionaryEntry element in vhd_path_list_duplicate)
                        {

                            string key1 = element.Value.ToString();
                            // parent_disk lists every disk path of the machine, each followed by
                            // ch_6.
                            parent_disk = parent_disk + element.Key + ch_6.ToString();
                            string key_upd = element.Key.ToString();
                            // Each disk's chain is stored under its path with backslashes turned
                            // into spaces, so 'D:\VMs\a.vhdx' is written as 'D: VMs a.vhdx'.
                            key_upd = key_upd.Replace("\\", " ");
                            writeini(inifile, vmid, key_upd, element.Value.ToString());
                        }
                        writeini(inifile, vmid, "parent_disk", parent_disk);
                        string params1 = "";
                        // success turns false on a cancel or a failed disk; the outer loop then
                        // stops and the failure is written.
                        bool success = true;
                        bool Snapshot_found = false;
                        string multiple_disk = "";
                        // check_cancel_result carries a cancel seen in an inner loop out to the
                        // outer loop.
                        bool check_cancel_result = false;
                        string Disk_root = "";
                        string new_vhd = "";
                        bool hassnapshot = false;
                        // duplicate_parent collects every source path copied under its
                        // colon-stripped name, each preceded by ch_6, and is written as
                        // Duplicate_parent after the loop.
                        string duplicate_parent = "";
                        // temp_backupsize sums the bytes of this machine's finished disks, taken
                        // from HypervProgress.txt after each copy.
                        long temp_backupsize = 0;
                        // backupsize is the denominator of the percentage and starts as setsize.
                        long backupsize = setsize;

                        // sizereader1 is reused for every size and progress file read in this
                        // branch.
                        StreamReader sizereader1 = null;
                        // The stored total is read when the file exists. Otherwise the size
                        // computed above is kept.
                        if (File.Exists(ibLocalPath + "\\IBCOMMON\\HypervTotalSize.txt"))
                        {
                            sizereader1 = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervTotalSize.txt");
                        }
                        if (sizereader1 != null)
                        {
                            backupsize = Convert.ToInt64(sizereader1.ReadLine());
                            sizereader1.Close();
                        }

                        // Hashtable enumeration has no defined order, so disks are not necessarily
                        // copied in the order they were scanned.
                        foreach (DictionaryEntry element in vhd_path_list_duplicate)
                        {
                            if (check_cancel_result)
                            {
                                writetrace("Check for cancel returned true loop skip diskcolletion");
                                break;
                            }
                            // After a failure or cancel the outer loop stops, and the failure is
                            // written once more below.
                            if (!success)
                            {
                                writetrace("previous backup failed true loop skip diskcolletion");
                                break;
                            }
                            writetrace("full_backup for disk " + vmname);
                            // path_list is rebuilt for each disk: the disk itself comes first,
                            // then the files of its chain.
                            path_list.Clear();
                            string key1 = element.Key.ToString();
                            path_list.Add(key1);
                            int last_index = key1.LastIndexOf(@"\");
                            // Disk_root is the file name after the last backslash, so
                            // 'D:\VMs\a.vhdx' gives 'a.vhdx'.
                            Disk_root = key1.Substring(last_index + 1);
                            try
                            {
                                // Hashtable.Add throws on a duplicate key. The catch therefore
                                // flags two disks that share a file name. Once set, hassnapshot
                                // stays true for every later disk of this machine.
                                duplicate_check.Add(Disk_root, Disk_root);
                            }
                            catch (Exception)
                            {
                                hassnapshot = true;
                                writeini(inifile, vmid, "Duplicate_pfound", "true");
                            }
                            string key2 = element.Value.ToString();
                            // Separators are trimmed from both ends only when the value ends with
                            // ch_6. A leading separator on its own is left for the split, whose
                            // empty pieces are skipped.
                            if (key2.EndsWith(ch_6.ToString()))
                            {
                                key2 = key2.TrimEnd(ch_6);
                                key2 = key2.TrimStart(ch_6);
                            }
                            // A value equal to the disk path means the disk has no chain, so only
                            // the disk itself is copied.
                            if (key1 != key2)
                            {
                                // Regex.Split treats ch_6 as a pattern. Empty pieces, such as the
                                // one after a trailing separator, are skipped.
                                string[] key3 = Regex.Split(key2, ch_6.ToString());
                                for (int i = 0; i < key3.Length; i++)
                                {
                                    // Snapshot_found becomes true whenever the chain value differs
                                    // from the disk key, even if every split piece is empty. It is
                                    // never reset for later disks.
                                    Snapshot_found = true;
                                    if (key3[i] != "")
                                    {
                                        path_list.Add(key3[i]);
                                    }

                                }
                            }
                            // multiple_disk is not cleared between disks. Each write of vhdpath
                            // therefore lists every disk handled so far, each followed by the ch_6
                            // separator.
                            for (int i = 0; i < path_list.Count; i++)
                            {
                                multiple_disk = multiple_disk + path_list[i] + ch_6.ToString();
                            }
                            // vhdpath and Snapshot_found are rewritten after every disk, so the
                            // last write describes all disks handled.
                            writeini(inifile, vmid, "vhdpath", multiple_disk);
                            if (Snapshot_found)
                            {
                                writeini(inifile, vmid, "Snapshot_found", "true");
                            }
                            else
                            {
                                writeini(inifile, vmid, "Snapshot_found", "false");
                            }
                            // Cancel is checked before each disk copy starts.
                            for (int i = 0; i < path_list.Count; i++)
                            {
                                // A cancel before a copy writes failure and chk_cancel and leaves
                                // the inner loop; the outer loop then stops on
                                // check_cancel_result.
                                check_cancel_result = checkforcancel();
                                if (check_cancel_result)
                                {
                                    success = false;
                                    writetrace("Checkforcancel returned true");
                                }
                                if (check_cancel_result)
                                {
                                    writeini(inifile, vmid, "status", "failure");
                                    writeini(inifile, vmid, "chk_cancel", "true");
                                    break;
                                }
                                writetrace("full_backup for disk " + path_list[i]);
                                // backup_disk is the target file name inside the backup set,
                                // normally the result of getlastindexvhd.
                                string backup_disk = getlastindexvhd(path_list[i]);
                                string all_backupdisk = "";
                                // When names collide, the target is the source path with its
                                // colons removed, so "D:\VMs\a.vhdx" is stored as "D\VMs\a.vhdx"
                                // under the backup set. The folder from getdirindexvhd is created
                                // first so the tool can write there.
                                if (hassnapshot)
                                {
                                    duplicate_parent = duplicate_parent + ch_6.ToString() + path_list[i];
                                    string new_path = path_list[i];
                                    backup_disk = new_path.Replace(":", "");
                                    new_path = getdirindexvhd(backup_disk);
                                    Directory.CreateDirectory(backupsetfolder + "\\" + new_path);
                                }
                                // The fourth argument is empty here. The incremental path passes
                                // the change file in that slot, so only the listed blocks are
                                // copied there, while here the whole disk is copied.
                                params1 = "RawIO \"" + path_list[i] + "\" \"" + backupsetfolder + "\\" + backup_disk + "\" 4096 \"\"";
                                all_backupdisk = backup_disk + ch_6.ToString() + all_backupdisk;
                                // new_vhd grows by one target name per copied file, each preceded
                                // by ch_6, and is written as the Allvhds list after each
                                // successful copy.
                                new_vhd = new_vhd + ch_6.ToString() + backup_disk;
                                writetrace("New ParamsExe:: " + params1);
                                // An old hyperop.txt is deleted before the tool starts, so the
                                // check after it exits sees only this copy's result.
                                if ((File.Exists(strDir + @"\hyperop.txt")))
                                {
                                    File.Delete(strDir + @"\hyperop.txt");
                                }
                                Process ps = System.Diagnostics.Process.Start(new ProcessStartInfo(strDir + @"\hypervdisk.exe", params1)
                                {
                                    UseShellExecute = false, ErrorDialog = false, CreateNoWindow = true, Verb = "runas", RedirectStandardOutput = true
                                });
                                // Output is redirected and read asynchronously with no handler
                                // attached, so its lines are discarded.
                                ps.BeginOutputReadLine();
                                // The tool's window is hidden and its state is polled once a
                                // second until it exits. On cancel the process is killed, but the
                                // loop still waits for HasExited before going on.
                                do
                                {
                                    check_cancel_result = checkforcancel();
                                    if (check_cancel_result)
                                    {
                                        success = false;
                                        writetrace("Checkforcancel returned true");
                                        try
                                        {
                                            // Kill throws if the tool has already exited; that is
                                            // ignored, and the loop ends on HasExited.
                                            ps.Kill();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        // Any error while updating progress is ignored, so a
                                        // problem with a progress file never stops the copy.
                                        try
                                        {
                                            if (File.Exists(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt"))
                                            {
                                                long Progresssize = 0;
                                                long tempBackupsize = 0;

                                                // Without this file the earlier total counts as 0.
                                                if (File.Exists(ibLocalPath + "\\IBCOMMON\\HypervBackupSize.txt"))
                                                {
                                                    sizereader1 = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervBackupSize.txt");
                                                    if (sizereader1 != null)
                                                    {
                                                        tempBackupsize = Convert.ToInt64(sizereader1.ReadLine());
                                                        sizereader1.Close();
                                                    }
                                                }
                                                sizereader1 = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt");
                                                if (sizereader1 != null)
                                                {
                                                    // Overall progress adds three sizes: the size
                                                    // already recorded in HypervBackupSize.txt from
                                                    // earlier machines, the bytes of disks already
                                                    // finished for this machine, and the live byte count
                                                    // of the disk being copied. With backupsize 200 and
                                                    // a total of 50, the file receives 25. The multiply
                                                    // comes before the integer divide so small fractions
                                                    // are not lost.
                                                    Progresssize = tempBackupsize + temp_backupsize + Convert.ToInt64(sizereader1.ReadLine());
                                                    sizereader1.Close();
                                                }
                                                // This guard skips the percentage when the total is
                                                // zero, which would otherwise throw a
                                                // divide-by-zero.
                                                if (backupsize > 0)
                                                {
                                                    // The file is opened without append, so it always
                                                    // holds one line with the latest percentage.
                                                    StreamWriter sw1 = new StreamWriter(ibLocalPath + "\\IBCOMMON\\HypervProgressPercentage.txt", false);
                                                    if (sw1 != null)
                                                    {
                                                        sw1.WriteLine(Progresssize * 100 / backupsize);
                                                        sw1.Close();
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    // One-second interval for both the cancel check and the
                                    // progress update.
                                    Thread.Sleep(1000);
                                } while (!ps.HasExited);
                                // The exit code only goes to the trace.
                                writetrace("New Process:HyperVDisk,  value: " + Convert.ToString(ps.ExitCode));
                                // A cancel during the copy records failure and leaves the loop
                                // without reading hyperop.txt.
                                if (check_cancel_result)
                                {
                                    writeini(inifile, vmid, "status", "failure");
                                    writeini(inifile, vmid, "chk_cancel", "true");
                                    break;
                                }
                                // Success is read from the text the tool leaves in hyperop.txt.
                                // The exit code is only logged. A missing file or any text other
                                // than "success" fails the disk and stops the loop.
                                if ((File.Exists(strDir + @"\hyperop.txt")))
                                {
                                    // The file must hold exactly 'success', in any case. The text
                                    // is not trimmed here, so a trailing newline makes the check
                                    // fail.
                                    if (File.ReadAllText(strDir + @"\hyperop.txt").ToString().ToLower() == "success")
                                    {
                                        writetrace("Successfully completed full_backup for disk " + path_list[i]);
                                        writeini(inifile, vmid, "status", "success");
                                        writeini(inifile, vmid, "Backupcount", "1");

                                        writebackupvhd(backup_disk, vmid, inifile);
                                        // Each finished file records its source path in a section
                                        // named by its target name.
                                        writeini(inifile, backup_disk, "path", path_list[i]);
                                        writeini(inifile, "Allvhds", "list", new_vhd);
                                        if (File.Exists(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt"))
                                        {
                                            sizereader1 = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt");
                                            if (sizereader1 != null)
                                            {
                                                temp_backupsize += Convert.ToInt64(sizereader1.ReadLine());
                                                writetrace("new vhdBackupSize => " + temp_backupsize.ToString());
                                                sizereader1.Close();
                                            }
                                            try
                                            {
                                                // After the finished disk's bytes are folded into
                                                // temp_backupsize, the progress file is reset to 0.
                                                // The next disk then starts from zero and its bytes
                                                // are not counted twice.
                                                StreamWriter sw1 = new StreamWriter(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt", false);
                                                if (sw1 != null)
                                                {
                                                    sw1.WriteLine("0");
                                                    sw1.Close();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                writetrace(ex.Message);
                                            }
                                        }
                                        // Queried with no reference ID, size or change file;
                                        // afterwards hyperguid.txt is read as the file's current
                                        // ID.
                                        params1 = "GetVirtualDiskInformation \"" + path_list[i] + "\" \"\" \"\" \"\"";
                                        writetrace("New ParamsExe:: " + params1);
                                        executeprocess((strDir + @"\hypervdisk.exe"), params1, 0);
                                        if ((File.Exists(strDir + @"\hyperguid.txt")))
                                        {
                                            string recentid = File.ReadAllText(strDir + @"\hyperguid.txt");
                                            // Keyed by source path, so a path that appears under
                                            // two disks keeps the ID from its last copy.
                                            recentid_Tbl[path_list[i]] = recentid;
                                        }
                                    }
                                    else
                                    {
                                        writetrace("Failure of  full_backup for disk " + path_list[i]);
                                        writeini(inifile, vmid, "status", "failure");
                                        success = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    writetrace("Failure of  full_backup for disk " + path_list[i]);
                                    writeini(inifile, vmid, "status", "failure");
                                    success = false;
                                    break;
                                }
                            }
                        }
                        if (!success)
                        {
                            writeini(inifile, vmid, "status", "failure");
                            success = false;
                        }
                        else
                        {
                            long br_size = 0;
                            if (File.Exists(ibLocalPath + "\\IBCOMMON\\HypervBackupSize.txt"))
                            {
                                sizereader1 = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervBackupSize.txt");
                                if (sizereader1 != null)
                                {
                                    br_size = Convert.ToInt64(sizereader1.ReadLine());
                                    sizereader1.Close();
                                }
                            }
                            StreamWriter sw1 = null;
                            // Opened without append, so the file is replaced by the new total.
                            sw1 = new StreamWriter(ibLocalPath + "\\IBCOMMON\\HypervBackupSize.txt", false);
                            if (sw1 != null)
                            {
                                // A full run adds the whole disk size of this machine to the
                                // running total kept for all machines.
                                sw1.WriteLine(br_size + backup_size_disk);
                                sw1.Close();
                            }
                        }
                        List<string> path1 = new List<string>();
                        Hashtable after_snap_path_list = new Hashtable();
                        GetVMMachinesvhdrecursive(vmname, vmid, ref after_snap_path_list);
                        if (!comparehashtable(changeid_Tbl, after_snap_path_list))
                        {
                            writeini(inifile, vmid, "othersnapshot_found", "failure");
                            writeini(inifile, vmid, "status", "failure");
                        }
                        writeini(inifile, vmid, "Duplicate_parent", duplicate_parent);
                        // Only snapshotId is set on the HypervDiskData; the returned reference
                        // points are what the disk IDs are matched against.
                        path1 = convert_referencepoint(new HypervDiskData { snapshotId = snapshot_point }, vmid);
                        // Change IDs are saved only when at least one disk yielded an ID and the
                        // checkpoint gave at least one reference point. Otherwise the whole run is
                        // marked failure.
                        if (((recentid_Tbl.Count > 0) && (path1.Count > 0)))
                        {
                            // Every disk ID is compared with every reference point, so a disk
                            // matching several points writes the same key more than once.
                            foreach (DictionaryEntry element in recentid_Tbl)
                            {
                                string recentid = element.Value.ToString();
                                string recentid_test = "";
                                string pathid_test = "";
                                for (int check_cd = 0; check_cd < path1.Count; check_cd++)
                                {
                                    // IDs are matched only on the part before the last colon, so
                                    // "x:12" and "x:34" both compare as "x". recentid_test and
                                    // pathid_test keep their previous value when no colon is
                                    // present.
                                    int last_index = recentid.LastIndexOf(":");
                                    if (last_index > 0)
                                    {
                                        recentid_test = recentid.Substring(0, last_index);
                                    }
                                    int last_index1 = path1[check_cd].LastIndexOf(":");
                                    if (last_index1 > 0)
                                    {
                                        pathid_test = path1[check_cd].Substring(0, last_index1);
                                    }
                                    // When neither string has a colon, both test values are still
                                    // empty and compare equal, so the ID is written.
                                    if (recentid_test == pathid_test)
                                    {
                                        // The key is the disk path with its backslashes removed.
                                        // The incremental run looks it up with the same Replace,
                                        // so the two must stay in step. Keys written with spaces
                                        // earlier belong to a different set.
                                        string key_new = element.Key.ToString().Replace("\\", "");
                                        writeini(inifile, vmid, key_new, recentid);
                                    }
                                    // With a snapshot chain present, an empty ID is still written,
                                    // so the disk key exists in the ini file even without a usable
                                    // ID.
                                    if (Snapshot_found && recentid == "")
                                    {
                                        writeini(inifile, vmid, element.Key.ToString().Replace("\\", ""), recentid);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when no disk produced an ID or the checkpoint returned no
                            // reference points.
                            writeini(inifile, vmid, "status", "failure");
                            writetrace("changed ID count " + Convert.ToString(path1.Count));
                            success = false;
                        }
                    }
                    else//INCREMENTAL BACKUP
                    {
                        bool inc_success = true;
                        bool check_cancel_result = false;
                        // vhdnotpresent_size is the size of what the backup set already holds, as
                        // measured by total_filesize_vhd.
                        long vhdnotpresent_size = 0;
                        // Any other mode ends this branch with no copy and no status written.
                        if (DifferentialBackup == "INCBACKUP")
                        {
                            writetrace("Enetered INCBACKUP  for vmname" + vmname);
                            writetrace("Enetered INCBACKUP  for vmid" + vmid);
                            // As on a full run, each disk's chain is stored again under its
                            // space-separated path, so the ini file follows the current layout.
                            foreach (DictionaryEntry element in vhd_path_list_duplicate)
                            {
                                string key1 = element.Value.ToString();
                                string key1_upd = element.Key.ToString();
                                key1_upd = key1_upd.Replace("\\", " ");
                                writeini(inifile, vmid, key1_upd, element.Value.ToString());

                            }
                            // backup_size_disk is zeroed and recomputed for the current chain
                            // before it is compared with the stored set.
                            backup_size_disk = 0;
                            getbackupsetsize(vhd_path_list_duplicate);
                            try
                            {
                                writetrace("calculating backupfolder directory size");
                                DirectoryInfo dInfo = new DirectoryInfo(backupfolder);
                                // If the backup set cannot be measured, the method returns without
                                // writing a status.
                                vhdnotpresent_size = total_filesize_vhd(backupfolder,false);
                            }
                            catch (Exception ex)
                            {
                                writetrace("Error in directory dInfo"+ex.ToString());
                                return;
                            }
                            writetrace("Total backupset folder size "+Convert.ToString(vhdnotpresent_size));
                            {
                                long requiredspace = 0;
                                try
                                {
                                    // Only the growth beyond the existing backup set must fit.
                                    // With disks of 100 GB and 80 GB already stored, 20 GB is
                                    // required. Zero or less skips the free-space check.
                                    requiredspace = backup_size_disk - vhdnotpresent_size;
                                    writetrace("requiredspace in INCbackup" + Convert.ToString(requiredspace));
                                }
                                catch(Exception ex)
                                {
                                    writetrace("error in requiredspace"+ex.ToString());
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
                                            // This uses the same three-character drive root as a
                                            // full run. If the query fails, freespace_drive stays
                                            // 0, and the check below fails whenever space is
                                            // needed.
                                            DriveInfo dInfo = new DriveInfo(backupfolder.Substring(0, 3));
                                            freespace_drive = dInfo.AvailableFreeSpace;
                                            writetrace("freespace_drive size in INC Backupof drive " + backupfolder.Substring(0,3)+"::"+Convert.ToString(freespace_drive));
                                        }
                                        catch(Exception ex)
                                        {
                                            writetrace("error in getting freespace for Inc BackUP " + ex.ToString());
                                        }
                                    }
                                    try
                                    {
                                        writetrace("freespace_drive in INCbackup" + Convert.ToString(freespace_drive));
                                        // Returning here, after the checkpoint exists, skips the
                                        // copy, the post-copy chain check and the ID writes; the
                                        // finally block still runs.
                                        if (freespace_drive < requiredspace)
                                        {
                                            writetrace("freespace is lessthan the required space for backup in INC backup skipping the backup");
                                            writeini(inifile, vmid, "status", "failure");
                                            return;
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        writetrace("error in getting freespace for Inc BackUP " + ex.ToString());
                                    }
                                }
                                // Starts false for this run; the first disk with a chain sets it,
                                // and it stays set for the remaining disks.
                                bool Snapshot_found = false;
                                // changeid_size sums the bytes of this machine's finished
                                // incremental copies, read from HypervProgress.txt after each one.
                                long changeid_size = 0;
                                foreach (DictionaryEntry element in vhd_path_list_duplicate)
                                {
                                    path_list.Clear();
                                    // A cancel seen after the previous disk stops the loop here
                                    // and marks the run failed.
                                    if (check_cancel_result)
                                    {
                                        inc_success = false;
                                        writetrace("Checkforcancel true return fromm loop diskcollection");
                                        break;
                                    }
                                    if (!inc_success)
                                    {
                                        writetrace("previous backup failed true loop skip diskcolletion in INCBackup");
                                        break;
                                    }
                                    // Snapshot_found from the previous run decides the selection.
                                    // Without a chain every disk is taken. With one, only disks
                                    // that already have a stored change ID are taken.
                                    string snapshot_check = readini(inifile, vmid, "Snapshot_found", "");
                                    string key1 = element.Key.ToString();
                                    string path = getdirindexvhd(key1);
                                    if (snapshot_check != "true")
                                    {
                                        path_list.Add(key1);
                                    }
                                    // With a chain on record, a disk is taken only if an ID is
                                    // stored under its path without backslashes, so
                                    // 'D:\VMs\a.vhdx' is looked up as 'D:VMsa.vhdx'.
                                    if (snapshot_check == "true")
                                    {
                                        string key_element = key1.Replace("\\", "");
                                        string checkready = readini(inifile, vmid, key_element, "");

                                        if (checkready != "")
                                        {
                                            path_list.Add(key1);
                                        }
                                    }
                                    string key2 = element.Value.ToString();
                                    if (key2.EndsWith(ch_6.ToString()))
                                    {
                                        key2 = key2.TrimEnd(ch_6);
                                        key2 = key2.TrimStart(ch_6);
                                    }
                                    // Chain files are appended after the disk exactly as on a full
                                    // run.
                                    if (key1 != key2)
                                    {
                                        string[] key3 = Regex.Split(key2, ch_6.ToString());
                                        for (int i = 0; i < key3.Length; i++)
                                        {
                                            Snapshot_found = true;
                                            if (key3[i] != "")
                                            {
                                                path_list.Add(key3[i]);
                                            }
                                        }
                                    }
                                    // Only true is ever written here, so an earlier true stays in
                                    // the ini file.
                                    if (Snapshot_found)
                                    {
                                        writeini(inifile, vmid, "Snapshot_found", "true");
                                    }
                                    // Each disk and chain file is queried and copied on its own,
                                    // using the ID stored under its own key.
                                    foreach (string key3 in path_list)
                                    {
                                        // The stored ID is read for every file, chain files
                                        // included, under its backslash-free key, and becomes
                                        // checkready.
                                        string key_element = key3.Replace("\\", "");
                                        string checkready = readini(inifile, vmid, key_element, "");
                                        // checkready is the change ID stored by the previous run.
                                        // It is passed to the tool as the reference point for
                                        // listing changed blocks.
                                        if (!Snapshot_found || (!(checkready == "")))
                                        {
                                            string pendingvhdsize = "";
                                            string pend_path = "";
                                            // Fills pendingvhdsize with the file's size. An empty
                                            // size skips the change query, which then fails the
                                            // file below.
                                            GetVirtualHardDiskInfo_ForBackup(key3, ref pendingvhdsize, ref pend_path);
                                            // A stale change file is removed first so the
                                            // existence check after the query reflects only this
                                            // run.
                                            if ((File.Exists(strDir + @"\changefile.txt")))
                                            {
                                                File.Delete(strDir + @"\changefile.txt");
                                            }
                                            bool changefile_skip = false;
                                            if (pendingvhdsize.Length > 0)
                                            {
                                                writetrace(" vhdfullsize " + key3 + " ::" + pendingvhdsize);
                                                // The arguments are the file, the stored ID, its
                                                // size and the change file to write; the ID and the
                                                // size go unquoted.
                                                string params1 = "GetVirtualDiskInformation \"" + key3 + "\" " + checkready + " " + pendingvhdsize + " \"" + strDir + "\\changefile.txt\"";
                                                writetrace("INCbackup  GetVirtualDiskInformation commandline " + params1);
                                                int exitcode = executeprocess((strDir + @"\hypervdisk.exe"), params1, 0);
                                                if ((File.Exists(strDir + @"\hyperop.txt")))
                                                {
                                                    if (File.ReadAllText(strDir + @"\hyperop.txt").ToString().ToLower() == "success")
                                                    {
                                                        writetrace("GetVirtualDiskInformation for vhd/vhdx status ::" + key3+" ::success");
                                                        // changefile_skip set to true means the query
                                                        // reported success; the copy below needs it.
                                                        changefile_skip = true;
                                                    }
                                                    else
                                                    {
                                                        writetrace("GetVirtualDiskInformation for vhd/vhdx status ::" + key3 + " ::failure");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                writetrace("unable to get vhdfullsize " + key3);
                                            }
                                            // The status file is removed after the query so the
                                            // check that follows the copy cannot read this query's
                                            // result.
                                            if ((File.Exists(strDir + @"\hyperop.txt")))
                                            {
                                                try
                                                {
                                                    File.Delete(strDir + @"\hyperop.txt");
                                                }
                                                catch(Exception ex)
                                                {
                                                    writetrace("error in deleting hyperop.txt file " + ex.ToString());
                                                }
                                            }
                                            // The copy runs only when the query reported success
                                            // and produced a change file. Anything else fails the
                                            // machine and stops the loop.
                                            if (changefile_skip && (File.Exists(strDir + @"\changefile.txt")))
                                            {
                                                writetrace("Enetered INCBACKU changefile" + strDir + @"\changefile.txt");
                                                string backup_disk = getlastindexvhd(key3);
                                                // This reuses the colon-stripped name when the path
                                                // was stored as a duplicate, so the changed blocks
                                                // land in the same file the full backup wrote.
                                                if(checkforduplicatepath(inifile, vmid, key3))
                                                {
                                                    backup_disk = key3.Replace(":", "");
                                                }
                                                string params2 = "RawIO \"" + key3 + "\" \"" + backupsetfolder + "\\" + backup_disk + "\" 4096 \"" + strDir + @"\changefile.txt" + "\"";
                                                writetrace("INCbackup   commandline " + params2);
                                                // changeid_size, the bytes already finished for this
                                                // machine, is passed along with the copy.
                                                int exitcode = executeprocess((strDir + @"\hypervdisk.exe"), params2, changeid_size);
                                                if ((File.Exists(strDir + @"\hyperop.txt")))
                                                {
                                                    if (File.ReadAllText(strDir + @"\hyperop.txt").ToString().ToLower() == "success")
                                                    {
                                                        writetrace("Successfully completed INCBACKUP for vmname" + vmname);
                                                        writetrace("Successfully completed INCBACKUP for path" + key3);
                                                        // status is written per file, so a later file's
                                                        // failure overwrites this success.
                                                        writeini(inifile, vmid, "status", "success");
                                                        writebackupvhd(backup_disk, vmid, inifile);
                                                        StreamReader sizereader = null;
                                                        try
                                                        {
                                                            if (File.Exists(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt"))
                                                            {
                                                                sizereader = new StreamReader(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt");
                                                                if (sizereader != null)
                                                                {
                                                                    changeid_size += Convert.ToInt64(sizereader.ReadLine());
                                                                    sizereader.Close();
                                                                }
                                                                // As in the full path, the finished disk's bytes
                                                                // move into changeid_size and the file is zeroed.
                                                                // This keeps each disk counted once.
                                                                StreamWriter sw1 = new StreamWriter(ibLocalPath + "\\IBCOMMON\\HypervProgress.txt", false);
                                                                if (sw1 != null)
                                                                {
                                                                    sw1.WriteLine("0");
                                                                    sw1.Close();
                                                                }
                                                            }
                                                        }
                                                        catch (Exception) {};

                                                        // The new ID is queried right after the copy; it
                                                        // reaches recentid_Tbl only if hyperguid.txt exists.
                                                        string params1 = "GetVirtualDiskInformation \"" + key3 + "\" \"\" \"\" \"\"";
                                                        writetrace("INCbackup   GetVirtualDiskInformation recentid  " + params1);
                                                        int exitcode1 = executeprocess((strDir + @"\hypervdisk.exe"), params1, 0);
                                                        // Cancel is checked after each incremental disk
                                                        // finishes, not while its copy runs.
                                                        check_cancel_result = checkforcancel();
                                                        if (check_cancel_result)
                                                        {
                                                            writeini(inifile, vmid, "status", "failure");
                                                            inc_success = false;
                                                            writeini(inifile, vmid, "status", "failure");
                                                            writeini(inifile, vmid, "chk_cancel", "true");
                                                            // The break leaves only the inner loop; the outer
                                                            // loop stops at its cancel check before the next
                                                            // disk.
                                                            break;
                                                        }
                                                        if ((File.Exists(strDir + @"\hyperguid.txt")))
                                                        {
                                                            string recentid = File.ReadAllText(strDir + @"\hyperguid.txt");
                                                            writetrace("INCbackup   GetVirtualDiskInformation guid  " + recentid);
                                                            // Keyed by the file path, the same key the matching
                                                            // loop below turns into the ini key.
                                                            recentid_Tbl[key3] = recentid;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        writetrace("Failure of   INCBACKUP for vmname" + vmname);
                                                        writetrace("Failure of   INCBACKUP for path" + key3);
                                                        writeini(inifile, vmid, "status", "failure");
                                                        inc_success = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // A missing hyperop.txt after the copy counts as a
                                                    // failed file.
                                                    writeini(inifile, vmid, "status", "failure");
                                                    inc_success = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the query failed or produced no
                                                // change file.
                                                writetrace("Failure of   getvirtualdisk information failed for vmname" + vmname);
                                                writeini(inifile, vmid, "status", "failure");
                                                inc_success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!inc_success)
                                {
                                    writeini(inifile, vmid, "status", "failure");
                                    inc_success = false;
                                }
                                else
                                {
                                    // An incremental run adds only the growth over the existing
                                    // set to the cumulative size file. A full run adds the whole
                                    // disk size.
                                    backup_df_size += backup_size_disk - vhdnotpresent_size;
                                    long br_size = 0;
                                    if (File.Exists(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt"))
                                    {
                                        StreamReader sizereader = new StreamReader(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt");
                                        if (sizereader != null)
                                        {
                                            br_size = Convert.ToInt64(sizereader.ReadLine());
                                            sizereader.Close();
                                        }
                                    }
                                    StreamWriter sw1 = null;
                                    sw1 = new StreamWriter(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt", false);
                                    if (sw1 != null)
                                    {
                                        sw1.WriteLine(br_size + backup_df_size);
                                        sw1.Close();
                                    }

                                    // A full run resets Backupcount to 1 and each incremental run
                                    // adds one. A non-numeric value throws and is handled by the
                                    // outer catch.
                                    string backupcount = readini(inifile, vmid, "Backupcount", "");
                                    // An empty or missing count starts at 1.
                                    if (backupcount.Length > 0)
                                    {
                                        int count = Convert.ToInt32(backupcount);
                                        count++;
                                        writeini(inifile, vmid, "Backupcount", count.ToString());
                                    }
                                    else
                                    {
                                        writeini(inifile, vmid, "Backupcount", "1");
                                    }
                                }
                                List<string> path1 = new List<string>();
                                Hashtable after_snap_path_list = new Hashtable();
                                GetVMMachinesvhdrecursive(vmname, vmid, ref after_snap_path_list);
                                if (!comparehashtable(changeid_Tbl, after_snap_path_list))
                                {
                                    writeini(inifile, vmid, "othersnapshot_found", "failure");
                                    writeini(inifile, vmid, "status", "failure");
                                }
                                path1 = convert_referencepoint(new HypervDiskData { snapshotId = snapshot_point }, vmid);
                                // This condition counts scanned disks rather than IDs read. With
                                // reference points present, the loop below writes only the IDs
                                // that were read.
                                if (((vhd_path_list_duplicate.Count > 0) && (path1.Count > 0)))
                                {
                                    // Matching and key format are the same as on a full run, so
                                    // the next run finds each ID under the path without
                                    // backslashes.
                                    foreach (DictionaryEntry element in recentid_Tbl)
                                    {
                                        string recentid = element.Value.ToString();
                                        string recentid_test = "";
                                        string pathid_test = "";
                                        for (int check_cd = 0; check_cd < path1.Count; check_cd++)
                                        {
                                            int last_index = recentid.LastIndexOf(":");
                                            if (last_index > 0)
                                            {
                                                recentid_test = recentid.Substring(0, last_index);
                                            }
                                            int last_index1 = path1[check_cd].LastIndexOf(":");
                                            if (last_index1 > 0)
                                            {
                                                pathid_test = path1[check_cd].Substring(0, last_index1);
                                            }
                                            if (recentid_test == pathid_test)
                                            {
                                                string key1_upd = element.Key.ToString().Replace("\\", "");
                                                writeini(inifile, vmid, key1_upd, recentid);
                                            }
                                            if (Snapshot_found && recentid == "")
                                            {
                                                writeini(inifile, vmid, element.Key.ToString().Replace("\\", ""), recentid);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    writeini(inifile, vmid, "status", "failure");
                                    writetrace("changed ID count " + Convert.ToString(path1.Count));
                                    inc_success = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the export failed, the space check failed, or no checkpoint
                    // name came back.
                    writetrace("Failed to create snapshot for vmname" + vmname);
                    writeini(inifile, vmid, "status", "failure");
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in vm_backup function" + ex.ToString());
                // error gets the exception's message; no failure status is written on this path.
                error = ex.Message;
            }
            finally
            {
                // This runs on every exit path, including the early returns and any exception
                // caught below. It passes true where the entry call passed false, so the two calls
                // bracket the whole backup.
                IsRecoveryCheckPointExist(vmname, vmid, true);
            }
        }

        /// <summary>
        /// Runs the change query for one disk and returns true only when hyperop.txt reads success
        /// and changefile.txt exists afterwards. The disk, the ID, the capacity and the change file
        /// are passed to hypervdisk.exe in the same order as in vm_backup's incremental query.
        /// </summary>
        public static bool GetIncrementalChanges(string DiskPath, long capacity, string cbtId, ref bool nchange)
        {
            // The shared abort flag is cleared at the start of every call.
            abort = false;

            // Blank or whitespace IDs throw outside the try, so the caller sees the exception
            // instead of a false result.
            if (String.IsNullOrWhiteSpace(cbtId))
                throw new ArgumentNullException("cbtId");

            try
            {
                // The tool and both exchange files are found beside the executing assembly, as in
                // vm_backup.
                string strDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string ChangefileTextPath = System.IO.Path.Combine(strDir, "changefile.txt");
                // ChangefilePath holds the hyperop.txt status file; the change list itself is
                // ChangefileTextPath.
                string ChangefilePath = System.IO.Path.Combine(strDir, "hyperop.txt");
                // A stale change file is removed so the existence check below reflects only this
                // call.
                if (File.Exists(ChangefileTextPath))
                {
                    File.Delete(ChangefileTextPath);
                }

                // The ID goes unquoted, so an ID containing a space would reach the tool as two
                // arguments.
                string cmdLine = "GetVirtualDiskInformation \"" + DiskPath + "\" " + cbtId + " " + capacity.ToString() + " \"" + ChangefileTextPath + "\"";
                writetrace("New ParamsExe:: " + cmdLine);
                // The exit code is not used; the result is judged only from the two files.
                executeprocess(System.IO.Path.Combine(strDir, "hypervdisk.exe"), cmdLine, 0);

                if (!System.IO.File.Exists(ChangefilePath))
                {
                    writetrace("Status file not found: hyperop.txt");
                    return false;
                }

                // The status text is trimmed and lower-cased before the comparison.
                if (System.IO.File.ReadAllText(ChangefilePath).Trim().ToLower() != "success")
                {
                    writetrace("GetVirtualDiskInformation for vhd/vhdx status::" + DiskPath + "::failure");
                    return false;
                }

                writetrace("GetVirtualDiskInformation for vhd/vhdx status::" + DiskPath + "::success");

                if (!System.IO.File.Exists(ChangefileTextPath))
                {
                    writetrace("Change file not found: changefile.txt");
                    return false;
                }

                writetrace("Entered INCBackup changefile "+ ChangefileTextPath);
                // Only the number of entries read from the change file is used.
                List<ChangeData> data = vmbackup.ReadChangeFile(ChangefileTextPath);

                // nchange is true when the change file lists no changed ranges. It is left
                // untouched on every false return.
                nchange = (data.Count == 0);
                return true;
            }
            catch (Exception ex)
            {

                writetrace("exception in GetIncrementalChanges Function hyperv " + ex.Message);
                // Any exception, including one from reading the change file, is traced and returns
                // false.
                return false;
            }
        }

    }
}
