/*
 * Appends timestamped lines to the log file named by AppSettings, creating its folder if needed.
 * The path is read on the first call and cached. The lock keeps concurrent writers in this process
 * from interleaving, and every failure is swallowed.
 */
using System;
using System.IO;
using CloudDriveUtility.Configuration;

namespace CloudDriveUtility.Services
{
    public static class Log
    {
        private static readonly object SyncRoot = new object();
        private static string _logFilePath;

        public static void WriteErrorLog(string message)
        {
            try
            {
                lock (SyncRoot)
                {
                    var LogFilePath = _logFilePath ?? (_logFilePath = new AppSettings().LogFilePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // logging must never stop the installer
            }
        }
    }
}
