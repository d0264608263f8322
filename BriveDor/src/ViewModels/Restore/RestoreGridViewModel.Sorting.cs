/*
 * Sorts the restore tree view by the chosen column and direction, and moves the selection when a
 * letter key is typed. SortRestoreTree starts at the first top-level node, and SortTree walks the
 * tree depth-first. At each level SortTree puts sorted folders ahead of sorted files and hands the
 * result to AddTreeItems. AddTreeItems swaps the node's children on the UI context. SortColumn
 * maps the localized header text held in SortByColumnName to an internal key through
 * keyValuePairs, then picks one of the nested comparers. Each comparer treats any failure as
 * equality, so a bad value never stops a sort.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Utility;
using IxteZo.RestoreModel;
using TreeControls.Tree;
using System.Web;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        #region Public Static Variables
        /// <summary>
        /// Static, so every instance shares these lists. Each list starts with one element.
        /// </summary>
        public static List<string> SearchPages = new List<string> { "0" };
        public static List<string> SearchRefIds = new List<string> { "0" };
        public static List<string> SearchFrestypes = new List<string> { "" };
        #endregion

        #region Private Methods

        /// <summary>
        /// Only the subtree under the first top-level node is sorted; any other top-level siblings
        /// keep their order. The checks make an empty or missing root a silent no-op.
        /// </summary>
        public void SortRestoreTree()
        {
            try
            {
                if (_treeList.Root != null && _treeList.Root.Children != null && _treeList.Root.Children.Count>0 && _treeList.Root.Children[0]!=null)
                {
                    var selectedNode = _treeList.Root.Children[0];
                    SortTree(selectedNode);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));
            }
        }
        /// <summary>
        /// Post-order: each child's subtree is sorted before this node's own children are
        /// reordered. A leaf returns at once.
        /// </summary>
        private void SortTree(TreeNode treeNode)
        {
            try
            {
                if (treeNode.Children.Count == 0)
                    return;

                #region Sort child nodes

                foreach (var child in treeNode.Children)
                {
                    SortTree(child);
                }
                #endregion

                #region sort all folders

                // Folders and files are sorted separately and then joined, so folders always come
                // first. For example, children [b.txt, Zed/, a.txt, Alpha/] sorted by name
                // ascending become [Alpha/, Zed/, a.txt, b.txt].
                var folders = treeNode.Children.Where(n => n.Tag.ResType == TreeDetails.ResourceType.Folder).ToList();
                folders = SortColumn(folders);
                #endregion

                #region sort all files
                // CompareSizes returns 0 for any pair that involves a folder. Since OrderBy is
                // stable, a size sort leaves folders in their incoming order and reorders only
                // this file list.
                var files = treeNode.Children.Where(n => n.Tag.ResType == TreeDetails.ResourceType.File).ToList();
                files = SortColumn(files);
                #endregion

                #region Combine and update treeview

                // Only Folder and File children are collected, and this combined list is what
                // AddTreeItems puts back as the node's children.
                folders.AddRange(files);
                AddTreeItems(treeNode, folders);
                #endregion
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));
            }
        }
        /// <summary>
        /// Replaces parent's children with the given list in that order, then walks down and
        /// re-attaches each grandchild list the same way. An empty or null list leaves the parent
        /// untouched, so its existing children are not removed.
        /// </summary>
        private void AddTreeItems(TreeNode parent, List<TreeNode> children)
        {
            try
            {
                #region Validation

                if (parent == null || children == null || children.Count == 0)
                {
                    return;
                }
                #endregion
                #region Clear old child

                // Removing at index 0 a fixed number of times empties the collection without an
                // index shifting under a forward loop. The count is captured first because
                // Children shrinks on each removal.
                var count = parent.Children.Count;
                for (int i = 0; i < count; i++)
                {
                    parent.RemoveChildAt(0);
                }
                #endregion
                #region Expanding the parent node

                // A node that was expanded before but is collapsed now is opened while its
                // children are added, then closed again at the end, so the user sees the same
                // expanded state as before.
                bool flag = false;
                if (parent.IsExpandedOnce)
                {
                    if (!parent.IsExpanded)
                    {
                        flag = true;
                        parent.IsExpanded = true;
                    }
                }
                #endregion
                #region Add new child

                // SynchronizationContext.Send blocks until the delegate has run on the UI context,
                // so the tree has its new children before the loop below reads them.
                uiContext.Send(x => _treeList.AddChildren(parent, children), null);
                #endregion
                #region finding and soritng all parents in newly added children

                for (int i = 0; i < children.Count; i++)
                {
                    if (children[i].Children != null && children[i].Children.Count > 0)
                    {
                        // ToList takes a snapshot first. The recursive call clears
                        // children[i].Children before adding, which would empty the list it was
                        // handed if it were the live collection.
                        AddTreeItems(children[i], children[i].Children.ToList());
                    }

                }
                #endregion
                // Restores the collapsed state only when this call opened the node.
                if (flag)
                {
                    parent.IsExpanded = false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));
            }
        }
        /// <summary>
        /// On any exception, such as a SortByColumnName with no entry in keyValuePairs, the error
        /// is logged and the list is returned in its input order. A translated key outside the four
        /// cases also falls through unchanged.
        /// </summary>
        private List<TreeNode> SortColumn(List<TreeNode> nodeList)
        {
            try
            {
                // SortByColumnName holds header text. It is looked up as-is, so it must match one
                // of the lowercased localized headers to reach a case.
                switch (keyValuePairs[SortByColumnName])
                {
                    case "name":
                        {
                            // Descending order uses the same comparer through OrderByDescending
                            // rather than a reversed comparer. Ties, including pairs the comparer
                            // could not read, stay in input order either way.
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareTreeNodeNames()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareTreeNodeNames()).ToList();
                            break;
                        }
                    case "size":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareSizes()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareSizes()).ToList();
                            break;
                        }
                    case "date modified":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareModifiedDates()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareModifiedDates()).ToList();
                            break;
                        }
                    case "version":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareVersions()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareVersions()).ToList();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));
            }
            return nodeList;
        }
        /// <summary>
        /// Does for TreeDetails what SortColumn does for TreeNode. Here SortByColumnName is matched
        /// against the internal keys directly, without the keyValuePairs translation, and any other
        /// value returns the list unchanged. A null or empty list returns before the try block.
        /// </summary>
        private List<TreeDetails> SortTreeDetails(List<TreeDetails> nodeList)
        {
            if (nodeList == null || nodeList.Count == 0)
                return nodeList;
            try
            {
                switch (SortByColumnName)
                {
                    case "name":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareTreeDetailNames()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareTreeDetailNames()).ToList();
                            break;
                        }
                    case "size":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareTreeDetailSizes()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareTreeDetailSizes()).ToList();
                            break;
                        }
                    case "date modified":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareTreeDetailModifiedDates()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareTreeDetailModifiedDates()).ToList();
                            break;
                        }
                    case "version":
                        {
                            nodeList = (IsAscendingSort)
                                                ? nodeList.OrderBy(item => item, new CompareTreeDetailVersions()).ToList()
                                                : nodeList.OrderByDescending(item => item, new CompareTreeDetailVersions()).ToList();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));
            }
            return nodeList;
        }
        /// <summary>
        /// Type-ahead selection: finds the next item after the current selection whose name starts
        /// with the key's character, ignoring case, and wraps around to earlier items if none
        /// follows.
        /// </summary>
        internal void HandleKeyPressed(System.Windows.Input.Key key)
        {
            try
            {
                string keyString = key.ToCharString();

                // Keys with no character form, such as arrows or modifiers, are ignored.
                if (string.IsNullOrEmpty(keyString))
                    return;

                TreeNode selectedNode = _treeList.SelectedItem as TreeNode;
                // With nothing selected, IndexOf gives -1, so the first loop scans from index 0
                // and the wrap-around loop below does not run.
                int start = _treeList.Items.IndexOf(selectedNode);
                for (int i = start + 1; i < _treeList.Items.Count; i++)
                {
                    TreeNode item = _treeList.Items[i] as TreeNode;

                    if (item != null && item.Tag.Name.StartsWith(keyString, StringComparison.OrdinalIgnoreCase))
                    {
                        // Scrolling first brings the matched row into view before it becomes the
                        // selection.
                        _treeList.ScrollIntoView(_treeList.Items[i]);
                        _treeList.SelectedItem = item;
                        return;
                    }
                }

                // Wrap-around pass over items that come before the current selection, from index 1
                // up to but not including start.
                for (int i = 1; i < start; i++)
                {
                    TreeNode item = _treeList.Items[i] as TreeNode;

                    if (item != null && item.Tag.Name.StartsWith(keyString, StringComparison.OrdinalIgnoreCase))
                    {
                        _treeList.ScrollIntoView(_treeList.Items[i]);
                        _treeList.SelectedItem = item;
                        return;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                //Ignore this exception
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));

            }
        }
        #endregion

        #region Comparer classes
        /// <summary>
        /// Maps lowercased localized column headers to the internal sort keys that SortColumn
        /// switches on. It is filled once, when the type is first initialized, so it reflects the
        /// localization active at that moment. The four strings must differ once lowercased,
        /// because a duplicate key makes the collection initializer throw.
        /// </summary>
        private static Dictionary<string, string> keyValuePairs = new Dictionary<string, string>() {
                                                                                                {LocalizationUtility.GetLocalizationString("MAINUI_BCKUPSET_HEADER_DATEMODIFIED").ToLowerInvariant(),"date modified"},
                                                                                                {LocalizationUtility.GetLocalizationString("LBL_MAINUI_VERSION").ToLowerInvariant(),"version"},
                                                                                                {LocalizationUtility.GetLocalizationString("MAINUI_BCKUPSET_HEADER_SIZE").ToLowerInvariant(),"size"},
                                                                                                {LocalizationUtility.GetLocalizationString("LBLNAME").ToLowerInvariant(),"name"}
                                                                                             };
        /// <summary>
        /// Case-insensitive name order. Any exception, such as a missing Tag, makes the pair
        /// compare as equal.
        /// </summary>
        public class CompareTreeNodeNames : IComparer<TreeNode>
        {
            public int Compare(TreeNode node1, TreeNode node2)
            {
                try
                {
                    // The true argument makes the comparison ignore case, so "alpha" and "Alpha"
                    // compare as 0 and keep their relative order.
                    return string.Compare(node1.Tag.Name, node2.Tag.Name, true);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        public class CompareTreeDetailNames : IComparer<TreeDetails>
        {
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                try
                {
                    return string.Compare(node1.Name, node2.Name, true);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Orders files by size, as converted to bytes from FormattedSize by GetSizeinBytes.
        /// Folders always compare equal to everything.
        /// </summary>
        public class CompareSizes : IComparer<TreeNode>
        {
            public int Compare(TreeNode node1, TreeNode node2)
            {
                int returnVal = 0;
                try
                {
                    if (node1.Tag.ResType == TreeDetails.ResourceType.Folder ||
                        node2.Tag.ResType == TreeDetails.ResourceType.Folder)
                        return 0;

                    // Each size string is converted once per comparison in each branch. A
                    // conversion failure falls to the catch and leaves the result at 0.
                    if (IDComponent.Utility.Util.GetSizeinBytes(node1.Tag.FormattedSize) > IDComponent.Utility.Util.GetSizeinBytes(node2.Tag.FormattedSize))
                    {
                        returnVal = 1;
                    }
                    else if (IDComponent.Utility.Util.GetSizeinBytes(node1.Tag.FormattedSize) < IDComponent.Utility.Util.GetSizeinBytes(node2.Tag.FormattedSize))
                    {
                        returnVal = -1;
                    }
                }
                catch
                {
                    //unreported error, make no changes during exception
                }
                return returnVal;
            }
        }
        public class CompareTreeDetailSizes : IComparer<TreeDetails>
        {
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                int returnVal = 0;
                try
                {
                    if (node1.ResType == TreeDetails.ResourceType.Folder ||
                        node2.ResType == TreeDetails.ResourceType.Folder)
                        return 0;

                    if (IDComponent.Utility.Util.GetSizeinBytes(node1.FormattedSize) > IDComponent.Utility.Util.GetSizeinBytes(node2.FormattedSize))
                    {
                        returnVal = 1;
                    }
                    else if (IDComponent.Utility.Util.GetSizeinBytes(node1.FormattedSize) < IDComponent.Utility.Util.GetSizeinBytes(node2.FormattedSize))
                    {
                        returnVal = -1;
                    }
                }
                catch
                {
                    //unreported error, make no changes during exception
                }
                return returnVal;
            }
        }
        /// <summary>
        /// Parses both ModifiedDate strings with DateTime.Parse under the current culture and
        /// compares the results. If either parse fails, the pair counts as equal.
        /// </summary>
        public class CompareModifiedDates : IComparer<TreeNode>
        {
            public int Compare(TreeNode node1, TreeNode node2)
            {
                try
                {
                    DateTime a = DateTime.Parse(node1.Tag.ModifiedDate);
                    return a.CompareTo(DateTime.Parse(node2.Tag.ModifiedDate));
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        public class CompareTreeDetailModifiedDates : IComparer<TreeDetails>
        {
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                try
                {
                    DateTime a = DateTime.Parse(node1.ModifiedDate);
                    return a.CompareTo(DateTime.Parse(node2.ModifiedDate));
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Compares versions as integers, not text: "10" sorts after "9", where a string comparison
        /// would put it first. A non-numeric or null version makes the pair equal.
        /// </summary>
        public class CompareVersions : IComparer<TreeNode>
        {
            public int Compare(TreeNode node1, TreeNode node2)
            {
                int i;
                try
                {
                    i = int.Parse(node1.Tag.Version);
                    // The parsed first value is reused to hold the comparison result: -1, 0 or 1.
                    i = i.CompareTo(int.Parse(node2.Tag.Version));
                }
                catch (Exception)
                {
                    i = 0;
                }
                return i;
            }
        }
        public class CompareTreeDetailVersions : IComparer<TreeDetails>
        {
            public int Compare(TreeDetails node1, TreeDetails node2)
            {
                int i;
                try
                {
                    i = int.Parse(node1.Version);
                    i = i.CompareTo(int.Parse(node2.Version));
                }
                catch (Exception)
                {
                    i = 0;
                }
                return i;
            }
        }
        #endregion
    }
}
