/*
 * Appends timestamped lines to one shared trace file and empties the file once it grows past a
 * size limit. The static constructor picks the log folder once per process. Write_Trace serializes
 * callers on one lock, opens the file in append mode on every call and swallows every failure, so
 * a trace call never throws to its caller.
 */
using System;
using System.Linq;
using System.Text;
using IDComponent.Utility;
using System.IO;
using System.Windows.Forms;
using IDComponent.AppResource;

namespace RemoteManagement.RemoteManageUtil
{
    public class RemoteLog
    {
        /// <summary>
        /// Shared by every Write_Trace call, so only one thread in this process writes the trace
        /// file at a time.
        /// </summary>
        private static object lockObj;
        static RemoteLog()
        {
            lockObj = new object();
            // Major versions above 5 use the machine-wide application data folder plus a
            // resource-defined subfolder, and older systems use an IBCOMMON folder beside the
            // executable. Both paths end in a backslash, so the file name is appended directly.
            if (System.Environment.OSVersion.Version.Major > 5)
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    "\\" +
                    ResourceDictionary.Resources.GetResource(
                        "ELMERAIDRIVE") + "\\IBCOMMON\\";
            }
            else
            {
                path = Application.StartupPath + "\\IBCOMMON\\";
            }
        }

        /// <summary>
        /// This initializer is declared after the static constructor but still runs before the
        /// constructor body, so the path chosen there is the value that remains.
        /// </summary>
        private static string path = string.Empty;
        public static void Write_Trace(string message)
        {
            System.IO.StreamWriter streamTranaLog = null;
            try
            {
                lock (lockObj)
                {
                    using (streamTranaLog = new System.IO.StreamWriter(
                   new System.IO.FileStream(path + "Remote_Trace.txt",
                   System.IO.FileMode.Append, System.IO.FileAccess.Write, FileShare.Write), Encoding.Unicode))
                    {
                        // At 10485760 bytes (10 × 1024 × 1024) or more, a separate Truncate open
                        // empties the file and it is reopened for append, so the new line starts a
                        // fresh log. A failure while emptying is ignored and the write still goes
                        // ahead.
                        if (streamTranaLog.BaseStream.Length >= 10485760)
                        {
                            try
                            {
                                streamTranaLog.Dispose();
                                streamTranaLog.Close();
                                using (System.IO.FileStream stream =
                              File.Open(path + "Remote_Trace.txt", System.IO.FileMode.Truncate, FileAccess.ReadWrite))
                                {
                                    lock (stream)
                                    {
                                        stream.SetLength(0);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            streamTranaLog =
                                new System.IO.StreamWriter(
                                    new System.IO.FileStream(path + "Remote_Trace.txt", System.IO.FileMode.Append,
                                                             System.IO.FileAccess.Write, FileShare.Write), Encoding.Unicode);
                        }
                        // Local time with a 24-hour hour that has no leading zero, such as 9:05:12
                        // rather than 09:05:12.
                        streamTranaLog.WriteLine(string.Format("[{0}] - {1}",
                                                               System.DateTime.Now.ToString("MM/dd/yyyy H:mm:ss").ToString(),
                                                               message));
                        streamTranaLog.Close();
                        streamTranaLog.Dispose();
                        streamTranaLog = null;
                    }
                }
                return;
            }
            catch (Exception)
            {
                // Any I/O or permission error is dropped here, so a failed trace write is silent.
                return;
            }
            finally
            {
                // Reached with a live writer only when an exception interrupted the normal path,
                // which has already closed the writer and cleared it.
                if (streamTranaLog != null)
                {
                    streamTranaLog.Close();
                    streamTranaLog.Dispose();
                }
            }
        }
    }
}
