using System.Windows.Controls;
using IDUserControlLib.ViewModels.FolderSelection;

namespace IDUserControlLib.Views.UserControls.Tree_View
{
    /// <summary>
    /// Folder tree over <see cref="DirectoryNodeViewModel"/> nodes; the DataContext is the list of root nodes.
    /// </summary>
    public partial class CustomTreeView : UserControl
    {
        public CustomTreeView()
        {
            InitializeComponent();
        }

        /// <summary>The node the user selected, or null.</summary>
        public DirectoryNodeViewModel SelectedTreeItem => treeView.SelectedItem as DirectoryNodeViewModel;
    }
}
