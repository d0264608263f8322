using Microsoft.Win32;

namespace BackupTray
{
    /// <summary>Reads the system (Internet Options) proxy that the auto-proxy choice uses.</summary>
    public static class ClsCommon
    {
        /// <summary>
        /// True when a proxy is enabled; server and port come from "ProxyServer" ("host:port", or
        /// "http=host:port;https=..." of which the http entry is taken).
        /// </summary>
        public static bool GetProxyFromIE(ref string strServer, ref string strPort)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                if (key == null || System.Convert.ToInt32(key.GetValue("ProxyEnable", 0)) == 0)
                    return false;
                string proxy = System.Convert.ToString(key.GetValue("ProxyServer", ""));
                foreach (string entry in proxy.Split(';'))
                {
                    string value = entry.Contains("=") ? (entry.StartsWith("http=") ? entry.Substring(5) : null) : entry;
                    if (string.IsNullOrEmpty(value))
                        continue;
                    int colon = value.LastIndexOf(':');
                    strServer = colon > 0 ? value.Substring(0, colon) : value;
                    strPort = colon > 0 ? value.Substring(colon + 1) : string.Empty;
                    return strServer.Length > 0;
                }
                return false;
            }
        }
    }
}
