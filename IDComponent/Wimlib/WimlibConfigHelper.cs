using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using IDComponent.Utility;

namespace IDComponent.Wimlib
{
    /// <summary>
    /// Reads the local disk-image (wim) backup set's configuration: WimVersions.txt in the set's
    /// config folder holds one line per version, "version|wim file path|last image index|ref wim;ref wim",
    /// and EncKeyHash.txt (when the set is encrypted) the SHA-256 of the private key file.
    /// </summary>
    public class WimlibConfigHelper
    {
        public const string VERSIONS_FILE = "WimVersions.txt";
        public const string ENCKEY_HASH_FILE = "EncKeyHash.txt";
        public const string PVTKEY_FILE = "pvtkey.txt";

        private readonly string configPath;
        private readonly Util objUtil;

        public BackupSetType RestoreOption { get; }

        public WimlibConfigHelper(string configPath, Util objUtil, BackupSetType restoreOption)
        {
            this.configPath = configPath ?? string.Empty;
            this.objUtil = objUtil;
            this.RestoreOption = restoreOption;
        }

        /// <summary>
        /// True when the set has no stored key hash (not encrypted) or the key file in keyFolder
        /// hashes to the stored value.
        /// </summary>
        public bool VerifyHashForEncKey(string keyFolder)
        {
            string hashFile = Path.Combine(this.configPath, ENCKEY_HASH_FILE);
            if (!File.Exists(hashFile))
                return true;
            string keyFile = Path.Combine(keyFolder ?? string.Empty, PVTKEY_FILE);
            if (!File.Exists(keyFile))
                return false;
            using (SHA256 sha = SHA256.Create())
            {
                string hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(keyFile))).Replace("-", "");
                return hash.Equals(File.ReadAllText(hashFile).Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>The wim file and last image index of the version; empty fields if the version is not listed.</summary>
        public WimFileInfo GetSelectedWimFileInfo(string version)
        {
            string[] fields = this.FindVersion(version);
            WimFileInfo info = new WimFileInfo();
            if (fields != null)
            {
                info.WimFilePath = fields.Length > 1 ? fields[1] : string.Empty;
                info.LastIndex = fields.Length > 2 ? fields[2] : string.Empty;
            }
            return info;
        }

        /// <summary>The reference wims (the earlier files the version builds on), in the listed order.</summary>
        public List<string> GetRefWims(string version)
        {
            string[] fields = this.FindVersion(version);
            List<string> refs = new List<string>();
            if (fields != null && fields.Length > 3)
                refs.AddRange(fields[3].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return refs;
        }

        /// <summary>
        /// The backup's versions as the restore's version list shows them, newest first: shown date
        /// to version folder, a folder being named by its ticks; with none, noVersions stands for both.
        /// </summary>
        public static Dictionary<string, string> ToVersionList(IEnumerable<string> versionFolders, string noVersions)
        {
            Dictionary<string, string> versions = new Dictionary<string, string>();
            foreach (string folder in versionFolders.OrderByDescending(f => f.PadLeft(20, '0'), StringComparer.Ordinal))
            {
                long ticks;
                versions[long.TryParse(folder, out ticks) ? new DateTime(ticks).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : folder] = folder;
            }
            if (versions.Count == 0)
                versions[noVersions] = noVersions;
            return versions;
        }

        private string[] FindVersion(string version)
        {
            string file = Path.Combine(this.configPath, VERSIONS_FILE);
            if (!File.Exists(file))
                return null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('|');
                if (fields[0].Trim().Equals(version ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    return fields;
            }
            this.objUtil?.Write_Trace("WimlibConfigHelper: version not listed: " + version);
            return null;
        }
    }
}
