using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace IDComponent.Utility
{
    /// <summary>Reads operation logs (sections "[NAME:]" / "[NAME]", one line each, then their lines).</summary>
    public partial class LogManager
    {
        public static LogManager Instance { get; } = new LogManager();

        private static readonly Regex SectionHeader = new Regex(@"^\[[A-Z_ ]+:?\]$");

        /// <summary>The summary section of a session log (from its "[SUMMARY" line to the next section); empty when there is none.</summary>
        public string GetLogSummarySection(string logFilePath)
        {
            if (string.IsNullOrEmpty(logFilePath) || !File.Exists(logFilePath))
                return string.Empty;
            string[] lines = File.ReadAllLines(logFilePath);
            int start = Array.FindIndex(lines, l => l.TrimStart().StartsWith("[SUMMARY", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
                return string.Empty;
            var section = lines.Skip(start).TakeWhile((l, i) => i == 0 || !SectionHeader.IsMatch(l.Trim()));
            return string.Join(Environment.NewLine, section);
        }
    }
}
