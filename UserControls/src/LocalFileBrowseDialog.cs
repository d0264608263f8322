using System.Collections.Generic;

namespace UserControls
{
    /// <summary>
    /// File picker on the local and network drives; Filter narrows the files listed.
    /// </summary>
    public class LocalFileBrowseDialog : SystemBrowseDialog
    {
        public LocalFileBrowseDialog() : base(true)
        {
        }

        public bool IsMultiSelect
        {
            get { return IsMultiSelectEnabled; }
            set { IsMultiSelectEnabled = value; }
        }

        /// <summary>
        /// Full paths of the files picked.
        /// </summary>
        public List<string> FileNames
        {
            get { return fileNames; }
        }
    }
}
