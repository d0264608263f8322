using System.Collections.Generic;
using IDUserControlLib.ViewModels.FolderSelection;

namespace IDUserControlLib
{
    public partial class TreeViewWindow
    {
        /// <summary>
        /// Paths of the checked nodes (a checked node stands for all below it; a half-checked one is
        /// looked into); with no check boxes, the picked node. Empty when nothing is picked.
        /// </summary>
        public List<string> SelectedItems
        {
            get
            {
                var paths = new List<string>();
                if (CustomTree.DataContext is IEnumerable<DirectoryNodeViewModel> roots)
                    foreach (var root in roots)
                        AddChecked(root, paths);
                if (paths.Count == 0 && CustomTree.SelectedTreeItem != null && !string.IsNullOrEmpty(CustomTree.SelectedTreeItem.FullPath))
                    paths.Add(CustomTree.SelectedTreeItem.FullPath);
                return paths;
            }
        }

        private static void AddChecked(DirectoryNodeViewModel node, List<string> paths)
        {
            if (node.NodeCheckedState == CheckedState.Checked && !string.IsNullOrEmpty(node.FullPath))
            {
                paths.Add(node.FullPath);
                return;
            }
            if (node.Children == null)
                return;
            foreach (var child in node.Children)
                if (child != null)
                    AddChecked(child, paths);
        }
    }
}
