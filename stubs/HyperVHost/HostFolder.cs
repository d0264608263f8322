// Stand-in for a Hyper-V host: a local folder (environment variable HYPERV_HOST_DIR, else
// <temp>/HyperVHost) with one folder per VM, named by its id, holding vm.ini ("Name=", "State=",
// "Version=", one "Disk=" line per disk file), checkpoints under Snapshots/ and reference points
// under ReferencePoints/ (one ini each). It answers the WMI objects Hyperv reads and runs the
// methods it invokes.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// Builds each WMI object anew from the folder on every call, so All and Find reread the files,
    /// nothing is cached, and Invoke only changes files that the next call reads back. Methods
    /// finish before returning, and only ConvertToReferencePoint answers with a job.
    /// </summary>
    internal static class HostFolder
    {
        internal static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("HYPERV_HOST_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "HyperVHost") : dir;
            }
        }

        internal static List<KeyValuePair<string, string>> ReadIni(string file)
        {
            return File.ReadAllLines(file).Where(l => l.Contains("="))
                .Select(l => new KeyValuePair<string, string>(l.Substring(0, l.IndexOf('=')).Trim(), l.Substring(l.IndexOf('=') + 1).Trim())).ToList();
        }

        static string Value(List<KeyValuePair<string, string>> ini, string key)
        {
            return ini.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault() ?? "";
        }

        static IEnumerable<string> VmDirs()
        {
            return Directory.Exists(Root) ? Directory.GetDirectories(Root).Where(d => File.Exists(Path.Combine(d, "vm.ini"))) : Enumerable.Empty<string>();
        }

        internal static ManagementObject HostSystem()
        {
            var host = new ManagementObject("Msvm_ComputerSystem", "Name", Environment.MachineName);
            host["ElementName"] = Environment.MachineName;
            host["EnabledState"] = (ushort)2;
            return host;
        }

        internal static List<ManagementObject> VirtualMachines()
        {
            var list = new List<ManagementObject>();
            foreach (string dir in VmDirs())
            {
                var ini = ReadIni(Path.Combine(dir, "vm.ini"));
                var vm = new ManagementObject("Msvm_ComputerSystem", "Name", Path.GetFileName(dir));
                vm["ElementName"] = Value(ini, "Name");
                vm["EnabledState"] = ushort.Parse(Value(ini, "State") == "" ? "3" : Value(ini, "State"));
                list.Add(vm);
            }
            return list;
        }

        /// <summary>The realized settings of every VM and the checkpoints of each.</summary>
        internal static List<ManagementObject> SettingData()
        {
            var list = new List<ManagementObject>();
            foreach (string dir in VmDirs())
            {
                string vmid = Path.GetFileName(dir);
                var ini = ReadIni(Path.Combine(dir, "vm.ini"));
                var realized = new ManagementObject("Msvm_VirtualSystemSettingData", "InstanceID", "Microsoft:" + vmid);
                realized["ElementName"] = Value(ini, "Name");
                realized["VirtualSystemIdentifier"] = vmid;
                realized["VirtualSystemType"] = "Microsoft:Hyper-V:System:Realized";
                realized["Version"] = Value(ini, "Version");
                list.Add(realized);
                string snaps = Path.Combine(dir, "Snapshots");
                foreach (string file in Directory.Exists(snaps) ? Directory.GetFiles(snaps, "*.ini") : new string[0])
                {
                    var sini = ReadIni(file);
                    var snap = new ManagementObject("Msvm_VirtualSystemSettingData", "InstanceID", "Microsoft:" + Path.GetFileNameWithoutExtension(file));
                    snap["ElementName"] = Value(sini, "Name");
                    snap["VirtualSystemIdentifier"] = vmid;
                    snap["VirtualSystemType"] = "Microsoft:Hyper-V:Snapshot:" + (Value(sini, "Type") == "2" ? "Realized" : "Recovery");
                    snap["CreationTime"] = Value(sini, "CreationTime");
                    list.Add(snap);
                }
            }
            return list;
        }

        internal static List<ManagementObject> Disks(string vmid)
        {
            string file = Path.Combine(Root, vmid, "vm.ini");
            return !File.Exists(file) ? new List<ManagementObject>() : ReadIni(file).Where(p => p.Key == "Disk").Select((p, i) =>
            {
                var disk = new ManagementObject("Msvm_StorageAllocationSettingData", "InstanceID", "Microsoft:" + vmid + "\\" + i);
                disk["ResourceType"] = (ushort)31;
                disk["ElementName"] = "Hard Disk Image";
                disk["HostResource"] = new[] { p.Value };
                disk["Connection"] = new[] { p.Value };
                return disk;
            }).ToList();
        }

        internal static List<ManagementObject> ReferencePoints(string vmid)
        {
            var list = new List<ManagementObject>();
            string dir = Path.Combine(Root, vmid ?? "", "ReferencePoints");
            foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.ini") : new string[0])
            {
                var rp = new ManagementObject("Msvm_VirtualSystemReferencePoint", "InstanceID", "Microsoft:" + Path.GetFileNameWithoutExtension(file));
                rp["VirtualSystemIdentifier"] = vmid;
                rp["ResilientChangeTrackingIdentifiers"] = ReadIni(file).Where(p => p.Key == "Rct").Select(p => p.Value).ToArray();
                list.Add(rp);
            }
            return list;
        }

        internal static IEnumerable<ManagementObject> All()
        {
            return new[] { HostSystem() }.Concat(VirtualMachines()).Concat(SettingData())
                .Concat(VmDirs().SelectMany(d => ReferencePoints(Path.GetFileName(d))));
        }

        internal static ManagementObject Find(string path)
        {
            return All().FirstOrDefault(o => string.Equals(o.Path.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        static string SnapshotFile(ManagementObject snapshot)
        {
            string id = ((string)snapshot["InstanceID"]).Substring("Microsoft:".Length);
            return Path.Combine(Root, (string)snapshot["VirtualSystemIdentifier"], "Snapshots", id + ".ini");
        }

        /// <summary>Runs a method of a host service; the output holds ReturnValue (0 done, else an error code).</summary>
        internal static ManagementBaseObject Invoke(string method, ManagementBaseObject inParams)
        {
            var outParams = new ManagementBaseObject();
            uint result = 0;
            switch (method)
            {
                // Writes the checkpoint and returns 0 with no Job or ResultingSnapshot output,
                // while the real snapshot service's CreateSnapshot reports the new checkpoint in
                // ResultingSnapshot.
                case "CreateSnapshot":
                    {
                        ManagementObject vm = Find((string)inParams["AffectedSystem"]);
                        if (vm == null) { result = 32775; break; }
                        string dir = Path.Combine(Root, (string)vm["Name"], "Snapshots");
                        Directory.CreateDirectory(dir);
                        DateTime now = DateTime.Now;
                        File.WriteAllLines(Path.Combine(dir, Guid.NewGuid().ToString().ToUpperInvariant() + ".ini"), new[]
                        {
                            "Name=" + vm["ElementName"] + " - Backup - (" + now.ToString("MM/dd/yyyy - HH:mm:ss.fff") + ")",
                            "Type=" + Convert.ToString(inParams["SnapshotType"]),
                            "CreationTime=" + ManagementDateTimeConverter.ToDmtfDateTime(now)
                        });
                        break;
                    }
                case "DestroySnapshot":
                    {
                        ManagementObject snap = Find((string)inParams["AffectedSnapshot"]);
                        if (snap == null) { result = 32775; break; }
                        File.Delete(SnapshotFile(snap));
                        break;
                    }
                // Each disk gets a new change tracking id from hypervdisk.exe, which hashes the
                // whole disk file; the checkpoint file is then deleted, and all of this is done
                // before the job object is made.
                case "ConvertToReferencePoint":
                    {
                        var snap = inParams["AffectedSnapshot"] as ManagementObject ?? Find(Convert.ToString(inParams["AffectedSnapshot"]));
                        if (snap == null || !File.Exists(SnapshotFile(snap))) { result = 32775; break; }
                        string vmid = (string)snap["VirtualSystemIdentifier"];
                        string dir = Path.Combine(Root, vmid, "ReferencePoints");
                        Directory.CreateDirectory(dir);
                        string rpId = Guid.NewGuid().ToString().ToUpperInvariant();
                        var lines = Disks(vmid).Select(d => "Rct=" + TrackDisk(((string[])d["HostResource"])[0])).ToArray();
                        File.WriteAllLines(Path.Combine(dir, rpId + ".ini"), lines);
                        File.Delete(SnapshotFile(snap));
                        ManagementObject job = ManagementObject.NewJob(ReferencePoints(vmid).First(r => ((string)r["InstanceID"]).EndsWith(rpId)));
                        outParams["Job"] = job.Path.Path;
                        result = 4096;
                        break;
                    }
                case "DestroyReferencePoint":
                    {
                        var rp = inParams["AffectedReferencePoint"] as ManagementObject ?? Find(Convert.ToString(inParams["AffectedReferencePoint"]));
                        if (rp == null) { result = 32775; break; }
                        File.Delete(Path.Combine(Root, (string)rp["VirtualSystemIdentifier"], "ReferencePoints", ((string)rp["InstanceID"]).Substring("Microsoft:".Length) + ".ini"));
                        break;
                    }
                case "GetVirtualHardDiskSettingData":
                    {
                        string path = (string)inParams["Path"];
                        if (!File.Exists(path)) { result = 32779; break; }
                        // MaxInternalSize is the file's byte length and ParentPath is always
                        // empty, whereas the real service reads the virtual size and parent from
                        // the VHD header.
                        outParams["SettingData"] = "<INSTANCE CLASSNAME=\"Msvm_VirtualHardDiskSettingData\">"
                            + "<PROPERTY NAME=\"Path\" TYPE=\"string\"><VALUE>" + System.Security.SecurityElement.Escape(path) + "</VALUE></PROPERTY>"
                            + "<PROPERTY NAME=\"MaxInternalSize\" TYPE=\"uint64\"><VALUE>" + new FileInfo(path).Length + "</VALUE></PROPERTY>"
                            + "<PROPERTY NAME=\"ParentPath\" TYPE=\"string\"></PROPERTY></INSTANCE>";
                        break;
                    }
                case "ExportSystemDefinition":
                    {
                        ManagementObject vm = Find((string)inParams["ComputerSystem"]);
                        if (vm == null) { result = 32775; break; }
                        // Copies only vm.ini, named by the VM id, into <dir>/<ElementName>/Virtual
                        // Machines, and copies no disk files; the real export writes a binary
                        // .vmcx.
                        string target = Path.Combine((string)inParams["ExportDirectory"], (string)vm["ElementName"], "Virtual Machines");
                        Directory.CreateDirectory(target);
                        File.Copy(Path.Combine(Root, (string)vm["Name"], "vm.ini"), Path.Combine(target, (string)vm["Name"] + ".vmcx"), true);
                        break;
                    }
                default:
                    result = 32770;
                    break;
            }
            outParams["ReturnValue"] = result;
            return outParams;
        }

        /// <summary>
        /// The change tracking id of a disk as it stands now, from the disk tool beside this
        /// assembly (the host's change tracking).
        /// </summary>
        static string TrackDisk(string disk)
        {
            string dir = Path.GetDirectoryName(typeof(HostFolder).Assembly.Location);
            using (Process p = Process.Start(new ProcessStartInfo(Path.Combine(dir, "hypervdisk.exe"), "GetVirtualDiskInformation \"" + disk + "\" \"\" \"\" \"\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                p.WaitForExit();
            }
            return File.ReadAllText(Path.Combine(dir, "hyperguid.txt"), Encoding.ASCII).Trim();
        }
    }
}
