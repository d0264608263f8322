/*
 * Node of the folder tree. The root lists this computer's drives and, when asked, a Network node
 * of network drives; other nodes list their visible subfolders and, when files are shown, their
 * files. Children load on the first expand, together with one level below each child so that
 * expanders appear. Checking a node pushes the state down through all loaded nodes with
 * TraverseDown, then each parent recounts its children up to the top. Drives come from one static
 * list shared by every tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using IDUserControlLib.ViewModels.BaseViewModels;

namespace IDUserControlLib.ViewModels.FolderSelection
{
    /// <summary>
    /// A node of a folder tree (drive, folder or file) with lazy loading of its children and a
    /// three-state check mark that follows its children.
    /// </summary>
    public class DirectoryNodeViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by all instances; CreateDrivesInfo replaces it whole and never edits it in place.
        /// </summary>
        private static List<DriveInfo> drives = new List<DriveInfo>();

        /// <summary>
        /// Set on the root and copied into each child by the child constructor.
        /// </summary>
        private readonly bool isCheckable;
        private readonly bool showFiles;
        private readonly bool showNetwork;
        private bool isExpanded;
        private CheckedState nodeCheckedState = CheckedState.UnChecked;
        /// <summary>
        /// Count of checked children: all children after a checked TraverseDown or UpdateChecked,
        /// zero for other states, and the real count after a recount.
        /// </summary>
        private int childCheckedCount;
        private bool isLoading;
        private bool isSelected;

        /// <summary>Root of a tree: this computer's drives (and network drives when asked).</summary>
        public DirectoryNodeViewModel(bool isCheckable, bool showFiles, bool showNetwork, bool showRemovable, bool isExpandable,
            FolderSelectionType selectionType)
        {
            this.isCheckable = isCheckable;
            this.showFiles = showFiles;
            // Any selection type other than FolderOnly shows network drives even when showNetwork
            // is false.
            this.showNetwork = showNetwork || selectionType != FolderSelectionType.FolderOnly;
            ShowRemovable = showRemovable;
            SelectionType = selectionType;
            Name = "This computer";
            // The empty path keeps the root out of the dialog's OK and out of the checked-path
            // list.
            FullPath = string.Empty;
            NodeType = DirectoryNodeType.Root;
            IsExpandable = isExpandable;
            Children = new ObservableCollection<DirectoryNodeViewModel>();
        }

        /// <summary>A drive, folder or file below <paramref name="parentNode"/>.</summary>
        public DirectoryNodeViewModel(string name, string fullPath, DirectoryNodeType nodeType, DirectoryNodeViewModel parentNode)
        {
            Name = name;
            FullPath = fullPath;
            NodeType = nodeType;
            Parent = parentNode;
            if (parentNode != null)
            {
                isCheckable = parentNode.isCheckable;
                showFiles = parentNode.showFiles;
                showNetwork = parentNode.showNetwork;
                ShowRemovable = parentNode.ShowRemovable;
                SelectionType = parentNode.SelectionType;
                // The token source object is shared, so cancelling it stops check traversal across
                // the whole tree built from this root.
                CheckCancellationToken = parentNode.CheckCancellationToken;
            }
            // Only files get no expander; drives and folders may have one.
            IsExpandable = nodeType != DirectoryNodeType.File;
            Children = new ObservableCollection<DirectoryNodeViewModel>();
        }

        public string Name { get; set; }
        public string FullPath { get; set; }
        public DirectoryNodeType NodeType { get; set; }
        public DirectoryNodeViewModel Parent { get; }
        public FolderSelectionType SelectionType { get; }
        public bool ShowRemovable { get; }
        public bool IsExpandable { get; set; }
        public bool IsExpandedOnce { get; set; }
        public bool IsOpenFolderEnabled { get; set; }
        public bool IsCheckBoxVisible => isCheckable;
        public ObservableCollection<DirectoryNodeViewModel> Children { get; set; }
        public CancellationTokenSource CheckCancellationToken { get; set; } = new CancellationTokenSource();

        /// <summary>The node that lists network drives; it and its direct children are no backup location.</summary>
        public bool IsNetworkRoot { get; private set; }

        public bool IsLoading { get => isLoading; set => SetProperty(ref isLoading, value); }
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Only a change to true loads children; collapsing keeps the loaded children.
                if (SetProperty(ref isExpanded, value) && value)
                    OnExpand();
            }
        }

        public CheckedState NodeCheckedState
        {
            get => nodeCheckedState;
            set
            {
                // IsChecked is derived from this state, so bindings to it are told as well.
                if (SetProperty(ref nodeCheckedState, value))
                    RaisePropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>Checks or unchecks the node with all its children, and updates the parents.</summary>
        public bool IsChecked
        {
            get => nodeCheckedState == CheckedState.Checked;
            set
            {
                var state = value ? CheckedState.Checked : CheckedState.UnChecked;
                // Example: checking a folder marks it and every loaded descendant Checked; its
                // parent then becomes Checked if all its siblings are Checked, else HalfChecked.
                TraverseDown(state, CheckCancellationToken.Token);
                Parent?.UpdateCheckedStateBasedOnChildsCheckedCount();
            }
        }

        /// <summary>Fills the cached drive list once, off the UI thread, before the first tree opens.</summary>
        public static void CreateDrivesInfo()
        {
            // Network drives are kept even when not ready, so disconnected mappings still show.
            var ready = DriveInfo.GetDrives().Where(d => d.IsReady || d.DriveType == DriveType.Network).ToList();
            // The list reference is swapped in one step, so a reader sees either the old or the
            // new list, never a half-filled one.
            Interlocked.Exchange(ref drives, ready);
        }

        /// <summary>Sets the node to a state without touching its children (HalfChecked comes from the children).</summary>
        public void UpdateChecked(bool notify, CheckedState state)
        {
            nodeCheckedState = state;
            // Checked counts all children as checked; any other state, HalfChecked included,
            // resets the count to zero.
            childCheckedCount = state == CheckedState.Checked ? GetValidChildCount() : 0;
            if (notify)
            {
                RaisePropertyChanged(nameof(NodeCheckedState));
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>Gives the node and all loaded nodes below it one state.</summary>
        public void TraverseDown(CheckedState state, CancellationToken token)
        {
            // Cancelling stops the walk where it is; nodes already set keep their new state.
            if (token.IsCancellationRequested)
                return;
            NodeCheckedState = state;
            foreach (var child in Children)
                child.TraverseDown(state, token);
            SetChildCheckedCount(state == CheckedState.Checked ? GetValidChildCount() : 0);
        }

        public int GetValidChildCount()
        {
            return Children.Count;
        }

        public void SetChildCheckedCount(int count)
        {
            childCheckedCount = count;
        }

        /// <summary>Derives the state from the children (all, none or some checked) and passes it up.</summary>
        public void UpdateCheckedStateBasedOnChildsCheckedCount()
        {
            // A leaf keeps its own state.
            if (Children.Count == 0)
                return;
            // Example with three children: all Checked gives Checked; one Checked or one
            // HalfChecked gives HalfChecked; all UnChecked gives UnChecked.
            childCheckedCount = Children.Count(c => c.NodeCheckedState == CheckedState.Checked);
            bool anyMarked = Children.Any(c => c.NodeCheckedState != CheckedState.UnChecked);
            NodeCheckedState = childCheckedCount == Children.Count ? CheckedState.Checked
                : (anyMarked ? CheckedState.HalfChecked : CheckedState.UnChecked);
            // Recurses up to the top node, so one change can restyle every ancestor.
            Parent?.UpdateCheckedStateBasedOnChildsCheckedCount();
        }

        public void AddChildNode(DirectoryNodeViewModel node)
        {
            Children.Add(node);
        }

        public void NotifyTreeLoadingStatus(bool loading)
        {
            IsLoading = loading;
        }

        protected virtual void OnExpand()
        {
            // Later expansions reuse the loaded children; nothing reloads them.
            if (!IsExpandedOnce)
            {
                UpdateChilds();
                IsExpandedOnce = true;
            }
            // Load one level ahead so that the tree shows an expander on folders that have children.
            foreach (var child in Children.Where(c => !c.IsExpandedOnce && c.NodeType != DirectoryNodeType.File))
            {
                // Expanding a node therefore reads the disk for the node itself and for each of
                // its folder children.
                child.UpdateChilds();
                child.IsExpandedOnce = true;
            }
        }

        /// <summary>Loads the drives (root) or the subfolders and files (other nodes).</summary>
        protected virtual void UpdateChilds()
        {
            NotifyTreeLoadingStatus(true);
            // Cleared first so that a reload does not duplicate nodes.
            Children.Clear();
            try
            {
                if (IsNetworkRoot)
                {
                    foreach (var drive in CurrentDrives().Where(d => d.DriveType == DriveType.Network))
                        Children.Add(NewChild(drive.Name.TrimEnd('\\'), drive.Name, DirectoryNodeType.RemoteDrive));
                }
                else if (NodeType == DirectoryNodeType.Root)
                {
                    // Drive C:\ becomes a node named C: with path C:\; removable drives appear
                    // only with ShowRemovable, and other drive types never appear here.
                    foreach (var drive in CurrentDrives().Where(d => d.DriveType == DriveType.Fixed || (ShowRemovable && d.DriveType == DriveType.Removable)))
                        Children.Add(NewChild(drive.Name.TrimEnd('\\'), drive.Name, DirectoryNodeType.Drive));
                    // Only the top root gets a Network node; that node has no path and has
                    // IsNetworkRoot set.
                    if (showNetwork && Parent == null)
                    {
                        var network = NewChild("Network", string.Empty, DirectoryNodeType.Root);
                        network.IsNetworkRoot = true;
                        Children.Add(network);
                    }
                }
                else if (NodeType != DirectoryNodeType.File)
                {
                    var folder = new DirectoryInfo(FullPath);
                    // Hidden or system folders are skipped, while files are listed without that
                    // filter; both are sorted by name.
                    foreach (var dir in folder.GetDirectories().Where(d => (d.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0).OrderBy(d => d.Name))
                        Children.Add(NewChild(dir.Name, dir.FullName, DirectoryNodeType.Folder));
                    if (showFiles)
                        foreach (var file in folder.GetFiles().OrderBy(f => f.Name))
                            Children.Add(NewChild(file.Name, file.FullName, DirectoryNodeType.File));
                }
            }
            catch (Exception ex)
            {
                // Errors such as a denied folder or a missing drive are logged; children added
                // before the error stay in the list.
                ObjUtil.Write_UITrace("Error in DirectoryNodeViewModel.UpdateChilds " + FullPath + ": " + ex.Message);
            }
            finally
            {
                // Clears the busy flag even after an error.
                NotifyTreeLoadingStatus(false);
            }
        }

        private DirectoryNodeViewModel NewChild(string name, string fullPath, DirectoryNodeType nodeType)
        {
            var child = new DirectoryNodeViewModel(name, fullPath, nodeType, this);
            // A new child of a checked folder starts checked.
            if (nodeCheckedState == CheckedState.Checked)
                child.nodeCheckedState = CheckedState.Checked;
            return child;
        }

        private static List<DriveInfo> CurrentDrives()
        {
            // Filled on first use; when no drive is found, each call queries again.
            if (drives.Count == 0)
                CreateDrivesInfo();
            return drives;
        }
    }
}
