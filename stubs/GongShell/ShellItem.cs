// Stand-in for GongSolutions.Shell's ShellItem: an item of the shell namespace made from a special
// folder, its parsing name and the enumeration of its children. File-system folders list their
// sub-folders and files; the Network folder (CSIDL_NETWORK, 18) lists the computers this machine knows
// by name, from the hosts file (GONGSHELL_HOSTS_FILE names another one), as "\\name".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GongSolutions.Shell.Interop;

namespace GongSolutions.Shell
{
    public class ShellItem
    {
        private const Environment.SpecialFolder NetworkFolder = (Environment.SpecialFolder)18;
        private readonly Environment.SpecialFolder? folder;

        public ShellItem(Environment.SpecialFolder folder)
        {
            this.folder = folder;
            ParsingName = folder == NetworkFolder ? "::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}" : Environment.GetFolderPath(folder);
        }

        private ShellItem(string parsingName)
        {
            ParsingName = parsingName;
        }

        /// <summary>The name the shell parses back into this item (a path, or \\computer).</summary>
        public string ParsingName { get; private set; }

        public IEnumerator<ShellItem> GetEnumerator(SHCONTF filter)
        {
            bool folders = (filter & SHCONTF.FOLDERS) != 0;
            bool files = (filter & SHCONTF.NONFOLDERS) != 0;
            if (folder == NetworkFolder)
                return (folders ? NetworkComputers() : Enumerable.Empty<string>()).Select(n => new ShellItem(@"\\" + n)).GetEnumerator();
            if (!Directory.Exists(ParsingName))
                return Enumerable.Empty<ShellItem>().GetEnumerator();
            IEnumerable<string> children = (folders ? Directory.GetDirectories(ParsingName) : new string[0])
                .Concat(files ? Directory.GetFiles(ParsingName) : new string[0]);
            return children.Select(p => new ShellItem(p)).GetEnumerator();
        }

        private static IEnumerable<string> NetworkComputers()
        {
            string hosts = Environment.GetEnvironmentVariable("GONGSHELL_HOSTS_FILE");
            if (string.IsNullOrEmpty(hosts))
                hosts = Path.DirectorySeparatorChar == '\\'
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"drivers\etc\hosts")
                    : "/etc/hosts";
            if (!File.Exists(hosts))
                return Enumerable.Empty<string>();
            return File.ReadAllLines(hosts)
                .Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 1)
                .SelectMany(f => f.Skip(1))
                .Where(n => !n.Equals("localhost", StringComparison.OrdinalIgnoreCase) && !n.Contains("localhost") && !n.StartsWith("ip6-"))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
