namespace BriveDor.ViewModels.Restore
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using BriveDor.ViewModels.BaseViewModels;

    /// <summary>Header of the trash view: on a non-dedup account the trash is a flat list of files.</summary>
    public class RestoreTrashHeaderViewModel : BaseViewModel
    {
        public NonDedupTrashFiles NonDedupFileInfo { get; } = new NonDedupTrashFiles();
    }

    /// <summary>The non-dedup trash listing and the items checked in it.</summary>
    public class NonDedupTrashFiles
    {
        public ObservableCollection<NonDedupTrashFile> Items { get; } = new ObservableCollection<NonDedupTrashFile>();

        public List<NonDedupTrashFile> CheckedItems
        {
            get { return Items.Where(x => x.IsChecked).ToList(); }
        }
    }

    public class NonDedupTrashFile
    {
        public string FullPath { get; set; }
        /// <summary>The path the version history of this item is asked for.</summary>
        public string FileName { get { return FullPath; } }
        /// <summary>Set while this item's versions are shown.</summary>
        public bool SelectedTrashItem { get; set; }
        public bool IsFolder { get; set; }
        public string FileSize { get; set; }
        public bool IsChecked { get; set; }
    }
}
