/*
 * Turns a remote-management backup request into a job and starts it. StartBackup gets the set name
 * from the request, fills a GlobalType.StructParams with the destination, credentials, terminate
 * and temp files, and the set file for that kind of set, and turns it into a command line through
 * CommandBuilder. It then hands that line as a BACKUP_OPERATION to IDComponent.TCPIP on a new
 * thread. GetPortablePath supplies the drive root for express and local sets. If any step throws,
 * StartBackup ends without starting a job and without reporting anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDComponent.TCP;
using RemoteManagement;

namespace BrimeRel.RemoteManage
{
    class BackupProcess
    {
        /// <summary>
        /// Built once in the constructor, then replaced in StartBackup by one bound to the
        /// request's profile; GetPortablePath uses whichever is current.
        /// </summary>
        Util objUtil;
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
        /// The INI names, the app id and the file names all come from the resource dictionary, once
        /// per instance.
        /// </summary>
        public BackupProcess(string apppath, string exepath)
        {
            this.APPPATH = apppath;
            this.EXEPATH = exepath;
            objUtil = new Util(APPPATH, EXEPATH);
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            this.OPENFILEPATH = ResourceDictionary.Resources.GetResource("openfilepath");
            this.APPID = ResourceDictionary.Resources.GetResource("Id");
            this.BACKUP_LOCATION = ResourceDictionary.Resources.GetResource("BackupLocation");
        }

        /// <summary>
        /// With isWebSock the whole Data is the set name; otherwise it is the value after
        /// backupsetname=" on Data's first line.
        /// </summary>
        public void StartBackup(RemoteManageUtil.WebManageDataDetails requestdetails, bool isWebSock = false)
        {
            GlobalType.StructParams structParam = new GlobalType.StructParams();
            string password = string.Empty;
            string privatekey = string.Empty;
            string backupsetname = string.Empty;
            string sessionfile = string.Empty;
            string DedupDestiFileName = string.Empty;
            string input = string.Empty;
            try
            {
                string request = requestdetails.Data;
                // Splitting on \r and \n separately leaves empty entries after CRLF, but only the
                // first entry is used.
                string[] strings = request.Split(new char[] { '\r', '\n' });
                string firstLine = strings.FirstOrDefault();
                backupsetname = isWebSock ? requestdetails.Data : Util.GetAttributeValue("backupsetname=\"", firstLine);
                structParam.sUsername = requestdetails.Username;

                structParam.IsDedupServer = IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(requestdetails.Username);
                if (structParam.IsDedupServer)
                {
                    if (backupsetname.ToLowerInvariant().StartsWith("expressbackupset_"))
                    {
                        structParam.deviceId = objUtil.GetDeviceInfo(requestdetails.Username).ServerRoot;
                    }
                    else
                    {
                        structParam.deviceId = objUtil.GetDeviceInfo(requestdetails.Username).DeviceID;
                    }
                }

                // Every profile read and write after this goes through the request's profile.
                objUtil = new Util(APPPATH, EXEPATH, requestdetails.ProfileName);
                //check cdp stage
                if (Util.IsBackupRunning(requestdetails.Username))
                {
                    string cdp_stage = "";
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "backuptype", ref cdp_stage);
                    if (cdp_stage == "CDP_UNDERWAY")
                    {
                        string __termfile = ResourceDictionary.Resources.GetResource("scheduletermfile");
                        objUtil.WriteintoUTF8file(APPPATH, __termfile, "3", true);
                        objUtil.WriteAbortReason("schbackup", "36");
                    }
                }

                string compname = objUtil.GetCompName(structParam.sUsername);
                // This is the online destination; express, local and no-mirror sets replace it
                // below.
                string destiFolderName = objUtil.BuildBackupDestination(structParam.sUsername, false, ref DedupDestiFileName, compname, "");

                structParam.sDestination = destiFolderName;
                objUtil.ReadEvsEncPswdPvtKey(requestdetails.Username, false, ref password, ref privatekey);

                structParam.sBksetName = backupsetname;
                structParam.sPassword = password;
                structParam.sPvtKey = privatekey;
                structParam.sProfileUser = requestdetails.ProfileName;
                structParam.sOpType = "Backup";
                structParam.OpName = "backup";
                structParam.sArgsFile = "BackupArgs.txt";
                structParam.sOutputFile = "OutputFile_Backup.txt";
                structParam.sErrorFile = "ErrorFile_Backup.txt";
                structParam.sPortNum = "443";
                structParam.bProxy = objUtil.GetProxyStatus();
                structParam.bRsync = false;
                objUtil.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BKPSUMMARYMSG", "1");
                if (!string.IsNullOrEmpty(backupsetname))
                {
                    string isMultiEngine = string.Empty;
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MULTIENGINE", ref isMultiEngine);
                    // A missing or empty MULTIENGINE, or "1", turns multi-engine on; any other
                    // value turns it off.
                    structParam.bMultiEngine = (string.IsNullOrEmpty(isMultiEngine) || isMultiEngine == "1");
                    // Express and local sets take the password and private key from the user's
                    // encrypted files. These replace the values read above. Express sets are
                    // flagged as local backups, and local sets as wimlib backups.
                    if (backupsetname.ToLowerInvariant().StartsWith("expressbackupset_") || backupsetname.ToLowerInvariant().StartsWith("localbackupset_"))
                    {
                        //check for pwd file
                        objUtil.Read_File(APPPATH + IBCOMMON + "\\" + requestdetails.Username.Trim() + "\\", requestdetails.Username.Trim() + ".txt", ref structParam.sPassword);
                        structParam.sPassword = Util.DecryptPwd(structParam.sPassword);
                        string _pvtKey = ResourceDictionary.Resources.GetResource("PvtKeyFile");
                        objUtil.Read_File(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", _pvtKey, ref structParam.sPvtKey);
                        structParam.sPvtKey = Util.DecryptPwd(structParam.sPvtKey);
                        structParam.bIsLocalBackup = backupsetname.ToLowerInvariant().StartsWith("expressbackupset_");
                        structParam.bIsWimlibBackup = backupsetname.ToLowerInvariant().StartsWith("localbackupset_");
                        structParam.sCLUCloseFile = "Localbackup_term_" + structParam.sUsername + ".txt";
                        structParam.sBWFile = "LocalBackup_BW_" + structParam.sUsername + ".txt";
                        structParam.nRetryCnt = 26;
                        structParam.sCLUTempPath = structParam.sProfileUser + "\\LocalBackupTemp";
                        structParam.sPortablePath = GetPortablePath(backupsetname) + requestdetails.Username + "\\";
                        // The destination is the portable root, then "Local\" for local sets only,
                        // then the user name and destiFolderName, with every "/" made "\".
                        // Example: root "E:\ElmeRaLocal\", user "bob", destiFolderName "/PC1/"
                        // gives "E:\ElmeRaLocal\bob\PC1\". If the root lookup fails, it starts at
                        // "bob".
                        structParam.sDestination = GetPortablePath(backupsetname) + (backupsetname.ToLowerInvariant().StartsWith("localbackupset_") ? "Local\\" : "") + requestdetails.Username + destiFolderName;
                        structParam.sDestination = structParam.sDestination.Replace("/", "\\");
                        if (structParam.IsDedupServer)
                        {
                            structParam.sDestination += structParam.deviceId + "\\";
                        }
                    }
                    else
                    {
                        structParam.bIsLocalBackup = false;
                        structParam.sCLUCloseFile = "backup_term_" + requestdetails.Username + ".txt";
                        structParam.sBWFile = "Backup_BW_" + requestdetails.Username + ".txt";
                        structParam.nRetryCnt = 20;
                        structParam.sCLUTempPath = structParam.sProfileUser + "\\BackupTemp";
                        // Only for app id "4": MIRROR "0" sends the backup to the path stored in
                        // the user's BackupLocation file. That path is both sNoMirrorPath and the
                        // destination.
                        if (APPID == "4")
                        {
                            string isMirrorEnabled = string.Empty;
                            objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref isMirrorEnabled);
                            if (isMirrorEnabled.Trim() == "0")
                            {
                                structParam.bNoMirrorTrf = true;
                                string backup_location = string.Empty;
                                objUtil.Read_File(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", BACKUP_LOCATION, ref backup_location);
                                structParam.sNoMirrorPath = backup_location;
                                structParam.sDestination = backup_location;
                            }
                            else
                            {
                                structParam.bNoMirrorTrf = false;
                            }
                        }
                        else
                        {
                            structParam.bNoMirrorTrf = false;
                        }
                    }
                }
                // Both terminate files are reset to "0" whatever the set kind. Without this, a "3"
                // left from an earlier stop would end the new job at once. When the set name is
                // empty, sCLUCloseFile is never set.
                objUtil.WriteintoUTF8file(APPPATH, "Localbackup_term_" + requestdetails.Username + ".txt", "0", true);
                objUtil.WriteintoUTF8file(APPPATH, "backup_term_" + requestdetails.Username + ".txt", "0", true);
                string VSSTempLoc = string.Empty;
                // Open-file snapshots use the folder on the first line of the user's openfilepath
                // file, or the app folder when that line is empty.
                objUtil.Read_File_Line(APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\", OPENFILEPATH, ref VSSTempLoc);
                if (!string.IsNullOrEmpty(VSSTempLoc))
                {
                    structParam.sVSSTemp = VSSTempLoc;
                }
                else
                {
                    structParam.sVSSTemp = APPPATH;
                }
                //For session file creation
                Util.CreateTimeStampFile(ref sessionfile);
                structParam.sSessionFile = sessionfile;

                structParam.sSourcePath = "/";
                structParam.sAppDataPath = APPPATH;
                structParam.sExePath = EXEPATH;

                // The resource "Id" must parse as a 16-bit number; if it doesn't, the exception
                // ends StartBackup with no job.
                structParam.nAppID = short.Parse(Util.ConvertToType("int16", ResourceDictionary.Resources.GetResource("Id")));
                // The set file is in the user's folder, under the name GetBackupsetFilename gives
                // the set, plus ".txt".
                structParam.sBksetFile = APPPATH + IBCOMMON + "\\" + requestdetails.Username + "\\" + objUtil.GetBackupsetFilename(backupsetname, requestdetails.Username, false) + ".txt";
                structParam.sCuttoffTime = "";
                structParam.sRestoreVersion = "0";
                structParam.org_loc_restore = false;

                // The runner reads this line back with CommandBuilder.Parse, so each field set
                // above reaches the job only through it.
                CommandBuilder objCmdBuilder = new CommandBuilder(structParam);
                input = objCmdBuilder.ToString();

                // The command is sent as from "MAINUI" with this process's id. It runs on its own
                // thread, so StartBackup returns at once, and the catch below does not see the
                // job's errors.
                Thread backupThread = new Thread(() => IDComponent.TCPIP.Instance.ProcessApplicationCommands(requestdetails.ProfileName,
                    new ApplicationCommand("MAINUI", ApplicationCommands.BACKUP_OPERATION, input, Process.GetCurrentProcess().Id, structParam.sBksetName)));
                backupThread.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the portable backup root, for example "E:\ElmeRaLocal\". It returns an empty
        /// string on any failure, and the destination then starts at the user name.
        /// </summary>
        private string GetPortablePath(string backupsetName)
        {
            string getPortableTypeandName = string.Empty;
            string strDrive = string.Empty;
            string getPath = string.Empty;
            string DrivePath = string.Empty;
            try
            {
                // Any name containing "localbackupset_" reads the LocalPortable keys; every other
                // set, express ones included, reads the Portable keys.
                if (backupsetName.ToLowerInvariant().Contains("localbackupset_"))
                {
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strDrive);
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableNameAndType", ref getPortableTypeandName);
                }
                else
                {
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strDrive);
                    objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref getPortableTypeandName);
                }
                // The drive string and the name-and-type string from the INI are combined into the
                // drive's path and connection type.
                DriveDetails __driveDetails = DriveDetails.ParseDriveString(strDrive, getPortableTypeandName);
                // The root folder is BriveDorLocal only when ELMERAIDRIVE equals "brivedor",
                // ignoring case.
                if (ELMERAIDRIVE.ToLowerInvariant() == "brivedor")
                {
                    DrivePath = "BriveDorLocal";
                }
                else
                {
                    DrivePath = "ElmeRaLocal";
                }
                // Both branches strip the path's backslashes and add ":\", the root folder and
                // "\". For example, path "E" with ELMERAIDRIVE "ElmeRa" gives "E:\ElmeRaLocal\".
                if (__driveDetails.DriveConnectionType == DriveConnectionType.Network)
                {
                    getPath = string.Format("{0}:\\{1}\\", __driveDetails.Path.Trim('\\'), DrivePath);
                }
                else
                {
                    getPath = __driveDetails.Path.Trim('\\') + ":\\" + DrivePath + "\\";
                }
                return getPath;
            }
            catch (Exception) { return ""; }
        }
    }
}
