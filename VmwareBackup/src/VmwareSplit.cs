using System;

namespace VmwareBackup
{
    /// <summary>
    /// Process-wide state of a streamed (split) VMware backup or restore, shared by the split
    /// producer, the uploader and the GUI.
    /// </summary>
    public sealed class VmwareSplit
    {
        private static readonly Lazy<VmwareSplit> lazy = new Lazy<VmwareSplit>(() => new VmwareSplit());

        public static VmwareSplit Instance => lazy.Value;

        private VmwareSplit()
        {
        }

        public bool isSplitStarted { get; set; }
        public bool isSplitGenerationFailed { get; set; }
        public bool isSplitGenerationCompleted { get; set; }
        public bool isSplitOperationCompleted { get; set; }
        public bool isSplitConsumptionFailed { get; set; }
        public bool cancelBackupSplitOp { get; set; }
    }
}
