/*
 * Gives the base provider this assistant's display name, its executable name and two candidate
 * data folders: a hidden folder under home and a User folder under the app-data path that AppData
 * derives from home.
 */
using System.Collections.Generic;
using System.IO;

namespace IDComponent.Utility
{
    /// <summary>Data folders of this assistant.</summary>
    public class CursorPathProvider : AiAssistantPathProvider
    {
        public override string Name { get { return "Cursor"; } }
        public override string[] ExeNames { get { return new[] { "Cursor.exe" }; } }
        public override IEnumerable<string> CandidateFolders(string home)
        {
            return new[] { Path.Combine(home, ".cursor"), Path.Combine(AppData(home), "Cursor", "User") };
        }
    }
}
