/*
 * A toggle that indents itself 16 pixels per node level and hides when its node cannot expand.
 * Clicking it flips the node's IsExpanded, then Refresh re-reads the node so IsChecked follows it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace TreeControls.Tree
{
	/// <summary>
	/// Expand/collapse button of a row; its Tag is the row's TreeNode
	/// </summary>
	public class RowExpander : ToggleButton
	{
		public RowExpander()
		{
			Width = 16;
			DataContextChanged += (s, e) => Refresh();
		}

		private TreeNode Node
		{
			get { return Tag as TreeNode; }
		}

		private void Refresh()
		{
			var node = Node;
			if (node == null)
				return;
			Margin = new Thickness(node.Level * 16, 0, 0, 0);
			Visibility = node.IsExpandable ? Visibility.Visible : Visibility.Hidden;
			IsChecked = node.IsExpanded;
		}

		protected override void OnClick()
		{
			var node = Node;
			if (node != null)
				node.IsExpanded = !node.IsExpanded;
			Refresh();
		}
	}
}
