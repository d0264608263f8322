using System;
using System.IO;
using System.Threading.Tasks;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Window_Services;

namespace IDUserControlLib.ViewModels.Utility
{
    /// <summary>
    /// Checks that mapped drives and UNC shares can be reached, asking for credentials when not.
    /// </summary>
    public static class CheckMapDrive
    {
        /// <summary>True when the mapped drive (e.g. "Z:") answers.</summary>
        public static bool IsNetworkDriveConnected(string drive)
        {
            try
            {
                return Directory.Exists(drive.TrimEnd('\\') + "\\");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the share behind the drive opens without credentials.</summary>
        public static async Task<bool> IsOpenNetworkMapDrive(string driveLetter, Util objUtil, string uncPath)
        {
            string path = string.IsNullOrEmpty(uncPath) ? driveLetter.Substring(0, 1) + ":\\" : uncPath;
            bool open = await Task.Run(() => Directory.Exists(path));
            objUtil.Write_Trace("CheckMapDrive.IsOpenNetworkMapDrive " + path + ": " + open);
            return open;
        }

        /// <summary>Saves the drive's map details for an open share (no credentials).</summary>
        public static void SaveOpenNetworkMapDriveDetails(string driveLetter, string uncPath, Util objUtil, bool fromUI)
        {
            objUtil.SaveMapDriveDetails(new MapDetails
            {
                Autenticate = 0,
                LocalPath = string.IsNullOrEmpty(driveLetter) ? string.Empty : driveLetter.Substring(0, 1) + ":",
                RemotePath = uncPath,
                UserName = string.Empty,
                Password = string.Empty
            });
            string trace = "CheckMapDrive: saved open network drive " + driveLetter + " " + uncPath;
            if (fromUI)
                objUtil.Write_UITrace(trace);
            else
                objUtil.Write_Trace(trace);
        }

        /// <summary>True when the UNC share can be reached, asking for its credentials first if needed.</summary>
        public static bool CheckForUNCPath(string uncPath, Util objUtil)
        {
            if (Directory.Exists(uncPath))
                return true;
            objUtil.Write_Trace("CheckMapDrive.CheckForUNCPath: asking credentials for " + uncPath);
            return WindowService.ShowMapDriveAuthenticationWindow(string.Empty, uncPath, WindowService.WindowType.MAPPEDDRIVECONTEXTMENU);
        }

        /// <summary>True when the mapped drive can be reached, asking for its share's credentials first if needed.</summary>
        public static async Task<bool> CheckForNetworkDrive(string drive, Util objUtil)
        {
            if (await Task.Run(() => IsNetworkDriveConnected(drive)))
                return true;
            string uncPath = objUtil.LetterToUNCPath(drive.Substring(0, 1));
            if (string.IsNullOrEmpty(uncPath))
            {
                objUtil.Write_Trace("CheckMapDrive.CheckForNetworkDrive: no share behind " + drive);
                return false;
            }
            return WindowService.ShowMapDriveAuthenticationWindow(drive, uncPath, WindowService.WindowType.Default);
        }
    }
}
