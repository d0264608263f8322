using System;
using System.Collections.Generic;
using System.IO;

namespace IDComponent.AppResource
{
    /// <summary>
    /// Engine part of ResourceDictionary: values read from the settings file that ships beside
    /// the assembly (one key=value a line).
    /// </summary>
    public partial class ResourceDictionary
    {
        public static ResourceDictionary Resources { get; } = new ResourceDictionary();

        private Dictionary<string, string> values;

        public string GetResource(string sKey)
        {
            if (this.values == null)
            {
                var loaded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string sFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IDComponent.settings");
                if (File.Exists(sFile))
                {
                    foreach (string sLine in File.ReadAllLines(sFile))
                    {
                        int i = sLine.IndexOf('=');
                        if (i > 0 && !sLine.StartsWith("#"))
                            loaded[sLine.Substring(0, i).Trim()] = sLine.Substring(i + 1).Trim();
                    }
                }
                this.values = loaded;
            }
            return this.values.TryGetValue(sKey, out string sValue) ? sValue : string.Empty;
        }
    }
}
