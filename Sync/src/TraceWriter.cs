/*
 * Appends one line per call, a timestamp with milliseconds, the trace type and the message, to a
 * trace file. The file's path is looked up once from PathEngine and then kept in a static field.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
namespace Sync
{
    class TraceWriter
    {
        public enum TraceType { INFORMATION=0, CRITICAL, FAILURE };
        static string tracePath = "";

        public static void Write(TraceType Tracetype, string TraceMessage)
        {
            try
            {
                // If the lookup returns an empty path, tracePath stays empty, this message is
                // dropped, and the lookup runs again on the next call.
                if (string.IsNullOrEmpty(tracePath))
                {
                    tracePath = PathEngine.TraceFilePath();
                    if (string.IsNullOrEmpty(tracePath)) return;
                }
                // The directory is derived by removing the file name text from the path.
                string tracePathDir = tracePath.Replace("TrayTrace.txt", "");

                if (!Directory.Exists(tracePathDir))
                    Directory.CreateDirectory(tracePathDir);
                FileStream f = new FileStream(tracePath, FileMode.Append);
                var listener = new TextWriterTraceListener(f);
                // The listener is attached only for this one write. Clearing afterwards removes
                // every listener in Trace.Listeners.
                Trace.Listeners.Add(listener);
                Trace.WriteLine(DateTime.Now.ToString() + ":" + DateTime.Now.Millisecond.ToString() + "  [" + Tracetype.ToString() + "]  " + TraceMessage);
                Trace.Flush();
                Trace.Listeners.Clear();
                f.Close();
                f = null;
            }
            catch
            {
            }
        }
    }
}
