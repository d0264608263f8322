using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IDComponent.Utility
{
    /// <summary>A coding assistant whose local data (chats, settings) can be backed up.</summary>
    public interface IAiAssistantPathProvider
    {
        string ProviderName { get; }
        /// <summary>Name of its backup set, before the "_profile" suffix.</summary>
        string BackupSetName { get; }
        /// <summary>Its data folders on this computer that exist.</summary>
        List<string> GetFolders();
    }

    /// <summary>An assistant that keeps its data in fixed folders under the user's home folder.</summary>
    public class AiAssistantHomeFolderProvider : IAiAssistantPathProvider
    {
        private readonly string[] relativeFolders;

        public AiAssistantHomeFolderProvider(string providerName, params string[] relativeFolders)
        {
            ProviderName = providerName;
            this.relativeFolders = relativeFolders;
        }

        public string ProviderName { get; private set; }

        public string BackupSetName { get { return ProviderName + "BackupSet"; } }

        public List<string> GetFolders()
        {
            string sHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return relativeFolders.Select(f => Path.Combine(sHome, f)).Where(Directory.Exists).ToList();
        }
    }

    /// <summary>Service part of AiAssistantPathScanner: the registered assistants and their CDP switch.</summary>
    public static partial class AiAssistantPathScanner
    {
        private static readonly Dictionary<string, IAiAssistantPathProvider> providers = new Dictionary<string, IAiAssistantPathProvider>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterProvider(IAiAssistantPathProvider provider)
        {
            lock (providers)
                providers[provider.ProviderName] = provider;
        }

        public static List<string> GetRegisteredProviderNames()
        {
            lock (providers)
                return providers.Keys.ToList();
        }

        public static List<string> GetFolders(string providerName)
        {
            IAiAssistantPathProvider provider;
            lock (providers)
                providers.TryGetValue(providerName, out provider);
            return provider == null ? new List<string>() : provider.GetFolders();
        }

        public static string GetBackupSetName(string providerName)
        {
            return providerName + "BackupSet";
        }

        /// <summary>Whether continuous protection is on for the assistant (AICDP_&lt;name&gt;=1 in the common INI).</summary>
        public static bool GetCDPStatus(string providerName)
        {
            Util objUtil = new Util();
            string sValue = string.Empty;
            objUtil.ReadUserProfile(Util.JoinPath(objUtil.APPDATA_PATH, objUtil.IBCOMMON), objUtil.IBWINIDRIVEINI, objUtil.ELMERAIDRIVE, "AICDP_" + providerName, ref sValue);
            return sValue == "1";
        }
    }

    /// <summary>Registers the assistants the service knows, each with its data folders.</summary>
    public static class AiAssistantProviderBootstrapper
    {
        public static void RegisterAll()
        {
            AiAssistantPathScanner.RegisterProvider(new AiAssistantHomeFolderProvider("Claude", ".claude"));
            AiAssistantPathScanner.RegisterProvider(new AiAssistantHomeFolderProvider("Cursor", ".cursor"));
            AiAssistantPathScanner.RegisterProvider(new AiAssistantHomeFolderProvider("Cline", ".cline"));
            AiAssistantPathScanner.RegisterProvider(new AiAssistantHomeFolderProvider("Codex", ".codex"));
        }
    }
}
