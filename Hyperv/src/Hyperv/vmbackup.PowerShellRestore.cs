using System;
using System.IO;

using System.Xml.Schema;
using System.Collections;
using System.IO.Compression;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Management;
using ClassLibrary1;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using HypervBackup;

namespace Hyperv
{
    public partial class vmbackup
    {
        private static string escape_psliteral(string value)
        {
            // Doubles every single quote, including the curly variants PowerShell also accepts as
            // quote characters, so the value can sit inside a single-quoted literal. Example:
            // O'Brien becomes O''Brien. A null value yields an empty string rather than throwing.
            return Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0");
        }

        public bool power_vmrestore_Alternative(string backupfolder, string vmid, string vmanme, string path, string vhdsource, string vhddestination, string VirtualMachinePath, ref string erroroutput, bool SameNameVMExist = false)
        {
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");

                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }
                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // use "AddScript" to add the contents of a script file to the end of the execution pipeline.
                        // use "AddCommand" and "AddParameter" to add a single command to the pipeline.
                        PowerShellInstance.AddCommand("Import-VM");
                        PowerShellInstance.AddParameter("Path", path);
                        PowerShellInstance.AddParameter("Copy");
                        PowerShellInstance.AddParameter("GenerateNewId");
                        PowerShellInstance.AddParameter("VhdSourcePath", vhdsource);
                        PowerShellInstance.AddParameter("vhddestination", vhddestination);
                        PowerShellInstance.AddParameter("VirtualMachinePath", VirtualMachinePath);

                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        //for showing the error logs
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();
                        //for rollback
                        writetrace("[Added Rollback] 3Directory, May need remove_vm with ID");
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                        // Both rollback actions are registered after the import has already
                        // started, so a rollback wipes the whole destination folder and stops the
                        // management service, whichever stage the import reached.
                        rollbackManager.Register("3Directory: " + vhddestination, () =>
                            {
                                Directory.Delete(vhddestination, true);
                            }
                            );
                        rollbackManager.Register("Service Stop", () =>
                           {
                               executecancel_restore("net.exe", "stop vmms", true);
                           }
                            );

                        string ibpath = get_iblocalpath();
                        long wholevol = 0;
                        long reqspace = 0;

                        DirectoryInfo source_vm_vhddirectory = new DirectoryInfo(vhdsource);
                        // Only .vhdx and .avhdx files in the top level of the source folder are
                        // counted. Subfolders and .vhd files add nothing to the progress target.
                        foreach (FileInfo dir in source_vm_vhddirectory.GetFiles())
                        {
                            // The suffix match is case sensitive, so a file named with upper-case
                            // .VHDX is not counted.
                            if (dir.Name.EndsWith(".vhdx") || dir.Name.EndsWith(".avhdx"))
                            {
                                reqspace += dir.Length;
                            }
                        }

                        writetrace("Waiting for pipeline to finish...");
                        while (!asyncResult.IsCompleted)
                        {
                            writetrace("Waiting for pipeline to finish...");
                            try
                            {
                                // The progress file is an estimate, not the real copied size. It
                                // grows by a fixed step per poll and stops at 78% of the disk
                                // total, so it never shows completion before Import-VM returns.
                                if (wholevol < (reqspace * 0.78))
                                {
                                    // 62914560 bytes is 60 MiB per 2-second poll. Example: 10 GiB
                                    // of disks caps at about 8.4 GiB, which takes roughly 140
                                    // polls, about 4.7 minutes.
                                    wholevol += 62914560;
                                    // The file is overwritten, not appended, so a reader always
                                    // sees one number, the latest estimate.
                                    StreamWriter sw = new StreamWriter(ibpath + "\\IBCOMMON\\HypervProgress.txt", false);
                                    if (sw != null)
                                    {
                                        sw.WriteLine(wholevol);
                                        sw.Close();
                                    }
                                }
                                writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                                // On cancel this loop only breaks. The pipeline is not stopped and
                                // rollback is not run here, unlike power_vmrestore_newid, so the
                                // caller must handle both.
                                if (isCancelinProgress || checkforRestorecancel())
                                {
                                    isCancelinProgress = true;
                                    writetrace("Returning vm_restore for vmname: " + vmanme + " >> Cancelled by User");
                                    writerestoreresult("cancelled");
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            System.Threading.Thread.Sleep(2000);
                        }
                        writetrace("completed  pipeline finish...");
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord ss in PowerShellInstance.Streams.Error)
                            {
                                writetrace("Error in power_restore" + ss.ToString());
                                erroroutput = erroroutput + ss.ToString();
                            }
                        }
                        bool success = false;
                        foreach (PSObject outputItem in outputCollection)
                        {
                            writetrace(string.Format("Size of Collection::{0}", outputCollection.Count));
                            // This branch reads the Name property, while the newid path reads
                            // VMName. Each cast throws if the property is missing, and the outer
                            // catch then turns that into false.
                            String name = (string)outputItem.Properties["Name"].Value;
                            Guid newid = (Guid)outputItem.Properties["VMId"].Value;
                            string vid = newid.ToString();
                            writetrace("[Added Rollback] 41Remove");
                            rollbackManager.Register("41Remove: " + name + "," + newid, () =>
                            {
                                remove_vm_new(newid.ToString(), name);
                            }
                            );
                            string newname = string.Empty;
                            if (CheckVMWithSameNameExistsandRename(vid, name, out newname))
                            {
                                if (!string.IsNullOrEmpty(newname))
                                {
                                    name = newname;
                                }
                            }
                            // The VM may already have been imported and a removal registered, yet
                            // a cancel still reports failure so the caller rolls back.
                            if (isCancelinProgress)
                            {
                                success = false;
                            }
                            else
                            {
                                writetrace("Success + " + name + "new ID:" + vid);
                                success = true;
                            }
                            // Only the first returned VM is used. An empty output, for example
                            // after an import error, leaves success false.
                            break;
                        }
                        return success;
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Error in power_vmrestore " + e.ToString());
            }
            return false;
        }


        //OnlyFINALIZED -same config
     public bool power_vmrestore_sameconfig(string path, ref string erroroutput)
        {
            try
            {
                writetrace("Enetered power_vmrestore_sameconfig" + path);
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        PowerShellInstance.AddCommand("Import-VM");
                        PowerShellInstance.AddParameter("Path", path);

                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();

                        // invoke execution on the pipeline (use Async method to execute script asynchronously)
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                        writetrace("Waiting for pipeline to finish...");

                        // This loop has no cancel check, so it blocks until Import-VM finishes.
                        while (!asyncResult.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        writetrace("completed  pipeline finish...");

                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord ss in PowerShellInstance.Streams.Error)
                            {
                                writetrace("Error in power_restore_sameconf" + ss.ToString());
                                erroroutput = erroroutput + ss.ToString();
                            }
                        }
                        bool success = false;
                        // Count is never negative, so this check only guards against null before
                        // logging.
                        if (outputCollection != null && outputCollection.Count >= 0)
                            writetrace("OutputCollection size" + outputCollection.Count.ToString());
                        foreach (PSObject outputItem in outputCollection)
                        {

                            writetrace(string.Format("Size of Collection::{0}", outputCollection.Count));
                             
                            String name = (string)outputItem.Properties["Name"].Value;
                            Guid newid = (Guid)outputItem.Properties["VMId"].Value;
                            string vid = newid.ToString();
                            writetrace("[Added Rollback] 42Remove");
                            rollbackManager.Register("42Remove: " + name + "," + newid, () =>
                            {
                                remove_vm_new(newid.ToString(), name);
                            }
                            );
                            string newname = string.Empty;
                            if (CheckVMWithSameNameExistsandRename(vid, name, out newname))
                            {
                                if (!string.IsNullOrEmpty(newname))
                                {
                                    name = newname;
                                }
                            }
                            writetrace("Success + " + name + "ID:" + vid);
                            success = true;
                            break;
                        }
                        return success;
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Error in power_vmrestore_sameconfig " + e.ToString());
            }
            return false;
        }

        //ONLY FINALIZED
        // TWO STEP  - FIRST STEP
        public bool power_vmrestore_newid(string backupfolder, string vmid, string vmanme, string path, string vhdsource, string vhddestination, string VirtualMachinePath, ref string newid, ref string erroroutput)
        {
            try
            {
                writetrace("Entered power_vmrestore_newid");
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // use "AddScript" to add the contents of a script file to the end of the execution pipeline.
                        // use "AddCommand" and "AddParameter" to add a single command to the pipeline.
                        PowerShellInstance.AddCommand("Import-VM");
                        PowerShellInstance.AddParameter("Path", path);
                        PowerShellInstance.AddParameter("Copy");
                        PowerShellInstance.AddParameter("GenerateNewId");
                        PowerShellInstance.AddParameter("VhdSourcePath", vhdsource);
                        PowerShellInstance.AddParameter("vhddestination", vhddestination);
                        PowerShellInstance.AddParameter("VirtualMachinePath", VirtualMachinePath);

                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                        writetrace("Waiting for pipeline to finish...");
                        while (!asyncResult.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(1000);
                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                            if (isCancelinProgress || checkforRestorecancel())
                            {
                                isCancelinProgress = true;
                                writetrace("Returning vm_restore for vmname: " + vmanme + " >> Cancelled by User");
                                writerestoreresult("cancelled");
                                // The order matters: the pipeline is stopped before rollback so
                                // the import is no longer writing files that rollback deletes.
                                // Clear runs last so the list is not reused after rollback.
                                PowerShellInstance.Stop();
                                rollbackManager.Rollback();
                                if(rollbackManager.HasErrors)
                                {
                                    writetrace(string.Format("Error while rolling back:: {0}",rollbackManager.RollbackErrors));
                                }
                                rollbackManager.Clear(isCancelinProgress);
                                return false;
                            }
                        }
                        writetrace("Completed for pipeline finish");
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord er in PowerShellInstance.Streams.Error)
                            {
                                writetrace("Error in power_restore_newid" + er.ToString());
                                erroroutput = erroroutput + er.ToString();
                            }
                        }
                        writetrace("erroroutput power_vmrestore_newid ::" + erroroutput);
                        bool success = false;
                        foreach (var outputItem in outputCollection)
                        {
                            writetrace(string.Format("Size of Collection::{0}", outputCollection.Count));
                            string name = (string)outputItem.Properties["VMName"].Value;
                            Guid vid = (Guid)outputItem.Properties["VMId"].Value;
                            // newid is set before the rename, so the caller gets the id even if
                            // renaming fails.
                            newid = vid.ToString();
                            writetrace("[Added Rollback] 4Remove");
                            // The removal is registered before the rename check, so a later
                            // rollback still finds the VM by its new id even if it was renamed.
                            rollbackManager.Register("4Remove: " + name + "," + vid, () =>
                            {
                                remove_vm_new(vid.ToString(), name);
                            }
                            );
                            string newname = string.Empty;
                            if (CheckVMWithSameNameExistsandRename(newid, name, out newname))
                            {
                                if (!string.IsNullOrEmpty(newname))
                                {
                                    name = newname;
                                }
                            }
                            writetrace("Success + " + name);
                            success = true;
                            break;
                        }
                        return success;
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Error in power_vmrestore " + e.ToString());
            }
            return false;
        }


        //Only finalized
        //TWO SETP - First
        public bool Get_netorkadaptererror(string backupfolder, string vmid, string vmanme, string path, string vhdsource, string vhddestination, string VirtualMachinePath, ref string error )
        {
            // found starts false and is set true only when an incompatibility carries the value
            // 33012, so exceptions and a cancelled run return false unless it was already seen.
            bool found = false;
            try
            {
                writetrace("Entered Get_netorkadaptererror ");
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // use "AddScript" to add the contents of a script file to the end of the execution pipeline.
                        // use "AddCommand" and "AddParameter" to add a single command to the pipeline.
                        PowerShellInstance.AddCommand("compare-VM");
                        PowerShellInstance.AddParameter("Path", path);
                        PowerShellInstance.AddParameter("Copy");
                        PowerShellInstance.AddParameter("VhdSourcePath", vhdsource);
                        PowerShellInstance.AddParameter("vhddestination", vhddestination);
                        PowerShellInstance.AddParameter("VirtualMachinePath", VirtualMachinePath);

                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();

                        // invoke execution on the pipeline (use Async method to execute script asynchronously)
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
                        while (!asyncResult.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(1000);
                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                            if (isCancelinProgress || checkforRestorecancel())
                            {
                                                             isCancelinProgress = true;
                                writetrace("Returning vm_restore for vmname: " + vmanme + " >> Cancelled by User");
                                writerestoreresult("cancelled");
                                    // On cancel the pipeline and runspace are disposed by hand
                                    // before rollback. The using blocks then dispose them a second
                                    // time on return.
                                    PowerShellInstance.Stop();
    
                                PowerShellInstance.Dispose();
                                runspace.Close();
                                runspace.Dispose();
                                rollbackManager.Rollback();
                                if(rollbackManager.HasErrors)
                                {
                                    writetrace(string.Format("Error while rolling back:: {0}",rollbackManager.RollbackErrors));
                                }
                                rollbackManager.Clear(isCancelinProgress);
                                return false;
                            }
                        }
                        foreach (var e in PowerShellInstance.Streams.Error)
                        {
                            Console.WriteLine(e.ToString() + " -> error");
                        }
                        string outptresov= "";
                        foreach (var outputItem in outputCollection)
                        {
                            // The cast throws if Incompatibilities is not an object array. The
                            // outer catch logs it and the method returns found as it stood.
                            foreach (var t in (object[])outputItem.Properties["Incompatibilities"].Value)
                            {

                                foreach (var p in t.GetType().GetProperties())
                                {
                                    var propertyname = p.Name;
                                    var propertyvalue = p.GetValue(t, null);
                                    if (propertyvalue != null && propertyvalue.ToString() == "33012")
                                    {
                                        writetrace("found network adapter error");
                                        found = true;
                                    }
                                    // error is overwritten for each property, so after the loops
                                    // the ref value holds only the last property seen. outptresov
                                    // collects all of them but is never returned.
                                    error = propertyname + "::" + (propertyvalue != null ? propertyvalue : null) + "\\n";
                                    outptresov += error;
                                }

                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Entered Get_netorkadaptererror function error" + e.ToString());
            }
            return found;
        }


#if false // older copies of seven methods that vmbackup.cs holds; vmbackup.cs's are built
        //Only finalized -second
        public bool removenetworkadapterandexecute(string vhdsource, string vhddestination, string vmcxpath, string vmmachinepath, ref string newid, ref string erroroutput)
        {
            try
            {
                writetrace("Entered removenetworkadapterandexecute ");
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }
                    string script ="";
                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // use "AddScript" to add the contents of a script file to the end of the execution pipeline.
                        // use "AddCommand" and "AddParameter" to add a single command to the pipeline.
                        script = "$result=compare-vm '" + escape_psliteral(vmcxpath) + "' -copy -VhdSourcePath '" + escape_psliteral(vhdsource) + "' -vhddestination '" + escape_psliteral(vhddestination) + "' -VirtualMachinePath '" + escape_psliteral(vmmachinepath) + "';";
                        // Only the first incompatibility's source is disconnected. This assumes
                        // the network adapter issue is listed first; any other incompatibility
                        // stays in the report and can still make the import fail.
                        script += " $result.Incompatibilities[0].Source | Disconnect-VMNetworkAdapter ;";
                        // Importing from the compatibility report reuses the adapted configuration
                        // held in $result, so the script must run as one unit in the same session.
                        // Separate commands would lose the variable.
                        script += "import-vm -CompatibilityReport $result";
                        PowerShellInstance.AddScript(script);
                        writetrace("Entered removenetworkadapterandexecute " + script);

                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();

                        // invoke execution on the pipeline (use Async method to execute script asynchronously)
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke(null, outputCollection);
                        while (!asyncResult.IsCompleted)
                        {
                            writetrace("waiting to finish");
                            System.Threading.Thread.Sleep(1000);
                            writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                            if (isCancelinProgress || checkforRestorecancel())
                            {
                                writetrace("Returning vm_restore >> Cancelled by User");
                                isCancelinProgress = true;
                                writerestoreresult("cancelled");
                                PowerShellInstance.Stop();
                                // A cancel only stops the pipeline and leaves the loop. No
                                // rollback runs here, and any output that was produced is still
                                // processed below.
                                break;
                            }
                        }
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {

                            foreach (ErrorRecord ss in PowerShellInstance.Streams.Error)
                            {
                                Console.WriteLine(ss.ToString() + " -> error");
                                erroroutput = erroroutput + "::" + ss.ToString();
                            }

                        }
                        writetrace("Completed output " + erroroutput);

                        foreach (var outputItem in outputCollection)

                        {
                            writetrace(string.Format("Size of Collection::{0}", outputCollection.Count));
                             
                            string name = (string)outputItem.Properties["VMName"].Value;
                            Guid test = (Guid)outputItem.Properties["VMId"].Value;
                            newid = test.ToString();
                            writetrace("[Added Rollback] 4Remove");
                            rollbackManager.Register("4Remove: " + name + "," + newid, () =>
                            {
                                remove_vm_new(test.ToString(), name);
                            }
                            );

                            string newname = string.Empty;
                            if (CheckVMWithSameNameExistsandRename(newid, name, out newname))
                            {
                                if (!string.IsNullOrEmpty(newname))
                                {
                                    name = newname;
                                }
                            }
                            writetrace("Success + " + name + "new ID:" + newid);
                            // Returns on the first VM. No output means false, even when the error
                            // stream is empty.
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Error in removenetworkadapter" + e.ToString());
            }
            return false;
        }

        public void getdrivefreespace(long regquiredspace, ref string driveletter)
        {
            try
            {
                writetrace("Entered in getdrivefreespace");
                DriveInfo[] drives = DriveInfo.GetDrives();
                // Drives are checked in the order the system returns them, so the first fixed,
                // ready drive with enough room wins, not the one with the most free space. If none
                // qualifies, driveletter is left as it was.
                foreach (DriveInfo driveInfo in drives)
                {
                    try
                    {
                        // IsReady is checked first because reading the space on a drive that is
                        // not ready throws. The inner catch lets one failing drive be skipped
                        // without ending the search.
                        if (driveInfo.IsReady == true)
                        {
                            if (driveInfo.DriveType == DriveType.Fixed)
                            {
                                if(driveInfo.AvailableFreeSpace >= regquiredspace)
                                {
                                    // DriveInfo.Name is the root, for example C:\, not just the
                                    // letter.
                                    driveletter = driveInfo.Name;
                                    return;
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        writetrace("Error in getdrivefreespace1" + e.ToString());
                    }

                    
                }
            }
            catch(Exception e)
            {
                    writetrace("Error in getdrivefreespace" + e.ToString());
            }
        }
        public void writebackupvhd(string vhd,string vmid, string inipath)
        {
            try
            {
                string backup_vhd = readini(inipath, vmid, "Backupvhd", "");
                if (!string.IsNullOrEmpty(backup_vhd))
                {
                    // Disk paths are stored in one ini value, joined by ch_6. Split uses ch_6 as a
                    // regex pattern, which is only safe while ch_6 is not a regex metacharacter.
                    string[] splitsource = System.Text.RegularExpressions.Regex.Split(backup_vhd, ch_6.ToString());
                    if (splitsource.Length != 0) 
                    {
                        bool nfound = false;
                        for (int i = 0; i < splitsource.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(splitsource[i]))
                            {
                                // The duplicate test ignores case, so a path already present in
                                // any letter case is not appended again.
                                if (splitsource[i].ToLower() == vhd.ToLower())
                                {
                                    nfound = true;
                                }
                            }
                        }
                        if (!nfound)
                        {
                            writeini(inipath, vmid, "Backupvhd", backup_vhd + ch_6 + vhd);
                        }
                    }
                }
                else
                {
                    // An empty or missing value starts the list with this disk and no leading
                    // separator.
                    writeini(inipath, vmid, "Backupvhd", vhd);
                }
            }
            catch(Exception e)
            {
                writetrace("error in writebackupvhd " + e.ToString());
            }
        }
        

        public static bool comparestring(string source, string destination)
        {
            bool nfound = false;
            try
            {
                if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(destination))
                {
                    string[] splitsource = System.Text.RegularExpressions.Regex.Split(source, ch_6.ToString());
                    string[] splitdestination = System.Text.RegularExpressions.Regex.Split(destination, ch_6.ToString());
                    // Lists of different lengths, counting empty entries, fail at once, even if
                    // the same paths appear.
                    if (splitsource.Length != splitdestination.Length)
                    {
                        writetrace("comparestring splitsource and destiantion length not same");
                        return false;
                    }
                    else
                    {
                        writetrace("comparestring source: " + source);
                        writetrace("comparestring destination: " + destination);
                        writetrace(string.Format("comparestring splitsource length: {0}", splitsource.Length));
                        writetrace(string.Format("comparestring splitdestinatio length: {0}", splitdestination.Length));
                        for (int i = 0; i < splitsource.Length; i++)
                        {
                            // Each non-empty source entry must appear somewhere in the
                            // destination, ignoring case. Order and repeats are ignored. Example:
                            // a|b against b|a passes, but a|a against a|b also passes.
                            if (!string.IsNullOrEmpty(splitsource[i]))
                            {
                                nfound = false;
                                for (int j = 0; j < splitdestination.Length; j++)
                                {
                                    if (!string.IsNullOrEmpty(splitdestination[j]))
                                    {

                                        if (splitsource[i].ToLower() == splitdestination[j].ToLower())
                                        {
                                            nfound = true;
                                            break;
                                        }
                                    }
                                }
                                if (!nfound)
                                {
                                    writetrace("string not found in the list");
                                    break;
                                   
                                }

                            }
                        }
                    }
                    
                }
            }
            catch(Exception e)
            {
                writetrace("error in comparestring " + e.ToString());
            }
            // If either string is empty, or every source entry is empty, nfound stays false, so
            // two empty lists do not count as a match.
            return nfound;
        }

        public static bool check_sameconfig(string inipath, string vmname, string vmid)
        {
            bool found = false;
            try
            {
                writetrace ("Entered check_sameconfig");
                Hashtable dvhdconfig = new Hashtable();
                string Reportingvhd = "";
                GetVMMachinesvhdrecursive_restore(vmname, vmid, out dvhdconfig, out Reportingvhd);
                string all_nodes_string = string.Join(ch_6.ToString(), dvhdconfig.Keys.Cast<string>().ToArray());
                string parentdisk = readini(inipath, vmid, "parent_disk", "");
                // found is still false here, so this branch only logs. The real decision is the
                // order-insensitive comparestring below.
                if (parentdisk.ToLower() != all_nodes_string.ToLower())
                {
                    writetrace("check_sameconfig checkdisk: " + parentdisk);
                    writetrace("check_sameconfig parentdisk: " + all_nodes_string);
                    writetrace("check_sameconfig nfound false");
                    found = false;
                } 
                if(!found)
                {
                    found = comparestring(parentdisk, all_nodes_string);
                }
                if (found)
                {
                    foreach (DictionaryEntry bb in dvhdconfig)
                    {
                        parentdisk = "";
                        // Backslashes become spaces because the disk path is used as an ini key,
                        // and the per-disk value saved at backup is stored under that form.
                        string tt = bb.Key.ToString().Replace("\\", " ");
                        string Reportingvhd1 = bb.Value.ToString();
                        parentdisk = readini(inipath, vmid, tt, "");
                        writetrace("check_sameconfig hard_disk: " + parentdisk);
                        writetrace("check_sameconfig child: " + Reportingvhd1);
                        if (parentdisk.ToLower() != Reportingvhd1.ToLower())
                        {
                            writetrace("check_sameconfig child and child not same so returning false");
                            found = false;
                            break;
                        }
                        // found ends true only if every disk's stored child chain matches. An
                        // empty table leaves it as comparestring set it.
                        found = true;
                    }
                }
                // Fallback used only when the chain check failed and a reporting disk exists. It
                // compares the flat vhdpath list from the backup with the VM's current disk paths
                // from the virtualization v2 namespace.
                if (!found && !string.IsNullOrEmpty(Reportingvhd))
                {
                    Hashtable dvhdconfig_source = new Hashtable();
                    Hashtable dvhdconfig_destination = new Hashtable();
                    parentdisk = readini(inipath, vmid, "vhdpath", "");
                    if (!string.IsNullOrEmpty(parentdisk))
                    {
                        string[] vhdpreviousbackup = System.Text.RegularExpressions.Regex.Split(parentdisk, ch_6.ToString()).Where(d => !string.IsNullOrEmpty(d)).ToArray();
                        foreach (string vhdpath_split_string in vhdpreviousbackup)
                        {
                            try
                            {
                                // Keys are lower-cased so duplicates that differ only in case go
                                // in once. The exception on a repeated key is swallowed on
                                // purpose.
                                dvhdconfig_source.Add(vhdpath_split_string.ToLower(), vhdpath_split_string);
                            }
                            catch
                            {

                            }
                        }

                        List_VM.GetVMMachines_Path(@"\root\virtualization\v2", vmid, out dvhdconfig_destination);
                        return found = comparehashtable(dvhdconfig_source, dvhdconfig_destination);
                    }
                }
            }
            catch(Exception e)
            {
                writetrace("Error in checksameconfig" + e.ToString());
            }
            return found;
        }


        //Only finalized-True in negative cases
        public bool attach_IDE_CONTROLLER(string vmid, string IDE_string, string path)
        {
            // success starts true and only errors reported by PowerShell clear it. An exception,
            // for example IDE_string with fewer than three parts, is logged and still returns
            // true.
            bool success = true;
            try
            {
                writetrace("Entered in attach_IDE_CONTROLLER");
                // IDE_string must hold type, number and location separated by commas, for example
                // IDE,0,1. Empty parts are dropped, which shifts the positions of the parts that
                // follow.
                string[] IDE_n = IDE_string.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // This replaces the path on an existing drive at that slot. If no VM or drive
                // matches, the pipeline runs on nothing and returns no error, so it still counts
                // as success.
                string script = "get-vm | Where-Object {$_.vmid -eq '" + escape_psliteral(vmid) + "'} | Get-VMHardDiskDrive -ControllerType '" + escape_psliteral(IDE_n[0]) + "' -ControllerNumber '" + escape_psliteral(IDE_n[1]) + "' -ControllerLocation '" + escape_psliteral(IDE_n[2]) + "' | Set-VMHardDiskDrive -path '" + escape_psliteral(path) + "'";
                writetrace("attach_IDE_CONTROLLER new vid: " + vmid);
                writetrace("attach_IDE_CONTROLLER IDE_string: " + IDE_string);
                writetrace("attach_IDE_CONTROLLER id_string: " + script);
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // use "AddScript" to add the contents of a script file to the end of the execution pipeline.
                        // use "AddCommand" and "AddParameter" to add a single command to the pipeline.
                        PowerShellInstance.AddScript(script);
                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();

                        // invoke execution on the pipeline (use Async method to execute script asynchronously)
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke(null, outputCollection);
                        while (!asyncResult.IsCompleted)
                        {
                            writetrace("Waiting for pipeline to finish...");
                            System.Threading.Thread.Sleep(1000);
                        }
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            {
                                success = false;
                                foreach (var ss in PowerShellInstance.Streams.Error)
                                {
                                    writetrace("Error in attach_ide" + ss.ToString());
                                }
                            }
                        }
                        

                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Error in attach_IDEC_CONTROLLER " + e.ToString());
            }
            return success;
        }

        public bool attach_IDE_CONTROLLER_newvm(string vmid, string IDE_string, string path)
        {
            // As in attach_IDE_CONTROLLER, an exception still returns true. Only entries on the
            // error stream make it false.
            bool success = true;
            try
            {
                writetrace("Entered in attach_IDE_CONTROLLER_newvm");
                string[] IDE_n = IDE_string.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Adds a new drive at the given slot instead of changing an existing one. It fails
                // if the slot is already taken.
                string script = "get-vm | Where-Object {$_.vmid -eq '" + escape_psliteral(vmid) + "'} | Add-VMHardDiskDrive -ControllerType '" + escape_psliteral(IDE_n[0]) + "' -ControllerNumber '" + escape_psliteral(IDE_n[1]) + "' -ControllerLocation '" + escape_psliteral(IDE_n[2]) + "'" + " -path '" + escape_psliteral(path) + "'";
                writetrace("attach_IDE_CONTROLLER new vid: " + vmid);
                writetrace("attach_IDE_CONTROLLER IDE_string: " + IDE_string);
                writetrace("attach_IDE_CONTROLLER id_string: " + script);
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    try
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        scriptInvoker.Invoke("Set-ExecutionPolicy RemoteSigned");
                    }
                    catch (Exception ex) { writetrace("Exception in runspace scriptInvoker " + ex.ToString()); }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // use "AddScript" to add the contents of a script file to the end of the execution pipeline.
                        // use "AddCommand" and "AddParameter" to add a single command to the pipeline.
                        PowerShellInstance.AddScript(script);
                        // get the results in below list
                        PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                        PowerShellInstance.Streams.Error.Clear();
                        PowerShellInstance.Streams.Warning.Clear();

                        // invoke execution on the pipeline (use Async method to execute script asynchronously)
                        IAsyncResult asyncResult = PowerShellInstance.BeginInvoke(null, outputCollection);
                        writetrace("Waiting for pipeline to finish...");
                        while (!asyncResult.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        writetrace("Completed for pipeline to finish...");
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            {
                                success = false;
                                foreach (var ss in PowerShellInstance.Streams.Error)
                                {
                                    writetrace("Error in attach_ide_new" + ss.ToString());
                                }
                            }
                        }
                        

                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Error in power_vmrestore " + e.ToString());
            }
            return success;
        }
#endif
    }

    }
