using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using IDComponent.Utility;

namespace UserControls.Utility
{
    /// <summary>
    /// UI texts by key for the WinForms controls, read from the strings resource shipped inside
    /// this library (Resources/Strings.txt, one KEY=Text a line).
    /// </summary>
    public static partial class LocalizationUtility
    {
        private const string ResourceName = "UserControls.Resources.Strings.txt";

        private static readonly Lazy<Dictionary<string, string>> strings = new Lazy<Dictionary<string, string>>(Load);

        /// <summary>
        /// Text of a label key; a key without text is returned as given.
        /// </summary>
        public static string GetLocalizationString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;
            return strings.Value.TryGetValue(key, out string text) ? text : key;
        }

        /// <summary>
        /// Text of a message key; same lookup as GetLocalizationString.
        /// </summary>
        public static string GetLocalizedMessage(string key)
        {
            return GetLocalizationString(key);
        }

        /// <summary>
        /// Replaces, on the control and all its children, a Text that is a known key by its text.
        /// </summary>
        public static void RenderControls(Control control)
        {
            if (control.Text != null && strings.Value.TryGetValue(control.Text, out string text))
                control.Text = text;
            foreach (Control child in control.Controls)
                RenderControls(child);
        }

        private static Dictionary<string, string> Load()
        {
            using (Stream stream = typeof(LocalizationUtility).Assembly.GetManifestResourceStream(ResourceName))
                return Util.ReadKeyTexts(stream);
        }
    }
}
