namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.ViewModelServices;
    using IDComponent.Utility;
    using TreeControls.Tree;

    /// <summary>
    /// The cloud restore tree of the VMware restore tab: its folders are listed from the account
    /// through AuthList (the engine's listing), as the Hyper-V restore tab does.
    /// </summary>
    public partial class VMwareRestoreViewModel
    {
        private AuthList _authList;

        /// <summary>Reloads the tree from its root, with nothing ticked.</summary>
        public void UpdateTreeView()
        {
            try
            {
                TreeNode root = _treeList1.Root;
                if (root != null)
                {
                    root.IsChecked = false;
                    GetChildren(root, _treeList1, true);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.UpdateTreeView: " + ex.Message);
            }
        }

        /// <summary>Lists a folder node's children from the account (snapshot or latest view, as the restore type says).</summary>
        public async void GetChildren(object parent, TreeList treeList, bool allowAddElement)
        {
            try
            {
                RestoreType = ViewModelService.Instance.authlistType;
                TreeNode node = (TreeNode)parent;
                TreeDetails td = node.Tag as TreeDetails;
                node.NodePath = RestoreType == AuthListType.SnaphotTreeview ? td.ReportName + "\\" : td.Name;
                if (td.ResType != TreeDetails.ResourceType.FOLDER)
                {
                    return;
                }
                string relativePath = string.Empty, platform = string.Empty;
                int sortValue = 0;
                ObjUtil.GetSortOrderAndActualPath(ref relativePath, ref sortValue, ref platform, node);
                if (_authList != null)
                {
                    AuthList.RestoreTasks.Clear();
                }
                _authList = AuthList.GetInstance(relativePath, node, treeList, allowAddElement, sortValue);
                _authList.AuthlistCompleted -= OnAuthListCompleted;
                _authList.AuthlistCompleted += OnAuthListCompleted;
                await _authList.GetAuthList();
                if (RestoreType == AuthListType.SnaphotTreeview && ViewModelService.Instance.authlistType == AuthListType.SnaphotTreeview)
                {
                    RestoreSnapShotHeaderVM.IsFetchedSnaphotHasData = _treeList1.Items.Count > 0;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.GetChildren: " + ex.Message);
            }
        }

        private void OnAuthListCompleted()
        {
            IsRestoreTreeLoadCompleted?.Invoke(true);
            if (_authList != null)
            {
                _authList.AuthlistCompleted -= OnAuthListCompleted;
                _authList.Dispose();
                _authList = null;
            }
        }

        /// <summary>Only file nodes have no children.</summary>
        public bool HasChildren(object parent)
        {
            return (parent as TreeDetails).ResType != TreeDetails.ResourceType.FILE;
        }

        /// <summary>Tells the view whether any node of the tree is ticked.</summary>
        public void GetCheckedItem(TreeNode currentItem, TreeList treeList)
        {
            IsRestoreTreeAnyItemIsCheckedEvent?.Invoke(_treeList1.CheckedNodes.Count > 0);
        }

        /// <summary>No node is shown ticked from an earlier choice.</summary>
        public bool? IsItemPreviouslyChecked(string nodeLocation)
        {
            return false;
        }

        public bool IsNodeExpanded()
        {
            return false;
        }

        /// <summary>Stops the listings still running (restore started or tab closed).</summary>
        public void ClearAuthListTasks()
        {
            _authList?.ClearAll();
        }
    }
}
