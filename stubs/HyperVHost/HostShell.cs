// Stand-in for the Hyper-V PowerShell module on the folder host of HostFolder.cs: Get-VM, New-VM,
// Set-VM, Rename-VM, Remove-VM, Import-VM, New-VHD, Get-/Add-/Set-VMHardDiskDrive and
// Where-Object { $_.Property -eq value }. A parameter may be given by a prefix of its name, as
// PowerShell allows.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    /// <summary>
    /// Parse turns a script into command and argument pairs, and Run executes one command against
    /// the vm.ini files, taking the previous command's objects as input. Every PSObject is rebuilt
    /// from the files, so later commands see earlier changes. Unlike PowerShell, an ambiguous
    /// parameter prefix is not an error here: the first argument that matches any of the names
    /// wins.
    /// </summary>
    internal static class HostShell
    {
        /// <summary>A pipeline of a script: commands split at '|', values quoted or taken from the runspace's variables.</summary>
        internal static List<KeyValuePair<string, List<KeyValuePair<string, object>>>> Parse(string script, Runspace runspace)
        {
            var pipeline = new List<KeyValuePair<string, List<KeyValuePair<string, object>>>>();
            foreach (string part in Regex.Split(script, @"\|(?=(?:[^']*'[^']*')*[^']*$)"))
            {
                var tokens = Regex.Matches(part, @"'(?:[^']|'')*'|""[^""]*""|\{[^}]*\}|\S+").Cast<Match>().Select(m => m.Value).ToList();
                if (tokens.Count == 0) continue;
                // PowerShell runs assignments, but this host throws on any command whose first
                // token contains '='.
                if (tokens[0].Contains("=")) throw new RuntimeException("Assignments are not run by this host: " + tokens[0]);
                var args = new List<KeyValuePair<string, object>>();
                for (int i = 1; i < tokens.Count; i++)
                {
                    bool named = tokens[i].StartsWith("-");
                    string name = named ? tokens[i].Substring(1) : "";
                    bool hasValue = !named || (i + 1 < tokens.Count && !tokens[i + 1].StartsWith("-"));
                    args.Add(new KeyValuePair<string, object>(name, hasValue ? Value(named ? tokens[++i] : tokens[i], runspace) : true));
                }
                pipeline.Add(new KeyValuePair<string, List<KeyValuePair<string, object>>>(tokens[0], args));
            }
            return pipeline;
        }

        static object Value(string token, Runspace runspace)
        {
            if (token.StartsWith("'")) return token.Substring(1, token.Length - 2).Replace("''", "'");
            if (token.StartsWith("\"")) return token.Substring(1, token.Length - 2);
            if (token.StartsWith("$")) return runspace?.SessionStateProxy.GetVariable(token.Substring(1));
            // Variables inside a script block are replaced by their quoted values at parse time,
            // not read when the block runs as they are in PowerShell.
            if (token.StartsWith("{")) return Regex.Replace(token, @"\$(?!_)(\w+)", v => "'" + Convert.ToString(runspace?.SessionStateProxy.GetVariable(v.Groups[1].Value)) + "'");
            return token;
        }

        static object Param(List<KeyValuePair<string, object>> args, params string[] names)
        {
            foreach (var a in args)
            {
                if (names.Any(n => a.Key.Length > 0 && n.StartsWith(a.Key, StringComparison.OrdinalIgnoreCase))) return a.Value;
                // An unnamed argument only ever fills Path or FilterScript, so Get-VM 'name' lists
                // every VM here instead of filtering by the positional Name that PowerShell binds.
                if (a.Key.Length == 0 && (names.Contains("Path") || names.Contains("FilterScript"))) return a.Value;
            }
            return null;
        }

        static string Text(List<KeyValuePair<string, object>> args, params string[] names)
        {
            object v = Param(args, names);
            return v == null ? null : Convert.ToString(v);
        }

        static string VmIni(string vmid) { return Path.Combine(HostFolder.Root, vmid, "vm.ini"); }

        static PSObject Vm(string vmid)
        {
            var o = new PSObject();
            // State and the other settings come back as the ini's strings, such as "3", where
            // Get-VM gives a VMState enum value.
            foreach (var p in HostFolder.ReadIni(VmIni(vmid)).Where(p => p.Key != "Disk")) { o.Values[p.Key] = p.Value; }
            o.Values["VMName"] = o.Values["Name"];
            o.Values["VMId"] = new Guid(vmid);
            o.Values["Id"] = o.Values["VMId"];
            return o;
        }

        static List<string> Lines(string vmid) { return File.ReadAllLines(VmIni(vmid)).ToList(); }

        static void Set(string vmid, string key, string value)
        {
            var lines = Lines(vmid).Where(l => !l.StartsWith(key + "=")).ToList();
            lines.Add(key + "=" + value);
            File.WriteAllLines(VmIni(vmid), lines);
        }

        /// <summary>The VMs named by -VMName/-Name/-Id, or those piped in; a name not on the host is an error.</summary>
        static List<PSObject> Vms(List<KeyValuePair<string, object>> args, List<PSObject> input, bool all)
        {
            string name = Text(args, "VMName", "Name");
            string id = Text(args, "Id");
            if (name == null && id == null && input != null) return input.Where(o => o.Values.ContainsKey("VMId") && !o.Values.ContainsKey("ControllerType")).ToList();
            var vms = HostFolder.VirtualMachines().Select(m => Vm((string)m["Name"]))
                .Where(v => (name == null || string.Equals((string)v.Values["Name"], name, StringComparison.OrdinalIgnoreCase))
                         && (id == null || string.Equals(v.Values["VMId"].ToString(), id.Trim('{', '}'), StringComparison.OrdinalIgnoreCase))).ToList();
            if (vms.Count == 0 && (name != null || id != null || !all))
            {
                throw new RuntimeException("Hyper-V was unable to find a virtual machine with " + (name != null ? "name \"" + name + "\"" : "ID \"" + id + "\"") + ".");
            }
            return vms;
        }

        static List<PSObject> Drives(PSObject vm)
        {
            string vmid = vm.Values["VMId"].ToString().ToUpperInvariant();
            return HostFolder.ReadIni(VmIni(vmid)).Where(p => p.Key == "Disk").Select((p, i) =>
            {
                var d = new PSObject();
                d.Values["Path"] = p.Value;
                d.Values["VMName"] = vm.Values["Name"];
                d.Values["VMId"] = vm.Values["VMId"];
                // Every drive is reported as SCSI controller 0 at its position among the Disk=
                // lines, whatever the VM's generation.
                d.Values["ControllerType"] = "SCSI";
                d.Values["ControllerNumber"] = 0;
                d.Values["ControllerLocation"] = i;
                return d;
            }).ToList();
        }

        internal static List<PSObject> Run(string command, List<KeyValuePair<string, object>> args, List<PSObject> input)
        {
            var output = new List<PSObject>();
            switch (command.ToLowerInvariant())
            {
                case "get-vm":
                    return Vms(args, null, true);
                case "where-object":
                    {
                        Match m = Regex.Match(Text(args, "FilterScript") ?? "", @"^\{\s*\$_\.(\w+)\s+-eq\s+(.+?)\s*\}$");
                        if (!m.Success) throw new RuntimeException("Where-Object takes { $_.Property -eq value } on this host.");
                        string wanted = m.Groups[2].Value.Trim('\'', '"');
                        return (input ?? output).Where(o => o.Values.TryGetValue(m.Groups[1].Value, out object v) && string.Equals(Convert.ToString(v), wanted, StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                case "new-vm":
                    {
                        string vmid = Guid.NewGuid().ToString().ToUpperInvariant();
                        Directory.CreateDirectory(Path.Combine(HostFolder.Root, vmid));
                        File.WriteAllLines(VmIni(vmid), new[] { "Name=" + Text(args, "Name"), "State=3", "Version=9.0", "Generation=" + (Text(args, "Generation") ?? "1"),
                            "MemoryStartupBytes=" + Text(args, "MemoryStartupBytes"), "Path=" + Text(args, "Path"), "SwitchName=" + Text(args, "SwitchName") });
                        output.Add(Vm(vmid));
                        return output;
                    }
                case "set-vm":
                    foreach (PSObject vm in Vms(args, input, false))
                    {
                        // Each named argument other than the VM selectors is written as a vm.ini
                        // key without being checked, whereas Set-VM rejects parameters it does not
                        // have.
                        foreach (var a in args.Where(a => !new[] { "VMName", "Name", "Id" }.Contains(a.Key, StringComparer.OrdinalIgnoreCase)))
                        {
                            Set(vm.Values["VMId"].ToString().ToUpperInvariant(), a.Key, Convert.ToString(a.Value));
                        }
                    }
                    return output;
                case "rename-vm":
                    foreach (PSObject vm in Vms(args.Where(a => a.Key.Length > 0 && !"NewName".StartsWith(a.Key, StringComparison.OrdinalIgnoreCase)).ToList(), input, false))
                    {
                        Set(vm.Values["VMId"].ToString().ToUpperInvariant(), "Name", Text(args, "NewName"));
                    }
                    return output;
                case "remove-vm":
                    // the VM goes from the host; its disk files stay
                    foreach (PSObject vm in Vms(args, input, false))
                    {
                        string dir = Path.Combine(HostFolder.Root, vm.Values["VMId"].ToString().ToUpperInvariant());
                        File.Delete(Path.Combine(dir, "vm.ini"));
                        foreach (string sub in new[] { "Snapshots", "ReferencePoints" }.Select(s => Path.Combine(dir, s)).Where(Directory.Exists)) { Directory.Delete(sub, true); }
                    }
                    return output;
                case "new-vhd":
                    {
                        string path = Text(args, "Path");
                        if (File.Exists(path)) throw new RuntimeException("The file '" + path + "' already exists.");
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        // Creates a raw file of SizeBytes length, not a VHD or VHDX with that
                        // format's headers as New-VHD does.
                        using (FileStream fs = File.Create(path)) { fs.SetLength(Convert.ToInt64(Param(args, "SizeBytes"))); }
                        var vhd = new PSObject();
                        vhd.Values["Path"] = path;
                        vhd.Values["Size"] = Convert.ToInt64(Param(args, "SizeBytes"));
                        output.Add(vhd);
                        return output;
                    }
                case "get-vmharddiskdrive":
                    return Vms(args, input, false).SelectMany(Drives).ToList();
                case "add-vmharddiskdrive":
                    foreach (PSObject vm in Vms(args, input, false))
                    {
                        string path = Text(args, "Path");
                        if (!File.Exists(path)) throw new RuntimeException("The system cannot find the file '" + path + "'.");
                        File.AppendAllLines(VmIni(vm.Values["VMId"].ToString().ToUpperInvariant()), new[] { "Disk=" + path });
                    }
                    return output;
                case "set-vmharddiskdrive":
                    foreach (PSObject drive in input ?? output)
                    {
                        string vmid = drive.Values["VMId"].ToString().ToUpperInvariant();
                        string old = "Disk=" + drive.Values["Path"];
                        File.WriteAllLines(VmIni(vmid), Lines(vmid).Select(l => l == old ? "Disk=" + Text(args, "Path") : l));
                    }
                    return output;
                case "import-vm":
                    output.Add(Import(args));
                    return output;
                default:
                    throw new RuntimeException("The term '" + command + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            }
        }

        /// <summary>
        /// Registers an exported VM (its .vmcx, named by the VM id): in place, or with -Copy its
        /// disks from VhdSourcePath (by file name) into VhdDestinationPath, under a new id with -GenerateNewId.
        /// </summary>
        static PSObject Import(List<KeyValuePair<string, object>> args)
        {
            string config = Text(args, "Path");
            if (config == null || !File.Exists(config)) throw new RuntimeException("Unable to import virtual machine: the file '" + config + "' was not found.");
            bool copy = Param(args, "Copy") != null;
            string vmid = Param(args, "GenerateNewId") != null ? Guid.NewGuid().ToString().ToUpperInvariant() : Path.GetFileNameWithoutExtension(config).ToUpperInvariant();
            if (File.Exists(VmIni(vmid))) throw new RuntimeException("Unable to import virtual machine due to configuration errors: the identifier " + vmid + " already exists.");
            string source = Text(args, "VhdSourcePath");
            string target = Text(args, "VhdDestinationPath");
            var lines = new List<string>();
            foreach (var p in HostFolder.ReadIni(config))
            {
                string value = p.Value;
                if (p.Key == "Disk" && copy)
                {
                    string from = source == null ? value : Path.Combine(source, Path.GetFileName(value));
                    value = target == null ? value : Path.Combine(target, Path.GetFileName(value));
                    Directory.CreateDirectory(Path.GetDirectoryName(value));
                    File.Copy(from, value, true);
                }
                lines.Add(p.Key + "=" + value);
            }
            Directory.CreateDirectory(Path.Combine(HostFolder.Root, vmid));
            File.WriteAllLines(VmIni(vmid), lines);
            return Vm(vmid);
        }
    }
}
