/*
 * Serves both as one trash row (a file or folder with size, count, modified date and reference id)
 * and as the list that holds such rows, with paging and selection over them. AddTrashItem turns
 * each tree entry into a child row and appends it to NonDedupTrashItems. ShowPagingCollection must
 * then be called to cut the current page out of that list and to refresh the start, end and total
 * counters that the previous and next flags read. Checking a row raises IsListViewItemChecked, and
 * the select-all flag pushes its value into every row. DeleteCheckedNodesFromList removes checked
 * rows and rebuilds the page.
 */
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TreeControls;
using Tree = TreeControls.Tree;

namespace BriveDor.ViewModels.Utility
{
    public class NonDedupFileInfo : BaseViewModel
    {
        /// <summary>
        /// Raised with the new checked state each time SelectedTrashItem is assigned, even when the
        /// value does not change.
        /// </summary>
        public delegate void ListViewItemChecked(bool isChecked);
        public event ListViewItemChecked IsListViewItemChecked;

        bool selectedTrashItem;
        public bool SelectedTrashItem
        {
            get
            {
                return selectedTrashItem;
            }
            set
            {
                selectedTrashItem = value;
                IsListViewItemChecked?.Invoke(value);
                RaisePropertyChanged("SelectedTrashItem");
            }
        }

        bool isSelectAllChecked = false;

        public bool IsSelectAllChecked
        {
            get
            {
                return isSelectAllChecked;
            }
            set
            {
                // The field is set first because the select-all loop reads it to set each row.
                isSelectAllChecked = value;
                NonDedupTrashSelectAllCommandExecute();
                RaisePropertyChanged("IsSelectAllChecked");
            }
        }

        bool isFolder;
        public bool IsFolder
        {
            get
            {
                return isFolder;
            }
            set
            {
                isFolder = value;
                RaisePropertyChanged("IsFolder");
            }
        }

        string fileName;
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        string fileSize;
        public string FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
                RaisePropertyChanged("FileSize");
            }
        }

        string formattedFileSize;
        public string FormattedFileSize
        {
            get
            {
                return formattedFileSize;
            }
            set
            {
                formattedFileSize = value;
                RaisePropertyChanged("FormattedFileSize");
            }
        }

        string refId;
        public string RefId
        {
            get
            {
                return refId;
            }
            set
            {
                refId = value;
                RaisePropertyChanged("RefId");
            }
        }

        string filesCount;
        public string FilesCount
        {
            get
            {
                return filesCount;
            }
            set
            {
                filesCount = value;
                RaisePropertyChanged("FilesCount");
            }
        }

        string dateModified;
        public string DateModified
        {
            get
            {
                return dateModified;
            }
            set
            {
                dateModified = value;
                RaisePropertyChanged("DateModified");
            }
        }

        string fullPath;
        public string FullPath
        {
            get
            {
                return fullPath;
            }
            set
            {
                // Unlike the other row properties, this one raises no change notification.
                fullPath = value;
            }
        }

        bool isPrevPageEnable;
        public bool IsPrevPageEnable
        {
            get
            {
                // Computed from StartPageCount on every read, so a value assigned through the
                // setter is replaced on the next read. A page that starts at the first row has no
                // previous page.
                if (StartPageCount == 1)
                {
                    isPrevPageEnable = false;
                }
                else
                {
                    isPrevPageEnable = true;
                }
                return isPrevPageEnable;
            }
            set
            {
                isPrevPageEnable = value;
                RaisePropertyChanged("IsPrevPageEnable");
            }
        }

        bool isNextPageEnabled;
        public bool IsNextPageEnabled
        {
            get
            {
                // Turns false once the last shown row is the last item. With an empty list both
                // counters are zero, so the result is false there too.
                if (EndPageCount == TotalItems)
                {
                    isNextPageEnabled = false;
                }
                else
                {
                    isNextPageEnabled = true;
                }
                return isNextPageEnabled;
            }
            set
            {
                isNextPageEnabled = value;
                RaisePropertyChanged("IsNextPageEnabled");
            }
        }

        /// <summary>
        /// Gets and sets prev button command.
        /// </summary>
        RelayCommand prevPageCommand;
        public RelayCommand PrevPageCommand
        {
            get
            {
                if (prevPageCommand == null)
                {
                    prevPageCommand = new RelayCommand(PrevButtonClick);
                }
                return prevPageCommand;
            }
            set { prevPageCommand = value; }
        }

        /// <summary>
        /// Method to invoke when prev page button clicked.
        /// </summary>
        void PrevButtonClick(object obj)
        {
            // The page number is not checked against the page range here. ShowPagingCollection
            // rebuilds the page from whatever number results.
            --CurrentPageNumber;
            ShowPagingCollection();
        }

        /// <summary>
        /// Gets and sets NEXT button command.
        /// </summary>
        RelayCommand nextPageCommand;
        public RelayCommand NextPageCommand
        {
            get
            {
                if (nextPageCommand == null)
                {
                    nextPageCommand = new RelayCommand(NextButtonClick);
                }
                return nextPageCommand;
            }
            set { nextPageCommand = value; }
        }
        
        void NextButtonClick(object obj)
        {
            // As with the previous button, the number is not bounded. Past the last page,
            // Calculate yields an empty page.
            ++CurrentPageNumber;
            ShowPagingCollection();
        }

        public RelayCommand NonDedupTrashSelectAllCommand { get; set; }

        ObservableCollection<NonDedupFileInfo> nonDedupTrashItems;
        public ObservableCollection<NonDedupFileInfo> NonDedupTrashItems
        {
            get
            {
                return nonDedupTrashItems;
            }
            set
            {
                nonDedupTrashItems = value;
            }
        }

        int _pageSize = 10;
        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                // Only a changed size is stored and announced. The current page is not rebuilt
                // until ShowPagingCollection runs.
                if (_pageSize != value)
                {
                    _pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }

        int startPageCount;
        public int StartPageCount
        {
            get
            {
                return startPageCount;
            }
            set
            {
                startPageCount = value;
                RaisePropertyChanged("StartPageCount");
                // Also announced so that bindings re-read the previous flag, whose getter derives
                // it from this value.
                RaisePropertyChanged("IsPrevPageEnable");
            }
        }

        int endPageCount;
        public int EndPageCount
        {
            get
            {
                return endPageCount;
            }
            set
            {
                endPageCount = value;
                RaisePropertyChanged("EndPageCount");
                // Announced for the same reason for the next flag, which compares this value with
                // TotalItems.
                RaisePropertyChanged("IsNextPageEnabled");
            }
        }

        public int CurrentPageNumber
        {
            get { return _currentPageNumber; }
            protected set
            {
                if (_currentPageNumber != value)
                {
                    _currentPageNumber = value;
                    RaisePropertyChanged("CurrentPageNumber");
                }
            }
        }
        int _currentPageNumber = 1;

        public int TotalPagesNumber
        {
            get
            {
                if (NonDedupTrashItems != null && PageSize > 0)
                {
                    // Integer ceiling of Count / PageSize. For example, 25 items with size 10 give
                    // (24 / 10) + 1 = 3. An empty list gives (-1 / 10) + 1 = 1, because C#
                    // division truncates toward zero.
                    return ((NonDedupTrashItems.Count - 1) / PageSize) + 1;
                }
                // Zero when there is no list or the size is not positive, which also keeps the
                // division above from dividing by zero.
                return 0;
            }
        }

        int totalItems = 0;
        public int TotalItems
        {
            get
            {
                return totalItems;
            }
            set
            {
                totalItems = value;
                RaisePropertyChanged("TotalItems");
            }
        }

        public NonDedupFileInfo()
        {
            NonDedupTrashItems = new ObservableCollection<NonDedupFileInfo>();
        }

        private void NonDedupTrashSelectAllCommandExecute()
        {
            // Each assignment goes through SelectedTrashItem, so the checked event fires once per
            // row.
            foreach (NonDedupFileInfo non in NonDedupTrashItems)
            {
                non.SelectedTrashItem = isSelectAllChecked;
            }
        }
        private string FormatSize(string bytes)
        {
            try
            {
                // Any failure to convert or parse the byte count yields "0" instead of an
                // exception.
                return ((Util.FormatSize(Int64.Parse(IDComponent.Utility.Util.ConvertToType("int64", bytes))))).ToString();
            }
            catch
            {
                return "0";
            }
        }        

        public ObservableCollection<NonDedupFileInfo> CurrentPageItems
        {
            get { return _currentPageItems; }
            private set
            {
                if (_currentPageItems != value)
                {
                    _currentPageItems = value;
                    RaisePropertyChanged("CurrentPageItems");
                }
            }
        }
        ObservableCollection<NonDedupFileInfo> _currentPageItems;

        protected void Calculate(int pageNumber)
        {
            // For page 2 with size 10, upperLimit is 20, and the filter keeps indexes above 9 and
            // below 20, that is rows 10 to 19. Page 1 keeps rows 0 to 9.
            var upperLimit = pageNumber * PageSize;

            // Each row is placed by the position IndexOf finds for it, which is the first matching
            // position in the full list.
            CurrentPageItems = new ObservableCollection<NonDedupFileInfo>(NonDedupTrashItems.Where(x => (NonDedupTrashItems.IndexOf(x) > (upperLimit - (PageSize + 1))) && NonDedupTrashItems.IndexOf(x) < upperLimit));
        }

        public void DeleteCheckedNodesFromList()
        {
            // CheckedItems is read once and is a separate list, so removing rows from
            // NonDedupTrashItems inside the loop does not disturb the enumeration. The null it
            // returns for an empty list is replaced by an empty list. CurrentPageItems must
            // already have been built by ShowPagingCollection.
            foreach (NonDedupFileInfo non in CheckedItems ?? new List<NonDedupFileInfo>())
            {
                NonDedupTrashItems.Remove(non);
                if (CurrentPageItems.Contains(non))
                {
                    CurrentPageItems.Remove(non);
                }
            }

            // A page left short is rebuilt from the full list. A page that is still full is
            // rebuilt too, since rows before it may have moved.
            if (CurrentPageItems.Count < PageSize)
            {
                // Example: with 21 rows, deleting the single row on page 3 leaves 20 rows and 2
                // pages. The page number moves back to 2, which shows rows 10 to 19.
                if (CurrentPageNumber > TotalPagesNumber)
                {
                    CurrentPageNumber = TotalPagesNumber;
                }
                ShowPagingCollection();
            }
            else
            {
                ShowPagingCollection();
            }
        }

        public List<NonDedupFileInfo> CheckedItems
        {
            get
            {
                // Returns null, not an empty list, when there are no rows at all. A list with rows
                // but none checked gives an empty list.
                if (NonDedupTrashItems.Count == 0)
                {
                    return null;
                }
                return NonDedupTrashItems.ToList().Where(x => x.SelectedTrashItem).ToList();
            }
        }

        public void AddTrashItem(Tree.TreeDetails details, NonDedupFileInfo dummyNonDedupFileInfo)
        {
            NonDedupFileInfo node = new NonDedupFileInfo();
            // Forward slashes in the tree name become backslashes.
            node.FileName = details.Name.Replace("/","\\");
            node.FullPath = details.FullPath;
            node.IsFolder = details.ResType.Equals(Tree.TreeDetails.ResourceType.FOLDER);            
            node.FileSize = details.Size;
            node.FormattedFileSize = FormatSize(details.Size);
            // The row's files count is taken from the entry's version field.
            node.FilesCount = details.Version;
            node.DateModified = details.ModifiedDate;
            node.RefId = details.RefId;
            // Inside the declaring class the event reads as a delegate, so the template row's
            // current handlers are copied. Delegates are immutable, so later changes to the
            // template's handlers do not reach this row.
            node.IsListViewItemChecked = dummyNonDedupFileInfo.IsListViewItemChecked;
            // The new row is not counted or paged until ShowPagingCollection runs.
            NonDedupTrashItems.Add(node);
        }

        internal void ShowPagingCollection()
        {
            Calculate(CurrentPageNumber);
            CalculatePagenationCount();
        }

        private void CalculatePagenationCount()
        {
            TotalItems = NonDedupTrashItems.Count();
            // Example: 25 rows on page 3 with size 10 give a start of 21. Since 20 + 10 exceeds
            // 25, the end is capped at 25, and the next flag turns false.
            StartPageCount = ((CurrentPageNumber - 1) * PageSize) + 1;

            if (StartPageCount - 1 + PageSize > TotalItems)
            {
                EndPageCount = TotalItems;
            }
            else
            {
                EndPageCount = StartPageCount - 1 + PageSize;
            }
        }
    }
}
