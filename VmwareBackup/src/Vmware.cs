/*
 * Runs vSphere jobs against a host or vCenter. Each public method logs in through
 * GetVmwareServiceInsance, reads objects and properties through GetAll, Prop and
 * GetDynamicProperty, and closes the session in a finally block. VMPowerState first calls
 * CLONE_MOREF_all, which opens and closes its own session, to turn a VM name into its moref, then
 * logs in again to act on it. Vm_backup keeps its state in one VmDiskData and in backup.ini. The
 * [CBT] change ids of one run decide whether the next run is full or incremental and form its
 * base, and the file is rewritten only when every disk succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Vim25Api;

namespace VmwareBackup
{
    /// <summary>
    /// VMware backup jobs as the service and the GUI start them: list the VMs, back up a VM
    /// (full, then incremental through changed-block tracking) and set power states.
    /// </summary>
    public partial class Vmware : VmwareStreamingClient
    {
        /// <summary>The application data folder named in IBLocalService.txt beside the program, else the common one.</summary>
        public static string get_iblocalpath()
        {
            string path = "";
            try
            {
                string serviceFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IBLocalService.txt");
                if (File.Exists(serviceFile))
                {
                    // Only the first line is used. An empty file yields null from FirstOrDefault,
                    // which becomes "".
                    path = File.ReadAllLines(serviceFile, Encoding.ASCII).FirstOrDefault() ?? "";
                }
                // A blank or whitespace-only first line counts as missing.
                if (path.Trim().Length == 0)
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElmeRa");
                }
            }
            catch
            {
            }
            // Any exception is swallowed, so path keeps whatever it held ("" if the failure came
            // before reading). Example: a first line " D:\Data\ " returns "D:\Data".
            return path.Trim().TrimEnd('\\');
        }

        public static void DeleteBackupsetfolder(string folderpath)
        {
            if (Directory.Exists(folderpath))
            {
                foreach (string file in Directory.GetFiles(folderpath, "*", SearchOption.AllDirectories))
                {
                    // Directory.Delete fails on read-only files, so every file's attributes are
                    // reset before the recursive delete.
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(folderpath, true);
            }
        }

        /// <summary>VM name to VM moref of every VM the host or vCenter holds (datacentre/host narrow it when given).</summary>
        public Hashtable CLONE_MOREF_all(string ipAdress, string userName, string password, string port, string datacentre, string host)
        {
            Hashtable vms = new Hashtable();
            VimService service = null;
            ServiceContent sic = null;
            string error = "";
            VMWARETYPE type = VMWARETYPE.NONE;
            if (!GetVmwareServiceInsance(ipAdress, userName, password, port, ref service, ref sic, ref error, ref type))
            {
                // A failed login returns the same empty table as a server without VMs.
                return vms;
            }
            try
            {
                // Maps each host's moref value to its name so VMs can be filtered by host name.
                var hostNames = GetAll(ref service, ref sic, "HostSystem", "name").ToDictionary(h => h.obj.Value, h => (string)Prop(h, "name"));
                foreach (ObjectContent vm in GetAll(ref service, ref sic, "VirtualMachine", "name", "runtime.host"))
                {
                    var vmHost = (ManagedObjectReference)Prop(vm, "runtime.host");
                    // When host is given, VMs without a runtime host or on another host are
                    // skipped.
                    if (!string.IsNullOrEmpty(host) && (vmHost == null || hostNames[vmHost.Value] != host))
                    {
                        continue;
                    }
                    // Keys are VM names, so a later VM with a duplicate name overwrites an earlier
                    // one.
                    vms[(string)Prop(vm, "name")] = vm.obj.Value;
                }
            }
            finally
            {
                CloseVmwareSession(service, sic);
            }
            return vms;
        }

        /// <summary>
        /// Powers the named VM off, or with powerOff false back on (as after a restore); true when
        /// the VM ends in that state.
        /// </summary>
        public bool VMPowerState(string vmname, string ipAdress, string userName, string password, string port, bool powerOff)
        {
            Hashtable vms = CLONE_MOREF_all(ipAdress, userName, password, port, null, null);
            VimService service = null;
            ServiceContent sic = null;
            string error = "";
            VMWARETYPE type = VMWARETYPE.NONE;
            // The || short-circuits, so an unknown VM name returns false without a second login.
            if (!vms.ContainsKey(vmname) || !GetVmwareServiceInsance(ipAdress, userName, password, port, ref service, ref sic, ref error, ref type))
            {
                return false;
            }
            try
            {
                // The moref is rebuilt from the stored Value with the VirtualMachine type
                // attribute.
                var vm = new ManagedObjectReference { type = "VirtualMachine", Value = (string)vms[vmname] };
                return powerOff ? PowerOffVm(ref service, sic, vm) : PowerOnVm(ref service, sic, vm);
            }
            finally
            {
                CloseVmwareSession(service, sic);
            }
        }

        /// <summary>
        /// Backs up a VM's disks (all of them, or those named in vmdkpath) into
        /// destPath + [datacentre\vmIp | ip] + " " + vmname + "\": a checkpoint is taken, each disk is
        /// dumped as split files into "full\disk.vmdk" or, when every disk has a change id from an
        /// earlier run, only its changed splits into "incN\disk.vmdk", and the splits are written
        /// into the whole-disk copy "disk.vmdk" that the restore screen lists; backup.ini records the
        /// VM settings with BackupStatus, the disks ("#datastore# path=size") and their change ids.
        /// A failure's text goes to error.
        /// </summary>
        public bool Vm_backup(string ipAdress, string userName, string password, string port, string vmname, string vmxpath, string vmdkpath,
            string destPath, string thumbprint, out string error, string datacentre = null, string vmIp = null)
        {
            error = string.Empty;
            // destPath is concatenated directly, so it must end in a separator. Example: destPath
            // "D:\Bk\", ipAdress "esx1" and vmname "web" with no datacentre give "D:\Bk\esx1
            // web\".
            string vmFolder = datacentre != null ? destPath + datacentre + "\\" + vmIp + " " + vmname + "\\" : destPath + ipAdress + " " + vmname + "\\";
            // Backslashes become the platform separator, so the same layout works on other
            // systems.
            vmFolder = vmFolder.Replace('\\', Path.DirectorySeparatorChar);
            string iniPath = vmFolder + "backup.ini";
            VmDiskData vmDiskData = new VmDiskData { ipadress = ipAdress, username = userName, password = password, port = port, vmname = vmname };
            VMWARETYPE type = VMWARETYPE.NONE;
            bool written = false;
            // The session lives in vmDiskData, so Session_logout can later use it to remove the
            // snapshot.
            if (!GetVmwareServiceInsance(ipAdress, userName, password, port, ref vmDiskData._service, ref vmDiskData._sic, ref error, ref type))
            {
                return false;
            }
            try
            {
                // The first VM whose name matches exactly is used.
                ObjectContent vm = GetAll(ref vmDiskData._service, ref vmDiskData._sic, "VirtualMachine", "name").FirstOrDefault(v => (string)Prop(v, "name") == vmname);
                if (vm == null)
                {
                    error = "Virtual machine " + vmname + " not found";
                    return false;
                }
                vmDiskData.entityreference = vm.obj;
                vmDiskData.vmVersion = vmDiskData._sic.about.version;

                Dictionary<string, string> previous = ReadIniSection(iniPath, "CBT");
                var before = (VirtualMachineConfigInfo)GetDynamicProperty(ref vmDiskData._service, ref vmDiskData._sic, vm.obj, "config");
                // Disks are chosen by substring match of their file name, so vmdkpath can list
                // several names with any separator between them.
                List<VirtualDisk> disks = before.hardware.device.OfType<VirtualDisk>()
                    .Where(d => string.IsNullOrEmpty(vmdkpath) || vmdkpath.Contains(DiskFileName(d))).ToList();
                // Incremental needs at least one disk and a stored change id for every selected
                // disk. With stored keys {2000} and disks {2000, 2001}, the run is FULL for all
                // disks.
                BackupType backupType = disks.All(d => previous.ContainsKey(d.key.ToString())) && disks.Count > 0 ? BackupType.INCREMENTAL : BackupType.FULL;
                if (backupType == BackupType.FULL)
                {
                    // A full run empties the whole VM folder, including the old backup.ini and
                    // earlier dumps, before the new backup starts.
                    DeleteBackupsetfolder(vmFolder);
                }
                Directory.CreateDirectory(vmFolder);
                writetrace("Vm_backup " + vmname + " " + backupType);

                // The timestamp goes down to the second, so two runs within one second would share
                // a snapshot name.
                vmDiskData.snapshotName = "IDBackup_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                string fault = "";
                ManagedObjectReference task = vmDiskData._service.CreateSnapshot_Task(vm.obj, vmDiskData.snapshotName, "backup", false, false);
                // Any result other than the success string from WaitForTask stops the backup, with
                // the task's fault text in error.
                if (WaitForTask(ref vmDiskData._service, ref vmDiskData._sic, task, ref fault) != "sucess")
                {
                    error = "Unable to create the snapshot: " + fault;
                    return false;
                }
                // The completed task's info.result holds the new snapshot's moref, which DoBackup
                // receives later.
                vmDiskData.snapshotreference = (ManagedObjectReference)((TaskInfo)GetDynamicProperty(ref vmDiskData._service, ref vmDiskData._sic, task, "info")).result;
                // Setting this flag makes the finally block remove the snapshot through
                // Session_logout.
                vmDiskData.isSnapshotCreated = true;
                // The config is read again after the snapshot, so the change ids stored in [CBT]
                // mark this snapshot point and the next incremental run is measured from it.
                var after = (VirtualMachineConfigInfo)GetDynamicProperty(ref vmDiskData._service, ref vmDiskData._sic, vm.obj, "config");

                // [Backups] from the previous run maps each lowercased disk file name to its
                // ";"-separated list of dump folders.
                Dictionary<string, string> dumps = ReadIniSection(iniPath, "Backups");
                var ini = new StringBuilder();
                // The VM's section holds the settings a restore creates the VM with.
                ini.AppendLine("[" + vmname + "]").AppendLine("moref=" + vm.obj.Value).AppendLine("numcpu=" + after.hardware.numCPU)
                   .AppendLine("memoryMB=" + after.hardware.memoryMB).AppendLine("guestid=" + after.guestId).AppendLine("firmware=" + after.firmware)
                   .AppendLine("version=" + after.version).AppendLine("BackupStatus=success");
                int controller = 0;
                foreach (VirtualSCSIController scsi in after.hardware.device.OfType<VirtualSCSIController>())
                {
                    // Controllers are numbered in device order starting at 0.
                    ini.AppendLine("SCSI controller " + controller++ + "=" + scsi.GetType().Name);
                }
                // The three sections are built separately and appended after the VM section only
                // when every disk succeeded.
                var cbt = new StringBuilder("[CBT]" + Environment.NewLine);
                var sizes = new StringBuilder("[Disks]" + Environment.NewLine);
                var folders = new StringBuilder("[Backups]" + Environment.NewLine);
                bool success = true;
                foreach (VirtualDisk disk in disks)
                {
                    string file = DiskFileName(disk);
                    string key = disk.key.ToString();
                    dumps.TryGetValue(file.ToLowerInvariant(), out string done);
                    // The dump number counts the earlier dumps. done "full;inc1" splits into two
                    // parts and gives "inc2"; a missing entry gives "" and so "inc1".
                    string dumpName = backupType == BackupType.FULL ? "full" : "inc" + (done ?? "").Split(';').Length;
                    string datastorePath = ((VirtualDeviceFileBackingInfo)disk.backing).fileName;
                    bool noChanges = false;
                    long changed = 0;
                    // Only incremental runs query changes; a full run leaves noChanges false so
                    // every disk is dumped.
                    if (backupType == BackupType.INCREMENTAL &&
                        !GetIncrementalChanges(vmDiskData, disk.key, disk.capacityInBytes, previous[key], ref noChanges, ref changed))
                    {
                        error = "Unable to query the changed blocks of " + file;
                        success = false;
                        break;
                    }
                    // An unchanged disk gets no dump and keeps its done list, but its change id,
                    // size and dump list are still recorded below.
                    if (!noChanges)
                    {
                        string dumpFolder = Path.Combine(vmFolder, dumpName, file);
                        // The datastore name passed on is the text inside the leading brackets of
                        // the datastore path.
                        if (!DoBackup(userName, password, ipAdress, dumpFolder, datastorePath, vmxpath, vm.obj.Value, backupType,
                            vmDiskData.vmVersion, datastorePath.TrimStart('[').Split(']')[0], SplitSize, false, "", file, vmDiskData.snapshotreference.Value, datacentre))
                        {
                            error = "Backup of " + file + " failed";
                            success = false;
                            break;
                        }
                        // A full run resets the list to "full"; an incremental run appends, e.g.
                        // "full" becomes "full;inc1".
                        done = string.IsNullOrEmpty(done) || backupType == BackupType.FULL ? dumpName : done + ";" + dumpName;
                        // The splits go into the whole-disk copy beside backup.ini (zeros where a full dump has no split).
                        using (FileStream copy = new FileStream(vmFolder + file, FileMode.OpenOrCreate))
                        {
                            // After a full run the folder was emptied, so the copy starts as
                            // zeros. On an incremental run OpenOrCreate keeps the earlier data and
                            // only the changed splits overwrite it.
                            copy.SetLength(disk.capacityInBytes);
                            foreach (string split in Directory.GetFiles(dumpFolder))
                            {
                                // Each split's path must end in _N, where N is its index; a path
                                // ending "_3" is written at offset 3 × SplitSize.
                                copy.Seek(long.Parse(split.Substring(split.LastIndexOf('_') + 1)) * SplitSize, SeekOrigin.Begin);
                                using (FileStream part = File.OpenRead(split))
                                {
                                    part.CopyTo(copy);
                                }
                            }
                        }
                    }
                    // The change id comes from the post-snapshot config, matched by device key.
                    VirtualDisk snapshotDisk = after.hardware.device.OfType<VirtualDisk>().First(d => d.key == disk.key);
                    cbt.AppendLine(key + "=" + ((VirtualDiskFlatVer2BackingInfo)snapshotDisk.backing).changeId);
                    int close = datastorePath.IndexOf(']');
                    // "[ds1] web/web.vmdk" with 10737418240 bytes gives "#ds1#
                    // web/web.vmdk=10737418240"; the space after the closing bracket is kept.
                    sizes.AppendLine("#" + datastorePath.Substring(1, close - 1) + "#" + datastorePath.Substring(close + 1) + "=" + disk.capacityInBytes);
                    folders.AppendLine(file.ToLowerInvariant() + "=" + done);
                }
                if (success)
                {
                    // One write after all disks, in the order VM section, [Disks], [Backups],
                    // [CBT].
                    File.WriteAllText(iniPath, ini.ToString() + sizes + folders + cbt);
                    written = true;
                }
                return success;
            }
            catch (Exception e)
            {
                // The exception's message goes to error, and the full exception text goes to the
                // trace.
                error = e.Message;
                writetrace("exception in Vm_backup::" + e);
                return false;
            }
            finally
            {
                // An incremental run that failed leaves the earlier backup.ini (its change ids are
                // still the base of the next run) marked as failed.
                if (!written && File.Exists(iniPath))
                {
                    File.WriteAllText(iniPath, File.ReadAllText(iniPath).Replace("BackupStatus=success", "BackupStatus=failure"));
                }
                // Session_logout removes the snapshot and logs out; without a snapshot only the
                // session is closed.
                if (vmDiskData.isSnapshotCreated)
                {
                    Session_logout(vmDiskData);
                }
                else
                {
                    CloseVmwareSession(vmDiskData._service, vmDiskData._sic);
                }
            }
        }

        private static string DiskFileName(VirtualDisk disk)
        {
            string path = ((VirtualDeviceFileBackingInfo)disk.backing).fileName;
            // LastIndexOf returns -1 when there is no '/', so the whole path is returned. "[ds1]
            // web/web_1.vmdk" gives "web_1.vmdk".
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
