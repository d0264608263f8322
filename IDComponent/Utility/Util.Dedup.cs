using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IDComponent.Utility
{
    public partial class Util
    {
        /// <summary>
        /// Writes an error report for support: product, user, date, the user's description and
        /// every trace file of the app-data folder. Returns the report file's path.
        /// </summary>
        public static string WriteErrorReport(string description)
        {
            string folder = GetAppDataPath();
            StringBuilder report = new StringBuilder();
            report.AppendLine("Product: " + ProductName).AppendLine("User: " + Environment.UserName)
                .AppendLine("Date: " + DateTime.Now.ToString("u")).AppendLine().AppendLine(description);
            foreach (string trace in Directory.GetFiles(folder, "*trace*.txt", SearchOption.AllDirectories))
                report.AppendLine().AppendLine("==== " + trace).AppendLine(File.ReadAllText(trace));
            string reportFile = Path.Combine(folder, "ErrorReport_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
            File.WriteAllText(reportFile, report.ToString());
            return reportFile;
        }

        /// <summary>
        /// The texts of a strings resource (one KEY=Text a line, "#" starts a comment, "\\n" a
        /// new line) by key; empty when there is no such resource.
        /// </summary>
        public static Dictionary<string, string> ReadKeyTexts(Stream stream)
        {
            var table = new Dictionary<string, string>(StringComparer.Ordinal);
            if (stream == null)
                return table;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int split = line.IndexOf('=');
                    if (line.Length == 0 || line[0] == '#' || split <= 0)
                        continue;
                    table[line.Substring(0, split).Trim()] = line.Substring(split + 1).Replace("\\n", Environment.NewLine);
                }
            }
            return table;
        }
    }
}
