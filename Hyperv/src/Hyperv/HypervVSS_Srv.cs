using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using System.Management.Automation;
using System.Threading;
using System.Timers;

namespace Hyperv
{
    /// <summary>
    /// Common Hyper-V metadata which is stored into enduring store. 
    /// This is saved (and updated when needed) before starting any Hyper-V backup, to mitigate unexpected crash 
    /// </summary>
    public class HypervDiskData
    {
        public Dictionary<string, CbtDiskInfo> diskCbtInfo { get; set; }
        public bool isCbtEnabled { get; set; }

        public bool isSnapshotCreated { get; set; }
        public bool isSnapshotDeleted { get; set; }
        public bool isSnapshotCreationFailed { get; set; } = false;

        public string snapshotName { get; set; }
        public string snapshotId { get; set; }

        public string vmVersion { get; set; }

        public Dictionary<string, string> vmConfig { get; set; }
        public string vmname { get; set; }
        public string vmID { get; set; }

        public string vhdxpath { get; set; }
    }

    /// <summary>
    /// ChangeData for storing position and length of block changed that has been calculated by GetRCT() call
    /// This will be used for pushing data to network via WriteFile() Win32 API
    /// </summary>
    public class ChangeData
    {
        /// <summary>
        /// Start and Length together mark one changed region. For example, Start 4096 with Length
        /// 8192 covers offsets 4096 through 12287.
        /// </summary>
        public Int64 Start { get; set; }
        public Int64 Length { get; set; }
    }

    /*
     HYPER-V BACKUP SPECIFIC CLASSES (NOT TO BE USED BY OTHER APPS FOR HYPER-V BACKUP)
     */

    /// <summary>
    /// CBT related VHD info
    /// </summary>
    public class CbtDiskInfo
    {
        public string DiskPath { get; set; }
        public bool IsCbtEnabled { get; set; } = false;
        public string size { get; set; }
        public string ControllerType { get; set; }
        public string DiskType { get; set; } // VHDX or AVHDX (and more to come)
        public string cbtId { get; set; }
    }

    public class VirtualHardDiskSettingData
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string ElementName { get; set; }
        public string InstanceID { get; set; }
        public string Path { get; set; }
        public string VirtualDiskId { get; set; }
        public string MaxInternalSize { get; set; }
        public string BlockSize { get; set; }
        public string LogicalSectorSize { get; set; }
        public string PhysicalSectorSize { get; set; }
        public string Type { get; set; }
        public string Format { get; set; }
        public bool IsPmemCompatible { get; set; }
        public string PmemAddressAbstractionType { get; set; }
        public string ParentPath { get; set; }
        public string ParentIdentifier { get; set; }
    }

    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the single instance once, on first access to
    /// Instance, even under concurrent access. The private constructor stops any other instance
    /// from being made.
    /// </summary>
    public sealed class HyperVSplit
    {
        // Thread-safe singleton pattern using Lazy<T>
        private static readonly Lazy<HyperVSplit> lazy =
            new Lazy<HyperVSplit>(() => new HyperVSplit());

        public static HyperVSplit Instance => lazy.Value;

        /// <summary>
        /// Only the contents of the queue and the dictionary can change; their references are fixed
        /// because the properties are get-only.
        /// </summary>
        public ConcurrentQueue<string> fullTransferSplits { get; } = new ConcurrentQueue<string>();

        public Dictionary<string, string> VhdCbtInfo { get; } = new Dictionary<string, string>();

        private HyperVSplit()
        {
            // 0x20000000 is 536,870,912. This is only the starting value, since splitSize has a
            // public setter.
            splitSize = 0x20000000;
            // The instance lives for the whole process, so these flags start false only once and
            // keep their last values across runs unless callers reset them.
            isSplitStarted = false;
            isSplitGenerationFailed = false;
            isSplitGenerationCompleted = false;
            cancelSplitOp = false;
            isSplitOperationCompleted = false;
            isSplitConsumptionFailed = false;
            isBackupOperationCompleted = false;
        }
        public bool isSplitStarted { get; set; }
        public bool isSplitGenerationFailed { get; set; }
        public bool isSplitGenerationCompleted { get; set; }
        public bool isSplitConsumptionFailed { get; set; }
        public bool cancelSplitOp { get; set; }
        public bool isSplitOperationCompleted { get; set; }
        public bool isBackupOperationCompleted { get; set; }

        public long splitSize { get; set; }
        public string currentFile { get; set; }
        public long currentSize { get; set; }
        public DateTime mdt { get; set; }
        public string sessionId { get; set; } 
}
    /// <summary>
    /// Every string defaults to empty, so a value is null only if a caller assigns null.
    /// </summary>
    public sealed class VmDiskAttachmentInfo
    {
        public string Path { get; set; } = string.Empty;
        public string ControllerType { get; set; } = string.Empty;
        public string ControllerNumber { get;  set; } = string.Empty;
        public string ControllerLocation { get; set; } = string.Empty;
        public string ParentControllerPath { get; set; } = string.Empty;
    }
}
