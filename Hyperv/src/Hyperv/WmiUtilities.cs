/*
 * Gives the backup code its entry points into the Hyper-V WMI namespace. These are the machine
 * object for an id, the snapshot and reference-point service objects through
 * vmbackup.GetServiceObject, and a success check on a method's output. ValidateOutput blocks the
 * calling thread while a started job runs, checking it every half second, and traces failures
 * through vmbackup.writetrace.
 */
using System.Management;
using System.Threading;

namespace Hyperv
{
    /// <summary>
    /// Lookups and job waits on the Hyper-V WMI namespace (root\virtualization\v2).
    /// </summary>
    public static class WmiUtilities
    {
        const uint JobStarted = 4096;
        const ushort JobStateNew = 2, JobStateStarting = 3, JobStateRunning = 4, JobStateCompleted = 7;

        public static ManagementObject GetVirtualMachine(string vmid, ManagementScope scope)
        {
            // Single quotes are removed from the id before it goes into the query; the first
            // matching Msvm_ComputerSystem is returned, or null when none matches.
            string query = "SELECT * FROM Msvm_ComputerSystem WHERE Name = '" + vmid.Replace("'", "") + "'";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            {
                foreach (ManagementObject vm in searcher.Get())
                {
                    return vm;
                }
            }
            return null;
        }

        public static ManagementObject GetVirtualMachineSnapshotService(ManagementScope scope)
        {
            return vmbackup.GetServiceObject(scope, "Msvm_VirtualSystemSnapshotService");
        }

        public static ManagementObject GetVirtualSystemReferencePointService(ManagementScope scope)
        {
            return vmbackup.GetServiceObject(scope, "Msvm_VirtualSystemReferencePointService");
        }

        /// <summary>
        /// True when the method succeeded: ReturnValue 0, or 4096 with its job run to completion.
        /// </summary>
        public static bool ValidateOutput(ManagementBaseObject outputParameters, ManagementScope scope)
        {
            uint returnValue = (uint)outputParameters["ReturnValue"];
            if (returnValue == 0)
            {
                return true;
            }
            if (returnValue != JobStarted)
            {
                vmbackup.writetrace("WMI method failed with return value " + returnValue);
                return false;
            }
            // The Job output is the path of the job object, which is bound in the same scope and
            // read with Get before the loop.
            using (ManagementObject job = new ManagementObject(scope, new ManagementPath((string)outputParameters["Job"]), null))
            {
                job.Get();
                // There is no timeout; the loop only ends when the job leaves the new, starting
                // and running states.
                while ((ushort)job["JobState"] == JobStateNew || (ushort)job["JobState"] == JobStateStarting || (ushort)job["JobState"] == JobStateRunning)
                {
                    Thread.Sleep(500);
                    job.Get();
                }
                if ((ushort)job["JobState"] != JobStateCompleted)
                {
                    vmbackup.writetrace("WMI job failed: " + job["ErrorDescription"]);
                    return false;
                }
            }
            return true;
        }
    }
}
