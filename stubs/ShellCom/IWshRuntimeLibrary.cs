// Stand-in for the Windows Script Host COM interop (IWshRuntimeLibrary): WshShell.CreateShortcut
// and the shortcut members the callers set. Save writes the shortcut as a small key=value file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string FullName { get; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Accepts any path, unlike WSH, which rejects one not ending in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            var shortcut = new WshShortcut(pathLink);
            if (File.Exists(pathLink))
                shortcut.Load();
            return shortcut;
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string IconLocation { get; set; }
        public string FullName { get; private set; }

        internal void Load()
        {
            foreach (var line in File.ReadAllLines(FullName))
            {
                int i = line.IndexOf('=');
                if (i < 0) continue;
                string value = line.Substring(i + 1);
                switch (line.Substring(0, i))
                {
                    case "Target": TargetPath = value; break;
                    case "Description": Description = value; break;
                    case "Icon": IconLocation = value; break;
                }
            }
        }

        public void Save()
        {
            // Writes plain key=value lines, not the binary shell link that WSH saves.
            File.WriteAllLines(FullName, new[] { "[Shortcut]", "Target=" + TargetPath, "Description=" + Description, "Icon=" + IconLocation });
        }
    }
}
