// Stand-in for the vim25 SOAP proxy class VimService (vCenter/ESXi web service). It serves the
// calls of the VMware backup code from a local-folder host (see StandInHost.cs): login with the
// host's user and password, the inventory through property-collector traversal, power on/off,
// snapshots with changed-block tracking, VM creation and the environment browser queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;

namespace Vim25Api
{
    public class VimService
    {
        const string RootFolder = "group-d1", DatacenterRef = "datacenter-1", VmFolder = "group-v1", HostFolder = "group-h1",
            NetworkFolder = "group-n1", ComputeResourceRef = "domain-s1", HostRef = "host-1", PoolRef = "resgroup-1",
            EnvBrowserRef = "envbrowser-1", NetworkRef = "network-1";

        private StandInHost host;
        private bool loggedIn;
        private readonly Dictionary<string, TaskInfo> tasks = new Dictionary<string, TaskInfo>();

        public string Url { get; set; }
        /// <summary>
        /// Timeout and CookieContainer are never read. The real proxy applies them to its HTTP
        /// requests and keeps the session in the cookie. Here, login state is only the loggedIn
        /// field of this one object, so another VimService sharing the cookies is not logged in.
        /// </summary>
        public int Timeout { get; set; }
        public CookieContainer CookieContainer { get; set; }

        static ManagedObjectReference Mor(string type, string value)
        {
            return new ManagedObjectReference { type = type, Value = value };
        }

        static SoapException Fault(string message)
        {
            // Faults here carry only a message and the ServerFaultCode, with an empty detail
            // element. A real host also names the specific fault type in the SOAP detail.
            return new SoapException(message, new XmlQualifiedName("ServerFaultCode"));
        }

        private StandInHost Host
        {
            get
            {
                if (host == null)
                {
                    host = new StandInHost(new Uri(Url).Host);
                }
                return host;
            }
        }

        private StandInHost Session
        {
            get
            {
                if (!loggedIn)
                {
                    throw Fault("The session is not authenticated.");
                }
                return Host;
            }
        }

        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this)
        {
            StandInHost h = Host;
            return new ServiceContent
            {
                rootFolder = Mor("Folder", RootFolder),
                propertyCollector = Mor("PropertyCollector", "propertyCollector"),
                sessionManager = Mor("SessionManager", "SessionManager"),
                searchIndex = Mor("SearchIndex", "SearchIndex"),
                virtualDiskManager = Mor("VirtualDiskManager", "virtualDiskManager"),
                about = new AboutInfo
                {
                    name = h.Setting("name", "VMware ESXi"),
                    fullName = h.Setting("name", "VMware ESXi") + " " + h.Setting("version", "7.0.3"),
                    vendor = "VMware, Inc.",
                    version = h.Setting("version", "7.0.3"),
                    apiType = h.Setting("apiType", "HostAgent"),
                    apiVersion = h.Setting("version", "7.0.3")
                }
            };
        }

        public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale)
        {
            if (userName != Host.Setting("user", "") || password != Host.Setting("password", ""))
            {
                throw Fault("Cannot complete login due to an incorrect user name or password.");
            }
            loggedIn = true;
            return new UserSession { key = Guid.NewGuid().ToString(), userName = userName, fullName = userName, loginTime = DateTime.Now };
        }

        public void Logout(ManagedObjectReference _this)
        {
            StandInHost h = Session;
            loggedIn = false;
        }

        // ---- inventory ----

        private Dictionary<string, object> Properties(ManagedObjectReference obj)
        {
            StandInHost h = Session;
            var p = new Dictionary<string, object>();
            ManagedObjectReference[] vms = h.Vms().Select(v => Mor("VirtualMachine", v.Moref)).ToArray();
            ManagedObjectReference[] datastores = h.Datastores().Select(d => Mor("Datastore", "datastore-" + d)).ToArray();
            ManagedObjectReference[] networks = { Mor("Network", NetworkRef) };
            switch (obj.Value)
            {
                case RootFolder: p["name"] = "Datacenters"; p["childEntity"] = new[] { Mor("Datacenter", DatacenterRef) }; return p;
                case DatacenterRef:
                    p["name"] = h.Setting("datacenter", "ha-datacenter");
                    p["vmFolder"] = Mor("Folder", VmFolder); p["hostFolder"] = Mor("Folder", HostFolder);
                    p["networkFolder"] = Mor("Folder", NetworkFolder); p["datastore"] = datastores; p["network"] = networks;
                    return p;
                case VmFolder: p["name"] = "vm"; p["childEntity"] = vms; return p;
                case HostFolder: p["name"] = "host"; p["childEntity"] = new[] { Mor("ComputeResource", ComputeResourceRef) }; return p;
                case NetworkFolder: p["name"] = "network"; p["childEntity"] = networks; return p;
                case ComputeResourceRef:
                    p["name"] = new Uri(Url).Host; p["host"] = new[] { Mor("HostSystem", HostRef) };
                    p["resourcePool"] = Mor("ResourcePool", PoolRef); p["environmentBrowser"] = Mor("EnvironmentBrowser", EnvBrowserRef);
                    p["datastore"] = datastores; p["network"] = networks;
                    return p;
                case HostRef:
                    p["name"] = new Uri(Url).Host; p["vm"] = vms; p["datastore"] = datastores; p["network"] = networks;
                    p["parent"] = Mor("ComputeResource", ComputeResourceRef);
                    return p;
                case PoolRef: p["name"] = "Resources"; p["vm"] = vms; p["resourcePool"] = new ManagedObjectReference[0]; return p;
                case NetworkRef: p["name"] = h.Setting("network", "VM Network"); p["summary"] = NetworkSummaryOf(); return p;
            }
            if (obj.type == "Datastore")
            {
                string ds = obj.Value.Substring("datastore-".Length);
                p["name"] = ds;
                p["summary"] = DatastoreSummaryOf(ds);
                return p;
            }
            if (obj.type == "Task" && tasks.TryGetValue(obj.Value, out TaskInfo info))
            {
                p["info"] = info;
                return p;
            }
            StandInVm vm = h.FindVm(obj.Value);
            if (obj.type == "VirtualMachine" && vm != null)
            {
                p["name"] = vm.Name;
                p["config"] = ConfigOf(vm);
                p["runtime"] = new VirtualMachineRuntimeInfo
                {
                    host = Mor("HostSystem", HostRef),
                    powerState = vm.PoweredOn ? VirtualMachinePowerState.poweredOn : VirtualMachinePowerState.poweredOff,
                    connectionState = VirtualMachineConnectionState.connected
                };
                p["snapshot"] = SnapshotsOf(vm);
                p["datastore"] = new[] { Mor("Datastore", "datastore-" + vm.Datastore) };
                p["resourcePool"] = Mor("ResourcePool", PoolRef);
                p["parent"] = Mor("Folder", VmFolder);
                return p;
            }
            return null;
        }

        private NetworkSummary NetworkSummaryOf()
        {
            return new NetworkSummary { network = Mor("Network", NetworkRef), name = Host.Setting("network", "VM Network"), accessible = true };
        }

        private DatastoreSummary DatastoreSummaryOf(string ds)
        {
            string dir = Host.DatastoreDir(ds);
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir)));
            return new DatastoreSummary
            {
                datastore = Mor("Datastore", "datastore-" + ds), name = ds, url = dir, type = "VMFS", accessible = Directory.Exists(dir),
                capacity = drive.TotalSize, freeSpace = drive.AvailableFreeSpace
            };
        }

        private VirtualMachineConfigInfo ConfigOf(StandInVm vm)
        {
            // The device list is always one LSI Logic controller plus the scsi0 disks, with no
            // network adapters or other devices. Change tracking is reported as enabled whatever
            // the vmx says.
            var devices = new List<VirtualDevice> { new VirtualLsiLogicController { key = 1000, busNumber = 0, sharedBus = VirtualSCSISharing.noSharing } };
            foreach (var disk in vm.Disks())
            {
                string file = Path.Combine(vm.Folder, disk.Value);
                long length = File.Exists(file) ? new FileInfo(file).Length : 0;
                devices.Add(new VirtualDisk
                {
                    key = disk.Key, controllerKey = 1000, controllerKeySpecified = true, unitNumber = disk.Key - 2000, unitNumberSpecified = true,
                    capacityInBytes = length, capacityInBytesSpecified = true, capacityInKB = length / 1024,
                    backing = new VirtualDiskFlatVer2BackingInfo
                    {
                        fileName = vm.DatastorePath(disk.Value), diskMode = "persistent",
                        datastore = Mor("Datastore", "datastore-" + vm.Datastore),
                        changeId = vm.Get("scsi0:" + (disk.Key - 2000) + ".changeId", null)
                    }
                });
            }
            return new VirtualMachineConfigInfo
            {
                name = vm.Name, guestFullName = vm.Get("guestOS", "other"), guestId = vm.Get("guestOS", "other"),
                version = "vmx-" + vm.Get("virtualHW.version", "14"), uuid = vm.Get("uuid.bios", vm.Moref), instanceUuid = vm.Get("vc.uuid", vm.Moref),
                firmware = vm.Get("firmware", "bios"), changeTrackingEnabled = true, changeTrackingEnabledSpecified = true,
                files = new VirtualMachineFileInfo { vmPathName = vm.DatastorePath(Path.GetFileName(vm.VmxPath)) },
                hardware = new VirtualHardware
                {
                    numCPU = int.Parse(vm.Get("numvcpus", "1")), memoryMB = int.Parse(vm.Get("memsize", "1024")), device = devices.ToArray()
                }
            };
        }

        private VirtualMachineSnapshotInfo SnapshotsOf(StandInVm vm)
        {
            int count = int.Parse(vm.Get("snapshot.numSnapshots", "0"));
            var trees = new List<VirtualMachineSnapshotTree>();
            for (int i = 1; i <= count; i++)
            {
                if (vm.Vmx.ContainsKey("snapshot" + i + ".name"))
                {
                    // Every snapshot is listed as a root with no children. A real host nests each
                    // new snapshot under the one that was current when it was taken.
                    trees.Add(new VirtualMachineSnapshotTree
                    {
                        snapshot = Mor("VirtualMachineSnapshot", "snapshot-" + vm.Name + "-" + i), vm = Mor("VirtualMachine", vm.Moref),
                        name = vm.Get("snapshot" + i + ".name", ""), description = vm.Get("snapshot" + i + ".description", ""),
                        childSnapshotList = new VirtualMachineSnapshotTree[0]
                    });
                }
            }
            if (trees.Count == 0)
            {
                return null;
            }
            return new VirtualMachineSnapshotInfo { rootSnapshotList = trees.ToArray(), currentSnapshot = trees.Last().snapshot };
        }

        /// <summary>A property path such as "name" or "config.hardware.device"; null when absent.</summary>
        private object PropertyValue(Dictionary<string, object> props, string path)
        {
            string[] parts = path.Split('.');
            if (props == null || !props.TryGetValue(parts[0], out object value))
            {
                return null;
            }
            for (int i = 1; i < parts.Length && value != null; i++)
            {
                PropertyInfo pi = value.GetType().GetProperty(parts[i]);
                value = pi == null ? null : pi.GetValue(value, null);
            }
            return value;
        }

        private static IEnumerable<ManagedObjectReference> Refs(object value)
        {
            if (value is ManagedObjectReference single)
            {
                return new[] { single };
            }
            return (value as IEnumerable)?.OfType<ManagedObjectReference>() ?? Enumerable.Empty<ManagedObjectReference>();
        }

        private static void CollectSpecs(SelectionSpec[] specs, Dictionary<string, TraversalSpec> named)
        {
            foreach (TraversalSpec ts in (specs ?? new SelectionSpec[0]).OfType<TraversalSpec>())
            {
                if (ts.name != null && !named.ContainsKey(ts.name))
                {
                    named[ts.name] = ts;
                    CollectSpecs(ts.selectSet, named);
                }
            }
        }

        private void Traverse(ManagedObjectReference obj, SelectionSpec[] selectSet, Dictionary<string, TraversalSpec> named,
                              List<ManagedObjectReference> found, HashSet<string> visited)
        {
            foreach (SelectionSpec spec in selectSet ?? new SelectionSpec[0])
            {
                TraversalSpec ts = spec as TraversalSpec;
                if (ts == null && (spec.name == null || !named.TryGetValue(spec.name, out ts)))
                {
                    continue;
                }
                if (ts.type != obj.type || !visited.Add(obj.Value + "|" + ts.name + "|" + ts.path))
                {
                    continue;
                }
                foreach (ManagedObjectReference next in Refs(PropertyValue(Properties(obj), ts.path)))
                {
                    if (!ts.skip && !found.Any(f => f.Value == next.Value))
                    {
                        found.Add(next);
                    }
                    Traverse(next, ts.selectSet, named, found, visited);
                }
            }
        }

        /// <summary>
        /// The options argument is ignored, so all objects come back in one result with no token. A
        /// real collector may page the result by maxObjects and expect ContinueRetrievePropertiesEx
        /// calls.
        /// </summary>
        public RetrieveResult RetrievePropertiesEx(ManagedObjectReference _this, PropertyFilterSpec[] specSet, RetrieveOptions options)
        {
            StandInHost h = Session;
            var contents = new List<ObjectContent>();
            foreach (PropertyFilterSpec filter in specSet)
            {
                foreach (ObjectSpec objectSpec in filter.objectSet)
                {
                    var named = new Dictionary<string, TraversalSpec>();
                    CollectSpecs(objectSpec.selectSet, named);
                    var found = new List<ManagedObjectReference>();
                    if (!objectSpec.skip)
                    {
                        found.Add(objectSpec.obj);
                    }
                    Traverse(objectSpec.obj, objectSpec.selectSet, named, found, new HashSet<string>());
                    foreach (ManagedObjectReference obj in found)
                    {
                        Dictionary<string, object> props = Properties(obj);
                        if (props == null)
                        {
                            if (obj == objectSpec.obj)
                            {
                                throw Fault("The object '" + obj.type + ":" + obj.Value + "' has already been deleted or has not been completely created");
                            }
                            continue;
                        }
                        var dynamic = new List<DynamicProperty>();
                        bool matched = false;
                        foreach (PropertySpec ps in filter.propSet.Where(p => p.type == obj.type))
                        {
                            matched = true;
                            IEnumerable<string> paths = (ps.all || ps.pathSet == null || ps.pathSet.Length == 0) ? props.Keys.ToList() : ps.pathSet;
                            foreach (string path in paths)
                            {
                                object value = PropertyValue(props, path);
                                if (value != null && !dynamic.Any(d => d.name == path))
                                {
                                    dynamic.Add(new DynamicProperty { name = path, val = value });
                                }
                            }
                        }
                        if (matched)
                        {
                            contents.Add(new ObjectContent { obj = obj, propSet = dynamic.ToArray() });
                        }
                    }
                }
            }
            return contents.Count == 0 ? null : new RetrieveResult { objects = contents.ToArray() };
        }

        // ---- tasks ----

        private ManagedObjectReference RunTask(string name, ManagedObjectReference entity, Func<object> work)
        {
            // The work runs synchronously inside this call, so the task is already in success or
            // error when its reference is returned. On a real host the task may still be queued or
            // running and has to be polled.
            var task = Mor("Task", "task-" + (tasks.Count + 1));
            var info = new TaskInfo { key = task.Value, task = task, name = name, entity = entity, state = TaskInfoState.running };
            tasks[task.Value] = info;
            try
            {
                info.result = work();
                info.state = TaskInfoState.success;
            }
            catch (Exception e)
            {
                info.state = TaskInfoState.error;
                // Any exception becomes a plain MethodFault holding only the message, rather than
                // the specific fault type a real host reports.
                info.error = new LocalizedMethodFault { localizedMessage = e.Message, fault = new MethodFault() };
            }
            return task;
        }

        private StandInVm VmOf(ManagedObjectReference vm)
        {
            StandInVm found = Session.FindVm(vm.Value);
            if (found == null)
            {
                throw Fault("The object '" + vm.type + ":" + vm.Value + "' has already been deleted or has not been completely created");
            }
            return found;
        }

        public ManagedObjectReference PowerOnVM_Task(ManagedObjectReference _this, ManagedObjectReference host)
        {
            StandInVm vm = VmOf(_this);
            return RunTask("PowerOnVM_Task", _this, () =>
            {
                if (vm.PoweredOn) throw new InvalidOperationException("The attempted operation cannot be performed in the current state (Powered on).");
                vm.Set("powerState", "poweredOn");
                return null;
            });
        }

        public ManagedObjectReference PowerOffVM_Task(ManagedObjectReference _this)
        {
            StandInVm vm = VmOf(_this);
            return RunTask("PowerOffVM_Task", _this, () =>
            {
                if (!vm.PoweredOn) throw new InvalidOperationException("The attempted operation cannot be performed in the current state (Powered off).");
                vm.Set("powerState", "poweredOff");
                return null;
            });
        }

        /// <summary>A snapshot records, per disk, the block state under a new change id.</summary>
        public ManagedObjectReference CreateSnapshot_Task(ManagedObjectReference _this, string name, string description, bool memory, bool quiesce)
        {
            // The memory and quiesce flags are ignored, and no delta disk is made. The base disk
            // file stays writable and only its block hashes are recorded, so reading the disk
            // later gives its current bytes, not a frozen copy as with a real snapshot.
            StandInVm vm = VmOf(_this);
            return RunTask("CreateSnapshot_Task", _this, () =>
            {
                int n = int.Parse(vm.Get("snapshot.numSnapshots", "0")) + 1;
                vm.Set("snapshot" + n + ".name", name);
                vm.Set("snapshot" + n + ".description", description ?? "");
                foreach (var disk in vm.Disks())
                {
                    string id = vm.RecordChangeId(disk.Value);
                    vm.Set("snapshot" + n + ".scsi0:" + (disk.Key - 2000) + ".changeId", id);
                    vm.Set("scsi0:" + (disk.Key - 2000) + ".changeId", id);
                }
                vm.Set("snapshot.numSnapshots", n.ToString());
                return Mor("VirtualMachineSnapshot", "snapshot-" + vm.Name + "-" + n);
            });
        }

        private StandInVm SnapshotVm(ManagedObjectReference snapshot, out int number)
        {
            int dash = snapshot.Value.LastIndexOf('-');
            number = int.Parse(snapshot.Value.Substring(dash + 1));
            string vmName = snapshot.Value.Substring("snapshot-".Length, dash - "snapshot-".Length);
            StandInVm vm = Session.FindVm("vm-" + vmName);
            if (vm == null || !vm.Vmx.ContainsKey("snapshot" + number + ".name"))
            {
                throw Fault("The object 'vim.vm.Snapshot:" + snapshot.Value + "' has already been deleted or has not been completely created");
            }
            return vm;
        }

        public ManagedObjectReference RemoveSnapshot_Task(ManagedObjectReference _this, bool removeChildren, bool consolidate, bool consolidateSpecified)
        {
            // The removeChildren and consolidate flags are ignored, and no disk data is merged.
            // Only the snapshot's vmx keys are dropped, and snapshot.numSnapshots is not lowered.
            StandInVm vm = SnapshotVm(_this, out int n);
            return RunTask("RemoveSnapshot_Task", _this, () =>
            {
                foreach (string key in vm.Vmx.Keys.Where(k => k.StartsWith("snapshot" + n + ".")).ToList())
                {
                    vm.Vmx.Remove(key);
                }
                vm.Set("snapshot.removed", n.ToString());
                return null;
            });
        }

        /// <summary>
        /// Changed areas of a disk between changeId and the snapshot: 64 KiB blocks whose content
        /// differs; "*" gives every block that holds data.
        /// </summary>
        public DiskChangeInfo QueryChangedDiskAreas(ManagedObjectReference _this, ManagedObjectReference snapshot, int deviceKey, long startOffset, string changeId)
        {
            StandInVm vm = VmOf(_this);
            SnapshotVm(snapshot, out int n);
            string snapId = vm.Get("snapshot" + n + ".scsi0:" + (deviceKey - 2000) + ".changeId", null);
            List<string> now = snapId == null ? null : vm.RecordedHashes(snapId);
            if (now == null)
            {
                throw Fault("A specified parameter was not correct: deviceKey");
            }
            List<string> before = changeId == "*" ? null : vm.RecordedHashes(changeId);
            if (changeId != "*" && before == null)
            {
                throw Fault("A specified parameter was not correct: changeId");
            }
            string zero = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(new byte[StandInHost.BlockSize]));
            string file = Path.Combine(vm.Folder, vm.Disks().First(d => d.Key == deviceKey).Value);
            long capacity = new FileInfo(file).Length;
            var areas = new List<DiskChangeExtent>();
            for (int b = (int)(startOffset / StandInHost.BlockSize); b < now.Count; b++)
            {
                // With "*", this reports blocks whose content is not all zero, rather than the
                // allocated areas a real host reports.
                bool changed = before == null ? now[b] != zero : (b >= before.Count || before[b] != now[b]);
                if (!changed) continue;
                long start = (long)b * StandInHost.BlockSize;
                long length = Math.Min(StandInHost.BlockSize, capacity - start);
                DiskChangeExtent last = areas.LastOrDefault();
                if (last != null && last.start + last.length == start) last.length += length;
                else areas.Add(new DiskChangeExtent { start = start, length = length });
            }
            // The reply always covers everything from startOffset to the end of the disk. A real
            // host may cover less and expect further calls starting at startOffset plus length.
            return new DiskChangeInfo { startOffset = startOffset, length = capacity - startOffset, changedArea = areas.Count == 0 ? null : areas.ToArray() };
        }

        // ---- environment browser and VM creation ----

        public ConfigTarget QueryConfigTarget(ManagedObjectReference _this, ManagedObjectReference host)
        {
            StandInHost h = Session;
            return new ConfigTarget
            {
                numCpus = Environment.ProcessorCount,
                network = new[] { new VirtualMachineNetworkInfo { name = NetworkSummaryOf().name, network = NetworkSummaryOf() } },
                datastore = h.Datastores().Select(d => new VirtualMachineDatastoreInfo { name = d, datastore = DatastoreSummaryOf(d) }).ToArray()
            };
        }

        public VirtualMachineConfigOption QueryConfigOption(ManagedObjectReference _this, string key, ManagedObjectReference host)
        {
            StandInHost h = Session;
            // The key and host arguments are ignored. The result is always hardware version 14
            // with two IDE controllers, where a real host returns the full options of the
            // requested version.
            return new VirtualMachineConfigOption
            {
                version = "vmx-14",
                description = "Hardware version 14",
                defaultDevice = new VirtualDevice[]
                {
                    new VirtualIDEController { key = 200, busNumber = 0 },
                    new VirtualIDEController { key = 201, busNumber = 1 }
                }
            };
        }

        public ManagedObjectReference CreateVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec config, ManagedObjectReference pool, ManagedObjectReference host)
        {
            StandInHost h = Session;
            // The pool and host arguments are ignored. Of the device changes, only disks with file
            // backing are kept: each is created as a zero-filled raw file and recorded on scsi0 by
            // its unit number. Controllers, network adapters and other devices in the spec are not
            // recorded.
            return RunTask("CreateVM_Task", _this, () =>
            {
                if (h.Vms().Any(v => v.Name == config.name))
                {
                    throw new InvalidOperationException("The name '" + config.name + "' already exists.");
                }
                string ds = config.files.vmPathName.Trim().TrimStart('[').Split(']')[0];
                string folder = Path.Combine(h.DatastoreDir(ds), config.name);
                Directory.CreateDirectory(folder);
                var lines = new List<string>
                {
                    "displayName = \"" + config.name + "\"",
                    "numvcpus = \"" + (config.numCPUs > 0 ? config.numCPUs : 1) + "\"",
                    "memsize = \"" + (config.memoryMB > 0 ? config.memoryMB : 1024) + "\"",
                    "guestOS = \"" + (config.guestId ?? "other") + "\"",
                    "powerState = \"poweredOff\""
                };
                foreach (VirtualDeviceConfigSpec change in config.deviceChange ?? new VirtualDeviceConfigSpec[0])
                {
                    if (change?.device is VirtualDisk disk && disk.backing is VirtualDeviceFileBackingInfo backing)
                    {
                        string file = h.ResolveDatastorePath(backing.fileName);
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        using (FileStream fs = File.Create(file))
                        {
                            fs.SetLength(disk.capacityInKB * 1024);
                        }
                        lines.Add("scsi0:" + disk.unitNumber + ".fileName = \"" + Path.GetFileName(file) + "\"");
                    }
                }
                File.WriteAllLines(Path.Combine(folder, config.name + ".vmx"), lines);
                return Mor("VirtualMachine", "vm-" + config.name);
            });
        }
    }
}
