using System;

namespace IDComponent.BackupRestore
{
    /// <summary>
    /// Shared state of the running disk image backup; the service resets and reports it.
    /// </summary>
    public static partial class DiskImageBackup
    {
        /// <summary>Time spent by the disk image backup so far.</summary>
        public static TimeSpan TotalTimeElaplsed { get; set; } = TimeSpan.Zero;
    }
}
