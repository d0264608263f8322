/*
 * A dialog that lists the folders of a network path as a tree, plus .img files when browsing for
 * files. DrawNetworkTree roots the tree at the connected path stored for a UNC, and child nodes
 * are filled lazily on expand. SelectedFolder maps the connected prefix back to the path the user
 * typed. That mapping comes from the static fields, which this class only reads.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IDComponent.Utility;

namespace Backup.Controls
{
    /// <summary>
    /// Browses the folders (and, for file browsing, the disk images) of a connected network path
    /// and returns the one picked, in the form the user entered the path.
    /// </summary>
    public class NetworkView : Form
    {
        public static string strNewUNC = string.Empty;
        public static string strUserEnteredPath = string.Empty;
        public static Dictionary<string, string> allUNCPaths = new Dictionary<string, string>();

        private readonly bool isFileBrowse;
        /// <summary>
        /// A backslash separator makes a node's FullPath a usable file system path.
        /// </summary>
        private readonly TreeView trvNetwork = new TreeView { Name = "trvNetwork", Dock = DockStyle.Fill, PathSeparator = @"\" };

        public NetworkView(bool isFileBrowse, bool showFolders, bool multiSelect)
        {
            this.isFileBrowse = isFileBrowse;
            trvNetwork.CheckBoxes = multiSelect;
            Text = "Network location";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 380);
            var pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK };
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(trvNetwork);
            Controls.Add(pnlButtons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            trvNetwork.BeforeExpand += (s, e) => FillNode(e.Node);
        }

        /// <summary>
        /// The picked folder or image, with the connected path turned back into the entered one.
        /// </summary>
        public string SelectedFolder
        {
            get
            {
                if (trvNetwork.SelectedNode == null)
                    return string.Empty;
                string path = trvNetwork.SelectedNode.FullPath;
                // Example: with strNewUNC \\host\x and strUserEnteredPath \\alias\x, a node at
                // \\host\x\docs returns \\alias\x\docs. If either field is empty, the tree path is
                // returned as it is.
                return string.IsNullOrEmpty(strNewUNC) || string.IsNullOrEmpty(strUserEnteredPath) ? path : path.Replace(strNewUNC, strUserEnteredPath);
            }
        }

        public void DrawNetworkTree(string unc)
        {
            trvNetwork.Nodes.Clear();
            // Falls back to the given UNC when no connected form is stored. The trailing backslash
            // is trimmed so children's FullPath does not get a doubled separator.
            string root = allUNCPaths.TryGetValue(unc, out string connected) ? connected : unc;
            TreeNode rootNode = trvNetwork.Nodes.Add(root.TrimEnd('\\'));
            FillNode(rootNode);
            rootNode.Expand();
        }

        private void FillNode(TreeNode node)
        {
            node.Nodes.Clear();
            string folder = Util.FixPath(node.FullPath);
            try
            {
                foreach (string dir in Directory.GetDirectories(folder))
                    node.Nodes.Add(Path.GetFileName(dir)).Nodes.Add(string.Empty);
                // Image files are added only in file-browse mode, after all folders. An unreadable
                // or denied folder leaves the node empty.
                if (isFileBrowse)
                    foreach (string image in Directory.GetFiles(folder, "*.img"))
                        node.Nodes.Add(Path.GetFileName(image));
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
        }
    }
}
