using System;

namespace IDComponent.BackupRestore
{
    /// <summary>Service part of DiskImageBackup: the counters the service resets between volumes.</summary>
    public static partial class DiskImageBackup
    {
        /// <summary>Volumes finished in the running disk image backup.</summary>
        public static int nCountValCompleted = 0;
        /// <summary>Time taken by the current volume.</summary>
        public static TimeSpan timeTaken = TimeSpan.Zero;
        /// <summary>Estimated time left of the current volume.</summary>
        public static TimeSpan tmEstimatedTimeLeft = TimeSpan.Zero;
    }
}
