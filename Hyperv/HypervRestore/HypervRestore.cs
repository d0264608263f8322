// The Hyper-V restore program (resource IB_ID_HYPERVBKPEXE), started by the service when the main
// app sends a HyperVRestoreCommand. It reads the job the main app left in HypervInput.dat, restores
// the VM through vmbackup and writes the outcome to hypvrest.txt, which the main app waits on.
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using ClassLibrary1;

namespace Hyperv
{
    static class HypervRestore
    {
        static int Main(string[] args)
        {
            string common = vmbackup.get_iblocalpath() + "\\IBCOMMON\\", error;
            try
            {
                // UTF-16, fields joined by '\b': VM name, VM id, IBCOMMON folder (with its closing '\'),
                // trace, error and status file names, "-r", the VM's backup folder and the metadata file.
                string[] f = File.ReadAllText(vmbackup.get_iblocalpath() + "\\HypervInput.dat", Encoding.Unicode).Split('\b');
                common = f[2];
                // the service passes the account user; the main app wrote the same-or-new VM choice in
                // IBCOMMON\<user>\hyper_restore_streaming.ini, the new names keyed by the backup folder's name
                string ini = common + (args.Length > 0 ? args[0] : "") + "\\hyper_restore_streaming.ini", newName = "";
                if (vmbackup.readini(ini, "Streaming", "OverwriteExistingVMs", "") == "False")
                {
                    string key = f[7].TrimEnd('\\').Split('\\').Last();
                    newName = Uri.UnescapeDataString(vmbackup.readini(ini, "SelectedVM", key.Replace("%", "%25").Replace("=", "%3D").Replace("[", "%5B").Replace("]", "%5D").Replace(";", "%3B"), ""));
                }
                error = f[6] == "-r" ? Restore(f[0], f[1], f[7].TrimEnd('\\'), newName) : "of the unknown option " + f[6];
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            vmbackup.writetrace("Hyper-V restore: " + (error.Length == 0 ? "success" : error));
            // read as "success", "cancelled" or "failed::<reason>" ("turned on" has its own message);
            // the main app waits on this file with no time limit, so it is written whatever happened
            File.WriteAllText(common + "hypvrest.txt", error.Length == 0 ? "success" : vmbackup.checkforRestorecancel() ? "cancelled" : "failed::" + error);
            return error.Length == 0 ? 0 : 1;
        }

        /// <summary>
        /// Restores the VM as a new VM when given a new name: a copy under a new id, its disks in a folder
        /// of that name beside the VM's disk folder, renamed to the new name; the VM itself stays.
        /// Else restores the VM as itself: it must be off; its backed-up disks are copied back into the
        /// folder they came from, the VM is taken off the host and its exported configuration is
        /// imported in place, under the same id. Returns the reason of a failure, else empty.
        /// </summary>
        static string Restore(string name, string vmid, string folder, string newName)
        {
            string ini = folder + (File.Exists(folder + "\\Hypervbackup.ini") ? "\\Hypervbackup.ini" : "\\backup.ini");
            vmid = vmid.Length > 0 ? vmid : vmbackup.readini(ini, "VMDET", "VID", "");
            string[] vm = List_VM.GetVirtualMachines(@"root\virtualization\v2").FirstOrDefault(v => string.Equals(v[1], vmid, StringComparison.OrdinalIgnoreCase));
            if (vm != null && vm[2] == "2" && newName.Length == 0)
            {
                return "turned on";
            }
            string vmcx = Directory.Exists(folder + "\\configuration") ? Directory.GetFiles(folder + "\\configuration", vmid + ".vmcx", SearchOption.AllDirectories).FirstOrDefault() : null;
            if (vmcx == null)
            {
                return "the configuration of " + name + " is not in the backup";
            }
            vmbackup restore = new vmbackup();
            string firstDisk = vmbackup.readini(ini, "Allvhds", "list", "").Trim('\x06').Split('\x06')[0], error = "";
            if (newName.Length > 0)
            {
                string disks = restore.getdirindexvhd(vmbackup.readini(ini, firstDisk, "path", ""));
                string target = disks.Substring(0, disks.LastIndexOf('\\') + 1) + newName;
                string[] before = List_VM.GetVirtualMachines(@"root\virtualization\v2").Select(v => v[1]).ToArray();
                if (!restore.power_vmrestore_Alternative(folder, vmid, newName, vmcx, folder, target, target, ref error))
                {
                    return error.Length > 0 ? error : "the import failed";
                }
                string id = List_VM.GetVirtualMachines(@"root\virtualization\v2").Select(v => v[1]).Except(before).First();
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript("Get-VM -Id '" + id + "' | Rename-VM -NewName '" + newName.Replace("'", "''") + "'").Invoke();
                    return ps.HadErrors ? "the new VM could not be named " + newName : "";
                }
            }
            if (!restore.copyallvhd_restoredirectory(ini, vmid, folder, restore.getdirindexvhd(vmbackup.readini(ini, firstDisk, "path", ""))))
            {
                return "the disks could not be copied back";
            }
            if (vm != null)
            {
                vmbackup.remove_vm_new(vmid, name);
            }
            return restore.power_vmrestore_sameconfig(vmcx, ref error) ? "" : error.Length > 0 ? error : "the import failed";
        }
    }
}
