/*
 * Builds the absolute paths of the sync client's per-account config, app-data, recent-list, log,
 * trace, selective-sync and INI files, and picks and creates the local sync folder. The
 * per-account and INI paths start from the text of IBLocalAppPath.txt in the folder given by
 * GetApplicationPath, followed by IBCOMMON and, for per-account files, an account folder. Methods
 * that take an account name also store it in the shared PathEngineValues.BriveDorUserName, which
 * TraceFilePath reads later, so TraceFilePath needs one of them to have run first. Several path
 * builders catch every exception and return null instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Sync
{
    public class PathEngine
    {
        /// <summary>
        /// Holds static fields only, so BriveDorUserName acts as process-wide state that each
        /// account-taking path method overwrites.
        /// </summary>
        internal struct PathEngineValues
        {
        
       
            /// <summary>
            /// These names embed the Windows login name, so two Windows users on one machine
            /// sharing a BriveDor account keep separate config files.
            /// </summary>
            public static string SyncConfigFileName = "Sync_" + Environment.UserName + ".config";
            /// <summary>
            /// Like the config name, this is computed once, when the struct's static fields are
            /// initialized.
            /// </summary>
            public static string SyncAppDataFileName = "AppData_" + Environment.UserName + ".config";
            public static string SyncRecentListFileName = "RecentList_" + Environment.UserName + ".config";
            /// <summary>
            /// Unlike the three names above, this carries no Windows user name;
            /// GetBackupBandWidthFilePath puts it in place of SyncConfigFileName.
            /// </summary>
            public static string BandWidthFileName = "backupBW";
            /// <summary>
            /// Starts empty, so a TraceFilePath call before any account-taking method builds a path
            /// whose account segment is empty.
            /// </summary>
            public static string BriveDorUserName = "";
        }

        /// <summary>
        /// Returns &lt;IBLocalAppPath.txt
        /// text&gt;IBCOMMON\&lt;account&gt;\ValvoTroData\Sync_&lt;Windows user&gt;.config and
        /// records the account in the shared state. The file is reread as UTF-16 on every call and
        /// its text is used verbatim, so it must already end with a path separator, and a trailing
        /// newline in it would end up inside the path. A missing file or any other exception is
        /// logged and yields null.
        /// </summary>
        public static string GetSyncConfigFullFilePath(string BriveDorUserName)
        {
            try
            {
                PathEngineValues.BriveDorUserName = BriveDorUserName;
               
                return File.ReadAllText(GetApplicationPath() + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + BriveDorUserName + @"\ValvoTroData\" + PathEngineValues.SyncConfigFileName;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in GetSyncConfigFullFilePath: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Same layout as GetSyncConfigFullFilePath, but ends in the AppData_&lt;Windows
        /// user&gt;.config name; returns null on any exception.
        /// </summary>
        public static string GetSyncAppDataFullFilePath(string BriveDorUserName)
        {
            try
            {
                PathEngineValues.BriveDorUserName = BriveDorUserName;
                return File.ReadAllText(GetApplicationPath() + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + BriveDorUserName + @"\ValvoTroData\" + PathEngineValues.SyncAppDataFileName;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in GetSyncAcctInfoFullFilePath: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Same layout again, ending in the RecentList_&lt;Windows user&gt;.config name; returns
        /// null on any exception.
        /// </summary>
        public static string GetSyncRecentListFullFilePath(string BriveDorUserName)
        {
            try
            {
                PathEngineValues.BriveDorUserName = BriveDorUserName;
             
                return File.ReadAllText(GetApplicationPath() + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + BriveDorUserName + @"\ValvoTroData\" + PathEngineValues.SyncRecentListFileName;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in GetSyncAcctInfoFullFilePath: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Like GetSyncConfigFullFilePath, but the account comes from the UserName key of the
        /// BriveDor section in the INI at GetBriveDorIniPath, and the shared account name is left
        /// unchanged. A missing key reads as an empty string, which gives a path with an empty
        /// account segment.
        /// </summary>
        public static string GetCommonConfigFullFilePath()
        {
            try
            {
               
                string BriveDorUserName = ReadWriteINI.IniReadValue(ReadWriteINI.INISection.BriveDor, ReadWriteINI.INIKey.UserName, GetBriveDorIniPath());
                return File.ReadAllText(GetApplicationPath() + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + BriveDorUserName + @"\ValvoTroData\" + PathEngineValues.SyncConfigFileName;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in GetCommonConfigFullFilePath: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns the account's ValvoTroData folder with a trailing backslash; the trace and
        /// selective-sync names are appended to it. Unlike its siblings, this method returns null
        /// without logging anything.
        /// </summary>
        public static string GetUserIDFolderPath(string BriveDorUserName)
        {
            try
            {
                PathEngineValues.BriveDorUserName = BriveDorUserName;
                
                return File.ReadAllText(GetApplicationPath() + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + BriveDorUserName + @"\ValvoTroData\";
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one XML log path per day and operation kind, for example
        /// IBCOMMON\&lt;name&gt;\Session\LOGXML\&lt;MM-dd-yyyy&gt;_SyncDn.xml for SyncDown.
        /// </summary>
        public static string GetLOGXMLFullFilePath(string BriveDorUserName, XMLogWriter.OperationType OpType)
        {
            try
            {
                PathEngineValues.BriveDorUserName = BriveDorUserName;
                string sXMLogFilePath = string.Empty;

                string  LogUpdateUserName = string.Empty;
                // The log folder is named from the UProfile_Desktop setting in the account's
                // config file, not from the account name.
                string ValueFromConfigFile = UserSettingsReaderWriter.GetConfigurationValue(GetSyncConfigFullFilePath(BriveDorUserName), ConfigurationKey.UProfile_Desktop);
                // Falls back to the Windows user name when the setting equals it, is empty, or
                // holds the NoFileorKey marker.
                if (ValueFromConfigFile.Equals(Environment.UserName) || string.IsNullOrEmpty(ValueFromConfigFile) || ValueFromConfigFile.Equals(ConfigurationKey.NoFileorKey.ToString()))
                {
                    LogUpdateUserName = Environment.UserName;
                }
                else
                {
                    LogUpdateUserName = ValueFromConfigFile;
                }

                string sSyncAppsPath = GetApplicationPath();
                // An OpType not listed below leaves the path empty, so the caller gets an empty
                // string rather than null.
                switch (OpType)
                {
                    case XMLogWriter.OperationType.SyncUp:
                        sXMLogFilePath = File.ReadAllText(sSyncAppsPath + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + LogUpdateUserName + @"\Session\LOGXML\" + DateTime.Now.ToString("MM-dd-yyyy") + "_SyncUp.xml";
                        break;
                    case XMLogWriter.OperationType.SyncDown:
                        sXMLogFilePath = File.ReadAllText(sSyncAppsPath + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + LogUpdateUserName + @"\Session\LOGXML\" +DateTime.Now.ToString("MM-dd-yyyy") + "_SyncDn.xml";
                        break;
                    case XMLogWriter.OperationType.SyncDel:
                        sXMLogFilePath = File.ReadAllText(sSyncAppsPath + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + LogUpdateUserName + @"\Session\LOGXML\" + DateTime.Now.ToString("MM-dd-yyyy") + "_SyncDel.xml";
                        break;
                    case XMLogWriter.OperationType.SyncRen:
                        sXMLogFilePath = File.ReadAllText(sSyncAppsPath + @"\IBLocalAppPath.txt", Encoding.Unicode) + @"IBCOMMON\" + LogUpdateUserName + @"\Session\LOGXML\" + DateTime.Now.ToString("MM-dd-yyyy") + "_SyncRen.xml";
                        break;
                }
                return sXMLogFilePath;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in GetLOGXMLFolderPath: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Appends Log\TrayTrace.txt to the folder of the account last stored in PathEngineValues.
        /// If GetUserIDFolderPath returns null, C# concatenation treats null as empty, and the
        /// result is the relative path Log\TrayTrace.txt.
        /// </summary>
        public static string TraceFilePath()
        {
            string file_path = "";
            try
            {
                file_path = GetUserIDFolderPath(PathEngineValues.BriveDorUserName);
                file_path += "Log\\TrayTrace.txt";
            }
            catch (Exception )
            {
                return null;
            }
            return file_path;
        }

        /// <summary>
        /// Returns Selective Sync Config xml Full File Path which has list of selected folders
        /// </summary>
        /// <param name="briveDorUserName"></param>
        /// <returns></returns>
        public static string SelectiveSyncServerListXmlPath(string briveDorUserName)
        {
            // There is no exception handling here. The file name carries no Windows user name, so
            // every Windows user of the account shares this list.
            return GetUserIDFolderPath(briveDorUserName) + "\\" + "SelSyncServer.config";
        }

        /// <summary>
        /// Returns Selective Sync Config xml Full File Path which has list of unselected folders
        /// </summary>
        /// <param name="briveDorUserName"></param>
        /// <returns></returns>
        public static string SelectiveSyncUnselectedListXmlPath(string briveDorUserName)
        {
            // This list is kept per Windows user as UnSel_<Windows user>.config, in the same
            // account folder.
            return GetUserIDFolderPath(briveDorUserName) + "\\" + "UnSel_"+Environment.UserName + ".config";
        }

        /// <summary>
        /// Puts the bandwidth file name in place of the config file name, so
        /// ...\ValvoTroData\Sync_&lt;user&gt;.config becomes ...\ValvoTroData\backupBW. A path
        /// without that name comes back unchanged. A null argument throws a NullReferenceException,
        /// which is not caught here.
        /// </summary>
        public static string GetBackupBandWidthFilePath(string SyncConfigFileFullPath)
        {
            return SyncConfigFileFullPath.Replace(PathEngineValues.SyncConfigFileName, PathEngineValues.BandWidthFileName);
        }

        /// <summary>
        /// Returns IBCOMMON\brivedor.ini under the path read from IBLocalAppPath.txt, which is
        /// decoded here as UTF-8; the file is shared by all accounts. On failure this returns an
        /// empty string, not null.
        /// </summary>
        public static string GetBriveDorIniPath()
        {
            try
            {
                return File.ReadAllText(GetApplicationPath()+ @"\IBLocalAppPath.txt", Encoding.UTF8) + @"IBCOMMON\" + "brivedor.ini";
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in GetBriveDorAppDataPath: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Resolves an account's local sync folder, saves it and makes sure it exists. A value
        /// already stored under SyncExplorerPath is kept and mirrored into the companion file,
        /// whose path is the config path plus S. Otherwise the companion is checked, and failing
        /// that a default is chosen from the user profile and saved. A non-empty result that cannot
        /// be created is replaced with an empty string.
        /// </summary>
        public static string GetBriveDorSyncExplorerPath(string configurationPath, string brivedorUserName)
        {
            string returnpath = string.Empty;
            string sPathConfigS = string.Empty;
            PathEngineValues.BriveDorUserName = brivedorUserName;
           returnpath = UserSettingsReaderWriter.GetConfigurationValue(configurationPath, ConfigurationKey.SyncExplorerPath);
            if (string.IsNullOrEmpty(returnpath) || returnpath.Equals(ConfigurationValue.NoFileorKey.ToString()))
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Fresh Installation or clean installation");

                //// look into configS
                string valueconfigS = string.Empty;
                // The companion is checked only when a config path was given, since its path is
                // that config path with S appended.
                if (!string.IsNullOrEmpty(configurationPath))
                    valueconfigS = UserSettingsReaderWriter.GetConfigurationValue(configurationPath + "S", ConfigurationKey.SyncExplorerPath);

                if (!string.IsNullOrEmpty(valueconfigS) && !valueconfigS.Equals(ConfigurationValue.NoFileorKey.ToString()))
                {
                    returnpath = valueconfigS;
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Sync Explorer path from configS");
                }
                else
                {
                    // Defaults sit under USERPROFILE. Without it, the parent of the Desktop folder
                    // is used instead; if Desktop has no parent, the null becomes empty and the
                    // prefix is just a backslash.
                    returnpath = Environment.GetEnvironmentVariable("userprofile");
                    if (!string.IsNullOrEmpty(returnpath))
                    {
                        // Default candidates are %USERPROFILE%\Cloud-Drive and
                        // %USERPROFILE%\BriveDor-Sync.
                        sPathConfigS = returnpath + "\\Cloud-Drive";
                        returnpath = returnpath + "\\BriveDor-Sync";
                    }
                    else
                    {
                        returnpath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.Desktop))?.ToString() + "\\";
                        sPathConfigS = returnpath + "Cloud-Drive";
                        returnpath = returnpath + "BriveDor-Sync";
                    }
                    // The variable names are swapped relative to their contents: this one holds
                    // the BriveDor-Sync_<user> path.
                    string sTempPathConfigS = returnpath +"_"+ brivedorUserName;
                    string sTempreturnpath = sPathConfigS +"_"+ brivedorUserName;
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Default BriveDor-Sync   = " + returnpath);
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Default Cloud-Drive   = " + sPathConfigS);
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "BriveDor-Sync_username  = " + sTempPathConfigS);
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Cloud-Drive_username  = " + sTempreturnpath);
                    // A folder suffixed with the account name wins, with BriveDor-Sync_<user>
                    // checked before Cloud-Drive_<user>.
                    if (Directory.Exists(sTempPathConfigS))
                    {
                        returnpath = sTempPathConfigS;
                    }
                    else if(Directory.Exists(sTempreturnpath))
                    {
                        returnpath = sTempreturnpath;
                    }
                    else if (!Directory.Exists(sPathConfigS) && !Directory.Exists(returnpath))
                    {
                        // Reached only when neither suffixed folder exists. With neither default
                        // folder present either, Cloud-Drive is chosen and gets created further
                        // down.
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Both Default folders not exists ");
                        returnpath = sPathConfigS;
                    }
                    else if (!Directory.Exists(sPathConfigS) && Directory.Exists(returnpath))
                    {
                        // If either default folder exists, or both do, the result is empty.
                        // Nothing is created, and the empty value is what gets saved.
                        returnpath = string.Empty;
                    }
                    else if (Directory.Exists(sPathConfigS) && !Directory.Exists(returnpath))
                    {
                        returnpath = string.Empty;
                    }
                    else if (Directory.Exists(sPathConfigS) && Directory.Exists(returnpath))
                    {
                        returnpath = string.Empty;
                    }

                }
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "GetBriveDorSyncExplorerPath will return = " + returnpath);
                // The chosen value is written back to the config file, whether or not it is empty.
                UserSettingsReaderWriter.SetConfigurationValue(configurationPath, ConfigurationKey.SyncExplorerPath, returnpath);
            }
            else
            {
                if (!string.IsNullOrEmpty(configurationPath))
                {
                    string ConfigSpath = UserSettingsReaderWriter.GetConfigurationValue((configurationPath + "S"), ConfigurationKey.SyncExplorerPath);
                   
                    // Keeps the companion file in step with the main config, and writes only when
                    // the two values differ.
                    if(!returnpath.Equals(ConfigSpath))
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Writing into configS = " + returnpath);
                        UserSettingsReaderWriter.SetConfigurationValue(configurationPath + "S", ConfigurationKey.SyncExplorerPath, returnpath);
                    }
                }
            }
            try
            {
                // Empty means no folder was chosen, so nothing is created. CreateDirectory also
                // builds any missing parent folders; an invalid path or denied access lands in the
                // catch, and the method then returns empty.
                if (!string.IsNullOrEmpty(returnpath))
                {
                    if(!Directory.Exists(returnpath))
                         Directory.CreateDirectory(returnpath);
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.CRITICAL, "Sync Container Path is INVALID.. Value Returned is " + returnpath + "Exception is " + ex.Message + "   " + ex.StackTrace);
                returnpath = string.Empty;
            }
            return returnpath;
        }



        // To Swtich Cache file permission 
        public static bool SetCacheFolderPermissions(string FolderPath)
        {
            // Marks an existing folder Hidden and System. Returns false when the folder is missing
            // or the change throws.
            try
            {
                if (Directory.Exists(FolderPath) == false)
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Cache folder don't exist");
                    return false;
                }
                DirectoryInfo info = new DirectoryInfo(FolderPath);
                // Assigning replaces the folder's attributes rather than adding to them, so
                // earlier flags such as ReadOnly are dropped.
                info.Attributes = FileAttributes.Hidden|FileAttributes.System;
                // Refresh reloads this DirectoryInfo's cached state, so later reads through it see
                // the new attributes.
                info.Refresh();
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Cache folder permission done");
                return true;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Exception SetCacheFolderPermissions: " + ex.StackTrace + Environment.NewLine + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// When running as valvotro.exe, the parent folder is used. This lets that executable sit in
        /// a subfolder and still find IBLocalAppPath.txt.
        /// </summary>
        public static string GetApplicationPath()
        {
            string CurrentModulePath = Application.ExecutablePath;
            string exeFileName = Path.GetFileName(CurrentModulePath);
            string ApplicationPath = Path.GetDirectoryName(CurrentModulePath);
            // The comparison ignores case. At a drive root, Parent is null and the executable's
            // own folder is kept.
            if (exeFileName.Equals("valvotro.exe", StringComparison.OrdinalIgnoreCase))
            {
                 DirectoryInfo ParentDirectory = (new DirectoryInfo(ApplicationPath)).Parent;
                if (ParentDirectory != null)
                  ApplicationPath = ParentDirectory.FullName;
            }
            return ApplicationPath;
        }
    }
}
