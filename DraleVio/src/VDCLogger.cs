/*
 * Filters log requests by a minimum level and passes the rest to one output target, one at a time.
 * The two shorter Log overloads fill in a null exception or null arguments and forward to the
 * four-argument version, which does all the work. Derived classes supply only the name, threshold
 * and target.
 */
using System;
using System.Runtime.ExceptionServices;

namespace DraleVio
{
    public abstract class VDCLogger : IVDCLogger
    {
        protected readonly string _name;
        protected readonly LogLevel _minLevel;
        protected readonly IVDCLoggerTarget _target;
        /// <summary>
        /// The lock belongs to each logger instance, so two loggers that share one target do not
        /// serialize their writes against each other.
        /// </summary>
        protected readonly object _lock = new object();

        protected VDCLogger(string name, LogLevel minLevel, IVDCLoggerTarget target)
        {
            _name = name;
            _minLevel = minLevel;
            _target = target;
        }

        public void Log(LogLevel level, string message, object[] args)
        {
            Log(level, message, args, null);
        }

        public void Log(LogLevel level, string message, Exception exception)
        {
            Log(level, message, null, exception);
        }

        public void Log(LogLevel level, string message, object[] args, Exception exception)
        {
            // Levels are compared as enum values, so a level equal to the threshold is written.
            // Checking first avoids building a message that would be thrown away.
            if (level < _minLevel) return;

            var logMessage = new VDCLogMessage(level, message, args, exception);

            lock (_lock)
            {
                _target.Write(logMessage);
            }
        }
    }
}
