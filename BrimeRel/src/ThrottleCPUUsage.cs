using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BrimeRel
{
    /// <summary>
    /// Caps the CPU share of a process (the service itself when no name is given) through a job
    /// object with a hard CPU rate limit (Windows 8 and later). Where job objects are missing the
    /// cap is not applied and false is returned; the start of the service goes on.
    /// </summary>
    public static class ThrottleCPUUsage
    {
        private const int JobObjectCpuRateControlInformation = 15;
        private const uint JOB_OBJECT_CPU_RATE_CONTROL_ENABLE = 0x1;
        private const uint JOB_OBJECT_CPU_RATE_CONTROL_HARD_CAP = 0x4;

        [StructLayout(LayoutKind.Sequential)]
        private struct JOBOBJECT_CPU_RATE_CONTROL_INFORMATION
        {
            public uint ControlFlags;
            public uint CpuRate;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateJobObject(IntPtr lpJobAttributes, string lpName);

        [DllImport("kernel32.dll")]
        private static extern bool SetInformationJobObject(IntPtr hJob, int infoClass, ref JOBOBJECT_CPU_RATE_CONTROL_INFORMATION info, uint cbInfo);

        [DllImport("kernel32.dll")]
        private static extern bool AssignProcessToJobObject(IntPtr hJob, IntPtr hProcess);

        /// <summary>nPercent: 1-100 share of all CPUs; 100 or more leaves the processes uncapped.</summary>
        public static bool ThrottleProcessCPU(int nPercent, string sProcessName)
        {
            if (nPercent <= 0 || nPercent >= 100)
                return false;
            try
            {
                Process[] arrProcesses = string.IsNullOrEmpty(sProcessName) ? new[] { Process.GetCurrentProcess() } : Process.GetProcessesByName(sProcessName);
                if (arrProcesses.Length == 0)
                    return false;
                IntPtr hJob = CreateJobObject(IntPtr.Zero, null);
                JOBOBJECT_CPU_RATE_CONTROL_INFORMATION info = new JOBOBJECT_CPU_RATE_CONTROL_INFORMATION
                {
                    ControlFlags = JOB_OBJECT_CPU_RATE_CONTROL_ENABLE | JOB_OBJECT_CPU_RATE_CONTROL_HARD_CAP,
                    CpuRate = (uint)(nPercent * 100) // in 1/100 of a percent
                };
                if (hJob == IntPtr.Zero || !SetInformationJobObject(hJob, JobObjectCpuRateControlInformation, ref info, (uint)Marshal.SizeOf(info)))
                    return false;
                bool bAll = true;
                foreach (Process p in arrProcesses)
                    bAll &= AssignProcessToJobObject(hJob, p.Handle);
                return bAll;
            }
            catch (Exception ex)
            {
                IDComponent.Utility.IDLogger.WriteTrace("ThrottleProcessCPU(" + sProcessName + "): " + ex.Message);
                return false;
            }
        }
    }
}
