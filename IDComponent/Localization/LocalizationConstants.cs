using System.Collections.Generic;

namespace IDComponent.Localization
{
    /// <summary>The UI languages: two-letter language name → culture that has strings.</summary>
    public static class LocalizationConstants
    {
        public static readonly Dictionary<string, string> SupportedCultures = new Dictionary<string, string>
        {
            { "en", "en-US" },
            { "de", "de-DE" },
            { "es", "es-ES" },
            { "fr", "fr-FR" }
        };
    }
}
