/*
 * Loads the whole file once in the constructor into an ordered list of sections, each an ordered
 * list of key/value pairs, so Flush writes them back in the order first seen. Each line is
 * trimmed. A [name] line starts or reopens a section, and a line with '=' after its first
 * character adds a pair. Anything else, including lines before the first section, is dropped. A
 * missing file simply gives an empty set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Hyperv
{
    /// <summary>
    /// Reads and writes a Windows-style ini file ([section] key=value). Changes are kept in memory
    /// until Flush writes the file back. Keys compare trimmed, as Windows' INI reader does.
    /// </summary>
    public class INIFile
    {
        private readonly string path;
        private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections =
            new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        public INIFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            List<KeyValuePair<string, string>> current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Section names compare without regard to case, so a repeated header reuses
                    // the earlier section and Flush writes it only once.
                    current = GetSection(line.Substring(1, line.Length - 2), true);
                    continue;
                }
                int eq = line.IndexOf('=');
                // The key is everything before the first '=', so 'a=b=c' gives key 'a' and value
                // 'b=c'; a line starting with '=' is dropped.
                if (current != null && eq > 0)
                {
                    // Repeated keys are all kept; lookups and updates only ever reach the first.
                    current.Add(new KeyValuePair<string, string>(line.Substring(0, eq), line.Substring(eq + 1)));
                }
            }
        }

        private List<KeyValuePair<string, string>> GetSection(string section, bool create)
        {
            foreach (var s in sections)
            {
                if (string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase))
                {
                    return s.Value;
                }
            }
            if (!create)
            {
                return null;
            }
            var added = new List<KeyValuePair<string, string>>();
            sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, added));
            return added;
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            var entries = GetSection(section, false);
            if (entries != null)
            {
                foreach (var e in entries)
                {
                    // The caller's key is trimmed before the comparison, and the value is returned
                    // exactly as stored.
                    if (string.Equals(e.Key, key.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return e.Value;
                    }
                }
            }
            return defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            var entries = GetSection(section, true);
            for (int i = 0; i < entries.Count; i++)
            {
                if (string.Equals(entries[i].Key, key.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    // The stored spelling of the key and the pair's position are kept; only the
                    // value changes.
                    entries[i] = new KeyValuePair<string, string>(entries[i].Key, value);
                    return;
                }
            }
            entries.Add(new KeyValuePair<string, string>(key.Trim(), value));
        }

        public void Flush()
        {
            StringBuilder text = new StringBuilder();
            foreach (var s in sections)
            {
                text.Append('[').Append(s.Key).Append(']').AppendLine();
                foreach (var e in s.Value)
                {
                    text.Append(e.Key).Append('=').Append(e.Value).AppendLine();
                }
            }
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The whole file is replaced, so lines dropped on load are gone after a flush.
            File.WriteAllText(path, text.ToString());
        }
    }
}
