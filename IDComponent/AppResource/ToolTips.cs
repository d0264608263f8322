using IDComponent.Localization;

namespace IDComponent.AppResource
{
    /// <summary>Tool-tip texts, from the strings file in the user's language.</summary>
    public static class ToolTips
    {
        public static string GetLocalizationString(string key)
        {
            return LocalizationResourceManager.Instance.GetLocalizedString(key) ?? key;
        }
    }
}
