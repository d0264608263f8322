/*
 * Logging contract taking a LogLevel and a message, with format arguments, an exception, or both.
 */
using System;

namespace DraleVio
{
    public interface IVDCLogger
    {
        void Log(LogLevel level, string message, object[] args);
        void Log(LogLevel level, string message, Exception exception);
        void Log(LogLevel level, string message, object[] args, Exception exception);
    }
}
