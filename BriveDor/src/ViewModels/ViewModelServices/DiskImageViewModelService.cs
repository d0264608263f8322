/*
 * Shares disk-image screen state through one lazily created instance and connects the app to
 * network destinations. Tab-selection and visibility setters store the value and raise an event on
 * every assignment. CheckMapDrive resolves a drive letter to its UNC path, either records an
 * already open mapping or asks for credentials in a modal dialog, and then merges a record for the
 * drive into IDMappedDrives.txt. ConnectToNetworkLocation pings the server and runs a net-use
 * check on background tasks while the calling thread polls and pumps the dispatcher, and a
 * termination file can abandon the second wait.
 */
namespace BriveDor.ViewModels.ViewModelServices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml;
    using IxteZo.DiskImage;
    using IDUserControlLib.ViewModels.Folder_Selection;
    using IDUserControlLib.ViewModels.MessageBoxServices;
    using IDUserControlLib.ViewModels.Utility;
    using IDUserControlLib.Views.Windows.NetworkPathBox;
    using Util = IDComponent.Utility.Util;

    public class DiskImageViewModelService : BaseViewModels.BaseViewModel
    {
        /// <summary>
        /// Guards creation of the shared instance inside Instance.
        /// </summary>
        private static readonly object padlock = new object();
        private static DiskImageViewModelService instance = null;

        /// <summary>
        /// Built on first read of FilepathModel.
        /// </summary>
        private NetworkFilepathModel filepathModel = null;
        private int diskImageBackupSelected = 0;
        private bool isDiskCloneVisible = false;
        private int entireMCTabSelected = 0;

        public delegate void DiskImageBackupTabSelection(int selectedTab);

        public delegate void EntireMCTabSelection(int selectedTab);

        public delegate void DiskImageShowMainPage(bool show);

        public event DiskImageBackupTabSelection LoadDiskImageBackup;

        public event EntireMCTabSelection LoadEntireMCTabSelection;

        public event DiskImageShowMainPage DiskImageShowMainPageView;

        /// <summary>
        /// Private, so Instance is the only way to get an object; IBCOMMON, read here from the
        /// resources, is the folder segment both methods below add to the app and app-data paths.
        /// </summary>
        private DiskImageViewModelService()
        {
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
        }

        public static DiskImageViewModelService Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids the lock after creation, the inner
                // one keeps two racing threads from both creating an instance.
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new DiskImageViewModelService();
                        }
                    }
                }

                return instance;
            }
        }

        public NetworkFilepathModel FilepathModel
        {
            get
            {
                // Built from the current user's app path, exe path and profile name on first read;
                // assigning null makes the next read build a fresh one.
                if (filepathModel == null)
                {
                    filepathModel = new NetworkFilepathModel(
                        Utility.CurrentUserData.AppPath,
                        Utility.CurrentUserData.ExePath,
                        Utility.CurrentUserData.ProfileName);
                }

                return filepathModel;
            }
            set => filepathModel = value;
        }

        public int DiskImageBackupSelected
        {
            get => diskImageBackupSelected;
            set
            {
                // Raises on every assignment, even the same value, so subscribers also hear
                // repeated selections of one tab.
                diskImageBackupSelected = value;
                LoadDiskImageBackup?.Invoke(value);
            }
        }

        public bool IsDiskCloneVisible
        {
            get => isDiskCloneVisible;
            set
            {
                isDiskCloneVisible = value;
                // Every assignment is passed to DiskImageShowMainPageView, including unchanged
                // values.
                DiskImageShowMainPageView?.Invoke(value);
            }
        }

        public int EntireMCTabSelected
        {
            get => entireMCTabSelected;
            set
            {
                entireMCTabSelected = value;
                LoadEntireMCTabSelection?.Invoke(value);
            }
        }

        public MapDriveAuthWindow MapDriveDetails { get; private set; }

        /// <summary>
        /// Returns true when an open mapping was recorded or the credential record was written, and
        /// false for an empty UNC path, a declined dialog or any exception.
        /// </summary>
        public async Task<bool> CheckMapDrive(string strExpressDrive)
        {
            try
            {
                var sDestDriveLetter = strExpressDrive;
                var strUNCPath = ObjUtil.LetterToUNCPath(sDestDriveLetter);

                // An empty or blank UNC path means the letter maps to no share; the user is shown
                // the message with the letter appended and nothing is written.
                if (string.IsNullOrEmpty(strUNCPath.Trim()))
                {
                    BriveDorMessageBoxForm.Show(
                        LocalizationUtility.GetLocalizationString("MSG_POPUP_IMG_UNC_PATH") + sDestDriveLetter,
                        PopupType.Information,
                        WindowType.OK,
                        false);
                    return false;
                }

                var showAuthWindow = true;
                // An already open mapping is saved through SaveOpenNetworkMapDriveDetails and the
                // method returns without asking for credentials or touching IDMappedDrives.txt.
                if (await IDUserControlLib.ViewModels.Utility.CheckMapDrive.IsOpenNetworkMapDrive(sDestDriveLetter, ObjUtil, ""))
                {
                    IDUserControlLib.ViewModels.Utility.CheckMapDrive.SaveOpenNetworkMapDriveDetails(sDestDriveLetter, strUNCPath, ObjUtil, true);
                    showAuthWindow = false;
                    return true;
                }

                if (showAuthWindow)
                {
                    MapDriveDetails = new MapDriveAuthWindow(sDestDriveLetter, strUNCPath, true);

                    // The dialog is owned by the window whose ToString is "BriveDor.Shell"; if
                    // several match, the last one enumerated wins.
                    foreach (var window in Application.Current.Windows)
                    {
                        if (window.ToString().Equals("BriveDor.Shell"))
                        {
                            MapDriveDetails.Owner = (Window)window;
                        }
                    }

                    MapDriveDetails.WindowStartupLocation =
                        WindowStartupLocation.CenterOwner;

                    MapDriveDetails.ShowDialog();
                    // Declining the dialog returns false before any record is built, so the file
                    // stays as it was.
                    if (!((MapDriveAuthWindowViewModel)MapDriveDetails.DataContext).Result)
                    {
                        return false;
                    }
                }

                var strXML = string.Empty;

                var authenticate = "1";
                var machine = "";

                // Every path reaching here opened the dialog, so MapDriveDetails is set; the
                // record takes the dialog's letter plus ":", UNC path, user name and the password
                // passed through Util.EncryptPwd, with authunticate fixed to "1" and machine
                // empty.
                strXML = "<item drive=\"" + ((MapDriveAuthWindowViewModel)MapDriveDetails?.DataContext)?.MapDriveLetter + ":\" unc=\"" + ((MapDriveAuthWindowViewModel)MapDriveDetails?.DataContext)?.UNCPath + "\" authunticate=\"" + $"{authenticate}" + "\" machine=\"" + machine + "\" username=\"" + ((MapDriveAuthWindowViewModel)MapDriveDetails?.DataContext)?.Username + "\" password=\"" + Util.EncryptPwd(((MapDriveAuthWindowViewModel)MapDriveDetails.DataContext).Password) + "\"/>" + Environment.NewLine;

                // Writes & and ' literally, the raw form that the escaping step below expects when
                // the file is read back.
                strXML = strXML.Replace("&amp;", "&");
                strXML = strXML.Replace("&apos;", "'");

                String ExistingFileText = string.Empty;
                var strDriveLetterInFile = string.Empty;

                string sDestinationFile;

                sDestinationFile = GlobalOp.sAppPath + IBCOMMON + @"\IDMappedDrives.txt";

                // The current contents are read into memory and the file deleted, so the appends
                // below rebuild it line by line.
                if (File.Exists(sDestinationFile))
                {
                    sDestinationFile = GlobalOp.sAppPath + IBCOMMON + "\\IDMappedDrives.txt";
                    ObjUtil.Read_File(GlobalOp.sAppPath + IBCOMMON + "\\", "IDMappedDrives.txt", ref ExistingFileText);
                    Util.Delete(false, sDestinationFile);
                }

                // With no file or an empty one, the new record becomes the only line.
                if (string.IsNullOrEmpty(ExistingFileText))
                {
                    // Reads, deletes and writes all use sAppPath.
                    ObjUtil.WriteFile_Append(GlobalOp.sAppPath + IBCOMMON + "\\", "IDMappedDrives.txt", strXML, UnicodeEncoding.Unicode, false);
                    return true;
                }

                // Escapes raw & and ' so each stored line can be parsed by XmlReader.
                ExistingFileText = ExistingFileText.Replace("&", "&amp;");
                ExistingFileText = ExistingFileText.Replace("'", "&apos;");

                var delimiters = new[] { '\r', '\n' };

                // RemoveEmptyEntries drops the empty pieces left between \r and \n, so each
                // element is one stored line.
                var strFileStringArray = ExistingFileText.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                var sFileEntries = string.Empty;

                bool driveFound = false;
                foreach (var strFile in strFileStringArray)
                {
                    // A line that throws while being parsed is skipped without being written back,
                    // and the loop goes on.
                    try
                    {
                        // Lines without "drive" are not appended again, so the rebuilt file leaves
                        // them out.
                        if (strFile.Contains("drive"))
                        {
                            sFileEntries = strFile;
                            XmlReader xmlReaderDocument;
                            xmlReaderDocument = XmlReader.Create(new StringReader(strFile));
                            xmlReaderDocument.Read();
                            strDriveLetterInFile = xmlReaderDocument.GetAttribute("drive");

                            // Matches on the first character only and is case-sensitive: "Z"
                            // matches a stored "Z:" but not "z:"; a match keeps the stored drive,
                            // authunticate and machine values and takes the UNC path, user name
                            // and password from the dialog.
                            if (sDestDriveLetter[0].Equals(strDriveLetterInFile[0]))
                            {
                                driveFound = true;
                                sFileEntries = string.Empty;
                                authenticate = xmlReaderDocument.GetAttribute("authunticate");
                                machine = xmlReaderDocument.GetAttribute("machine");
                                sFileEntries = "<item drive=\"" + strDriveLetterInFile + "\" unc=\"" + ((MapDriveAuthWindowViewModel)MapDriveDetails?.DataContext)?.UNCPath + "\" authunticate=\"" + $"{authenticate}" + "\" machine=\"" + machine + "\" username=\"" + ((MapDriveAuthWindowViewModel)MapDriveDetails?.DataContext)?.Username + "\" password=\"" + Util.EncryptPwd(((MapDriveAuthWindowViewModel)MapDriveDetails?.DataContext)?.Password) + "\"/>";
                                sFileEntries = sFileEntries.Replace("&amp;", "&");
                                sFileEntries = sFileEntries.Replace("&apos;", "'");
                            }

                            xmlReaderDocument.Close();
                            xmlReaderDocument = null;

                            // Every parsed line is appended back, the replaced one unescaped and
                            // the others in the escaped text produced on reading.
                            ObjUtil.WriteFile_Append(GlobalOp.sAppPath + IBCOMMON + "\\", "IDMappedDrives.txt", sFileEntries + Environment.NewLine, UnicodeEncoding.Unicode, false);
                        }
                    }
                    catch
                    {
                    }
                }

                // When no stored line had this letter, the new record is appended at the end.
                if (!driveFound)
                {
                    ObjUtil.WriteFile_Append(GlobalOp.sAppPath + IBCOMMON + "\\", "IDMappedDrives.txt", strXML + Environment.NewLine, UnicodeEncoding.Unicode, false);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure is written to the UI trace and reported as false.
                ObjUtil.Write_UITrace("Error in CheckMapDrive: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns true when CheckNetUseCommand succeeds, setting BackupPath and ObjUtil.newPathUNC
        /// to the path it reported; false on a failed ping, a termination file, a failed check or
        /// an exception, with BackupPath left as passed in.
        /// </summary>
        public bool ConnectToNetworkLocation(string uncPath, string userName, string password, ref string BackupPath)
        {
            bool ping;
            string server;
            bool result;

            try
            {
                var serverName = uncPath.Trim();
                var strUsername = userName;
                var strPassword = password;
                server = serverName;

                // Reduces the path to the host name: "\\srv\share\dir" becomes "srv\share\dir" and
                // then "srv".
                if (serverName.StartsWith(@"\\"))
                {
                    server = server.Substring(server.IndexOf(@"\\") + 2).Trim();
                }

                if (server.Contains(@"\"))
                {
                    server = server.Substring(0, server.IndexOf(@"\")).Trim();
                }

                ping = false;
                var cancel = false;

                var t1 = new Task(() =>
                {
                    ping = ObjUtil.PingDrive(server);
                });
                t1.Start();

                // Polls every 100 ms and invokes an empty action at Background priority, so
                // dispatcher work queued at higher priority runs while the ping is awaited.
                while (!t1.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() => { }));
                }

                if (!ping)
                {
                    ObjUtil.Write_UITrace("ConnectToNetworkLocation: ping returned false for server: " + uncPath);
                    return false;
                }

                ObjUtil.Write_UITrace("ConnectToNetworkLocation: ping returned true for server: " + uncPath);

                server = @"\\" + server;
                result = false;
                var newUncPath = string.Empty;
                var listError = new List<string>();
                var t2 = new Task(() =>
                {
                    // Receives the full trimmed path in serverName, not just the host, and fills
                    // listError and newUncPath by reference.
                    result = ObjUtil.CheckNetUseCommand(serverName, strUsername, strPassword, ref listError,
                        ref newUncPath, "", false);
                });
                t2.Start();
                while (!t2.IsCompleted)
                {
                    // A MapTrmn.txt file under APPDATA_PATH plus IBCOMMON ends the wait and
                    // returns false without waiting for the check to finish.
                    if (File.Exists(ObjUtil.APPDATA_PATH + IBCOMMON + "\\MapTrmn.txt"))
                    {
                        ObjUtil.Write_UITrace(
                            "ConnectToNetworkLocation: Constants.MapTerminationFile File Exists terminating thread");
                        cancel = true;
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() => { }));
                        return false;
                    }

                    System.Threading.Thread.Sleep(100);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() => { }));
                }

                if (cancel)
                {
                    return false;
                }

                if (result)
                {
                    ObjUtil.Write_UITrace("ConnectToNetworkLocation: CheckNetUse returned true for server: " +
                                          serverName);
                    ObjUtil.newPathUNC = newUncPath;
                    BackupPath = newUncPath;
                    ObjUtil.Write_UITrace("ConnectToNetworkLocation: Connected to the server: " + serverName);
                }
                else
                {
                    ObjUtil.Write_UITrace("ConnectToNetworkLocation: CheckNetUse returned false for server: " +
                                          uncPath);
                    // On failure only the error GetErrorByPriority picks from listError is traced.
                    var ErrorMessage = ObjUtil.GetErrorByPriority(listError);
                    ObjUtil.Write_UITrace("Could not connect to the server: " + serverName);
                    ObjUtil.Write_UITrace("Error: " + ErrorMessage);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are traced and turned into false, so callers only see the boolean.
                ObjUtil.Write_UITrace("Error in ConnectToNetworkLocation: " + ex.ToString());
                return false;
            }
        }
    }
}
