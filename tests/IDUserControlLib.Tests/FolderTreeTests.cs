/*
 * Builds a DirectoryNodeViewModel over a temp folder with two subfolders. Setting IsExpanded loads
 * the children, which are asserted in the order a, b. Checking children updates the parent's
 * state: one of two checked gives HalfChecked, and both checked give Checked.
 */
using System.IO;
using IDUserControlLib.ViewModels.FolderSelection;
using Xunit;

namespace IDUserControlLib.Tests
{
    public class FolderTreeTests
    {
        [Fact]
        public void ExpandingLoadsSubfoldersAndChecksRollUpToTheParent()
        {
            string top = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(top, "a"));
            Directory.CreateDirectory(Path.Combine(top, "b"));
            var node = new DirectoryNodeViewModel("top", top, DirectoryNodeType.Folder, null);

            node.IsExpanded = true;
            // The children exist only after IsExpanded is set, so expanding is what reads the
            // subfolders from disk.
            Assert.Equal(new[] { "a", "b" }, new[] { node.Children[0].Name, node.Children[1].Name });

            node.Children[0].IsChecked = true;
            Assert.Equal(CheckedState.HalfChecked, node.NodeCheckedState);
            node.Children[1].IsChecked = true;
            Assert.Equal(CheckedState.Checked, node.NodeCheckedState);
            Directory.Delete(top, true);
        }
    }
}
