namespace TreeControls.Tree
{
	/// <summary>
	/// The data behind a TreeList: loads children on expand and answers check-state questions.
	/// </summary>
	public interface ITreeModel
	{
		/// <summary>
		/// Load the children of parent (a TreeNode) and hand them to treeList.SetChildren/AddChildren
		/// </summary>
		void GetChildren(object parent, TreeList treeList, bool allowAddElement);

		/// <summary>
		/// Whether the item (a TreeDetails) can have children
		/// </summary>
		bool HasChildren(object parent);

		void GetCheckedItem(TreeNode currentItem, TreeList treeList);

		/// <summary>
		/// Check state remembered for a path (files as path:size): true, false or null to clear
		/// </summary>
		bool? IsItemPreviouslyChecked(string nodeLocation);

		bool IsNodeExpanded();
	}
}
