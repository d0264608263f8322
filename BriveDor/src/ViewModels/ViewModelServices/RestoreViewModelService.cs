/*
 * Acts as one shared hub for the restore screen. Callers reach it through Instance, and it
 * forwards settings and requests to the tree view models held by RestoreVM, picking the target by
 * an AuthListType value. Many members only raise an event so that subscribed views can resize
 * grids, refresh trees, or show messages or progress; raising does nothing when nobody has
 * subscribed. Other methods send restore work, checked-item queries and restore-set naming to the
 * online, express, wimlib-local, trash or generic tree model. RestoreVM must be assigned before
 * any member that dereferences it is used, and each catch block writes to the UI trace and
 * continues or returns a fallback instead of rethrowing.
 */
namespace BriveDor.ViewModels.ViewModelServices
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Client.Utility;
    using IDComponent.Utility;
    using IxteZo.RestoreModel;
    using BriveDor.ViewModels.BaseViewModels;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.Utility;
    using TreeControls.Tree;
    #endregion Using

    /// <summary>
    /// class : RestoreViewModelService.
    /// Description : this service class is used to access members in RestoreViewModel.
    /// </summary>
    public sealed partial class RestoreViewModelService : BaseViewModel
    {
        /// <summary>
        /// Logger built once in the constructor; most catch blocks write through it, while several
        /// methods go through ObjUtil instead.
        /// </summary>
        private Util objUtil;
        /// <summary>
        /// Instance of RestoreViewModel.
        /// </summary>
        public Restore.RestoreViewModel RestoreVM;

        /// <summary>
        /// private variable for LhsVisible.
        /// </summary>
        private bool isLHSGridVisible;
        /// <summary>
        /// Gets or sets a value indicating whether the LHS Grid is visible..
        /// </summary>
        /// <value><c>true</c> if LHS grid is visible; otherwise, <c>false</c>.</value>
        public bool IsLHSGridVisible
        {
            get
            {
                return this.isLHSGridVisible;
            }

            set
            {
                // The value is stored and forwarded to HideLHSGrid on every set, even when it has
                // not changed, so assigning the same value notifies subscribers again.
                this.isLHSGridVisible = value;
                if (HideLHSGrid != null)
                    HideLHSGrid(value);
            }
        }

        /// <summary>
        /// IsSearchGridEnable.
        /// </summary>
        private bool isSearchGridEnable;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is search grid enable.
        /// </summary>
        /// <value><c>true</c> if this instance is search grid enable; otherwise, <c>false</c>.</value>
        public bool IsSearchGridEnable
        {
            get
            {
                return this.isSearchGridEnable;
            }

            set
            {
                // Pushes the flag to the online, express and wimlib-local tree models but not to
                // RestoreTreeVM. RestoreVM and those three models must be non-null, since this
                // setter has no try/catch.
                this.isSearchGridEnable = value;
                RestoreVM.RestoreOnlineTreeVM.IsSearchListViewEnabled = value;
                RestoreVM.RestoreExpressTreeVM.IsSearchListViewEnabled = value;
                RestoreVM.RestoreWimlibLocalTreeVM.IsSearchListViewEnabled = value;
            }
        }

        /// <summary>
        /// restore Back Button Clicked.
        /// </summary>
        private bool isRestoreBackButtonClicked;

        private ComboBoxItemDeviceID localRestoreOptionsSelectedMachine;

        public delegate void LocalRestoreMachineSelectionChangedHandler(ComboBoxItemDeviceID localRestoreOptionsSelectedMachine);
        public event LocalRestoreMachineSelectionChangedHandler LocalRestoreMachineSelectionChangedEvent;

        public ComboBoxItemDeviceID LocalRestoreOptionsSelectedMachine
        {
            get { return localRestoreOptionsSelectedMachine; }
            set
            {
                // The event fires only when a different value is assigned; assigning the current
                // value again is ignored.
                if (localRestoreOptionsSelectedMachine != value)
                {
                    localRestoreOptionsSelectedMachine = value;
                    if (LocalRestoreMachineSelectionChangedEvent != null)
                        LocalRestoreMachineSelectionChangedEvent(localRestoreOptionsSelectedMachine);
                }
            }
        }
        /// <summary>
        /// Refresh tree delegate.
        /// </summary>
        public delegate void RefreshTreeHandler();
        /// <summary>
        /// public event for RefreshTree.
        /// </summary>
        public event RefreshTreeHandler RefreshTree;
        /// <summary>
        /// Subscribers receive the provider name from RaiseRefreshAIRestore unchanged.
        /// </summary>
        public delegate void RefreshAIRestoreTreeHandler(string providerName);
        /// <summary>
        /// public event for RefreshAIRestoreTree.
        /// </summary>
        public event RefreshAIRestoreTreeHandler RefreshAIRestoreTree;
        public delegate void DeviceListRecieved();
        /// <summary>
        /// public event for DeviceListRecieved.
        /// </summary>
        public event DeviceListRecieved DeviceListRecievedHandler;

        public delegate void IsTreeServerDeleteCompleted(bool IsTreeDeleteCompleted);
        /// <summary>
        /// public event for IsTreeServerDeleteCompleted.
        /// </summary>
        public event IsTreeServerDeleteCompleted IsTreeServerDeleteCompletedEvent;

        public delegate void SearchDeleteFromContextMenu();
        public event SearchDeleteFromContextMenu SearchDeleteContext;

        public delegate void TreeViewContextOpening(bool isContxtSeachMenu);
        public event TreeViewContextOpening OnTreeViewContextOpening;

        public delegate void IsShareCommandRaised();
        /// <summary>
        /// public event for IsShareCommandRaised.
        /// </summary>
        public event IsShareCommandRaised IsShareCommandRaisedEvent;

        /// <summary>
        /// selected wimlib restore snapshot version
        /// </summary>
        public Dictionary<string, string> WimVersions = new Dictionary<string, string>();

        public delegate void RestoreMessageEvent(string Message, bool visible);

        public event RestoreMessageEvent RestoreMessageEventRaised;

        public delegate void IsAnyItemChecked(bool isChecked);
        public event IsAnyItemChecked IsAnyItemCheckedEventRaised;

        /// <summary>
        /// To fetch the selected version
        /// </summary>
        string selectedWimVersion = String.Empty;
        /// <summary>
        /// The getter does not return what was set: it maps the stored key through WimVersions via
        /// GetWimVersionTicks. For example, with WimVersions["A"] = "B", setting "A" makes the
        /// getter return "B", while an empty key or a key missing from the dictionary reads back as
        /// an empty string.
        /// </summary>
        public string SelectedWimVersion
        {
            get
            {
                return GetWimVersionTicks(selectedWimVersion);
            }

            set
            {
                // Assigning the same key again returns early, so the wimlib tree and the search
                // header are updated only on a real change; both receive the raw key, not the
                // mapped value.
                if (selectedWimVersion == value)
                    return;
                selectedWimVersion = value;
                RestoreVM.RestoreWimlibLocalTreeVM.SelectedWimVersion = value;
                RestoreVM.SearchResultHeaderVM.SelectedVersion = value;
            }
        }

        /// <summary>
        /// The setter raises change notification only when a different collection instance is
        /// assigned; items added to the existing collection are reported by the
        /// ObservableCollection itself.
        /// </summary>
        private ObservableCollection<string> wimlibVersionList = new ObservableCollection<string>();
        public ObservableCollection<string> WimlibVersionList
        {
            get
            {
                return wimlibVersionList;
            }

            set
            {
                if (wimlibVersionList != value)
                {
                    wimlibVersionList = value;
                    RaisePropertyChanged("WimlibVersionList");
                }
            }
        }

        /// <summary>
        /// variable to hold snapshotselecteddate.
        /// </summary>
        private DateTime? mSnapshotSelectedDateyVar;

        /// <summary>
        /// Backing field for IsVersionUIVisible; it starts false, so the version view counts as
        /// closed until the setter runs.
        /// </summary>
        private bool isVersionUIVisible = false;
        public delegate void PreviousVersionViewHandler();
        public event PreviousVersionViewHandler PreviousVersionViewClosed;
        public event PreviousVersionViewHandler PreviousVersionViewOpened;

        /// <summary>
        /// Getter Setter for the SnapshotSelectedDate.
        /// </summary>
        public DateTime? SnapshotSelectedDate
        {
            get
            {
                return this.mSnapshotSelectedDateyVar;
            }

            set
            {
                this.mSnapshotSelectedDateyVar = value;
            }
        }

        /// <summary>
        /// Delegate HideLHSGridHandler.
        /// </summary>
        /// <param name="showLHS">if set to <c>true</c> [show LHS].</param>
        public delegate void HideLHSGridHandler(bool showLHS);

        /// <summary>
        /// Event HideLHSGrid.
        /// </summary>
        public event HideLHSGridHandler HideLHSGrid;

        public bool IsVersionUIVisible {
            get
            {
                return isVersionUIVisible;
            }
            set
            {
                // Opening the version view disables the online tree, because the flag is negated,
                // and closing re-enables it. The tree is updated before the opened or closed event
                // is raised, so handlers see the new enable state.
                isVersionUIVisible = value;
                setTreeViewEnable(!value, AuthListType.OnlineTreeview);
                if (value == true)
                {
                    if (PreviousVersionViewOpened != null)
                    {
                        PreviousVersionViewOpened();
                    }
                    // The restore option follows the version view: enabled while the view is open,
                    // disabled once it closes.
                    RestoreVM.IsRestoreOptionEnabled = true;
                }
                else
                {
                    if (PreviousVersionViewClosed != null)
                    {
                        PreviousVersionViewClosed();
                    }
                    RestoreVM.IsRestoreOptionEnabled = false;
                }

                // Notification is raised on every set, including when the value is unchanged.
                RaisePropertyChanged("IsVersionUIVisible");
            }
        }

        public delegate void ShowProgressMainGridHandler(bool isShow);
        /// <summary>
        /// Event ShowProgressMainGrid :
        /// show or hide the progress Grid.
        /// </summary>
        public event ShowProgressMainGridHandler ShowProgressMainGrid;

        #region TREE_RESIZE
        public delegate void BackButtonHandler(bool isBackButtonClicked);

        /// <summary>
        /// Event BackButtonClickEvent :
        /// resize the restore tree
        /// </summary>
        public event BackButtonHandler BackButtonClickEvent;

        public delegate void RaiseExpandProgressHandler(bool expand);
        public event RaiseExpandProgressHandler ExpandProgress;

        /// <summary>
        /// This handler returns a value. GetTreeItemsCount reads the result of invoking it, which
        /// for a multicast delegate is the last subscriber's return value.
        /// </summary>
        public delegate int GetTreeItemsCountHandler(AuthListType type);
        public event GetTreeItemsCountHandler GetTreeItemsCountEvent;
        #endregion TREE_RESIZE
        /// <summary>
        /// Prevents a default instance of the <see cref="RestoreViewModelService"/> class from being created.
        /// Private constructor for singleton class.
        /// </summary>
        private RestoreViewModelService()
        {
            // The private constructor leaves Instance as the only way to get the service. The Util
            // is built from the global log and exe paths plus the current profile name with
            // special characters stripped.
            this.objUtil = new Util(GlobalOp.sLogPath, GlobalOp.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }
        private static readonly object padlock = new object();

        private static RestoreViewModelService instance = null;

        /// <summary>
        /// Function Instance : Returns the instance of RestoreViewModel singleton class.
        /// </summary>
        public static RestoreViewModelService Instance
        {
            get
            {
                // Double-checked locking: the unlocked check skips the lock once the instance
                // exists, and the second check inside the lock stops two threads that both saw
                // null from each creating an instance.
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new RestoreViewModelService();
                        }
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// Raises RefreshTree synchronously for whatever subscribers are attached at that moment;
        /// with none, nothing happens.
        /// </summary>
        public void RefreshTreeViewExecute()
        {
            if (RefreshTree != null)
                RefreshTree();
        }

        /// <summary>
        /// Refreshs the device list.
        /// </summary>
        public async void RefreshComboDeviceList()
        {
            try
            {
                // Requests the online tree's device list with the second argument set to true.
                // Because the method is async void, callers get no Task to observe, so the catch
                // below is the only handler for a failure in GetDeviceList.
                await this.RestoreVM.RestoreCommonHeaderVM.GetDeviceList(AuthListType.OnlineTreeview, true);
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshComboDeviceList: " + ex.Message.ToString());
            }
        }

        public void DeviceListRecievedExecute()
        {
            if (DeviceListRecievedHandler != null)
            {
                DeviceListRecievedHandler();
            }
        }
        public void IsTreeServerDeleteCompletedExecute(bool IsTreeDeleteCompleted)
        {
            if (IsTreeServerDeleteCompletedEvent != null)
                IsTreeServerDeleteCompletedEvent(IsTreeDeleteCompleted);
        }
        public void setTreeViewEnable(bool enable, AuthListType restoreType)
        {
            try
            {
                // Only OnlineTreeview targets the online tree; every other type, including local,
                // wimlib and trash, sets RestoreTreeVM's flag.
                if (restoreType.Equals(AuthListType.OnlineTreeview))
                {
                    this.RestoreVM.RestoreOnlineTreeVM.Istreeenabled = enable;
                }
                else
                {
                    this.RestoreVM.RestoreTreeVM.Istreeenabled = enable;
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.setTreeViewEnable: " + ex.Message.ToString());
            }
        }

        public void SetTreeLoading(AuthListType restoreType, bool value)
        {
            try
            {
                // Only the online tree's loading flag is set; for any other type this call does
                // nothing.
                if (restoreType.Equals(AuthListType.OnlineTreeview))
                {
                    this.RestoreVM.RestoreOnlineTreeVM.IsTreeLoading = value;
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.SetTreeLoading: " + ex.Message.ToString());
            }
        }

        public bool GetTreeLoading(AuthListType restoreType)
        {
            try
            {
                if (restoreType.Equals(AuthListType.OnlineTreeview))
                {
                    return this.RestoreVM.RestoreOnlineTreeVM.IsTreeLoading;
                }
                else
                {
                    return this.RestoreVM.RestoreTreeVM.IsTreeLoading;
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.GetTreeLoading: " + ex.Message.ToString());
                // On failure the result falls back to RestoreTreeVM's loading flag, the same
                // source the non-online branch reads.
                return this.RestoreVM.RestoreTreeVM.IsTreeLoading;
            }
        }

        public void IsShareCommandRaisedExecute()
        {
            if (IsShareCommandRaisedEvent != null)
                IsShareCommandRaisedEvent();
        }
        public void IsTreeContextMenuOpeningRaised(bool isContxtName)
        {
            if (OnTreeViewContextOpening != null)
                OnTreeViewContextOpening(isContxtName);
        }
        /// <summary>
        /// Restores the Subview Message Visibility
        /// </summary>
        public void RestoreMessageEventExecute(string message, bool visible)
        {
            if (RestoreMessageEventRaised != null)
                RestoreMessageEventRaised(message, visible);
        }
        public void ContextMenuDeleteSearchExecute()
        {
            if (SearchDeleteContext != null)
                SearchDeleteContext();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is restore back button clicked].
        /// </summary>
        /// <value><c>true</c> if [is restore back button clicked]; otherwise, <c>false</c>.</value>
        public bool IsRestoreBackButtonClicked
        {
            get
            {
                return this.isRestoreBackButtonClicked;
            }

            set
            {
                // Only true is acted on. Setting false neither clears the flag nor raises the
                // event, and each true assignment raises BackButtonClickEvent(true) again.
                if (value)
                {
                    isRestoreBackButtonClicked = true;
                    if (BackButtonClickEvent != null)
                    {
                        this.BackButtonClickEvent(true);
                    }
                }
            }
        }
        private BackupSetType selectedWimRestoreOption;
        /// <summary>
        /// Plain stored value with no notification or side effects.
        /// </summary>
        public BackupSetType SelectedWimRestoreOption { get => selectedWimRestoreOption; set => selectedWimRestoreOption = value; }

        /// <summary>
        /// Gets the wim version ticks.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public string GetWimVersionTicks(string dateTime)
        {
            try
            {
                // Null or empty keys return an empty string at once. A key not found in
                // WimVersions, or a failing lookup, also yields an empty string, so callers cannot
                // tell a missing version from no selection.
                if (string.IsNullOrEmpty(dateTime))
                    return string.Empty;
                if (WimVersions.ContainsKey(dateTime))
                    return WimVersions[dateTime];
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in " + this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message.ToString());
            }
            return string.Empty;
        }

        public string IsSearchGridEnabled(AuthListType authList, bool isChecked = true)
        {
            // The result starts as "/" and the selected item's path or name is appended; for
            // example, a selected node with FullPath "docs/a.txt" gives "/docs/a.txt". For a type
            // other than online or snapshot, or when a step throws before the append, the bare "/"
            // is returned.
            var filePath = "/";
            try
            {
                if (authList.Equals(AuthListType.OnlineTreeview) || authList.Equals(AuthListType.SnaphotTreeview))
                {
                    // With the online search grid off, the tree is used. The branch is picked by
                    // RestoreVM.restoreType rather than by the authList argument, and the root's
                    // check is cleared before the selected node takes isChecked.
                    if (!this.RestoreVM.RestoreOnlineTreeVM.IsSearchGridEnabled)
                    {
                        if (RestoreVM.restoreType == AuthListType.SnaphotTreeview)
                        {
                            this.RestoreVM.RestoreTreeVM._treeList.Root.IsChecked = false;
                            this.RestoreVM.RestoreTreeVM._treeList.SelectedNode.IsChecked = isChecked;
                            filePath += this.RestoreVM.RestoreTreeVM._treeList.SelectedNode.Tag.FullPath.ToString();
                        }
                        else
                        {
                            this.RestoreVM.RestoreOnlineTreeVM._treeList.Root.IsChecked = false;
                            this.RestoreVM.RestoreOnlineTreeVM._treeList.SelectedNode.IsChecked = isChecked;
                            filePath += this.RestoreVM.RestoreOnlineTreeVM._treeList.SelectedNode.Tag.FullPath.ToString();
                        }
                    }
                    else
                    {
                        (this.RestoreVM.RestoreOnlineTreeVM.SearchResultList.Where(a => a.OrigName == this.RestoreVM.RestoreOnlineTreeVM.SelectedItem.OrigName)).FirstOrDefault().IsSelected = isChecked;
                        // In search mode the item is found in SearchResultList by matching
                        // OrigName with the selected item. Its IsSelected mirrors isChecked, and
                        // it is added to the selection only when checking; nothing here removes it
                        // when unchecking.
                        filePath += this.RestoreVM.RestoreOnlineTreeVM.SelectedItem.OrigName;
                        if (isChecked)
                        {
                            this.RestoreVM.RestoreOnlineTreeVM.AddItemToSelection(this.RestoreVM.RestoreOnlineTreeVM.SearchResultList.Where(a => a.OrigName == this.RestoreVM.RestoreOnlineTreeVM.SelectedItem.OrigName).FirstOrDefault());
                        }
                    }
                }
                else
                {
                    return filePath;
                }
                return filePath;
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.IsSearchGridEnabled: " + ex.Message.ToString());
                return filePath;
            }
        }

        public List<string> GetRestroreList(AuthListType authListType, string VersionNo, string size, string wlib = "0", string lmdUnixSeconds = "")
        {
            // Trash lists depend on storage. An optimized database for the current user, or a
            // dedup server, uses the generic tree. Otherwise the checked non-dedup items are
            // formatted here: folders as their full path, files as path, colon and size, e.g.
            // "x/y.txt:120".
            if (authListType.Equals(AuthListType.TrashTreeview))
            {
                if (this.ObjUtil.IsOptimizedDB(CurrentUserData.Username) || UtilDedup.Instance.IsDedupServer)
                    return RestoreVM.RestoreTreeVM.GetRestoreSetList(VersionNo, size);
                else
                {
                    return RestoreVM.RestoreTrashHeaderVM.NonDedupFileInfo.CheckedItems.Select(X => X.IsFolder ? X.FullPath : X.FullPath + ":" + X.FileSize).ToList<string>();
                }
            }
            else if (authListType.Equals(AuthListType.OnlineTreeview))
            {
                // Only the online tree receives the wlib and lmdUnixSeconds arguments; the other
                // branches pass just VersionNo and size.
                return RestoreVM.RestoreOnlineTreeVM.GetRestoreSetList(VersionNo, size, wlib, lmdUnixSeconds);
            }
            else if (authListType.Equals(AuthListType.LocalTreeview))
            {
                return RestoreVM.RestoreExpressTreeVM.GetRestoreSetList(VersionNo, size);
            }
            else if(authListType.Equals(AuthListType.WimlibLocalTreeview))
            {
                return RestoreVM.RestoreWimlibLocalTreeVM.GetRestoreSetList(VersionNo, size);
            }
            else
            {
                // Any other type, including SnaphotTreeview, falls back to the generic restore
                // tree.
                return RestoreVM.RestoreTreeVM.GetRestoreSetList(VersionNo, size);
            }
        }

        /// <summary>
        /// Gets the name of the restroreFileSet.
        /// </summary>
        /// <param name="RestoreType">Type of the restore.</param>
        /// <returns></returns>
        public string GetrestoreFileSetName(AuthListType RestoreType)
        {
            string retVal = "";
            try
            {
                // Matches on the lowercased enum name, so each case must use the exact member
                // spelling, such as "snaphottreeview". OnlineTreeview has no case and gets
                // "RestoreSetData" through default.
                switch (RestoreType.ToString().ToLowerInvariant())
                {
                    case "snaphottreeview":
                        retVal = "ListViewRestoreSet";
                        break;
                    // Uses the same optimized-DB or dedup test as GetRestroreList, so the set name
                    // stays paired with the list built for the trash.
                    case "trashtreeview":
                        if (this.ObjUtil.IsOptimizedDB(CurrentUserData.Username) || UtilDedup.Instance.IsDedupServer)
                            retVal = "ListViewRestoreSet";
                        else
                        {
                            retVal = "LocalRestoreSet";
                        }
                        break;
                    case "localtreeview":
                        retVal = "LocalRestoreSet";
                        break;
                    case "wimliblocaltreeview":
                        retVal = "WLocalRestoreSet";
                        break;
                    default:
                        retVal = "RestoreSetData";
                        break;
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.GetrestoreFileSetName: " + ex.Message.ToString());
            }
            // retVal stays empty only if the switch throws, which can happen only in the trash
            // storage check.
            return retVal;
        }
        internal async Task RestoreNow(string restoreLocation, bool isRestoreToOrigChecked, AuthListType restoreType)
        {
            try
            {
                // For the online, express and wimlib trees, any running search is marked finished
                // and the search list disabled before the restore is awaited. Other types go
                // straight to RestoreTreeVM with their search flags untouched.
                if (restoreType.Equals(AuthListType.OnlineTreeview))
                {
                    this.RestoreVM.RestoreOnlineTreeVM.IsSearchInProgress = false;
                    this.RestoreVM.RestoreOnlineTreeVM.IsSearchListViewEnabled = false;
                    await this.RestoreVM.RestoreOnlineTreeVM.RestoreNow(restoreLocation, isRestoreToOrigChecked);
                }
                else if (restoreType.Equals(AuthListType.LocalTreeview))
                {
                    this.RestoreVM.RestoreExpressTreeVM.IsSearchInProgress = false;
                    this.RestoreVM.RestoreExpressTreeVM.IsSearchListViewEnabled = false;
                    await this.RestoreVM.RestoreExpressTreeVM.RestoreNow(restoreLocation, isRestoreToOrigChecked);
                }
                else if (restoreType.Equals(AuthListType.WimlibLocalTreeview))
                {
                    this.RestoreVM.RestoreWimlibLocalTreeVM.IsSearchInProgress = false;
                    this.RestoreVM.RestoreWimlibLocalTreeVM.IsSearchListViewEnabled = false;
                    await this.RestoreVM.RestoreWimlibLocalTreeVM.RestoreNow(restoreLocation, isRestoreToOrigChecked);
                }
                else
                {
                    await this.RestoreVM.RestoreTreeVM.RestoreNow(restoreLocation, isRestoreToOrigChecked);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from a tree's RestoreNow are logged and not rethrown, so the returned
                // Task completes normally even when the restore fails.
                this.objUtil.Write_UITrace("Error in RestoreGridViewModel.RestoreNow: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Gets the count of the checked items.
        /// </summary>
        /// <param name="restoreType">Type of the restore.</param>
        /// <param name="objUtil">The object util.</param>
        /// <returns></returns>
        internal int GetCheckedItesmCount(AuthListType restoreType, Util objUtil)
        {
            int checkedItemsCount = 0;
            try
            {
                // Uses the objUtil parameter, not the field, for both the optimized-DB test and
                // logging. Trash counts come from the generic tree or the non-dedup list by the
                // same test as GetRestroreList. Online counts the online tree, and every other
                // type counts the generic tree, which is also the fallback after an error.
                if (restoreType.Equals(AuthListType.TrashTreeview))
                {
                    if (objUtil.IsOptimizedDB(CurrentUserData.Username) || UtilDedup.Instance.IsDedupServer)
                    {
                        checkedItemsCount = this.RestoreVM.RestoreTreeVM._treeList.CheckedNodes.Count;
                    }
                    else
                    {
                        checkedItemsCount = this.RestoreVM.RestoreTrashHeaderVM.NonDedupFileInfo.CheckedItems.Count;
                    }
                }
                else if (restoreType.Equals(AuthListType.OnlineTreeview))
                {
                    checkedItemsCount = this.RestoreVM.RestoreOnlineTreeVM._treeList.CheckedNodes.Count;
                }
                else
                {
                    checkedItemsCount = this.RestoreVM.RestoreTreeVM._treeList.CheckedNodes.Count;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestoreGridViewModel.GetCheckedItesmCount: " + ex.Message.ToString());
                checkedItemsCount = this.RestoreVM.RestoreTreeVM._treeList.CheckedNodes.Count;
            }
            return checkedItemsCount;
        }

        /// <summary>
        /// Gets the checked items.
        /// </summary>
        /// <param name="restoreType">Type of the restore.</param>
        /// <returns></returns>
        internal ICollection<TreeNode> GetCheckedItems(AuthListType restoreType)
        {
            // No try/catch, so exceptions from a null RestoreVM or tree reach the caller. Only
            // OnlineTreeview reads the online tree; trash, local and wimlib types all read
            // RestoreTreeVM.
            if (restoreType.Equals(AuthListType.OnlineTreeview))
            {
                return this.RestoreVM.RestoreOnlineTreeVM._treeList.CheckedNodes;
            }
            else
            {
                return this.RestoreVM.RestoreTreeVM._treeList.CheckedNodes;
            }
        }

        /// <summary>
        /// Deletes the checked items.
        /// </summary>
        /// <param name="restoreType">Type of the restore.</param>
        internal void DeleteCheckedItems(AuthListType restoreType)
        {
            // Uses the same online-versus-generic split as GetCheckedItems, also without a
            // try/catch.
            if (restoreType.Equals(AuthListType.OnlineTreeview))
            {
                this.RestoreVM.RestoreOnlineTreeVM._treeList.DeleteCheckedItems();
            }
            else
            {
                this.RestoreVM.RestoreTreeVM._treeList.DeleteCheckedItems();
            }
        }
        public void UpdateRestoreTree(AuthListType restoreType)
        {
            // Same split: only OnlineTreeview refreshes the online tree's snapshot details, and
            // all other types refresh RestoreTreeVM.
            if (restoreType.Equals(AuthListType.OnlineTreeview))
            {
                this.RestoreVM.RestoreOnlineTreeVM.ChangeSnapshotDetailsExecute();
            }
            else
            {
                this.RestoreVM.RestoreTreeVM.ChangeSnapshotDetailsExecute();
            }
        }

        /// <summary>
        /// Issearchs the list view enabled.
        /// </summary>
        /// <param name="restoreType">Type of the restore.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void IsSearchListViewEnabled(AuthListType restoreType, bool value)
        {
            // For the online tree, the data-restoring and search-in-progress flags are also reset
            // to false whatever value is passed; the generic tree gets only the list flag.
            if (restoreType.Equals(AuthListType.OnlineTreeview))
            {
                this.RestoreVM.RestoreOnlineTreeVM.IsSearchListViewEnabled = value;
                this.RestoreVM.RestoreOnlineTreeVM.IsDataRestoring = false;
                this.RestoreVM.RestoreOnlineTreeVM.IsSearchInProgress = false;
            }
            else
            {
                this.RestoreVM.RestoreTreeVM.IsSearchListViewEnabled = value;
            }
        }

        /// <summary>
        /// Gets the trash checked list items.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetTrashCheckedListItems()
        {
            // Unlike the non-dedup trash list in GetRestroreList, these entries are bare full
            // paths with no size suffix, for folders and files alike.
            return RestoreVM.RestoreTrashHeaderVM.NonDedupFileInfo.CheckedItems.Select(x => x.FullPath).ToList<string>();
        }

        /// <summary>
        /// Sets the item checked.
        /// </summary>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        public void SetItemChecked(bool isChecked)
        {
            if (IsAnyItemCheckedEventRaised != null)
                IsAnyItemCheckedEventRaised(isChecked);
        }

        /// <summary>
        /// Shows the progress grid.
        /// </summary>
        /// <param name="isvisible">if set to <c>true</c> [isvisible].</param>
        public void ShowProgressGrid(bool isvisible)
        {
            if (ShowProgressMainGrid != null)
                ShowProgressMainGrid(isvisible);
        }

        /// <summary>
        /// Writes the terminate file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="data">The data.</param>
        public void WriteTerminateFile(string file, string data)
        {
            // The file is written under the application path of a new GlobalOperation; write
            // errors are logged with a StopWrite prefix and not rethrown.
            GlobalOperation Glo = new GlobalOperation();
            try
            {
                this.ObjUtil.WriteintoUTF8file(Glo.sAppPath, file, data, true);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("StopWrite :  " + ex.Message);
            }
        }
        #region TREE_RESIZE
        public void RaiseExpandProgress(bool expand)
        {
            if (ExpandProgress != null)
            {
                ExpandProgress(expand);
            }
        }
        #endregion TREE_RESIZE

        public void RaiseRefreshAIRestore(string providerName)
        {
            if (RefreshAIRestoreTree != null)
            {
                RefreshAIRestoreTree(providerName);
            }
        }

        /// <summary>
        /// Event to get total item count in given tree.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetTreeItemsCount(AuthListType type)
        {
            try
            {
                // With no subscriber, the null-conditional call yields null and count.Value
                // throws, which the catch turns into 0. With several subscribers, the last one's
                // result is used.
                int? count = GetTreeItemsCountEvent?.Invoke(type);
                return count.Value;
            }
            catch(Exception e)
            {
                this.ObjUtil.Write_UITrace("Error in RestoreViewModelService GetTreeItemsCount :  " + e.Message);
                return 0;
            }
        }
    }
}
