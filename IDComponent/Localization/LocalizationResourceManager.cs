/*
 * Serves localized strings from one lazily created instance. On the first lookup it parses the
 * strings file into one key-to-text table per culture section, then answers from the chosen
 * culture and falls back to en-US. ConfigureLocalizationLanguage sets the chosen culture from the
 * user profile. Loading does not depend on that choice, so the two can run in either order.
 * Localized images come from a separate ResourceManager subclass that reads PNG files from
 * per-culture folders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Resources;
using IDComponent.Utility;

namespace IDComponent.Localization
{
    /// <summary>
    /// Strings in the user's language, read from Strings.ini next to this library (one section per
    /// culture); the language is the one kept in the user profile INI ("CurrentLanguage").
    /// </summary>
    public class LocalizationResourceManager
    {
        private const string DefaultCulture = "en-US";
        private static LocalizationResourceManager instance;
        /// <summary>
        /// Section names and keys both compare without regard to case, so [EN-us] and "title" match
        /// "en-US" and "Title".
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> cultures = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static LocalizationResourceManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new LocalizationResourceManager();
                return instance;
            }
        }

        public string UserChosenLanguage { get; set; } = DefaultCulture;
        public string UserChosenPrevLanguage { get; set; } = string.Empty;
        public string FilePath { get; set; } = AppResource.ResourceDictionary.ShippedFile("Strings.ini");

        /// <summary>Localized images: Images\&lt;culture&gt;\&lt;name&gt;.png next to the library (null when there is none).</summary>
        public ResourceManager resourceManager { get; } = new ImageFileResourceManager();

        private LocalizationResourceManager() { }

        private class ImageFileResourceManager : ResourceManager
        {
            public override object GetObject(string name)
            {
                return GetObject(name, CultureInfo.CurrentUICulture);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                // Images sits beside the shipped Strings.ini; for fr-FR, Images\fr-FR\logo.png is
                // tried, then Images\en-US\logo.png. Each hit is a new Bitmap.
                string folder = Path.Combine(Path.GetDirectoryName(AppResource.ResourceDictionary.ShippedFile("Strings.ini")) ?? string.Empty, "Images");
                foreach (string c in new[] { (culture ?? CultureInfo.CurrentUICulture).Name, DefaultCulture })
                {
                    string file = Path.Combine(folder, c, name + ".png");
                    if (File.Exists(file))
                        return new Bitmap(file);
                }
                return null;
            }
        }

        /// <summary>Sets UserChosenLanguage from the user profile INI; an unknown culture falls back to en-US.</summary>
        public void ConfigureLocalizationLanguage()
        {
            Util util = new Util(Util.GetLocalPath(), string.Empty);
            string language = string.Empty;
            util.ReadUserProfile(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "CurrentLanguage", ref language);
            try
            {
                // GetCultureInfo gives the canonical name, so " en-us " from the profile is stored
                // as "en-US"; a name .NET does not know throws and lands in the catch.
                UserChosenLanguage = string.IsNullOrWhiteSpace(language) ? DefaultCulture : CultureInfo.GetCultureInfo(language.Trim()).Name;
            }
            catch (CultureNotFoundException)
            {
                UserChosenLanguage = DefaultCulture;
            }
        }

        /// <summary>The string in the chosen language, else in English; null when the key is in neither.</summary>
        public string GetLocalizedString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            // Tables are parsed once per instance; once any exist, later calls return at once, so
            // edits to the file are not picked up by this instance.
            Load();
            string value;
            Dictionary<string, string> table;
            if (cultures.TryGetValue(UserChosenLanguage ?? DefaultCulture, out table) && table.TryGetValue(key, out value))
                return value;
            if (cultures.TryGetValue(DefaultCulture, out table) && table.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>Like GetLocalizedString, but gives the key itself when it has no string.</summary>
        public static string GetLocalizedMessage(string key)
        {
            return Instance.GetLocalizedString(key) ?? key;
        }

        private void Load()
        {
            lock (cultures)
            {
                // A missing file caches nothing, so every later lookup checks the file again and
                // returns null.
                if (cultures.Count > 0 || !File.Exists(FilePath))
                    return;
                Dictionary<string, string> table = null;
                foreach (string raw in File.ReadAllLines(FilePath))
                {
                    // Only leading whitespace goes here, so a value keeps its trailing spaces; the
                    // key is trimmed at both ends below.
                    string line = raw.TrimStart();
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;
                    if (line.StartsWith("[") && line.TrimEnd().EndsWith("]"))
                    {
                        // Trim('[', ']') strips every leading and trailing bracket; a section seen
                        // twice reuses its table, merging the keys.
                        string name = line.Trim().Trim('[', ']');
                        if (!cultures.TryGetValue(name, out table))
                            cultures[name] = table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    // Lines before any section, and lines with no '=' or starting with '=', are
                    // skipped; a repeated key keeps its last value. "Save = Speichern" gives key
                    // "Save" and value " Speichern".
                    if (table != null && eq > 0)
                        table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                }
            }
        }
    }
}
