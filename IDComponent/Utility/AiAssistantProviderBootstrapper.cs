namespace IDComponent.Utility
{
    /// <summary>Registers, in the service, the assistants whose data it backs up (as the main app does at its start).</summary>
    public static class AiAssistantProviderBootstrapper
    {
        public static void RegisterAll()
        {
            AiAssistantPathScanner.RegisterProvider(new ClaudePathProvider());
            AiAssistantPathScanner.RegisterProvider(new CursorPathProvider());
            AiAssistantPathScanner.RegisterProvider(new ClinePathProvider());
            AiAssistantPathScanner.RegisterProvider(new CodexPathProvider());
        }
    }
}
