/*
 * This partial class handles the backup-set grid's events and commands. TCPWork subscribes to TCP
 * client notifications, and a login or remote set change makes the grid reread its set, with the
 * work run synchronously on the captured uiContext. The grid commands (refresh, remove, remove
 * all, copy, paste, archive cleanup) edit the shared Items and SelectedTreeViewItems collections
 * and pass the resulting file names to UpdateItems. AssignBackupSetName sets the BackupSetName,
 * InstanceType and BackupControlType that InitializeBackupset later reads to decide where the set
 * content goes. InitializeBackupset writes a default set when no set file exists and keeps oldList
 * as the last content read.
 */
using IDComponent;
using IDComponent.AppResource;
using IDComponent.MFTEnumeration;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BriveDor.ViewModels.Backup
{
    public partial class BackupGridViewModel : BaseViewModel
    {
        #region Event Handlers

        /// <summary>
        /// Reacts to a remote change of a backup set. A null or empty name is ignored. Other names
        /// are compared in lowercase, so "Default BackupSet_A" and "default backupset_a" count as
        /// this grid's set.
        /// </summary>
        private void BackupSetValueReceived(object sender, IDComponent.TCP.RemoteManagBkpsetCommand e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.BackupSetName) && e.BackupSetName.ToLowerInvariant().Equals(BackupSetName.ToLowerInvariant()))
                {
                    // Send runs the reload synchronously on the captured UI context, so Items and
                    // the selection are replaced there rather than on the thread that raised the
                    // TCP event.
                    uiContext.Send(y =>
                    {
                        try
                        {
                            List<String> lResult = new List<String>();
                            InternalReadBackupSetContent(BackupSetName, CurrentUserData.Username, ref lResult);
                            // Items is assigned twice: first from the formatted lines, then as a
                            // copy ordered by Type and then FileName. Each assignment replaces the
                            // collection instead of editing it.
                            Items = new ObservableCollection<BackupSetModel>(FormatBackupSets(lResult));
                            Items = new ObservableCollection<BackupSetModel>(Items.OrderBy(x => x.Type).ThenBy(x => x.FileName));
                            // oldList keeps the raw lines just read, the same list that may be
                            // passed to UpdateItems below.
                            oldList = lResult;
                            // The tree selection is rebuilt from scratch to mirror every file name
                            // now in the grid. If the set is empty, it stays cleared.
                            SelectedTreeViewItems.Clear();
                            if (Items.Any())
                            {
                                SelectedTreeViewItems.AddRange(Items.Select(x => x.FileName).ToList());
                            }

                            // UpdateItems runs only when the name starts with the local or
                            // mapped-drive set name, or with the default set name when this is not
                            // a dedup server. Any other set gets only the grid refresh above.
                            if (e.BackupSetName.ToLowerInvariant().StartsWith(ViewModelUtility.LocalBackupSetName.ToLowerInvariant()) ||
                                e.BackupSetName.ToLowerInvariant().StartsWith(ViewModelUtility.MappedDriveBackupSetName.ToLowerInvariant()) ||
                               (!UtilDedup.Instance.IsDedupServer && e.BackupSetName.ToLowerInvariant().StartsWith(ViewModelUtility.DefaultBackupSetName.ToLowerInvariant())))
                            {
                                UpdateItems(lResult);
                            }

                        }
                        catch (Exception ex)
                        {
                            // This inner catch logs failures raised inside the delegate under its
                            // own label, so they do not pass back through Send to the outer
                            // handler.
                            ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupSetValueReceived (UI Context): " + ex.Message);
                        }

                    }, null);

                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupSetValueReceived " + ex.Message);
            }
        }

        /// <summary>
        /// Records the running flag. When a backup reports it is no longer running, both service
        /// subscriptions are dropped, and pause or running updates reach this view model again only
        /// after RegisterBackupEvents.
        /// </summary>
        private void Instance_IsDataBackingUpdate(bool isDataBackingUp)
        {
            IsDataBackingUp = isDataBackingUp;

            if (!isDataBackingUp)
            {
                DeRegisterBackupEvents();


            }
        }

        /// <summary>
        /// Each call adds both handlers with +=, so calling it twice without DeRegisterBackupEvents
        /// in between delivers each service event twice.
        /// </summary>
        public void RegisterBackupEvents()
        {
            try
            {
                BackupViewModelService.Instance.IsBackupPaused += Instance_IsBackupPaused;
                BackupViewModelService.Instance.IsDataBackingUpdate += Instance_IsDataBackingUpdate;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removing a handler that is not subscribed leaves the event unchanged, so this can run
        /// more than once.
        /// </summary>
        public void DeRegisterBackupEvents()
        {
            try
            {
                BackupViewModelService.Instance.IsBackupPaused -= Instance_IsBackupPaused;
                BackupViewModelService.Instance.IsDataBackingUpdate -= Instance_IsDataBackingUpdate;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Passes the stop notification straight to the shared ViewModelService.
        /// </summary>
        private void VmService_HandleServiceStopped(object sender, EventArgs e)
        { 
            ViewModelService.Instance.HandleServiceStop();
        }

        /// <summary>
        /// Stops the current run through the progress view model's stop command, with no parameter.
        /// </summary>
        private void OverrideBackup()
        {
            ProgressViewModel.Instance.StopProgressCommandExecute(null);
        }

        /// <summary>
        /// The keys are the exact lowercase strings "online", "mapped", "local" and "express", and
        /// any other value leaves every field unchanged. "online" does not assign progressTitle, so
        /// it keeps its previous text.
        /// </summary>
        private void AssignBackupSetName(string type)
        {
            try
            {
                switch (type)
                {
                    case "online":
                        BackupSetName = ViewModelUtility.DefaultBackupSetName;
                        InstanceType = BackupSetType.Backup;
                        BackupControlType = Util.BackupControlType.Online;
                        break;

                    case "mapped":
                        //propertychanged is getting triggered in AfterChanged so need not to do here
                        BackupSetName = ViewModelUtility.MappedDriveBackupSetName;
                        InstanceType = BackupSetType.MappedDrive;
                        BackupControlType = Util.BackupControlType.MappedDrive;
                        progressTitle = "Mapped Drive ";
                        break;
                    case "local":
                        BackupSetName = ViewModelUtility.LocalBackupSetName;
                        InstanceType = BackupSetType.LocalBackup;
                        BackupControlType = Util.BackupControlType.LocalBackup;
                        progressTitle = "Local ";
                        break;
                    case "express":
                        BackupSetName = ViewModelUtility.ExpressBackupSetName;
                        InstanceType = BackupSetType.Express_Backup;
                        BackupControlType = Util.BackupControlType.ExpressBackup;
                        progressTitle = "Express ";
                        break;
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.AssignBackupSetName " + e.Message);
            }
        }

        /// <summary>
        /// Passes the list to UpdateNetworkItems and then sets visibility from its size. For
        /// example, three items make the mapped-drive grid visible, and an empty list hides it.
        /// </summary>
        private void Instance_MappedDriveVisibilityStatusReceived(List<string> networkItems)
        {
            try
            {
                UpdateNetworkItems(networkItems);

                if (networkItems.Count > 0)
                {
                    IsMappedDriveGridVisible = true;
                }
                else
                {
                    IsMappedDriveGridVisible = false;
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.Instance_MappedDriveVisibilityStatusReceived " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the tree selection from the file names now in Items, clearing any earlier
        /// selection first.
        /// </summary>
        private void VmService_UpdateOnlineTreeviewItems(List<string> networkItems)
        {
            try
            {
                if (SelectedTreeViewItems.Any())
                {
                    SelectedTreeViewItems.Clear();
                }
                SelectedTreeViewItems.AddRange(Items.Select(x => x.FileName).ToList());
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.VmService_UpdateOnlineTreeviewItems " + e.Message);
            }
        }

        /// <summary>
        /// Opens the scheduler for this grid's BackupSetName through the shared service.
        /// </summary>
        private void ShowSchedulerCommandExecute(object o)
        {
            try
            {
                ViewModelService.Instance.SetSchedulerVisibility(true, BackupSetName, true);
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.ShowSchedulerCommandExecute " + e.Message);
            }
        }

        /// <summary>
        /// Only a true status triggers InitializeBackup, which runs synchronously on the UI
        /// context. A false status does nothing.
        /// </summary>
        private void VmService_LoginStatusReceived(bool status)
        {
            try
            {
                if (status)
                {
                    uiContext.Send(x =>
                    {
                        InitializeBackup();
                    }, null);
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.VmService_LoginStatusReceived " + e.Message);
            }
        }
        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// Resets shared state before loading: marks the set as online, restores default progress
        /// and clears the ongoing-process text. Only then does it read the set and restore the last
        /// progress data.
        /// </summary>
        private void InitializeBackup()
        {
            try
            {
                ObjUtil.Write_UITrace("Started Initialize Backup : " + backupSetName);
                ViewModelService.Instance.IsOnlineBackupSet = true;
                SetProgressToDefaults();
                ViewModelService.Instance.OnGoingBackupProcess = "";

                InitializeBackupset();

                // The exclude menu item is shown only when this is a dedup server.
                ShouldDisplayExcludeContextMenuItem = UtilDedup.Instance.IsDedupServer;

                ProgressData.GetLastProgressData();
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.InitializeBackup" + e.Message);
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// The rows are copied first because Items.Clear would otherwise empty the source of the
        /// names. The same names then go back to UpdateItems with true.
        /// </summary>
        private void RefreshItemsCommandExecute(object o)
        {
            try
            {
                var temp = new ObservableCollection<BackupSetModel>(Items);

                Items.Clear();
                UpdateItems(temp.Select(node => node.FileName).ToList().ToList(), true);
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.RefreshItemsCommandExecute " + e.Message);
            }
        }

        /// <summary>
        /// To remove Selected grid data 
        /// </summary>
        private void RemoveSelectedItemsCommandExecute(object o)
        {
            // selected gets a count appended only when more than one row is picked. For example,
            // four rows produce MSG_SELECTED followed by " 4".
            string selected = MKeys.MSG_SELECTED;
            try
            {
                // The command parameter must be a non-generic IList of BackupSetModel rows. Any
                // other type throws, and the catch below logs it.
                ObservableCollection<BackupSetModel> selectedItems = new ObservableCollection<BackupSetModel>(((System.Collections.IList)o).Cast<BackupSetModel>());
                ObservableCollection<BackupSetModel> items;
                if (selectedItems.Count() > 0)
                {
                    if (selectedItems.Count() > 1)
                    {
                        selected = MKeys.MSG_SELECTED + " " + selectedItems.Count().ToString();
                    }

                    if (BriveDorMessageBoxForm.ShowYesNoDialog(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_DELETEBKPSET"), selected), PopupType.ThreeButton, WindowType.MessageBoxWindow))
                    {
                        // Before IsBackupGoingOn is asked, CurrentBackupInformation is filled with
                        // the set type, user name and running flag of this grid.
                        if (backupSetType == BackupSetType.Backup)
                        {
                            CurrentBackupInformation.Instance.BackupsetType = backupSetType;
                            CurrentBackupInformation.Instance.UserName = CurrentUserData.Username;
                            CurrentBackupInformation.Instance.IsOnlineBackupIsRunning = IsDataBackingUp;
                            if (CurrentBackupInformation.Instance.IsBackupGoingOn())
                            {
                                // Only the online backup set is checked for a running backup. A
                                // No answer here returns with the set unchanged; Yes goes on to
                                // remove the items.
                                if (!BriveDorMessageBoxForm.ShowYesNoDialog("Backupset content is changed during ongoing backup operation. Do you like to restart backup with existing change?",
                                                                     PopupType.ThreeButton, WindowType.MessageBoxWindow))
                                {
                                    return;
                                }
                            }
                        }

                        // Except drops the selected rows using BackupSetModel's equality and also
                        // yields each remaining entry only once.
                        items = new ObservableCollection<BackupSetModel>(Items.Except(selectedItems));

                        Items = items;

                        // After a removal the selection mirrors the remaining rows, and
                        // UpdateItems gets their names with true, the same call pattern used by
                        // refresh and paste.
                        SelectedTreeViewItems.Clear();
                        if (Items.Any())
                        {
                            SelectedTreeViewItems.AddRange(Items.Select(x => x.FileName).ToList());
                        }

                        UpdateItems(Items.Select(node => node.FileName).ToList().ToList(), true);
                    }
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.RemoveSelectedItemsCommandExecute " + e.Message);
            }
            finally
            {
                // A full garbage collection runs whether the removal completed, was declined or
                // threw.
                GC.Collect();
            }
        }
        /// <summary>
        /// To remove entire Grid data
        /// </summary>
        public void RemoveAllItemsCommandExecute(object o)
        {
            try
            {
                // After confirmation, both the grid and the selection are cleared, so UpdateItems
                // receives an empty list of names.
                if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_FULL_BKPSETDEL"), PopupType.ThreeButton,
                                                         WindowType.MessageBoxWindow))
                {
                    Items.Clear();
                    SelectedTreeViewItems.Clear();
                    UpdateItems(Items.Select(node => node.FileName).ToList().ToList(), true);
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.RemoveAllItemsCommandExecute " + e.Message);
            }
        }

        /// <summary>
        /// To Copy Selected Grid data to clipboard
        /// </summary>
        private void CopySelectedCommandExecute(object o)
        {
            try
            {
                // Cast is lazy, so the rows are read when ConstructDataForClipboard iterates them
                // to build the list below.
                IEnumerable<BackupSetModel> items = ((System.Collections.IList)o).Cast<BackupSetModel>();

                StringBuilder sbForGeneralUsage = new StringBuilder();
                // Arguments are evaluated left to right, so ConstructDataForClipboard fills the
                // builder before ToString reads it. The clipboard gets the names both as a list
                // and as text, with each name followed by a line break.
                Util.CopyToClipboard(ConstructDataForClipboard(new ObservableCollection<BackupSetModel>(items), ref sbForGeneralUsage), sbForGeneralUsage.ToString());
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.CopySelectedCommandExecute. Reason: " + e.Message);
            }

        }
        /// <summary>
        /// To Construct data to copy to clipboard
        /// </summary>
        /// <param name="selectedItems"></param>
        /// <param name="sbForGeneralUsage"></param>
        /// <returns></returns>
        private List<string> ConstructDataForClipboard(ObservableCollection<BackupSetModel> selectedItems, ref StringBuilder sbForGeneralUsage)
        {
            // Each name goes to both outputs in grid order. If enumeration throws partway, the
            // names gathered so far are still returned.
            List<string> result = new List<string>();
            try
            {
                foreach (var node in selectedItems)
                {
                    sbForGeneralUsage.AppendLine(node.FileName);
                    result.Add(node.FileName);
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.ConstructDataForClipboard. Reason: " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Cleanup is refused for rsync or private-cloud users whose profile has ENCON set to "1",
        /// and refused for everyone while reindexing is unfinished. Otherwise the selected names go
        /// to the shared service, and an empty selection launches nothing.
        /// </summary>
        private void ArchiveCleanupCommandExecute(object o)
        {
            try
            {
                if ((Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser) || (Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud))
                {
                    // enc starts empty, so any value read other than "1" lets the cleanup
                    // continue.
                    string enc = string.Empty;
                    var globelobj = new Client.Utility.GlobalOperation();
                    ObjUtil.ReadUserProfile(globelobj.sLogPath + IBCOMMON + @"\" + globelobj.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ENCON", ref enc);
                    if (enc == "1")
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_AC_ENC"), PopupType.InfoPopup,
                                                WindowType.MessageBoxWindow, false);
                        return;
                    }
                }
                if (!ViewModelService.GetOperationStatus.IsReindexingComplete)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_REINDEXINGUNDERWAY"),
                                              PopupType.InfoPopup, WindowType.MessageBoxWindow, false);
                    return;
                }

                ObservableCollection<BackupSetModel> selectedItems = new ObservableCollection<BackupSetModel>(((System.Collections.IList)o).Cast<BackupSetModel>());
                List<string> listSelectedItems = new List<string>(selectedItems.Select(node => node.FileName).ToList());
                if (listSelectedItems.Count > 0)
                {
                    ViewModelService.Instance.LaunchSelectedArchiveCleanup(listSelectedItems);
                }

            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.ArchiveCleanupCommandExecute. Reason: " + e.Message);
            }
        }

        /// <summary>
        /// Pasted paths are added to the set that matches their location, and only names returned
        /// by AddToBackupSet reach the selection and UpdateItems.
        /// </summary>
        private void PasteItemCommandExecute(object o)
        {
            try
            {
                List<BackupSetModel> existingFilenames = new List<BackupSetModel>(Items);
                List<string> pastedFileNames = Util.CopyFromClipboard();
                List<string> processedFiles;

                Util.GetNetworkDrivesInfo();

                // Local and express sets take every pasted path unchanged. This StartsWith test is
                // case-sensitive, unlike the lowercase test in BackupSetValueReceived.
                if (BackupSetName.StartsWith(ViewModelUtility.LocalBackupSetName) ||
                        BackupSetName.StartsWith(ViewModelUtility.ExpressBackupSetName))
                {
                    processedFiles = ObjUtil.AddToBackupSet(pastedFileNames, BackupSetName, CurrentUserData.Username, true);


                    if (processedFiles.Count > 0)
                    {
                        SelectedTreeViewItems.Clear();
                        SelectedTreeViewItems.AddRange(processedFiles);
                        UpdateItems(processedFiles, true);
                    }
                }
                else
                {
                    // Other sets sort paths into two lists: network paths and paths on drives
                    // whose DrivesInfo value is DriveType.Fixed.
                    List<string> localDrives = ViewModelUtility.DrivesInfo.Where(x => x.Value == DriveType.Fixed).Select(x => x.Key).ToList();

                    List<string> networkFiles = new List<string>();
                    List<string> localFiles = new List<string>();

                    foreach (string pastedfile in pastedFileNames)
                    {
                        // A path whose UNC form starts with \\ counts as network, whatever its
                        // drive letter shows.
                        if (ObjUtil.GetUNCPath(pastedfile).StartsWith(@"\\"))
                        {
                            networkFiles.Add(pastedfile);
                        }
                        else if (localDrives.Contains(pastedfile.Substring(0, 3)))
                        {
                            localFiles.Add(pastedfile);
                        }
                        else
                        {
                            networkFiles.Add(pastedfile);
                        }
                    }

                    bool hasNetworkItem = networkFiles.Count() > 0;
                    // Local paths are added to this set unless it is the mapped-drive set, in
                    // which case they are not added anywhere.
                    if (localFiles.Count() > 0 && BackupSetName != ViewModelUtility.MappedDriveBackupSetName)
                    {
                        processedFiles = ObjUtil.AddToBackupSet(localFiles, BackupSetName, CurrentUserData.Username, true);

                        if (processedFiles.Count > 0)
                        {
                            SelectedTreeViewItems.Clear();
                            SelectedTreeViewItems.AddRange(processedFiles);
                            UpdateItems(processedFiles, true);
                        }
                    }
                    if (hasNetworkItem)
                    {
                        // Network paths are added to this grid only for the mapped-drive set. For
                        // any other set, they go to a mapped set named from the
                        // MappedDriveBackupsetName resource, an underscore and the stripped
                        // profile name, and the service's NetworkItems is updated instead of this
                        // grid.
                        if (BackupSetName == ViewModelUtility.MappedDriveBackupSetName)
                        {
                            processedFiles = ObjUtil.AddToBackupSet(networkFiles, BackupSetName, CurrentUserData.Username, true);

                            if (processedFiles.Count > 0)
                            {
                                SelectedTreeViewItems.Clear();
                                SelectedTreeViewItems.AddRange(processedFiles);
                                UpdateItems(processedFiles, true);
                            }
                        }
                        else
                        {
                            string s = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MappedDriveBackupsetName");
                            string mappedBackupSetName = s + "_" + Util.StripSpecialChars(Util.GetCurrentProfilename());
                            processedFiles = ObjUtil.AddToBackupSet(networkFiles, mappedBackupSetName, CurrentUserData.Username, true);

                            if (processedFiles.Count > 0)
                            {
                                ViewModelService.Instance.NetworkItems = processedFiles;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.PasteItemCommandExecute. Reason: " + e.Message);
            }
        }

        /// <summary>
        /// Clears the grid, baseline and selection, then rereads the set. The mapped-drive set
        /// sends its content to NetworkItems, while other sets load into the grid, first writing a
        /// default set when none exists on disk.
        /// </summary>
        private void InitializeBackupset()
        {
            try
            {
                // An Ralvabex account on the express set returns before anything is cleared, so the
                // previous Items and selection stay as they were.
                if (ViewModelService.Instance.IsRalvabexAccount && BackupControlType == Util.BackupControlType.ExpressBackup)
                {
                    return;
                }

                ObjUtil.Write_UITrace("InternalReadBackupSetXml started : " + backupSetName);
                Items.Clear();
                oldList.Clear();

                List<String> resultbkset = new List<string>();
                SelectedTreeViewItems.Clear();
                InternalReadBackupSetContent(BackupSetName, CurrentUserData.Username, ref resultbkset);
                oldList = resultbkset;

                // Only the default set gets a timer. It is created stopped, with infinite due time
                // and period, so it fires only after something calls Change.
                if (BackupSetName == ViewModelUtility.DefaultBackupSetName)
                {
                    backupsetTimer = new Timer(BackupsetTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
                }
                if (BackupSetName == ViewModelUtility.MappedDriveBackupSetName)
                {
                    ViewModelService.Instance.NetworkItems = resultbkset;
                }
                else if (InstanceType != BackupSetType.MappedDrive)
                {
                    String sbackupsetfile = ObjUtil.GetBackupsetFilename(BackupSetName, CurrentUserData.Username, false);

                    // The file checked is AppPath/IBCOMMON/Username/<name>.txt. An empty name from
                    // GetBackupsetFilename also counts as missing and triggers the default set.
                    if (sbackupsetfile == "" || !File.Exists($"{CurrentUserData.AppPath}/{IBCOMMON}/{CurrentUserData.Username}/{sbackupsetfile}.txt"))
                    {
                        ObjUtil.Write_UITrace("Adding DefaultBackupset : " + backupSetName);
                        resultbkset = CreateDefaultBackupset();
                        WriteBackupSetToXml(resultbkset);
                    }

                    UpdateItems(resultbkset);

                    // The Task is not awaited, so this method returns before
                    // EnumerationStatsReceived runs with the third argument true on a pool thread.
                    if (BackupSetName.StartsWith(@"Default BackupSet_") && UtilDedup.Instance.IsDedupServer)
                    {
                        // Performing MFT calculation in Non-Blocking UI thread
                        Task.Run(() =>
                        {
                            TCP.UpdateStatsToMainUIEventArgs e = new TCP.UpdateStatsToMainUIEventArgs(CurrentUserData.Username, BackupSetName);
                            e.BackupSetName = BackupSetName;
                            EnumerationStatsReceived(this, e, true);
                        });
                    }
                }
                if (Items.Any())
                {
                    SelectedTreeViewItems.AddRange(Items.Select(x => x.FileName).ToList());
                }
                // For the online set, the selection also gets the mapped-drive set's entries, read
                // from its own content, so both sets appear selected together.
                if (InstanceType == BackupSetType.Backup)
                {
                    List<String> lResult = new List<String>();
                    InternalReadBackupSetContent(ViewModelUtility.MappedDriveBackupSetName, CurrentUserData.Username, ref lResult);
                    SelectedTreeViewItems.AddRange(lResult);
                }
                //Need to lock items in default in backupset
                UpdateLockStatus();
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.InternalReadBackupSetXml" + e.Message);
            }
        }

        /// <summary>
        /// When enumeration for this set reports complete, the timer callback pushes the total
        /// count and size to the view and stops the timer by setting both times to infinite.
        /// Otherwise it changes nothing.
        /// </summary>
        private void BackupsetTimer_Elapsed(object sender)
        {
            try
            {
                TCP.UpdateStatsToMainUIEventArgs e = new TCP.UpdateStatsToMainUIEventArgs(CurrentUserData.Username, BackupSetName);
                if (e.IsEnumCompleted)
                {
                    IDComponent.MFTEnumeration.Statistics statistics = IDComponent.MFTEnumeration.EnumerationStatistics.Instance.GetTotalStatistics(CurrentUserData.Username, BackupSetName);
                    UpdateEnumerationTotalStatistics(BackupSetName, statistics.Count, statistics.Size, false, String.Empty);
                    backupsetTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupsetTimer_Elapsed" + e.Message);
            }
        }

        /// <summary>
        /// Subscribes to six TCP client events with +=. Calling it again would deliver each event
        /// twice, and nothing in this class removes these handlers.
        /// </summary>
        private void TCPWork()
        {
            try
            {
                TCPClientOperations.Instance.EnumerationStatsReceived += EnumerationStatsReceived;
                TCPClientOperations.Instance.BackupsetStatsReceived += BackupsetStatsReceived;
                TCPClientOperations.Instance.BackupSetValueReceived += BackupSetValueReceived;
                TCPClientOperations.Instance.BackupSetEnumOperationStatusMessageReceived += UpdateEnumerationStatus;
                TCPClientOperations.Instance.BackupProgressResponseReceived += BackupProgressResponseReceived;
                TCPClientOperations.Instance.BackupCompletedMessageReceived += BackupCompletedMessageReceived;
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.TCPWork" + e.Message);
            }
        }
        #endregion Private Methods
    }
}
