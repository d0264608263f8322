/*
 * A TreeView of drives, folders and files whose check boxes edit the backup selection, held in
 * Items as a list of paths. Nodes are filled lazily: each drive or folder gets a placeholder
 * child, which OnBeforeExpand replaces with its entries before ApplyChecks sets their boxes from
 * Items and the parent. The settingChecks flag marks check changes made in code, so OnBeforeCheck
 * lets them through and OnAfterCheck does not treat them as user edits. A node's Tag is a BaseItem
 * whose ItemPath is its key in Items. Untagged nodes and the root's RootItem cannot be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExtendedFunctions;
using IDComponent.Utility;
using UserControls.Custom;

namespace UserControls
{
    /// <summary>
    /// Tree of the computer's drives, folders and files with check boxes: checked items are the
    /// backup selection (Items); the context menu excludes an item from the backup or takes it
    /// back.
    /// </summary>
    public class CustomTreeView : TreeView
    {
        private const string ROOT = "This PC";
        private const string PLACEHOLDER = "...";

        public static string BackupSetName = string.Empty;
        public static string UserName = string.Empty;
        /// <summary>
        /// When set, its keys replace the system's drive list as the drive nodes.
        /// </summary>
        public static Dictionary<string, DriveType> DrivesInfo;

        public event EventHandler ItemsAddedRemvdFrmTreeView;
        public event EventHandler<ExcludeItemEventArgs> AddOrRemoveExcludeItem;

        private ExtendedList<string> items = new ExtendedList<string>();
        private bool settingChecks;

        /// <summary>
        /// True while the backup set is being enumerated: the selection can't change then.
        /// </summary>
        public bool IsEnumRunning { get; set; }

        /// <summary>
        /// Set to stop folders that are being listed.
        /// </summary>
        public bool CancelExpandThreads { get; set; }

        public ExtendedList<string> Items
        {
            get { return items; }
            set
            {
                // A null value becomes an empty list. Checks are then reapplied to the drive nodes
                // under the root.
                items = value ?? new ExtendedList<string>();
                if (Nodes.Count > 0)
                    ApplyChecks(Nodes[0].Nodes);
            }
        }

        public CustomTreeView()
        {
            CheckBoxes = true;
            PathSeparator = "\\";
            var menu = new ContextMenuStrip();
            var exclude = new ToolStripMenuItem("Exclude / include") { Name = "mnuExclude" };
            exclude.Click += (s, e) => ToggleExclude(SelectedNode);
            menu.Items.Add(exclude);
            ContextMenuStrip = menu;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Fills the tree only once, on the first creation of the control.
            if (Nodes.Count == 0)
                FillDrives();
        }

        private void FillDrives()
        {
            TreeNode root = Nodes.Add(ROOT, ROOT);
            root.Tag = new RootItem(ROOT);
            IEnumerable<string> drives = DrivesInfo != null ? DrivesInfo.Keys : DriveInfo.GetDrives().Select(d => d.Name);
            foreach (string drive in drives)
            {
                TreeNode node = root.Nodes.Add(drive, drive);
                node.Tag = new DirectoryItem(drive, (BaseItem)root.Tag);
                node.Nodes.Add(PLACEHOLDER);
            }
            root.Expand();
            ApplyChecks(root.Nodes);
        }

        private static string PathOf(TreeNode node)
        {
            return ((BaseItem)node.Tag).ItemPath;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);
            TreeNode node = e.Node;
            // Lists a folder only while it still holds its single placeholder. Nodes already
            // loaded, and nodes without a BaseItem tag, are left as they are.
            if (node.Nodes.Count != 1 || node.Nodes[0].Text != PLACEHOLDER || !(node.Tag is BaseItem))
                return;
            node.Nodes.Clear();
            // Resets cancellation for this listing. Setting it to true during the loop stops the
            // listing and keeps the entries added so far.
            CancelExpandThreads = false;
            try
            {
                var folder = new DirectoryInfo(Util.FixPath(PathOf(node)));
                // Folders sort before files, because false orders before true; each group is
                // sorted by name.
                foreach (FileSystemInfo entry in folder.EnumerateFileSystemInfos().OrderBy(f => f is FileInfo).ThenBy(f => f.Name))
                {
                    if (CancelExpandThreads)
                        break;
                    bool isFolder = entry is DirectoryInfo;
                    TreeNode child = node.Nodes.Add(entry.Name, entry.Name);
                    child.Tag = isFolder ? (BaseItem)new FolderItem(entry.FullName, (BaseItem)node.Tag) : new FileItem(entry.FullName, (BaseItem)node.Tag);
                    if (isFolder)
                        child.Nodes.Add(PLACEHOLDER);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // An unreadable folder shows the error text as a grey child with no Tag, which
                // OnBeforeCheck then refuses to check.
                node.Nodes.Add(ex.Message).ForeColor = System.Drawing.Color.Gray;
            }
            ApplyChecks(node.Nodes);
        }

        private void ApplyChecks(TreeNodeCollection nodes)
        {
            settingChecks = true;
            foreach (TreeNode node in nodes)
                if (node.Tag is BaseItem item)
                    node.Checked = items.Contains(item.ItemPath) || (node.Parent != null && node.Parent.Checked && !(node.Parent.Tag is RootItem));
            settingChecks = false;
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            // User checks are cancelled during enumeration, and on the root or any node without an
            // item. Changes made under settingChecks always pass.
            if (!settingChecks && (IsEnumRunning || !(e.Node.Tag is BaseItem) || e.Node.Tag is RootItem))
                e.Cancel = true;
            base.OnBeforeCheck(e);
        }

        /// <summary>
        /// A checked item joins the selection and its children follow it.
        /// </summary>
        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (settingChecks)
                return;
            string path = PathOf(e.Node);
            if (e.Node.Checked && !items.Contains(path))
                items.Add(path);
            else if (!e.Node.Checked)
                items.Remove(path);
            // Children take the parent's state and their own paths leave Items, so a checked
            // folder stands for its loaded subtree. For example, checking C:\Data adds C:\Data and
            // drops C:\Data\a if it was listed. Because the flag makes OnAfterCheck return early,
            // only direct children are updated here.
            settingChecks = true;
            foreach (TreeNode child in e.Node.Nodes)
                if (child.Tag is BaseItem childItem)
                {
                    child.Checked = e.Node.Checked;
                    items.Remove(childItem.ItemPath);
                }
            settingChecks = false;
            ItemsAddedRemvdFrmTreeView?.Invoke(this, EventArgs.Empty);
        }

        private void ToggleExclude(TreeNode node)
        {
            // Ignores the root and untagged nodes. It flips IsExcluded, greys the node while
            // excluded, and reports the change as "File" or "Folder" with the item's path.
            if (node == null || !(node.Tag is BaseItem item) || item is RootItem)
                return;
            item.IsExcluded = !item.IsExcluded;
            node.ForeColor = item.IsExcluded ? System.Drawing.Color.Gray : ForeColor;
            AddOrRemoveExcludeItem?.Invoke(this, new ExcludeItemEventArgs(item is FileItem ? "File" : "Folder", item.ItemPath));
        }
    }
}
