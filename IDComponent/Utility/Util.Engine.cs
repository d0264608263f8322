using System;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace IDComponent.Utility
{
    /// <summary>
    /// Engine part of Util: the trace files and the schedule record line that the scheduler,
    /// the tray and the schedule screens share.
    /// </summary>
    public partial class Util
    {
        private static readonly object traceLock = new object();

        public string APPDATA_PATH { get; set; }
        public string EXE_PATH { get; set; }

        public Util(string sAppPath, string sExePath)
        {
            this.APPDATA_PATH = sAppPath;
            this.EXE_PATH = sExePath;
        }

        public void Write_Trace(string sText)
        {
            this.AppendTrace("Trace.txt", sText);
        }

        public void Write_Scheduler_Trace(string sText)
        {
            this.AppendTrace("SchedulerTrace.txt", sText);
        }

        private void AppendTrace(string sFile, string sText)
        {
            try
            {
                string sFolder = EnginePath.Fix(this.APPDATA_PATH ?? string.Empty);
                if (sFolder == string.Empty || !Directory.Exists(sFolder))
                    return;
                lock (traceLock)
                {
                    File.AppendAllText(Path.Combine(sFolder, sFile), DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + " " + sText + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (IOException)
            {
            }
        }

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

        /// <summary>
        /// Reads a key of a section of an INI file (folder + file name); "" when absent.
        /// </summary>
        public void ReadUserProfile(string sPath, string sIniName, string sSection, string sKey, ref string sValue)
        {
            sValue = string.Empty;
            string sFile = EnginePath.Fix(sPath + sIniName);
            if (!File.Exists(sFile))
                return;
            bool bInSection = false;
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                string sTrim = sLine.Trim();
                if (sTrim.StartsWith("[") && sTrim.EndsWith("]"))
                    bInSection = string.Equals(sTrim.Substring(1, sTrim.Length - 2), sSection, StringComparison.OrdinalIgnoreCase);
                else if (bInSection && sTrim.StartsWith(sKey + "=", StringComparison.OrdinalIgnoreCase))
                {
                    sValue = sTrim.Substring(sKey.Length + 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes a key of a section of an INI file, creating the file and section as needed.
        /// </summary>
        public void WriteUserProfile(string sPath, string sIniName, string sSection, string sKey, string sValue)
        {
            string sFile = EnginePath.Fix(sPath + sIniName);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFile)));
            var lines = File.Exists(sFile) ? new System.Collections.Generic.List<string>(File.ReadAllLines(sFile)) : new System.Collections.Generic.List<string>();
            int iSection = lines.FindIndex(l => string.Equals(l.Trim(), "[" + sSection + "]", StringComparison.OrdinalIgnoreCase));
            if (iSection < 0)
            {
                lines.Add("[" + sSection + "]");
                lines.Add(sKey + "=" + sValue);
            }
            else
            {
                int i = iSection + 1;
                for (; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                {
                    if (lines[i].Trim().StartsWith(sKey + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = sKey + "=" + sValue;
                        File.WriteAllLines(sFile, lines);
                        return;
                    }
                }
                lines.Insert(i, sKey + "=" + sValue);
            }
            File.WriteAllLines(sFile, lines);
        }

        /// <summary>
        /// The product's shared data folder (ends with a separator).
        /// </summary>
        public static string GetAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE")) + Path.DirectorySeparatorChar;
        }
    }
}
