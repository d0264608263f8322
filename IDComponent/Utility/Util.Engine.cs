using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace IDComponent.Utility
{
    /// <summary>
    /// Engine part of Util: the schedule record line that the scheduler, the tray and the
    /// schedule screens share, and the backup set file name.
    /// </summary>
    public partial class Util
    {
        /// <summary>
        /// Formats a schedule record as one line of tagged fields.
        /// </summary>
        public static string SchedulerStructToLine(GlobalType.Scheduledval schVal)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var field in typeof(GlobalType.Scheduledval).GetFields())
            {
                string value = (string)field.GetValue(schVal) ?? string.Empty;
                sb.Append("<" + field.Name + ">" + SecurityElement.Escape(value) + "</" + field.Name + ">");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills a schedule record from one line of the schedule data file; fields missing from
        /// the line stay empty.
        /// </summary>
        public void LoadToSchedulerStruct(string sLine, ref GlobalType.Scheduledval schVal)
        {
            object boxed = schVal;
            foreach (var field in typeof(GlobalType.Scheduledval).GetFields())
            {
                Match m = Regex.Match(sLine ?? string.Empty, "<" + field.Name + ">(.*?)</" + field.Name + ">");
                string value = m.Success ? m.Groups[1].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&") : string.Empty;
                field.SetValue(boxed, value);
            }
            schVal = (GlobalType.Scheduledval)boxed;
        }

        /// <summary>
        /// File name (without extension) under which a backup set's items are kept: the set
        /// name without the characters a file name cannot hold.
        /// </summary>
        public string GetBackupsetFilename(string sBackupsetName, string sUsername, bool bWithExtension)
        {
            string sName = Regex.Replace(sBackupsetName ?? string.Empty, "[\\\\/:*?\"<>|]", "_");
            return bWithExtension ? sName + ".txt" : sName;
        }
    }
}
