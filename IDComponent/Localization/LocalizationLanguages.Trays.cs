/*
 * Builds the language list from the strings file each time the property is read. Each line of the
 * form [name] whose name .NET knows as a culture adds that name, mapped to its native display
 * name. When the file is missing or gives no known culture, only en-US is returned.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IDComponent.Localization
{
    /// <summary>The languages the strings file holds (its [culture] sections), culture name to native name.</summary>
    public static partial class LocalizationLanguages
    {
        public static Dictionary<string, string> dictLanguages
        {
            get
            {
                Dictionary<string, string> languages = new Dictionary<string, string>();
                string file = LocalizationResourceManager.Instance.FilePath;
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string name = line.Trim();
                        if (name.StartsWith("[") && name.EndsWith("]"))
                        {
                            name = name.Substring(1, name.Length - 2);
                            // A repeated section name overwrites its entry, so it appears once; an
                            // unknown culture name throws and is skipped.
                            try { languages[name] = CultureInfo.GetCultureInfo(name).NativeName; }
                            catch (CultureNotFoundException) { }
                        }
                    }
                }
                if (languages.Count == 0)
                    languages["en-US"] = CultureInfo.GetCultureInfo("en-US").NativeName;
                return languages;
            }
        }
    }
}
