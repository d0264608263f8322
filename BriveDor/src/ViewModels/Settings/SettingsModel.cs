/*
 * Represents one named entry in a selectable list and tracks whether it is a folder, whether it is
 * selected, whether it is being edited, and whether it is a non-editable exclude item. Each
 * property raises a change notification when it is set.
 */
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.Settings
{
    public class SettingsModel : BaseViewModel
    {
        /// <summary>
        /// SsSelected backs IsSelected. IsUnderEdit has no constructor parameter, so it starts
        /// false and changes only through its setter.
        /// </summary>
        private bool SsSelected;
        private bool isFolder;
        private string fileName;
        private bool isUnderEdit;
        private bool isNonEditableExcludeItem;

        public bool IsSelected
        {
            get { return SsSelected; }
            set
            {
                SsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        public bool IsFolder
        {
            get { return isFolder; }
            set
            {
                isFolder = value;
                RaisePropertyChanged("IsFolder");
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public bool IsUnderEdit
        {
            get { return isUnderEdit; }
            set
            {
                isUnderEdit = value;
                RaisePropertyChanged("IsUnderEdit");
            }
        }

        public bool IsNonEditableExcludeItem
        {
            get
            {
                return isNonEditableExcludeItem;
            }

            set
            {
                isNonEditableExcludeItem = value;
                RaisePropertyChanged("IsNonEditableExcludeItem");
            }
        }

        /// <summary>
        /// The constructor assigns through the properties rather than the fields, so each of the
        /// four raises PropertyChanged during construction. FileName is stored exactly as given.
        /// </summary>
        public SettingsModel(string fileName, bool isFolder = false,bool isSelected=false, bool isNonEditableExcludeItem = false)
        {
            this.FileName = fileName;
            this.IsFolder = isFolder;
            this.IsSelected = isSelected;
            this.IsNonEditableExcludeItem = isNonEditableExcludeItem;
        }
    }
}
