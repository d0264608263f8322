/*
 * Reads and writes INI keys by scanning the file's text lines, matching section and key names
 * case-insensitively; IsApiMissing recognizes the two exceptions that mean a native entry point
 * could not be loaded. Both operations hold one static lock, so the read-modify-write of a write
 * can't interleave with another read or write in this process. A write always rewrites the whole
 * file as UTF-16.
 */
namespace Sync
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// INI reading and writing in managed code, used where the Win32 profile API can't be loaded.
    /// Same rules: a missing file, section or key reads as empty; reads are cut to size - 1 chars.
    /// </summary>
    public partial class ReadWriteINI
    {
        /// <summary>
        /// The lock only orders threads of this process, not other processes using the same file.
        /// </summary>
        private static readonly object iniLock = new object();

        private static bool IsApiMissing(Exception e)
        {
            return e is DllNotFoundException || e is EntryPointNotFoundException;
        }

        private static string ManagedRead(string section, string key, string path, int size)
        {
            lock (iniLock)
            {
                if (!File.Exists(path))
                    return "";
                bool inSection = false;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    // A header line switches whether the following lines belong to the wanted
                    // section; the first matching key found is returned.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    else if (inSection)
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            string value = line.Substring(eq + 1).Trim();
                            // Example: with size 5, "abcdef" and "abcde" both return "abcd", while
                            // "abcd" is returned whole.
                            return value.Length >= size ? value.Substring(0, size - 1) : value;
                        }
                    }
                }
                return "";
            }
        }

        private static void ManagedWrite(string section, string key, string value, string path)
        {
            lock (iniLock)
            {
                var lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
                // sectionAt is the first matching header; end becomes the next header after it, or
                // the line count when none follows.
                int sectionAt = -1, end = lines.Count;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (!(line.StartsWith("[") && line.EndsWith("]")))
                        continue;
                    if (sectionAt >= 0) { end = i; break; }
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                        sectionAt = i;
                }
                // A missing section is appended at the file's end together with the key.
                if (sectionAt < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    int keyAt = -1;
                    for (int i = sectionAt + 1; i < end; i++)
                    {
                        int eq = lines[i].IndexOf('=');
                        // There is no break, so when a key repeats, the last occurrence in the
                        // section is replaced.
                        if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            keyAt = i;
                    }
                    if (keyAt >= 0)
                        lines[keyAt] = key + "=" + value;
                    else
                        lines.Insert(end, key + "=" + value);
                }
                // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark, which
                // ReadAllLines detects on the next read.
                File.WriteAllLines(path, lines.ToArray(), Encoding.Unicode);
            }
        }
    }
}
