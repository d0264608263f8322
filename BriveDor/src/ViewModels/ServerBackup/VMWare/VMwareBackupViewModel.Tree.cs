namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System.Linq;
    using System.Windows.Input;
    using IDUserControlLib.ViewModels.Commands;
    using TreeControls.Tree;

    /// <summary>The VMware backup tab's tree: one node per VM of the host, ticked as CheckedVMs holds.</summary>
    public partial class VMwareBackupViewModel : ITreeModel
    {
        /// <summary>Shows the VMs that the search text matches again (the view runs it when the search box empties).</summary>
        public ICommand VMWareSearchCommand
        {
            get { return new RelayCommand(o => AddChildrenToTreeView?.Invoke()); }
        }

        /// <summary>Backs up the ticked VMs; the account's licence is checked first, as for every backup.</summary>
        public ICommand VMWareBackupNowCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (!ViewModelServices.ViewModelService.Instance.VerifyLicense())
                    {
                        ObjUtil.Write_UITrace("VMware backup: licence not verified");
                        return;
                    }
                    BackupNow();
                });
            }
        }

        public void GetChildren(object parent, TreeList treeList, bool allowAddElement)
        {
            TreeNode node = (TreeNode)parent;
            if (node == treeList.Root)
            {
                treeList.SetChildren(node, GetShownVirtualMachines().Select(vm => new TreeDetails { Name = vm, FullPath = vm, ResType = TreeDetails.ResourceType.File, RefId = HostVirtualMachines[vm] }).ToList());
            }
        }

        /// <summary>A VM node has no children.</summary>
        public bool HasChildren(object parent)
        {
            return false;
        }

        /// <summary>The ticked nodes of the tree become the VMs to back up.</summary>
        public void GetCheckedItem(TreeNode currentItem, TreeList treeList)
        {
            CheckedVMs.Clear();
            CheckedVMs.AddRange(treeList.CheckedNodes.Where(n => n.Tag != null && HostVirtualMachines.ContainsKey(n.Tag.Name)).Select(n => n.Tag.Name));
        }

        /// <summary>A VM (location "name:size") shows ticked when the saved set holds it.</summary>
        public bool? IsItemPreviouslyChecked(string nodeLocation)
        {
            int sizeAt = nodeLocation.LastIndexOf(':');
            return CheckedVMs.Contains(sizeAt < 0 ? nodeLocation : nodeLocation.Substring(0, sizeAt));
        }

        public bool IsNodeExpanded()
        {
            return false;
        }
    }
}
