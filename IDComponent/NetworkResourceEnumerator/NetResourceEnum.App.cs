/*
 * Removes a network connection by running "net use <target> /delete /y" with no window and reports
 * success when the command exits with code 0. Both public methods first strip trailing
 * backslashes, so "Z:\" becomes "Z:".
 */
using System;
using System.Diagnostics;

namespace NetworkResourceEnumerator
{
    /// <summary>Drops network connections (a mapped drive letter, or a connection to a share) with "net use ... /delete".</summary>
    public partial class NetResourceEnum
    {
        public bool DisconnectMappedDrive(string driveLetter)
        {
            return NetUseDelete(driveLetter.TrimEnd('\\'));
        }

        public bool CloseSharedPathConnection(string sharePath)
        {
            return NetUseDelete(sharePath.TrimEnd('\\'));
        }

        private static bool NetUseDelete(string target)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("net", "use \"" + target + "\" /delete /y") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
                using (Process p = Process.Start(info))
                {
                    // Standard output is read to the end before waiting, so a full output buffer
                    // cannot stall the child process.
                    p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                // A failure to start net, for example when it cannot be found, is reported as
                // false like a failed deletion.
                return false;
            }
        }
    }
}
