/*
 * Drives backup and restore steps against a vSphere host around a bundled disk tool. DoBackup
 * builds that tool's command line, runs it as a child process, polls once a second for a cancel
 * request, and then judges the run by exit code and status file. Shared started, failed, cancel
 * and completed flags are kept on VmwareSplit.Instance. GetIncrementalChanges writes a disk's
 * changed areas to bin\changefile.txt, GetVmDiskList and GetDatastoreInfo describe disks and a
 * datastore, and PowerOffVm and PowerOnVm wait on their tasks through WaitForTask. Session_logout
 * removes the backup snapshot and ends the session, retrying once on a fresh login.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Timers;
using System.Diagnostics;
using System.Management;
using System.Management.Instrumentation;
using System.Threading;
using System.Web.Services;
using System.Collections.Generic;
using VmwareBackup;
using Vim25Api;
using System.Net.Sockets;

namespace VmwareBackup
{
	public partial class VmwareStreamingClient
	{
		/// <summary>
		/// Ends the session held by _service. Any failure is only traced, so callers can call it
		/// without checking the session first.
		/// </summary>
		public void CloseVmwareSession(VimService _service,ServiceContent _sic)
        {
            try
            {
                writetrace("entered CloseVmwareSession");
                _service.Logout(_sic.sessionManager);
                writetrace(" CloseVmwareSession completed");
            }
            catch(Exception e)
            {
                writetrace("exception in CloseVmwareSession::"+e.ToString());
            }
        }

        

        /// <summary>
        /// Adds one entry for each .vmdk-backed VirtualDisk of the VM. The key is the disk's
        /// current leaf file; the value holds the base file at the end of its parent chain and the
        /// capacity in bytes.
        /// </summary>
        public void GetVmDiskList(string refId, ref VimService _service,ref ServiceContent _sic,ref Dictionary<string,DiskInfoForEvs> VmDiskList)
        {
            try
            {
                writetrace("entered GeVmDiskList");
                ManagedObjectReference vmRef = new ManagedObjectReference();
                vmRef.type = "VirtualMachine";
                vmRef.Value = refId;
                // refId is a bare moref value, wrapped here as a VirtualMachine reference before
                // the config property is read.
                VirtualMachineConfigInfo vmConfigInfo = (VirtualMachineConfigInfo)GetDynamicProperty(ref _service, ref _sic, vmRef, "config");
                VirtualDevice[] devices = vmConfigInfo.hardware.device;
                for (int i = 0; devices != null && i < devices.Length; i++)
                {
                    // The exact-type test leaves out any subclass of VirtualDisk.
                    if (devices[i].GetType() == typeof(VirtualDisk))
                    {
                        VirtualDeviceBackingInfo backing = devices[i].backing;
                        if (backing != null)
                        {
                            string fileName = ((VirtualDeviceFileBackingInfo)backing).fileName;
                            // Compared in lower case, so .VMDK also counts.
                            if (fileName.ToLower().EndsWith(".vmdk"))
                            {
                                VirtualDisk virtualDisk = devices[i] as VirtualDisk;
                                long diskSize = 0;
                                if (virtualDisk != null)
                                {
                                    diskSize = virtualDisk.capacityInBytes;
                                }
                                else
                                {
                                    writetrace("Vim25Api.VirtualDisk vd is null, please check");
                                }
                                // Only flat version 2 backings are followed; other backing kinds
                                // are skipped without an entry.
                                VirtualDiskFlatVer2BackingInfo diskInfo = backing as VirtualDiskFlatVer2BackingInfo;
                                if (diskInfo != null)
                                {
                                    DiskInfoForEvs newdisk = new DiskInfoForEvs();
                                    // leafpath keeps the file the VM currently writes to, before
                                    // the walk below overwrites fileName.
                                    string leafpath = ((VirtualDeviceFileBackingInfo)diskInfo).fileName;
                                    // Walks the parent links; the last flat backing reached is the
                                    // base disk. Example: vm-000002.vmdk -> vm-000001.vmdk ->
                                    // vm.vmdk gives key vm-000002.vmdk and parent vm.vmdk. A disk
                                    // without snapshots gives itself as its parent.
                                    do
                                    {
                                        fileName = ((VirtualDeviceFileBackingInfo)diskInfo).fileName;
                                        diskInfo = diskInfo.parent as VirtualDiskFlatVer2BackingInfo;
                                    } while (diskInfo != null);
                                    newdisk.parent = fileName;
                                    newdisk.size = diskSize;
                                    // Add throws if two disks share a leaf path. The catch below
                                    // only traces it, and disks after that point are not listed.
                                    VmDiskList.Add(leafpath, newdisk);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Exception occurred in GeVmDiskList::" + e.ToString());
            }
        }

        /// <summary>
        /// Fills the name, capacity and free space of the datastore whose moref value is refId.
        /// Fields stay as they were when a property is absent, and any exception is only traced.
        /// </summary>
        protected void GetDatastoreInfo(string refId, ref VimService _service, ref ServiceContent _sic,ref SplitDataStoreInfo splitDataStoreInfo)
        {
            try
            {
                writetrace("entered GetDatastoreInfo");
                ManagedObjectReference vmRef = new ManagedObjectReference();
                vmRef.type = "Datastore";
                vmRef.Value = refId;
                foreach (ObjectContent oc in GetObjectProperties(ref _service, ref _sic, _sic.propertyCollector, vmRef, new string[] {
                    "name",
                    "summary"
                }))
                {
                    foreach (DynamicProperty pc in oc.propSet)
                    {
                        if (pc.name == "name")
                        {
                            splitDataStoreInfo.dataStoreName = (string)pc.val;
                        }
                        else if (pc.name == "summary")
                        {
                            // capacity and freeSpace are byte counts from the datastore summary.
                            DatastoreSummary dss = (DatastoreSummary)pc.val;
                            if (dss != null)
                            {
                                splitDataStoreInfo.capacity = dss.capacity;
                                splitDataStoreInfo.freeSpace = dss.freeSpace;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                writetrace("Exception occurred in GetDatastoreInfo::" + e.ToString());
            }
        }

        /// <summary>
        /// Powers the VM off and waits for the task. Returns true only on task success; a task
        /// error or any exception gives false, with the reason traced.
        /// </summary>
        public bool PowerOffVm(ref VimService _service, ServiceContent _sic,ManagedObjectReference managedObject)
        {
            bool isTaskPassed = false;
            try
            {
                ManagedObjectReference task = _service.PowerOffVM_Task(managedObject);
                string faultMessage = "";
                string returnMsg = WaitForTask(ref _service, ref _sic, task, ref faultMessage);
                if (returnMsg == "sucess")
                {
                    isTaskPassed = true;
                    writetrace("PowerOffVm exceuted succeFully," + faultMessage);
                }
                else
                {
                    writetrace("power off vm failed with error::" + faultMessage);
                }
            }
            catch (Exception e)
            {
                writetrace("exception inPowerOffVm::" + e.ToString());
            }
            return isTaskPassed;
        }

        /// <summary>
        /// Same pattern as PowerOffVm. The host argument is null, which leaves the choice of host
        /// to the server.
        /// </summary>
        public bool PowerOnVm(ref VimService _service, ServiceContent _sic,
            ManagedObjectReference managedObject)
        {
            bool isTaskPassed = false;
            try
            {
                
                ManagedObjectReference task = _service.PowerOnVM_Task(managedObject, (ManagedObjectReference)null);
                string faultMessage = "";
                string returnMsg = WaitForTask(ref _service, ref _sic, task, ref faultMessage);
                if (returnMsg == "sucess")
                {
                    isTaskPassed = true;
                    writetrace("PowerOnVm exceuted succeFully," + faultMessage);
                }
                else
                {
                    writetrace("PowerOnVm failed with error::" + faultMessage);
                }
            }
            catch (Exception e)
            {
                writetrace("exception PowerOnVm::" + e.ToString());
            }
            return isTaskPassed;
        }

        /// <summary>
        /// Cleans up after a backup. When a snapshot was created, it is removed and the session is
        /// logged out; when none was created, nothing is done and the session stays open.
        /// </summary>
        public void Session_logout(VmDiskData vmDiskData)
        {
            try
            {
                writetrace("entered Session_logout for the vm::" + vmDiskData.vmname + " ,snapshot::" + vmDiskData.snapshotName);
                if (vmDiskData.isSnapshotCreated)
                {
                    // Uses the backup's own session. Success marks the snapshot deleted and ends
                    // that session.
                    if (RemoveSnapshot(ref vmDiskData._service, ref vmDiskData._sic, vmDiskData.snapshotreference))
                    {
                        vmDiskData.isSnapshotDeleted = true;
                        vmDiskData._service.Logout(vmDiskData._sic.sessionManager);
                    }
                    else
                    {
                        vmDiskData.isSnapshotDeleted = false;
                        writetrace("snapshot deletion faild for the vm::" + 
                            vmDiskData.vmname + " ,snapshot::" + vmDiskData.snapshotName);
                    }
                    // On failure the old session is dropped, ignoring errors. A fresh login with
                    // the stored credentials then retries the removal once.
                    if (!vmDiskData.isSnapshotDeleted)
                    {
                        try
                        {
                            vmDiskData._service.Logout(vmDiskData._sic.sessionManager);
                        }
                        catch
                        {
                        }
                        writetrace("retrying snapshot deletion::" + vmDiskData.snapshotName);
                        string errMessage = string.Empty;
                        VMWARETYPE vmType = VMWARETYPE.NONE;
                        VimService _Service = null;
                        ServiceContent _Sic = null;
                        // If this login fails, _Service stays null and RemoveSnapshot throws
                        // inside its own catch and returns false. The null check below then skips
                        // the logout.
                        GetVmwareServiceInsance(vmDiskData.ipadress, vmDiskData.username, vmDiskData.password, vmDiskData.port, 
                            ref _Service, ref _Sic, ref errMessage, ref vmType);
                        // The retry's outcome is only traced inside RemoveSnapshot;
                        // isSnapshotDeleted keeps the false set above.
                        RemoveSnapshot(ref _Service, ref _Sic, vmDiskData.snapshotreference);
                        if ((_Service != null) && (_Sic != null))
                            CloseVmwareSession(_Service, _Sic);
                    }
                }
            }
            catch(Exception e)
            {
                writetrace("error while logging out the session::" + e.ToString());
            }
        }

        public string getThumbprint(string Serverip)
        {
            // Always asks port 443; the third argument is passed to Utility unchanged.
            return Utility.GetRemoteCertificateThumbprint(Serverip, 443, 100000);
        }

        /// <summary>
        /// Two modes under one name. With termcomp false it reads the cancel request file; with
        /// termcomp true it writes the completion file. The filename argument is ignored in both
        /// and replaced by a fixed path.
        /// </summary>
        public bool checkforcancel(string filename, bool termcomp)
        {
            
            bool cancel = false;
            // Both marker files live directly under the path returned by Vmware.get_iblocalpath.
            string IBPath = Vmware.get_iblocalpath();
            if (termcomp == false)
            {
                filename = IBPath + "\\sch_term_vmware.txt";

                try
                {
                    StreamReader sr = new StreamReader(filename, System.Text.Encoding.ASCII);
                    if (sr != null)
                    {

                        string line = sr.ReadLine();
                        // Only a first line of exactly 3 means cancel. Any other text, an empty
                        // file, or a missing file (the reader throws) means carry on.
                        if (line == "3")
                        {
                            cancel = true;
                        }
                        else
                        {
                            cancel = false;
                        }
                        sr.Close();
                    }
                }
                catch
                {
                    cancel = false;
                }
            }
            else
            {
                filename = IBPath + "\\sch_term_vmware_cmp.txt";
                try
                {
                    StreamWriter sw = new StreamWriter(filename, false, System.Text.Encoding.ASCII);
                    if (sw != null)
                    {
                        sw.WriteLine("3");
                        sw.Close();
                    }
                }
                catch
                {
                    cancel = false;
                }
            }

            return cancel;
        }

        /// <summary>
        /// Asks WMI for the computer system's manufacturer and model. Returns true when the
        /// manufacturer contains VMware or the model contains Virtual, case-insensitively; e.g.
        /// model 'Virtual Machine' from any vendor gives true. A WMI failure gives false.
        /// </summary>
        public bool IsAgentVirtualMachine()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string manufacturer = obj["Manufacturer"]?.ToString() ?? "";
                        string model = obj["Model"]?.ToString() ?? "";

                        this.writetrace($"Manufacturer: {manufacturer}, Model: {model}");

                        if (manufacturer.IndexOf("VMware", StringComparison.OrdinalIgnoreCase) >= 0 || model.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                writetrace(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Exit code 0 from mountvol gives true and any other code gives false. A failure to start
        /// it is traced and also gives false.
        /// </summary>
        public bool SetAutoMount(bool enable)
        {
            try
            {
                // Use mountvol to enable/disable automount
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "mountvol.exe";
                    process.StartInfo.Arguments = enable ? "/e" : "/n"; // /e = enable, /n = disable
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                writetrace("exception in SetAutoMount::" + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Prepares a value to sit between double quotes on a Windows command line, following the C
        /// runtime's argument-splitting rules. Under those rules backslashes are special only
        /// before a quote or at the end of the value.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null and empty values are returned as they are.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder escaped = new StringBuilder();
            // Backslashes are held back until the next character shows whether they come before a
            // quote.
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    // n backslashes before a quote become 2n+1 backslashes plus the quote, so the
                    // child reads n literal backslashes and a literal quote. Example: a"b becomes
                    // a\"b, and a\"b becomes a\\\"b.
                    escaped.Append('\\', backslashes * 2 + 1);
                    escaped.Append('"');
                }
                else
                {
                    // Elsewhere backslashes are literal and pass through unchanged, e.g. C:\dir
                    // stays C:\dir.
                    escaped.Append('\\', backslashes);
                    escaped.Append(ch);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled because the caller adds the closing quote right
            // after them. Example: pa\ss\ becomes pa\ss\\, which the child reads back as pa\ss\.
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        /// <summary>
        /// Runs one disk's backup as a child process and waits for it. Returns true only on exit
        /// code 0 with no failure reported in bin\status.txt. Shared split flags are reset at the
        /// start, and isSplitOperationCompleted is set at the end even after an exception.
        /// </summary>
        public bool DoBackup(string username, string password, string ipaddress, string backupapth, string vmdkpath, string vmxpath, string moref,
            BackupType backupType, string versionvm, string datastorename, long SplitSize, bool generateCompleteSplit,
            string splitNum, string evsdiskname,string snpashotRef,string vmdatacentername=null)
        {
            bool result = false;
            try
            {
                writetrace("Backup operation Selected");
                // A normal run starts from an emptied backup folder. When a single split is
                // regenerated (generateCompleteSplit), the existing split files are kept.
                if (!generateCompleteSplit)
                {
                    Vmware.DeleteBackupsetfolder(backupapth);
                }
                // CreateDirectory does nothing if the folder already exists, as it does when a
                // split is regenerated.
                Directory.CreateDirectory(backupapth);
                VmwareBackup.VmwareSplit.Instance.isSplitOperationCompleted = false;
                VmwareBackup.VmwareSplit.Instance.isSplitGenerationFailed = false;
                String Arguments = string.Empty;
                String ArgumentsToDisplay = string.Empty;
                String VmFreeze = string.Empty;
                String thumb = string.Empty;
                String Exepath = Assembly.GetExecutingAssembly().Location;
                Exepath = Path.GetDirectoryName(Exepath);
                string Configpath = Exepath + "\\bin\\config";
                writetrace(ipaddress + ":" + versionvm);
                // Escaped once here for every command line below; escaping again would double the
                // backslashes.
                username = EscapeArgument(username);
                password = EscapeArgument(password);
                // Checked once per call through WMI; only the newer-version command lines use the
                // result.
                bool isAgentVirtualMachine = IsAgentVirtualMachine();
                if (isAgentVirtualMachine)
                {
                    writetrace("Backup agent is virtual machine.");
                }
                // The first three characters of the version pick the tool. 6.5, 6.7, 7.0, 8.0 and
                // 9.0 use VmwareStreamingClient.exe with thumbprint and morefs; any other version
                // uses vmdisk.exe. A version shorter than three characters throws and ends in the
                // catch with the failure flags set.
                if (versionvm.Substring(0, 3) == "6.5" || versionvm.Substring(0, 3) == "6.7"
                    || versionvm.Substring(0, 3) == "7.0"
                    || versionvm.Substring(0, 3) == "8.0" || versionvm.Substring(0, 3) == "9.0")
                {
                    thumb = getThumbprint(ipaddress);
                    writetrace(thumb + ":" + ipaddress + thumb);
                    // Rewrites bin\config on every run of the newer path; its location is handed
                    // to the tool through -initex.
                    StreamWriter swc = new StreamWriter(Configpath);
                    if (swc != null)
                    {
                        swc.WriteLine("vixDiskLib.transport.LogLevel=2");
                        swc.WriteLine("vixDiskLib.VerifySSLCertificates=0");
                        swc.WriteLine("vixDiskLib.nfc.AcceptTimeoutMs=180000");
                        swc.WriteLine("vixDiskLib.nfc.RequestTimeoutMs=180000");
                        swc.WriteLine("vixDiskLib.nfc.ReadTimeoutsMs=60000");
                        swc.WriteLine("vixDiskLib.nfc.WriteTimeoutsMs=600000");
                        swc.WriteLine("vixDiskLib.nfcFssrvr.TimeoutMs=0");
                        swc.WriteLine("vixDiskLib.nfcFssrvrWrite.TimeoutMs=0");
                        swc.WriteLine("vixDiskLib.nfc.LogLevel=2");
                        swc.Close();
                    }

                    // VmFreeze and snapshotref are appended the same way in every newer-version
                    // command line.
                    VmFreeze = " -thumb \"" + thumb + "\" -vm moref=" + moref;
                    string snapshotref = " -ssmoref " + snpashotRef;
                    if (!generateCompleteSplit)
                    {
                        if (backupType == BackupType.FULL)
                        {
                            // When the agent itself runs as a VM, the -vmhost switch is added;
                            // otherwise the command lines are identical.
                            if (!isAgentVirtualMachine)
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + snapshotref + " -initex \"" + Configpath + "\" -dumplocal \"" + backupapth + 
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                                // ArgumentsToDisplay repeats Arguments with the password replaced
                                // by asterisks, so only the masked form is traced.
                                ArgumentsToDisplay = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"*******\"" + snapshotref + " -initex \"" + Configpath + "\" -dumplocal \"" + backupapth + 
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                            }
                            else
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + snapshotref + " -vmhost -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                                ArgumentsToDisplay = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"*******\"" + snapshotref + " -vmhost -initex \"" + Configpath + "\" -dumplocal \"" + backupapth + 
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                            }
                        }
                        else if (backupType == BackupType.INCREMENTAL)
                        {
                            // INCREMENTAL differs from FULL only by the -inc switch. Any other
                            // backup type leaves Arguments empty.
                            if (!isAgentVirtualMachine)
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + snapshotref + " -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -inc -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                                ArgumentsToDisplay = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"*******\"" + snapshotref + " -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -inc -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";

                            }
                            else
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + snapshotref + " -vmhost -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -inc -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                                ArgumentsToDisplay = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"*******\"" + snapshotref + " -vmhost -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                                    "\" -backup -evsfile \"" + evsdiskname + "\" -split -inc -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " \"" + vmdkpath + "\"";
                            }
                        }
                    }
                    else
                    {
                        // Regenerating one split passes -dumpSpecifiedSplit with splitNum instead
                        // of -backup -split, and adds -vmhost whatever the agent is.
                        Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + snapshotref + " -vmhost -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                            "\" -dumpSpecifiedSplit " + splitNum + " -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " -evsfile \"" + evsdiskname + "\" \"" + vmdkpath + "\"";
                        ArgumentsToDisplay = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"*******\"" + snapshotref + " -vmhost -initex \"" + Configpath + "\" -dumplocal \"" + backupapth +
                            "\" -dumpSpecifiedSplit " + splitNum + " -SplitSize " + SplitSize.ToString() + " " + VmFreeze + " -evsfile \"" + evsdiskname + "\" \"" + vmdkpath + "\"";
                    }
                }
                // Older versions name the VM through its vmx path when the datacenter name is
                // known, and pass no -vm value otherwise.
                if (versionvm.Substring(0, 3) != "6.5" && versionvm.Substring(0, 3) != "6.7" &&
                    versionvm.Substring(0, 3) != "7.0" && versionvm.Substring(0, 3) != "8.0" && versionvm.Substring(0, 3) != "9.0")
                {
                    writetrace("older esxi or vcenter selected:" + versionvm);
                    if (vmdatacentername != null)
                    {
                        string pathstring = "";
                        // Example: vmxpath X, datacenter DC1 and datastore ds1 give -vm
                        // "X?dcPath=DC1&dsname=ds1".
                        pathstring = " -vm \"" + vmxpath + "?" + "dcPath=" + vmdatacentername + "&" + "dsname=" + datastorename + "\"";
                        
                        if (!generateCompleteSplit)
                        {
                            if (backupType == BackupType.FULL)
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + pathstring + " -dumplocal \"" + backupapth + "\" -backup " + " -split -SplitSize " + SplitSize.ToString() + " \"" + vmdkpath + "\"";
                            }
                            else if (backupType == BackupType.INCREMENTAL)
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + pathstring + " -dumplocal \"" + backupapth + "\" -backup " + " -split -inc -SplitSize " + SplitSize.ToString() + " \"" + vmdkpath + "\"";
                            }
                        }
                        else
                        {
                            Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\"" + pathstring + " -dumplocal \"" + backupapth + "\" -dumpSpecifiedSplit " + splitNum + " -SplitSize " + SplitSize.ToString() + " \"" + vmdkpath + "\"";
                        }
                        writetrace("command line arguments " + pathstring);
                    }
                    else
                    {
                        if (!generateCompleteSplit)
                        {
                            if (backupType == BackupType.FULL)
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\" -dumplocal \"" + backupapth + "\" -backup " + " -split -SplitSize " + SplitSize.ToString() + " \"" + vmdkpath + "\"";
                            }
                            else if (backupType == BackupType.INCREMENTAL)
                            {
                                Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\" -dumplocal \"" + backupapth + "\" -backup " + " -split -inc -SplitSize " + SplitSize.ToString() + " \"" + vmdkpath + "\"";
                            }
                        }
                        else
                        {
                            Arguments = "-getallocatedblocks -host \"" + ipaddress + "\" -user \"" + username + "\" -password \"" + password + "\" -dumplocal \"" + backupapth + "\" -dumpSpecifiedSplit " + splitNum + " -SplitSize " + SplitSize.ToString() + " \"" + vmdkpath + "\"";
                        }
                    }
                }
                writetrace("commandline operation for backup:: " + ArgumentsToDisplay);
                // Deleted first, so the checks after exit read only what this run wrote.
                string statusfile = Exepath + "\\bin\\status.txt";
                if (File.Exists(statusfile))
                {
                    File.Delete(statusfile);
                }
                ProcessStartInfo processStartInfo;
                if (versionvm.Substring(0, 3) != "6.5" && versionvm.Substring(0, 3) != "6.7" &&
                    versionvm.Substring(0, 3) != "7.0" && versionvm.Substring(0, 3) != "8.0" && versionvm.Substring(0, 3) != "9.0")
                {
                    
                    writetrace("Executing version vmdisk.exe");
                    processStartInfo = new ProcessStartInfo(Exepath + "\\bin\\vmdisk.exe", Arguments);
                }
                else
                {
                    writetrace("Executing VmwareStreamingClient");
                    processStartInfo = new ProcessStartInfo(Exepath + "\\bin\\VmwareStreamingClient.exe", Arguments);
                }
                processStartInfo.UseShellExecute = false;
                processStartInfo.ErrorDialog = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.RedirectStandardOutput = false;
                processStartInfo.Verb = "runas";
                writetrace("working directory before setting::"+processStartInfo.WorkingDirectory);
                // The tool runs with bin as its working directory, the folder where this method
                // writes config and later reads status.txt.
                processStartInfo.WorkingDirectory = (Exepath+"\\bin");
                writetrace("working directory after setting::" + processStartInfo.WorkingDirectory);
                // isSplitStarted is set right after the process starts and is not cleared anywhere
                // in this method.
                Process ProcessHandle = Process.Start(processStartInfo);
                VmwareSplit.Instance.isSplitStarted = true;
                writetrace("setting VmwareBackup.VmwareSplit.Instance.isSplitStarted in backup block");
                // Removed before the wait loop, so a cancel file exists afterwards only if a
                // cancel was raised during this run.
                string cancelfilepath = Exepath + "\\bin\\cancelled.txt";
                if (File.Exists(cancelfilepath))
                {
                    File.Delete(cancelfilepath);
                }
                bool cancelflagwritten = false;
                // Polls once a second until the tool exits, with no timeout. A cancel only writes
                // the file, so the loop still waits for the tool to exit.
                do
                {
                    try
                    {
                        // A cancel comes either from the request file, through checkforcancel, or
                        // from the shared cancelBackupSplitOp flag.
                        if (checkforcancel("", false) || VmwareBackup.VmwareSplit.Instance.cancelBackupSplitOp)
                        {
                            try
                            {
                                // cancelflagwritten ensures the cancel file is written once per
                                // run, however many polls see the request.
                                if (!cancelflagwritten)
                                {
                                    writetrace("Operation cancelled by the user/split upload failed");
                                    WriteCancellationFile(cancelfilepath);
                                    cancelflagwritten = true;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                    Thread.Sleep(1000);
                } while (!ProcessHandle.HasExited);
                // A non-zero exit code fails the run and also raises the shared
                // cancelBackupSplitOp flag.
                if (ProcessHandle.ExitCode != 0)
                {
                    writetrace("VixDisk exe terminated abruptly exitcode::" + ProcessHandle.ExitCode.ToString());
                    VmwareSplit.Instance.isSplitGenerationFailed = true;
                    VmwareSplit.Instance.cancelBackupSplitOp = true;
                    result = false;
                }
                else if (ProcessHandle.ExitCode == 0)
                {
                    // With exit code 0 the status file decides: failure wins if present, then
                    // success, and no file counts as success. A file holding neither word leaves
                    // result false, while isSplitGenerationFailed stays false from the reset.
                    if (File.Exists(statusfile))
                    {
                        string statusString = File.ReadAllText(statusfile,
                            System.Text.Encoding.ASCII);

                        if (statusString.Contains("failure"))
                        {
                            writetrace("VixDisk exe terminated abruptly");//failure
                            VmwareSplit.Instance.isSplitGenerationFailed = true;
                            result = false;
                        }
                        else if (statusString.Contains("success"))
                        {
                            writetrace("VixDisk exe terminated smoothly");//success
                            VmwareSplit.Instance.isSplitGenerationFailed = false;
                            result = true;
                        }
                    }
                    else
                    {
                        writetrace("VixDisk exe terminated smoothly");//success
                        VmwareSplit.Instance.isSplitGenerationFailed = false;
                        result = true;
                    }
                }
                // Marked completed on every path without an exception, success or failure; after
                // an exception only isSplitOperationCompleted below is set.
                VmwareBackup.VmwareSplit.Instance.isSplitGenerationCompleted = true;
                writetrace("split generation completed for ::" + vmdkpath);
            }
            catch (Exception e)
            {
                writetrace("exception in Do backup::" + e.ToString());
                result = false;
                VmwareBackup.VmwareSplit.Instance.cancelBackupSplitOp = true;
                VmwareBackup.VmwareSplit.Instance.isSplitGenerationFailed = true;
            }
            // Set after both the normal path and the catch.
            VmwareSplit.Instance.isSplitOperationCompleted = true;

            return result;
        }
        /// <summary>
        /// Creates or truncates the cancel file and writes 1. FileShare.ReadWrite lets it open
        /// while another process holds the file, and any error is ignored.
        /// </summary>
        private static void WriteCancellationFile(string cancelFilePath)
        {
            try
            {
                using (FileStream fs = new FileStream(cancelFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write("1");
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the changed areas of one disk since previousCbtId into bin\changefile.txt, one
        /// tab-separated start and length per line, and sums the lengths into modifiedDataSize.
        /// Returns true when the whole range was queried. nochangesFound stays true only if no
        /// query returned any area.
        /// </summary>
        public bool GetIncrementalChanges(VmDiskData vmDiskData,int diskKey,long diskCapacity,string previousCbtId,ref bool nochangesFound,ref long modifiedDataSize)
        {
            bool result = false;
            writetrace("entered GetIncrementalChanges");
            nochangesFound = false;
            StreamWriter sw = null;
            try
            {
                string Exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string Sectorfile = string.Empty;
                string vmversion = vmDiskData.vmVersion.Substring(0, 3);
                // Deleted first, so a run that fails before the writer opens leaves no stale list
                // behind.
                Sectorfile = Exepath + "\\bin\\changefile.txt";
                if (File.Exists(Sectorfile))
                {
                    File.Delete(Sectorfile);
                }
                string errMessage = string.Empty;
                VMWARETYPE vmType = VMWARETYPE.NONE;
                VimService _Service = null;
                ServiceContent _Sic = null;
                // Opens a separate session for the query. If login fails, _Service is null, the
                // first query throws, and the method returns false.
                GetVmwareServiceInsance(vmDiskData.ipadress, vmDiskData.username, vmDiskData.password, vmDiskData.port, ref _Service, ref _Sic, ref errMessage, ref vmType);
                writetrace("Incremental operation started sectorfile::" + Sectorfile);
                sw = new StreamWriter(Sectorfile, false);
                long startoffset = 0;
                DiskChangeInfo diskinfo = null;
                modifiedDataSize = 0;
                // Starts true and is cleared as soon as one query returns an area.
                nochangesFound = true;
                do
                {
                    // Each call reports the changes in the range the server chose to cover, given
                    // by startOffset and length in bytes.
                    diskinfo = _Service.QueryChangedDiskAreas(vmDiskData.entityreference, vmDiskData.snapshotreference, diskKey, startoffset, previousCbtId);
                    if (diskinfo.changedArea == null || diskinfo.changedArea.Length == 0)
                    {
                        writetrace("no changes found for disk key::" + diskKey.ToString() + " in range starting at::" + diskinfo.startOffset.ToString());
                        // An empty range still advances the offset. continue in a do-while jumps
                        // to the while test, so the loop still ends at diskCapacity.
                        startoffset = diskinfo.startOffset + diskinfo.length;
                        continue;
                    }
                    writetrace("new Incremental operation totallength" + diskinfo.changedArea.Length.ToString());
                    writetrace("start sector::" + diskinfo.startOffset.ToString());
                    writetrace("start length::" + diskinfo.length.ToString());
                    for (long i = 0; i < diskinfo.changedArea.Length; i += 1L)
                    {
                        long sectorstart = diskinfo.changedArea[i].start;
                        long sectorlength = diskinfo.changedArea[i].length;
                        modifiedDataSize += sectorlength;
                        if (sw != null)
                        {
                            // Each line is a tab, the start byte, a tab and the length, e.g.
                            // \t1048576\t65536 for 64 KiB changed at offset 1 MiB.
                            sw.WriteLine("\t" + sectorstart.ToString() + "\t" + sectorlength.ToString());
                        }
                    }
                    nochangesFound = false;
                    // Example: if the first answer for a 10 GiB disk covers 4 GiB, startoffset
                    // moves to 4 GiB. Querying continues until the offset reaches the capacity.
                    startoffset = diskinfo.startOffset + diskinfo.length;
                }
                while (startoffset < diskCapacity);
                writetrace("Incremental changes query operation completed");
                if (sw != null)
                {
                    sw.Close();
                }
                // The session is closed only on this success path.
                if ((_Service != null) && (_Sic != null))
                    CloseVmwareSession(_Service, _Sic);
                result = true;
            }
            catch (Exception e)
            {
                // On an exception the partial change file is closed but left on disk, and result
                // is false.
                result = false;
                if (sw != null)
                {
                    sw.Close();
                }
                writetrace("exception in GetIncremental Changes::" + e.ToString());
            }
            return result;
        }
	}
}
