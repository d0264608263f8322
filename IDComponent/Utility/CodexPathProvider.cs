/*
 * Gives the base provider this assistant's display name, its executable name and a single
 * candidate data folder, a hidden folder directly under the given home folder.
 */
using System.Collections.Generic;
using System.IO;

namespace IDComponent.Utility
{
    /// <summary>Data folders of this assistant.</summary>
    public class CodexPathProvider : AiAssistantPathProvider
    {
        public override string Name { get { return "Codex"; } }
        public override string[] ExeNames { get { return new[] { "codex.exe" }; } }
        public override IEnumerable<string> CandidateFolders(string home)
        {
            return new[] { Path.Combine(home, ".codex") };
        }
    }
}
