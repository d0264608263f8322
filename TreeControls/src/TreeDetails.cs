namespace TreeControls.Tree
{
	/// <summary>
	/// The item shown by a TreeNode: one device, folder or file of a backup tree
	/// </summary>
	public class TreeDetails
	{
		// 0 = device, 1 = folder, 2 = file (as the restore models read them)
		public enum ResourceType
		{
			Device = 0,
			Folder = 1,
			File = 2,
			Directory,
			Documents,
			RootDir,
			Root,
			ServerRoot,
			// upper-case names used by the Hyper-V restore tree
			DEVICE = Device,
			FOLDER = Folder,
			FILE = File
		}

		public string Name { get; set; }
		public string FullPath { get; set; }
		public ResourceType ResType { get; set; }
		public string Size { get; set; }
		public string FormattedSize { get; set; }
		public string Version { get; set; }
		public string ModifiedDate { get; set; }
		public string RefId { get; set; }
		public string Indexes { get; set; }
		public string Wlib { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
