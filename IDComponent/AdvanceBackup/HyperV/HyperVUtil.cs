using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IDComponent.Utility;

namespace IDComponent.AdvanceBackup.HyperV
{
    public static class HyperVUtil
    {
        /// <summary>
        /// The VMs backed up under backupLocation: one folder "&lt;vm name&gt;_&lt;VM GUID&gt;" each,
        /// holding Hypervbackup.ini. The name is taken from the ini ([VMDET] Name) when it is
        /// there, the disk from the first entry of [Allvhds] list.
        /// </summary>
        public static List<VMBackupInfo> ParseHyperVData(string backupLocation)
        {
            List<VMBackupInfo> vms = new List<VMBackupInfo>();
            string root = Util.FixPath(backupLocation);
            if (!Directory.Exists(root))
            {
                return vms;
            }
            foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                Match m = Regex.Match(Path.GetFileName(dir), @"^(.*)_([0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})$");
                string ini = Path.Combine(dir, "Hypervbackup.ini");
                if (!m.Success || !File.Exists(ini))
                {
                    continue;
                }
                string name = Util.ReadIniValue(ini, "VMDET", "Name");
                string disks = Util.ReadIniValue(ini, "Allvhds", "list") ?? string.Empty;
                vms.Add(new VMBackupInfo
                {
                    Name = string.IsNullOrEmpty(name) ? m.Groups[1].Value : name,
                    VMID = m.Groups[2].Value,
                    VHDFile = disks.Split(new[] { '\u0006' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty,
                    MetaDataFile = Path.Combine(dir, "IBHypMetadata.xml")
                });
            }
            return vms;
        }
    }
}
