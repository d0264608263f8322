/*
 * Row container for TreeList that carries its TreeNode in Node, set during container preparation.
 * It turns arrow, plus, minus and space keys into expansion, navigation and check changes on that
 * node. Focus moves go through the owning tree's PendingFocusNode, so a target whose row is not
 * generated yet gets focus once generation completes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace TreeControls.Tree
{
	public class TreeListItem : ListViewItem, INotifyPropertyChanged
	{
		public TreeNode Node
		{
			get { return _node; }
			internal set
			{
				_node = value;
				// Raising PropertyChanged lets bindings on the container see the newly assigned
				// node.
				OnPropertyChanged("Node");
			}
		}
		private TreeNode _node;

		public TreeListItem() : base()
		{
		}

		/// <summary>
		/// Handled keys skip the ListView's default handling; with no node attached, keys pass
		/// straight through.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (Node != null)
			{
				switch (e.Key)
				{
					case Key.Right:
						e.Handled = true;
						// Right expands a collapsed, tagged non-file node and keeps focus on it;
						// otherwise it moves focus to the first child, if any.
						if (!Node.IsExpanded && Node.Tag!=null && Node.Tag.ResType!=TreeDetails.ResourceType.File)
						{
							Node.IsExpanded = true;
							ChangeFocus(Node);
						}
						else if (Node.Children.Count > 0)
						{
							TreeNode child = Node.Children[0];
							ChangeFocus(child);
						}
						break;
					case Key.Left:
						e.Handled = true;
						// Left collapses an expanded, expandable node; otherwise focus moves to
						// the parent.
						if (Node.IsExpanded && Node.IsExpandable)
						{
							Node.IsExpanded = false;
							ChangeFocus(Node);
						}
						else
						{
							TreeNode parent = Node.Parent;
							ChangeFocus(parent);
						}
						break;

					case Key.Subtract:
						e.Handled = true;
						Node.IsExpanded = false;
						ChangeFocus(Node);
						break;
					case Key.Add:
						e.Handled = true;
						Node.IsExpanded = true;
						ChangeFocus(Node);
						break;
					case Key.Space:
						e.Handled = true;
						// Indeterminate becomes unchecked; otherwise the state flips, so true
						// gives false and false gives true.
						bool? isChecked = Node.IsChecked == null ? false : new bool?(!Node.IsChecked.GetValueOrDefault());

						Node.IsChecked = isChecked;
						ChangeFocus(Node);

						break;
				}
			}

			if (!e.Handled)
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Records the target as pending first, then focuses its container if it already exists;
		/// otherwise the tree focuses it after containers are generated.
		/// </summary>
		private void ChangeFocus(TreeNode node)
		{
			TreeList tree = node.Tree;
			if (tree != null)
			{
				tree.PendingFocusNode = node;
				TreeListItem container =
					tree.ItemContainerGenerator.ContainerFromItem(node) as TreeListItem;
				if (container != null)
					container.Focus();
			}
		}

		public void BringToFocus(TreeNode node)
		{
			this.ChangeFocus(node);
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
