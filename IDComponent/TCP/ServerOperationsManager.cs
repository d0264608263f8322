using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IDComponent.TCP
{
    /// <summary>
    /// The service's book of running jobs (backup, restore, disk image) per user, and the machine
    /// names of the profiles.
    /// </summary>
    public class ServerOperationsManager
    {
        private static readonly ServerOperationsManager instance = new ServerOperationsManager();
        private readonly List<RunningOperation> running = new List<RunningOperation>();
        private readonly Dictionary<string, string> mpcNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ServerOperationsManager Instance
        {
            get { return instance; }
        }

        private class RunningOperation
        {
            public string UserName;
            public string ProfileName;
            public string Operation;
        }

        /// <summary>Records that a job of a user started. Operation is "backup" or "restore".</summary>
        public void OperationStarted(string userName, string profileName, string operation)
        {
            lock (running)
            {
                running.Add(new RunningOperation { UserName = userName ?? string.Empty, ProfileName = profileName, Operation = operation });
            }
        }

        public void OperationEnded(string userName, string operation)
        {
            lock (running)
            {
                RunningOperation op = running.FirstOrDefault(o => string.Equals(o.UserName, userName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(o.Operation, operation, StringComparison.OrdinalIgnoreCase));
                if (op != null)
                {
                    running.Remove(op);
                }
            }
        }

        /// <summary>True when a job of that kind runs for the user or for the profile's app user.</summary>
        public bool IsBackupRunning(string userName, string appUser, string operation)
        {
            lock (running)
            {
                return running.Any(o => string.Equals(o.Operation, operation, StringComparison.OrdinalIgnoreCase)
                    && (string.Equals(o.UserName, userName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(o.UserName, appUser, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public bool IsBackupRestoreRunning()
        {
            lock (running)
            {
                return running.Count > 0;
            }
        }

        /// <summary>
        /// Ends every running job with the given status code (for example 501 when the machine
        /// shuts down): each client hears a failed result carrying the code.
        /// </summary>
        public void ChangeBackupStatus(int status)
        {
            List<RunningOperation> ended;
            lock (running)
            {
                ended = new List<RunningOperation>(running);
                running.Clear();
            }
            foreach (RunningOperation op in ended)
            {
                TCPServer.WriteLog("Operation " + op.Operation + " of " + op.UserName + " ended with status " + status + Environment.NewLine);
                TCPIP.Instance.SendMessage(new BackupRestoreResult(true, status.ToString(), string.Empty, op.Operation, false, false, op.UserName, false) { ProfileName = op.ProfileName });
            }
        }

        /// <summary>Keeps the machine name that a profile uses with the web service.</summary>
        public void UpdateMPCName(string profileName, string mpcName)
        {
            lock (mpcNames)
            {
                mpcNames[profileName ?? string.Empty] = mpcName;
            }
            TCPServer.WriteLog("Machine name of " + profileName + " is now " + mpcName + Environment.NewLine);
        }

        /// <summary>
        /// Runs a disk-image backup. fileData has six lines: the "DiskBackup" tag, the quoted exe
        /// path, the command line, the source drive, the image path and the engine value. Returns
        /// true when the exe ends with code 0.
        /// </summary>
        public bool StartDiskImageBackup(string fileData, string userName, string profileName)
        {
            string[] lines = (fileData ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length < 3)
            {
                TCPServer.WriteLog("Disk image backup data incomplete" + Environment.NewLine);
                return false;
            }
            OperationStarted(userName, profileName, "backup");
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(Utility.Util.FixPath(lines[1].Trim().Trim('"')), lines[2])
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                TCPServer.WriteLog("Disk image backup failed: " + ex.Message + Environment.NewLine);
                return false;
            }
            finally
            {
                OperationEnded(userName, "backup");
            }
        }
    }
}
