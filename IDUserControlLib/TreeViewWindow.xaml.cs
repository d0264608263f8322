/*
 * Folder-picker dialog. The constructor builds the tree's roots, an optional local-root drive node
 * ahead of the This computer root, and expands the root at once, which loads its drives. Ok_Click
 * accepts the picked node only when it has a path and is not excluded, records it when it is a
 * network drive, and sets DialogResult. OnClosed gives control back to the owner.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using IDUserControlLib.ViewModels.FolderSelection;

namespace IDUserControlLib
{
    /// <summary>
    /// Dialog to pick a folder (or file) on this computer or a network drive. The pick is
    /// CustomTree.SelectedTreeItem; a picked network drive is also given as NetworkMapDrivePath.
    /// </summary>
    public partial class TreeViewWindow : Window
    {
        /// <summary>
        /// Never null; holds the paths the OK button refuses.
        /// </summary>
        private readonly List<string> excludedPaths;

        public TreeViewWindow(string title, string description = "", bool isCheckable = false, bool showRemovable = false,
            bool showHidden = false, DirectoryNodeViewModel rootNode = null, FolderSelectionType folderSelectionType = FolderSelectionType.FolderOnly,
            bool showNetwork = false, List<string> excludedPaths = null, FileSelectionType fileSelectionType = FileSelectionType.None,
            bool expandRoot = true, string initialPath = "", string localRootPath = null)
        {
            InitializeComponent();
            Title = title;
            DescriptionText.Text = description;
            this.excludedPaths = excludedPaths ?? new List<string>();
            var root = rootNode ?? new DirectoryNodeViewModel(isCheckable, fileSelectionType == FileSelectionType.FilesAndFolders,
                showNetwork, showRemovable, true, folderSelectionType);
            var roots = new ObservableCollection<DirectoryNodeViewModel>();
            // A local root such as D:\Backup\ shows as D:\Backup, typed Drive; its Parent is the
            // main root, so it copies the root's check box, file and network settings.
            if (!string.IsNullOrEmpty(localRootPath) && Directory.Exists(localRootPath))
                roots.Add(new DirectoryNodeViewModel(localRootPath.TrimEnd('\\'), localRootPath, DirectoryNodeType.Drive, root));
            roots.Add(root);
            CustomTree.DataContext = roots;
            // Setting this to true loads the root's drives, and one level below them,
            // synchronously inside the constructor.
            root.IsExpanded = expandRoot;
        }

        /// <summary>The picked mapped network drive (e.g. "Z:\"), else empty.</summary>
        public string NetworkMapDrivePath { get; private set; } = string.Empty;

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            var node = CustomTree.SelectedTreeItem;
            // Leaves the dialog open when nothing is picked, on nodes without a path (This
            // computer, Network), or on an excluded path; the match ignores case and a trailing
            // backslash, so c:\data matches C:\Data\.
            if (node == null || string.IsNullOrEmpty(node.FullPath)
                || excludedPaths.Any(p => string.Equals(p.TrimEnd('\\'), node.FullPath.TrimEnd('\\'), System.StringComparison.OrdinalIgnoreCase)))
                return;
            NetworkMapDrivePath = node.NodeType == DirectoryNodeType.RemoteDrive ? node.FullPath : string.Empty;
            DialogResult = true;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Callers disable the owner while the dialog is up.
            if (Owner != null)
                Owner.IsEnabled = true;
            base.OnClosed(e);
        }
    }
}
