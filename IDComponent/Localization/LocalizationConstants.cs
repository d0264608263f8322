using System.Collections.Generic;

namespace IDComponent.Localization
{
    /// <summary>
    /// The UI languages (two-letter language name → culture that has strings) and the names of the tab
    /// images that have localized versions (looked up through LocalizationResourceManager.resourceManager
    /// in the chosen culture), in tab order.
    /// </summary>
    public class LocalizationConstants
    {
        public static readonly Dictionary<string, string> SupportedCultures = new Dictionary<string, string>
        {
            { "en", "en-US" },
            { "de", "de-DE" },
            { "es", "es-ES" },
            { "fr", "fr-FR" }
        };

        public List<string> PreferenceTabImages { get; } = new List<string> { "gen", "exl", "adv", "net" };
        public List<string> PreferenceSelectedTabImages { get; } = new List<string> { "gen_sel", "exl_sel", "adv_sel", "net_sel" };
        public List<string> BriveDorTabImages { get; } = new List<string> { "valvotro_new", "idbak", "idrst", "idsch", "valvotro_new", "idserver", "idsettings_new" };
        public List<string> BriveDorTabSelectedImages { get; } = new List<string> { "valvotro_new_sel", "idbak_sel", "idrst_sel", "idsch_sel", "valvotro_new_sel", "idserver_sel", "idsettings_new_sel" };
        public List<string> BriveDorTabImagesPrivateCloud { get; } = new List<string> { "idbak", "idrst", "idsch", "idserver", "idsettings" };
        public List<string> BriveDorTabSelectedImagesPrivateCloud { get; } = new List<string> { "idbak_sel", "idrst_sel", "idsch_sel", "idserver_sel", "idsettings_sel" };
        public List<string> ElmeRaTabImages { get; } = new List<string> { "bak", "rst", "sch", "server", "idsettings" };
        public List<string> ElmeRaSelectedTabImages { get; } = new List<string> { "bak_sel", "rst_sel", "sch_sel", "server_sel", "idsettings_sel" };
    }
}
