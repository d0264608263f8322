/*
 * Restores a Hyper-V virtual machine from a backup folder by driving PowerShell cmdlets and an ini
 * file that describes the backed-up disks. Multiple_disk_child_merge picks a drive with enough
 * room and creates a uniquely named Virtual_disk folder there. It copies the listed VHDs into that
 * folder through copyallvhd_restoredirectory, then merges each attached child disk into its
 * topmost parent through Merge_vhds and merge_powershell. Other methods import a VM copy, point or
 * add its disk drives, and compare the stored disk layout with a live VM. Steps that import a VM,
 * copy files or create folders register undo actions with the shared rollbackManager, and long
 * steps poll isCancelinProgress and checkforRestorecancel so a user cancel rolls back everything
 * registered so far.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Data;
using System.Threading;
using System.Collections;

namespace Hyperv
{
    public partial class vmbackup
    {
        /// <summary>
        /// Imports a copy of the VM described by vmcxpath, with disks taken from vhdsource and
        /// placed in vhddestination and VM files under vmmachinepath. Returns true only when the
        /// import yields an output object, and newid then holds that VM's id. Error records are
        /// appended to erroroutput, each prefixed by "::", so the caller sees them even when the
        /// method returns false.
        /// </summary>
        public bool removenetworkadapterandexecute(string vhdsource, string vhddestination, string vmcxpath, string vmmachinepath, ref string newid, ref string erroroutput)
        {
            try
            {
                writetrace("Entered removenetworkadapterandexecute ");
                // Each call gets its own runspace, which the using block disposes on every exit,
                // including the early return inside the results loop.
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();

                    // A failure to set the execution policy is only traced, and the import is
                    // still attempted.
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception f)
                    {
                        writetrace("Exception in runspace scriptInvoker " + f.ToString());

                    }
                    using (PowerShell ps = PowerShell.Create())
                    {
                        ps.Runspace = runspace;
                        // The paths are passed as runspace variables rather than pasted into the
                        // script text, so spaces or quotes in a path cannot change the script's
                        // syntax.
                        runspace.SessionStateProxy.SetVariable("vmcxpath", vmcxpath);
                        runspace.SessionStateProxy.SetVariable("vhdsource", vhdsource);
                        runspace.SessionStateProxy.SetVariable("vhddestination", vhddestination);
                        runspace.SessionStateProxy.SetVariable("vmmachinepath", vmmachinepath);
                        // Compare-VM with -Copy builds a report into $result. Each incompatibility
                        // with message ID 33012 has its Source piped to
                        // Disconnect-VMNetworkAdapter, and Import-VM then runs from that same
                        // $result object, so the disconnections are part of the report it imports.
                        string API_Query = "$result=compare-vm $vmcxpath -copy -VhdSourcePath $vhdsource -vhddestination $vhddestination -VirtualMachinePath $vmmachinepath;";
                        API_Query = API_Query + " $result.Incompatibilities | Where-Object { $_.MessageID -eq 33012 } | ForEach-Object { $_.Source | Disconnect-VMNetworkAdapter } ;";
                        API_Query = API_Query + "import-vm -CompatibilityReport $result";

                        ps.AddScript(API_Query);
                        writetrace("Entered removenetworkadapterandexecute " + API_Query);
                        PSDataCollection<PSObject> results = new PSDataCollection<PSObject>();
                        ps.Streams.Error.Clear();
                        ps.Streams.Warning.Clear();
                        // BeginInvoke fills results on another thread while this thread polls, so
                        // the cancel flags can be checked once a second during the import.
                        IAsyncResult async = ps.BeginInvoke<PSObject, PSObject>(null, results);
                        while (!async.IsCompleted)
                        {
                            writetrace("waiting to finish");
                            Thread.Sleep(1000);
                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                            // On cancel the shared flag is set so later steps see it, the result
                            // file records "cancelled" and the pipeline is stopped. The loop then
                            // breaks, and the error and result handling below still runs.
                            if (isCancelinProgress || checkforRestorecancel())
                            {
                                writetrace("Returning vm_restore >> Cancelled by User");

                                isCancelinProgress = true;
                                writerestoreresult("cancelled");
                                ps.Stop();
                                break;
                            }
                        }
                        // Errors are read only after the pipeline has completed or been stopped,
                        // so every error record it wrote is collected.
                        if (ps.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord err in ps.Streams.Error)
                            {
                                System.Console.WriteLine(err.ToString() + " -> error");

                                erroroutput = erroroutput + "::" + err.ToString();
                            }
                        }
                        writetrace("Completed output " + erroroutput);
                        // Only the first output object is used, because the loop body returns. A
                        // VMName or VMId property that is absent or of another type throws, lands
                        // in the outer catch and yields false.
                        foreach (PSObject result in results)
                        {
                            writetrace(string.Format("Size of Collection::{0}", results.Count));
                            string myName = (string)result.Properties["VMName"].Value;
                            Guid test = (Guid)result.Properties["VMId"].Value;
                            newid = test.ToString();
                            writetrace("[Added Rollback] 4Remove");
                            // The undo entry is registered as soon as the new id is known, so a
                            // later cancel or failure elsewhere in the restore removes the
                            // imported VM. The delegate captures the variable myName rather than
                            // its current value, so a rename below changes the name the rollback
                            // passes.
                            rollbackManager.Register("4Remove: " + myName + "," + newid, delegate ()
                            {
                                remove_vm_new(test.ToString(), myName);
                            });
                            string newname = string.Empty;
                            // myName is replaced only when the check reports true and also
                            // supplies a non-empty new name.
                            if (CheckVMWithSameNameExistsandRename(newid, myName, out newname) && !string.IsNullOrEmpty(newname))
                            {
                                myName = newname;
                            }
                            writetrace("Success + " + myName + "new ID:" + newid);
                            return true;
                        }

                    }
                }
            }
            catch (Exception f)
            {
                writetrace("Error in removenetworkadapter" + f.ToString());

            }
            return false;
        }

        /// <summary>
        /// Sets driveletter to the Name of the first drive, in DriveInfo.GetDrives order, that is
        /// ready, fixed and has at least regquiredspace bytes free. Name is a root such as "D:\",
        /// so callers append folder names directly. When no drive qualifies driveletter keeps its
        /// incoming value, which Multiple_disk_child_merge passes as "" and then tests by length.
        /// </summary>
        public void getdrivefreespace(long regquiredspace, ref string driveletter)
        {
            try
            {
                writetrace("Entered in getdrivefreespace");

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Each drive is checked in its own try, so a drive that throws while being
                    // queried is skipped instead of ending the search.
                    try
                    {
                        if (drive.IsReady && drive.DriveType == DriveType.Fixed && drive.AvailableFreeSpace >= regquiredspace)
                        {
                            driveletter = drive.Name;
                            break;
                        }

                    }
                    catch (Exception f)
                    {
                        writetrace("Error in getdrivefreespace1" + f.ToString());
                    }
                }

            }
            catch (Exception f)
            {
                writetrace("Error in getdrivefreespace" + f.ToString());
            }
        }

        /// <summary>
        /// Keeps a ch_6-separated list of VHD paths under the vmid section, key Backupvhd, adding
        /// vhd only when it is not already listed, ignoring case. Example: stored "a.vhdx" with vhd
        /// "A.VHDX" leaves the ini unchanged, while vhd "b.vhdx" stores "a.vhdx", ch_6 and
        /// "b.vhdx". An empty or missing entry is written as vhd alone.
        /// </summary>
        public void writebackupvhd(string vhd, string vmid, string inipath)
        {

            try
            {
                string vhdpath = readini(inipath, vmid, "Backupvhd", "");
                if (!string.IsNullOrEmpty(vhdpath))
                {
                    string[] srcmap = Regex.Split(vhdpath, ch_6.ToString());
                    if (srcmap.Length != 0)
                    {
                        // Despite its name, caseNotFound becomes true when a match is found, and
                        // the list is extended only while it stays false.
                        bool caseNotFound = false;

                        for (int w = 0; w < srcmap.Length; w++)
                        {
                            if (!string.IsNullOrEmpty(srcmap[w]))
                            {
                                if (srcmap[w].ToLower() == vhd.ToLower())
                                    caseNotFound = true;
                            }
                        }
                        if (!caseNotFound)
                            writeini(inipath, vmid, "Backupvhd", vhdpath + ch_6.ToString() + vhd);
                    }

                }
                else
                    writeini(inipath, vmid, "Backupvhd", vhd);


            }
            catch (Exception f)
            {
                writetrace("error in writebackupvhd " + f.ToString());
            }

        }

        /// <summary>
        /// Treats both strings as ch_6-separated lists. It returns true when both have the same
        /// number of pieces and every non-empty source piece equals some non-empty destination
        /// piece, ignoring case and order. Example: "x", ch_6, "y" against "Y", ch_6, "x" gives two
        /// pieces each, both found, so true; against "x", ch_6, "z" the piece "y" is missing, so
        /// false. A null or empty argument on either side returns false.
        /// </summary>
        public static bool comparestring(string source, string destination)
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(destination))
                {
                    string[] splitsource = Regex.Split(source, ch_6.ToString());
                    string[] splitdestination = Regex.Split(destination, ch_6.ToString());
                    // Piece counts include empty pieces, so a trailing separator on only one side
                    // changes the count and returns false before any comparison.
                    if (splitsource.Length != splitdestination.Length)
                    {
                        writetrace("comparestring splitsource and destiantion length not same");
                        return false;
                    }
                    writetrace("comparestring source: " + source);
                    writetrace("comparestring destination: " + destination);
                    writetrace(string.Format("comparestring splitsource length: {0}", splitsource.Length));
                    writetrace(string.Format("comparestring splitdestinatio length: {0}", splitdestination.Length));

                    for (int i = 0; i < splitsource.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(splitsource[i]))
                        {
                            // result is reset for each source piece and the loop breaks on the
                            // first miss, so the final value reports whether every non-empty piece
                            // was found. A source made only of empty pieces leaves it false.
                            result = false;

                            for (int d = 0; d < splitdestination.Length; d++)
                            {
                                if (!string.IsNullOrEmpty(splitdestination[d]))
                                {
                                    if (splitsource[i].ToLower() == splitdestination[d].ToLower())
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }

                            if (!result)
                            {
                                writetrace("string not found in the list");
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception f)
            {
                writetrace("error in comparestring " + f.ToString());

            }
            return result;
        }

        /// <summary>
        /// Decides whether the disk layout recorded in the ini for vmid matches what
        /// GetVMMachinesvhdrecursive_restore reports for the VM now. It first compares the set of
        /// parent disks, then each child's stored location. If those fail and a vhdpath was
        /// reported, it compares the ini's vhdpath list with the disk paths read from the Hyper-V
        /// WMI namespace.
        /// </summary>
        public static bool check_sameconfig(string inipath, string vmname, string vmid)
        {
            bool result = false;
            try
            {
                writetrace("Entered check_sameconfig");
                Hashtable hashtable = new Hashtable();
                string vhdpath = "";
                // Fills hashtable, whose keys are joined below as the parent list and whose values
                // are compared with per-key ini entries, and sets vhdpath, which gates the
                // fallback comparison.
                GetVMMachinesvhdrecursive_restore(vmname, vmid, ref hashtable, ref vhdpath);
                // Hashtable key order is not defined, so this string can list the same parents in
                // a different order than the ini. That is why comparestring, which ignores order,
                // makes the decision below.
                string destinationparent = string.Join(ch_6.ToString(), hashtable.Keys.Cast<string>().ToArray());
                string parentdisk = readini(inipath, vmid, "parent_disk", "");
                if (parentdisk.ToLower() != destinationparent.ToLower())
                {
                    writetrace("check_sameconfig checkdisk: " + parentdisk);
                    writetrace("check_sameconfig parentdisk: " + destinationparent);
                    writetrace("check_sameconfig nfound false");
                    result = false;
                }
                // result is still false on every path reaching this line, so comparestring always
                // decides the parent match; the block above only traces the mismatch.
                if (!result)
                {
                    result = comparestring(parentdisk, destinationparent);
                }
                if (result)
                {
                    foreach (DictionaryEntry pair in hashtable)
                    {
                        parentdisk = "";
                        // The ini key is the hashtable key with each backslash turned into a
                        // space, for example key "D:\vm\a.vhdx" reads ini key "D: vm a.vhdx" and
                        // compares its value with the stored location.
                        string child = pair.Key.ToString().Replace("\\", " ");
                        string locatoin = pair.Value.ToString();
                        parentdisk = readini(inipath, vmid, child, "");
                        writetrace("check_sameconfig hard_disk: " + parentdisk);
                        writetrace("check_sameconfig child: " + locatoin);
                        // The first child whose stored location differs, ignoring case, ends the
                        // loop with false.
                        if (parentdisk.ToLower() != locatoin.ToLower())
                        {
                            writetrace("check_sameconfig child and child not same so returning false");
                            result = false;
                            break;
                        }
                        else
                            result = true;

                    }
                }

                // The fallback compares disk sets rather than parent chains. Keys are lowercased
                // so paths differing only in case collapse, and the empty catch below ignores the
                // duplicate key that Hashtable.Add throws.
                if (!result && (!string.IsNullOrEmpty(vhdpath)))
                {

                    Hashtable attachdisk = new Hashtable();
                    Hashtable new_vmhashtable = new Hashtable();
                    parentdisk = readini(inipath, vmid, "vhdpath", "");
                    if (!string.IsNullOrEmpty(parentdisk))
                    {
                        foreach (var vhd in Regex.Split(parentdisk, ch_6.ToString()).Where(d => !string.IsNullOrEmpty(d)))
                        {
                            try
                            {
                                attachdisk.Add(vhd.ToLower(), vhd);
                            }
                            catch { }
                        }

                        // root\virtualization\v2 is the Hyper-V WMI namespace, so new_vmhashtable
                        // is filled from the VM's current configuration.
                        ClassLibrary1.List_VM.GetVMMachines_Path("\\root\\virtualization\\v2", vmid, ref  new_vmhashtable);

                        // The fallback's answer is returned directly; when the ini has no vhdpath
                        // entry the method returns result, which is false.
                        return comparehashtable(attachdisk, new_vmhashtable);

                    }
                }


            }
            catch (Exception f)
            {

                writetrace("Error in checksameconfig" + f.ToString());
            }
            return result;
        }

        /// <summary>
        /// IDE_string holds "type,number,location", for example "IDE,0,1" gives ControllerType IDE,
        /// ControllerNumber 0 and ControllerLocation 1. The script finds the existing drive at that
        /// slot on the VM whose vmid matches and sets its path to path. Returns false when the
        /// pipeline wrote any error record.
        /// </summary>
        public bool attach_IDE_CONTROLLER(string vmid, string IDE_string, string path)
        {
            var success = true;
            try
            {
                writetrace("Entered in attach_IDE_CONTROLLER");
                var words = IDE_string.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var id_string = "get-vm | Where-Object {$_.vmid -eq $vmid} | Get-VMHardDiskDrive -ControllerType $controllertype -ControllerNumber $controllernumber -ControllerLocation $controllerlocation | Set-VMHardDiskDrive -path $diskpath";
                writetrace("attach_IDE_CONTROLLER new vid: " + vmid);
                writetrace("attach_IDE_CONTROLLER IDE_string: " + IDE_string);
                writetrace("attach_IDE_CONTROLLER id_string: " + id_string);
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();

                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception f)
                    {
                        writetrace("Exception in runspace scriptInvoker " + f.ToString());

                    }
                    using (PowerShell ps = PowerShell.Create())
                    {
                        ps.Runspace = runspace;
                        // The values go in as runspace variables, so a disk path with spaces
                        // reaches Set-VMHardDiskDrive as one argument.
                        runspace.SessionStateProxy.SetVariable("vmid", vmid);
                        runspace.SessionStateProxy.SetVariable("controllertype", words[0]);
                        runspace.SessionStateProxy.SetVariable("controllernumber", words[1]);
                        runspace.SessionStateProxy.SetVariable("controllerlocation", words[2]);
                        runspace.SessionStateProxy.SetVariable("diskpath", path);
                        ps.AddScript(id_string);
                        PSDataCollection<PSObject> results = new PSDataCollection<PSObject>();
                        ps.Streams.Error.Clear();
                        ps.Streams.Warning.Clear();
                        IAsyncResult async = ps.BeginInvoke<PSObject, PSObject>(null, results);
                        // This wait has no cancel check, so the call blocks until the cmdlet
                        // finishes.
                        while (!async.IsCompleted)
                        {
                            writetrace("Waiting for pipeline to finish...");
                            Thread.Sleep(1000);
                        }
                        if (ps.Streams.Error.Count > 0)
                        {
                            success = false;
                            foreach (ErrorRecord err in ps.Streams.Error)
                            {
                                writetrace("Error in attach_ide" + err.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception f)
            {
                writetrace("Error in attach_IDEC_CONTROLLER " + f.ToString());
            }
            return success;
        }

        /// <summary>
        /// Takes the same "type,number,location" input as attach_IDE_CONTROLLER, but
        /// Add-VMHardDiskDrive creates a new drive at that slot instead of changing the path of one
        /// already there. Returns false when the pipeline wrote any error record.
        /// </summary>
        public bool attach_IDE_CONTROLLER_newvm(string vmid, string IDE_string, string path)
        {
            var success = true;
            try
            {
                writetrace("Entered in attach_IDE_CONTROLLER_newvm");
                var words = IDE_string.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var id_string = "get-vm | Where-Object {$_.vmid -eq $vmid} | Add-VMHardDiskDrive -ControllerType $controllertype -ControllerNumber $controllernumber -ControllerLocation $controllerlocation -path $diskpath";
                writetrace("attach_IDE_CONTROLLER new vid: " + vmid);
                writetrace("attach_IDE_CONTROLLER IDE_string: " + IDE_string);
                writetrace("attach_IDE_CONTROLLER id_string: " + id_string);
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception f)
                    {
                        writetrace("Exception in runspace scriptInvoker " + f.ToString());

                    }
                    using (PowerShell ps = PowerShell.Create())
                    {
                        ps.Runspace = runspace;
                        runspace.SessionStateProxy.SetVariable("vmid", vmid);
                        runspace.SessionStateProxy.SetVariable("controllertype", words[0]);
                        runspace.SessionStateProxy.SetVariable("controllernumber", words[1]);
                        runspace.SessionStateProxy.SetVariable("controllerlocation", words[2]);
                        runspace.SessionStateProxy.SetVariable("diskpath", path);
                        ps.AddScript(id_string);
                        PSDataCollection<PSObject> results = new PSDataCollection<PSObject>();
                        ps.Streams.Error.Clear();
                        ps.Streams.Warning.Clear();
                        IAsyncResult async = ps.BeginInvoke<PSObject, PSObject>(null, results);
                       writetrace("Waiting for pipeline to finish...");
                        // The loop polls once a second without cancel checks, so a long cmdlet
                        // holds the restore here until it ends.
                        while (!async.IsCompleted)
                        {
                            
                            Thread.Sleep(1000);
                        }
                       writetrace("Completed for pipeline to finish...");

                        if (ps.Streams.Error.Count > 0)
                        {
                            success = false;
                            foreach (ErrorRecord err in ps.Streams.Error)
                            {
                                writetrace("Error in attach_ide_new" + err.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception f)
            {
                writetrace("Error in power_vmrestore " + f.ToString());
            }
            return success;
        }

        /// <summary>
        /// For each controller id listed under Attach_controller/ID, reads its disk from
        /// Attach_disk. When that disk's own ini section has a path, it copies the disk's backup
        /// folder into copyfolder and points the VM new_vid at copyfolder plus the disk through
        /// attach_IDE_CONTROLLER. Returns false when no controller was attached.
        /// </summary>
        public bool attachidescscicontroller(string backupfolder, string inipath, string new_vid, string vmid, string copyfolder, string vmname)
        {
            bool success = false;
            bool attachfailed = false;
            try
            {
                writetrace("Entered attachidescscicontroller");
                string controlellers = readini(inipath, "Attach_controller", "ID", "");
                if (!string.IsNullOrEmpty(controlellers))
                {
                    // Controller ids are separated by '#'; empty ids are skipped. success ends up
                    // false if any controller attach failed.
                    foreach (var controller_id in controlellers.Split(new[] { '#' }).Where(c => !string.IsNullOrEmpty(c)))
                    {
                        // Removing colons turns a drive-qualified entry into a relative path
                        // usable under backupfolder, under copyfolder and as an ini section name;
                        // for example "D:\vm\a.vhdx" becomes "D\vm\a.vhdx".
                        var attcd = readini(inipath, "Attach_disk", controller_id, "").Replace(":", "");
                        if (!string.IsNullOrEmpty(readini(inipath, attcd, "path", "")))
                        {
                            var vhdpath = getdirindexvhd(attcd);
                            var fileprevpath = backupfolder + "\\" + vhdpath;
                            // The destination folder is created before the backup folder is
                            // checked, so it exists even when nothing is copied into it.
                            Directory.CreateDirectory(copyfolder + "\\" + vhdpath);
                            var destpath = copyfolder + "\\" + vhdpath;
                            writetrace("attachidescscicontroller dest: " + destpath);
                            if (Directory.Exists(fileprevpath))
                            {
                                var subfiles = Directory.GetFiles(backupfolder + "\\" + vhdpath, "*.*", SearchOption.AllDirectories);
                                foreach (var subfile in subfiles)
                                {

                                    var temp = subfile.ToLower();
                                    // temp is lowercased, so a match on vmname plus "_" plus vmid
                                    // is found regardless of case, and folders built from temp are
                                    // created in lowercase. When the marker is found past position
                                    // 0, the rest of the path from just after its first character
                                    // goes through getdirindexvhd, and the text before the first
                                    // backslash of that result is dropped before the folder is
                                    // created under copyfolder.
                                    var pos = temp.LastIndexOf(vmname.ToLower() + "_" + vmid.ToLower());
                                    if (pos > 0)
                                    {
                                        var newvhdpath = getdirindexvhd(temp.Substring(pos + 1).Trim('\\'));

                                        var pos1 = newvhdpath.IndexOf('\\');
                                        if (pos1 > 0)
                                            newvhdpath = newvhdpath.Substring(pos1).Trim('\\');
                                        Directory.CreateDirectory(copyfolder + "\\" + newvhdpath);


                                        destpath = copyfolder + "\\" + newvhdpath;
                                    }

                                    // Every file keeps its own name in the destination, and
                                    // overwrite is set so files left by an earlier attempt are
                                    // replaced.
                                    var filename = getlastindexvhd(subfile);
                                    writetrace("attachidescscicontroller copy: " + subfile + " Destination: " + destpath + "\\" + filename);
                                    try
                                    {
                                        File.Copy(subfile, destpath + "\\" + filename, true);
                                    }
                                    catch (Exception f)
                                    {
                                        writetrace(string.Format("Error in file copy newPath: {0} dest: {1}\\{2} Reason: {3}", subfile, destpath, filename, f));
                                    }

                                }
                            }
                            // attach_IDE_CONTROLLER is on the left of && so it is still called for
                            // every controller after a failure, while attachfailed keeps success
                            // false from then on.
                            success = attach_IDE_CONTROLLER(new_vid, controller_id, copyfolder + "\\" + attcd) && !attachfailed;
                            attachfailed = !success;
                        }
                    }
                }
            }
            catch (Exception f)
            {
                writetrace("Error in attachidescicontroller" + f.ToString());
            }
            return success;
        }

        /// <summary>
        /// Copies every entry of the ch_6-separated Allvhds/list ini value, each a path relative to
        /// backupfolder, to the same relative path under restorefolder. Returns false on the first
        /// failed copy, on cancel or on an exception. Entries whose backup file does not exist are
        /// skipped without failing.
        /// </summary>
        public bool copyallvhd_restoredirectory(string inipath, string vmid, string backupfolder, string restorefolder)
        {
            bool success = true;
            try
            {
                writetrace("Enetered copyallvhd_restoredirectory");
                string vhdvalue = readini(inipath, "Allvhds", "list", "");
                string[] srcmap = vhdvalue.Split(ch_6);
                if (srcmap.Length != 0)
                {
                    for (int w = 0; w < srcmap.Length; w++)
                    {
                        if (srcmap[w] != "")
                        {
                            // restoredfile is declared inside the loop, so each undo delegate
                            // deletes its own entry's file rather than the last one copied.
                            string restoredfile = restorefolder + "\\" + srcmap[w];
                            writetrace("Filecopy from same directory");
                            // An entry without a backslash is a bare file name copied straight
                            // into restorefolder; any other entry needs its folder created first.
                            if (!srcmap[w].Contains("\\"))
                            {
                                if (File.Exists(backupfolder + "\\" + srcmap[w]))
                                {
                                    writetrace("[Added Rollback] 5File, Filecopy Source::" + backupfolder + "\\" + srcmap[w] + "Destnation ::" + restorefolder + "\\" + srcmap[w]);

                                    try
                                    {
                                        File.Copy(backupfolder + "\\" + srcmap[w], restorefolder + "\\" + srcmap[w], true);
                                        // The undo entry is added only after the copy succeeds, so
                                        // a failed copy leaves no entry for this file.
                                        rollbackManager.Register("5File: " + restorefolder + "\\" + srcmap[w], delegate ()
                                        {
                                            File.Delete(restoredfile);
                                        });

                                    }
                                    catch (Exception f)
                                    {
                                        success = false;
                                        writetrace("Filecopy failed" + f.ToString());
                                        // The loop stops at the first failure; files copied so far
                                        // stay in place with their undo entries registered.
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                writetrace("[Added Rollback] 6Directory, Filecopy from diferent directory");
                                string dirpath = getdirindexvhd(srcmap[w]);
                                // The folder is created and registered for recursive deletion
                                // before the copy, so a rollback removes it together with any
                                // other entries copied into it.
                                Directory.CreateDirectory(restorefolder + "\\" + dirpath);
                                rollbackManager.Register("6Directory: " + restorefolder + "\\" + dirpath, delegate ()
                                {
                                    Directory.Delete(restorefolder + "\\" + dirpath, true);
                                });
                                if (File.Exists(backupfolder + "\\" + srcmap[w]))
                                {
                                    writetrace("Filecopy Source::" + backupfolder + "\\" + srcmap[w] + "Destnation ::" + restorefolder + "\\" + srcmap[w]);

                                    try
                                    {
                                        File.Copy(backupfolder + "\\" + srcmap[w], restorefolder + "\\" + srcmap[w], true);
                                        writetrace("[Added Rollback] 7File");
                                        rollbackManager.Register("7File: " + restorefolder + "\\" + srcmap[w], delegate ()
                                        {
                                            File.Delete(restoredfile);
                                        });
                                    }
                                    catch (Exception f)
                                    {
                                        success = false;
                                        writetrace("Error in file copy" + f.ToString());
                                        break;
                                    }
                                }
                            }
                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                            // Cancel is checked after each entry. Rollback runs every undo entry
                            // registered on the shared manager, including those registered earlier
                            // in the restore, such as the destination folder created by
                            // Multiple_disk_child_merge.
                            if (isCancelinProgress || checkforRestorecancel())
                            {

                                isCancelinProgress = true;
                                writerestoreresult("cancelled");
                                rollbackManager.Rollback();
                                if (rollbackManager.HasErrors)
                                {
                                    writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                                }
                                rollbackManager.Clear(isCancelinProgress);
                                return false;
                            }
                        }

                    }
                }
            }
            catch (Exception f)
            {
                writetrace("Error in copyallvhd" + f.ToString());
                success = false;

            }
            return success;
        }

        /// <summary>
        /// Runs Merge-VHD to merge the child disk into destination. Returns false on the first
        /// error record or any exception, and true on the first output object or when the pipeline
        /// ends with neither errors nor output. The Name property is read only for the trace.
        /// </summary>
        public static bool merge_powershell(string child, string destination)
        {
            var success = true;
            try
            {
                writetrace("Entered merge_powershell path: " + child + " destination: " + destination);
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();

                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception f)
                    {
                        writetrace("Exception in runspace scriptInvoker " + f.ToString());

                    }
                    using (PowerShell ps = PowerShell.Create())
                    {
                        ps.Runspace = runspace;
                        // AddCommand with AddParameter passes the paths as parameter values, so
                        // they are not parsed as script text.
                        ps.AddCommand("Merge-VHD")
                            .AddParameter("path", child)
                            .AddParameter("DestinationPath", destination);

                        PSDataCollection<PSObject> results = new PSDataCollection<PSObject>();
                        ps.Streams.Error.Clear();
                        ps.Streams.Warning.Clear();
                        IAsyncResult async = ps.BeginInvoke<PSObject, PSObject>(null, results);

                        // There is no cancel check while merging; Merge_vhds checks for cancel
                        // just before calling this.
                        while (!async.IsCompleted)
                        {
                            writetrace("Waiting for pipeline to finish...");
                            Thread.Sleep(1000);
                        }
                        if (ps.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord err in ps.Streams.Error)
                            {
                                writetrace("Error in merge_shell" + err.ToString());
                                return false;
                            }
                        }
                        foreach (PSObject result in results)
                        {
                            string name = (string)result.Properties["Name"].Value;

                            writetrace("Success + " + name);

                            return true;
                        }


                    }
                }
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Walks from curretn_controllerpath up its parent chain to the topmost disk, reports that
        /// disk in parent, merges the child into it and records child to parent in hashtable.
        /// Example: if GetVirtualHardDiskInfo_recursive gives B for C, A for B and "" for A, parent
        /// becomes A and C is merged into A. If the first call returns empty, parent equals the
        /// child path itself.
        /// </summary>
        public bool Merge_vhds(string vhddestination, string inipath, string curretn_controllerpath, ref Hashtable hashtable, ref string parent)
        {
            bool success = true;
            try
            {
                writetrace("Entered Merge_vhds");
                string currentvhdpath = curretn_controllerpath;
                while (true)
                {
                    string location = GetVirtualHardDiskInfo_recursive(currentvhdpath, "", "");
                    if ((location == "") || (location == null))
                    {
                        break;
                    }
                    currentvhdpath = location.Trim();
                }

                parent = currentvhdpath;
                writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                // Only the external cancel request is checked here, not isCancelinProgress. A
                // cancel rolls back everything registered so far and returns false before any
                // merge starts.
                if (checkforRestorecancel())
                {
                    isCancelinProgress = true;
                    writerestoreresult("cancelled");
                    rollbackManager.Rollback();
                    if (rollbackManager.HasErrors)
                    {
                        writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                    }
                    rollbackManager.Clear(isCancelinProgress);
                    return false;
                }


                success = merge_powershell(curretn_controllerpath, currentvhdpath);
                // The mapping is added whether or not the merge succeeded. A child path already
                // present in hashtable makes Add throw, which the catch turns into false.
                hashtable.Add(curretn_controllerpath, currentvhdpath);

            }
            catch (Exception f)
            {
                writetrace("Error in merge_VHDS" + f.ToString());
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Drives the disk part of a restore: chooses a drive, creates the destination folder,
        /// copies all VHDs, then merges each attached child disk when the ini marks a duplicate
        /// parent. map_controler receives controller id to merged parent path for each successful
        /// merge. The method returns false on cancel, on lack of space, on a failed copy or on an
        /// exception.
        /// </summary>
        public bool Multiple_disk_child_merge(string vmname, string vmid, string backupfolder, ref Hashtable map_controler)
        {

            var success = false;
            // map_id is shared by every Merge_vhds call below, so the same child path reached by
            // two controllers fails the second merge through the duplicate key.
            Hashtable map_id = new Hashtable();
            bool overallmergesucess = false;
            bool mergefailed = false;
            try
            {
                writetrace("Enetered Multiple_disk_child_merge");
                string hypervbackup = backupfolder + "\\Hypervbackup.ini";
                string vhddestinationpath = "";

                // The space needed is the sum of the config and VHD totals that the two helpers
                // report for backupfolder.
                var rereuiredsize = total_filesize_config(backupfolder);
                rereuiredsize = rereuiredsize + total_filesize_vhd(backupfolder, false);
         

                // Path.GetPathRoot of a system directory such as "C:\Windows\system32" gives
                // "C:\", and Substring(0, 3) keeps "C:\". The system drive is preferred, otherwise
                // getdrivefreespace picks a fixed drive, and with none the method returns before
                // creating anything.
                DriveInfo DI = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 3));
                string driveletter = "";
                if (DI.AvailableFreeSpace >= rereuiredsize)
                {
                    driveletter = Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 3);

                }
                else
                {
                    getdrivefreespace(rereuiredsize, ref driveletter);
                }

                if (driveletter.Length < 1)
                    return false;

                vhddestinationpath = driveletter + "Virtual_disk";
                Directory.CreateDirectory(vhddestinationpath);
                // The Ticks suffix makes the folder name different for each run, so an earlier
                // restore of the same VM is not reused.
                vhddestinationpath = driveletter + "Virtual_disk\\" + ConvertMachineNameForHyperV(vmname) + "_" + DateTime.Now.Ticks.ToString();
                writetrace("[Added Rollback] 8Directory");
                // The undo entry is registered before the folder is created and deletes it
                // recursively, so any later cancel also removes every file copied or merged into
                // it.
                rollbackManager.Register("8Directory: " + vhddestinationpath, delegate ()
                {
                    Directory.Delete(vhddestinationpath, true);
                });

                writetrace("vhddestinationpath is " + vhddestinationpath);
                Directory.CreateDirectory(vhddestinationpath);

                try
                {
                    // Grants the Hyper-V Administrators group full control, inherited by
                    // subfolders and files. A failure here is traced and the restore continues.
                    DirectoryInfo dInfo = new DirectoryInfo(vhddestinationpath);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    FileSystemAccessRule accessRule = new FileSystemAccessRule("BUILTIN\\Hyper-V Administrators", FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                   PropagationFlags.None, AccessControlType.Allow);
                    dSecurity.AddAccessRule(accessRule);

                    dInfo.SetAccessControl(dSecurity);
                }
                catch (Exception f)
                {
                    writetrace("error in Multiple_disk_child_merge " + f.ToString());

                }

                writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                if (isCancelinProgress || checkforRestorecancel())
                {
                    writetrace("Returning vm_restore for vmname: " + vmname + " >> Cancelled by User");

                    isCancelinProgress = true;
                    writerestoreresult("cancelled");
                    rollbackManager.Rollback();
                    if (rollbackManager.HasErrors)
                    {
                        writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                    }
                    rollbackManager.Clear(isCancelinProgress);
                    return false;
                }
                writetrace("copyallvhd_restoredirectory");
                // copyallvhd_restoredirectory sets isCancelinProgress when it is cancelled, so the
                // check just after it also returns false in that case.
                bool result = copyallvhd_restoredirectory(hypervbackup, vmid, backupfolder, vhddestinationpath);
                writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                if (isCancelinProgress || checkforRestorecancel())
                {
                    writetrace("Returning vm_restore for vmname: " + vmname + " >> Cancelled by User");

                    isCancelinProgress = true;
                    writerestoreresult("cancelled");
                    rollbackManager.Rollback();
                    if (rollbackManager.HasErrors)
                    {
                        writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                    }
                    rollbackManager.Clear(isCancelinProgress);
                    return false;
                }
                // A failed copy returns false without rolling back here; its undo entries stay
                // registered on the shared manager.
                if (!result)
                {
                    writetrace("copyallvhd_restoredirectory failed");

                    return false;
                }
                // Merging happens only when the ini has a Duplicate_parent value for vmid.
                // Otherwise the method returns overallmergesucess, which is still false.
                if (readini(hypervbackup, vmid, "Duplicate_parent", "").Length > 0)
                {
                    writetrace("Finding  dup_parent");
                    string atach_controller = readini(hypervbackup, "Attach_controller", "ID", "");
                    writetrace("Attach_controller");
                    if (atach_controller.Length > 0)
                    {
                        // Controller ids are separated by '#', and empty ids are skipped.
                        string[] controlid = atach_controller.Split(new[] { '#' });
                        if (controlid.Length != 0)
                        {
                            for (int p = 0; p < controlid.Length; p++)
                            {
                                if (controlid[p] != "")
                                {
                                    var curettn_controller = readini(hypervbackup, "Attach_disk", controlid[p], "");
                                    if (curettn_controller.Length > 0)
                                    {
                                        writetrace("Entered Merge_vhds :");
                                        // Colons are removed as in attachidescscicontroller. When
                                        // the resulting section has a path, the disk is the
                                        // relative entry under vhddestinationpath; otherwise only
                                        // the name given by getlastindexvhd is joined to the
                                        // destination folder.
                                        curettn_controller = curettn_controller.Replace(":", "");
                                        if (readini(hypervbackup, curettn_controller, "path", "").Length > 0)
                                        {

                                            var curretn_controllerpath = vhddestinationpath + "\\" + curettn_controller;
                                            string parent = "";
                                            writetrace("Entered Merge_vhds");
                                            bool sucess = Merge_vhds(vhddestinationpath, hypervbackup, curretn_controllerpath, ref map_id, ref parent);
                                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                                            if (isCancelinProgress || checkforRestorecancel())
                                            {
                                                writetrace("Returning vm_restore for vmname: " + vmname + " >> Cancelled by User");

                                                isCancelinProgress = true;
                                                writerestoreresult("cancelled");
                                                rollbackManager.Rollback();
                                                if (rollbackManager.HasErrors)
                                                {
                                                    writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                                                }
                                                rollbackManager.Clear(isCancelinProgress);
                                                return false;
                                            }
                                            if (sucess)
                                            {

                                                // Assigning !mergefailed rather than true keeps the
                                                // result false once any earlier merge has failed.
                                                overallmergesucess = !mergefailed;
                                                 writetrace("Entered Merge_vhds success");
                                                // Adding the same controller id twice throws, and
                                                // the outer catch then returns success, which is
                                                // false.
                                                map_controler.Add(controlid[p], parent);

                                            }
                                            else
                                            {
                                                 writetrace("Entered Merge_vhds failure");
                                                overallmergesucess = false;
                                                mergefailed = true;
                                             
                                            }
                                        }
                                        else
                                        {
                                             writetrace("Entered Merge_vhds without :");
                                            // This branch differs from the one above only in how
                                            // the disk path is built; the cancel handling and
                                            // success bookkeeping are the same.
                                            var curnetvhdname = getlastindexvhd(curettn_controller);
                                            string parent = "";
                                            bool sucess = Merge_vhds(vhddestinationpath, hypervbackup, vhddestinationpath + "\\" + curnetvhdname, ref map_id, ref parent);
                                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                                            if (isCancelinProgress || checkforRestorecancel())
                                            {
                                                writetrace("Returning vm_restore for vmname: " + vmname + " >> Cancelled by User");

                                                isCancelinProgress = true;
                                                writerestoreresult("cancelled");
                                                rollbackManager.Rollback();
                                                if (rollbackManager.HasErrors)
                                                {
                                                    writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                                                }
                                                rollbackManager.Clear(isCancelinProgress);
                                                return false;
                                            }
                                            if (sucess)
                                            {
                                                writetrace("Entered Merge_vhds true :");
                                                overallmergesucess = !mergefailed;
                                                map_controler.Add(controlid[p], parent);
                                            }
                                            else
                                            {
                                                writetrace("Entered Merge_vhds false :");
                                                overallmergesucess = false;
                                                mergefailed = true;
                                    
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }

                }
                // This value is true only when every controller merged succeeded; it stays false
                // when no controller qualified for a merge.
                return overallmergesucess;
            }
            catch (Exception f)
            {
                // Any exception, including a duplicate key in map_controler, ends here, and
                // success is never set to true in this method.
                writetrace("error in Multiple_disk_child_merge " + f.ToString());
            }
            return success;
        }
    }
}
