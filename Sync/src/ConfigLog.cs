/*
 * Filters trace output through a set of enabled severity flags before passing messages to
 * TraceWriter. All state lives in one volatile static field that every call reads, so a change to
 * EnabledLevels or IsEnabled applies to the next write on any thread. Write maps the TraceWriter
 * type to a flag through ShouldLog. WriteWarning checks the Warning flag itself and prefixes the
 * text, because it emits at INFORMATION type.
 */
namespace Sync
{
    /// <summary>
    /// Selective configuration logger that filters messages by severity level.
    /// By default information messages are filtered out; set EnabledLevels to change this.
    /// </summary>
    internal static class ConfigLog
    {
        private static volatile ConfigLogLevel _enabledLevels = ConfigLogLevel.Warning | ConfigLogLevel.Error | ConfigLogLevel.Critical;

        internal static bool IsEnabled
        {
            get { return _enabledLevels != 0; }
            // Setting true turns on all four levels rather than restoring an earlier custom set,
            // and setting false clears every flag.
            set { _enabledLevels = value ? ConfigLogLevel.Info | ConfigLogLevel.Warning | ConfigLogLevel.Error | ConfigLogLevel.Critical : 0; }
        }

        internal static ConfigLogLevel EnabledLevels
        {
            get { return _enabledLevels; }
            set { _enabledLevels = value; }
        }

        /// <summary>
        /// Writes a log message if its severity level is enabled.
        /// </summary>
        internal static void Write(TraceWriter.TraceType traceType, string message)
        {
            if (!ShouldLog(traceType))
                return;

            TraceWriter.Write(traceType, message);
        }

        /// <summary>
        /// Writes a warning-level message if the warning level is enabled.
        /// </summary>
        internal static void WriteWarning(string message)
        {
            if ((_enabledLevels & ConfigLogLevel.Warning) == 0)
                return;

            // Emitted at INFORMATION type, so only the Warning flag gates this message and the
            // Info flag has no effect on it.
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[WARNING] " + message);
        }

        private static bool ShouldLog(TraceWriter.TraceType traceType)
        {
            // With no flags set, every trace type is suppressed, including the ones the switch
            // below would otherwise let through.
            if (_enabledLevels == 0)
                return false;

            switch (traceType)
            {
                case TraceWriter.TraceType.INFORMATION:
                    return (_enabledLevels & ConfigLogLevel.Info) != 0;
                case TraceWriter.TraceType.FAILURE:
                    return (_enabledLevels & ConfigLogLevel.Error) != 0;
                case TraceWriter.TraceType.CRITICAL:
                    return (_enabledLevels & ConfigLogLevel.Critical) != 0;
                // Trace types not mapped above pass whenever at least one flag is set, whatever
                // that flag is.
                default:
                    return true;
            }
        }
    }
}
