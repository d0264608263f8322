using System.Collections.Generic;
using System.Linq;
using TreeControls.Tree;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>The backup tab's VM list as the tree control reads it.</summary>
    public partial class HyperVBackupViewModel : ITreeModel
    {
        /// <summary>The tree's one level: the VMs shown (GetDisplayedVMs), each by its id.</summary>
        public void GetChildren(object parent, TreeList treeList, bool allowAddElement)
        {
            List<TreeDetails> items = GetDisplayedVMs().Select(vm => new TreeDetails { Name = vm.Name, FullPath = vm.VMID, ResType = TreeDetails.ResourceType.File }).ToList();
            treeList.SetChildren(parent as TreeNode, items);
        }

        public bool HasChildren(object parent)
        {
            return false;
        }

        public void GetCheckedItem(TreeNode currentItem, TreeList treeList)
        {
            SetVMChecked(currentItem.Tag.FullPath, currentItem.IsChecked == true);
        }

        public bool? IsItemPreviouslyChecked(string nodeLocation)
        {
            return checkedVMs.Contains(nodeLocation);
        }

        public bool IsNodeExpanded()
        {
            return false;
        }
    }
}
