/*
 * Static helpers for the health-check tool. Write_Trace appends time-stamped lines to a trace file
 * beside the executable. ReadUserProfile reads one key from an INI file through the Win32
 * GetPrivateProfileString call. IsExeRunning looks for a running process by name, and
 * GetSyncExePath reads an install folder from the registry. None of them throws to its caller:
 * each catches every exception and returns false, an empty string or nothing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TaskScheduler
{
    public class HealthCheckUtil
    {
        public static object lockObj = new object();
        const int MAX_PATH_LEN = 2048;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName,
        string lpKeyName, string lpDefault, StringBuilder lpReturnedString,
        uint nSize, string lpFileName);

        /// <summary>
        /// Appends a line such as "[03/07/2024 9:05:01] - text" to Restart_Trace.txt as Unicode.
        /// The lock keeps writers in this process from interleaving lines, and any I/O error is
        /// silently dropped.
        /// </summary>
        public static void Write_Trace(string message)
        {
            StreamWriter sw = null;
            try
            {
                lock (lockObj)
                {
                    using (sw = new StreamWriter(new FileStream(Application.StartupPath + @"\Restart_Trace.txt", FileMode.Append, FileAccess.Write, FileShare.Write), System.Text.Encoding.Unicode))
                    {

                        sw.WriteLine(string.Format("[{0}] - {1}", DateTime.Now.ToString("MM/dd/yyyy H:mm:ss").ToString(), message));
                        sw.Close();
                        sw.Dispose();
                        sw = null;
                    }
                }

            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true whenever the file exists, even if the key is absent; in that case the empty
        /// default is copied into outData. The buffer is 20480 characters for ExchTreeInfo.ini and
        /// MAX_PATH_LEN (2048) for other files, so longer values are cut to fit.
        /// </summary>
        public static bool ReadUserProfile(string sFolderPath, string sFileName, string section, string sKey, ref string outData)
        {
            StringBuilder valueBuffer;

            if (sFileName == "ExchTreeInfo.ini")
            {
                valueBuffer = new StringBuilder(20480);
            }
            else
            {
                valueBuffer = new StringBuilder(MAX_PATH_LEN);
            }


            try
            {
                // Adds a trailing backslash, so that "C:\Data" and "x.ini" join as
                // "C:\Data\x.ini".
                if (!sFolderPath.EndsWith(@"\"))
                    sFolderPath += @"\";

                // Upper-cases the key with the invariant culture, so the result does not depend on
                // the machine's locale.
                sKey = sKey.ToUpper(CultureInfo.InvariantCulture);
                if (File.Exists(sFolderPath + sFileName))
                {
                    uint sSize = 0;
                    sSize = GetPrivateProfileString(section, sKey, "", valueBuffer, (uint)valueBuffer.Capacity, sFolderPath + sFileName);
                    outData = valueBuffer.ToString();
                    outData.Substring(0, (int)sSize);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        //Functionality to check whether a process is running or not.
        public static bool IsExeRunning(string strExeName)
        {
            try
            {
                if (string.IsNullOrEmpty(strExeName))
                {
                    return false;
                }
                Process[] process = Process.GetProcesses();
                foreach (Process p in process)
                {
                    // Names of four characters or fewer keep any ".exe" suffix, so that a bare
                    // ".exe" is not reduced to an empty string.
                    if (strExeName.Length > 4)
                    {
                        //The supplied exe name may have a .exe at the end
                        //this strips it to match the process name
                        if (strExeName.EndsWith(".exe"))
                        {
                            strExeName = strExeName.Replace(".exe", "");
                        }
                    }
                    // This is a case-sensitive substring test, not an exact match. For example,
                    // "svc.exe" becomes "svc", which also matches a process named "svchost".
                    if (p.ProcessName.Contains(strExeName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        //Retrieves the install path stored in the registry.
        internal static string GetSyncExePath()
        {
            string filePath = string.Empty;
            try
            {
                // Returns an empty string if the key or its "Path" value is missing, or if reading
                // the registry fails.
                RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\IDRIVEW");
                if (localKey != null)
                {
                    filePath = localKey.GetValue("Path").ToString();
                    localKey.Close();
                }
            }
            catch (Exception ex)
            {

            }
            return filePath;
        }
    }
}
