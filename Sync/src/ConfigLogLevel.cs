using System;

namespace Sync
{
    /// <summary>
    /// Severity levels of the configuration log; combine them as flags.
    /// </summary>
    [Flags]
    public enum ConfigLogLevel
    {
        Info = 1,
        Warning = 2,
        Error = 4,
        Critical = 8
    }
}
