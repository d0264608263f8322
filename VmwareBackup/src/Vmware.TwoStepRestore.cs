using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Vim25Api;

namespace VmwareBackup
{
    /// <summary>
    /// The VM side of the GUI's two-step restore (disk copies in a local folder, written back by the
    /// disk tool): find or create the VM that receives the disks and map each disk to its path there.
    /// </summary>
    public partial class Vmware
    {
        /// <summary>
        /// Gets the VM that receives disks (local disk files) on a standalone host: the VM itself
        /// (powered off first; poweron tells its former state) or, with asNewVm, a new VM named
        /// newVmName built from settings (PrepareHashTable's keys). restoredVMInfo maps each of the
        /// VM's original disk paths ("[ds] vm/disk.vmdk") to the path on the receiving VM.
        /// </summary>
        public bool create_vm(string ipAdress, string userName, string password, string port, string vmname, string[] disks, bool asNewVm,
            string newVmName, ref string datastoreName, ref Hashtable restoredVMInfo, ref string new_vmname, ref string poweron, ref string error,
            ref OrderedDictionary settings)
        {
            return GetReceivingVm(ipAdress, userName, password, port, null, vmname, disks, asNewVm, newVmName, ref datastoreName, ref restoredVMInfo,
                ref new_vmname, ref poweron, ref error, settings);
        }

        /// <summary>create_vm on the chosen ESXi host of a vCenter; detailStatus gets the outcome in words.</summary>
        public bool QueryCheckVMExistInParticularEsxiOrCreate(string ipAdress, string userName, string password, string targetHost, string port,
            string vmname, string[] disks, ref string datastoreName, ref Hashtable restoredVMInfo, ref string new_vmname, ref string poweron,
            ref string error, ref OrderedDictionary settings, ref string detailStatus, bool asNewVm, string newVmName)
        {
            bool ok = GetReceivingVm(ipAdress, userName, password, port, targetHost, vmname, disks, asNewVm, newVmName, ref datastoreName,
                ref restoredVMInfo, ref new_vmname, ref poweron, ref error, settings);
            detailStatus = ok ? "Virtual machine " + new_vmname + " on " + targetHost + " is ready for restore" : error;
            return ok;
        }

        private bool GetReceivingVm(string ipAdress, string userName, string password, string port, string targetHost, string vmname, string[] disks,
            bool asNewVm, string newVmName, ref string datastoreName, ref Hashtable restoredVMInfo, ref string new_vmname, ref string poweron,
            ref string error, OrderedDictionary settings)
        {
            VimService service = null;
            ServiceContent sic = null;
            VMWARETYPE type = VMWARETYPE.NONE;
            string target = asNewVm && !string.IsNullOrEmpty(newVmName) ? newVmName : vmname;
            if (!GetVmwareServiceInsance(ipAdress, userName, password, port, ref service, ref sic, ref error, ref type))
            {
                return false;
            }
            try
            {
                var vmList = new Dictionary<string, VmInfoRestore>();
                ManagedObjectReference vmMor = null;
                bool present = CheckIfVmPresent(ref service, ref sic, ref vmList, target, targetHost, ref vmMor);
                vmList.TryGetValue(vmname, out VmInfoRestore original);
                string originalStore = datastoreName;
                // The original disk path (or "[ds] vm/file" when the VM is gone) of each local disk file.
                string Original(string file) => original?.disks.Select(d => d.diskPath).FirstOrDefault(p => p.EndsWith("/" + file, StringComparison.OrdinalIgnoreCase))
                    ?? "[" + originalStore + "] " + vmname + "/" + file;
                if (present && asNewVm && target != vmname)
                {
                    error = "A virtual machine named " + target + " already exists";
                    return false;
                }
                if (present)
                {
                    VmInfoRestore vm = vmList[target];
                    poweron = vm.powerstate;
                    if (string.Equals(vm.powerstate, "poweredOn", StringComparison.OrdinalIgnoreCase) && !PowerOffVm(ref service, sic, vmMor))
                    {
                        error = "Unable to power off " + target;
                        return false;
                    }
                    foreach (string disk in disks)
                    {
                        string file = Path.GetFileName(disk.Split('\u0006')[0].Replace('\\', '/'));
                        string onVm = vm.disks.Select(d => d.diskPath).FirstOrDefault(p => p.EndsWith("/" + file, StringComparison.OrdinalIgnoreCase));
                        if (onVm != null)
                        {
                            restoredVMInfo[Original(file)] = onVm;
                        }
                    }
                    datastoreName = vm.disks.Select(d => d.diskPath).FirstOrDefault()?.TrimStart('[').Split(']')[0] ?? datastoreName;
                    new_vmname = target;
                    return true;
                }
                if (string.IsNullOrEmpty(datastoreName))
                {
                    datastoreName = original?.disks.Select(d => d.diskPath.TrimStart('[').Split(']')[0]).FirstOrDefault() ?? string.Empty;
                }
                // The new VM is built as a streamed restore builds it: from an ini section of the settings.
                string ini = Path.Combine(Path.GetTempPath(), "vmw_" + Guid.NewGuid().ToString("N") + ".ini");
                File.WriteAllLines(ini, new[] { "[" + vmname + "]" }.Concat(settings.Cast<DictionaryEntry>().Select(s => s.Key + "=" + s.Value)));
                try
                {
                    var backupDisks = new Dictionary<string, long>();
                    foreach (string disk in disks)
                    {
                        string path = disk.Split('\u0006')[0];
                        backupDisks[Original(Path.GetFileName(path.Replace('\\', '/')))] = File.Exists(path) ? new FileInfo(path).Length : 0;
                    }
                    var mapped = new Dictionary<string, string>();
                    if (string.IsNullOrEmpty(create_NewVm_SplitBackup(ref service, ref sic, target, vmname, datastoreName, backupDisks, ref mapped, ref error, ini, targetHost)))
                    {
                        return false;
                    }
                    foreach (var map in mapped)
                    {
                        restoredVMInfo[map.Key] = map.Value;
                    }
                    poweron = "poweredOff";
                    new_vmname = target;
                    return true;
                }
                finally
                {
                    File.Delete(ini);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                writetrace("exception in GetReceivingVm::" + e);
                return false;
            }
            finally
            {
                CloseVmwareSession(service, sic);
            }
        }
    }
}
