using System.Collections.Generic;

namespace IDComponent.AdvanceBackup.HyperV
{
    /// <summary>A VM (or one of its disks) as a row of the Hyper-V restore list.</summary>
    public partial class VMBackupInfo
    {
        public bool Ischecked { get; set; }

        public bool IsCheckboxVisible { get; set; }

        /// <summary>The VM's disks (and a disk's partitions).</summary>
        public List<VMBackupInfo> Children { get; } = new List<VMBackupInfo>();
    }
}
