namespace LorsaRel.ViewModels.ResourceDictionary
{
    /// <summary>The tray's resource values (exe and INI names, links, hosts), from the shared settings file.</summary>
    public static class Resources
    {
        public static string GetResource(string key)
        {
            return IDComponent.AppResource.ResourceDictionary.Resources.GetResource(key);
        }
    }
}
