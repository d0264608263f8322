/*
 * Watches the ready fixed and removable drives for the drag placeholder file. When one appears
 * outside the system temp folder, its folder is taken as the drop target, the file is deleted and
 * a restore of objDragItem into that folder is started through the restore view model's grid. The
 * watchers are disabled after each drop and are not enabled again here. Errors are only written to
 * the UI trace.
 */
namespace BriveDor.ViewModels.Utility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using BriveDor.ViewModels.ViewModelServices;
    using IDComponent.Utility;
    using TreeControls.Tree;

    /// <summary>
    /// Drag-and-drop restore out of a restore tree: the drag drops an empty
    /// "__DragNDrop__Temp__&lt;name&gt;.tmp" placeholder; watchers on the local drives find where it
    /// landed, remove it and restore the dragged item (objDragItem) into that folder.
    /// </summary>
    public class WatcherSystem
    {
        private const string DragDropTempPrefix = "__DragNDrop__Temp__";
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private readonly Util objUtil = new Util();

        /// <summary>
        /// Item being dragged; set from outside and left null when no drag is running, which makes
        /// every watcher event be ignored.
        /// </summary>
        public TreeDetails objDragItem;

        /// <summary>
        /// Rebuilds from scratch: old watchers are stopped, disposed and dropped before new ones
        /// are made. If an exception is thrown partway, the watchers already added stay in the list
        /// but are not enabled.
        /// </summary>
        public void CreateFileWatchers()
        {
            try
            {
                EnableFileWatchers(false);
                foreach (FileSystemWatcher old in watchers)
                    old.Dispose();
                watchers.Clear();
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Drives that are not ready, and drive types other than fixed or removable
                    // (network, optical and so on), are skipped.
                    if (!drive.IsReady || (drive.DriveType != DriveType.Fixed && drive.DriveType != DriveType.Removable))
                        continue;
                    FileSystemWatcher watcher = new FileSystemWatcher(drive.RootDirectory.FullName, DragDropTempPrefix + "*.tmp")
                    {
                        IncludeSubdirectories = true,
                        NotifyFilter = NotifyFilters.FileName
                    };
                    watcher.Created += Watcher_Created;
                    // A rename counts as a creation too, so a file renamed into the placeholder
                    // pattern is treated as a drop.
                    watcher.Renamed += Watcher_Created;
                    watchers.Add(watcher);
                }
                EnableFileWatchers(true);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in WatcherSystem.CreateFileWatchers: " + ex.Message);
            }
        }

        public void EnableFileWatchers(bool enable)
        {
            foreach (FileSystemWatcher watcher in watchers)
                watcher.EnableRaisingEvents = enable;
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            // The placeholder in the system temp folder is the drag source itself, not a drop.
            if (Path.GetDirectoryName(e.FullPath).TrimEnd('\\', '/') == Path.GetTempPath().TrimEnd('\\', '/') || objDragItem == null)
                return;
            // All watchers are switched off before the file is deleted and the restore starts, so
            // one drop starts one restore. Watching resumes only after EnableFileWatchers(true) or
            // CreateFileWatchers.
            EnableFileWatchers(false);
            try
            {
                string target = Path.GetDirectoryName(e.FullPath);
                if (File.Exists(e.FullPath))
                    File.Delete(e.FullPath);
                // A file is sent as path plus size, e.g. C:\Docs\a.txt of size 120 becomes
                // "C:\Docs\a.txt:120"; any other resource type is sent as its path alone.
                string restoreSet = objDragItem.ResType == TreeDetails.ResourceType.File ? objDragItem.FullPath + ":" + objDragItem.Size : objDragItem.FullPath;
                var grid = RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid;
                grid.DragRestoreLocation = target;
                grid.RestoreNowCommandExecute(null, true, restoreSet);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in WatcherSystem.Watcher_Created: " + ex.Message);
            }
        }
    }
}
