/*
 * Claude's provider: it is known by two process names, and its data is looked for in .claude under
 * the home folder and in Claude under roaming application data.
 */
using System.Collections.Generic;
using System.IO;

namespace IDComponent.Utility
{
    /// <summary>Data folders of this assistant.</summary>
    public class ClaudePathProvider : AiAssistantPathProvider
    {
        public override string Name { get { return "Claude"; } }
        public override string[] ExeNames { get { return new[] { "claude.exe", "Claude.exe" }; } }
        public override IEnumerable<string> CandidateFolders(string home)
        {
            return new[] { Path.Combine(home, ".claude"), Path.Combine(AppData(home), "Claude") };
        }
    }
}
