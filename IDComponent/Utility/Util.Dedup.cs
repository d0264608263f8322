using System;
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
    }
}
