using System;

namespace UserControls
{
    /// <summary>
    /// A tree item the user excluded from (or took back into) the backup: "File" or "Folder",
    /// and its full path.
    /// </summary>
    public class ExcludeItemEventArgs : EventArgs
    {
        public ExcludeItemEventArgs(string fileOrFolder, string item)
        {
            FileOrFolder = fileOrFolder;
            Item = item;
        }

        public string FileOrFolder { get; private set; }
        public string Item { get; private set; }
    }
}
