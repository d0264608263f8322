using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace IDComponent.Utility
{
    // Members IDUserControlLib needs until the util owner's Util has them; the lead keeps the owner's.
    public partial class Util
    {
        private const string MapDrivesFile = "mapdrives.xml";
        private static readonly object mapDrivesLock = new object();

        private string MapDrivesPath
        {
            get { return FixPath(JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), MapDrivesFile)); }
        }

        /// <summary>
        /// Saves the credentials of a mapped drive or share (one record per drive, or per share when
        /// there is no drive), for the service to connect with before a backup.
        /// </summary>
        public void SaveMapDriveDetails(MapDetails mapDetails)
        {
            lock (mapDrivesLock)
            {
                string key = string.IsNullOrEmpty(mapDetails.LocalPath) ? mapDetails.RemotePath : mapDetails.LocalPath;
                List<MapDetails> all = GetMapDriveDetails()
                    .Where(m => !string.Equals(string.IsNullOrEmpty(m.LocalPath) ? m.RemotePath : m.LocalPath, key, System.StringComparison.OrdinalIgnoreCase))
                    .ToList();
                all.Add(mapDetails);
                Directory.CreateDirectory(Path.GetDirectoryName(MapDrivesPath));
                new XElement("MapDrives", all.Select(m => new XElement("MapDrive",
                    new XAttribute("LocalPath", m.LocalPath ?? string.Empty),
                    new XAttribute("RemotePath", m.RemotePath ?? string.Empty),
                    new XAttribute("UserName", m.UserName ?? string.Empty),
                    new XAttribute("Password", EncryptPwd(m.Password)),
                    new XAttribute("Autenticate", m.Autenticate)))).Save(MapDrivesPath);
            }
        }

        /// <summary>The saved mapped drive and share credentials.</summary>
        public List<MapDetails> GetMapDriveDetails()
        {
            lock (mapDrivesLock)
            {
                if (!File.Exists(MapDrivesPath))
                    return new List<MapDetails>();
                return XElement.Load(MapDrivesPath).Elements("MapDrive").Select(e => new MapDetails
                {
                    LocalPath = (string)e.Attribute("LocalPath"),
                    RemotePath = (string)e.Attribute("RemotePath"),
                    UserName = (string)e.Attribute("UserName"),
                    Password = DecryptPwd((string)e.Attribute("Password")),
                    Autenticate = (int?)e.Attribute("Autenticate") ?? 0
                }).ToList();
            }
        }

        /// <summary>Share behind a mapped drive letter ("Z" or "Z:"), or empty.</summary>
        public string LetterToUNCPath(string driveLetter)
        {
            var remote = new StringBuilder(512);
            int length = remote.Capacity;
            try
            {
                return WNetGetConnection(driveLetter.Substring(0, 1) + ":", remote, ref length) == 0 ? remote.ToString() : string.Empty;
            }
            catch (System.Exception)
            {
                // No network provider on this system (e.g. outside Windows).
                return string.Empty;
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
    }
}
