using System;
using System.Collections.Generic;
using System.IO;
using IDComponent.Localization;
using IDComponent.Utility;

namespace IDUserControlLib.ViewModels.Utility
{
    /// <summary>
    /// UI texts by key: first the shared strings of the user's language
    /// (<see cref="LocalizationResourceManager"/>, also used by the service), then the UI strings
    /// resource that ships inside this library (Resources/Strings.txt, one KEY=Text a line).
    /// </summary>
    public static class LocalizationUtility
    {
        private const string ResourceName = "IDUserControlLib.Resources.Strings.txt";

        private static readonly Lazy<Dictionary<string, string>> strings =
            new Lazy<Dictionary<string, string>>(Load);

        /// <summary>Text for a label or message key; a key that has no text is returned as given.</summary>
        public static string GetLocalizationString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;
            string text = LocalizationResourceManager.Instance.GetLocalizedString(key);
            if (text != null)
                return text;
            return strings.Value.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>Text for a message key; same lookup as <see cref="GetLocalizationString"/>.</summary>
        public static string GetLocalizedMessage(string key)
        {
            return GetLocalizationString(key);
        }

        private static Dictionary<string, string> Load()
        {
            using (Stream stream = typeof(LocalizationUtility).Assembly.GetManifestResourceStream(ResourceName))
                return Util.ReadKeyTexts(stream);
        }
    }
}
