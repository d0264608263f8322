namespace BriveDor.ViewModels.Restore
{
    using System.Collections.Generic;
    using System.Linq;
    using IDComponent.Utility;
    using IxteZo.RestoreModel;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.ViewModelServices;
    using TreeControls.Tree;

    /// <summary>
    /// The restore grid's context-menu and list commands: previous versions, search, delete from
    /// the search results, double click and the pages of the non-dedup trash.
    /// </summary>
    public partial class RestoreGridViewModel
    {
        /// <summary>Items one page of the non-dedup trash lists, as the engine's search pages.</summary>
        private const int NonDedupTrashPageSize = 1000;

        /// <summary>First item of the non-dedup trash page shown.</summary>
        public int NonDedupTrashStart;

        /// <summary>Opens the previous-version panel for the selected item.</summary>
        private void PreviousVersionCOmmandExecute(object o)
        {
            RestoreViewModelService.Instance.IsVersionUIVisible = true;
        }

        /// <summary>Versions are kept for files only.</summary>
        private bool CanPreviousVersionCOmmandExecute()
        {
            return _treeList.SelectedNode != null && _treeList.SelectedNode.Tag != null
                && _treeList.SelectedNode.Tag.ResType == TreeDetails.ResourceType.File;
        }

        private void SearchPrevVersionCommandExecute(object o)
        {
            PreviousVersionCOmmandExecute(o);
        }

        private bool CanSearchPrevVersionCommandExecute()
        {
            return SelectedItem != null && SelectedItem.FresType == "F";
        }

        /// <summary>A file has nothing below it to refresh.</summary>
        private bool CanContextMenuRefreshCommandExecute()
        {
            return _treeList.SelectedNode == null || _treeList.SelectedNode.Tag == null
                || _treeList.SelectedNode.Tag.ResType != TreeDetails.ResourceType.File;
        }

        /// <summary>Search runs in a folder, or from the root when nothing is selected.</summary>
        private bool CanContextMenuSearchCommandExecute()
        {
            return CanContextMenuRefreshCommandExecute();
        }

        /// <summary>Searches the context menu's text under the selected folder.</summary>
        private void ContextMenuSearchCommandExecute(object o)
        {
            if (string.IsNullOrEmpty(ContextMenuSearchText.Trim()))
            {
                return;
            }
            TreeNode node = _treeList.SelectedNode;
            ContextMenuSearchPath = (node == null || node.Tag == null || node.Tag.ResType == TreeDetails.ResourceType.RootDir) ? "/" : node.Tag.FullPath;
            ViewModelService.Instance.ContextMenuSearch(ContextMenuSearchText.Trim(), ContextMenuSearchPath);
        }

        private void ContextSearchDeleteCommandExecute()
        {
            DeleteSearchResultSelectedItems(true);
        }

        /// <summary>A double click opens or closes a folder of the tree.</summary>
        private void MouseDoubleClickCommandExecute(object o)
        {
            TreeNode node = _treeList.SelectedNode;
            if (node != null && node.IsExpandable)
            {
                node.IsExpanded = !node.IsExpanded;
            }
        }

        private void NonDedupTrashPrevButtonCommandExecute(object o)
        {
            if (NonDedupTrashStart >= NonDedupTrashPageSize)
            {
                NonDedupTrashStart -= NonDedupTrashPageSize;
                RefreshCommandExecute();
            }
        }

        /// <summary>A page shorter than the page size is the last one.</summary>
        private void NonDedupTrashNextButtonCommandExecute(object o)
        {
            if (authlist != null && authlist.lstfileitems.Count >= NonDedupTrashPageSize)
            {
                NonDedupTrashStart += NonDedupTrashPageSize;
                RefreshCommandExecute();
            }
        }

        /// <summary>
        /// The checked nodes to restore: a node whose folder is checked as a whole stands for
        /// everything below it, so its checked descendants are left out.
        /// </summary>
        private IEnumerable<TreeNode> ReverifyFiles(ICollection<TreeNode> checkedNodes)
        {
            return checkedNodes.Where(node =>
            {
                for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.IsChecked == true && checkedNodes.Contains(parent))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// The restore set: without a version the checked items; with one (a version chosen in the
        /// previous-version panel of a dedup account) that version of the selected file, as
        /// "path_IBVERnnn:size:wlib:unixSeconds". A non-dedup account passes its version apart, so
        /// its set stays the checked items.
        /// </summary>
        internal List<string> GetRestoreSetList(string versionNo, string size, string wlib = "0", string lmdUnixSeconds = "")
        {
            if (string.IsNullOrEmpty(versionNo) || !UtilDedup.Instance.IsDedupServer)
            {
                return GetRestoreSetList();
            }
            string path = (IsSearchGridEnabled && SelectedItem != null) ? SelectedItem.OrigName
                : (_treeList.SelectedNode != null && _treeList.SelectedNode.Tag != null) ? _treeList.SelectedNode.Tag.FullPath : string.Empty;
            if (string.IsNullOrEmpty(path))
            {
                return new List<string>();
            }
            return new List<string> { path + "_IBVER" + versionNo.PadLeft(3, '0') + ":" + size + (string.IsNullOrEmpty(lmdUnixSeconds) ? "" : ":" + wlib + ":" + lmdUnixSeconds) };
        }

        /// <summary>Adds a search result to the selection once.</summary>
        public void AddItemToSelection(SearchResultModel item)
        {
            if (item != null && !SelectedItemsList.Contains(item))
            {
                SelectedItemsList.Add(item);
                SelectedItemsListModeified?.Invoke();
            }
        }

        private void Instance_WaterMarkVisibilityEvent(bool isVisible)
        {
            IsWaterMarkVisible = isVisible;
        }

        /// <summary>The size the engine reported ends this tree's loading state.</summary>
        private void Instance_GetFolderSizeLoadedEvent(string folderPath, string folderSize, string filesCount)
        {
            IsTreeLoading = false;
        }
    }
}
