/*
 * Registers a COM DLL with regsvr32 unless the registry already points a class at it, and reports
 * AlreadyRegistered, FreshlyRegistered or Failed. The registry check runs first. regsvr32 then
 * runs silently with no window, and this call blocks until it exits. Exit code 0 means success;
 * any other code, or an exception while starting, is logged and gives Failed.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace CloudDriveUtility.Services
{
    public class ComRegistrationService
    {
        public ComRegistrationStatus EnsureRegistered(string dllPath)
        {
            if (IsRegistered(dllPath))
            {
                Log.WriteErrorLog("COM DLL already registered [" + dllPath + "]");
                return ComRegistrationStatus.AlreadyRegistered;
            }

            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "regsvr32.exe",
                    Arguments = "/s \"" + dllPath + "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        Log.WriteErrorLog("COM DLL registered [" + dllPath + "]");
                        return ComRegistrationStatus.FreshlyRegistered;
                    }

                    Log.WriteErrorLog("COM DLL registration failed [" + dllPath + "] ExitCode=[" + process.ExitCode + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("COM DLL registration failed [" + dllPath + "][" + ex.ToString() + "]");
            }

            return ComRegistrationStatus.Failed;
        }

        // A DLL counts as registered when some CLSID's InprocServer32 points at it.
        private static bool IsRegistered(string dllPath)
        {
            using (var clsidRoot = Registry.ClassesRoot.OpenSubKey("CLSID"))
            {
                if (clsidRoot == null)
                {
                    return false;
                }

                // Every CLSID subkey is opened in turn, so the check costs one registry read per
                // registered class.
                foreach (var clsid in clsidRoot.GetSubKeyNames())
                {
                    using (var server = clsidRoot.OpenSubKey(clsid + "\\InprocServer32"))
                    {
                        // GetValue(null) reads the key's default value; a missing InprocServer32
                        // key or a non-string value is skipped.
                        var registeredPath = server?.GetValue(null) as string;
                        // Surrounding quotes are trimmed and case is ignored; otherwise the paths
                        // must match character for character.
                        if (registeredPath != null
                            && string.Equals(registeredPath.Trim('"'), dllPath, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
