using System;
using System.Management;

namespace Sync
{
    /// <summary>
    /// Process facts read through WMI.
    /// </summary>
    internal static class ProcessHelper
    {
        /// <summary>
        /// Gives the owner SID string of the process; false (and an empty SID) when it can't be read.
        /// </summary>
        internal static bool ExGetProcessInfoByPID(int processId, out string ownerSid)
        {
            ownerSid = string.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + processId))
                {
                    foreach (ManagementObject process in searcher.Get())
                    {
                        ManagementBaseObject result = process.InvokeMethod("GetOwnerSid", null, null);
                        ownerSid = result?["Sid"] as string ?? string.Empty;
                        return ownerSid.Length > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "ExGetProcessInfoByPID: " + ex.Message);
            }
            return false;
        }
    }
}
