using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IDComponent.Utility;

namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// The exclusion lists that enumeration honours: full paths, and name patterns (* and ?),
    /// one a line in ExcludedItems.txt of the product data folder.
    /// </summary>
    public class ExcludedItems
    {
        public static ExcludedItems Instance { get; } = new ExcludedItems();

        private List<string> fullPaths = new List<string>();
        private List<Regex> patterns = new List<Regex>();

        /// <summary>Product data folder; empty means Util.GetAppDataPath().</summary>
        public string AppPath { get; set; }

        /// <summary>
        /// Re-reads the exclusion lists after the user changed them.
        /// </summary>
        public void RefreshExcludedItemsLists()
        {
            string sFile = Path.Combine(Util.FixPath(string.IsNullOrEmpty(this.AppPath) ? Util.GetAppDataPath() : this.AppPath), "ExcludedItems.txt");
            List<string> lines = File.Exists(sFile) ? File.ReadAllLines(sFile).Select(l => l.Trim()).Where(l => l != string.Empty).ToList() : new List<string>();
            this.fullPaths = lines.Where(l => !l.Contains("*") && !l.Contains("?")).Select(l => Util.FixPath(l).TrimEnd(Path.DirectorySeparatorChar)).ToList();
            this.patterns = lines.Where(l => l.Contains("*") || l.Contains("?"))
                .Select(l => new Regex("^" + Regex.Escape(l).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase)).ToList();
        }

        /// <summary>
        /// True when the path is, or lies under, an excluded path, or its name matches a pattern.
        /// </summary>
        public bool IsExcluded(string sPath)
        {
            string sFixed = Util.FixPath(sPath);
            return this.fullPaths.Any(p => string.Equals(sFixed, p, StringComparison.OrdinalIgnoreCase) || sFixed.StartsWith(p + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                || this.patterns.Any(r => r.IsMatch(Path.GetFileName(sFixed)));
        }
    }
}
