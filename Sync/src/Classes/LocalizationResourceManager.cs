/*
 * Looks up text in the project's resource strings through one shared instance, whose culture
 * string picks a key prefix. Each lookup first tries the culture-prefixed key, then an
 * EN_US-prefixed key.
 */
using System;
using System.Text;
using System.Resources;
using Sync.Properties;

namespace Sync.Classes
{
    class LocalizationResourceManager
    {

        private static LocalizationResourceManager instance;
        private string _currentCulture;

        public ResourceManager ResourceManager { get; private set; }

        public static LocalizationResourceManager Instance
        {
            get
            {
                // Created on first access; later calls return the same object.
                if (instance == null)
                    instance = new LocalizationResourceManager();
                return instance;
            }
        }

        public string CurrentCulture
        {
            get
            {
                return _currentCulture;

            }
            set
            {
                _currentCulture = value;
            }
        }

        public string GetLocalizedString(string resourcekey)
        {
            string localizedString = string.Empty;
            try
            {
                string selectedResourceKey = string.Empty;

                try
                {
                    if (!string.IsNullOrEmpty(_currentCulture))
                    {
                        // For example, culture "fr-FR" and key "Title" give "fr_FR_Title", then
                        // "FR_FR_TITLE" after uppercasing.
                        selectedResourceKey = _currentCulture.Replace('-', '_') + "_" + resourcekey;
                        localizedString = Sync.Properties.Resources.ResourceManager.GetString(selectedResourceKey.ToUpper());
                    }
                }
                catch { }

                // Falls back when no culture is set, the culture lookup threw, or it found
                // nothing.
                if (string.IsNullOrEmpty(localizedString))
                {
                    selectedResourceKey = "EN_US" + "_" + resourcekey;
                    localizedString = Sync.Properties.Resources.ResourceManager.GetString(selectedResourceKey.ToUpper());
                }
            }
            catch { }
            // If the fallback key is also missing, GetString yields null, so callers can receive
            // null.
            return localizedString;
        }
    }
}
