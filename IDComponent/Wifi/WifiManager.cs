/*
 * Finds the connected wireless network and works with network storage on it by running system
 * tools. The private Run helper starts a process, collects its stdout and stderr as one text, and
 * reports the exit code. The public methods turn that text and exit code into ConnectionStatus
 * values by looking for keywords. Apart from the eager singleton, there is no shared state. The
 * device methods each reduce devicePath to its host name on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using IDComponent.Utility;
using NetworkResourceEnumerator;

namespace IDComponent.Wifi
{
    /// <summary>Wi-Fi storage devices (NAS on the wireless network): which network, its shares, mounting a share.</summary>
    public class WifiManager
    {
        /// <summary>
        /// Created eagerly when the type initializes; the private constructor leaves Instance as
        /// the only way in.
        /// </summary>
        private static readonly WifiManager instance = new WifiManager();

        public static WifiManager Instance { get { return instance; } }

        private WifiManager() { }

        /// <summary>
        /// On a start failure the exception message is returned as the output and exitCode stays
        /// -1, so callers' keyword checks run on that message.
        /// </summary>
        private static string Run(string file, string arguments, out int exitCode)
        {
            exitCode = -1;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
                using (Process p = Process.Start(info))
                {
                    string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    // A process still running after 30 seconds reports exit code -1.
                    p.WaitForExit(30000);
                    exitCode = p.HasExited ? p.ExitCode : -1;
                    return output;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>SSID and gateway of the connected wireless network; empty SSID when there is none.</summary>
        public WifiDetails GetConnectedWifiDetails()
        {
            WifiDetails details = new WifiDetails();
            // Only the first wireless interface that is up is used; with none, both fields stay
            // empty.
            NetworkInterface wifi = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            if (wifi == null)
                return details;
            // The first IPv4 gateway is taken, or empty when the interface has none.
            GatewayIPAddressInformation gateway = wifi.GetIPProperties().GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
            details.GatewayIP = gateway != null ? gateway.Address.ToString() : string.Empty;
            int exitCode;
            // A backslash separator selects the Windows netsh path; elsewhere iwgetid -r prints
            // just the SSID.
            if (Path.DirectorySeparatorChar == '\\')
            {
                string output = Run("netsh", "wlan show interfaces", out exitCode);
                // "BSSID" lines do not start with "SSID", so they are skipped; "SSID : HomeNet"
                // yields "HomeNet", and splitting at the first colon keeps colons inside the name.
                string line = output.Split('\n').FirstOrDefault(l => l.Trim().StartsWith("SSID", StringComparison.OrdinalIgnoreCase));
                details.SSID = line != null && line.Contains(":") ? line.Substring(line.IndexOf(':') + 1).Trim() : string.Empty;
            }
            else
                details.SSID = Run("iwgetid", "-r", out exitCode).Trim();
            return details;
        }

        /// <summary>Whether the device answers on the network.</summary>
        public ConnectionStatus ConnectToWifiDevice(string devicePath)
        {
            // "\\nas01\share" and "nas01/share" both give "nas01"; null gives an empty host.
            string host = (devicePath ?? string.Empty).TrimStart('\\').Split('\\', '/')[0];
            try
            {
                using (Ping ping = new Ping())
                    return ping.Send(host, 3000).Status == IPStatus.Success ? ConnectionStatus.Success : ConnectionStatus.FailedToAccess;
            }
            catch
            {
                return ConnectionStatus.Failure;
            }
        }

        /// <summary>Signs in to the device and lists its shares (as \\device\share).</summary>
        public ConnectionStatus AuthenicateWifiDevice(string devicePath, string userName, string password, out List<string> shares)
        {
            shares = new List<string>();
            string host = @"\\" + (devicePath ?? string.Empty).TrimStart('\\').Split('\\', '/')[0];
            int exitCode;
            // Without a user name, no IPC$ sign-in is made and net view runs with the current
            // credentials.
            if (!string.IsNullOrEmpty(userName))
            {
                string login = Run("net", "use \"" + host + "\\IPC$\" \"" + password + "\" /user:\"" + userName + "\"", out exitCode);
                if (exitCode != 0)
                    return login.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0 ? ConnectionStatus.InvalidUserNameOrPassword : ConnectionStatus.AuthenticationFailed;
            }
            string view = Run("net", "view \"" + host + "\"", out exitCode);
            if (exitCode != 0)
                return view.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0 ? ConnectionStatus.AuthenticationFailed : ConnectionStatus.FailedToAccess;
            foreach (string line in view.Split('\n'))
            {
                // Splitting on double spaces keeps single-spaced share names whole: "Public
                // Disk" gives "\\nas01\Public", and header lines or non-Disk types are skipped.
                string[] cols = line.Trim().Split(new[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length >= 2 && cols[1].Trim().Equals("Disk", StringComparison.OrdinalIgnoreCase))
                    shares.Add(host + "\\" + cols[0].Trim());
            }
            return ConnectionStatus.Success;
        }

        /// <summary>Maps the share to the drive letter with the credentials.</summary>
        public ConnectionStatus MountWifiDevice(string driveLetter, string share, string userName, string password)
        {
            Util util = new Util(Util.GetLocalPath(), string.Empty);
            List<string> output = new List<string>();
            string connected = string.Empty;
            // A true result means the share is mapped to driveLetter.
            if (util.CheckNetUseCommand(share, userName, password, ref output, ref connected, driveLetter, false))
                return ConnectionStatus.Success;
            string error = util.GetErrorByPriority(output);
            // "already" is checked before "password", so an error naming both reports
            // AlreadyConnected.
            if (error.IndexOf("already", StringComparison.OrdinalIgnoreCase) >= 0) return ConnectionStatus.AlreadyConnected;
            if (error.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0) return ConnectionStatus.InvalidUserNameOrPassword;
            return ConnectionStatus.Failure;
        }
    }
}
