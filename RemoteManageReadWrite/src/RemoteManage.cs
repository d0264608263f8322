/*
 * Runs as a command-line helper that edits a user's backup sets and schedules on disk, chosen by a
 * one-character command code in its first argument, and tells a running service about changes over
 * TCP. The constructor loads resource strings for the app id, works out the data and executable
 * folders, reads the user name and sets the UI culture. SetProfileSecificData then adds a profile
 * or user suffix to the backup set names, so it has to run before any backup set operation. Main
 * handles the message-only codes, takes a per-app global mutex and dispatches to one operation.
 * Most operations catch exceptions, write a trace line and report failure as false.
 */
using IDComponent;
using IDComponent.AppResource;
using IDComponent.MFTEnumeration;
using IDComponent.NamedPipes;
using IDComponent.Scheduler;
using IDComponent.TCP;
using IDComponent.Utility;
using IDComponent.Utility.UNC;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.ViewModels.Window_Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;

namespace RemoteManageReadWrite
{
    /// <summary>
    /// Holds the resource-derived file and set names and the two resolved folders that every
    /// operation builds its paths from.
    /// </summary>
    class RemoteManage
    {
        /// <summary>
        /// Buffer size in characters for GetModuleFileName and GetPrivateProfileString.
        /// </summary>
        private const int MAX_PATH_LEN = 1024;
        /// <summary>
        /// Folder of the running executable, always ending in a backslash once
        /// GetLocalandAppDataPath succeeds.
        /// </summary>
        private string applicationPath;
        /// <summary>
        /// Data folder read from the local-path file next to the executable, or the executable
        /// folder when that file is missing or blank.
        /// </summary>
        private string localPath;

        /// <summary>
        /// Set in the constructor from the IDrive profile, and replaced by SetProfileSecificData
        /// when it runs in remote-manage mode.
        /// </summary>
        private string strUserName;

        //Common File Paths..

        private IDComponent.Utility.Util objUtil;
        private SchBackup objScheduler;
        /// <summary>
        /// These names are filled from the resource dictionary in the constructor; several of the
        /// set names later get a profile or user suffix.
        /// </summary>
        private string BACKUPSET_FILE_NAME = string.Empty;
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;
        private string SCHDATAFILE = string.Empty;
        private string BACKUPSET_NAME = string.Empty;
        private string MAPPED_DRIVE_BACKUPSET_NAME = string.Empty;
        private string REMOTE_MANAGE_DEFAULT_BKPSET = string.Empty;
        private string IBLOCAL_PATH_FILE_NAME = string.Empty;
        private string BACKUPNOWSET = string.Empty;
        private string APPID = string.Empty;
        /// <summary>
        /// Set by AddContextMenuItemsToBackupSet to the set name it finally chose; Main reads it
        /// for the content-changed notification in command 5.
        /// </summary>
        private string bkpset_name = string.Empty;
        /// <summary>
        /// Formatted into the HomeLink resource by UpgradeAccount.
        /// </summary>
        private string strCurLanguageCode = string.Empty;

        /// <summary>
        /// Resources must load first, because GetLocalandAppDataPath needs IBLOCAL_PATH_FILE_NAME
        /// and Util and SchBackup need both resolved folders.
        /// </summary>
        public RemoteManage(int nAPP_ID)
        {
            ResourceDictionary.Resources.LoadResources(nAPP_ID);
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            SCHDATAFILE = ResourceDictionary.Resources.GetResource("schDataFile");
            BACKUPSET_FILE_NAME = ResourceDictionary.Resources.GetResource("BackupsetFileName");
            BACKUPSET_NAME = ResourceDictionary.Resources.GetResource("BackupsetName");
            MAPPED_DRIVE_BACKUPSET_NAME = ResourceDictionary.Resources.GetResource("MappedDriveBackupsetName");
            REMOTE_MANAGE_DEFAULT_BKPSET = ResourceDictionary.Resources.GetResource("RemoteMgmtBksetName");
            IBLOCAL_PATH_FILE_NAME = ResourceDictionary.Resources.GetResource("IBLocalAppPathFName");
            APPID = ResourceDictionary.Resources.GetResource("Id");
            BACKUPNOWSET = ResourceDictionary.Resources.GetResource("BackupNowSetName");


            GetLocalandAppDataPath(ref localPath, ref applicationPath);

            objUtil = new IDComponent.Utility.Util(localPath, applicationPath);
            // The pipe client is bound to the current profile name before any file work starts.
            FileWriterPipeClient.Instance.Initialize(Util.GetCurrentProfilename());
            string sUserName = "";
            // Reads the UserName key from the IDrive ini kept under the data folder's common
            // directory.
            objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);

            if (sUserName != "")
            {
                sUserName.TrimEnd(new char[0]);
                sUserName.TrimStart(new char[0]);
            }
            strUserName = sUserName;

            // The scheduler gets the same two folders, so its files live beside the ones objUtil
            // uses.
            objScheduler = new SchBackup(localPath, applicationPath);

            //Set the application culture to user chosen

            if (string.IsNullOrEmpty(IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage))
            {
                IDComponent.Localization.LocalizationResourceManager.Instance.ConfigureLocalizationLanguage();
            }

            System.Threading.Thread.CurrentThread.CurrentUICulture =
                new CultureInfo(IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage);
        }

        /// <summary>
        /// Returns Installation path of given Windows Module
        /// </summary>
        /// <returns>string</returns>
        private string GetWindowModuleFileName()
        {
            // The builder is pre-filled to its full capacity, and that capacity is passed as
            // nSize, so the call has room for up to 1024 characters.
            StringBuilder sb = new StringBuilder(MAX_PATH_LEN);
            sb.Append('\0', MAX_PATH_LEN);
            try
            {
                // A null module handle makes GetModuleFileName return the path of the current
                // process executable.
                GetModuleFileName(IntPtr.Zero, sb, sb.Capacity);
            }
            catch
            {
                // No kernel32 (Mono outside Windows): this program's path, in the backslash form used below.
                sb.Clear().Append(typeof(RemoteManage).Assembly.Location.Replace('/', '\\'));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Returns the number of characters copied; the caller ignores it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetModuleFileName
                     ([In]
                       IntPtr hModule,
                      [Out]
                       StringBuilder lpFilename,
                      [MarshalAs(UnmanagedType.U4), In]
                       int nSize);

        /// <summary>
        /// Reads the first line (bReadLine true) or the whole text of folder plus file with the
        /// given encoding into sFileData. It returns true whenever the file exists and opens, even
        /// when it is empty, and returns false when the path is blank, the file is missing or any
        /// exception occurs. The file is opened read-only and read sharing is allowed.
        /// </summary>
        private bool FileReadLineAll(string sFolderPath, string sFilePath, bool bReadLine, System.Text.Encoding EncMode, ref string sFileData)
        {
            StreamReader objSR = null;
            FileStream objFS = null;

            try
            {
                // The joined path goes through Util.FixPath for both the existence check and the
                // open.
                if ((((sFolderPath + sFilePath) != "") && File.Exists(Util.FixPath(sFolderPath + sFilePath))))
                {
                    objFS = File.Open(Util.FixPath(sFolderPath + sFilePath), FileMode.Open, FileAccess.Read, FileShare.Read);

                    if (objFS != null)
                    {
                        objSR = new System.IO.StreamReader(objFS, EncMode);
                        // For an empty file sFileData keeps whatever value the caller passed in.
                        if (!((objSR.EndOfStream)))
                            if (bReadLine)
                                sFileData = objSR.ReadLine();
                            else
                                sFileData = objSR.ReadToEnd();

                        // The streams are closed by hand on this path, and the catch below repeats
                        // the same cleanup for a failure part-way through.
                        objSR.Close();
                        objSR.Dispose();

                        objFS.Close();
                        objFS.Dispose();

                        return true;
                    }
                }

                if (objFS != null)
                {
                    objFS.Close();
                    objFS.Dispose();
                }

                return false;
            }
            catch
            {
                if (objSR != null)
                {
                    objSR.Close();
                    objSR.Dispose();
                }

                if (objFS != null)
                {
                    objFS.Close();
                    objFS.Dispose();
                }

                return false;
            }
        }

        /// <summary>
        /// Example: with the executable at C:\App\run.exe, strExePath becomes C:\App\ and the
        /// local-path file in that folder is read as UTF-16 text. If it holds C:\Data followed by
        /// CR LF, strLocalPath becomes C:\Data\. If it is missing or blank, strLocalPath becomes
        /// C:\App\. Any exception is swallowed and leaves the ref values as they stood.
        /// </summary>
        private void GetLocalandAppDataPath(ref string strLocalPath, ref string strExePath)
        {
            string sLocalPath = string.Empty;
            try
            {
                string sPath = GetWindowModuleFileName();

                if (sPath.LastIndexOf(@"\") > 0)
                    strExePath = sPath.Substring(0, sPath.LastIndexOf(@"\"));
                if (!strExePath.EndsWith(@"\")) strExePath = strExePath + @"\";

                // The whole file is read (bReadLine false) with Encoding.Unicode, so the file is
                // expected to be UTF-16.
                FileReadLineAll(strExePath, IBLOCAL_PATH_FILE_NAME, false, System.Text.Encoding.Unicode, ref sLocalPath);

                // Trim() is used only to test for blank content; the stored value has only CR and
                // LF removed at its ends, so spaces stay.
                strLocalPath = (!string.IsNullOrEmpty(sLocalPath.Trim())) ? sLocalPath.Trim(new char[] { '\n', '\r' }) : strExePath;

                if (!strLocalPath.EndsWith(@"\")) strLocalPath = strLocalPath + @"\";
                if (!strExePath.EndsWith(@"\")) strExePath = strExePath + @"\";

            }
            catch
            {
            }
        }

        private bool SaveBackupSetData(string strBksetFname)
        {
            bool bSuccess = false;
            try
            {

                string sTempBkSetFile = localPath + IBCOMMON + "\\" + strUserName + "\\" + strBksetFname + ".txt";

                if (Util.FileExists_Long(sTempBkSetFile))
                {
                    objUtil.WriteBackupSetXML(BACKUPSET_NAME, strUserName, BackupSetType.Normal);

                    // get the dirs to read
                    List<string> arrBkSetData = new List<string>();
                    objUtil.ReadBackupSetData(strUserName, string.Empty, ref arrBkSetData, sTempBkSetFile, true);

                    // write it to content file
                    objUtil.WriteBackupSetContent(BACKUPSET_NAME, strUserName, arrBkSetData, 0, false, false);

                    Util.DeleteFileEx(sTempBkSetFile);
                    bSuccess = true;
                }

            }
            catch
            {
                objUtil.Write_Trace("Error in SaveBackupSetData");
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Handles command 2 and is also the last step of AddSchBackupSet. A false result from the
        /// scheduler and an exception both write a trace and return false.
        /// </summary>
        private bool SaveDefaultBackupSetSchedule()
        {
            try
            {
                if (objScheduler.WriteDefaultBkupSch(strUserName))
                {
                    return true;
                }

                objUtil.Write_Trace("Error SaveDefaultBackupSetSchedule");
                return false;

            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in SaveDefaultBackupSetSchedule" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Handles command 3 by copying the current content of BACKUPSET_NAME into the set named
        /// RemoteBkset; the call passes true for the flag that the other content writes pass as
        /// false.
        /// </summary>
        private bool ProcessDefaultBksetItems()
        {
            try
            {
                List<string> arrBkSetData = new List<string>();
                objUtil.ReadBackupSetContent(BACKUPSET_NAME, strUserName, ref arrBkSetData);
                objUtil.WriteBackupSetContent("RemoteBkset", strUserName, arrBkSetData, 0, true, false);

                return true;
            }
            catch
            {
                objUtil.Write_Trace("Error in ProcessDefaultBksetItems");
                return false;
            }
        }

        /// <summary>
        /// Handles command 4 by letting the scheduler load its default schedule data for the user.
        /// </summary>
        private bool ProcessDefaultSchItems()
        {
            try
            {

                objScheduler.LoadDefaultSchData(strUserName);
                return true;
            }
            catch
            {
                objUtil.Write_Trace("Error in ProcessDefaultSchItems");
                return false;
            }
        }

        /// <summary>
        /// True when the drive resolves to a UNC path, as a mapped network drive does, or when it
        /// is removable; for example Z:\ mapped to \\srv\share gives true.
        /// </summary>
        private bool IsMappedDriveContextMenuItemAdded(string newlyAddedDrivePath)
        {
            return (this.objUtil.GetUNCPath(newlyAddedDrivePath).StartsWith(@"\\") || this.objUtil.IsRemovableDrive(newlyAddedDrivePath));
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so c:\a\b is not under C:\A. A trailing
        /// separator on folder is trimmed before one is added back, so C:\A\ and C:\A as folder
        /// give the same result.
        /// </summary>
        private static bool IsSameOrUnderPath(string path, string folder)
        {
            return path.Equals(folder) || path.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        /// <summary>
        /// Merges the paths picked from the context menu into a backup set. The temporary file
        /// ContextMenu\&lt;name&gt;.txt holds the target set name first, then the selected paths.
        /// After choosing the real target set, it loads that set's content, folds each new path in
        /// with parent/child rules, writes the set only if something changed, and, for sets other
        /// than backup-now, tells the service over TCP. Returns true whenever the file existed and
        /// processing reached the end. Returns false when the file is missing, mapped-drive
        /// authentication fails or an exception occurs.
        /// </summary>
        private bool AddContextMenuItemsToBackupSet(string sTempContextBkSetName)
        {
            try
            {
                // The connect handler is attached before the connection starts, so the
                // registration message goes out as soon as the client connects and before the
                // change messages below.
                IDComponent.TCP.TCPClientWrapper.Instance.clientConnected += new EventHandler<EventArgs>(client_clientConnected);
                IDComponent.TCP.TCPClientWrapper.Instance.StartClientConnection();

                string sTempBkSetFile = localPath + IBCOMMON + "\\" + strUserName + "\\" + "ContextMenu" + "\\" + sTempContextBkSetName + ".txt";

                //Check for existence of file
                string sBackupSetName = string.Empty;
                bool bItemAdded = false;
                bool bIsMappedDrive = false;

                if (Util.FileExists_Long(sTempBkSetFile))
                {
                    List<string> arrBkSetData = new List<string>();
                    objUtil.ReadBackupSetData(strUserName, string.Empty, ref arrBkSetData, sTempBkSetFile, true);

                    //After reading, delete the temporary backup set file
                    if (arrBkSetData.Count() > 1) //To check the formatting of the file
                    {
                        //Read backupset info
                        var tempBkSetData = new List<string>(arrBkSetData);
                        // The working copy tempBkSetData drops the set name below, while
                        // arrBkSetData keeps it until the content merge starts.
                        sBackupSetName = arrBkSetData.ElementAt(0);

                        //Perform required actions
                        if (!string.IsNullOrEmpty(sBackupSetName))
                        {
                            List<string> arrBkpSetContent = new List<string>();

                            // For app id 1 the requested name is mapped onto the real set names:
                            // "default backupset" in any case goes to BACKUPSET_NAME, and any
                            // other name goes to the backup-now set.
                            if (APPID == "1")
                            {
                                if (sBackupSetName.ToLowerInvariant() == "default backupset")
                                {
                                    sBackupSetName = BACKUPSET_NAME;
                                }
                                else
                                {
                                    sBackupSetName = BACKUPNOWSET;
                                }
                            }

                            tempBkSetData.RemoveAt(0);

                            // A UNC path is kept whole, and any other path is cut to its first
                            // three characters, for example D:\Docs\a.txt gives D:\.
                            string firstItemDrive = tempBkSetData[0].StartsWith(@"\\") ? tempBkSetData[0] : tempBkSetData[0].Substring(0, 3);

                            // For ordinary sets, a first item on a network, removable or UNC
                            // location sends the whole request to the mapped-drive set. A request
                            // naming the mapped-drive set whose first item is local goes to the
                            // normal set instead.
                            if (sBackupSetName != BACKUPNOWSET)
                            {
                                if (this.IsMappedDriveContextMenuItemAdded(firstItemDrive) || firstItemDrive.StartsWith(@"\\"))
                                {
                                    sBackupSetName = MAPPED_DRIVE_BACKUPSET_NAME;
                                    bIsMappedDrive = true;
                                }
                                else if (sBackupSetName == MAPPED_DRIVE_BACKUPSET_NAME)
                                {
                                    sBackupSetName = BACKUPSET_NAME;
                                }
                            }
                            else
                            {
                                // The backup-now set instead needs every mapped drive and UNC
                                // share in the selection to be reachable or authenticated. A
                                // refusal deletes the temporary file and stops here.
                                if (!this.CheckForMappedDriveAuthentication(tempBkSetData))
                                {
                                    Util.DeleteFileEx(sTempBkSetFile);
                                    return false;
                                }
                            }

                            bkpset_name = sBackupSetName;

                            // Loads the existing entries of the chosen set, into which the new
                            // paths are merged.
                            objUtil.ReadBackupSetContent(sBackupSetName, strUserName, ref arrBkpSetContent);

                            // Remove backupset info
                            arrBkSetData.RemoveAt(0);
                            // The removal loop below depends on this order, because it deletes
                            // only the consecutive run of entries under the new folder, starting
                            // at the first match.
                            arrBkpSetContent.Sort();


                            // Distinct drops repeated selections. For each selected path the
                            // existing entries are scanned: an exact match or an existing parent
                            // folder means nothing is added. Existing entries under a selected
                            // folder are replaced by that folder. If the scan reaches the end with
                            // no break, the path is appended.
                            foreach (string temp in arrBkSetData.Distinct().ToList())
                            {
                                if (!string.IsNullOrEmpty(temp))
                                {
                                    // i follows the position of bkpsetTemp in arrBkpSetContent and
                                    // also counts empty entries, so i equal to bkpsetcount after
                                    // the loop means it ran to the end without a break.
                                    int i = 0;
                                    int bkpsetcount = arrBkpSetContent.Count();
                                    foreach (string bkpsetTemp in arrBkpSetContent)
                                    {
                                        if (!string.IsNullOrEmpty(bkpsetTemp))
                                        {
                                            // The containment test is a path-prefix match. For
                                            // example, "C:\A" matches "C:\A\B" but not "C:\AB".
                                            if (IsSameOrUnderPath(bkpsetTemp, temp))
                                            {
                                                if (bkpsetTemp.Equals(temp))
                                                    break;

                                                // File.GetAttributes reads the selected path from
                                                // disk, so a path that no longer exists throws and
                                                // ends the whole method in the catch.
                                                if ((File.GetAttributes(temp) & FileAttributes.Directory) != FileAttributes.Directory)
                                                {
                                                    i++;
                                                    continue;
                                                }


                                                // Example: content [C:\A\B, C:\A\C, C:\D] and
                                                // selected C:\A. The first match is at i=0, the walk
                                                // counts C:\A\B and C:\A\C and stops at C:\D, so
                                                // fCount=2. RemoveRange(0,2) and Add leave [C:\D,
                                                // C:\A]. If the run reaches the end of the list, the
                                                // bound check stops the walk with fCount covering
                                                // the last entry.
                                                int fCount = 0;
                                                string bkpitemcomp = bkpsetTemp;
                                                while (IsSameOrUnderPath(bkpitemcomp, temp))
                                                {
                                                    fCount++;
                                                    if (i + fCount >= bkpsetcount) break;
                                                    bkpitemcomp = arrBkpSetContent[i + fCount];
                                                }
                                                arrBkpSetContent.RemoveRange(i, fCount);
                                                // The list has just been modified, so the break
                                                // below must leave the foreach at once; carrying on
                                                // enumerating would throw InvalidOperationException.
                                                // The folder is appended at the end, so later
                                                // selections scan a list that is no longer fully
                                                // sorted.
                                                arrBkpSetContent.Add(temp);

                                                bItemAdded = true;

                                                break;
                                            }
                                            else if (IsSameOrUnderPath(temp, bkpsetTemp) && (File.GetAttributes(bkpsetTemp) & FileAttributes.Directory) == FileAttributes.Directory)
                                            {
                                                break;
                                            }
                                        }
                                        i++;
                                    }
                                    if (i == bkpsetcount && !string.IsNullOrEmpty(temp))
                                    {
                                        arrBkpSetContent.Add(temp);
                                        bItemAdded = true;
                                    }
                                }
                            }

                            if (bItemAdded)
                            {
                                // The set is written only when at least one path was added or
                                // replaced a run of children; the mapped-drive flag from the
                                // choice above goes with it.
                                objUtil.WriteBackupSetContent(sBackupSetName, strUserName, arrBkpSetContent, 0/*files*/, false, bIsMappedDrive);

                                if (sBackupSetName != BACKUPNOWSET)
                                {
                                    // The fixed sleeps of 1 s, 0.5 s and 5 s separate the write,
                                    // the status request and the change notification, adding 6.5
                                    // seconds to each merge into a non-backup-now set.
                                    System.Threading.Thread.Sleep(1000);

                                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.TCPCommand(IDComponent.TCP.Commands.GETACTIVESTATUS, sBackupSetName));

                                    System.Threading.Thread.Sleep(500);

                                    // The notification carries the raw selected paths, with the
                                    // set name already removed, together with the Windows account
                                    // name and the application user name.
                                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.BackupSetChangedFromContextMenu(sBackupSetName, arrBkSetData, Environment.UserName, strUserName));

                                    System.Threading.Thread.Sleep(5000);
                                }
                            }
                        }
                    }

                    // The temporary file is deleted whenever it existed and processing got this
                    // far, whether or not anything changed.
                    Util.DeleteFileEx(sTempBkSetFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AddContextMenuItemsToBackupSet. Reason: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Collects the selected items that lie on network drives and reduces them to distinct
        /// drive letters. For each letter it resolves the UNC path and checks whether the share is
        /// open; a closed one with no stored credentials needs the authentication window. UNC items
        /// are then checked at their \\server\share root. Returns false only when the user cancels
        /// the window or a UNC root check fails; exceptions are traced and still give true.
        /// </summary>
        private bool CheckForMappedDriveAuthentication(List<string> items)
        {
            try
            {                

                IEnumerable<string> networkDrives = new List<string>();
                List<string> usedMappedDrives = new List<string>();

                // DriveInfo names include the root, for example Z:\, so StartsWith below matches
                // items such as Z:\Docs.
                networkDrives = DriveInfo.GetDrives().ToList().Where(x => (
                (x.DriveType == DriveType.Network))).Select(x => x.Name);

                foreach (string networkDrive in networkDrives)
                {
                    // The inner Any tests each item against every network drive, so a matching
                    // item is added once for each network drive present; Distinct on the letters
                    // below removes the repeats.
                    usedMappedDrives.AddRange(items.Where(item => networkDrives.Any(x => item.StartsWith(networkDrive))));
                }

                // Only the first character, the drive letter, is kept, and Distinct compares
                // case-sensitively.
                usedMappedDrives = usedMappedDrives.Select(x => x.Substring(0, 1)).Distinct().ToList();

                foreach (string driveLetter in usedMappedDrives)
                {
                    string sUNC = new UncUtil(objUtil.APPDATA_PATH, objUtil.EXEPATH).GetUNCPath(driveLetter[0].ToString() + ":");

                    // An empty UNC path ends the letter loop, but the UNC checks below still run
                    // and the method can still return true.
                    if (string.IsNullOrEmpty(sUNC.Trim()))
                    {
                        objUtil.Write_Trace("Unable to get the UNC path for destination drive: ", LogType.FILE, "");
                        break;
                    }

                    //Check for network availability
                    objUtil.Write_Trace("Remote Manage  Checking for open network");
                    // A null result from ReadMapInformation counts as not open.
                    if (!(objUtil.ReadMapInformation(driveLetter.Substring(0, 1), sUNC, true, false)?.IsOpen ?? false))
                    {
                        objUtil.Write_Trace("Remote Manage  " + driveLetter + " is closed network");
                        var readMap = objUtil.ReadMapInformation(driveLetter.Substring(0, 1), sUNC, true, false);
                        // The prompt is skipped when stored map information exists, has a drive
                        // letter or UNC path set, and has either an empty drive letter or both a
                        // user name and a password.
                        if (readMap != null && (string.IsNullOrEmpty(driveLetter) || readMap.DriveLetter != null || readMap.UNCPath != null)
                            && (readMap == null || string.IsNullOrEmpty(readMap.DriveLetter) || (!string.IsNullOrEmpty(readMap.UserName) && !string.IsNullOrEmpty(readMap.Password))))
                        {
                            continue;
                        }
                        objUtil.Write_Trace("Remote Manage  showing auth window");
                        // Accepting the window moves on to the next letter, while cancelling makes
                        // the whole check fail.
                        if (WindowService.ShowMapDriveAuthenticationWindow(driveLetter, sUNC, WindowService.WindowType.MAPPEDDRIVECONTEXTMENU))
                            continue;
                        else
                            return false;
                    }

                    // Reached only for drives whose share is already open, so their details are
                    // saved without prompting.
                    CheckMapDrive.SaveOpenNetworkMapDriveDetails(driveLetter, sUNC, objUtil,false);
                }

                foreach (var uncItem in items.Where(a => a.StartsWith(@"\")).Distinct().ToList())
                {
                    // Example: \\srv\share\dir\f.txt is trimmed and split into srv, share, dir and
                    // f.txt, and \\srv\share is checked; a path with only a server part is
                    // skipped.
                    var formattedPath = uncItem.Trim('\\').Split('\\');
                    if (formattedPath.Length > 1)
                    {
                        if (!CheckMapDrive.CheckForUNCPath(@"\\" + formattedPath[0] + @"\" + formattedPath[1], objUtil))
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in RemoteManageReadWrite.CheckForMappedDriveAuthentication " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Runs when the TCP client connects: it registers this process as the CONTEXTMENU client
        /// and then blocks the raising thread for 3 seconds.
        /// </summary>
        private void client_clientConnected(object sender, EventArgs e)
        {
            TCPServer.WriteTrace("RemoteManage Connected");

            objUtil.Write_Trace("CONTEXTMENU Connected.Sending Register client message.");
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.SENDREGISTEREDCLIENT, "CONTEXTMENU"));
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Handles command 6 after Main's confirmation. It writes the backup-now set XML, merges
        /// the selected items into it and, only if that succeeds, writes the schedule ini for an
        /// immediate run. It then stores Frequency Immediate, NTT as the current local time in the
        /// current culture's format and an empty Cutoff, and saves the default schedule.
        /// IsContextMenuBkpset is set for the whole run and reset in finally, including on early
        /// return or failure.
        /// </summary>
        private void AddSchBackupSet(string sTempContextBkSetName)
        {
            try
            {
                objScheduler.IsContextMenuBkpset = true;
                objUtil.WriteBackupSetXML(BACKUPNOWSET, strUserName,BackupSetType.BackupNow);
                if (!AddContextMenuItemsToBackupSet(sTempContextBkSetName)) { return; }
                #region create sch_ini file
                objScheduler.WriteWebMgmtSchINI("1", "", "", "", "", Util.CurrentUser(objUtil.APPDATA_PATH), "");
                objScheduler.BackupsetName = BACKUPNOWSET;
                #endregion 
                string sDate = DateTime.Now.ToString();
                objUtil.WriteUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "Frequency", "Immediate");
                objUtil.WriteUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "NTT", sDate);
                objUtil.WriteUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "Cutoff", "");


                SaveDefaultBackupSetSchedule();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error AddSchBackupSet: " + ex.Message);
            }
            finally
            {
                objScheduler.IsContextMenuBkpset = false;
            }
        }

        /// <summary>
        /// Main passes true when the command digit is below 5. In that mode the user name is
        /// re-read from the &lt;profile&gt;&lt;ELMERAIDRIVE&gt; section, and set names get the
        /// profile name as suffix; otherwise they get the current user's name. The mapped-drive set
        /// always gets the current user's name, and BACKUPNOWSET is suffixed only for app id 1.
        /// Names are appended, so a second call would add a second suffix.
        /// </summary>
        public void SetProfileSecificData(bool isRemoteManage)
        {
            if (isRemoteManage)
            {
                StringBuilder sParamValue = new StringBuilder(MAX_PATH_LEN);
                uint noChars;
                noChars = UtilDeclare.GetPrivateProfileString(Util.GetCurrentProfilename() + ELMERAIDRIVE, "USERNAME", "", sParamValue, MAX_PATH_LEN, localPath + IBCOMMON + "\\" + IBWINIDRIVEINI);
                strUserName = sParamValue.ToString(); ;
                // GetPrivateProfileString returns the number of characters copied, and the
                // substring keeps exactly those.
                strUserName = strUserName.Substring(0, (int)noChars);
                objScheduler.BackupsetName = objScheduler.BackupsetName + "_" + Util.GetCurrentProfilename();
                BACKUPSET_NAME = BACKUPSET_NAME + "_" + Util.GetCurrentProfilename();
                MAPPED_DRIVE_BACKUPSET_NAME = MAPPED_DRIVE_BACKUPSET_NAME + "_" + Util.CurrentUser(objUtil.APPDATA_PATH);
                if (APPID != "1")
                    return;
                BACKUPNOWSET = BACKUPNOWSET + "_" + Util.GetCurrentProfilename();
            }
            else
            {
                objScheduler.BackupsetName = objScheduler.BackupsetName + "_" + Util.CurrentUser(objUtil.APPDATA_PATH);
                BACKUPSET_NAME = BACKUPSET_NAME + "_" + Util.CurrentUser(objUtil.APPDATA_PATH);
                MAPPED_DRIVE_BACKUPSET_NAME = MAPPED_DRIVE_BACKUPSET_NAME + "_" + Util.CurrentUser(objUtil.APPDATA_PATH);
                if (APPID != "1")
                    return;
                BACKUPNOWSET = BACKUPNOWSET + "_" + Util.CurrentUser(objUtil.APPDATA_PATH);
            }
            // The trace line is reached only for app id 1, because other ids return earlier.
            objUtil.Write_Trace("Remote Manage - App Path: " + objUtil.APPDATA_PATH + " Backupset name: " + BACKUPSET_NAME + " User Name: " + strUserName);
        }
        /// <summary>
        /// Reads the stored password file for the user and decrypts it. It picks a server host and
        /// builds a form body with the URL-encoded user name and password and op_type=upgrade. The
        /// body is posted, and the browser is sent to a success, upgrade or home page depending on
        /// the result. A reply without SUCCESS: opens nothing, and every exception is only traced.
        /// </summary>
        public void UpgradeAccount()
        {
            string sResult = String.Empty;
            string accType = string.Empty;
            string strServerParameters = String.Empty;
            string serverType = string.Empty;
            string serverName = string.Empty;
            string pwd = string.Empty;
            bool isTrial = false;
            bool isProxy = false;
            try
            {
                // login status to be checked
                string en_pwd = string.Empty;
                objUtil.Read_File(localPath + "IBCOMMON\\" + strUserName + "\\", strUserName + ".txt", ref en_pwd);
                pwd = Util.DecryptPwd(en_pwd);

                // A trial account means app id 4 whose ACCTYPE in the server profile reads IBWIN.
                if ((APPID == "4") && (objUtil.ReadServerProfile(localPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", strUserName, pwd, ref accType) == true) && accType != "" && accType == "IBWIN")
                {
                    isTrial = true;
                }
                // App ids 3 and 4 take the host from the SERVERNAME profile key. Trial accounts
                // always use one fixed host, and otherwise one particular host name is swapped for
                // another while any other name is used as is. Without a server name the localized
                // home link opens and the method returns.
                if (APPID == "3" || APPID == "4")
                {
                    // read server name from the profile
                    objUtil.ReadUserProfile(localPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SERVERNAME", ref serverName);
                    if (!string.IsNullOrEmpty(serverName))
                    {
                        if (!isTrial)
                        {
                            if (serverName.ToLowerInvariant() == "www.elmera.com")
                            {
                                serverType = "www5.elmera.com";
                            }
                            else { serverType = serverName; }
                        }
                        else
                        {
                            serverType = "www.elmera.com";
                        }
                    }
                    else if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                    {
                        Util.OpenHelpUrl(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                        return;
                    }
                }
                else if (ResourceDictionary.Resources.GetResource("TomcatServerName").Length > 0)
                {
                    serverType = ResourceDictionary.Resources.GetResource("TomcatServerName");
                }
                if (ResourceDictionary.Resources.GetResource("ServerParameters").Length > 0)
                {
                    if (isTrial)
                    {
                        // UrlEncode escapes the user name and password, so characters such as & or
                        // = inside them cannot split the form fields.
                        strServerParameters = ResourceDictionary.Resources.GetResource("ServerParametersrsync") + HttpUtility.UrlEncode(strUserName) + "&pwd=" + HttpUtility.UrlEncode(pwd) + "&op_type=upgrade";
                    }
                    else
                    {
                        strServerParameters = ResourceDictionary.Resources.GetResource("ServerParameters") + HttpUtility.UrlEncode(strUserName) + "&pwd=" + HttpUtility.UrlEncode(pwd) + "&op_type=upgrade";
                    }
                }
                isProxy = objUtil.GetProxyStatus();

                var http = new IDComponent.Connect.HttpConnect(localPath, applicationPath);

                // A failed post opens the UpgradeLink page instead.
                if (http.ExecutePost(serverType, strServerParameters, "", isProxy, "POST", out sResult, "application/x-www-form-urlencoded"))
                {
                    sResult = sResult.Trim(new char[] { '\n', '\r' });
                    // The reply only has to contain SUCCESS:, and Replace removes every
                    // occurrence, leaving the rest as the suffix of the success link.
                    if (sResult.Contains("SUCCESS:"))
                    {
                        sResult = sResult.Replace("SUCCESS:", "");
                        if (!isTrial)
                        {
                            if (ResourceDictionary.Resources.GetResource("SuccessLink").Length > 0)
                            {
                                // App id 4 builds an https link from the chosen host, app id 1
                                // uses the resource link as is, and other ids open nothing.
                                if (APPID == "4")
                                {
                                    Util.OpenHelpUrl("https://" + serverType + ResourceDictionary.Resources.GetResource("SuccessLink") + sResult);
                                }
                                else if (APPID == "1")
                                {
                                    Util.OpenHelpUrl(ResourceDictionary.Resources.GetResource("SuccessLink") + sResult);
                                }
                            }
                        }
                        else
                        {
                            if (ResourceDictionary.Resources.GetResource("SuccessLinkrsync").Length > 0)
                            {
                                Util.OpenHelpUrl(ResourceDictionary.Resources.GetResource("SuccessLinkrsync") + sResult);
                            }
                        }
                    }
                }
                else
                {
                    if (ResourceDictionary.Resources.GetResource("UpgradeLink").Length > 0)
                    {
                        Util.OpenHelpUrl(ResourceDictionary.Resources.GetResource("UpgradeLink"));
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("id_web_read - UpgradeAccount: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true whenever the account is mobile-only, whatever the user answers;
        /// UpgradeAccount runs only when the dialog returns true. Main exits for app id 1 on true.
        /// </summary>
        public bool CheckIfMobileOnlyAcc()
        {
            if (objUtil.CheckforMobileOnlyAcc(strUserName))
            {
                if (BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY"), PopupType.INFO, WindowType.MAIN, false))
                {
                    UpgradeAccount();
                    return true;
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Entry 0 of bkpSetItems is the set name and entry 1 the first selected path. The result
        /// is true when the path's first two characters, for example Z:, start the name of a
        /// network or removable drive, or when the path is UNC. A list with one entry or fewer
        /// gives false, and any exception gives false.
        /// </summary>
        public static bool CheckForDrive(RemoteManage objWebmgmet, List<string> bkpSetItems)
        {
            try
            {
                var networkDrives = DriveInfo.GetDrives().ToList().Where(x => (
                (x.DriveType == DriveType.Network) || (x.DriveType == DriveType.Removable))).Select(x => x.Name);
                bool isDriveUsed = false;
                if (bkpSetItems.Count > 1)
                {
                    string firstItemDrive = bkpSetItems[1];
                    bool isUNCPath = firstItemDrive.StartsWith(@"\\");
                    // The single | evaluates both sides; the drive test runs even for a UNC path.
                    isDriveUsed = networkDrives.Any(item => item.StartsWith(firstItemDrive.Substring(0, 2)))
                                | isUNCPath;
                }
                return isDriveUsed;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static string guid = string.Empty;
        /// <summary>
        /// args[0] packs the app id in its first character, the command digit in its second, and a
        /// temporary file name from index 2 on. For example, 15Sel means app 1, command 5, file
        /// Sel.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string sGUID = "";
            //args[0] Param Bit 1 - x, Bit 2 -  b/s, 
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                return;
            }

            string sTemp = args[0].Trim();
            sTemp = args[0].Substring(0, 1);
            int nAPP_ID = Convert.ToInt32(sTemp);

            sGUID = args[0].Substring(1, 1);

            // Create and set the mutex

            Mutex mutx = null;
            try
            {
                RemoteManage objWebmgmet = new RemoteManage(nAPP_ID);


                int nVal = 0;
                // A non-digit command character parses as 0, which still counts as below 5 and
                // selects remote-manage profile data.
                int.TryParse(sGUID, out nVal);
                // set the profile specific data - mainly username and backupset name
                objWebmgmet.SetProfileSecificData(nVal < 5);

                if (nAPP_ID == 1 && objWebmgmet.CheckIfMobileOnlyAcc())
                    return;

                // Commands 7, 8 and 9 only show an error and exit. Command 6 exits if another
                // instance holds the per-app backup-now mutex or the user declines; that mutex
                // lives only for the duration of the prompt.
                switch (sGUID.ToLowerInvariant())
                {
                    case "6":
                        using (Mutex nCtReadSingletonMutex = new Mutex(false, @"Global\ContextMenu_BackupNow" + sTemp))
                        {
                            if (!(nCtReadSingletonMutex.WaitOne(0, false))) { return; }
                            if (!BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_BKPNOW_STATUS"), PopupType.INFOYESNO, WindowType.MAIN)) { return; }
                        }
                        break;
                    case "7":
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPNOW_CANT_START"), PopupType.ERROR, WindowType.MAIN, false);
                        return;
                    case "8":
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPNOW_NO_BKPSET"), PopupType.ERROR, WindowType.MAIN, false);
                        return;
                    case "9":
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPNOW_CANT_START_LOGIN"), PopupType.ERROR, WindowType.MAIN, false);
                        return;
                }

                // This per-app mutex runs one command at a time for each app id; a process that
                // cannot get it within 3 seconds exits without doing anything.
                mutx = new Mutex(false, @"Global\098F39BC302A4fbc8A45CA7361C8611A" + sTemp);
                if (!mutx.WaitOne(3000, false)) { return; }
                // switch through the commands, create the instances and run
                switch (sGUID.ToLowerInvariant())
                {
                    case "1":
                        // With exactly two characters the file name passed on is empty.
                        if (args[0].Length > 1)
                        {
                            objWebmgmet.SaveBackupSetData(args[0].Substring(2));
                        }
                        break;
                    case "2":
                        objWebmgmet.SaveDefaultBackupSetSchedule();
                        break;
                    case "3":
                        objWebmgmet.ProcessDefaultBksetItems();
                        break;
                    case "4":
                        objWebmgmet.ProcessDefaultSchItems();
                        break;
                    case "5":

                        bool hasAdminToucheduRestriction = false;
                        string remoteLockSettings = objWebmgmet.objUtil.GetRemoteManageLockSettings(objWebmgmet.strUserName);

                        // The lock settings need at least 22 characters; a '1' at index 7 blocks
                        // context-menu changes with an error.
                        if (!string.IsNullOrEmpty(remoteLockSettings) && remoteLockSettings.Length >= 22)
                        {
                            hasAdminToucheduRestriction = (remoteLockSettings[7] == '1') ? true : false;
                        }

                        if (hasAdminToucheduRestriction)
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("ERROR_ADMIN_LOCKED_SETTING"), PopupType.ERROR, WindowType.MAIN, false);
                        }
                        else
                        {
                            List<string> bkpSetItems = new List<string>();

                            string transferType = string.Empty;
                            objWebmgmet.objUtil.ReadUserProfile(objWebmgmet.localPath + objWebmgmet.IBCOMMON + "\\" + objWebmgmet.strUserName + "\\", objWebmgmet.IBWINSERVERINI, objWebmgmet.ELMERAIDRIVE, "BACKUPTYPE", ref transferType);

                            string sTemp_bkpset_path = objWebmgmet.localPath + objWebmgmet.IBCOMMON + "\\" + objWebmgmet.strUserName + "\\ContextMenu\\" + args[0].Substring(2) + ".txt";

                            // The temporary file is read here before
                            // AddContextMenuItemsToBackupSet deletes it, so bkpSetItems is still
                            // available for the notification below.
                            objWebmgmet.objUtil.ReadBackupSetData(objWebmgmet.strUserName, string.Empty, ref bkpSetItems, sTemp_bkpset_path, true);
                            bool isDriveUsed = CheckForDrive(objWebmgmet, bkpSetItems);

                            // The change is refused only when a backup is running for a dedup
                            // server user whose transfer type is neither NETWORK_INT nor
                            // NETWORK_SCH.
                            if (Util.IsBackupRunning(objWebmgmet.strUserName) &&
                                UtilDedup.Instance.IsDedupServerUser(objWebmgmet.strUserName) &&
                                transferType != "NETWORK_INT" &&
                                transferType != "NETWORK_SCH")
                            {
                                BriveDorMessageBoxForm.Show("The backup set cannot be modified while a backup is in progress. To modify the backup set, wait until the backup is completed or stop the backup.", PopupType.ERROR, WindowType.MAIN, false);
                            }
                            else
                            {
                                // With a network transfer type and a first item on a network or
                                // removable drive, a warning is shown, but the merge still runs.
                                if (Util.IsBackupRunning(objWebmgmet.strUserName))
                                {
                                    if(UtilDedup.Instance.IsDedupServerUser(objWebmgmet.strUserName))
                                    {
                                        if (transferType == "NETWORK_INT" || transferType == "NETWORK_SCH")
                                        {
                                            if (isDriveUsed)
                                            {
                                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_MAPDRIVE_BKP_STOP"), PopupType.ERROR, WindowType.MAIN, false);
                                            }
                                        }
                                    }
                                }
                                objWebmgmet.AddContextMenuItemsToBackupSet(args[0].Substring(2));
                            }

                            // After the set name is removed, the content-changed message is sent
                            // only when no selected item resolves to a UNC path. It carries the
                            // set name chosen by the merge, which stays empty if the merge never
                            // chose one.
                            if (bkpSetItems != null && bkpSetItems.Count > 0)
                            {
                                bkpSetItems.RemoveAt(0);
                                if (!bkpSetItems.Any(item => objWebmgmet.objUtil.GetUNCPath(item).StartsWith(@"\\")))
                                {
                                    TCPClient cl = TCPClientWrapper.Instance;
                                    BackupSetContentChanged e = new BackupSetContentChanged(objWebmgmet.strUserName,
                                                                     objWebmgmet.bkpset_name,
                                                                     false,
                                                                     BackupSetChangeType.SOURCE_ADD,
                                                                     new List<string>(),
                                                                     string.Empty,
                                                                     EnumRequestSource.APP_PLATFORM_REMOTEMANAGE);
                                    e.ProfileName = Util.StripSpecialChars(Util.GetCurrentProfilename());
                                    cl.SendMessage(e);

                                }
                            }
                        }
                        break;
                    case "6":
                        objWebmgmet.AddSchBackupSet(args[0].Substring(2));
                        break;
                    default:
                        break;
                }
                // On the normal path the mutex is released and closed after the command finishes.
                mutx.ReleaseMutex();
                if (mutx != null) { mutx.Close(); }
            }
            catch (Exception)
            {
                if (mutx != null) { mutx.ReleaseMutex(); }
                if (mutx != null) { mutx.Close(); }
            }
        }
    }
}
