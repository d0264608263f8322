/*
 * Finds the account that runs a process. On Windows it opens the process token for query and wraps
 * it in a WindowsIdentity, closing its own token handle afterwards. Elsewhere it reads the
 * process's real uid from /proc, maps it to a name through /etc/passwd and builds the identity
 * from that name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IDComponent.Impersonation
{
    /// <summary>Owner of a running process.</summary>
    public static class ProcessExtensions
    {
        /// <summary>The account that runs the process (Name is "DOMAIN\user" on Windows).</summary>
        public static System.Security.Principal.WindowsIdentity WindowsIdentity(Process process)
        {
            if (Path.DirectorySeparatorChar != '\\')
            {
                return new System.Security.Principal.WindowsIdentity(UnixOwner(process.Id));
            }
            IntPtr token;
            if (!NativeMethods.OpenProcessToken(process.Handle, NativeMethods.TOKEN_QUERY | NativeMethods.TOKEN_DUPLICATE, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // The WindowsIdentity constructor duplicates the token, so closing this handle in
            // finally leaves the identity usable.
            try
            {
                return new System.Security.Principal.WindowsIdentity(token);
            }
            finally
            {
                NativeMethods.CloseHandle(token);
            }
        }

        /// <summary>The user name of a process's real uid, from /proc and /etc/passwd.</summary>
        private static string UnixOwner(int pid)
        {
            // The status line reads "Uid:\treal\teffective\tsaved\tfs", so index 1 is the real
            // uid, e.g. "Uid:\t1000\t1000\t1000\t1000" gives "1000"; First throws when no line
            // matches.
            string uidLine = File.ReadAllLines("/proc/" + pid + "/status").First(l => l.StartsWith("Uid:"));
            string uid = uidLine.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            // The passwd fields are name:password:uid:..., so field 2 is matched against the uid
            // and field 0 of the first matching line is returned.
            string entry = File.ReadAllLines("/etc/passwd").First(l => l.Split(':').Length > 2 && l.Split(':')[2] == uid);
            return entry.Split(':')[0];
        }
    }
}
