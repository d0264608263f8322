/*
 * Shows SystemBrowseDialog on screen and walks its tree from the computer root down to a fresh
 * folder under /tmp, then checks which children it lists. BrowseDialog subclasses the dialog only
 * to pass the file-browse flag to its base constructor. Expand pumps the message loop until the
 * placeholder child of an expanded node has been replaced.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UserControls.Tests
{
    public class SystemBrowseDialogTests
    {
        private class BrowseDialog : SystemBrowseDialog
        {
            public BrowseDialog(bool fileBrowse) : base(fileBrowse) { }
        }

        private static TreeNode Expand(TreeNodeCollection nodes, string text)
        {
            // Single throws when the text is missing or appears twice, so a failure points at the
            // level of the tree that broke.
            TreeNode node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
            node.Expand();
            // the folder is listed on a worker thread that hands the nodes to the UI thread
            for (int i = 0; i < 600 && node.Nodes.Count == 1 && node.Nodes[0].Text == "Folder"; i++)
            {
                // DoEvents lets the UI thread run the callbacks that replace the placeholder; 600
                // rounds of 50 ms wait about 30 seconds before giving up.
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // After a timeout the node is still returned, and the caller's assertion then fails on
            // the placeholder.
            return node;
        }

        // Opens the dialog and walks "My Computer" -> "/" -> tmp -> the test folder.
        private static TreeNode OpenFolder(SystemBrowseDialog dialog, string folderName)
        {
            // Show rather than ShowDialog keeps the test in control; DoEvents then lets the form
            // fill its tree.
            dialog.Show();
            Application.DoEvents();
            var tree = (TreeView)dialog.Controls.Find("trvLocalReeview", true).Single();
            TreeNode root = tree.Nodes[0];
            // On Unix the root of the temp path is "/", the node under the computer root, and the
            // tests create their folders in /tmp.
            TreeNode tmp = Expand(Expand(root.Nodes, Path.GetPathRoot(Path.GetTempPath())).Nodes, "tmp");
            return Expand(tmp.Nodes, folderName);
        }

        [Fact]
        public void ListsLocalFolders()
        {
            string name = "browse_" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine("/tmp", name);
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));
            Directory.CreateDirectory(Path.Combine(folder, "Photos"));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");

            using (var dialog = new BrowseDialog(false))
            {
                TreeNode node = OpenFolder(dialog, name);
                // Without file browsing only folders are listed, so notes.txt is absent; the names
                // are sorted so the check does not depend on listing order.
                Assert.Equal(new[] { "Documents", "Photos" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            }
        }

        [Fact]
        public void FileBrowsingListsOnlyFilteredFiles()
        {
            string name = "browse_" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine("/tmp", name);
            Directory.CreateDirectory(Path.Combine(folder, "Images"));
            File.WriteAllText(Path.Combine(folder, "disk.img"), "x");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");

            using (var dialog = new BrowseDialog(true) { Filter = "*.img" })
            {
                TreeNode node = OpenFolder(dialog, name);
                // With Filter "*.img", folders and matching files are listed; ordinal order puts
                // "Images" before "disk.img" because uppercase letters sort first.
                Assert.Equal(new[] { "Images", "disk.img" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal));
            }
        }
    }
}
