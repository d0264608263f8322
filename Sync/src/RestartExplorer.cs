/*
 * Stops processes named explorer and idevsutil that belong to the signed-in Windows user and
 * leaves other users' copies alone. Ownership is decided by comparing a SID string for each
 * process with the current identity's SID. Explorer is killed directly. Each idevsutil is killed
 * together with its descendants, which are found by asking WMI for every process's parent ID.
 */
namespace Sync
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;
    using System.Security.Principal;
    using System.Threading;

    public class RestartExplorer
    {
        /// <summary>
        /// Returns true once any matching explorer process has been killed. An exception ends the
        /// loop early, but the flag keeps whatever value it had reached.
        /// </summary>
        private bool ExplorerExeKill()
        {
            bool flag = false;
            try
            {
                if (Process.GetProcessesByName("explorer").Length != 0)
                {
                    foreach (Process process in Process.GetProcessesByName("explorer"))
                    {
                        if (this.IsCurrentUserProcess(process.Id))
                        {
                            process.Kill();
                            process.Close();
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// True means at least one idevsutil process owned by the current user had its tree killed
        /// before any exception ended the loop.
        /// </summary>
        public bool EvsUtilExeKill()
        {
            bool flag = false;
            try
            {
                if (Process.GetProcessesByName("idevsutil").Length != 0)
                {
                    foreach (Process process in Process.GetProcessesByName("idevsutil"))
                    {
                        if (this.IsCurrentUserProcess(process.Id))
                        {
                            this.KillProcessTree(process);
                            process.Close();
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return flag;
        }

        private void KillProcessTree(Process root)
        {
            if (root != null)
            {
                List<Process> output = new List<Process>();
                // The list is filled descendants first, so the loop below kills children before
                // the root.
                this.GetProcessAndChildren(Process.GetProcesses(), root, output, 1);
                foreach (Process process in output)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private int GetParentProcessId(Process p)
        {
            int result = 0;
            try
            {
                // Win32_Process is keyed by handle, which holds the process ID as a string.
                ManagementObject obj2 = new ManagementObject("win32_process.handle='" + p.Id + "'");
                obj2.Get();
                result = Convert.ToInt32(obj2["ParentProcessId"]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // A failed query yields zero, so that process is matched as a child only if the
                // searched parent's ID is also zero.
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Each process whose parent ID equals parent.Id is recursed into before parent itself is
        /// appended, giving a post-order list. Every level queries WMI once per process in the
        /// snapshot, so the cost grows with snapshot size times tree size.
        /// </summary>
        private void GetProcessAndChildren(Process[] plist, Process parent, List<Process> output, int indent)
        {
            foreach (Process process in plist)
            {
                if (this.GetParentProcessId(process) == parent.Id)
                {
                    this.GetProcessAndChildren(plist, process, output, indent + 1);
                }
            }
            output.Add(parent);
        }

        private bool IsCurrentUserProcess(int ProcessID)
        {
            string result = string.Empty;
            ProcessHelper.ExGetProcessInfoByPID(ProcessID, out result);
            // Any mismatch, including an empty string from the helper, counts as another user's
            // process.
            if (result == WindowsIdentity.GetCurrent().User.Value)
            {
                return true;
            }
            return false;
        }

        private void StartExplorerExe()
        {
            try
            {
                Process.Start("explorer.exe");
            }
            catch (Exception)
            {
            }
        }

        public void RestartExplorerExe()
        {
            this.ExplorerExeKill();
            // Waits 1000 ms after the kill before returning.
            Thread.Sleep(0x3e8);
        }

    }
}
