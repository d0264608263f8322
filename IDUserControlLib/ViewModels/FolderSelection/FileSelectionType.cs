namespace IDUserControlLib.ViewModels.FolderSelection
{
    /// <summary>Whether a folder tree lists files too; several caller names share one value.</summary>
    public enum FileSelectionType
    {
        /// <summary>Folders only.</summary>
        None = 0,
        DISABLED = None,
        Folders = None,

        /// <summary>Folders and all their files.</summary>
        FilesAndFolders = 1,
        All = FilesAndFolders,
        NoExtensionFilter = FilesAndFolders
    }
}
