/*
 * Talks to a vSphere host or vCenter through the Vim25Api SOAP proxy. GetVmwareServiceInsance logs
 * in and hands back the VimService and ServiceContent that every other method here takes by ref
 * and passes on unchanged. All property reads go through GetObjectProperties into
 * retrievePropertiesEx, with GetDynamicProperty, GetAll and Prop as shortcuts over them.
 * WaitForTask polls a task's info until it ends, and TaskResult then reads what the task produced.
 * On top of these sit the host, VM, datastore and VM-creation lookups used for restore, plus
 * Restorevm, which runs the bundled transfer tool. Every failure path logs through writetrace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Vim25Api;

namespace VmwareBackup
{
    /// <summary>
    /// Session, property-collector, task and VM helpers that the streaming client's partials call.
    /// </summary>
    public partial class VmwareStreamingClient
    {
        /// <summary>
        /// Appends one line to vmwarebkptrace.txt in the assembly's folder, stamped with local time
        /// to the minute. The file is opened and closed on every call, and any I/O error is
        /// swallowed, so tracing never throws into a caller's catch block.
        /// </summary>
        public void writetrace(string tracecontent)
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                using (StreamWriter streamWriter = new StreamWriter(Path.Combine(path, "vmwarebkptrace.txt"), true))
                {
                    streamWriter.WriteLine(DateTime.Now.ToString("MM/dd/yyyy H:mm") + " :: " + tracecontent);
                }
            }
            catch (Exception) { }
        }

        // The hosts use self-signed certificates.
        private static bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Connects and logs in to the host or vCenter at ip:port. On failure the message goes to
        /// errMessage and the service content stays null.
        /// </summary>
        public bool GetVmwareServiceInsance(string ipAdress, string userName, string password, string port, ref VimService _service,
            ref ServiceContent _sic, ref string errMessage, ref VMWARETYPE vmType)
        {
            try
            {
                // Both settings are process-wide on ServicePointManager, so they apply to every
                // later HTTPS request in the process, not only to this VimService.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(AcceptAllCertifications);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // ServiceInstance is the fixed root object of the vSphere API. Its content
                // supplies the sessionManager, propertyCollector and about data used below.
                ManagedObjectReference svcRef = new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" };
                VimService service = new VimService { Timeout = 60000000, Url = "https://" + ipAdress.Trim() + ":" + port.Trim() + "/sdk", CookieContainer = new CookieContainer() };
                ServiceContent content = service.RetrieveServiceContent(svcRef);
                // Login is passed a null locale. A rejected login throws and lands in the catch,
                // so _service and _sic are never assigned.
                service.Login(content.sessionManager, userName, password, null);
                // Only an apiType of exactly VirtualCenter counts as vCenter. Any other value, an
                // empty one included, is treated as a standalone ESXi host.
                vmType = content.about.apiType == "VirtualCenter" ? VMWARETYPE.VCENTER : VMWARETYPE.ESXI;
                // The ref outputs are written only after login succeeds. On any failure the caller
                // keeps what it passed in, which is null in the callers shown here.
                _service = service;
                _sic = content;
                return true;
            }
            catch (Exception ex)
            {
                // errMessage is set only on failure, and vmType is left unchanged then.
                errMessage = ex.Message;
                writetrace("error in GetVmwareServiceInsance " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Single entry point for property reads. A null options argument becomes a default
        /// RetrieveOptions, and a null result or null objects array becomes an empty array, so
        /// callers can always enumerate the return value.
        /// </summary>
        public ObjectContent[] retrievePropertiesEx(ref VimService service, ManagedObjectReference collector, PropertyFilterSpec[] specs, RetrieveOptions options)
        {
            RetrieveResult result = service.RetrievePropertiesEx(collector, specs, options ?? new RetrieveOptions());
            return result == null || result.objects == null ? new ObjectContent[0] : result.objects;
        }

        /// <summary>The named properties of one managed object.</summary>
        public ObjectContent[] GetObjectProperties(ref VimService service, ref ServiceContent sic, ManagedObjectReference collector,
            ManagedObjectReference mobj, string[] properties)
        {
            // A null or empty property list sets all to true, which asks for every property of the
            // object; otherwise only the named paths come back.
            PropertySpec propertySpec = new PropertySpec { type = mobj.type, all = properties == null || properties.Length == 0, pathSet = properties };
            // skip false means the starting object itself is reported. It is the only object this
            // spec names, since no traversal set is given.
            ObjectSpec objectSpec = new ObjectSpec { obj = mobj, skip = false };
            PropertyFilterSpec filter = new PropertyFilterSpec { propSet = new[] { propertySpec }, objectSet = new[] { objectSpec } };
            // A null collector falls back to the session's default property collector.
            return retrievePropertiesEx(ref service, collector ?? sic.propertyCollector, new[] { filter }, null);
        }

        /// <summary>
        /// Reads one property of one object. Returns null both when the property is unset and when
        /// no object came back, so a null result does not tell those cases apart.
        /// </summary>
        public object GetDynamicProperty(ref VimService service, ref ServiceContent sic, ManagedObjectReference mor, string propertyName)
        {
            ObjectContent[] contents = GetObjectProperties(ref service, ref sic, null, mor, new[] { propertyName });
            // propSet may be null for an object with no values, hence the empty-array fallback
            // before the search by name.
            DynamicProperty property = contents.SelectMany(c => c.propSet ?? new DynamicProperty[0]).FirstOrDefault(p => p.name == propertyName);
            return property == null ? null : property.val;
        }

        /// <summary>
        /// Waits for a task to end. Returns "sucess" or "error" (the words its callers compare);
        /// the task's fault text goes to faultMessage.
        /// </summary>
        public string WaitForTask(ref VimService service, ref ServiceContent sic, ManagedObjectReference task, ref string faultMessage)
        {
            // Polls the task's info every 500 ms with no upper bound. The call returns only once
            // the state is success or error, so while a task stays queued or running the caller
            // stays blocked.
            while (true)
            {
                TaskInfo info = (TaskInfo)GetDynamicProperty(ref service, ref sic, task, "info");
                if (info.state == TaskInfoState.success)
                {
                    return "sucess";
                }
                if (info.state == TaskInfoState.error)
                {
                    // A task error without fault details gives an empty faultMessage rather than
                    // null.
                    faultMessage = info.error == null ? "" : info.error.localizedMessage;
                    return "error";
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Re-reads the task's info and returns its result, which for CreateVM_Task is the new VM's
        /// moref. Call it only after WaitForTask has reported success.
        /// </summary>
        private object TaskResult(ref VimService service, ref ServiceContent sic, ManagedObjectReference task)
        {
            return ((TaskInfo)GetDynamicProperty(ref service, ref sic, task, "info")).result;
        }

        public bool RemoveSnapshot(ref VimService service, ref ServiceContent sic, ManagedObjectReference snapshot)
        {
            try
            {
                // removeChildren is false, so only this snapshot is removed. consolidate is true,
                // and the last argument marks that optional flag as specified.
                ManagedObjectReference task = service.RemoveSnapshot_Task(snapshot, false, true, true);
                string fault = "";
                // Any outcome other than the success word, an error state included, counts as not
                // removed. Exceptions from the call are caught below and also give false.
                bool removed = WaitForTask(ref service, ref sic, task, ref fault) == "sucess";
                writetrace("RemoveSnapshot " + snapshot.Value + (removed ? " done" : " failed: " + fault));
                return removed;
            }
            catch (Exception e)
            {
                writetrace("exception in RemoveSnapshot::" + e.Message);
                return false;
            }
        }

        /// <summary>All objects of a type below the root folder with the given properties.</summary>
        protected ObjectContent[] GetAll(ref VimService service, ref ServiceContent sic, string type, params string[] properties)
        {
            // typeinfo is a single row: first the type, then its property paths, e.g.
            // VirtualMachine, name, runtime.host.
            string[][] typeinfo = { new[] { type }.Concat(properties).ToArray() };
            ObjectContent[] contents = GetContentsRecursively(ref service, ref sic, null, null, typeinfo, true);
            // Null entries and objects of other types are dropped, and a null result from the
            // recursive lookup becomes an empty array.
            return (contents ?? new ObjectContent[0]).Where(c => c != null && c.obj.type == type).ToArray();
        }

        /// <summary>
        /// Null-safe lookup inside one ObjectContent. Returns null when propSet is missing or holds
        /// no entry with that name.
        /// </summary>
        protected static object Prop(ObjectContent content, string name)
        {
            DynamicProperty property = (content.propSet ?? new DynamicProperty[0]).FirstOrDefault(p => p.name == name);
            return property == null ? null : property.val;
        }

        /// <summary>The host named targetHost (or the first host) and its compute resource.</summary>
        protected ManagedObjectReference FindHost(ref VimService service, ref ServiceContent sic, string targetHost, out ManagedObjectReference computeResource)
        {
            // An empty or null targetHost takes the first host returned. Otherwise names compare
            // case-insensitively, so ESX1 matches esx1.
            ObjectContent host = GetAll(ref service, ref sic, "HostSystem", "name", "parent")
                .FirstOrDefault(h => string.IsNullOrEmpty(targetHost) || string.Equals((string)Prop(h, "name"), targetHost, StringComparison.OrdinalIgnoreCase));
            // A host's parent property is its compute resource. Both outputs are null when no host
            // matched.
            computeResource = host == null ? null : (ManagedObjectReference)Prop(host, "parent");
            return host == null ? null : host.obj;
        }

        /// <summary>
        /// Fills VmList with the VMs (of targetHost when given) and tells whether vmName is one of
        /// them; vmMor then holds that VM, the one a restore powers off.
        /// </summary>
        public bool CheckIfVmPresent(ref VimService service, ref ServiceContent sic, ref Dictionary<string, VmInfoRestore> VmList, string vmName,
            string targetHost, ref ManagedObjectReference vmMor)
        {
            // Maps host moref values to host names, so that each VM's runtime.host can be checked
            // against targetHost by name.
            Dictionary<string, string> hostNames = GetAll(ref service, ref sic, "HostSystem", "name").ToDictionary(h => h.obj.Value, h => (string)Prop(h, "name"));
            foreach (ObjectContent vm in GetAll(ref service, ref sic, "VirtualMachine", "name", "runtime.powerState", "runtime.host", "config.hardware.device"))
            {
                var host = (ManagedObjectReference)Prop(vm, "runtime.host");
                // With a target host, VMs that have no host reference or run on another host are
                // skipped. Without one, every VM is listed.
                if (!string.IsNullOrEmpty(targetHost) && (host == null || !string.Equals(hostNames[host.Value], targetHost, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                // Convert.ToString turns the power-state enum into its text, e.g. poweredOn, or
                // into an empty string when the property is unset.
                var info = new VmInfoRestore { Moref = vm.obj.Value, powerstate = Convert.ToString(Prop(vm, "runtime.powerState")) };
                foreach (VirtualDisk disk in ((VirtualDevice[])Prop(vm, "config.hardware.device") ?? new VirtualDevice[0]).OfType<VirtualDisk>())
                {
                    var backing = disk.backing as VirtualDiskFlatVer2BackingInfo;
                    // A flat-backed disk with a parent file sits on a snapshot delta chain. One
                    // such disk is enough to mark the VM.
                    info.IsDeltaDiskPresent |= backing != null && backing.parent != null;
                    // Each VirtualDisk's backing file name and its capacity in bytes are recorded,
                    // in device order.
                    info.disks.Add(new VmRestoreDisk { diskPath = ((VirtualDeviceFileBackingInfo)disk.backing).fileName, size = disk.capacityInBytes });
                }
                string name = (string)Prop(vm, "name");
                // VmList is keyed by VM name. Entries already in it are kept, and when two VMs
                // share a name only the later one remains.
                VmList[name] = info;
                if (name == vmName)
                {
                    // vmMor changes only on an exact, case-sensitive name match; otherwise it
                    // keeps the caller's value.
                    vmMor = vm.obj;
                }
            }
            // The answer comes from VmList, so a vmName that was already in the dictionary before
            // this call also gives true.
            return VmList.ContainsKey(vmName);
        }

        /// <summary>Free bytes of the datastore as the chosen host sees it; selectedHostMor gets that host.</summary>
        public long GetDataStoreFreeSpace(ref VimService service, ref ServiceContent sic, string datastoreName, string targetHost, ref ManagedObjectReference selectedHostMor)
        {
            // Uses the same FindHost choice as create_NewVm_SplitBackup, so for the same
            // targetHost the space is read as that host sees it.
            selectedHostMor = FindHost(ref service, ref sic, targetHost, out ManagedObjectReference computeResource);
            ConfigTarget target = getConfigTargetForHost(ref service, ref sic, computeResource, selectedHostMor);
            // Datastore names compare exactly and case-sensitively. A null config target or
            // datastore list means no match.
            VirtualMachineDatastoreInfo ds = target?.datastore?.FirstOrDefault(d => d.datastore.name == datastoreName);
            // Returns 0 both when the host does not list the datastore and when the datastore is
            // inaccessible.
            return ds == null || !ds.datastore.accessible ? 0 : ds.datastore.freeSpace;
        }

        /// <summary>
        /// Creates the VM that receives restored disks, with the CPU, memory, guest and SCSI
        /// controllers recorded in the backup's ini (section Vmname). Returns its moref, or "" with error set.
        /// </summary>
        public string create_NewVm_SplitBackup(ref VimService service, ref ServiceContent sic, string NewVmName, string Vmname, string datastoreName,
            Dictionary<string, long> backupDisks, ref Dictionary<string, string> mappedDisk, ref string error, string iniFilePath, string targetHost)
        {
            try
            {
                ManagedObjectReference host = FindHost(ref service, ref sic, targetHost, out ManagedObjectReference computeResource);
                ManagedObjectReference pool = GetMoRefProp(ref service, ref sic, computeResource, "resourcePool");
                // The VM goes into the vmFolder of the first datacenter returned. First throws
                // when there is none, and the catch turns that into an error result.
                ManagedObjectReference datacenter = GetAll(ref service, ref sic, "Datacenter", "name").First().obj;
                ManagedObjectReference vmFolder = GetMoRefProp(ref service, ref sic, datacenter, "vmFolder");
                // The backup's ini keeps the VM's settings in a section named after the VM.
                Dictionary<string, string> vmSection = ReadIniSection(iniFilePath, Vmname);
                // ReadIniSection lower-cases keys, so an ini entry such as SCSI Controller 0 also
                // matches this prefix. Each key keeps its ini value.
                Dictionary<string, string> controllers = vmSection.Where(kv => kv.Key.StartsWith("scsi controller")).ToDictionary(kv => kv.Key, kv => kv.Value);
                if (controllers.Count == 0)
                {
                    // With no controller entry, the spec is built with one lsilogic controller
                    // named scsi controller 0.
                    controllers["scsi controller 0"] = "lsilogic";
                }
                // A numcpu value that is not a number makes int.Parse throw. That ends in the
                // catch, with error set and an empty moref returned.
                VirtualMachineConfigSpec spec = createVmConfigSpec_splitBackup(ref service, ref sic, NewVmName, Vmname, datastoreName, 0, computeResource, host,
                    backupDisks, ref mappedDisk, controllers, vmSection.TryGetValue("numcpu", out string cpus) ? int.Parse(cpus) : 1);
                // The ini values overwrite what the spec builder set. A missing guestid, memorymb
                // or numcpu gives otherGuest, 1024 MB and 1 CPU.
                spec.name = NewVmName;
                spec.guestId = vmSection.TryGetValue("guestid", out string guest) ? guest : "otherGuest";
                spec.memoryMB = vmSection.TryGetValue("memorymb", out string memory) ? long.Parse(memory) : 1024;
                spec.memoryMBSpecified = true;
                spec.numCPUs = vmSection.TryGetValue("numcpu", out cpus) ? int.Parse(cpus) : 1;
                spec.numCPUsSpecified = true;
                ManagedObjectReference task = service.CreateVM_Task(vmFolder, spec, pool, host);
                string fault = "";
                // Any non-success outcome puts the task's fault text in error and returns an empty
                // string, the same shape as an exception.
                if (WaitForTask(ref service, ref sic, task, ref fault) != "sucess")
                {
                    error = fault;
                    writetrace("CreateVM failed " + fault);
                    return string.Empty;
                }
                // Only the Value string of the new VM's moref is returned.
                return ((ManagedObjectReference)TaskResult(ref service, ref sic, task)).Value;
            }
            catch (Exception e)
            {
                error = e.Message;
                writetrace("exception in create_NewVm_SplitBackup::" + e);
                return string.Empty;
            }
        }

        /// <summary>key=value lines of one [section] of an ini file (keys lower-cased).</summary>
        protected static Dictionary<string, string> ReadIniSection(string iniPath, string section)
        {
            var values = new Dictionary<string, string>();
            // A missing or unnamed file gives an empty dictionary, so every value falls back to
            // the caller's default.
            if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
            {
                return values;
            }
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                // Every header line switches state. The section is entered when its name matches
                // case-insensitively and left at the next header.
                if (line.StartsWith("["))
                {
                    inSection = string.Equals(line, "[" + section + "]", StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("="))
                {
                    // Splits at the first '=', trims both sides and lower-cases the key. Example:
                    // 'memoryMB = 4096' gives memorymb -> 4096. A repeated key keeps its last
                    // value, and lines without '=' are ignored.
                    values[line.Substring(0, line.IndexOf('=')).Trim().ToLowerInvariant()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return values;
        }

        /// <summary>Names of the ESXi hosts that a vCenter (or a single host) manages.</summary>
        public void GetVcenterHostList(string ipAdress, string userName, string password, string port, ref List<string> hosts, ref string errorStatus)
        {
            // Opens its own session for this one query and closes it in finally. On a failed login
            // the message is in errorStatus and hosts is left as passed.
            VimService service = null;
            ServiceContent sic = null;
            VMWARETYPE type = VMWARETYPE.NONE;
            if (!GetVmwareServiceInsance(ipAdress, userName, password, port, ref service, ref sic, ref errorStatus, ref type))
            {
                return;
            }
            try
            {
                // hosts is replaced only after the whole query has succeeded, because ToList
                // completes before the assignment.
                hosts = GetAll(ref service, ref sic, "HostSystem", "name").Select(h => (string)Prop(h, "name")).ToList();
            }
            catch (Exception e)
            {
                errorStatus = e.Message;
            }
            finally
            {
                CloseVmwareSession(service, sic);
            }
        }

        /// <summary>
        /// Writes one backed-up disk into a VM's disk through the transfer tool: a folder of split
        /// files (streamed backups) or a whole disk file, starting at offset. size is the disk size.
        /// </summary>
        public bool Restorevm(string ipAdress, string userName, string password, string backupDiskPath, string moref, string destDiskPath,
            long offset, long size, bool isStreaming)
        {
            try
            {
                string exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // SplitSize is always passed. -split is added only for streamed backups kept as a
                // folder of split files.
                string arguments = "-restore -host \"" + ipAdress + "\" -user \"" + EscapeArgument(userName) + "\" -password \"" + EscapeArgument(password) +
                    "\" -vm moref=" + moref + " -offset " + offset + " -size " + size + " -SplitSize " + SplitSize +
                    (isStreaming ? " -split" : "") + " -dumplocal \"" + backupDiskPath + "\" \"" + destDiskPath + "\"";
                writetrace("Restorevm " + backupDiskPath + " to " + destDiskPath);
                // The tool runs from the bin folder under the assembly's directory, with that
                // folder as its working directory, no window and no shell.
                ProcessStartInfo startInfo = new ProcessStartInfo(exepath + "\\bin\\VmwareStreamingClient.exe", arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = exepath + "\\bin"
                };
                using (Process process = Process.Start(startInfo))
                {
                    // Blocks until the tool exits, with no timeout.
                    process.WaitForExit();
                    writetrace("Restorevm exit code " + process.ExitCode);
                    // The shared consumption flag mirrors this restore's outcome, so a success
                    // clears a failure left by an earlier disk.
                    VmwareSplit.Instance.isSplitConsumptionFailed = process.ExitCode != 0;
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                writetrace("exception in Restorevm::" + e);
                // A failure to start the tool also counts as a failed consumption.
                VmwareSplit.Instance.isSplitConsumptionFailed = true;
                return false;
            }
        }

        /// <summary>Bytes per split file of a streamed backup.</summary>
        public const long SplitSize = 0x4000000;
    }
}
