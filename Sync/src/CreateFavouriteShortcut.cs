/*
 * Keeps a Sync shortcut and a pinned folder in step with the configured sync folder path for a
 * given user id. Create first rebuilds the Sync.lnk shortcut in the Links folder next to the
 * Desktop. On Windows 10, Create and CreateQuick then compare the configured sync folder with the
 * folder recorded under Pinned_Folder in the common config and pin, unpin or leave it. Pinning,
 * unpinning and lookup all go through the COM Shell.Application object, and pin and unpin write
 * the outcome back to Pinned_Folder. TestClass separately raises a clock-text event once a second.
 */
using IWshRuntimeLibrary;
using Shell32;
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;


namespace Sync
{
    /// <summary>
    /// Publishes MyEvent and raises it from a loop in CallEvent; it has no link to the shortcut
    /// code below.
    /// </summary>
    class TestClass
    {
        #region event/delegate implementation

        //Step 1 : define a delegate (That stands for the structure of the function).
        public delegate void MyStatusUpdateHandler(object sender, MyEventArgs e);


        //Step 2: Define an event based on that delegate.
        public event MyStatusUpdateHandler MyEvent;

        /// <summary>
        /// Never returns: it blocks the calling thread and raises MyEvent about once a second, so
        /// callers run it on a thread they can give up. The text is minute and second without
        /// padding, for example 7 minutes 5 seconds gives "7 : 5".
        /// </summary>
        public void CallEvent()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                UpdateEventStatus(DateTime.Now.Minute.ToString() + " : " + DateTime.Now.Second.ToString());
            }
        }

        private void UpdateEventStatus(string args)
        {
            // With no subscribers the event is null, so no event args are built and the tick is
            // skipped.
            if (MyEvent != null)
            {
                MyEventArgs e = new MyEventArgs(args);
                MyEvent(this, e);
            }
        }
        #endregion
    }
    /// <summary>
    /// Carries the status text that UpdateEventStatus hands to each MyEvent handler.
    /// </summary>
    class MyEventArgs : EventArgs
    {
        public string Status { get; set; }
        public MyEventArgs(string status)
        {
            this.Status = status;
        }
    }
    public class CreateFavouriteShortcut
    {
        /// <summary>
        /// Rebuilds the Links shortcut before the pin step, so the shortcut is refreshed on every
        /// OS and the pin step runs only on Windows 10. Any exception from the registry read or the
        /// pin step is logged and swallowed, so callers never see a failure.
        /// </summary>
        public void Create(string BriveDorUserId)
        {
            try
            {
                RemoveAndAddSyncfolderToFavorites(BriveDorUserId);
                RegistryKey rk = Registry.LocalMachine;
                // If the subkey or the ProductName value is missing, the null dereference that
                // follows is caught below and nothing is pinned.
                rk = rk.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                string osName = (string)rk.GetValue("ProductName");
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Windows os name = " + osName);
                // A plain substring match, so any product name containing "Windows 10" (for
                // example "Windows 10 Pro") takes the pin step.
                if (osName.IndexOf("Windows 10") != -1)
                {
                    UnpinOrPinSyncfolderToQuickAccessList(BriveDorUserId);
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while creating shortcut icon: \n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// The same OS check and pin step as Create but without touching the Links shortcut, for
        /// callers that only need the pinned folder brought up to date.
        /// </summary>
        public void CreateQuick(string BriveDorUserId)
        {
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Entered into CreateQuick. ");
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                rk = rk.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                string osName = (string)rk.GetValue("ProductName");
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Windows os name = " + osName);
                if (osName.IndexOf("Windows 10") != -1)
                {
                    UnpinOrPinSyncfolderToQuickAccessList(BriveDorUserId);
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while creating shortcut icon: \n" + ex.Message + "\n" + ex.StackTrace);
            }
        }


        /// <summary>
        /// Deletes and recreates Sync.lnk so its target and icon always match the current config. A
        /// failure to create the Links folder ends the method early, and any other error is logged
        /// without rethrowing.
        /// </summary>
        private void RemoveAndAddSyncfolderToFavorites(string BriveDorUserId)
        {
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[25022025] [.NET4.0] Entered into RemoveAndAddSyncfolderToFavorites " );
            try
            {

                WshShell WshShell = new WshShell();
                string shortcutFolderPath = System.IO.Directory.GetParent(Environment.GetFolderPath(
                                      Environment.SpecialFolder.Desktop))?.ToString() + "\\Links";

                if (!Directory.Exists(shortcutFolderPath))
                   {
                        try
                            {
                                Directory.CreateDirectory(shortcutFolderPath);
                            }
                        catch (Exception ex)
                            {
                                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while creating Directory for shortcut icon: \n" + ex.Message + "\n" + ex.StackTrace);
                                    return;
                            }
                    }

                    // Each pair of backslashes is reduced to one before the path is logged,
                    // checked and used to build the shortcut path.
                    if(shortcutFolderPath.Contains("\\\\"))
                    {

                         shortcutFolderPath = shortcutFolderPath.Replace("\\\\", "\\");
                           }


                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Destination folder is " + shortcutFolderPath);

                // Checked again because the folder may still be absent here even though no
                // exception was thrown above. In that case no shortcut is written.
                if (System.IO.Directory.Exists(shortcutFolderPath))
                {

                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Directory exists");
                    string directoryShortcutPath = shortcutFolderPath + "\\Sync.lnk";
                    // An existing shortcut is deleted first, so the saved file holds only the
                    // values set below and nothing from an earlier version.
                    if (System.IO.File.Exists(directoryShortcutPath))
                    {
                        System.IO.File.Delete(directoryShortcutPath);
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Deleted the Shortcut file");
                    }
                    IWshRuntimeLibrary.IWshShortcut Shortcut =
                        WshShell.CreateShortcut(directoryShortcutPath) as IWshRuntimeLibrary.IWshShortcut;

                    Shortcut.Description = "Shortcut for Sync";

                    // String.Format with only a format string returns that string once format
                    // items are processed, so the path passes through unchanged unless it contains
                    // braces.
                    string sBriveDorSyncExplorerPath = String.Format(PathEngine.GetBriveDorSyncExplorerPath(PathEngine.GetSyncConfigFullFilePath(BriveDorUserId), BriveDorUserId));
                    if (!string.IsNullOrEmpty(sBriveDorSyncExplorerPath))
                    {
                        // The target is set only for a real path. An empty result or the
                        // NoFileorKey marker leaves the shortcut saved with no target but with its
                        // description and icon.
                        if (sBriveDorSyncExplorerPath != ConfigurationValue.NoFileorKey.ToString())
                        {
                            Shortcut.TargetPath = sBriveDorSyncExplorerPath;
                        }
                    }
                    // The icon is expected as Sync.ico in the application's startup folder.
                    Shortcut.IconLocation = Application.StartupPath + "\\" + "Sync.ico";
                    Shortcut.Save();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while creating shortcut icon: \n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Compares two paths: the sync folder read from the user's config, and the folder last
        /// recorded as pinned in the common config. Both are first reduced to "" when missing. The
        /// four empty/non-empty combinations then decide whether to do nothing, pin, unpin, or
        /// check the shell listing before acting. Comparisons are exact string matches, so
        /// "C:\Sync" and "C:\Sync\" count as different folders here.
        /// </summary>
        private void UnpinOrPinSyncfolderToQuickAccessList(string BriveDorUserId)
         {
            string sSyncConfigPath = PathEngine.GetSyncConfigFullFilePath(BriveDorUserId);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Config path = " + sSyncConfigPath);

            string sCommonConfigPath = PathEngine.GetCommonConfigFullFilePath();
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Common config path = " + sCommonConfigPath);

            string sSyncFolderPath = String.Format(PathEngine.GetBriveDorSyncExplorerPath(sSyncConfigPath, BriveDorUserId));
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Sync folder path : " + sSyncFolderPath);


            // Turns the NoFileorKey marker and null or empty into "", so the branches below only
            // need to test against "".
            if (sSyncFolderPath == ConfigurationKey.NoFileorKey.ToString())
            {
                sSyncFolderPath = "";
            }
            else if (string.IsNullOrEmpty(sSyncFolderPath))
            {
                sSyncFolderPath = "";
            }

            string sPinnedFolderPath = UserSettingsReaderWriter.GetConfigurationValue(sCommonConfigPath, ConfigurationKey.Pinned_Folder);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pinned folder path : " + sPinnedFolderPath);


            if (sPinnedFolderPath == ConfigurationKey.NoFileorKey.ToString())
            {
                sPinnedFolderPath = "";
            }
            else if (string.IsNullOrEmpty(sPinnedFolderPath))
            {
                sPinnedFolderPath = "";
            }
            // Truth table: neither path set means nothing to do, sync only means pin it, pinned
            // only means unpin it, and both set falls through to the listing check.
            if (sPinnedFolderPath == "" && sSyncFolderPath == "")
            {
                // Nothing to do
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Nothing to do");
                return;
            }
            else if (sPinnedFolderPath == "" && sSyncFolderPath != "")
            {
                // Pin sync folder to quick access list and update pinned folder in common config file
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pin sync folder to quick access list and path is " + sSyncFolderPath);
                PinFolderToQuickAccessList(sSyncFolderPath, sCommonConfigPath);
            }
            else if (sPinnedFolderPath != "" && sSyncFolderPath == "")
            {
                // Unpin pinned folder to quick access list and update the same in common config file
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Unpin pinned folder from quick access list and path is " + sPinnedFolderPath);
                UnpinFolderToQuickAccessList(sPinnedFolderPath, sCommonConfigPath);
            }
            else if (sPinnedFolderPath != "" && sSyncFolderPath != "")
            {
                // The listing is checked only for the recorded pinned folder. This covers a user
                // who unpinned it by hand, which would leave the common config out of date.
                bool bFolderFound = FindInQuickAccessList(sPinnedFolderPath);
               
                // Same folder and still listed means nothing to do. Same folder but missing from
                // the listing means it is pinned again, which also rewrites Pinned_Folder with the
                // same value.
                if (sPinnedFolderPath == sSyncFolderPath)
                {
                    if(bFolderFound)
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pinned and sync folders are same and sync folder is already pinned.");
                    }
                    else
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pinned and sync folder are same and sync folder is not pinned.");
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pin sync folder to quick access list and path is " + sSyncFolderPath);
                        PinFolderToQuickAccessList(sSyncFolderPath, sCommonConfigPath);
                    }
                }
                else //change the pinned folder to sync folder
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pinned and sync folders are different");
                    // The old folder is unpinned only if it still appears. Either way the new sync
                    // folder is pinned, and PinFolderToQuickAccessList overwrites Pinned_Folder
                    // with it.
                    if(bFolderFound)
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Unpin pinned folder from quick access list and path is " + sPinnedFolderPath);
                        UnpinFolderToQuickAccessList(sPinnedFolderPath, sCommonConfigPath);
                    }
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pin sync folder to quick access list and path is " + sSyncFolderPath);
                    PinFolderToQuickAccessList(sSyncFolderPath, sCommonConfigPath);

                }
            }
        }
        /// <summary>
        /// Binds Shell.Application late through its ProgID and calls NameSpace on the folder path.
        /// It then invokes the "pintohome" verb on the folder's own item.
        /// </summary>
        private void PinFolderToQuickAccessList(string sFolderPath, string sCmnConfigPath)
        {
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Pin folder to windows quick access list and path is " + sFolderPath);
            try
            {
                System.Type quickAccessType = System.Type.GetTypeFromProgID("Shell.Application");
                if (quickAccessType == null)
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Error is encountered while loading the Type(Shell.Application)");
                }
                else
                {
                    object quickAccessShellObject = Activator.CreateInstance(quickAccessType);
                    // If the path cannot be resolved and NameSpace returns null, the Self access
                    // throws and the catch below logs it.
                    Folder2 quickAccessFolder = (Folder2)quickAccessType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, quickAccessShellObject, new object[] { sFolderPath });
                    quickAccessFolder.Self.InvokeVerb("pintohome");
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while Pin folder to Quick Access list: \n" + ex.Message + "\n" + ex.StackTrace);
            }
            // Runs after the try, so Pinned_Folder is set to the path even when the shell type was
            // missing or pinning threw. The stored value records the request, not a confirmed pin.
            UserSettingsReaderWriter.SetConfigurationValue(sCmnConfigPath, ConfigurationKey.Pinned_Folder, sFolderPath);
        }
        /// <summary>
        /// Enumerates the shell namespace given by the fixed string and invokes "unpinfromhome" on
        /// every item whose path matches. Pinned_Folder is then cleared even if nothing matched or
        /// the shell call failed.
        /// </summary>
        private void UnpinFolderToQuickAccessList(string sFolderPath, string sCmnConfigPath)
        {
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Unpin folder to windows quick access list and path is " + sFolderPath);
            // Trailing backslashes are trimmed so that "C:\Sync\" stored in config still matches
            // an item path of "C:\Sync". The untrimmed form is kept as the other accepted match.
            string sFoldePathWithoutSpecialLetter = sFolderPath.TrimEnd('\\');
            try
            {
                System.Type quickAccessType = System.Type.GetTypeFromProgID("Shell.Application");
                if (quickAccessType == null)
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Error is encountered while loading the Type(Shell.Application)");
                }
                else
                {
                    object quickAccessShellObject = Activator.CreateInstance(quickAccessType);
                    Folder2 quickAccessFolder = (Folder2)quickAccessType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, quickAccessShellObject, new object[] { "shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}" });

                    // Logs the item count and then each item path, to show what the listing held
                    // when no match is found.
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "--------" + (quickAccessFolder.Items()).Count.ToString() + "---------");
                    foreach (FolderItem item in quickAccessFolder.Items())
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, item.Path);
                        // Every matching item is unpinned, because the loop does not stop at the
                        // first match.
                        if (item.Path == sFolderPath || item.Path == sFoldePathWithoutSpecialLetter)
                        {
                            item.InvokeVerb("unpinfromhome");
                            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Folder unpinned successfully.");
                        }
                    }

                }
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "--------------------");
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while Unpin folder from Quick Access list: \n" + ex.Message + "\n" + ex.StackTrace);
            }
            UserSettingsReaderWriter.SetConfigurationValue(sCmnConfigPath, ConfigurationKey.Pinned_Folder, "");
        }
        /// <summary>
        /// Walks the same namespace as UnpinFolderToQuickAccessList and uses the same two path
        /// forms. It returns true when any item matches. A missing shell type or any exception
        /// gives false, which callers treat as the folder not being pinned.
        /// </summary>
        private bool FindInQuickAccessList(string sFolderPath)
        {
            bool bFolderFound = false;
            string sFoldePathWithoutSpecialLetter = sFolderPath.TrimEnd('\\');
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "FindInQuickAccessList and key is " + sFolderPath);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "FindInQuickAccessList and key is " + sFoldePathWithoutSpecialLetter);
            try
            {
                System.Type quickAccessType = System.Type.GetTypeFromProgID("Shell.Application");
                if (quickAccessType == null)
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Error is encountered while loading the Type(Shell.Application)");
                }
                else
                {
                    object quickAccessShellObject = Activator.CreateInstance(quickAccessType);
                    Folder2 quickAccessFolder = (Folder2)quickAccessType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, quickAccessShellObject, new object[] { "shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}" });

                    foreach (FolderItem item in quickAccessFolder.Items())
                    {
                        
                        // The loop keeps going after a match, but the flag is only ever set to
                        // true, so later items cannot reset it.
                        if (item.Path == sFolderPath)
                        {
                            bFolderFound = true;
                        }
                        else if (item.Path == sFoldePathWithoutSpecialLetter)
                        {
                            bFolderFound = true;
                        }
                       

                    }

                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while Finding folder in QuickAccess List: \n" + ex.Message + "\n" + ex.StackTrace);
            }

            return bFolderFound;
        }
    }
}
