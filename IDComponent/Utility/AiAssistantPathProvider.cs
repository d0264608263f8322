/*
 * Describes one assistant for the scanner: its registry name, process names, path parts to skip,
 * and candidate data folders under a home folder.
 */
using System.Collections.Generic;
using System.IO;

namespace IDComponent.Utility
{
    /// <summary>Where one AI assistant keeps its data on a profile.</summary>
    public abstract class AiAssistantPathProvider
    {
        public abstract string Name { get; }
        public abstract string[] ExeNames { get; }
        public virtual string[] ExcludedNames { get { return new[] { "cache", "Cache", "logs", "node_modules", "CachedData", "GPUCache" }; } }
        public abstract IEnumerable<string> CandidateFolders(string userHome);

        /// <summary>
        /// Builds home\AppData\Roaming, which subclasses use for their candidate folders.
        /// </summary>
        protected static string AppData(string home) { return Path.Combine(home, "AppData", "Roaming"); }
    }
}
