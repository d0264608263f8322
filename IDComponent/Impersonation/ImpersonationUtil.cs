/*
 * Starts a command line in a named user's desktop session from a process running under another
 * account. On Windows it finds an explorer process owned by that user through
 * ProcessExtensions.WindowsIdentity, turns that process's token into a primary token with
 * NativeMethods, and calls CreateProcessAsUser on the interactive desktop. On other platforms
 * LaunchHere splits the command line and starts the program under the current account. Failures
 * are traced and returned as false rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IDComponent.Impersonation
{
    /// <summary>
    /// Starts a program in a user's session from the service. On Windows it takes the token of a
    /// process that the user runs (explorer) and creates the process with it; elsewhere the
    /// program is started under the service's own account.
    /// </summary>
    public static class ImpersonationUtil
    {
        /// <summary>
        /// Starts commandLine ("path\program.exe arguments") for userName. Returns false when the
        /// user has no session or the start fails.
        /// </summary>
        public static bool LaunchAsUser(string userName, string commandLine)
        {
            // A backslash separator is the Windows test; off Windows the userName is not used at
            // all.
            if (Path.DirectorySeparatorChar != '\\')
            {
                return LaunchHere(commandLine);
            }
            // The owner name is compared after its last backslash, so "DOMAIN\User" matches "user"
            // in any case; a process whose owner can't be read throws inside the filter and is
            // skipped.
            Process userProcess = Process.GetProcessesByName("explorer").FirstOrDefault(p =>
            {
                try
                {
                    string owner = ProcessExtensions.WindowsIdentity(p).Name;
                    return string.Equals(owner.Substring(owner.LastIndexOf('\\') + 1), userName, StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception)
                {
                    return false;
                }
            });
            if (userProcess == null)
            {
                return false;
            }
            // Both handles start at zero so the finally block closes only those that were actually
            // opened.
            IntPtr token = IntPtr.Zero;
            IntPtr primary = IntPtr.Zero;
            try
            {
                // DuplicateTokenEx with level 2 (SecurityImpersonation) and type 1 (TokenPrimary)
                // gives the primary token that CreateProcessAsUser needs; the || stops at the
                // first failing call, whose last error becomes the exception.
                if (!NativeMethods.OpenProcessToken(userProcess.Handle, NativeMethods.TOKEN_DUPLICATE | NativeMethods.TOKEN_QUERY, out token)
                    || !NativeMethods.DuplicateTokenEx(token, NativeMethods.MAXIMUM_ALLOWED, IntPtr.Zero, 2, 1, out primary))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                NativeMethods.STARTUPINFO startup = new NativeMethods.STARTUPINFO();
                startup.cb = Marshal.SizeOf(startup);
                // winsta0\default is the interactive window station and desktop, so the program's
                // windows show on the user's screen.
                startup.lpDesktop = @"winsta0\default";
                NativeMethods.PROCESS_INFORMATION info;
                // With a null application name the program is taken from the start of commandLine,
                // so a path with spaces must be quoted; a null environment and directory make the
                // child take the caller's.
                if (!NativeMethods.CreateProcessAsUser(primary, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null, ref startup, out info))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // The handles are closed without waiting; the started process keeps running.
                NativeMethods.CloseHandle(info.hThread);
                NativeMethods.CloseHandle(info.hProcess);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LaunchAsUser " + userName + ": " + ex.Message);
                return false;
            }
            finally
            {
                if (primary != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(primary);
                }
                if (token != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(token);
                }
            }
        }

        /// <summary>Splits after the ".exe" of the program path and starts it (through Mono where needed).</summary>
        private static bool LaunchHere(string commandLine)
        {
            // Splits at the first ".exe": "\"/opt/app/Tray.exe\" --start" gives program
            // "/opt/app/Tray.exe" and arguments "--start"; without ".exe" the whole line is the
            // program and there are no arguments.
            string line = (commandLine ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            int exeEnd = line.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            string program = exeEnd < 0 ? line.Trim() : line.Substring(0, exeEnd + 4).Trim('"', ' ');
            string arguments = exeEnd < 0 ? string.Empty : line.Substring(exeEnd + 4).Trim('"', ' ');
            if (!File.Exists(program))
            {
                return false;
            }
            // .exe programs run through mono with their path quoted; any other file is started
            // directly.
            ProcessStartInfo info = program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("mono", "\"" + program + "\" " + arguments)
                : new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            try
            {
                Process.Start(info);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LaunchAsUser: " + ex.Message);
                return false;
            }
        }
    }
}
