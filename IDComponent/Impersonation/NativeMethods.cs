/*
 * Declares the Win32 token and process-creation calls, with their access constants and structures,
 * that ImpersonationUtil and ProcessExtensions use to read a process's owner and start a program
 * under a user's token.
 */
using System;
using System.Runtime.InteropServices;

namespace IDComponent.Impersonation
{
    /// <summary>Windows calls for starting a process with another user's token.</summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// TOKEN_QUERY and TOKEN_DUPLICATE are the rights OpenProcessToken asks for so the token
        /// can be read and duplicated; MAXIMUM_ALLOWED asks for every right the caller may hold.
        /// </summary>
        public const uint TOKEN_DUPLICATE = 0x0002;
        public const uint TOKEN_QUERY = 0x0008;
        public const uint MAXIMUM_ALLOWED = 0x02000000;

        /// <summary>
        /// Field order and sizes follow the Win32 STARTUPINFOW layout; cb must be set to the
        /// struct's size before use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        /// <summary>
        /// Filled by CreateProcessAsUser; the caller owns both handles and must close them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a false return happened.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        /// <summary>
        /// CharSet.Unicode picks the wide entry point and marshals the strings as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
