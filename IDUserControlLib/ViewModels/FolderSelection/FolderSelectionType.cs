namespace IDUserControlLib.ViewModels.FolderSelection
{
    /// <summary>
    /// What a folder tree offers. The callers name the same offer in several ways; those names share one value.
    /// </summary>
    public enum FolderSelectionType
    {
        /// <summary>Folders on this computer's drives.</summary>
        FolderOnly = 0,
        Folder = FolderOnly,
        Directory = FolderOnly,
        ONLY_FOLDERS = FolderOnly,
        CustomSelect = FolderOnly,
        BrowseForFolder = FolderOnly,

        /// <summary>This computer's folders and network locations.</summary>
        LocalAndRemoteBackupLocationSelection = 1,
        ComputerFolderAndNetworkFolder = LocalAndRemoteBackupLocationSelection,

        /// <summary>Network locations only.</summary>
        NETWORK_DRIVES = 2,
        MapNetwork = NETWORK_DRIVES,

        /// <summary>A tree with check boxes to build a selection.</summary>
        BuildSelection = 3,
        IncludeSelectAllExDrivesWithOutEmptyFolder = BuildSelection
    }
}
