/*
 * Returns the 32-bit Program Files folder. A 64-bit process, or a 32-bit process under WOW64,
 * reads ProgramFiles(x86); otherwise ProgramFiles is used.
 */
using System;

namespace CloudDriveUtility.Services
{
    public class ProgramFilesPathResolver
    {
        public string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
    }
}
