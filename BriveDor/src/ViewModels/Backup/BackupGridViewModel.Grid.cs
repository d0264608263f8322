/*
 * Keeps the backup grid in step with the set's list of paths. FormatBackupSets turns read or
 * picked paths into rows and UpdateItems shows them; when the paths changed, UpdateItems also
 * writes them back and announces them to the service over TCP. For an online set, network paths
 * are split off to the mapped-drive set, and paths that can't be reached are gathered to raise a
 * sign-in warning. Service events for stats, enumeration state, backup progress, completion and
 * restart are filtered to this user and set, and UI changes are posted through uiContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.MFTEnumeration;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.Utility;
using UserControls;

namespace BriveDor.ViewModels.Backup
{
    /// <summary>The backup grid's set content: reading, showing and saving the set, and its backup progress.</summary>
    public partial class BackupGridViewModel : BaseViewModel
    {
        private void ModifyBackupSetExecute(object obj)
        {
            // Network locations are offered in the picker for every set type except a local
            // backup.
            ModifyBackupSetExecute(obj, new IDUserControlLib.TreeViewWindow(LocalizationUtility.GetLocalizedMessage("LBLSELECTFILESFORBKP"),
                isCheckable: true, showNetwork: InstanceType != BackupSetType.LocalBackup, fileSelectionType: FileSelectionType.FilesAndFolders));
        }

        private void InternalReadBackupSetContent(string backupSetName, string userName, ref List<string> content)
        {
            // A null list is replaced, so the reader always gets an instance to fill.
            content = content ?? new List<string>();
            ObjUtil.ReadBackupSetContent(backupSetName, userName, ref content);
        }

        /// <summary>Grid rows of the set's paths: a path ending in "\" is a folder (a drive when it is a root).</summary>
        private List<BackupSetModel> FormatBackupSets(List<string> paths)
        {
            var models = new List<BackupSetModel>();
            // Blank entries are dropped, and paths that differ only in case collapse to the first
            // one seen.
            foreach (string path in paths.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // C:\ trims to C:, whose length is 2, so it is a drive. C:\Data\ trims to C:\Data
                // and is a folder. C:\Data\a.txt has no trailing backslash and is a file.
                FileType type = !path.EndsWith(@"\") ? FileType.File
                    : path.TrimEnd('\\').Length <= 2 ? FileType.Drive : FileType.Folder;
                // Size and count start empty; nothing in this method fills them.
                models.Add(new BackupSetModel { FileName = path, Type = type, FileSize = string.Empty, FilesCount = string.Empty });
            }
            return models;
        }

        /// <summary>Shows the set's items; when they changed, saves the set and tells the service.</summary>
        private void UpdateItems(List<string> paths, bool isChanged = false)
        {
            // Rows are ordered by the FileType enum's order first and then by path.
            Items = new ObservableCollection<BackupSetModel>(FormatBackupSets(paths).OrderBy(x => x.Type).ThenBy(x => x.FileName));
            if (isChanged)
            {
                // On a change, the set file is written before the service is sent the whole new
                // path list, and the shared change event is raised last.
                WriteBackupSetToXml(paths);
                TCPClientWrapper.Instance.SendMessage(new BackupSetContentChanged(CurrentUserData.Username, BackupSetName,
                    InstanceType != BackupSetType.Backup, BackupSetChangeType.SOURCE_ADD, paths, string.Empty, EnumRequestSource.UI));
                ViewModelService.Instance.RaiseBackupsetChanged();
            }
            // oldList is a copy, so later edits to paths don't alter the baseline kept here.
            oldList = paths.ToList();
            // This reads the Items just set, so it must stay after the assignment above.
            CheckForMappedDriveAuthentication();
        }

        /// <summary>Saves the tree's pick; an online set leaves network paths to the mapped-drive set.</summary>
        private void InternalUpdateItems(bool isOnline)
        {
            // When isOnline is true, network paths are left out of this set;
            // AddNetworkItemstoBackupset has already passed them to the mapped-drive set.
            // Duplicates are dropped with the default case-sensitive comparison.
            UpdateItems(SelectedTreeViewItems.Where(p => !isOnline || !IsNetworkPath(p)).Distinct().ToList(), true);
        }

        /// <summary>
        /// Takes the tree's pick into the selection. Nothing picked or nothing changed is refused
        /// (false); an online set's network paths go to the mapped-drive set.
        /// </summary>
        private bool AddNetworkItemstoBackupset(List<string> oldSelectedItems, List<string> selectedPath, IDUserControlLib.TreeViewWindow treeViewWindow)
        {
            // A mapped drive chosen in the window joins the pick if it is not already there.
            if (!string.IsNullOrEmpty(treeViewWindow.NetworkMapDrivePath) && !selectedPath.Contains(treeViewWindow.NetworkMapDrivePath))
                selectedPath.Add(treeViewWindow.NetworkMapDrivePath);
            // The pick counts as unchanged when it has the same count and no path outside the old
            // list. For example, old [A, B] and new [B, A] return false, while new [A, C] goes on.
            if (selectedPath.Count == 0 || (selectedPath.Count == oldSelectedItems.Count && !selectedPath.Except(oldSelectedItems).Any()))
                return false;
            // Unless the set is local, network paths are also added to the mapped-drive set,
            // except when this set is that set. Only the paths AddToBackupSet reports as added
            // join the shared NetworkItems list, merged without duplicates.
            if (BackupType != "local")
            {
                List<string> networkFiles = selectedPath.Where(IsNetworkPath).ToList();
                if (networkFiles.Count > 0 && BackupSetName != ViewModelUtility.MappedDriveBackupSetName)
                {
                    List<string> added = ObjUtil.AddToBackupSet(networkFiles, ViewModelUtility.MappedDriveBackupSetName, CurrentUserData.Username, false);
                    if (added.Count > 0)
                        ViewModelService.Instance.NetworkItems = ViewModelService.Instance.NetworkItems.Union(added).ToList();
                }
            }
            // The selection is replaced with the new pick, not merged. Network paths stay in it
            // here, and InternalUpdateItems removes them for an online set.
            SelectedTreeViewItems.Clear();
            SelectedTreeViewItems.AddRange(selectedPath);
            return true;
        }

        private static bool IsNetworkPath(string path)
        {
            // UNC paths count as network without querying any drive.
            if (path.StartsWith(@"\\"))
                return true;
            try
            {
                // For a drive-letter path, the drive type of the letter decides. A path shorter
                // than two characters or without a colon is not network, and a letter that
                // DriveInfo rejects with ArgumentException also counts as not network.
                return path.Length >= 2 && path[1] == ':' && new DriveInfo(path.Substring(0, 1)).DriveType == DriveType.Network;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>The default set: the user's documents and desktop folders that exist.</summary>
        private List<string> CreateDefaultBackupset()
        {
            // Each folder gets exactly one trailing backslash, so FormatBackupSets treats it as a
            // folder. A folder the profile lacks or that doesn't exist is left out, and the two
            // collapse to one if they resolve to the same path.
            return new[] { Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.DesktopDirectory }
                .Select(f => Environment.GetFolderPath(f))
                .Where(p => !string.IsNullOrEmpty(p) && Directory.Exists(p))
                .Select(p => p.TrimEnd('\\') + @"\")
                .Distinct().ToList();
        }

        private void WriteBackupSetToXml(List<string> paths)
        {
            // The last argument is true only for a mapped-drive set.
            ObjUtil.WriteBackupSetContent(BackupSetName, CurrentUserData.Username, paths, 0, false, InstanceType == BackupSetType.MappedDrive);
        }

        private void UpdateNetworkItems(List<string> networkItems)
        {
            // A null list shows as no rows. These rows keep the order given, unlike Items, which
            // are sorted.
            NetworkItems = new ObservableCollection<BackupSetModel>(FormatBackupSets(networkItems ?? new List<string>()));
        }

        /// <summary>Network paths of the set that can't be reached now need sign-in; the warning shows while any are left.</summary>
        private void CheckForMappedDriveAuthentication()
        {
            // Both grids are checked. A network path that exists neither as a folder nor as a file
            // counts as needing sign-in, so an unreachable share and a missing network file both
            // raise the warning.
            lstAuthenticationReqDrives = Items.Select(x => x.FileName).Concat(NetworkItems.Select(x => x.FileName))
                .Where(p => IsNetworkPath(p) && !Directory.Exists(p) && !File.Exists(p)).ToList();
            IsMappedDriveAuthenticationRequired = lstAuthenticationReqDrives.Count > 0;
        }

        private void UpdateEnumerationTotalStatistics(string backupSetName, long count, long size, bool isInProgress = false, string status = "")
        {
            // Totals for other sets are ignored; set names are compared without case.
            if (!string.Equals(backupSetName, BackupSetName, StringComparison.OrdinalIgnoreCase))
                return;
            EstBackupSetSize = size;
            // The text is built from the status (only while scanning and when one is given), the
            // total label, the formatted count, the files label, and the formatted size in
            // brackets.
            ScanningStats = (isInProgress && !string.IsNullOrEmpty(status) ? status + " " : string.Empty)
                + LocalizationUtility.GetLocalizationString("MSG_TOTAL") + " " + Util.FormatCount(count)
                + LocalizationUtility.GetLocalizationString("MSG_FLS") + " (" + Util.FormatSize(size) + ")";
        }

        private void BackupsetStatsReceived(object sender, UpdateStatsToMainUIEventArgs e)
        {
            if (e == null || !string.Equals(e.BackupSetName, BackupSetName, StringComparison.OrdinalIgnoreCase))
                return;
            // The event only signals a change; the figures themselves are read from
            // EnumerationStatistics for this user and set.
            Statistics statistics = EnumerationStatistics.Instance.GetTotalStatistics(CurrentUserData.Username, BackupSetName);
            UpdateEnumerationTotalStatistics(BackupSetName, statistics.Count, statistics.Size, !e.IsEnumCompleted, string.Empty);
            // While enumeration runs, the timer is reset to fire 30 s from now and every 30 s
            // after, so each report pushes the next tick back.
            if (backupsetTimer != null && !e.IsEnumCompleted)
                backupsetTimer.Change(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        private void UpdateEnumerationStatus(object sender, UpdateStatsToMainUIEventArgs e)
        {
            if (e == null || !string.Equals(e.BackupSetName, BackupSetName, StringComparison.OrdinalIgnoreCase))
                return;
            // On completion the final totals are pulled at once instead of on the next timer tick.
            isScanningInProgress = !e.IsEnumCompleted;
            if (e.IsEnumCompleted)
                BackupsetStatsReceived(sender, e);
        }

        /// <summary>Progress of this user's backup from the service: the grid gives way to the progress view.</summary>
        private void BackupProgressResponseReceived(object sender, ProgressResponse e)
        {
            // Progress for another user is ignored. So is any progress once the grid is already
            // hidden while backing up, because && binds before ||, which makes the last test that
            // pair.
            if (e == null || !string.Equals(e.UserName, CurrentUserData.Username, StringComparison.OrdinalIgnoreCase) || !IsBackupGridVisible && IsDataBackingUp)
                return;
            // State changes are posted to the captured UI context; with no context, nothing
            // changes.
            uiContext?.Post(x =>
            {
                IsDataBackingUp = true;
                IsBackupGridVisible = false;
                ViewModelService.Instance.IsBackupInProgress = true;
            }, null);
        }

        /// <summary>The service finished this user's backup: the grid shows again and the set's stats are read anew.</summary>
        private void BackupCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            // Completions of AI operations or for other users are ignored. A completion with an
            // empty set name applies to every set, while a named one applies only to this set.
            if (e == null || e.IsAIOperation || !string.Equals(e.UserName, CurrentUserData.Username, StringComparison.OrdinalIgnoreCase))
                return;
            if (!string.IsNullOrEmpty(e.BackupSetName) && !string.Equals(e.BackupSetName, BackupSetName, StringComparison.OrdinalIgnoreCase))
                return;
            uiContext?.Post(x =>
            {
                SetProgressToDefaults();
                ViewModelService.Instance.IsBackupInProgress = false;
                ViewModelService.Instance.RaiseEditableDesktopLocation(false);
            }, null);
        }

        /// <summary>
        /// Returns the view to the grid and clears the shared progress bar and percentage. It runs
        /// on the UI context when called from the completion handler.
        /// </summary>
        private void SetProgressToDefaults()
        {
            IsDataBackingUp = false;
            IsBackupGridVisible = true;
            BackupViewModelService.Instance.IsProgressMainGridVisible = false;
            ProgressViewModel.Instance.ProgressPercentage = string.Empty;
            ProgressViewModel.Instance.ProgressValue = 0;
        }

        /// <summary>The service asked to restart this set's backup (its content changed while it ran).</summary>
        private void VmService_BackupRestartEvent(string backupSetName)
        {
            if (!string.Equals(backupSetName, BackupSetName, StringComparison.OrdinalIgnoreCase))
                return;
            // The restart is posted to the UI context and passes true to LaunchBackup.
            uiContext?.Post(x => LaunchBackup(BackupSetName, true), null);
        }

        /// <summary>More than one backup set of the user is listed.</summary>
        private bool IsRunningMultipleBackupSets()
        {
            List<string> sets = new List<string>();
            // Only sets of the Backup type are read, so one set or none gives false.
            ObjUtil.ReadXMLBackupset(CurrentUserData.Username, ref sets, (int)BackupSetType.Backup);
            return sets.Count > 1;
        }

        /// <summary>A scheduled backup runs at this time.</summary>
        private bool IsRequiredScheduledTimeBackup()
        {
            return ViewModelService.Instance.SchBackupIsRunning;
        }

        /// <summary>Makes sure the set is listed in the user's BackupSets.xml before it is backed up.</summary>
        private void SetBackupHomeConfiguration()
        {
            ObjUtil.WriteBackupSetXML(BackupSetName, CurrentUserData.Username, InstanceType);
        }
    }
}
