// Stand-in for a VMware ESXi host / vCenter: the host is a local folder.
// Layout: <root>/<host name or IP>/host.ini (user, password, name, version, apiType) and
// <root>/<host>/datastores/<datastore>/<vm>/<vm>.vmx (key = "value" lines). A VM's disks are the
// .vmdk files its vmx names (scsi0:N.fileName), kept as raw disk bytes. The root folder is
// VIM25_STANDIN_ROOT, else <temp>/vim25-standin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Vim25Api
{
    public class StandInHost
    {
        public const int BlockSize = 64 * 1024;
        public readonly string HostDir;
        public readonly Dictionary<string, string> Settings;

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("VIM25_STANDIN_ROOT");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "vim25-standin") : root;
            }
        }

        public StandInHost(string hostName)
        {
            HostDir = Path.Combine(Root, hostName);
            string ini = Path.Combine(HostDir, "host.ini");
            if (!File.Exists(ini))
            {
                throw new System.Net.WebException("Unable to connect to the remote server " + hostName);
            }
            Settings = ReadKeyValues(ini, '=');
        }

        public string Setting(string key, string fallback)
        {
            return Settings.TryGetValue(key, out string value) ? value : fallback;
        }

        public bool IsVCenter => Setting("apiType", "HostAgent") == "VirtualCenter";

        public static Dictionary<string, string> ReadKeyValues(string path, char separator)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(path))
            {
                int at = line.IndexOf(separator);
                if (at > 0)
                {
                    values[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim().Trim('"');
                }
            }
            return values;
        }

        public IEnumerable<string> Datastores()
        {
            string dir = Path.Combine(HostDir, "datastores");
            return Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n) : Enumerable.Empty<string>();
        }

        public string DatastoreDir(string datastore)
        {
            return Path.Combine(HostDir, "datastores", datastore);
        }

        public IEnumerable<StandInVm> Vms()
        {
            foreach (string ds in Datastores())
            {
                foreach (string vmx in Directory.GetFiles(DatastoreDir(ds), "*.vmx", SearchOption.AllDirectories).OrderBy(p => p))
                {
                    yield return new StandInVm(this, ds, vmx);
                }
            }
        }

        public StandInVm FindVm(string moref)
        {
            return Vms().FirstOrDefault(v => v.Moref == moref);
        }

        /// <summary>"[ds] folder/file.vmdk" to the file on this host.</summary>
        public string ResolveDatastorePath(string datastorePath)
        {
            int close = datastorePath.IndexOf(']');
            string ds = datastorePath.Substring(1, close - 1);
            string rest = datastorePath.Substring(close + 1).Trim().Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(DatastoreDir(ds), rest);
        }
    }

    public class StandInVm
    {
        public readonly StandInHost Host;
        public readonly string Datastore;
        public readonly string VmxPath;
        public readonly Dictionary<string, string> Vmx;

        public StandInVm(StandInHost host, string datastore, string vmxPath)
        {
            Host = host;
            Datastore = datastore;
            VmxPath = vmxPath;
            Vmx = StandInHost.ReadKeyValues(vmxPath, '=');
        }

        public string Name => Vmx.TryGetValue("displayName", out string n) ? n : Path.GetFileNameWithoutExtension(VmxPath);
        public string Moref => "vm-" + Name;
        public string Folder => Path.GetDirectoryName(VmxPath);
        public string DatastorePath(string file) => "[" + Datastore + "] " + Path.GetFileName(Folder) + "/" + file;
        public bool PoweredOn => Get("powerState", "poweredOff") == "poweredOn";

        public string Get(string key, string fallback)
        {
            return Vmx.TryGetValue(key, out string v) ? v : fallback;
        }

        public void Set(string key, string value)
        {
            Vmx[key] = value;
            File.WriteAllLines(VmxPath, Vmx.Select(kv => kv.Key + " = \"" + kv.Value + "\""));
        }

        /// <summary>Disk files of the VM: device key (2000 + n) and the vmdk file name.</summary>
        public List<KeyValuePair<int, string>> Disks()
        {
            return Vmx.Where(kv => kv.Key.StartsWith("scsi0:") && kv.Key.EndsWith(".fileName"))
                .Select(kv => new KeyValuePair<int, string>(2000 + int.Parse(kv.Key.Substring(6, kv.Key.Length - 15)), kv.Value))
                .OrderBy(kv => kv.Key).ToList();
        }

        /// <summary>One hash per 64 KiB block of a disk file: what the change tracking compares.</summary>
        public static List<string> BlockHashes(string file)
        {
            var hashes = new List<string>();
            using (var sha = SHA1.Create())
            using (FileStream fs = File.OpenRead(file))
            {
                byte[] buffer = new byte[StandInHost.BlockSize];
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Change tracking here compares the content hash of each 64 KiB block. A block
                    // rewritten with the same bytes therefore never counts as changed, unlike real
                    // changed-block tracking, which reports blocks that were written.
                    hashes.Add(Convert.ToBase64String(sha.ComputeHash(buffer, 0, read)));
                }
            }
            return hashes;
        }

        public string ChangeDir => Path.Combine(Folder, ".cbt");

        /// <summary>Records the disks' block hashes under a new change id, which it returns.</summary>
        public string RecordChangeId(string diskFile)
        {
            Directory.CreateDirectory(ChangeDir);
            string id = Guid.NewGuid().ToString("N") + "/" + Path.GetFileName(diskFile);
            File.WriteAllLines(Path.Combine(ChangeDir, id.Replace('/', '_')), BlockHashes(Path.Combine(Folder, diskFile)));
            return id;
        }

        public List<string> RecordedHashes(string changeId)
        {
            string file = Path.Combine(ChangeDir, changeId.Replace('/', '_'));
            return File.Exists(file) ? File.ReadAllLines(file).ToList() : null;
        }
    }
}
