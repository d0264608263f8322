using System.Collections.Generic;

namespace VmwareBackup
{
    /// <summary>A VM found on the restore target: its reference, power state and disks.</summary>
    public class VmInfoRestore
    {
        public string Moref;
        public string powerstate;
        public bool IsDeltaDiskPresent;
        public List<VmRestoreDisk> disks = new List<VmRestoreDisk>();
    }

    public class VmRestoreDisk
    {
        public string diskPath;
        public long size;
    }
}
