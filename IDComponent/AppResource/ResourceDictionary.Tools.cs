using System;
using System.Collections.Generic;
using System.IO;

namespace IDComponent.AppResource
{
    // Part for the tools area (005 id_healthcheck): the resource values come from AppResources.ini
    // (key=value lines) beside the assembly.
    public partial class ResourceDictionary
    {
        public static readonly ResourceDictionary Resources = new ResourceDictionary();

        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void LoadResources(int appId)
        {
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ResourceDictionary).Assembly.CodeBase).LocalPath), "AppResources.ini");
            values.Clear();
            foreach (var line in File.ReadAllLines(file))
            {
                var separator = line.IndexOf('=');
                if (separator > 0 && !line.StartsWith(";"))
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        public string GetResource(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }
    }
}
