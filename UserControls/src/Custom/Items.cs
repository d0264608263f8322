/*
 * Defines the tree items for a file browser. BaseItem stores each item's path, display strings,
 * icon, parent link, check state and flags, while each subclass decides what Name shows and what
 * happens when it is set. Image indexes are fixed per kind: root 0, directory 1 unless given,
 * folder 2 and file 3. Renaming a FolderItem or FileItem through Name or ItemName moves the item
 * on disk before ItemPath changes. RootItem, DirectoryItem and SpecialItem ignore renames.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;


namespace UserControls.Custom
{
	public abstract class BaseItem : TreeViewControl.Tree.IItem
	{
        private string _path = "";
        private string _size = "";
        private string _date = "";
		private Image _icon;
        private BaseItem _parent;
        private CheckState _checkState;
        private bool _isRoot;
        private int _imageindex;
		private bool isexcluded = false;
		/// <summary>
		/// New items start with IsDedup true, while the excluded and missing flags start false.
		/// </summary>
		private bool isDedup = true;

		private bool isMissing =false;

		public abstract string Name
        {
            get;
            set;
        }

        public string ItemPath
        {
            get { return _path; }
            set { _path = value; }
        }

        public Image Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public string Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public BaseItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public CheckState CheckState
        {
            get { return _checkState; }
            set { _checkState = value; }
        }

        public bool IsRoot
        {
            get { return _isRoot; }
            set { _isRoot = value; }
        }

        /// <summary>
        /// This forwards to the abstract Name. Setting ItemName on a file or folder therefore
        /// performs a disk move.
        /// </summary>
        public string ItemName
        {
            get { return Name; }
            set { Name = value;}
        }

        public int ImageIndex
        {
            get { return _imageindex; }
            set { _imageindex = value; }
        }

        public bool IsExcluded
        {
            get { return isexcluded; }
            set { isexcluded = value; }
        }

        public bool IsMissing
        {
            get { return isMissing; }
            set { isMissing = value; }
        }

        public bool IsDedup
        {
            get { return isDedup; }
            set { isDedup = value; }
        }
	}
}

namespace UserControls.Custom
{
	/// <summary>
	/// Represents a root items.
	/// </summary>
	public class RootItem : BaseItem
	{
        public RootItem(string name)
        {
            // The root's Name returns this path unchanged, so the path itself becomes its label.
            ItemPath = name;
            IsRoot = true;
            ImageIndex = 0;
        }

        public override string Name
        {
            get { return ItemPath; }
            set { }
        }
    }
}

namespace UserControls.Custom
{
	/// <summary>
	/// Represents a folder items.
	/// </summary>
	public class FolderItem : BaseItem
	{
        public override string Name
        {
            // Only the last path segment is shown; for example, a path ending in "docs\reports"
            // yields "reports".
            get { return System.IO.Path.GetFileName(ItemPath); }
            set
            {
                // The new name is placed in the same parent directory, so a path ending in
                // "docs\reports" renamed to "old" becomes "docs\old".
                string newname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ItemPath), value);
                // If the move throws, for example because the target already exists, the next line
                // does not run and ItemPath keeps the old path.
                System.IO.Directory.Move(ItemPath, newname);
                ItemPath = newname;
            }
        }
        public FolderItem(string name, BaseItem parent)
        {
            ItemPath = name;
            Parent = parent;
            ImageIndex=2;
        }

    }
}

namespace UserControls.Custom
{
	/// <summary>
	/// Represents a file items.
	/// </summary>
	public class FileItem : BaseItem
	{
        public override string Name
        {
            get { return System.IO.Path.GetFileName(ItemPath); }
            set
            {
                string newname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ItemPath), value);
                // This works like the folder rename but uses File.Move. ItemPath changes only
                // after the file has moved.
                System.IO.File.Move(ItemPath, newname);
                ItemPath = newname;
            }
        }
        public FileItem(string name, BaseItem parent)
        {
            ItemPath = name;
            Parent = parent;
            ImageIndex=3;
        }
    }
}

namespace UserControls.Custom
{
	/// <summary>
	/// Represents a directory item.
	/// </summary>
	public class DirectoryItem : BaseItem
	{
        public override string Name
        {
            // A directory item shows its full path as its name, and its empty setter makes it
            // impossible to rename.
            get { return ItemPath; }
            set {  }
        }
        public DirectoryItem(string name, BaseItem parent)
		{
			ItemPath = name;
			Parent = parent;
            ImageIndex = 1;
        }

        /// <summary>
        /// This overload lets the caller pick the icon in place of the default index 1.
        /// </summary>
        public DirectoryItem(string name, BaseItem parent, int imgindex)
        {
            ItemPath = name;
            Parent = parent;
            ImageIndex = imgindex;
        }
    }
}

namespace UserControls.Custom
{
	/// <summary>
	/// Represents a special folder item.
	/// </summary>
	public class SpecialItem : FolderItem
	{
        /// <summary>
        /// This is a second path kept alongside ItemPath; the display name is still taken from
        /// ItemPath.
        /// </summary>
        private string _splpath;

        public override string Name
        {
            
            get
            {
                // If GetFileName throws, the catch returns an empty name so displaying the item
                // does not fail.
                try
                {
                    return System.IO.Path.GetFileName(ItemPath);
                }
                catch
                {

                    return string.Empty;
                }
            }
            // The setter is empty, so a special folder cannot be renamed on disk through Name,
            // unlike its FolderItem base.
            set { }
        }

        public string SplPath
        {
            get { return _splpath; }
            set { _splpath = value; }
        }

        /// <summary>
        /// The base constructor sets ItemPath and Parent and gives the item folder image index 2.
        /// </summary>
        public SpecialItem(string name, BaseItem parent,string path)
            : base(name, parent)
        {
            SplPath = path;                        
        }        
    }
}
