using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.Utility;
using IDComponent.Utility;

namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>ViewModelService members the restore screens use.</summary>
    public sealed partial class ViewModelService
    {
        public delegate void SearchTextReceivedHandler(string searchText, bool showOnlineSearch, string path, SearchType type);
        public delegate void VisibilityHandler(bool isVisible);
        public delegate void FolderSizeLoadedHandler(string folderPath, string folderSize, string filesCount);

        /// <summary>Raised with each search asked for (search box or context menu).</summary>
        public event SearchTextReceivedHandler SearchTextReceived;
        public event VisibilityHandler WaterMarkVisibilityEvent;
        /// <summary>Raised when the engine reported the size of a folder asked for from a restore tree.</summary>
        public event FolderSizeLoadedHandler GetFolderSizeLoadedEvent;

        /// <summary>The restore tree the user works in.</summary>
        public AuthListType authlistType { get; set; }
        /// <summary>The backup location (device) chosen in the restore screen.</summary>
        public ComboBoxItemDeviceID SelectedDeviceInRestore { get; set; }
        public bool IsTreeLoading { get; set; }
        public bool IsRestoreDeleteInProgress { get; set; }
        /// <summary>Set while the restore set is one version of a file rather than the checked items.</summary>
        public bool IsVersionRestore { get; set; }

        /// <summary>Raised when the user stopped a drive or system image restore from the restore progress.</summary>
        public event System.Action DiskImageStopEvent;

        /// <summary>Percent of the running restore; -1 when none runs.</summary>
        public double RestoreProgressValue { get; set; } = -1;

        public void RaiseDiskImageStopEvent()
        {
            DiskImageStopEvent?.Invoke();
        }

        /// <summary>The tree whose restore runs.</summary>
        public AuthListType RestoreInProgressType { get; set; }
        /// <summary>Set when the user stopped the running restore.</summary>
        public bool IsRestoreStopped { get; set; }

        private string searchText = string.Empty;

        /// <summary>The search text; every assignment, also of the same text, runs the search again from the root.</summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value ?? string.Empty;
                ContextMenuSearch(searchText, "/");
            }
        }

        /// <summary>Searches for text under path in the tree the user works in.</summary>
        public void ContextMenuSearch(string text, string path)
        {
            SearchType type = authlistType == AuthListType.LocalTreeview ? SearchType.Local
                : authlistType == AuthListType.WimlibLocalTreeview ? SearchType.Express : SearchType.Online;
            SearchTextReceived?.Invoke(text, type == SearchType.Online, path, type);
        }

        public void RaiseFolderSizeLoaded(string folderPath, string folderSize, string filesCount)
        {
            GetFolderSizeLoadedEvent?.Invoke(folderPath, folderSize, filesCount);
        }
    }
}
