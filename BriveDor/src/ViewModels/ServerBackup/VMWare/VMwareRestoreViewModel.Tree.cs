namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using System.Collections.Generic;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.ViewModelServices;
    using BriveDor.ViewModels.Utility;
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

        /// <summary>
        /// Lists a node's children from the account (latest or snapshot, as the restore type says);
        /// the hidden top gets the account's root "/".
        /// </summary>
        public void GetChildren(object parent, TreeList treeList, bool allowAddElement)
        {
            try
            {
                RestoreType = ViewModelService.Instance.authlistType;
                _treeList1 = treeList;
                TreeNode node = (TreeNode)parent;
                _authList = new AuthList(selectedMachine, treeList, node, string.Empty);
                if (RestoreType == AuthListType.SnaphotTreeview && RestoreViewModelService.Instance.SnapshotSelectedDate.HasValue)
                {
                    _authList.snapShotDetails = new EVSSnapshot(RestoreViewModelService.Instance.SnapshotSelectedDate.Value);
                }
                if (node.Tag == null)
                {
                    _authList.SetChildren(new List<TreeDetails> { new TreeDetails { Name = "My account", FullPath = "/", ResType = TreeDetails.ResourceType.RootDir } });
                    return;
                }
                _authList.AuthlistCompleted += OnAuthListCompleted;
                _authList.GetAuthlistData(RestoreType, node.Tag.ResType == TreeDetails.ResourceType.RootDir ? "/" : node.Tag.FullPath);
                GridViewColumnWidth?.Invoke(node);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.GetChildren: " + ex.Message);
            }
        }

        private void OnAuthListCompleted()
        {
            if (RestoreType == AuthListType.SnaphotTreeview)
            {
                RestoreSnapShotHeaderVM.IsFetchedSnaphotHasData = _treeList1.Items.Count > 0;
            }
            IsRestoreTreeLoadCompleted?.Invoke(true);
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
