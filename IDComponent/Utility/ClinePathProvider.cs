/*
 * Cline's provider: it counts as running whenever Code.exe runs, and its data is the extension's
 * global storage under Code's roaming user data, plus Documents\Cline in the home folder.
 */
using System.Collections.Generic;
using System.IO;

namespace IDComponent.Utility
{
    /// <summary>Data folders of this assistant.</summary>
    public class ClinePathProvider : AiAssistantPathProvider
    {
        public override string Name { get { return "Cline"; } }
        public override string[] ExeNames { get { return new[] { "Code.exe" }; } }
        public override IEnumerable<string> CandidateFolders(string home)
        {
            return new[] { Path.Combine(AppData(home), "Code", "User", "globalStorage", "saoudrizwan.claude-dev"), Path.Combine(home, "Documents", "Cline") };
        }
    }
}
