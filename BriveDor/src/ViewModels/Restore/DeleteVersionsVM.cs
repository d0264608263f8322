/*
 * Lists backup versions as one flat level under the tree root and keeps the user's tick state for
 * each version path. GetChildren builds one Folder entry per WimVersions pair. GetCheckedItem and
 * IsItemPreviouslyChecked store and replay ticks keyed by FullPath. The delete command rebuilds
 * that same path to find the ticked versions before handing them to Delete.
 */
namespace BriveDor.ViewModels.Restore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using BriveDor.ViewModels.BaseViewModels;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.ViewModelServices;
    using IDUserControlLib.ViewModels.Commands;
    using TreeControls.Tree;

    /// <summary>
    /// Tree of the Wimlib backup versions (RestoreViewModelService.WimVersions: shown date to
    /// version ticks) for DeleteVersionsWindow: the checked versions are deleted from the server
    /// root through the engine, then the window closes.
    /// </summary>
    public class DeleteVersionsVM : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Raised by both commands; the delete path raises it on every outcome, including nothing
        /// ticked or an exception.
        /// </summary>
        public event Action WindowCloseReceived;

        private readonly string serverRoot;
        private readonly string userName;
        /// <summary>
        /// Tick state keyed by FullPath, e.g. "/S1/123" for server root "S1" and version value
        /// "123"; a later untick overwrites the entry with false instead of removing it.
        /// </summary>
        private readonly Dictionary<string, bool?> checkedVersions = new Dictionary<string, bool?>();
        /// <summary>
        /// Set once GetChildren has filled the root; IsNodeExpanded reports it.
        /// </summary>
        private bool isListed;

        public ICommand DeleteCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public DeleteVersionsVM(string serverroot, string username)
        {
            serverRoot = serverroot;
            userName = username;
            DeleteCommand = new RelayCommand(DeleteCommandExecute);
            CancelCommand = new RelayCommand(o => WindowCloseReceived?.Invoke());
        }

        public void GetChildren(object parent, TreeList treeList, bool allowAddElement)
        {
            // Versions are the only level: the root lists them, a version has nothing below it.
            if (parent != treeList.Root)
                return;
            // Name and ModifiedDate both take the shown date key and Version holds the value;
            // FullPath must match the key built in DeleteCommandExecute, or ticks are never found.
            List<TreeDetails> versions = RestoreViewModelService.Instance.WimVersions.Select(v => new TreeDetails
            {
                Name = v.Key,
                Version = v.Value,
                ModifiedDate = v.Key,
                FullPath = "/" + serverRoot + "/" + v.Value,
                ResType = TreeDetails.ResourceType.Folder
            }).ToList();
            treeList.SetChildren(treeList.Root, versions, true);
            isListed = true;
        }

        public bool HasChildren(object parent)
        {
            TreeDetails details = parent as TreeDetails;
            // A null parent and the Root entry count as expandable; the version entries are Folder
            // type, so they show no expander.
            return details == null || details.ResType == TreeDetails.ResourceType.Root;
        }

        public void GetCheckedItem(TreeNode currentItem, TreeList treeList)
        {
            treeList.LastCheckedNode = currentItem;
            // Items without a Tag only update LastCheckedNode.
            if (currentItem?.Tag != null)
                checkedVersions[currentItem.Tag.FullPath] = currentItem.IsChecked;
        }

        public bool? IsItemPreviouslyChecked(string nodeLocation)
        {
            bool? isChecked;
            // Null means the version has not been clicked yet, so the tree falls back to its own
            // default.
            return checkedVersions.TryGetValue(nodeLocation, out isChecked) ? isChecked : null;
        }

        public bool IsNodeExpanded()
        {
            return isListed;
        }

        private async void DeleteCommandExecute(object o)
        {
            try
            {
                // Only entries stored as exactly true pass, so null (indeterminate) and false are
                // skipped. Each pick keeps its shown date as Name, which later removes it from
                // both version lists.
                List<TreeDetails> versions = RestoreViewModelService.Instance.WimVersions
                    .Where(v => checkedVersions.TryGetValue("/" + serverRoot + "/" + v.Value, out bool? c) && c == true)
                    .Select(v => new TreeDetails { Name = v.Key, FullPath = "/" + serverRoot + "/" + v.Value }).ToList();
                if (versions.Count > 0)
                {
                    Delete delete = new Delete(null, AuthListType.WimlibLocalTreeview);
                    // The lists are trimmed only when the engine reports success; on failure every
                    // version stays listed.
                    delete.RestoreDeleteSuccessEvent += isSuccess =>
                    {
                        if (!isSuccess)
                            return;
                        foreach (TreeDetails version in versions)
                        {
                            RestoreViewModelService.Instance.WimVersions.Remove(version.Name);
                            RestoreViewModelService.Instance.WimlibVersionList.Remove(version.Name);
                        }
                    };
                    // Only the paths go to the engine, e.g. "/S1/123".
                    await delete.Delete_Function(versions.Select(v => v.FullPath).ToList(), DeleteType.RestoreDelete);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in DeleteVersionsVM.DeleteCommandExecute (" + userName + "): " + ex.Message);
            }
            // Sits outside the try, so the window closes after success, failure, an empty
            // selection or a caught exception.
            WindowCloseReceived?.Invoke();
        }
    }
}
