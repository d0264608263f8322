/*
 * A credentials dialog for network paths, plus network look-ups for the browse dialogs. Connect
 * checks that the typed path looks like \\server\share and hands it to the base form's TryConnect.
 * On success it records the server, the entered and connected paths, and the credentials in static
 * fields, and registers the server once. The other methods list computers from net view output,
 * test reachability with a ping, and list disk shares through NetShareEnum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace BriveDor.IBwin.CommonCode
{
    /// <summary>
    /// Dialog that connects a network path (\\server\share) with credentials, and the network
    /// look-ups of the browse dialogs: computers, shares, reachability. Servers connected in this
    /// process are kept with their credentials.
    /// </summary>
    public class NetworkPathForBrowser : NetworkCredentialsForm
    {
        /// <summary>
        /// One record per server that connected successfully. Connect always sets drive to
        /// "Network".
        /// </summary>
        public struct validatedServersStruct
        {
            public string UNC;
            public string userName;
            public string password;
            public string drive;

            public validatedServersStruct(string path, string user, string pwd, string drv)
            {
                UNC = path;
                userName = user;
                password = pwd;
                drive = drv;
            }
        }

        /// <summary>
        /// validatedServers holds names of the form \\server and is checked to keep vs free of
        /// duplicates; the two lists are only added to together. These statics live for the whole
        /// process and are shared by every dialog.
        /// </summary>
        public static List<string> validatedServers = new List<string>();
        public static List<validatedServersStruct> vs = new List<validatedServersStruct>();
        public static string strUsername = string.Empty;
        public static string strPassword = string.Empty;
        public static string serverName = string.Empty;
        public static string sUserEnteredUNC = string.Empty;
        public static string strNewUNC = string.Empty;

        private readonly TextBox txtPath;

        /// <summary>
        /// Builds the path box first so the base form can place it while this class keeps a
        /// reference to it.
        /// </summary>
        public NetworkPathForBrowser() : this(new TextBox { Name = "txtPath", Location = new Point(110, 15), Width = 250 })
        {
        }

        private NetworkPathForBrowser(TextBox path)
            : base("Network location", "Connect", 110, 250, new Label { Text = "Network path", Location = new Point(10, 18), AutoSize = true }, path)
        {
            txtPath = path;
        }

        protected override void Connect()
        {
            // Trailing backslashes are dropped, so \\srv\share\ and \\srv\share are treated alike.
            // Anything not starting with \\, or shorter than three characters, is rejected before
            // any connection attempt.
            string path = txtPath.Text.Trim().TrimEnd('\\');
            if (!path.StartsWith(@"\\") || path.Length < 3)
            {
                lblError.Text = "Enter a path of the form \\\\server\\share.";
                return;
            }
            if (!TryConnect(path, out string newPath))
                return;
            string server = path.Substring(2);
            // Example: \\srv\share\docs becomes srv\share\docs after Substring(2), then is cut at
            // the first backslash to give \\srv. A bare \\srv stays \\srv.
            serverName = @"\\" + (server.Contains(@"\") ? server.Substring(0, server.IndexOf('\\')) : server);
            sUserEnteredUNC = path;
            strNewUNC = newPath;
            strUsername = txtUser.Text.Trim();
            strPassword = txtPassword.Text;
            // Only the first successful connect to a server stores its credentials in vs. Later
            // ones update the static strings but not the list.
            if (!validatedServers.Contains(serverName))
            {
                validatedServers.Add(serverName);
                vs.Add(new validatedServersStruct(serverName, strUsername, strPassword, "Network"));
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Names of the computers the network browser lists ("net view"), without the leading \\.
        /// </summary>
        public List<string> get_allNetworkdrivers()
        {
            var computers = new List<string>();
            try
            {
                // Runs net view with no window and with standard output redirected. Reading to the
                // end before WaitForExit keeps the child from blocking on a full output pipe.
                using (Process net = Process.Start(new ProcessStartInfo("net", "view") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true }))
                {
                    foreach (string line in net.StandardOutput.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        if (line.StartsWith(@"\\"))
                            computers.Add(line.Substring(2).Split(' ', '\t')[0]);
                    net.WaitForExit();
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // no network browser on this system: no computers to list
            }
            return computers;
        }

        /// <summary>
        /// True when the host answers a ping within two seconds.
        /// </summary>
        public bool PingDrive(string host)
        {
            try
            {
                // Leading backslashes are stripped so \\host pings host, with a 2000 ms timeout.
                // Any reply status other than Success, or a PingException, gives false.
                using (var ping = new Ping())
                    return ping.Send(host.TrimStart('\\'), 2000).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors the Win32 SHARE_INFO_1 layout in Unicode. The field order and types must stay as
        /// they are for PtrToStructure to read the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(StringBuilder serverName, int level, ref IntPtr bufPtr, uint prefmaxlen, ref int entriesread, ref int totalentries, ref int resumeHandle);

        [DllImport("Netapi32.dll", SetLastError = true)]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Disk shares of a server, as \\server\share paths.
        /// </summary>
        public List<string> EnumNetShares(string server)
        {
            var shares = new List<string>();
            try
            {
                int read = 0, total = 0, resume = 0;
                IntPtr buffer = IntPtr.Zero;
                // Level 1 with MAX_PREFERRED_LENGTH (0xFFFFFFFF) asks for all entries in one
                // buffer. A return of 0 means success, and only then is the buffer read.
                if (NetShareEnum(new StringBuilder(server), 1, ref buffer, 0xFFFFFFFF, ref read, ref total, ref resume) == 0)
                {
                    IntPtr current = buffer;
                    for (int i = 0; i < read; i++)
                    {
                        var share = (SHARE_INFO_1)Marshal.PtrToStructure(current, typeof(SHARE_INFO_1));
                        // Type 0 is a disk share. Printer, device and IPC shares, and special
                        // shares (which have the high bit set), are skipped.
                        if (share.shi1_type == 0)
                            shares.Add(@"\\" + server + @"\" + share.shi1_netname);
                        // Entries lie back to back, so the pointer advances by the managed size of
                        // one struct.
                        current += Marshal.SizeOf(typeof(SHARE_INFO_1));
                    }
                    // The buffer is allocated by the API and must be released with
                    // NetApiBufferFree, not by the managed heap.
                    NetApiBufferFree(buffer);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // no share enumeration on this system
            }
            return shares;
        }
    }
}
