/*
 * Backs up one Hyper-V virtual machine's disks into a folder, running either a full copy or an
 * incremental copy of changed blocks, and records each step's outcome in a per-VM ini file inside
 * that folder. vm_backup walks the machine's disk tree through WMI helpers and stops on
 * duplicate-named or missing disks. It then asks getFull_IncStatus which mode applies, and for a
 * full run rebuilds the folder, exports the configuration and checks free space before a
 * checkpoint is created. Disk copies are done by hypervdisk.exe, started from the assembly's
 * directory, whose verdicts come back through hyperop.txt, hyperguid.txt and changefile.txt there,
 * while byte counters and progress pass through text files under IBCOMMON. After the copies,
 * per-disk IDs matched to the checkpoint's reference points are stored in the ini, and a later
 * incremental run reads them back as its starting points.
 */
using System;
using System.Management;
using System.Management.Automation;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Hyperv
{
  public partial class vmbackup
  {
   /// <summary>
   /// Backs up one VM into backupfolder, which also holds the Hypervbackup.ini state file. error is
   /// set only for a duplicate child name, a missing disk or an exception. Other failures leave
   /// error untouched: most of them write status=failure to the ini, while some early returns write
   /// nothing, so callers learn the outcome from the ini. hypervMachines is only passed to
   /// GetBackupTotalSize, when HypervTotalSize.txt yields no usable total.
   /// </summary>
   public void vm_backup(string vmname, string vmid, string backupfolder,ref string error, List<string> hypervMachines)
        {
            try
            {
                    writetrace("Entered vm_backup for vmname " +vmname);
                    writetrace ("Entered vm_backup for vmid "+vmid);
                    string checkforsnapexist = backupfolder;
                    if (checkforsnapexist.EndsWith("\\"))
                    {
                        checkforsnapexist = checkforsnapexist.TrimEnd('\\');
                    }
                    int checkforsnapexistlen = checkforsnapexist.LastIndexOf('\\');
                    if (checkforsnapexistlen > 0)
                    {
                        checkforsnapexist = checkforsnapexist.Substring(0, checkforsnapexistlen - 1);
                        checkforsnapexist = checkforsnapexist + "\\IDHypervsummary.ini";
                    }
                    List<string> vhds = new List<string>();
                    string prev_backupTime = "";
                    string prev_status = "";
                    string snap_count = "";
                    string folder_name = backupfolder; string rec_snap = "";
                    // recvhdconvert receives the disk map from the walks below, totalVdisks the
                    // disk tree captured right after the checkpoint, and vhdnames the bare file
                    // names seen during a full copy, used to spot duplicates.
                    Hashtable recvhdconvert = new Hashtable();
                    Hashtable totalVdisks = new Hashtable();
                    Hashtable vhdnames = new Hashtable();
                    // Only the incremental branch adds this value to HypervBackupSize.txt; the
                    // full branch adds backup_size_disk to that file directly.
                    Int64 backup_size_inside = 0;
                    // Root of the IBCOMMON text files (HypervTotalSize.txt, HypervBackupSize.txt,
                    // HypervProgress.txt, HypervProgressPercentage.txt) that hold the shared byte
                    // counters and progress used below.
                    string iblocalpath = get_iblocalpath();
                    // Every readini and writeini call below targets this file, mostly in a section
                    // named after vmid. It sits inside the backup folder, so the full-backup
                    // branch removes it along with the folder and rebuilds it from scratch.
                    string checkforsnapexistvm = folder_name + "\\Hypervbackup.ini";
                    // Called here with false and used only for a trace; the finally block calls it
                    // again with true on every exit path.
                    if (IsRecoveryCheckPointExist(vmname, vmid, false))
                    {
                        writetrace ("Recovery snapshot found");
                    }
                    // Field shared with the disk helpers: it is cleared before the walks below and
                    // tested after them, so a true value left by an earlier VM cannot fail this
                    // one.
                    ndisknot_found = false; 
                    writetrace ("Going for getvmrec : "+vmname+" "+vmid);
                    // Both calls fill the same map, keyed by disk path. The list returned by the
                    // second call is cleared before each use further down, so the map is what
                    // drives both copy loops.
                    GetVMMachinesvhdrecursive(vmname, vmid,ref recvhdconvert);
                    writetrace (string.Format("count1 : {0}",recvhdconvert.Count));
                    vhds = GetVMMachines_Path(@"\root\virtualization\v2", vmid, ref recvhdconvert);
                    // Created here, before the checks below write their failure flags into the ini
                    // inside it.
                    if (!Directory.Exists(folder_name))
                        Directory.CreateDirectory(folder_name);
                    Hashtable recvmtemp = new Hashtable();
                    // Shallow copy used as the disk map for the rest of the method. Each key is a
                    // disk path, and each value is either that same path or that disk's chain of
                    // related disk paths joined by the ch_6 separator, as the copy loops compare
                    // below.
                    recvmtemp = (Hashtable)recvhdconvert.Clone();
                    writetrace (string.Format("count2 : {0}",recvmtemp.Count));
                    // Two chained disks with the same name abort the whole backup: flags go to the
                    // ini, error is set, and the method returns, after which the finally block
                    // still runs.
                    if (checking_for_childdup(recvmtemp))
                    {
                        writetrace("Duplicate name child snapshot found skipping backup");
                        error = "Duplicate name child snapshot found skipping backup";
                        writeini(checkforsnapexistvm, vmid, "Multiple_name_vhd", "true");
                        writeini(checkforsnapexistvm, vmid, "status", "failure");
                        return;
                    }
                    // Unlike the check above, a name clash between parent and child is only
                    // flagged; the backup goes on.
                    bool childpresent = checkforduplicateparent_child(recvmtemp);
                    if(childpresent)
                    {
                    writetrace("Duplicate name child snapshotfound");
                    writeini(checkforsnapexistvm, vmid, "Duplicate_Child_snap", "true");
                    }
                    // A true value left by the disk walk ends the run before any checkpoint
                    // exists, with Disk_error and status=failure written and error set.
                    if (ndisknot_found)
                    {
                        writetrace ("Disk not found error");
                        error = "Disk not found error";
                        writeini(checkforsnapexistvm, vmid, "Disk_error", "true");
                        writeini(checkforsnapexistvm, vmid, "status", "failure");
                        return;
                    }
                    // Fills prev_backupTime with the mode to run. Only FULLBACKUP and INCBACKUP
                    // are handled below; any other value still creates the checkpoint but copies
                    // no disk.
                    getFull_IncStatus(vmname, vmid, checkforsnapexistvm, vmid, ref prev_backupTime,ref prev_status, recvmtemp,folder_name,ref snap_count);
                    bool exportstatus=false;
                    // A full run starts from an empty folder. If the folder still exists after
                    // DeleteBackupsetfolder, the method returns with only a trace and no status
                    // written.
                    if (prev_backupTime == "FULLBACKUP")
                    {
                        if(Directory.Exists(backupfolder))
                        {
                        DeleteBackupsetfolder(backupfolder);
                        }
                        if (!Directory.Exists(backupfolder))
                            Directory.CreateDirectory(backupfolder);
                        else
                        {
                            writetrace("unable to delete the directory");
                            return;
                        }

                        // Written a second time because the ini holding the earlier flag lived
                        // inside the folder that was just removed.
                        if (childpresent)
                        {
                            writetrace("Duplicate name child snapshotfound");
                            writeini(checkforsnapexistvm, vmid, "Duplicate_Child_snap","true");
                        }

                        // These take the new ini path, so they must follow the folder rebuild
                        // above.
                        getvirtualmachinegeneration(vmid, vmname, checkforsnapexistvm);
                        getvirtualharddiskdrive(vmid, vmname, checkforsnapexistvm);
                                string rec_snapt = "";
                                // Exports the VM configuration into the configuration subfolder.
                                // rec_snapt comes back from the export and is only used to mark
                                // the snapshot type below.
                                exportstatus = exportsnapshot(vmname,vmid, folder_name + "\\configuration",checkforsnapexistvm,ref rec_snapt);
                                if (exportstatus)
                                {
                                    writetrace("exportsnapshot successfully backedup");
                                    writeini(checkforsnapexistvm, "Exportstatus", "Status", "true");
                                } 
                        // Runs whether or not the export succeeded; a failed export is handled
                        // through exportstatus, which keeps the checkpoint from being created.
                        Write_Configfile(folder_name + "\\configuration", checkforsnapexistvm);
                        // A returned name longer than one character marks the set as Recovery in
                        // the ini; the run continues past this point.
                        if (rec_snapt.Length > 1)
                        {
                          writeini(checkforsnapexistvm, "Exportstatus", "Snapshottype", "Recovery");
                          writetrace("Recovery snapshot found, skipping the backup");
                        }

                        // The VMDET section identifies the machine the set belongs to: name, ID,
                        // configuration version and, below, the host name.
                        writetrace (" Updating Ini with Name:: " + vmname);
                        writeini(checkforsnapexistvm, "VMDET", "Name", vmname);
                        writeini(checkforsnapexistvm, "VMDET", "VID", vmid);
                        string something = "";
                        string configversion = get_VmConfigurationVersion(vmid,ref something);
                        writeini(checkforsnapexistvm, "VMDET", "Configversion", configversion);
                        // something receives any error text from the version query; the version is
                        // still written, and the error is only traced.
                        if(something.Length > 0)
                        {
                        writetrace("ERRor in config version "+something);
                        }
                        // A failure to read the machine name is ignored so it cannot abort the
                        // backup.
                        try
                        {
                        string compname = System.Environment.MachineName;
                        writeini(checkforsnapexistvm, "VMDET", "CompName", compname);
                        }
                        catch(Exception) {}
                        
                    }
                    else
                    exportstatus = true;
                    // Incremental runs do no export and count as passed. A false value here
                    // records Exportstatus=false, and it also keeps CreateSnapshot_list from
                    // running, so rec_snap stays empty and the run ends in the failure branch at
                    // the bottom.
                    if(!exportstatus)
                    {
                        writetrace("Export of config files failed, skipping the backup");
                        writeini(checkforsnapexistvm, "Exportstatus", "Status", "false");
                    }
                    if (prev_backupTime == "FULLBACKUP")
                    {
                        // A full run needs room for every disk: backup_size_disk is zeroed and
                        // then filled by getbackupsetsize from the disk map. For a local folder
                        // such as D:\Backups\VM1 the first three characters, D:\, name the drive;
                        // a UNC folder starting with two backslashes goes through FreeSpace
                        // instead.
                        backup_size_disk = 0;
                        getbackupsetsize(recvmtemp);
                        backup_size_inside += backup_size_disk;
                        writetrace(string.Format("Total data size inside: {0}, disksize: {1}", backup_size_inside, backup_size_disk));
                        Int64 freespace_drive = 0;
                        if (backupfolder.StartsWith(@"\\"))
                        {
                            freespace_drive = FreeSpace(backupfolder);
                        }
                        else
                        {
                            DriveInfo drive = new DriveInfo(backupfolder.Substring(0, 3));
                            freespace_drive = drive.AvailableFreeSpace;
                        }
                        // For example, 500 GB of disks against 400 GB free turns exportstatus
                        // false, so no checkpoint is taken and the set is recorded as failed.
                        if (freespace_drive < backup_size_disk)
                        {
                            writetrace("Backup of disk failed due to freespace, skipping the backup");
                            writetrace("Backup of disk failed due to freespace of drive" + backupfolder.Substring(0, 3) + "::" + Convert.ToString(freespace_drive));
                            exportstatus = false;
                        }
                    }
                    // CreateSnapshot_list fills rec_snap with the new checkpoint's name.
                    // totalVdisks captures the disk tree right after it, to be compared with a
                    // fresh walk once the copies finish.
                    if (exportstatus)
                    {
                        CreateSnapshot_list(vmid, checkforsnapexistvm, ref rec_snap);
                        GetVMMachinesvhdrecursive(vmname, vmid, ref totalVdisks);
                    }
                    // A name of more than three characters is taken to mean the checkpoint exists;
                    // anything shorter skips all copying and writes status=failure.
                    if (rec_snap.Length > 3)
                    {
                        writetrace("Successfully created snapshot for vmname" + vmname + "Snapshotname:: " + rec_snap);
                        Int64 totalbackupsize = 0;
                        // Any error reading the total, including a missing file, is swallowed and
                        // leaves 0, which triggers the recalculation below.
                        try
                        {
                            StreamReader totalFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervTotalSize.txt");
                            if (totalFile != null)
                            {
                                totalbackupsize = Convert.ToInt64(totalFile.ReadLine());
                                totalFile.Close();
                            }
                        }
                        catch
                        {
                        }
                        // Zero means no total is known yet, so one is computed across the machines
                        // in hypervMachines.
                        if (totalbackupsize == 0)
                        {
                            writetrace("Calculating total size from vm_backup");
                            GetBackupTotalSize(hypervMachines, backupfolder, ref totalbackupsize);
                            writetrace(string.Format("Calculated total size from vm_backup : {0}", totalbackupsize));
                        }
                        // Collects, per disk path, the ID text the copy tool writes to
                        // hyperguid.txt after each disk. These IDs are later matched to the
                        // checkpoint's reference points and stored for the next incremental run.
                        Hashtable totalsnapvhds = new Hashtable();
                        // Directory of this assembly: hypervdisk.exe is started from here, and the
                        // tool's result files hyperop.txt, hyperguid.txt and changefile.txt are
                        // read from here too.
                        string exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                if (prev_backupTime == "FULLBACKUP")
                                {
                                   writetrace("Selected full_backup for vm" + vmname);
                                   string allvhds = "";
                                   // Writes the whole disk map into the vmid section, with each
                                   // key's backslashes turned into spaces. parent_disk becomes
                                   // every key in hashtable order, each followed by the separator,
                                   // so keys C:\VM\a.vhdx and C:\VM\b.vhdx give a.vhdx's path,
                                   // separator, b.vhdx's path, separator.
                                   foreach (DictionaryEntry p_entry in recvmtemp)
                                   {
                                       string vhdValue = p_entry.Value.ToString();
                                       allvhds = allvhds + p_entry.Key + ch_6 ;
                                       string vhdKeyStr = p_entry.Key.ToString();
                                       vhdKeyStr = vhdKeyStr.Replace("\\", " ");
                                       writeini(checkforsnapexistvm, vmid, vhdKeyStr, p_entry.Value.ToString());
                                   }
                                    writeini(checkforsnapexistvm, vmid, "parent_disk", allvhds);
                              
                                    string ListVhds;
                                    ListVhds = "";
                                    // iSuccess and bCancel stop both the disk loop and the entry
                                    // loop; childfound and dchildcollection stay true once set.
                                    bool iSuccess = true;
                                    bool childfound = false;
                                    string allbkpvhds ="";
                                    bool bCancel = false;
                                    string vhdpaths = "";
                                    string comparewithdup = "";
                                    bool dchildcollection = false;
                                    string disknames;
                                    disknames = "";
                                
                                    // Bytes of this VM's disks already copied in this run. They
                                    // are added to the live progress so a finished disk keeps
                                    // counting after the shared progress file is reset.
                                    Int64 backupFileSizeHyperv = 0;

                                    Int64 backupsizeHyper = 0;
                                    StreamReader myaFile = null;
                                    //Calculating back up bytes
                                    myaFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervTotalSize.txt");
                                    if (myaFile != null)
                                    {
                                      backupsizeHyper = Convert.ToInt64(myaFile.ReadLine());
                                      myaFile.Close();
                                    }
                                    // One pass per disk-map entry; a cancel or a failed copy in an
                                    // earlier entry stops the pass before anything else is done.
                                    foreach (DictionaryEntry p_entry in recvmtemp)
                                    {
                                        if (bCancel == true)
                                        {
                                            writetrace("Check for cancel returned true loop skip diskcolletion");
                                            break;
                                        }
                                        if (iSuccess == false)
                                        {
                                            writetrace("previous backup failed true loop skip diskcolletion");
                                            break;
                                        }
                                        writetrace("full_backup for disk " + vmname);
                                        vhds.Clear();
                                        string path = p_entry.Key.ToString();
                                        vhds.Add(path);
                                        // The file name after the last backslash is added to
                                        // vhdnames, and Hashtable.Add throws on a repeated key,
                                        // which marks a duplicate file name. The flag is never
                                        // cleared, so every later disk of this VM is also stored
                                        // under a path-derived name.
                                        int dup = path.LastIndexOf("\\");
                                        comparewithdup = path.Substring(dup + 1);
                                        try
                                        {
                                          vhdnames.Add(comparewithdup, comparewithdup);
                                        }
                                        catch (System.Exception) 
                                        {
                                             dchildcollection=true;
                                             writeini(checkforsnapexistvm, vmid, "Duplicate_pfound", "true");
                                        }
                                        // A chained value has its edge separators trimmed and is
                                        // split. For a value of b.avhdx's path, separator,
                                        // c.avhdx's path, separator, the split gives two paths, so
                                        // vhds holds the key disk followed by its chain. An entry
                                        // whose value equals its key adds nothing.
                                        string value = p_entry.Value.ToString();
                                        if (value.EndsWith(ch_6.ToString()))
                                        {
                                            value = value.TrimEnd(ch_6);value = value.TrimStart(ch_6);
                                        }
                                        // childfound is set for any entry whose value differs from
                                        // its key and is never reset, so one chained disk makes
                                        // Snapshot_found true for the whole VM.
                                        if (path != value)
                                        {
                                            string[] lstvhds = System.Text.RegularExpressions.Regex.Split(value, ch_6.ToString());
                                            for (int i = 0; i < lstvhds.Length; i++)
                                            {
                                                childfound = true;
                                                if (lstvhds[i] != "")
                                                    vhds.Add(lstvhds[i]);
                                            }
                                        }
                                       
                                        // vhdpaths is never reset between entries, so the vhdpath
                                        // key is rewritten on each pass with every disk seen so
                                        // far, each followed by the separator.
                                        for (int v = 0; v < vhds.Count; v++)
                                         {
                                            vhdpaths = vhdpaths + vhds[v] + ch_6 ;
                                         }
                                        writeini(checkforsnapexistvm, vmid, "vhdpath", vhdpaths);
                                        if(childfound)
                                        {
                                          writeini(checkforsnapexistvm, vmid, "Snapshot_found","true");
                                        }
                                        else 
                                        {
                                          writeini(checkforsnapexistvm, vmid, "Snapshot_found","false");
                                        }
                                        // Copies each disk of the entry in order; cancellation is
                                        // checked before each start and every second during a
                                        // copy.
                                        for (int v = 0; v < vhds.Count; v++)
                                        {
                                            // A cancel before a disk starts records status=failure
                                            // and chk_cancel and leaves the disk loop; the entry
                                            // loop then stops on bCancel.
                                            bCancel = checkforcancel();
                                            if (bCancel == true)
                                            {
                                                iSuccess = false;
                                                writetrace("Checkforcancel returned true");
                                            }
                                            if (bCancel == true)
                                            {
                                                writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                writeini(checkforsnapexistvm, vmid, "chk_cancel", "true");
                                                break;
                                            }
                                            writetrace("full_backup for disk " + vhds[v]);
                                            // lastindexvhd is the file name the copy gets inside
                                            // the backup folder, and also the ini section recorded
                                            // for that disk.
                                            string lastindexvhd = getlastindexvhd(vhds[v]);
                                            string first6lastindexvhd = "";
                                            // With duplicate file names in play, the destination
                                            // becomes the full source path without colons, so
                                            // C:\VM\a.vhdx is stored as C\VM\a.vhdx under
                                            // folder_name, after the directory given by
                                            // getdirindexvhd is created. Each such path is also
                                            // appended to disknames, preceded by the separator,
                                            // for the Duplicate_parent key.
                                            if (dchildcollection == true)
                                            {
                                                    disknames = disknames + "\u0006" + vhds[v];
                                                    string gt = vhds[v];
                                                    lastindexvhd = gt.Replace(":","");
                                                    gt = getdirindexvhd(lastindexvhd);
                                                    Directory.CreateDirectory(folder_name + "\\" + gt);
                                            }
                                            // Full copy: RawIO with source, destination, 4096 and
                                            // an empty fourth argument; the incremental branch
                                            // passes the changefile.txt path in that place
                                            // instead.
                                            ListVhds = "RawIO " + "\"" + vhds[v] + "\"" + " " + "\"" + folder_name + "\\" + lastindexvhd + "\"" + " 4096 " + "\"\"";
                                            first6lastindexvhd = lastindexvhd + ch_6.ToString() + first6lastindexvhd;
                                            allbkpvhds = allbkpvhds + ch_6.ToString() + lastindexvhd;
                                            writetrace("New ParamsExe:: " + ListVhds);
                                            // UseShellExecute must be false for standard output to
                                            // be redirected; no window is created and error
                                            // dialogs are suppressed.
                                            ProcessStartInfo dibImageExeCommon = new ProcessStartInfo(exepath + "\\hypervdisk.exe", ListVhds);
                                            dibImageExeCommon.UseShellExecute = false;
                                            dibImageExeCommon.ErrorDialog = false;
                                            dibImageExeCommon.CreateNoWindow = true;
                                            dibImageExeCommon.Verb = "runas";
                                            dibImageExeCommon.RedirectStandardOutput = true;
                                            // Built with the shared progress file and the
                                            // destination file; it is polled every second during
                                            // the copy and completed after the tool exits.
                                            CopyProgressFallback prog = new CopyProgressFallback(iblocalpath + "\\IBCOMMON\\HypervProgress.txt", folder_name + "\\" + lastindexvhd);
                                            // Cleared before the copy so the check after it reads only this copy's result.
                                            if (System.IO.File.Exists(exepath + "\\hyperop.txt"))
                                                System.IO.File.Delete(exepath + "\\hyperop.txt");
                                            System.Diagnostics.Process HvReplicaProcHandle = System.Diagnostics.Process.Start(dibImageExeCommon);
                                            // Starts reading the redirected output asynchronously
                                            // so the pipe keeps draining while this thread sleeps
                                            // and polls.
                                            HvReplicaProcHandle.BeginOutputReadLine();
                                            // Polls until the tool exits. On cancel the process is
                                            // killed, a failed kill is ignored, and the loop keeps
                                            // waiting for the exit.
                                            do
                                            {
                                                bCancel = checkforcancel();
                                                if (bCancel == true)
                                                {
                                                    iSuccess = false;
                                                    writetrace("Checkforcancel returned true");
                                                    try
                                                    {
                                                        HvReplicaProcHandle.Kill();
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                prog.Poll();
                                                try
                                                {
                                                   // Live percentage = (bytes recorded by earlier runs
                                                   // in HypervBackupSize.txt + this VM's finished disks
                                                   // + the current disk's count from
                                                   // HypervProgress.txt) * 100 / total. For example 50
                                                   // + 30 + 20 against a total of 200 gives 50. Integer
                                                   // division truncates, a zero total skips the write,
                                                   // and any read or parse error just skips this tick.
                                                   if(System.IO.File.Exists(iblocalpath + "\\IBCOMMON\\HypervProgress.txt"))
                                                   {
                                                   Int64 progresssize = 0;
                                                   Int64 progresstotalsize = 0;
                                                   if(System.IO.File.Exists(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt"))
                                                   {
                                                   myaFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt");
                                                   if (myaFile != null)
                                                   {
                                                   progresstotalsize = Convert.ToInt64(myaFile.ReadLine());
                                                   myaFile.Close();
                                                   }
                                                   }
                                                   myaFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervProgress.txt");
                                                   if (myaFile != null)
                                                   {
                                                    progresssize = progresstotalsize + backupFileSizeHyperv + Convert.ToInt64(myaFile.ReadLine()); 
                                                    myaFile.Close();
                                                   }
                                                    if (backupsizeHyper > 0)
                                                    {
                                                        StreamWriter fProgress = new System.IO.StreamWriter(iblocalpath + "\\IBCOMMON\\HypervProgressPercentage.txt", false);
                                                        if (fProgress != null)
                                                        { 
                                                            fProgress.WriteLine((progresssize * 100) / backupsizeHyper);
                                                            fProgress.Close();
                                                        }
                                                    }
                                                   }
                                                   }
                                                catch(Exception){}
                                                }
                                                // One-second polling interval; the exit test runs
                                                // after the sleep, so a finished copy is noticed up
                                                // to a second later.
                                                Thread.Sleep(1000);
                                            } while (HvReplicaProcHandle.HasExited == false);
                                            // Called after the exit whether the copy succeeded,
                                            // failed or was cancelled.
                                            prog.Complete();
                                                writetrace("New Process:HyperVDisk,  value: " + Convert.ToString(HvReplicaProcHandle.ExitCode));
                                                // A cancel during the copy stops the disk loop here;
                                                // the entry loop then sees bCancel and stops too.
                                                if (bCancel)
                                                {
                                                    writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                    writeini(checkforsnapexistvm, vmid, "chk_cancel", "true");
                                                    break;
                                                }
                                            // The tool's verdict is the text of hyperop.txt,
                                            // compared case-insensitively with success. A missing
                                            // file counts as failure, which is why the file is
                                            // deleted before the start.
                                            if (System.IO.File.Exists(exepath + "\\hyperop.txt"))
                                            {
                                                string opvalue = System.IO.File.ReadAllText(exepath + "\\hyperop.txt").ToString();
                                                if (opvalue.ToLower() == "success")
                                                {
                                                    writetrace("Successfully completed full_backup for disk " + vhds[v]);
                                                    writeini(checkforsnapexistvm, vmid, "status", "success");
                                                    // A full run sets the backup count to 1; each clean
                                                    // incremental run raises it by one.
                                                    writeini(checkforsnapexistvm, vmid, "Backupcount", "1");
                                                    // Records the copied disk in its own ini section
                                                    // with its source path, and refreshes Allvhds with
                                                    // every name copied so far in this run.
                                                    writebackupvhd(lastindexvhd, vmid, checkforsnapexistvm);
                                                    writeini(checkforsnapexistvm, lastindexvhd, "path", vhds[v]);
                                                    writeini(checkforsnapexistvm, "Allvhds", "list", allbkpvhds);//For assured 360
                                                    // The finished disk's byte count moves from the
                                                    // progress file into backupFileSizeHyperv, and the
                                                    // file is reset to 0 so the next disk's live count
                                                    // starts fresh and these bytes are not counted
                                                    // twice.
                                                    if(System.IO.File.Exists(iblocalpath + "\\IBCOMMON\\HypervProgress.txt"))
                                                    {
                                                    myaFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervProgress.txt");
                                                    if (myaFile != null)
                                                    {
                                                    
                                                     backupFileSizeHyperv=backupFileSizeHyperv+ Convert.ToInt64(myaFile.ReadLine());
                                                   
                                                    writetrace("new vhdBackupSize => " + (backupFileSizeHyperv).ToString());
                                                    PublishBackupPercentage(iblocalpath, backupFileSizeHyperv);
                                                    myaFile.Close();
                                                    }
                                                    try
                                                    {
                                                    StreamWriter wrf = new StreamWriter(iblocalpath + "\\IBCOMMON\\HypervProgress.txt", false);
                                                    if (wrf != null)
                                                    {
                                                     wrf.WriteLine("0") ;
                                                    wrf.Close();
                                                    }
                                                    }
                                                    catch(System.Exception wrfe)
                                                    {
                                                    writetrace(wrfe.Message);
                                                    }
                                                }
                                                    // Asks the tool for the disk's current ID, passing
                                                    // three empty arguments; the answer is read from
                                                    // hyperguid.txt.
                                                    ListVhds = "GetVirtualDiskInformation " + "\"" + vhds[v]+"\""+" " + "\"" + "\"" + " " + "\"" + "\"" + " " + "\"" + "\"";
                                                    writetrace("New ParamsExe:: " + ListVhds);
                                                    executeprocess(exepath + "\\hypervdisk.exe", ListVhds,0);
                                                    if (System.IO.File.Exists(exepath + "\\hyperguid.txt"))
                                                    {
                                                        string guid = System.IO.File.ReadAllText(exepath + "\\hyperguid.txt");
                                                        // A disk path that comes twice keeps the latest ID.
                                                        totalsnapvhds[vhds[v]] = guid;
                                                    }
                                                    
                                                }
                                                else
                                                {
                                                    // Any verdict other than success, or no verdict file
                                                    // at all in the branch below, fails the disk,
                                                    // records status=failure and stops both loops.
                                                    writetrace("Failure of  full_backup for disk " + vhds[v]);
                                                    writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                    iSuccess = false; break;
                                                }
                                            }
                                            else
                                            {
                                                writetrace("Failure of  full_backup for disk " + vhds[v]);
                                                writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                iSuccess = false; break;
                                            }
                                        }
                                    }
                                
                                    // Only a clean run adds this VM's disk size to the running
                                    // HypervBackupSize.txt total that later live progress builds
                                    // on; when the file is absent the sum starts from 0.
                                    if (iSuccess == false)
                                    {
                                        writeini(checkforsnapexistvm, vmid, "status", "failure");
                                        iSuccess = false;
                                    }
                                    else
                                    {
                                        Int64 previousbackupsize = 0;
                                        if(System.IO.File.Exists(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt"))
                                        {
                                            myaFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt");
                                            if (myaFile != null)
                                            {
                                                previousbackupsize = Convert.ToInt64(myaFile.ReadLine());
                                                myaFile.Close();
                                            }

                                        }
                                        StreamWriter wrfb = null;
                                        wrfb = new System.IO.StreamWriter(iblocalpath + "\\IBCOMMON\\HypervBackupSize.txt", false);
                                        if (wrfb != null)
                                        {
                                            wrfb.WriteLine(previousbackupsize + backup_size_disk);
                                            wrfb.Close();
                                        }
                                    }
                                    
                                    // A fresh disk walk is compared with the tree captured right
                                    // after the checkpoint; any difference writes
                                    // othersnapshot_found and marks the set failed.
                                    List<string> recconvert = new List<string>();
                                    Hashtable recTreeMachineVHD = new Hashtable();
                                    GetVMMachinesvhdrecursive(vmname, vmid, ref recTreeMachineVHD);
                                    if (!comparehashtable(totalVdisks, recTreeMachineVHD))
                                    {
                                        writeini(checkforsnapexistvm, vmid, "othersnapshot_found", "failure");
                                        writeini(checkforsnapexistvm, vmid, "status", "failure");
                                    }
                                    // Empty unless duplicate file names were found; then it lists
                                    // each disk stored under a path-derived name, each preceded by
                                    // the separator.
                                    writeini(checkforsnapexistvm, vmid, "Duplicate_parent", disknames);
                                    // Reference points of the new checkpoint; each collected disk
                                    // ID is matched against them by the text before its last
                                    // colon.
                                    recconvert = convert_referencepoint(rec_snap, vmid);  
                                    // With no collected IDs or no reference points, nothing is
                                    // stored and the set is marked failed.
                                    if (totalsnapvhds.Count > 0 && recconvert.Count > 0)
                                    {
                                       foreach (DictionaryEntry p_entry in totalsnapvhds)
                                        {
                                            string vhd_value = p_entry.Value.ToString();
                                            string getvhdvalue1 = ""; string getvhdvaluer1 = "";
                                            for (int r = 0; r < recconvert.Count; r++)
                                            {
                                                // The parts before the last colon of the disk ID and
                                                // of the reference point are compared. With abc:12
                                                // and abc:40 both give abc, so abc:12 is stored
                                                // under the disk path with its backslashes removed.
                                                // That key is what the incremental branch reads back
                                                // as the disk's starting ID.
                                                int lastindex_value= vhd_value.LastIndexOf(":");
                                                if (lastindex_value > 0)
                                                {
                                                    getvhdvalue1 = vhd_value.Substring(0, lastindex_value);
                                                }
                                                int lastindex_value1 = recconvert[r].LastIndexOf(":");
                                                if (lastindex_value1 > 0)
                                                {
                                                    getvhdvaluer1 = recconvert[r].Substring(0, lastindex_value1);
                                                }
                                                if (getvhdvalue1 == getvhdvaluer1)
                                                {
                                                    string vhdkey = p_entry.Key.ToString();
                                                    vhdkey = vhdkey.Replace("\\", "");
                                                    writeini(checkforsnapexistvm, vmid, vhdkey, vhd_value);
                                                }
                                             // When chains exist, a disk whose ID came back empty
                                             // is stored with an empty value.
                                             if(childfound && vhd_value == "")
                                             {
                                               writeini(checkforsnapexistvm,vmid,p_entry.Key.ToString().Replace("\\",""),vhd_value);
                                              }
                                           }
                                    }
                                    }
                                    else
                                    {
                                       writeini(checkforsnapexistvm,vmid,"status","failure");
                                    writetrace("changed ID count " + Convert.ToString(recconvert.Count));
                                     iSuccess = false;
                                    }
                                }
                                else
                                {
                                    // Incremental branch: copies only the blocks the tool reports
                                    // as changed since the IDs stored by the previous run.
                                    bool iSuccess = true;
                                    bool bCancel = false;
                                    Int64 total_file_size = 0;
                                    if (prev_backupTime == "INCBACKUP")
                                    {
                                         writetrace("Enetered INCBACKUP  for vmname" + vmname);
                                         writetrace("Enetered INCBACKUP  for vmid" + vmid);
                                        foreach (DictionaryEntry p_entry in recvmtemp)
                                        {
                                            // Refreshes the disk map in the ini with the same
                                            // space-for-backslash keys a full run writes.
                                            string vhdValue = p_entry.Value.ToString();
                                            string vhdKeyStr = p_entry.Key.ToString();
                                            vhdKeyStr = vhdKeyStr.Replace("\\", " ");
                                            writeini(checkforsnapexistvm, vmid, vhdKeyStr, p_entry.Value.ToString());
                                        }
                                        // The extra room an incremental run needs is the disk size
                                        // minus what the folder already holds. If measuring the
                                        // folder throws, the method returns with no status
                                        // written.
                                        backup_size_disk = 0;
                                        getbackupsetsize(recvmtemp);
                                        try
                                        {
                                            writetrace("calculating backupfolder directory size");
                                            DirectoryInfo dInfo = new DirectoryInfo(backupfolder);
                                            total_file_size = total_filesize_vhd(backupfolder, false);
                                        }
                                        catch(System.Exception ex) 
                                        {
                                         writetrace("Error in directory dInfo"+ex.ToString());
                                         return;
                                        }
                                       
                                         writetrace("Total backupset folder size " + Convert.ToString(total_file_size));
                                        Int64 requiredspace = 0;
                                        try
                                        {
                                        // For example, 120 GB of disks over a 100 GB folder needs
                                        // 20 GB; a zero or negative difference skips the
                                        // free-space check entirely.
                                        requiredspace = (backup_size_disk - total_file_size);
                                         writetrace("requiredspace in INCbackup" + Convert.ToString(requiredspace));
                                        }
                                        catch (System.Exception ex)
                                        {
                                         writetrace("error in requiredspace"+ex.ToString());
                                        }
                                        if(requiredspace>0)
                                        {
                                        Int64 freespace_drive = 0;
                                        if (backupfolder.StartsWith(@"\\"))
                                        {
                                            freespace_drive = FreeSpace(backupfolder);
                                            writetrace("freespace_drive size in INC Backup" + Convert.ToString(freespace_drive));
                                        }
                                        else
                                        {
                                            try
                                            {
                                                DriveInfo drive = new DriveInfo(backupfolder.Substring(0, 3));
                                                freespace_drive = drive.AvailableFreeSpace;
                                                writetrace("freespace_drive size in INC Backupof drive " +backupfolder.Substring(0, 3) + "::" +Convert.ToString(freespace_drive));
                                            }
                                            catch (Exception ex)
                                            {
                                                writetrace("error in getting freespace for Inc BackUP " + ex.ToString());
                                            }
                                        }
                                        try
                                        {
                                        writetrace("freespace_drive in INCbackup" + Convert.ToString(freespace_drive));    
                                        // If reading the drive failed, freespace_drive stays 0, so
                                        // any positive requirement fails the run here.
                                        if (freespace_drive < requiredspace )
                                        {
                                            writetrace("freespace is lessthan the required space for backup in INC backup skipping the backup");
                                            writeini(checkforsnapexistvm, vmid, "status", "failure");
                                            return;
                                        }
                                        }
                                        catch (Exception ex)
                                        {
                                        writetrace("error in getting freespace for Inc BackUP " + ex.ToString());
                                        }
                                        }

                                        // The two shared counters are saved as text before being
                                        // replaced for this run and are written back after the
                                        // disk loop, so progress is measured against the changed
                                        // bytes alone. A break in the loop still reaches the
                                        // restore; an exception goes to the outer catch without
                                        // it.
                                        string ibCommonDir = ((iblocalpath + "\\IBCOMMON\\"));
                                        string totalsizeIncBackup = ReadTextOrNull(ibCommonDir + "HypervTotalSize.txt");
                                        string backupsizeValueIncBackup = ReadTextOrNull(ibCommonDir + "HypervBackupSize.txt");
                                        Int64 incrementalBytesHyperv = GetIncrementalChangedBytes(vmid, checkforsnapexistvm, recvmtemp, exepath);
                                        try { System.IO.File.Delete(ibCommonDir + "HypervProgressPercentage.txt"); } catch (Exception) { }
                                        // With a known change size the total becomes that size and
                                        // the done count 0; otherwise the total is set to 0, and
                                        // the trace notes that no percentage will be reported.
                                        if (incrementalBytesHyperv > 0)
                                        {
                                            RestoreTextFile(ibCommonDir + "HypervTotalSize.txt", incrementalBytesHyperv.ToString());
                                            RestoreTextFile(ibCommonDir + "HypervBackupSize.txt", "0");
                                            writetrace("[vm_backup][Incremental Backup][Progress] Changed bytes to copy for " + vmname + " (" + vmid + "): " + incrementalBytesHyperv.ToString());
                                        }
                                        else
                                        {
                                            RestoreTextFile(ibCommonDir + "HypervTotalSize.txt", "0");
                                            writetrace("[vm_backup][Incremental Backup][Progress] Changed bytes unknown or zero (" + incrementalBytesHyperv.ToString() + ") for " + vmname + ", no progress percentage will be reported");
                                        }

                                        // snap_found is never reset between entries, so once any
                                        // entry has a chain, later disks without a stored ID are
                                        // skipped as well.
                                        bool snap_found = false;
                                        Int64 vhdBackupSize = 0;
                                        foreach (DictionaryEntry p_entry in recvmtemp)
                                        {
                                            vhds.Clear();
                                            if (bCancel == true)
                                            {
                                                iSuccess = false;
                                                writetrace("Checkforcancel true return fromm loop diskcollection");
                                                break;
                                            }
                                            if (iSuccess == false)
                                            {
                                                writetrace("previous backup failed true loop skip diskcolletion in INCBackup");
                                                break;
                                            }
                                            // Snapshot_found from the ini decides whether the key
                                            // disk itself is copied: without chains it always is;
                                            // with chains, only when the ini holds an ID for it
                                            // under its path minus backslashes.
                                            string srl = readini(checkforsnapexistvm,vmid,"Snapshot_found","");
                                            string path = p_entry.Key.ToString();
                                            string comparewithdup = "";
                                            comparewithdup = getdirindexvhd(path);
                                            if(srl != "true")
                                             vhds.Add(path);
                                            if (srl == "true")
                                            {
                                                string val1 = path.Replace("\\","");
                                                string val2 = readini(checkforsnapexistvm,vmid,val1,"");
                                                if(val2 != "")
                                                vhds.Add(path);
                                            }
                                            string value = p_entry.Value.ToString();
                                            if (value.EndsWith(ch_6.ToString()))
                                            {
                                                value = value.TrimEnd(ch_6);
                                                value = value.TrimStart(ch_6);
                                            }
                                            // Chain members are added after the key disk, split
                                            // the same way as in the full run.
                                            if (path != value)
                                            {
                                                string[] lstvhds = System.Text.RegularExpressions.Regex.Split(value, ch_6.ToString());
                                                for (int i = 0; i < lstvhds.Length; i++)
                                                {
                                                    snap_found = true;
                                                    if (lstvhds[i] != "")
                                                        vhds.Add(lstvhds[i]);
                                                }
                                            }
                                            if (snap_found == true)
                                            {
                                                writeini(checkforsnapexistvm, vmid, "Snapshot_found", "true");
                                            }
                                            foreach (string vhxd in vhds)
                                            {
                                                string isor1 = vhxd.Replace("\\","");
                                                string ISOR = readini(checkforsnapexistvm,vmid,isor1,"");
                                                // ISOR is the ID stored for this disk by the
                                                // previous run. When chains exist, a disk with no
                                                // stored ID is skipped; otherwise its changes since
                                                // ISOR are fetched and copied. ISOR goes onto the
                                                // command line unquoted.
                                                if(!(snap_found && ISOR == ""))
                                                {
                                                string vhlsize = "";
                                                string reclastsnap = "";
                                                // vhlsize comes back as the disk's full size, and an
                                                // empty size fails the disk. changefile.txt is
                                                // removed first so a list left by an earlier disk
                                                // cannot be copied from.
                                                GetVirtualHardDiskInfo_ForBackup(vhxd, ref vhlsize, ref reclastsnap);
                                                if (System.IO.File.Exists(exepath + "\\changefile.txt"))
                                                    System.IO.File.Delete(exepath + "\\changefile.txt");
                                                bool vhlstatus = false;
                                                if (vhlsize.Length > 0)
                                                {
                                                    writetrace(" vhdfullsize " + vhxd + " ::" + vhlsize);
                                                    // Query command: disk path, starting ID, full size,
                                                    // and the path where the tool writes the change
                                                    // list; success is read from hyperop.txt.
                                                    string executeparams = "GetVirtualDiskInformation " + "\"" + vhxd + "\"" + " " + ISOR + " " + vhlsize + " " + "\"" + exepath + "\"" + "\\changefile.txt";
                                                    writetrace ("INCbackup  GetVirtualDiskInformation commandline "+executeparams);
                                                    executeprocess(exepath + "\\hypervdisk.exe", executeparams,0);
                                                    
                                                    if (System.IO.File.Exists(exepath + "\\hyperop.txt"))
                                                    {
                                                        string opvalue = System.IO.File.ReadAllText(exepath + "\\hyperop.txt").ToString();
                                                        if (opvalue.ToLower() == "success")
                                                        {
                                                            writetrace("GetVirtualDiskInformation for vhd/vhdx status ::" + vhxd + " ::success");
                                                            vhlstatus = true;
                                                        }
                                                        else
                                                            writetrace("GetVirtualDiskInformation for vhd/vhdx status ::" + vhxd + " ::failure");
                                                    }
                                                }
                                                else
                                                {
                                                    writetrace("unable to get vhdfullsize " + vhxd);
                                                }
                                                // hyperop.txt is removed after the query so the
                                                // check after the copy below sees only the copy's
                                                // verdict.
                                                if (System.IO.File.Exists(exepath + "\\hyperop.txt"))
                                                {
                                                    try
                                                    {
                                                        System.IO.File.Delete(exepath + "\\hyperop.txt");
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        writetrace("error in deleting hyperop.txt file "+ex.ToString());
                                                    }

                                                }
                                                // A successful query and a change list on disk are
                                                // both required; if either is missing, the disk
                                                // fails.
                                                if (vhlstatus == true && System.IO.File.Exists(exepath + "\\changefile.txt"))
                                                {
                                                    writetrace("Enetered INCBACKU changefile" + exepath + "\\changefile.txt");
                                                    string lastindexvhd = getlastindexvhd(vhxd);
                                                    // A disk whose path is recorded as a duplicate uses
                                                    // the colon-free path name, matching where the full
                                                    // run stored it.
                                                    if(checkforduplicatepath(checkforsnapexistvm,vmid,vhxd))
                                                    {
                                                     lastindexvhd = vhxd.Replace(":","");
                                                    }
                                                    // Incremental copy: the same RawIO form as the full
                                                    // copy, with the change list as the last argument in
                                                    // place of the full copy's empty one.
                                                    string executeparamsbackup = "RawIO " + "\"" + vhxd + "\"" + " " + "\"" + folder_name + "\\" + lastindexvhd + "\"" + " 4096 " + "\"" + exepath + "\\changefile.txt" + "\"";
                                                    writetrace ("INCbackup   commandline "+executeparamsbackup );
                                                    // The running vhdBackupSize is passed here, where
                                                    // the other calls pass 0.
                                                    executeprocess(exepath + "\\hypervdisk.exe", executeparamsbackup, vhdBackupSize);
                                                   
                                                    if (System.IO.File.Exists(exepath + "\\hyperop.txt"))
                                                    {
                                                        string opvalue = System.IO.File.ReadAllText(exepath + "\\hyperop.txt").ToString();
                                                        if (opvalue.ToLower() == "success")
                                                        {
                                                            writetrace("Successfully completed INCBACKUP for vmname" + vmname);
                                                            writetrace("Successfully completed INCBACKUP for path" + vhxd);
                                                            writeini(checkforsnapexistvm, vmid, "status", "success");
                                                            writebackupvhd(lastindexvhd, vmid, checkforsnapexistvm);
                                                            // As in the full run, the disk's bytes move from the
                                                            // progress file into vhdBackupSize, a percentage is
                                                            // published, and the file is reset to 0; any error
                                                            // here is ignored.
                                                            StreamReader myaFile = null;
                                                            try
                                                            {
                                                            if(System.IO.File.Exists(iblocalpath + "\\IBCOMMON\\HypervProgress.txt"))
                                                            {
                                                            myaFile = new System.IO.StreamReader(iblocalpath + "\\IBCOMMON\\HypervProgress.txt");
                                                            if (myaFile != null)
                                                            {
                                                            vhdBackupSize=vhdBackupSize+Convert.ToInt64(myaFile.ReadLine()); 
                                                            myaFile.Close();
                                                            PublishBackupPercentage(iblocalpath, vhdBackupSize);
                                                            }
                                                            StreamWriter wrf = new StreamWriter(iblocalpath + "\\IBCOMMON\\HypervProgress.txt", false);
                                                            if (wrf != null)
                                                            {
                                                            wrf.WriteLine("0") ;
                                                            wrf.Close();
                                                            }
                                                            }
                                                            }
                                                            catch(System.Exception){}
                                                            // Fetches the disk's new ID after the copy; once
                                                            // matched to a reference point below, it becomes the
                                                            // starting point for the next incremental run.
                                                            executeparamsbackup = "GetVirtualDiskInformation " + "\"" + vhxd + "\"" + " " + "\"" + "\"" + " " + "\"" + "\"" + " " + "\"" + "\"";
                                                            writetrace ("INCbackup   GetVirtualDiskInformation recentid  "+executeparamsbackup );
                                                            executeprocess(exepath + "\\hypervdisk.exe", executeparamsbackup,0);
                                                            
                                                            // Here cancellation is checked only after a disk has
                                                            // been copied successfully; a cancel fails the set
                                                            // and stops both loops.
                                                            bCancel = checkforcancel();
                                                            if(bCancel == true)
                                                            {
                                                            writeini(checkforsnapexistvm,vmid,"status","failure");
                                                            iSuccess = false;
                                                            writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                            writeini(checkforsnapexistvm, vmid, "chk_cancel", "true");
                                                            break;
                                                            }
                                                            if (System.IO.File.Exists(exepath + "\\hyperguid.txt"))
                                                            {
                                                                string guid = System.IO.File.ReadAllText(exepath + "\\hyperguid.txt");
                                                                writetrace ("INCbackup   GetVirtualDiskInformation guid  "+guid);
                                                                totalsnapvhds[vhxd] = guid;
                                                            }

                                                        }
                                                        else
                                                        {
                                                            writetrace("Failure of   INCBACKUP for vmname" + vmname);
                                                            writetrace("Failure of   INCBACKUP for path" + vhxd);
                                                            writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                            iSuccess = false;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The copy tool left no verdict file, so the disk
                                                        // and the set fail.
                                                        writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                        iSuccess = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Reached when the size, the query verdict or the
                                                    // change list was missing.
                                                    writetrace("Failure of   getvirtualdisk information failed for vmname" + vmname);
                                                    writeini(checkforsnapexistvm, vmid, "status", "failure");
                                                    iSuccess = false;
                                                    break;
                                                }
                                               }
                                            }
                                        }
                                        // Puts back the counter texts saved before the loop,
                                        // whether the loop succeeded, failed or was cancelled.
                                        RestoreTextFile(ibCommonDir + "HypervTotalSize.txt", totalsizeIncBackup);
                                        RestoreTextFile(ibCommonDir + "HypervBackupSize.txt", backupsizeValueIncBackup);
                                        
                                        if (iSuccess == false)
                                        {
                                            writeini(checkforsnapexistvm, vmid, "status", "failure");
                                            iSuccess = false;
                                        }
                                        else
                                        {
                                          // A clean incremental run adds only the growth over the
                                          // folder's earlier size to HypervBackupSize.txt; with
                                          // 120 GB of disks and a 100 GB folder that is 20 GB.
                                          backup_size_inside += backup_size_disk-total_file_size;
                                            Int64 backupsizeHyper = 0;
                                            if(System.IO.File.Exists(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt"))
                                            {
                                            StreamReader myaFile1 = new System.IO.StreamReader(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt");
                                            if (myaFile1 != null)
                                            {
                                                backupsizeHyper = Convert.ToInt64(myaFile1.ReadLine());
                                                myaFile1.Close();
                                            }
                                            }
                                            StreamWriter wrfb = null;
                                            wrfb = new System.IO.StreamWriter(get_iblocalpath() + "\\IBCOMMON\\HypervBackupSize.txt", false);
                                            if (wrfb != null)
                                            {
                                            wrfb.WriteLine(backupsizeHyper + backup_size_inside);
                                            wrfb.Close();
                                            }
                                            // The backup count goes up by one, so 3 becomes 4; an
                                            // empty value starts it at 1, and a non-numeric one
                                            // throws to the outer catch.
                                            string backupcount = readini(checkforsnapexistvm, vmid, "Backupcount", "");
                                            if (backupcount.Length > 0)
                                            {
                                                int intbackupinicount = Convert.ToInt32(backupcount);
                                                intbackupinicount++;
                                                writeini(checkforsnapexistvm, vmid, "Backupcount", intbackupinicount.ToString());
                                            }
                                            else
                                                writeini(checkforsnapexistvm, vmid, "Backupcount", "1");
                                        }
                                        // Same post-copy check as the full run: a disk tree that
                                        // differs from the one captured after the checkpoint marks
                                        // the set failed.
                                        List<string> recconvert = new List<string>();
                                        Hashtable recTreeMachineVHD = new Hashtable();
                                        GetVMMachinesvhdrecursive(vmname, vmid, ref recTreeMachineVHD);
                                        if (!comparehashtable(totalVdisks, recTreeMachineVHD))
                                        {
                                            writeini(checkforsnapexistvm, vmid, "othersnapshot_found", "failure");
                                            writeini(checkforsnapexistvm, vmid, "status", "failure");
                                        }
                                        recconvert = convert_referencepoint(rec_snap, vmid);  
                                        // This gate tests the disk map rather than the collected
                                        // IDs, so a run that gathered no IDs but has reference
                                        // points writes nothing here and is not failed by it.
                                        // Matching then works as in the full run.
                                        if (recvmtemp.Count > 0 && recconvert.Count > 0)
                                        {
                                            foreach (DictionaryEntry p_entry in totalsnapvhds)
                                            {
                                                string vhd_value = p_entry.Value.ToString();
                                                string getvhdvalue1 = ""; string getvhdvaluer1 = "";
                                                for (int r = 0; r < recconvert.Count; r++)
                                                {
                                                    int lastindex_value = vhd_value.LastIndexOf(":");
                                                    if (lastindex_value > 0)
                                                    {
                                                        getvhdvalue1 = vhd_value.Substring(0, lastindex_value);
                                                    }
                                                    int lastindex_value1 = recconvert[r].LastIndexOf(":");
                                                    if (lastindex_value1 > 0)
                                                    {
                                                        getvhdvaluer1 = recconvert[r].Substring(0, lastindex_value1);
                                                    }
                                                    if (getvhdvalue1 == getvhdvaluer1)
                                                    {
                                                        string vhdkey = p_entry.Key.ToString();
                                                        vhdkey = vhdkey.Replace("\\", "");
                                                        writeini(checkforsnapexistvm, vmid, vhdkey, vhd_value);
                                                    }
                                                    // snap_found plays the part of the full run's
                                                    // childfound when storing empty IDs.
                                                    if(snap_found && vhd_value == "")
                                                    {
                                                      writeini(checkforsnapexistvm,vmid,p_entry.Key.ToString().Replace("\\",""),vhd_value);
                                                    }

                                                }
                                            }
                                        }
                                        else
                                        {
                                            writeini(checkforsnapexistvm, vmid, "status", "failure");
                                            writetrace("changed ID count " + Convert.ToString(recconvert.Count));
                                            iSuccess = false;
                                        }
                                    }
                                }
                     
                }
                else
                {
                    // Without a checkpoint name, either the export, the space check or
                    // CreateSnapshot_list did not succeed, and nothing was copied.
                    writetrace ("Failed to create snapshot for vmname"+vmname);
                    writeini(checkforsnapexistvm, vmid, "status", "failure");
                }
            }
            catch (Exception ex)
            {
                // Any exception, from a file read to a failed parse, ends the run with its message
                // in error and a trace; no status is written here.
                writetrace ("Error in vm_backup function"+ex.ToString());
                error = ex.Message;
                return;
            }
            finally
            {

                // Runs on every exit, including the early returns, with true as its flag; the same
                // call was made at the start with false.
                IsRecoveryCheckPointExist (vmname, vmid,true);
            }
        }
    }
}
