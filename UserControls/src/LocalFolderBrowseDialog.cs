namespace UserControls
{
    /// <summary>
    /// Folder picker on the local and network drives.
    /// </summary>
    public class LocalFolderBrowseDialog : SystemBrowseDialog
    {
        public LocalFolderBrowseDialog() : base(false)
        {
        }

        /// <summary>
        /// Full path of the folder picked; empty when none was picked or it no longer exists.
        /// </summary>
        public string SelectedFolder
        {
            get { return info == null ? string.Empty : info.FullName; }
        }
    }
}
