namespace BriveDor.ViewModels.Restore
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using IDComponent.Utility;
    using IxteZo.RestoreModel;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.ViewModelServices;

    /// <summary>
    /// What the restore view calls on the grid: the pages of the search list, the item picked in
    /// it, the select-all box of the non-dedup trash list and the tree's load events.
    /// </summary>
    public partial class RestoreGridViewModel
    {
        /// <summary>Raised when a node is loaded, so the view widens the name column for its level.</summary>
        public event GridViewColumnWidthHandler GridViewColumnWidth;

        /// <summary>Raised whenever IsTreeLoading changes, with its new value.</summary>
        public event IsRestoreTreeLoadComplete IsRestoreTreeLoadCompleted;

        /// <summary>Items one search page holds, as RestoreSearch asks the engine for.</summary>
        private const int SearchPageSize = 1000;

        private string searchText = string.Empty;
        private string searchPath = "/";
        private SearchType searchType;
        private int searchPageIndex;

        private bool _toggleHeaderCheckboxState;
        public bool ToggleHeaderCheckboxState { get { return _toggleHeaderCheckboxState; } set { _toggleHeaderCheckboxState = value; RaisePropertyChanged("ToggleHeaderCheckboxState"); } }

        public void SetSelectedItem(object item)
        {
            SelectedItem = item as SearchResultModel;
        }

        /// <summary>Runs a new search from its first page.</summary>
        private async Task StartSearch(string text, string path, SearchType type)
        {
            searchText = text;
            searchPath = string.IsNullOrEmpty(path) ? "/" : path;
            searchType = type;
            searchPageIndex = 0;
            SearchPages = new System.Collections.Generic.List<string> { "0" };
            await RunSearch(0, false);
        }

        /// <summary>A page shorter than the page size is the last one, so there is no next page.</summary>
        public async void SearchNext()
        {
            if (SearchResultList == null || SearchResultList.Count < SearchPageSize)
                return;
            searchPageIndex++;
            if (searchPageIndex == SearchPages.Count)
                SearchPages.Add((int.Parse(SearchPages[searchPageIndex - 1]) + SearchPageSize).ToString());
            await RunSearch(2, false);
        }

        public async void SearchPrev()
        {
            if (searchPageIndex == 0)
                return;
            searchPageIndex--;
            await RunSearch(1, true);
        }

        /// <summary>Searches the current page; its items join SelectedItemsList as they are selected.</summary>
        private async Task RunSearch(int button, bool fromPrev)
        {
            IsCircularProgressVisible = true;
            RestoreSearch search = new RestoreSearch(searchText, searchPath, SearchPages[searchPageIndex], button, IsViewTrashClicked, new EVSGlobals(), SearchItemSelected, SearchItemDeselected);
            search.IsWimlibSearch = searchType == SearchType.Express;
            search.SelectedWimVersion = SelectedWimVersion;
            await search.cont_Search(searchType == SearchType.Local, SearchPages[searchPageIndex], string.Empty, fromPrev);
            SelectedItemsList.Clear();
            SearchResultList = search.SearchList ?? new ObservableCollection<SearchResultModel>();
            IsCircularProgressVisible = false;
        }

        private void SearchItemSelected(SearchResultModel item)
        {
            if (!SelectedItemsList.Contains(item))
                SelectedItemsList.Add(item);
            SelectedItemsListModeified?.Invoke();
        }

        private void SearchItemDeselected(SearchResultModel item)
        {
            SelectedItemsList.Remove(item);
            SelectedItemsListModeified?.Invoke();
        }

        /// <summary>The header box checks or unchecks every row of the non-dedup trash list.</summary>
        public void NonDedupTrashSelectAllCommandExecute(bool? isChecked)
        {
            foreach (NonDedupTrashFile item in RestoreViewModelService.Instance.RestoreVM.RestoreTrashHeaderVM.NonDedupFileInfo.Items)
                item.IsChecked = isChecked == true;
            ToggleHeaderCheckboxState = isChecked == true;
        }

        /// <summary>After a row is checked the header box stays checked only while every row is.</summary>
        public void NonDedupTrashUnSelectAllCommandExecute()
        {
            ToggleHeaderCheckboxState = RestoreViewModelService.Instance.RestoreVM.RestoreTrashHeaderVM.NonDedupFileInfo.Items.All(item => item.IsChecked);
        }
    }
}
