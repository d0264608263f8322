/*
 * Starts a backup for a remote management request by filling a StructParams object and handing the
 * resulting command string to the local TCP command channel. The constructor caches resource
 * values, mainly file names and folder keys, that later calls combine with the application path to
 * reach per-user profile files. StartBackup checks the user name, resolves the backup set name,
 * device and destination, then reads passwords, keys and flags from those files. GetPortablePath
 * supplies the drive folder for express and local sets. The backup itself runs on a separate
 * thread that StartBackup does not wait for.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using IDComponent;
using IDComponent.AppResource;
using AppResource = IDComponent.AppResource;
using TCP = IDComponent.TCP;
using Utility = IDComponent.Utility;

namespace BrimeRel.RemoteManage
{
    class BackupProcess
    {
        /// <summary>
        /// Replaced inside StartBackup by an instance built with the profile name, so every later
        /// call on this object, GetPortablePath included, uses that instance.
        /// </summary>
        Utility.Util objUtil;
        string APPPATH = string.Empty;
        string EXEPATH = string.Empty;
        string IBWINSERVERINI = string.Empty;
        string IBWINIDRIVEINI = string.Empty;
        string ELMERAIDRIVE = string.Empty;
        string IBCOMMON = string.Empty;
        string OPENFILEPATH = string.Empty;
        string APPID = string.Empty;
        string BACKUP_LOCATION = string.Empty;
        /// <summary>
        /// Reads all resource values once; the remaining fields hold them and are never changed
        /// afterwards.
        /// </summary>
        public BackupProcess(string apppath, string exepath)
        {
            APPPATH = apppath;
            EXEPATH = exepath;
            objUtil = new Utility.Util(apppath, exepath);
            IBWINSERVERINI = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.IBWINSERVERINI);
            IBWINIDRIVEINI = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.IBWINIDRIVEINI);
            ELMERAIDRIVE = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.ELMERAIDRIVE);
            IBCOMMON = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.IBCOMMON);
            OPENFILEPATH = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.openfilepath);
            APPID = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.Id);
            BACKUP_LOCATION = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.BackupLocation);
        }

        /// <summary>
        /// Returns nothing and swallows every exception from its own body, so a caller cannot tell
        /// whether the command was sent. When isWebSock is true, the whole Data string is the set
        /// name; otherwise the name comes from the backupsetname attribute on the first line of
        /// Data.
        /// </summary>
        public void StartBackup(RemoteManagement.RemoteManageUtil.WebManageDataDetails requestdetails, bool isWebSock = false)
        {
            Utility.GlobalType.StructParams objSP = new Utility.GlobalType.StructParams();
            string sEncPassword = string.Empty;
            string sPvtKey = string.Empty;
            string sBkSetName = string.Empty;
            string tfilepath = string.Empty;
            string lpath = string.Empty;
            string destinationPath1 = string.Empty;

            try
            {
                StringBuilder objDestination = new StringBuilder();                

                // Usernames are joined into file and folder paths below, so a name that is not a
                // single segment ends the request here. Null or empty names pass this check.
                if (!IsSinglePathSegment(requestdetails.Username))
                {
                    return;
                }

                // Splitting on both CR and LF yields an empty entry between them, but only the
                // first element is used, so "a\r\nb" gives "a".
                string[] arrLines = requestdetails.Data.Split('\r', '\n');
                string data = arrLines.FirstOrDefault();

                if (!isWebSock)
                    sBkSetName = Utility.Util.GetAttributeValue("backupsetname=\"", data);
                else
                    sBkSetName = requestdetails.Data;

                objSP.sUsername = requestdetails.Username;

                #region Dedup

                objSP.IsDedupServer = Utility.UtilDedup.Instance.IsDedupServerUser(requestdetails.Username);
                if (objSP.IsDedupServer)
                {
                    // On a dedup server, express sets use the device's server root and all other
                    // sets use its device ID. The value is appended to local destinations further
                    // down.
                    if (sBkSetName.ToLowerInvariant().StartsWith("expressbackupset_"))
                    {
                        objSP.deviceId = objUtil.GetDeviceInfo(requestdetails.Username).ServerRoot;
                    }
                    else
                    {
                        objSP.deviceId = objUtil.GetDeviceInfo(requestdetails.Username).DeviceID;
                    }
                }

                #endregion

                // Built with the requested profile name, the same value sProfileUser takes
                // below.
                objUtil = new Utility.Util(APPPATH, EXEPATH, requestdetails.ProfileName);

                //Term_Aborttype = 3 if overlapping found
                if (Utility.Util.IsBackupRunning(requestdetails.Username))
                {
                    var sBackupType = string.Empty;
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "backuptype", ref sBackupType);
                    if (sBackupType == "CDP_UNDERWAY")
                    {
                        var ScheduleTermFile = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.scheduletermfile);
                        objUtil.WriteintoUTF8file(APPPATH, ScheduleTermFile, "3", true);
                        objUtil.WriteAbortReason("schbackup", "36");
                    }
                }
                    string tcpComparePath = objUtil.GetCompName(objSP.sUsername);
                tfilepath = objUtil.BuildBackupDestination(objSP.sUsername, false, ref destinationPath1, tcpComparePath, "");
                objSP.sDestination = tfilepath;
                // These default credentials are replaced below for express and local sets, which
                // read their own encrypted files.
                objUtil.ReadEvsEncPswdPvtKey(requestdetails.Username, false, ref sEncPassword, ref sPvtKey);

                #region Construct GUID
                
                objSP.sBksetName = sBkSetName;
                objSP.sPassword = sEncPassword;
                objSP.sPvtKey = sPvtKey;
                objSP.sProfileUser = requestdetails.ProfileName;
                objSP.sOpType = "Backup";
                objSP.OpName = "backup";
                objSP.sArgsFile = "BackupArgs.txt";
                objSP.sOutputFile = "OutputFile_Backup.txt";
                objSP.sErrorFile = "ErrorFile_Backup.txt";
                objSP.sPortNum = "443";
                objSP.bProxy = objUtil.GetProxyStatus();
                objSP.bRsync = false;
                objUtil.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BKPSUMMARYMSG", "1");
                #endregion
                // With an empty set name this whole block is skipped, leaving the close file,
                // retry count, temp path and mirror flags at their StructParams defaults.
                if (!string.IsNullOrEmpty(sBkSetName))
                {
                    string bMultiEngineData = string.Empty;
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MULTIENGINE", ref bMultiEngineData);

                    // A missing or empty MULTIENGINE value counts as enabled, so only a value
                    // other than "1" turns it off.
                    objSP.bMultiEngine = (string.IsNullOrEmpty(bMultiEngineData) || bMultiEngineData == "1");

                    // Express and local sets share this branch. Express sets set bIsLocalBackup
                    // and local sets set bIsWimlibBackup, and both get 26 retries against 20 for
                    // other sets.
                    if (sBkSetName.ToLowerInvariant().StartsWith("expressbackupset_") || sBkSetName.ToLowerInvariant().StartsWith("localbackupset_"))
                    {
                        objUtil.Read_File(APPPATH + IBCOMMON + "\\" + requestdetails.Username.Trim() + "\\", requestdetails.Username.Trim() + ".txt", ref objSP.sPassword);
                        objSP.sPassword = Utility.Util.DecryptPwd(objSP.sPassword);
                        string CLUPvtKeyFile = AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.PvtKeyFile);
                        objUtil.Read_File(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", CLUPvtKeyFile, ref objSP.sPvtKey);
                        objSP.sPvtKey = Utility.Util.DecryptPwd(objSP.sPvtKey);
                        objSP.bIsLocalBackup = sBkSetName.ToLowerInvariant().StartsWith("expressbackupset_");
                        objSP.bIsWimlibBackup = sBkSetName.ToLowerInvariant().StartsWith("localbackupset_");
                        objSP.sCLUCloseFile = "Localbackup_term_" + objSP.sUsername + ".txt";
                        objSP.sBWFile = "LocalBackup_BW_" + objSP.sUsername + ".txt";
                        objSP.nRetryCnt = 26;
                        objSP.sCLUTempPath = requestdetails.ProfileName + "\\LocalBackupTemp";                       

                        // If GetPortablePath fails it returns "", so this becomes just the user
                        // name followed by a backslash.
                        objSP.sPortablePath = GetPortablePath(sBkSetName) + requestdetails.Username + "\\";
                        // Local sets add a "Local\" folder; for portable path "E:\ElmeRaLocal\"
                        // and user "bob", the result starts "E:\ElmeRaLocal\Local\bob".
                        objSP.sDestination = GetPortablePath(sBkSetName) + (sBkSetName.ToLowerInvariant().StartsWith("localbackupset_") ? "Local\\" : "") + requestdetails.Username + tfilepath;
                        // For an express set, portable path "E:\ElmeRaLocal\", user "bob" and
                        // tfilepath "/x/" give "E:\ElmeRaLocal\bob/x/", which this turns into
                        // "E:\ElmeRaLocal\bob\x\".
                        objSP.sDestination = objSP.sDestination.Replace("/", "\\");

                        #region Dedup


                        if (objSP.IsDedupServer)
                        {
                            objSP.sDestination += objSP.deviceId + "\\";
                        }
                        #endregion
                    }
                    else
                    {
                        objSP.bIsLocalBackup = false;
                        objSP.sCLUCloseFile = "backup_term_" + requestdetails.Username + ".txt";
                        objSP.sBWFile = "Backup_BW_" + requestdetails.Username + ".txt";
                        objSP.nRetryCnt = 20;
                        objSP.sCLUTempPath = requestdetails.ProfileName + "\\BackupTemp";

                        // Only application ID "4" checks the MIRROR key. A trimmed value of "0"
                        // replaces the destination with the path stored in the backup location
                        // file; any other value keeps the built destination.
                        if (APPID == "4")
                        {
                            string dataValue = string.Empty;
                            objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref dataValue);

                            if (dataValue.Trim() == "0")
                            {
                                objSP.bNoMirrorTrf = true;
                                string bkpLocation = string.Empty;
                                objUtil.Read_File(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", BACKUP_LOCATION, ref bkpLocation);
                                objSP.sNoMirrorPath = bkpLocation;
                                objSP.sDestination = bkpLocation;
                            }
                            else
                            {
                                objSP.bNoMirrorTrf = false;
                            }
                        }
                        else
                        {
                            objSP.bNoMirrorTrf = false;
                        }
                    }
                }

                // Both possible close file names are written with "0", whatever kind of set this
                // is, so the one named in sCLUCloseFile starts from "0".
                objUtil.WriteintoUTF8file(APPPATH, "Localbackup_term_" + requestdetails.Username + ".txt", "0", true);
                objUtil.WriteintoUTF8file(APPPATH, "backup_term_" + requestdetails.Username + ".txt", "0", true);

                lpath = string.Empty;
                // The first line of the open-file path file, if it has any text, becomes the VSS
                // temp folder; otherwise the application data path is used.
                objUtil.Read_File_Line(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", OPENFILEPATH, ref lpath);
                if (!string.IsNullOrEmpty(lpath))
                {
                    objSP.sVSSTemp = lpath;
                }
                else
                {
                    objSP.sVSSTemp = APPPATH;
                }

                string timestamp = string.Empty;
                Utility.Util.CreateTimeStampFile(ref timestamp);

                objSP.sSessionFile = timestamp;
                objSP.sSourcePath = "/";
                objSP.sAppDataPath = APPPATH;
                objSP.sExePath = EXEPATH;
                // The application ID comes from the Id resource. If ConvertToType does not yield a
                // number, Int16.Parse throws and the catch below drops the request silently.
                objSP.nAppID = Int16.Parse(Utility.Util.ConvertToType("int16", AppResource.ResourceDictionary.Resources.GetResource(CResourceKey.Id)));
                // The backup set file sits in the user's folder under the common folder, with a
                // ".txt" suffix added to the name GetBackupsetFilename returns.
                objSP.sBksetFile = APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\" + objUtil.GetBackupsetFilename(sBkSetName, requestdetails.Username, false) + ".txt";
                objSP.sCuttoffTime = "";
                objSP.sRestoreVersion = "0";
                objSP.org_loc_restore = false;
                // All fields must be assigned before this line; the builder is given objSP here
                // and its ToString output is the command sent below.
                Utility.CommandBuilder oCMD = new Utility.CommandBuilder(objSP);

                string sInput = oCMD.ToString();

                // The lambda captures sInput and objSP. Exceptions thrown inside it happen on the
                // new thread and are not caught by this method's catch.
                System.Threading.Thread tBackupStart = new System.Threading.Thread(() =>
                {
                    IDComponent.TCPIP.Instance.ProcessApplicationCommands(requestdetails.ProfileName, new TCP.ApplicationCommand("MAINUI", TCP.ApplicationCommands.Backup, sInput, System.Diagnostics.Process.GetCurrentProcess().Id, objSP.sBksetName));
                });

                tBackupStart.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// IsSinglePathSegment.
        /// </summary>
        private static bool IsSinglePathSegment(string name)
        {
            // Empty input is treated as valid, so callers that need a name must check for it
            // separately.
            if (string.IsNullOrEmpty(name))
                return true;
            string trimmed = name.Trim();
            // Invalid characters are looked for in the untrimmed name, while "." and ".." are
            // matched after trimming, so " .. " is also rejected.
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && trimmed != "." && trimmed != "..";
        }

        /// <summary>
        /// GetPortablePath.
        /// </summary>
        private string GetPortablePath(string backupsetName)
        {
            string sCLUPortableNameDriveType = string.Empty;
            string sCLUPortableDrive = string.Empty;
            string sPort = string.Empty;
            string sPortablePath = string.Empty;
            try
            {
                // This branch uses Contains, while StartBackup uses StartsWith, so any name
                // containing "localbackupset_" anywhere reads the local keys.
                if (backupsetName.ToLowerInvariant().Contains("localbackupset_"))
                {
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref sCLUPortableDrive);
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableNameAndType", ref sCLUPortableNameDriveType);
                }
                else
                {
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref sCLUPortableDrive);
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref sCLUPortableNameDriveType);
                }
                Utility.DriveDetails drive = Utility.DriveDetails.ParseDriveString(sCLUPortableDrive, sCLUPortableNameDriveType);

                // The folder name follows the resource value: "brivedor", in any case, gives
                // "BriveDorLocal" and all others give "ElmeRaLocal".
                if (ELMERAIDRIVE.ToLowerInvariant() == "brivedor")
                {
                    sPort = "BriveDorLocal";
                }
                else
                {
                    sPort = "ElmeRaLocal";
                }

                // The network and non-network branches build the same string: the drive path with
                // its backslashes trimmed, then ":\", the folder name and a final backslash.
                if (drive.DriveConnectionType == Utility.DriveConnectionType.Network)
                {
                    // For drive path "E" this gives "E:\ElmeRaLocal\"; both forms append ":"
                    // after the trimmed drive path.
                    sPortablePath = string.Format(@"{0}:\{1}\", drive.Path.Trim('\\'), sPort);
                }
                else
                {
                    sPortablePath = drive.Path.Trim('\\') + @":\" + sPort + @"\";
                }

                return sPortablePath;
            }
            catch (Exception)
            {
                // Any failure, such as a profile read or drive parse throwing, yields an empty
                // path instead of an exception.
                return "";
            }

        }
    }
}
