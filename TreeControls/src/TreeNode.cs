using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace TreeControls.Tree
{
	/// <summary>
	/// One row of a TreeList: its TreeDetails, children and tri-state check
	/// </summary>
	public class TreeNode : INotifyPropertyChanged
	{
		/// <summary>
		/// Children list that makes the owner the Parent of every node added
		/// </summary>
		public class NodeCollection : List<TreeNode>
		{
			private readonly TreeNode _owner;

			internal NodeCollection(TreeNode owner)
			{
				_owner = owner;
			}

			public new void Add(TreeNode node)
			{
				node.Parent = _owner;
				base.Add(node);
			}

			public new void Insert(int index, TreeNode node)
			{
				node.Parent = _owner;
				base.Insert(index, node);
			}
		}

		internal bool? _isChecked = false;
		private bool _isExpanded;
		private bool _isSelected;

		public TreeNode(TreeList tree, TreeDetails tag)
		{
			Tree = tree;
			Tag = tag;
			Children = new NodeCollection(this);
		}

		public TreeDetails Tag { get; private set; }
		public TreeList Tree { get; internal set; }
		public TreeNode Parent { get; private set; }
		public NodeCollection Children { get; private set; }
		public INotifyCollectionChanged ChildrenSource { get; internal set; }
		public bool HasChildren { get; internal set; }
		public bool IsExpandedOnce { get; set; }

		public ReadOnlyCollection<TreeNode> Nodes
		{
			get { return new ReadOnlyCollection<TreeNode>(Children); }
		}

		/// <summary>
		/// Depth below the hidden root (whose level is -1)
		/// </summary>
		public int Level
		{
			get { return Parent == null ? -1 : Parent.Level + 1; }
		}

		public int Index
		{
			get { return Parent == null ? -1 : Parent.Children.IndexOf(this); }
		}

		public bool IsExpandable
		{
			get { return HasChildren || Children.Count > 0; }
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (value != _isExpanded && Tree != null)
					Tree.SetIsExpanded(this, value);
			}
		}

		/// <summary>
		/// Set the expanded flag without loading or showing rows
		/// </summary>
		public void AssignIsExpanded(bool value)
		{
			_isExpanded = value;
			OnPropertyChanged("IsExpanded");
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public bool? IsChecked
		{
			get { return _isChecked; }
			set
			{
				SetIsChecked(value, true, true);
				if (Tree != null)
					Tree.SetIsChecked(this, value);
			}
		}

		/// <summary>
		/// Rows shown below this node when it is expanded, in display order
		/// </summary>
		public IEnumerable<TreeNode> AllVisibleChildren
		{
			get
			{
				foreach (var child in Children)
				{
					yield return child;
					if (child.IsExpanded)
						foreach (var sub in child.AllVisibleChildren)
							yield return sub;
				}
			}
		}

		public int VisibleChildrenCount
		{
			get { return AllVisibleChildren.Count(); }
		}

		/// <summary>
		/// Remove a child and, when shown, its rows
		/// </summary>
		public void RemoveChildAt(int index)
		{
			var child = Children[index];
			if (Tree != null)
				Tree.DropChildrenRows(child, true);
			Children.RemoveAt(index);
		}

		public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
		{
			_isChecked = value;
			if (updateChildren && value.HasValue)
				foreach (var child in Children)
					child.SetIsChecked(value, true, false);
			if (updateParent && Parent != null)
				Parent.VerifyCheckState();
			OnPropertyChanged("IsChecked");
		}

		/// <summary>
		/// Check state of a sync folder: unchecked when it or its parent is excluded, partly
		/// checked when an excluded folder lies below it
		/// </summary>
		public void SetIsChecked(TreeNode parent, TreeDetails tag, Dictionary<string, string> lst_SyncUnsel)
		{
			string path = tag.FullPath.TrimEnd('\\', '/');
			bool? value = true;
			if ((parent != null && parent._isChecked == false) || lst_SyncUnsel.ContainsKey(tag.FullPath) || lst_SyncUnsel.ContainsKey(path))
				value = false;
			else if (lst_SyncUnsel.Keys.Any(k => k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)))
				value = null;
			_isChecked = value;
			OnPropertyChanged("IsChecked");
		}

		private void VerifyCheckState()
		{
			if (Children.Count == 0)
				return;
			bool? state = Children[0]._isChecked;
			if (Children.Any(c => c._isChecked != state))
				state = null;
			SetIsChecked(state, false, true);
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
