namespace AdvanceBackup
{
    using System;
    using System.IO;

    /// <summary>What the advanced-backup screens ask before they run the VMware disk tools.</summary>
    public static class AdvanceBackupInterface
    {
        /// <summary>
        /// The VMware disk kit has to be fetched (by the service) when neither disk tool that uses
        /// it is in the program's bin folder.
        /// </summary>
        public static bool IsVddkDownloadRequired()
        {
            string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
            return !File.Exists(Path.Combine(bin, "VmwareStreamingClient.exe")) && !File.Exists(Path.Combine(bin, "vmdisk.exe"));
        }
    }
}
