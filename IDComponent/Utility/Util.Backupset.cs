/*
 * Keeps each user's list of backup sets in BackupSets.xml and each set's items in a Unicode text
 * file named by the set's "file" attribute. Every call reloads the XML through LoadSets and finds
 * the set by its trimmed name, compared case-insensitively. Writers save the whole document back,
 * so nothing is cached between calls. Writing content registers an unknown set in the XML before
 * its text file is written. SQL and VMware sets reuse the same file naming with their own line
 * formats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace IDComponent.Utility
{
    /// <summary>
    /// Backup sets: IBCOMMON\&lt;user&gt;\BackupSets.xml lists each set (name, type, file) and the set's
    /// content is one item per line in IBCOMMON\&lt;user&gt;\&lt;file&gt;.txt (Unicode).
    /// </summary>
    public partial class Util
    {
        /// <summary>A VMware machine of a VMware backup set (content line "ip|name|size|vmx path|backup path").</summary>
        public class VMListDetails
        {
            public string VMIP { get; set; }
            public string VMName { get; set; }
            public string VMSize { get; set; }
            public string VMXPath { get; set; }
            /// <summary>
            /// Initialised so that a new instance never has a null VMServerDetails.
            /// </summary>
            public VMServer VMServerDetails { get; set; } = new VMServer();

            public class VMServer
            {
                public string BackupPath { get; set; }
            }
        }

        private string BackupSetsXml(string userName) { return JoinPath(UserFolder(userName), "BackupSets.xml"); }

        private XDocument LoadSets(string userName)
        {
            string file = BackupSetsXml(userName);
            if (File.Exists(file))
            {
                // When the file is missing or will not parse, an empty BackupSets root is
                // returned, so readers see no sets and a later save writes a fresh document.
                try { return XDocument.Load(file); } catch (Exception ex) { Write_Trace("BackupSets.xml unreadable: " + ex.Message); }
            }
            return new XDocument(new XElement("BackupSets"));
        }

        private XElement FindSet(XDocument doc, string setName)
        {
            // Matching trims the requested name and ignores case, so " docs " finds a set named
            // "Docs"; a set without a name attribute never matches.
            return doc.Root.Elements("BackupSet").FirstOrDefault(e => string.Equals((string)e.Attribute("name"), (setName ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The file name (without extension) that holds a set's content.</summary>
        public string GetBackupsetFilename(string setName, string userName, bool create = false)
        {
            XElement set = FindSet(LoadSets(userName), setName);
            // A stored file attribute always wins, even when it differs from what the name would
            // give.
            if (set != null && set.Attribute("file") != null) return (string)set.Attribute("file");
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '[', ']' }).ToArray();
            // With no stored name, each invalid character (brackets included) becomes '_', e.g.
            // "My:Set[1]" gives "My_Set_1_"; this derived name is not saved here.
            return new string((setName ?? string.Empty).Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>Adds the set to the user's BackupSets.xml (or updates its type).</summary>
        public bool WriteBackupSetXML(string setName, string userName, BackupSetType type)
        {
            try
            {
                XDocument doc = LoadSets(userName);
                XElement set = FindSet(doc, setName);
                if (set == null)
                {
                    // The file name is worked out before the set is added, so GetBackupsetFilename
                    // finds no entry and derives it from the name; a null setName throws here and
                    // the method returns false.
                    set = new XElement("BackupSet", new XAttribute("name", setName.Trim()), new XAttribute("file", GetBackupsetFilename(setName, userName)));
                    doc.Root.Add(set);
                }
                // The type is set for new and existing sets alike; an existing set keeps its name
                // and file attributes.
                set.SetAttributeValue("type", type.ToString());
                // Creates the user folder so the first save does not fail for a user with no sets
                // yet.
                Directory.CreateDirectory(UserFolder(userName));
                doc.Save(FixPath(BackupSetsXml(userName)));
                return true;
            }
            catch (Exception ex)
            {
                Write_Trace("WriteBackupSetXML: " + ex.Message);
                return false;
            }
        }

        public BackupSetType? GetBackupsetType(string setName, string userName)
        {
            XElement set = FindSet(LoadSets(userName), setName);
            BackupSetType type;
            // Gives null for a missing set, a missing type attribute or text that is not a
            // BackupSetType.
            return set != null && Enum.TryParse((string)set.Attribute("type"), out type) ? type : (BackupSetType?)null;
        }

        /// <summary>Names of the user's sets of that type ((int)BackupSetType).</summary>
        public bool ReadXMLBackupset(string userName, ref List<string> sets, int setType)
        {
            // The int is cast to the enum and compared by name, ignoring case; the answer is true
            // only when at least one set matches.
            sets = LoadSets(userName).Root.Elements("BackupSet")
                .Where(e => string.Equals((string)e.Attribute("type"), ((BackupSetType)setType).ToString(), StringComparison.OrdinalIgnoreCase))
                .Select(e => (string)e.Attribute("name")).ToList();
            return sets.Count > 0;
        }

        /// <summary>The set name whose content file is that file.</summary>
        public string GetBackupSetName(string userName, string setFile)
        {
            // Only the bare file name counts, so a full path such as "C:\x\Docs.txt" is looked up
            // as "Docs"; that name is handed back when no set lists it.
            string file = Path.GetFileNameWithoutExtension(FixPath(setFile ?? string.Empty));
            XElement set = LoadSets(userName).Root.Elements("BackupSet").FirstOrDefault(e => string.Equals((string)e.Attribute("file"), file, StringComparison.OrdinalIgnoreCase));
            return set != null ? (string)set.Attribute("name") : file;
        }

        /// <summary>Removes the set from the list and deletes its content file.</summary>
        public bool RemoveBackupSet(string setName, BackupSetType type, string userName)
        {
            try
            {
                XDocument doc = LoadSets(userName);
                XElement set = FindSet(doc, setName);
                // The content file is deleted before the set is looked up, so a file with the
                // derived name goes even when the set is not listed and false is returned.
                DeleteFileEx(JoinPath(UserFolder(userName), GetBackupsetFilename(setName, userName) + ".txt"));
                if (set == null) return false;
                set.Remove();
                doc.Save(FixPath(BackupSetsXml(userName)));
                return true;
            }
            catch (Exception ex)
            {
                Write_Trace("RemoveBackupSet: " + ex.Message);
                return false;
            }
        }

        /// <summary>Removes the set's scheduled jobs from the schedule data file.</summary>
        public bool RemoveBackupJob(string setName, BackupSetType type, string userName)
        {
            string file = JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), ResOr("schDataFile", "schdata.txt"));
            string content = string.Empty;
            if (!Read_File(Path.GetDirectoryName(file), Path.GetFileName(file), ref content)) return false;
            List<string> kept = new List<string>();
            bool removed = false;
            // Each line is parsed into a schedule entry. Entries of this set and user are dropped,
            // blank lines are skipped, and the rest are kept with '\r' trimmed.
            foreach (string line in content.Split('\n'))
            {
                GlobalType.Scheduledval sch = new GlobalType.Scheduledval();
                LoadToSchedulerStruct(line, ref sch);
                if (string.Equals(sch.BackupsetName, setName, StringComparison.OrdinalIgnoreCase) && string.Equals(sch.username, userName, StringComparison.OrdinalIgnoreCase))
                    removed = true;
                else if (line.Trim().Length > 0)
                    kept.Add(line.TrimEnd('\r'));
            }
            // The file is rewritten only when an entry was removed; false is returned when nothing
            // matched or the file could not be read.
            return removed && WriteFile(Path.GetDirectoryName(file), Path.GetFileName(file), string.Join("\n", kept) + "\n", new UTF8Encoding(false));
        }

        public bool ReadBackupSetContent(string setName, string userName, ref List<string> content)
        {
            // Content is always read with duplicates removed.
            return ReadBackupSetData(userName, setName, ref content, JoinPath(UserFolder(userName), GetBackupsetFilename(setName, userName) + ".txt"), true);
        }

        public bool GetBackupSetContent(string setName, string userName, ref List<string> content)
        {
            return ReadBackupSetContent(setName, userName, ref content);
        }

        /// <summary>Reads the items of a set from its file (one per line); distinct when asked.</summary>
        public bool ReadBackupSetData(string userName, string setName, ref List<string> content, string setFile, bool distinct)
        {
            // Content is reset first, so callers get an empty list rather than null even when
            // false is returned.
            content = new List<string>();
            string file = FixPath(setFile);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return false;
            // Lines are split on '\n', passed through StripNull, and empty results are dropped.
            IEnumerable<string> items = ReadText(file, Encoding.Unicode).Split('\n').Select(l => StripNull(l, true)).Where(l => l.Length > 0);
            // Distinct ignores case and keeps the first spelling met.
            content = distinct ? items.Distinct(StringComparer.OrdinalIgnoreCase).ToList() : items.ToList();
            return true;
        }

        /// <summary>
        /// Writes the set's items (itemType 0 = files and folders); the set is listed as remote-managed,
        /// mapped-drive or normal in BackupSets.xml when it is new.
        /// </summary>
        public bool WriteBackupSetContent(string setName, string userName, List<string> content, int itemType, bool remote, bool mappedDrive)
        {
            // Only a set with no valid type in the XML is registered, as MappedDrive or else
            // Normal; if registering fails, the content is not written.
            if (GetBackupsetType(setName, userName) == null
                && !WriteBackupSetXML(setName, userName, mappedDrive ? BackupSetType.MappedDrive : BackupSetType.Normal))
                return false;
            // Blank items are dropped and the rest trimmed. The trailing newline is added only
            // when there are items, so an empty list leaves an empty file.
            List<string> items = (content ?? new List<string>()).Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim()).ToList();
            return WriteFile(UserFolder(userName), GetBackupsetFilename(setName, userName) + ".txt", string.Join(Environment.NewLine, items) + (items.Count > 0 ? Environment.NewLine : string.Empty), Encoding.Unicode);
        }

        /// <summary>Adds the paths not yet in the set; gives back the ones added.</summary>
        public List<string> AddToBackupSet(List<string> paths, string setName, string userName, bool skipMissing)
        {
            List<string> content = null;
            // After this call content is never null, because ReadBackupSetData always assigns a
            // list.
            ReadBackupSetContent(setName, userName, ref content);
            List<string> added = new List<string>();
            foreach (string path in paths ?? new List<string>())
            {
                string p = (path ?? string.Empty).Trim();
                // Empty paths, paths already in the set and repeats within the input are skipped,
                // all ignoring case. For example, with "C:\A" in the set, the input
                // ["c:\a","C:\B","C:\B"] adds only "C:\B".
                if (p.Length == 0 || content.Contains(p, StringComparer.OrdinalIgnoreCase) || added.Contains(p, StringComparer.OrdinalIgnoreCase)) continue;
                if (skipMissing && !File.Exists(FixPath(p)) && !Directory.Exists(FixPath(p))) continue;
                added.Add(p);
            }
            if (added.Count > 0)
                WriteBackupSetContent(setName, userName, content.Concat(added).ToList(), 0, false, false);
            return added;
        }

        /// <summary>
        /// SQL (and Oracle) backup set content, as the SQL job saves it in IBCOMMON\&lt;user&gt;\&lt;file&gt;_bkpdata.txt:
        /// "Server=", "Username=", "Password=" (EncryptPwd), "LocalPath=", "BackupType=", "SelectAll=" lines,
        /// then one database a line. Gives the settings by key (the password decrypted) and the databases under "Databases".
        /// </summary>
        public Hashtable GetSQLBackupsetContent(string userName, string setName)
        {
            // Keys ignore case on lookup; a missing file gives an empty table with no "Databases"
            // entry.
            Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            string file = JoinPath(UserFolder(userName), GetBackupsetFilename(setName, userName) + "_bkpdata.txt");
            if (!File.Exists(FixPath(file))) return table;
            string[] keys = { "Server", "Username", "Password", "LocalPath", "BackupType", "SelectAll" };
            List<string> databases = new List<string>();
            // Lines are split on '\n' with '\r' trimmed, so CRLF and LF files read the same.
            foreach (string line in ReadText(file, Encoding.Unicode).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0))
            {
                int eq = line.IndexOf('=');
                // A line is a setting only when the text before its first '=' exactly matches,
                // case included, one of the six keys. Any other line, such as "db=x" or
                // "server=y", is taken as a database name, and a repeated key keeps its last
                // value.
                string key = eq > 0 ? keys.FirstOrDefault(k => k == line.Substring(0, eq)) : null;
                if (key == null) databases.Add(line);
                else table[key] = key == "Password" ? DecryptPwd(line.Substring(eq + 1)) : line.Substring(eq + 1);
            }
            table["Databases"] = databases;
            return table;
        }

        public List<VMListDetails> GetVMwareBackupsetContent(string userName, string setName)
        {
            List<string> content = null;
            ReadBackupSetContent(setName, userName, ref content);
            // A line needs at least four '|' parts or it is skipped; a fifth part becomes the
            // backup path (empty when absent), and further parts are ignored.
            return content.Select(l => l.Split('|')).Where(p => p.Length >= 4).Select(p => new VMListDetails
            {
                VMIP = p[0],
                VMName = p[1],
                VMSize = p[2],
                VMXPath = p[3],
                VMServerDetails = new VMListDetails.VMServer { BackupPath = p.Length > 4 ? p[4] : string.Empty }
            }).ToList();
        }
    }
}
