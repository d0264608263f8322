/*
 * Captures one log entry, with the time it was created, and renders it as a single line.
 */
using System;

namespace DraleVio
{
    public class VDCLogMessage
    {
        public DateTime Timestamp { get; }
        public LogLevel Level { get; }
        public string Message { get; }
        public object[] Args { get; }
        public Exception Exception { get; }

        public VDCLogMessage(LogLevel level, string message, object[] args, Exception exception)
        {
            Timestamp = DateTime.Now;
            Level = level;
            Message = message;
            Args = args;
            Exception = exception;
        }

        public override string ToString()
        {
            // Message is treated as a format string only when arguments exist, so braces in a
            // plain message print as they are.
            string text = (Args != null && Args.Length > 0) ? string.Format(Message, Args) : Message;
            string line = string.Format("{0} [{1}] {2}", VDCUtilities.FormatDateTime(), Level, text);
            // An exception's ToString text is appended after a space.
            return Exception == null ? line : line + " " + Exception;
        }
    }
}
