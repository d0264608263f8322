/*
 * Shows a lazily loaded tree as a flat ListView. Rows holds the visible nodes in display order and
 * is the ItemsSource, while an untagged, always-expanded root node holds the top level and is
 * never a row itself. Expanding a node for the first time asks the ITreeModel for its children
 * through GetChildren. The SetChildren and AddChildren overloads turn results into TreeNodes and
 * splice them into Rows after the parent's row; later expansions and collapses only insert or
 * remove rows for children already built. Shift-click range checking climbs from the anchor node
 * and the current node toward a common ancestor, checking the siblings that lie between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.IO;

namespace TreeControls.Tree
{
	public class TreeList : ListView, IDisposable
	{
        /// <summary>
        /// Last node whose children were set. A call with null children is accepted only for this
        /// node while it is collapsed, and for it the whole child list is reinserted rather than
        /// only the new children.
        /// </summary>
        protected TreeNode prevNode;
        /// <summary>
        /// Static, so SetChildren calls from every TreeList instance are serialized on one lock.
        /// </summary>
        protected static readonly object lockObject = new object();

        #region Members

        private ITreeModel _model;
        private TreeNode _root;
        /// <summary>
        /// Flattened visible nodes in display order; the same collection may be shared with other
        /// TreeList instances through SetItemSource or the copying constructor.
        /// </summary>
        internal ObservableCollectionAdv<TreeNode> Rows { get; private set; }
       /// <summary>
       /// Anchor for shift-click range checking in SetIsCheckedNodesInBetween.
       /// </summary>
       public TreeNode LastCheckedNode { get; set; }
        #endregion

        #region Events

        public event EventHandler TreelistLoaded;

        #endregion


        #region Properties

       
        public ITreeModel Model
        {
            get { return _model; }
            // Replacing the model discards every built node and row, then asks the new model for
            // the root's children; assigning null leaves the tree empty because GetChildren does
            // nothing without a model.
            set
            {
                _model = value;
                _root.Children.Clear();
                Rows.Clear();
                CreateChildrenNodes(_root);
            }
        }

        public TreeNode Root
        {
            get { return _root; }
        }

        public ReadOnlyCollection<TreeNode> Nodes
        {
            get { return Root.Nodes; }
        }

        /// <summary>
        /// Set by TreeListItem when the node to focus may not have a container yet; consumed and
        /// cleared once container generation finishes.
        /// </summary>
        internal TreeNode PendingFocusNode { get; set; }

        #endregion

        #region selected, checked



        public ICollection<TreeNode> SelectedNodes
        {
            // Returns a snapshot array, so later selection changes do not alter it.
            get { return SelectedItems.Cast<TreeNode>().ToArray(); }
        }

        /// <summary>
        /// Get checked nodes
        /// </summary>
        public ICollection<TreeNode> CheckedNodes
        {
            // Each row is expanded through CheckForCheckedNodes and Distinct removes nodes reached
            // twice, once as their own row and once through an indeterminate ancestor. For
            // example, an indeterminate folder row whose checked file child is also shown as a row
            // yields that file only once.
            get { return Rows.SelectMany(x => CheckForCheckedNodes(x)).Distinct().ToArray(); }
        }
        /// <summary>
        /// A fully checked non-directory node returns itself, an indeterminate node recurses into
        /// its children, and an unchecked or null node gives nothing; a fully checked directory
        /// contributes nothing itself. Any exception yields whatever was gathered so far.
        /// </summary>
        private IEnumerable<TreeNode> CheckForCheckedNodes(TreeNode node)
        {
            var lst = new List<TreeNode>();
            try
            {
                if(node==null || node.IsChecked==false)
                {
                    return lst;
                }
                if (node.IsChecked == true && node.Tag.ResType != TreeDetails.ResourceType.Directory)
                    lst.Add(node);
                else if (node.IsChecked==null)
                {
                    lst.AddRange(node.Children.SelectMany(x => CheckForCheckedNodes(x)));
                }
                return lst;
            }
            catch
            {
                return lst;
            }
        }
        /// <summary>
        /// Makes this list display another list's Rows and root, so both views share and change the
        /// same collection.
        /// </summary>
        public IEnumerable SetItemSource(TreeList list)
        {
            Rows = list.Rows;
            
            _root = list.Root;
            _root.IsExpanded = true;
            this.ItemsSource = Rows;
            return ItemsSource;
        }

        /// <summary>
        /// Get unchecked nodes
        /// </summary>
        public ICollection<TreeNode> UnCheckedNodes
        {
            // Includes indeterminate rows as well as unchecked ones.
            get { return Rows.Where(x => x.IsChecked == false || x.IsChecked == null).ToArray(); }
        }

        public TreeNode SelectedNode
        {
            get
            {
                // Only the first selected item is returned, or null when nothing is selected.
                if (SelectedItems.Count > 0)
                {
                    return SelectedItems[0] as TreeNode;
                }
                return null;
            }
        }

        #endregion

        #region Constraction

        /// <summary>
        /// The root has no tag and starts expanded so its children show at the top level; the
        /// StatusChanged subscription lets a pending focus request be applied after containers are
        /// generated.
        /// </summary>
        public TreeList()
            : base()
        {
            Rows = new ObservableCollectionAdv<TreeNode>();
            _root = new TreeNode(this, null);
            _root.IsExpanded = true;
            this.ItemsSource = Rows;
            ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        /// <summary>
        /// Shares the other list's Rows and root rather than copying them.
        /// </summary>
        public TreeList(TreeList _tree)
            : base()
        {
            Rows = _tree.Rows;
            _root = _tree._root;
            _root.IsExpanded = true;
            this.ItemsSource = Rows;
            ItemContainerGenerator.StatusChanged +=
                ItemContainerGeneratorStatusChanged;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing Rows also empties every other TreeList sharing this collection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorStatusChanged;
                Rows.Clear();
            }
        }

        #endregion

        #region Generate Containers

        /// <summary>
        /// Acts only once generation has finished; the pending node is cleared even when no
        /// container is found, so the request is not retried.
        /// </summary>
        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated &&
                PendingFocusNode != null)
            {
                var itemContainer =
                    ItemContainerGenerator.ContainerFromItem(PendingFocusNode) as TreeListItem;
                if (itemContainer != null)
                    itemContainer.Focus();
                PendingFocusNode = null;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListItem;
        }

        /// <summary>
        /// The container keeps the TreeNode for keyboard handling, while base preparation receives
        /// node.Tag, so the row's content comes from the TreeDetails; if either cast fails, base
        /// preparation is skipped.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (element as TreeListItem);
            var node = (item as TreeNode);
            if (container != null && node != null)
            {
                container.Node = item as TreeNode;
                base.PrepareContainerForItemOverride(element, node.Tag);
            }
        }

        #endregion

        /// <summary>
        /// Detaches the root from this list by giving it a fresh TreeList before the rows are
        /// cleared.
        /// </summary>
        public void ClearItems()
        {
            _root.Children.Clear();
            _root.Tree = new TreeList ();
            Rows.Clear();
        }

        /// <summary>
        /// Clear children of the root node in order to avoid double building of the tree, at least, for root nodes level-tree
        /// </summary>
        public void ClearRootNodeChildren()
        {
            // Applies only when the root has exactly one child, whose row stays at index 0; for
            // example, with six rows RemoveRange(1, 5) leaves just that row.
            if (_root.Children.Count == 1)
            {
                _root.Children[0].Children.Clear();
                Rows.RemoveRange(1, Rows.Count-1);
            }
        }
        /// <summary>
        /// Expand / collapse node implementation
        /// </summary>
        /// <param name="node">Node that needs expand or collapse</param>
        /// <param name="value">if true - node expanded, otherwise - node collapsed</param>
        public void SetIsExpanded(TreeNode node, bool value)
        {
            // setting isexpanded for single node
            if (value)
            {
                // The first expansion builds children through the model; later ones reinsert rows
                // for the children already built, avoiding another model request.
                if (!node.IsExpandedOnce)
                {
                    node.IsExpandedOnce = true;
                    node.AssignIsExpanded(value);
                    CreateChildrenNodes(node);
                }
                else
                {
                    
                    node.AssignIsExpanded(value);
                    CreateChildrenRows(node);
                    
                }
            }
            else
            {
                // collapse quick
                DropChildrenRows(node, false);
                // Rows are dropped before the node is marked collapsed; the node's own row stays.
                node.AssignIsExpanded(value);
            }
        }

        internal void SetIsChecked(TreeNode currentItem, bool? value)
        {
            // The check decision is delegated to the model, which receives the node and this list;
            // without a model nothing happens.
            if (Model != null)
            {
                Model.GetCheckedItem(currentItem, this);
            }
        }

        /// <summary>
        /// Mark the nodes between the recently checked node and the currentnode on shift+click
        /// </summary>
        /// <param name="currentNode">currently checked node</param>
        /// <param name="value">value of currently checked node</param>
        public void SetIsCheckedNodesInBetween(TreeNode currentNode,bool? value)
        {
            try
            {
                // Without an anchor, or when the current node has the anchor's FullPath, there is
                // no range. Only the anchor is set to value here, not the current node.
                if (LastCheckedNode == null)
                {
                    return;
                }
                if (currentNode.Tag.FullPath == LastCheckedNode.Tag.FullPath)
                { return; }
                TreeNode end = currentNode, start = LastCheckedNode;
                start.IsChecked = value;
                // Check for start or end node to be on same parent else goto parent till both have same parent
                var endL1Index = GetL1ParentIndex(end);
                var startL1Index = GetL1ParentIndex(start);
                // Under the same level-1 ancestor the order must be found by IsForward and the
                // deeper node passed first; different level-1 ancestors already give the order by
                // their indexes.
                if (endL1Index == startL1Index) // Both nodes are on same parent
                {
                    var isForward = IsForward(currentNode, LastCheckedNode);
                    if (end.Level >= start.Level)//if end node is deeper 
                    {
                        SetIsCheckedNodesInDifferentLevel(end, start, value, isForward, true);
                    }
                    else// if start node is deeper
                    {
                        SetIsCheckedNodesInDifferentLevel(start, end, value, isForward, false);
                    }
                }
                else
                {
                    var isForward = endL1Index > startL1Index;
                    SetIsCheckNodeParent(end, start, value, isForward);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Use this method when you need to check the siblings between 2 nodes when they are on different levels
        /// ex: 002x\Windows\servicing -> 002\Windows\winsxs\amd64
        /// </summary>
        /// <param name="end">Deeper node</param>
        /// <param name="start">lesser node</param>
        /// <param name="value"></param>
        /// <param name="isForward"></param>
        /// <param name="isEndDeep"></param>
        private void SetIsCheckedNodesInDifferentLevel(TreeNode end, TreeNode start, bool? value, bool isForward,bool isEndDeep)
        {
            try
            {
                // While one node is deeper, check its siblings on the side facing the other node,
                // then climb a level. The deeper node is the later one when it is the current node
                // going forward or the anchor going backward, so its earlier siblings [0, Index)
                // are checked; otherwise its later siblings [Index+1, Count). For example, a
                // deeper node at index 2 among 5 siblings checks indexes 0-1 in the first case and
                // 3-4 in the second.
                while (end.Level > start.Level)
                {
                    int i,total;
                    if ((isForward && isEndDeep) || (!isForward&&!isEndDeep))
                    {
                        i = 0;
                        total = end.Index;

                    }
                    else
                    {
                        i = end.Index + 1;
                        total = end.Parent.Children.Count;
                    }
                    SetIsCheckedSiblings(end, i, total, value);
                    end = end.Parent;
                }
                // Arguments are swapped back so the same-level pass gets the current node's side
                // as end and the anchor's side as start, matching isForward.
                if (isEndDeep)
                {
                    SetIsCheckedNodesinSameLevel(end, start, value, isForward);
                }
                else
                {
                    SetIsCheckedNodesinSameLevel(start, end, value, isForward);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Use this method when you need to check the siblings between 2 nodes when they are on different levels
        /// </summary>
        /// <param name="end">Deeper node</param>
        /// <param name="start">lesser node</param>
        /// <param name="value"></param>
        /// <param name="isForward"></param>
        private void SetIsCheckNodeParent(TreeNode end, TreeNode start, bool? value, bool isForward)
        {
            // Forward means the current node's level-1 ancestor comes later. Below level 1, the
            // current node's earlier siblings and the anchor's later siblings are checked at each
            // level; backward reverses both sides.
            while (end.Level > 1)//Checks for siblings only
            {
                var i = isForward ? 0 : end.Index + 1;
                var total = isForward ? end.Index : end.Parent.Children.Count;
                SetIsCheckedSiblings(end, i, total, value);
                end = end.Parent;
            }
            //Checks for level 1 nodes and set IsChecked when there is a difference in l1parents index 
            while (start.Level > 1)
            {
                var i = isForward ? start.Index + 1 : 0;
                var total = isForward ? start.Parent.Children.Count : start.Index;
                SetIsCheckedSiblings(start, i, total, value);
                start = start.Parent;
            }
            //Runs through the level 1 nodes that needs to checked between the 2 nodes
            var j = isForward ? start.Index + 1 : end.Index+1;
            var count = isForward ? end.Index : start.Index;
            for (; j < count; j++)
            {
                Root.Children[0].Children[j].IsChecked = value;
            }
        }
        /// <summary>
        /// Use this method when you need to check the siblings between 2 nodes when they are on same level
        /// </summary>
        /// <param name="end">Deeper node</param>
        /// <param name="start">lesser node</param>
        /// <param name="value"></param>
        /// <param name="isForward"></param>
        private void SetIsCheckedNodesinSameLevel(TreeNode end, TreeNode start, bool? value, bool isForward)
        {
            // Both nodes climb together until they share a parent. At each level, going forward
            // checks the siblings after start and before end; going backward checks the mirror
            // sides.
            while (end.Parent != start.Parent)
            {
                var i = isForward ? start.Index + 1 : 0;
                var total = isForward ? start.Parent.Children.Count : start.Index;
                SetIsCheckedSiblings(start, i, total, value);
                start = start.Parent;
                i = isForward ? 0 : end.Index + 1 ;
                total = isForward ? end.Index : end.Parent.Children.Count;
                SetIsCheckedSiblings(end, i, total, value);
                end = end.Parent;
            }
            // Siblings strictly between the two are checked, with start as the reference since
            // both now share a parent; for example, forward with start at 1 and end at 4 checks 2
            // and 3.
            var j = isForward ? start.Index + 1 : end.Index + 1;
            var count = isForward ? end.Index : start.Index ;
            SetIsCheckedSiblings(start, j, count, value);
        }
        /// <summary>
        /// Sets siblings of node in the half-open range [i, totalCount), leaving indeterminate
        /// siblings as they are; an empty or reversed range changes nothing.
        /// </summary>
        private void SetIsCheckedSiblings(TreeNode node,int i,int totalCount,bool? value)
        {
            while (i < totalCount)
            {
                if (node.Parent.Children[i].IsChecked != null)
                {
                    node.Parent.Children[i].IsChecked = value;
                }
                i++;
            }
        }
        /// <summary>
        /// Use this method to find the direction of shift click
        /// </summary>
        /// <param name="end"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        private bool IsForward(TreeNode end, TreeNode start)
        {
            try
            {
                // Brings both nodes up to siblings under one parent: the deeper one climbs until
                // the levels match, then they climb in turn. The result is true when the current
                // node comes after the anchor in that sibling order; any exception gives false.
                if (end.Level == start.Level)
                {
                    while(end.Parent != start.Parent)
                    {
                        start = start.Parent;
                        end = end.Parent;
                    }
                }
                else if (end.Level > start.Level)
                {
                    while (end.Parent != start.Parent)
                    {
                        if (end.Level == start.Level)
                        {
                            start = start.Parent;
                        }
                        else
                        {
                            end = end.Parent;
                        }
                    }
                }
                else if (end.Level<start.Level)
                {
                    while(end.Parent != start.Parent)
                    {
                        if (end.Level == start.Level)
                        {
                            end = end.Parent;
                        }
                        else
                        {
                            start = start.Parent;
                        }
                    }
                }
                return (end.Index > start.Index);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get the index of level-1 parent
        /// </summary>
        /// <param name="Node"></param>
        /// <returns></returns>
        private int GetL1ParentIndex(TreeNode Node)
        {
            // Climbs to level 1 and returns that ancestor's position among its siblings; a node
            // already at level 1 or above returns its own index.
            var parent = Node;
            while (parent.Level > 1)
            {
                parent = parent.Parent;
            }
            return parent.Index;
        }

        /// <summary>
        /// Create nodes for the child of the node
        /// </summary>
        /// <param name="node"></param>
        internal void CreateChildrenNodes(TreeNode node)
        {
            // The model is handed this list and whether the parent is a non-root node.
            GetChildren(node);
        }

        /// <summary>
        /// Create rows from existing children, without asking for new children (quick way)
        /// </summary>
        /// <param name="node"></param>
        private void CreateChildrenRows(TreeNode node)
        {
            // The root is never a row, so its index of -1 makes insertion start at row 0; a node
            // at row 3 gets its visible descendants from row 4. A node that is neither a row nor
            // the root gets nothing.
            var index = Rows.IndexOf(node);
            if (index >= 0 || node == _root)
            {
                var children = node.AllVisibleChildren.ToArray();
                Rows.InsertRange(index + 1, children);
            }
        }

        /// <summary>
        /// Drop children
        /// </summary>
        /// <param name="node"></param>
        /// <param name="removeParent"></param>
        internal void DropChildrenRows(TreeNode node, bool removeParent)
        {
            // Removes the visible descendants and, with removeParent, the node's own row too. For
            // example, a node at row 3 with 4 visible descendants removes rows 4-7, or rows 3-7
            // with removeParent.
            var index = Rows.IndexOf(node);
            if (index >= 0 || node == _root)
            {
                var count = node.VisibleChildrenCount;
                if (removeParent)
                    count++;
                else
                    index++;
                Rows.RemoveRange(index, count);
            }
        }

        protected void GetChildren(TreeNode parent)
        {
            if (Model != null)
                Model.GetChildren(parent, this,parent != Root);
        }

        /// <summary>
        /// The root always reports children; other nodes ask the model about their tag, and report
        /// none without a model.
        /// </summary>
        protected bool HasChildren(TreeNode parent)
        {
            if (parent == Root)
                return true;
            else
                return Model != null && Model.HasChildren(parent.Tag);
        }

        /// <summary>
        /// An index outside the current children appends the node. The row goes to rowIndex + index
        /// + 1, counting one row per earlier sibling; for example, a parent at row 2 and child
        /// index 1 gives row 4.
        /// </summary>
        internal void InsertNewNode(TreeNode parent, TreeDetails tag, int rowIndex, int index)
        {
            TreeNode node = new TreeNode(this, tag);
            if (index >= 0 && index < parent.Children.Count)
            {
                parent.Children.Insert(index, node);
            }
            else
            {
                
                index = parent.Children.Count;
                parent.Children.Add(node);
            }
            Rows.Insert(rowIndex + index + 1, node);
        }
        
        //============================= WimLib treelist
        public void SetChildren(TreeNode node, IEnumerable children, bool isWimlibTree = false)
        {
            // Builds a TreeNode per tag, restores its check state and inserts the rows, all under
            // the shared lock. Exceptions are swallowed and leave whatever was already added.
            try
            {
                lock (lockObject)
                {
                    if (children == null && (prevNode != node || node.IsExpanded))//Important check to handle hierarchy processing issues on fast clicking
                    {
                        return; //Return when children is null and not the last node is being rendered or the pendingnode is already processed
                    }

                   
                    var childCount = 0;
                    // The row just after the parent; the root is not a row, so its children start
                    // at row 0.
                    var index = Rows.IndexOf(node) + 1;
                    int rootchildCount = 0;
                    // Children already present are counted so that new rows go after them.
                    if (node.Children.Count > 0)
                    {
                        rootchildCount = node.Children.Count;
                    }

                    node.ChildrenSource = children as INotifyCollectionChanged;
                    var tempchildren = new List<TreeNode>();
                    foreach (TreeDetails tag in children ?? Enumerable.Empty<TreeDetails>())
                    {
                        var newNode = new TreeNode(this, tag);
                        newNode.HasChildren = HasChildren(newNode);
                        tempchildren.Add(newNode);
                        node.Children.Add(newNode);
                        // A fully checked parent passes its state down to each new child.
                        if (node._isChecked == true)
                        {
                            newNode.SetIsChecked(node._isChecked, true, false);
                        }

                        if (newNode.Parent != null)
                        {
                            // When the parent is not fully checked, the model's earlier state is
                            // looked up. Files are keyed by FullPath plus ":" and Size, other
                            // nodes by FullPath alone; true, false and null each map to a
                            // different SetIsChecked call.
                            if (newNode.Parent.IsChecked != true)
                            {
                                bool? SetValue = Model.IsItemPreviouslyChecked((newNode.Tag.ResType == TreeDetails.ResourceType.File) ? (newNode.Tag.FullPath + ":" + newNode.Tag.Size) : newNode.Tag.FullPath);
                                if (SetValue == true) //Set True
                                {
                                    newNode.SetIsChecked(true, false, false);
                                }
                                else if (SetValue == false) //Set False
                                {
                                    newNode.SetIsChecked(false, true, true);
                                }
                                else //Clear
                                {
                                    newNode.SetIsChecked(null, true, true);
                                }
                            }
                        }

                        childCount++;


                    }
                    // When the same collapsed node loads again, all its children are reinserted,
                    // including earlier ones; otherwise only the children built in this call.
                    var ChildNodesToAdd = (prevNode == node && !node.IsExpanded)?node.Children.ToList():tempchildren;
                    // A parent with no earlier children gets rows right after its own, with the
                    // loaded event or dispatcher wait run first. A parent that already has
                    // children gets them after those children, counting one row per existing
                    // child.
                    if (rootchildCount == 0)
                    {
                        if (index == 0)
                        {
                            if (ChildNodesToAdd[0].Tag.ResType == TreeDetails.ResourceType.Directory) //condition to have dummy empty tree invisible to user until the drives are loaded on startup
                            {
                                SetTreelistLoadedEvent(childCount, isWimlibTree);
                                Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                            }
                        }
                        else
                        { 
                            SetTreelistLoadedEvent(childCount,isWimlibTree);
                            Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                        }
                    }
                    else
                    {
                        index += rootchildCount;
                        Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                    }


                    // A tagless node with exactly one child loads that child's children at once,
                    // so a lone top-level entry opens on its own.
                    if (childCount == 1 && node.Tag == null)
                    {
                        GetChildren(node.Children.FirstOrDefault());
                    }

                    // The parent is marked expanded once its rows are in place.
                    node.AssignIsExpanded(true);
                    if (prevNode != node)
                    {
                        prevNode = node;
                    }
                    tempchildren.Clear();
                    tempchildren = null;
                    ChildNodesToAdd.Clear();
                    ChildNodesToAdd = null;
                    //Set IsExpandAll for Directories after dynamic loading
                    if (Model.IsNodeExpanded())
                    {
                        // When the model reports expand-all, each directory child is expanded as
                        // well.
                        foreach (var cNode in node.Children)
                        {
                            if (cNode.Tag.ResType == TreeDetails.ResourceType.Directory)
                                cNode.IsExpanded = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For ordinary trees, the event is raised only when this batch has at least 1000 children.
        /// For isWimlibTree, every count that is a multiple of 1000, including 0, waits on an empty
        /// Background-priority dispatcher call, so queued higher-priority work such as rendering
        /// runs first. Exceptions are ignored.
        /// </summary>
        private void SetTreelistLoadedEvent(int childCount, bool isWimlibTree)
        {
            try
            {

                if (!isWimlibTree && childCount >= 1000)
                {
                    TreelistLoaded?.Invoke(this, null);
                }
                if(isWimlibTree && childCount%1000==0)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                           new Action(delegate { }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like SetChildren, but takes prebuilt nodes and has no lock, no check-state restore, no
        /// loaded event, and does not mark the parent expanded. The same prevNode rule chooses
        /// between reinserting all children or only new ones.
        /// </summary>
        public void AddChildren(TreeNode parent, List<TreeNode> children)
        {
            try
            {
                if (children == null && (prevNode != parent || parent.IsExpanded))//Important check to handle hierarchy processing issues on fast clicking
                {
                    return; //Return when children is null and not the last node is being rendered or the pendingnode is already processed
                }

                // Row placement follows SetChildren: after the parent's row, or after its existing
                // children.
                var index = Rows.IndexOf(parent) + 1;
                int rootchildCount = 0;
                if (parent.Children.Count > 0)
                {
                    rootchildCount = parent.Children.Count;
                }
                parent.ChildrenSource = children as INotifyCollectionChanged;
                var tempchildren = new List<TreeNode>();
                foreach (TreeNode newNode in children ?? new List<TreeNode>())
                {
                    newNode.HasChildren = HasChildren(newNode);
                    tempchildren.Add(newNode);
                    parent.Children.Add(newNode);

                }
                var ChildNodesToAdd = (prevNode == parent && !parent.IsExpanded)?parent.Children.ToList():tempchildren;
                if (rootchildCount == 0)
                {
                    if (index == 0)
                    {
                        if (ChildNodesToAdd[0].Tag.ResType == TreeDetails.ResourceType.Directory) //condition to have dummy empty tree invisible to user until the drives are loaded on startup
                        {
                            Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                        }
                    }
                    else
                    {
                        Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                    }
                }
                else
                {
                    index += rootchildCount;
                    Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                }


                // children?.Count is null for null input, so the single-child auto-load only
                // follows a one-element list.
                if (children?.Count == 1 && parent.Tag == null)
                {
                    GetChildren(parent.Children.FirstOrDefault());
                }
                if (prevNode != parent)
                {
                    prevNode = parent;
                }
                tempchildren.Clear();
                tempchildren = null;
                ChildNodesToAdd.Clear();
                ChildNodesToAdd = null;
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Folder-only variant: file tags are skipped, each child's check state comes from its
        /// parent and lst_SyncUnsel, and rows always go directly after the parent's row with no
        /// offset for existing children.
        /// </summary>
        public void SetChildren(TreeNode node, List<TreeDetails> children,Dictionary<string,string> lst_SyncUnsel)
        {
            try
            {
                lock (lockObject)
                {
                    if (children == null && (prevNode != node || node.IsExpanded))//Important check to handle hierarchy processing issues on fast clicking
                    {
                        return; //Return when children is null and not the last node is being rendered or the pendingnode is already processed
                    }

                    var childCount = 0;
                    var index = Rows.IndexOf(node) + 1;
                    node.ChildrenSource = children as INotifyCollectionChanged;
                    var tempchildren = new List<TreeNode>();
                    foreach (TreeDetails tag in children ?? new List<TreeDetails>())
                    {
                        if (tag.ResType != TreeDetails.ResourceType.File)//To have only folders in treeview for syncing
                        {
                            var newNode = new TreeNode(this, tag);
                            
                            newNode.HasChildren = HasChildren(newNode);
                            tempchildren.Add(newNode);
                            node.Children.Add(newNode);
                            newNode.SetIsChecked(node, tag, lst_SyncUnsel);

                            childCount++;
                        }

                    }
                    var ChildNodesToAdd = (prevNode == node && !node.IsExpanded)?node.Children.ToList():tempchildren;
                    Rows.InsertRange(index, ChildNodesToAdd.ToArray());
                    if (childCount == 1 && node.Tag == null)
                    {
                        GetChildren(node.Children.FirstOrDefault());
                    }
                    node.AssignIsExpanded(true);
                    if (prevNode != node)
                    {
                        prevNode = node;
                    }
                    tempchildren.Clear();
                    tempchildren = null;
                    ChildNodesToAdd.Clear();
                    ChildNodesToAdd = null;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs only when CheckedNodes finds a checked non-directory node. Fully checked rows are
        /// then removed from Rows and from their parent's children, but the node whose FullPath is
        /// "/" is kept and unchecked instead; remaining indeterminate rows are reset afterwards.
        /// Exceptions are rethrown unchanged.
        /// </summary>
        public void DeleteCheckedItems()
        {
            try
            { 
                if (CheckedNodes.Count > 0)
                {
                    var checkedNodes = Rows.Where(x => x.IsChecked.GetValueOrDefault()).ToList();
                    foreach (TreeNode node in checkedNodes)
                    {
                            if (node.Tag.FullPath.Equals("/") == false)
                            {
                                if (Rows.Contains(node))
                                {
                                    Rows.Remove(node);
                                }
                                if (node.Parent != null)
                                {
                                    if (node.Children != null)
                                    {
                                        node.Parent.Children.Remove(node);
                                    }
                                }
                            }
                            else
                            {
                                node.IsChecked = false;
                            }
                    }
                    ClearCheckedItems();//Clear the remaining child directory nodes which are checked, as there is a delay in GUI update
                }
                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sets every indeterminate row to unchecked, looking each one up again in Rows.
        /// </summary>
        private void ClearCheckedItems()
        {
            var remainingItemsToDelete = Rows.Where(x => x.IsChecked == null).ToList();
            foreach (var node in remainingItemsToDelete)
            {
                Rows.Where(x => x.Equals(node)).FirstOrDefault().IsChecked = false;
            }
        }
        /// <summary>
        /// Removes fully checked rows from the node upward, then sets the first ancestor that is
        /// not fully checked to unchecked.
        /// </summary>
        private void RemoveParentIfNecessary(TreeNode node)
        {
            while (node.IsChecked == true)
            {
                Rows.Remove(node);
                node = node.Parent;
            }
            if (node.IsChecked == false || node.IsChecked == null)
            {
                node.IsChecked = false;
            }
        }
        /// <summary>
        /// When the node has children, removes Children.Count - 1 rows starting after position
        /// node.Index.
        /// </summary>
        private void RemoveChildren(TreeNode node)
        {
            if (node.HasChildren)
            {
                Rows.RemoveRange(node.Index + 1, node.Children.Count - 1);
            }
        }
    }
}
