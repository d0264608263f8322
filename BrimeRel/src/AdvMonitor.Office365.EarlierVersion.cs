/*
 * Runs a Microsoft 365 mailbox backup driven by a packed command string, and adds WMI helpers that
 * read disk, operating system and boot-disk details. StartOffice365Backup prepares the destination
 * folder, connecting to a network share first when the destination is a UNC path, and reads the
 * tenant ID. It can replace the mailbox list with every mailbox in the tenant. It then backs up
 * one mailbox at a time on a worker thread. While each worker runs,
 * CalculateOffice365BackupProgress polls a progress file every two seconds and relies on
 * CalculateBackupProgress for the percentage. State is shared through class members such as
 * strLocalPath, IBCOMMON, strSessionFile and totalMailBox, and through status files under the
 * common application-data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Management;
using IDComponent;
using IDComponent.Utility;
using IDComponent.TCP;
using IDComponent.Localization;
using BrimeRel.RC;
using System.Xml;
using IDL.IDF;
using System.Linq;
using ExchDBBkp;
using System.Globalization;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace BrimeRel
{
    partial class AdvMonitor
    {
        /// <summary>
        /// Returns true only when the loop stopped because the termination file read "3". A run
        /// that finishes, and every early exit on a setup error, returns false. On setup errors it
        /// also writes a code to map_perm.txt: "3" for a failed net use check, "2" when no map
        /// details match the share, "1" when the folder is not writable. If sCmdArgs has fewer than
        /// two "||" parts, indexing the second part throws and the outer catch returns false.
        /// </summary>
        public bool StartOffice365Backup(string sCmdArgs, string termfile,
                                         string strAdmStatus, string sSessionFile)
        {
            try
            {
                string cmdAppUserName = string.Empty;
                string appUserName = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                string backuppath = string.Empty;
                string sDomainName = string.Empty;
                string sIncludeList = string.Empty;
                string sFileName = string.Empty;
                string sMailboxDir = string.Empty;
                string strTermMon = string.Empty;
                string sResult = string.Empty;
                bool bsuccess = false;
                bool bTermCall = false;
                string sTenantID = string.Empty;
                string tempPath = string.Empty;
                ulong lFreeSpace = 0;
                bool bMailBoxNotValid = false;
                string strBackupCount = string.Empty;
                string strIsSuccess = string.Empty;
                Stopwatch stopWatch = null;

                int backupFileCount = 0;
                string strMapdrive_UNCPath = string.Empty;

                // The backup engine object is created once and reused, first to list mailboxes and
                // then for each mailbox backup.
                office365lib.office365bkp objOffice365 = new office365lib.office365bkp();

                // Empty segments are dropped, so "a||||b" gives two parts. Part 0 holds the
                // account fields and part 1 holds the mailbox list; in both, fields are separated
                // by character code 8.
                string[] arrCommandParams = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

                string[] subArrParams = arrCommandParams[0].Split((char)8);

                List<string> lstIncludeFiles = arrCommandParams[1].Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // Fields are read by position: 0 app user, 1 user name, 2 tenant value, 3 backup
                // path, 4 include-list flag, 5 temp path, 6 mapped-drive UNC path. If a field is
                // missing, the exception is only traced, so that field and every later one stay
                // empty and the method carries on.
                try
                {
                    cmdAppUserName = subArrParams[0].ToString();
                    username = subArrParams[1].ToString();
                    password = subArrParams[2].ToString();
                    backuppath = subArrParams[3].ToString();
                    sIncludeList = subArrParams[4].ToString();
                    tempPath = subArrParams[5].ToString();
                    strMapdrive_UNCPath = subArrParams[6].ToString();
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup: Taking arrCmdParams: " + ex.ToString());
                }

                if (objOffice365 == null)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup: Cannot initialize object.");
                    return false;
                }

                // When the caller passes no session file, a new time-stamped log file is created.
                // The path is also stored in strSessionFile so other code in the class can find
                // the same log.
                string strBackupsetLogFilePath = string.Empty;
                if (string.IsNullOrEmpty(sSessionFile))
                {
                    Util.CreateTimeStampFile(ref strBackupsetLogFilePath);
                }
                else
                {
                    strBackupsetLogFilePath = sSessionFile;
                }
                strSessionFile = strBackupsetLogFilePath;

                //Write headers..
                objUtil.Write_Log(strBackupsetLogFilePath, "[HEADER:]");

                //To Check whether the Backup path is UNC or not 
                if (backuppath.StartsWith(@"\\"))
                {
                    bool bIsDriveMapped = false;
                    bool bIsMappedDriveWithUNC = false;
                    string uncpath4BackupDest = strMapdrive_UNCPath.TrimEnd('\\');
                    MapDriveUNCInfo objMapInfo = objUtil.ReadMapInformation(string.Empty, uncpath4BackupDest, false, false);
                    // When the UNC path as typed finds no entry, the host part is swapped between
                    // host name and IP address and the lookup is tried once more, so a mapping
                    // saved under either form is found.
                    if (objMapInfo == null || string.IsNullOrEmpty(objMapInfo.UNCPath))
                    {
                        string strHostANDIP = objUtil.ToggleIPAddressHostName(uncpath4BackupDest);
                        objMapInfo = objUtil.ReadMapInformation(string.Empty, strHostANDIP, false, false);
                    }

                    if (objMapInfo != null && !string.IsNullOrEmpty(objMapInfo.DriveLetter))
                    {
                        string username4Cred = objMapInfo.UserName;
                        string password4Cred = objMapInfo.Password;
                        bIsDriveMapped = true;
                        string strResult = string.Empty;
                        string strNetUsePath = string.Empty;
                        List<string> strMapErrors = new List<string>();
                        if (!objUtil.CheckNetUseCommand_upload(uncpath4BackupDest, username4Cred, password4Cred, ref strMapErrors, ref strNetUsePath, ""))
                        {
                            string mapError = objUtil.GetErrorByPriority(strMapErrors);
                            string strLogMsg = string.Format(LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_FAIL_NETDRV"), "Microsoft 365 backup", strNetUsePath) +
                                                   LocalizationResourceManager.GetLocalizedMessage("LBLERRORADV") + mapError;
                            objUtil.Write_Trace(strLogMsg + " Because of Net Use error.");
                            objUtil.Write_Log(strBackupsetLogFilePath, strLogMsg, LogType.ERROR);
                            File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");
                            return false;
                        }
                        // Each net use path is recorded only once in the shared Util.nUncPaths
                        // list.
                        if (!Util.nUncPaths.Contains(strNetUsePath))
                        {
                            objUtil.Write_Trace("(2)Adding new connection to list 'Util.nUncPath'. Connection:" + strNetUsePath);
                            Util.nUncPaths.Add(strNetUsePath);
                        }

                        backuppath = backuppath.Replace(strMapdrive_UNCPath, strNetUsePath);
                        backuppath = backuppath.TrimEnd('\\') + @"\";
                    }
                    if (!bIsDriveMapped)
                    {
                        objUtil.Write_Trace("[StartOffice365Backup] : Did not find map data in First file. Trying in second file.");
                        List<MapDetails> lstMapDatas = objUtil.GetMapDriveDetails();
                        string backuppath4Cred = strMapdrive_UNCPath.TrimEnd('\\');
                        // Each stored remote path is compared case-insensitively after trailing
                        // backslashes are trimmed. On a mismatch, the host/IP-toggled form of the
                        // destination is compared as well. When more than one entry matches, each
                        // match runs the net use check and rewrites backuppath again.
                        foreach (MapDetails objMapDetails in lstMapDatas)
                        {
                            string remotepath4cred = objMapDetails.RemotePath;
                            remotepath4cred = remotepath4cred.TrimEnd('\\');
                            string backuppath4Cred4Cmp = backuppath4Cred;
                            if (backuppath4Cred4Cmp.ToLowerInvariant() != remotepath4cred.ToLowerInvariant())
                            {
                                backuppath4Cred4Cmp = objUtil.ToggleIPAddressHostName(backuppath4Cred);
                            }
                            if (backuppath4Cred4Cmp.ToLowerInvariant() == remotepath4cred.ToLowerInvariant())
                            {
                                bIsMappedDriveWithUNC = true;
                                string strResult = string.Empty;
                                string strNetUsePath = string.Empty;
                                List<string> strMapErrors = new List<string>();
                                if (!objUtil.CheckNetUseCommand(backuppath4Cred, objMapDetails.UserName, objMapDetails.Password, ref strMapErrors, ref strNetUsePath, "", false))
                                {
                                    string mapError = objUtil.GetErrorByPriority(strMapErrors);
                                    string strLogMsg = string.Format(LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_FAIL_NETDRV"), "Microsoft 365 backup", strNetUsePath) +
                                                           LocalizationResourceManager.GetLocalizedMessage("LBLERRORADV") + mapError;
                                    objUtil.Write_Trace(strLogMsg + " Because of Net Use error.");
                                    objUtil.Write_Log(strBackupsetLogFilePath, strLogMsg, LogType.ERROR);
                                    File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");
                                    return false;
                                }
                                backuppath = backuppath.Replace(strMapdrive_UNCPath, strNetUsePath);
                                backuppath = backuppath.TrimEnd('\\') + @"\";
                            }
                        }
                    }
                    // Reached only when neither source held a matching mapping. In that case the
                    // backup stops before any mailbox is touched.
                    if ((!bIsDriveMapped) && (!bIsMappedDriveWithUNC))
                    {
                        string strLogMsg1 = string.Format(LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_FAIL_NETDRV"), "Microsoft 365 backup", strMapdrive_UNCPath);
                        objUtil.Write_Trace(strLogMsg1 + " Because Mapped drive details file not found.");
                        objUtil.Write_Log(strBackupsetLogFilePath, strLogMsg1, LogType.ERROR);
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "2");
                        return false;
                    }
                    if (!Directory.Exists(backuppath))
                    {
                        try
                        {
                            Directory.CreateDirectory(backuppath);
                        }
                        catch (Exception ex)
                        {
                            objUtil.Write_Log(strBackupsetLogFilePath, "Microsoft 365 Backup:" + LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_ERR_CREATE_DIR") + backuppath + "\\ " + LocalizationResourceManager.GetLocalizedMessage("MSG_EMAIL_REASON") + ex.Message.ToString(), LogType.ERROR);
                            objUtil.Write_Trace("AdvMonitor.StartOffice365Backup - Error in CreateDirectory: " + " " + backuppath + " Reason: " + ex.ToString());
                            return false;
                        }
                    }
                    // Checking the folder again after the create attempt catches a folder that
                    // still does not exist even though no exception was thrown. A write-access
                    // test follows, and permission problems are reported separately from missing
                    // folders.
                    if (!(Directory.Exists(backuppath)))
                    {
                        objUtil.Write_Log(strBackupsetLogFilePath, "Microsoft 365 Backup:" + LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_ERR_CREATE_DIR_2") + backuppath, LogType.ERROR);
                        objUtil.Write_Trace("AdvMonitor.StartOffice365Backup: Microsoft 365 Backup: Unable to create the directory: " + backuppath);
                        return false;
                    }
                    else if (!objUtil.ChkforWriteAccess_Folder(backuppath, true).Result)
                    {
                        objUtil.Write_Log(strBackupsetLogFilePath, "Microsoft 365 Backup:" + LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_PERMISSION_DENIED") + backuppath, LogType.ERROR);
                        objUtil.Write_Trace("AdvMonitor.StartOffice365Backup: Microsoft 365 Backup: Unable to continue backup. Reason: Permission denied to the path: " + backuppath);
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "1");
                        return false;
                    }
                }

                // The third field must carry the "tenant=" prefix. Only that prefix is removed, so
                // "tenant=abc" gives the tenant ID "abc"; without the prefix the run logs a
                // sign-in failure and returns false.
                if (password.StartsWith("tenant="))
                {
                    password = password.Replace("tenant=", string.Empty);
                }
                else
                {
                    objUtil.Write_Log(strBackupsetLogFilePath, LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_LGNFAIL"), LogType.ERROR);
                    return false;
                }
                sTenantID = password;

                // A missing identity client library ends the run. If the check itself throws, the
                // error is only traced and the backup continues.
                try
                {
                    if (!objUtil.CheckIdentityClientDLLExist())
                    {
                        objUtil.Write_Trace("AdvMonitor.StartOffice365Backup: Error in CheckIdentityClientDLLExist()");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup Check for IdentityClient: " + ex.ToString());
                }

                // When the include-list field equals the select-all constant (compared without
                // regard to case, after trimming), the mailboxes listed in part 1 are replaced by
                // all mailboxes found in the tenant.
                if (string.Equals(sIncludeList.Trim(), IDComponent.Utility.Constants.SELECTALLTRUE, StringComparison.OrdinalIgnoreCase))
                {
                    objUtil.Write_Trace("Office365Backup: Select all check box is checked. Getting mailbox list and do the backup of all mail boxes.");
                    List<string> lstMailBoxList = new List<string>();

                    string strConfigFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\officecred2.txt";
                    string strCacheFilePath = objUtil.APPDATA_PATH + objUtil.IBCOMMON;
                    try
                    {
                        string strOutput = string.Empty;
                        IDComponent.Connect.HttpConnect objHttpConnect = new IDComponent.Connect.HttpConnect(objUtil.APPDATA_PATH, objUtil.EXEPATH);
                        string appIdentifier = Util.DecryptContent(IDComponent.Utility.Constants.office365AppIdentifier);
                        string clientConnector = Util.DecryptContent(IDComponent.Utility.Constants.office365ClientConnector);
                        // The token request is an OAuth 2.0 client-credentials grant, form-encoded
                        // and scoped to outlook.office.com. The access_token value from the JSON
                        // reply overwrites password. A failed request or a thrown exception is
                        // only traced, so listing proceeds with whatever password holds.
                        string postParam = "grant_type=client_credentials&client_id=" +
                        appIdentifier +
                        "&client_secret=" +
                        clientConnector +
                        "&scope=https://outlook.office.com/.default";
                        if (!(objHttpConnect.HttpPost("login.microsoftonline.com", "/" + sTenantID + "/oauth2/v2.0/token?", postParam, false, "https://", "POST", ref strOutput, "application/x-www-form-urlencoded", false)))
                        {
                            objUtil.Write_Trace("");
                        }
                        string AccessToken = Util.GetJsonAttribValue("access_token", strOutput);
                        password = AccessToken;
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_Trace("StartOffice365Backup:selectAll exception in token generation:" + ex.Message.ToString());
                    }

                    if (string.IsNullOrEmpty(password))
                    {
                        objUtil.Write_Trace("StartOffice365Backup:selectAll token generation failed");
                    }

                    // ListMailboxSMTP receives the user name twice, the token in password, and the
                    // officecred2.txt path next to the running assembly. sResult is passed by
                    // reference and is later traced when no mailboxes come back.
                    lstMailBoxList = objOffice365.ListMailboxSMTP(username, username, password, ref sResult, strConfigFilePath);
                    // The tenant list replaces the requested mailboxes only when it is non-empty.
                    // It is also written to the all-mailbox file, which is deleted first so no
                    // older list remains. An empty result keeps the mailboxes from part 1.
                    if (lstMailBoxList.Count > 0)
                    {
                        lstIncludeFiles.Clear();
                        lstIncludeFiles = lstMailBoxList;

                        Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\" + IDComponent.Utility.Constants.ALLMAILBOXFILE);
                        File.WriteAllLines(strLocalPath + IBCOMMON + "\\" + IDComponent.Utility.Constants.ALLMAILBOXFILE, lstMailBoxList);
                    }
                    else
                    {
                        objUtil.Write_Trace("Office365Backup: Select all checked and cannot get mail box list. Error: " + sResult);
                    }
                }

                // The application user name from the profile ini is passed with each progress
                // message. Both progress files are deleted so that progress from an earlier run is
                // not shown, and the stopwatch times the whole run. Failures in this block are
                // ignored; if the stopwatch was never created, the later elapsed-time read throws
                // and the outer catch returns false.
                try
                {
                    objUtil.ReadUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI,
                                           ELMERAIDRIVE,
                                           "UserName", ref appUserName);
                    Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\Office365Progress_ui.txt");
                    Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\Office365Progress.txt");
                    stopWatch = new Stopwatch();
                    stopWatch.Reset();
                    stopWatch.Start();
                }
                catch { }
                int totalMailBoxes = lstIncludeFiles.Count;
                int completedMailBoxes = 0;
                // A temp path ending in "[Local]" or "[Express]" (any case) selects the matching
                // progress type. Otherwise CALC1 is used. The type's numeric value prefixes every
                // progress message.
                ProgressType progressType = ProgressType.CALC1;
                if (tempPath.ToLowerInvariant().EndsWith("[Local]".ToLowerInvariant()))
                    progressType = ProgressType.TEMP_RESTOREFROMLOCAL;
                else if (tempPath.ToLowerInvariant().EndsWith("[Express]".ToLowerInvariant()))
                    progressType = ProgressType.TEMP_RESTOREFROMEXPRESS;

                // totalMailBox is a class member set to the mailbox count. The local
                // totalMailBoxes counts down as each mailbox finishes, and completedMailBoxes
                // counts up.
                totalMailBox = lstIncludeFiles.Count;
                foreach (string sMailBox in lstIncludeFiles)
                {
                    if (sMailBox.Contains("@"))
                    {
                        sMailboxDir = sMailBox.Substring(0, sMailBox.IndexOf("@"));
                        sDomainName = sMailBox.Substring(sMailBox.IndexOf('@') + 1);
                        sFileName = sMailboxDir + ".ofl";
                    }
                    else
                    {
                        sMailboxDir = sMailBox;
                        sFileName = sMailboxDir + ".ofl";
                        sDomainName = sMailBox;
                    }

                    // An existing mailbox folder is kept only if its backup.ini has a Count from 1
                    // to 14, Success equal to "true" (ignoring case and spaces), and the .ofl file
                    // is present. Otherwise the whole folder is deleted so the backup starts
                    // fresh. Exceptions here, such as a non-numeric Count, are swallowed.
                    try
                    {
                        //to check old mail box file exists
                        strBackupCount = string.Empty;
                        objUtil.ReadUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                          "Backup", "Count", ref strBackupCount);

                        if (string.IsNullOrEmpty(strBackupCount))
                        {
                            bMailBoxNotValid = true;
                        }
                        else
                        {
                            bMailBoxNotValid = false;
                            backupFileCount = Convert.ToInt32(strBackupCount);
                            if (backupFileCount <= 0 || backupFileCount >= 15)
                            {
                                bMailBoxNotValid = true;
                            }
                        }

                        strIsSuccess = string.Empty;
                        objUtil.ReadUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                                   "Backup", "Success",
                                                   ref strIsSuccess);

                        if (strIsSuccess.Trim().ToLowerInvariant() != "true")
                        {
                            bMailBoxNotValid = true;
                        }

                        if (!File.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName))
                        {
                            bMailBoxNotValid = true;
                        }

                        if (bMailBoxNotValid)
                        {
                            Util.DeleteBackupsetfolder(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\");
                        }
                    }
                    catch { }

                    // A folder that cannot be created marks the mailbox as failed in backup.ini.
                    // It also stops the whole loop with break, so no later mailbox is backed up.
                    if (!Directory.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\"))
                    {
                        try
                        {
                            Directory.CreateDirectory(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\");
                        }
                        catch (Exception e1)
                        {
                            objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                          "Backup", "Success", "false");

                            objUtil.Write_Trace("Error in Office 365 backup - CreateDirectory: " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + " Reason: " + e1.Message.ToString());
                            objUtil.Write_Log(strBackupsetLogFilePath, LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_ERR_CREATE_DIR_2") + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\ " + LocalizationResourceManager.GetLocalizedMessage("MSG_EMAIL_REASON") + e1.Message.ToString(), LogType.ERROR);
                            break;
                        }
                    }
                    if (!Directory.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\"))
                    {
                        objUtil.Write_Trace("Unable to create the directory - " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + " Hence skip the backup.");
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                          "Backup", "Success", "false");
                        break;
                    }
                    lFreeSpace = Util.GetDriveFreeSpace(backuppath);
                    objUtil.Write_Trace("Office 365 Backup. Free Space: " + lFreeSpace + " Path: " + backuppath);

                    // 262144000 bytes is 250 × 1,048,576, i.e. 250 MiB. At or below that much free
                    // space on the destination drive, this mailbox is marked failed and the loop
                    // stops.
                    if (lFreeSpace <= 262144000UL)
                    {
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                        "Backup", "Success", "false");
                        objUtil.Write_Trace("Office 365 Backup: There is no enough space in the drive " + backuppath + " Free Space: " + lFreeSpace);
                        break;
                    }

                    objUtil.Write_Log(strBackupsetLogFilePath, string.Format(LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_START_OF"), sMailBox, backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName), LogType.INFO);
                    objUtil.Write_Trace("Started Office 365 backup of Mailbox: '" + sMailBox + "' to '" + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName + "' ");

                    objUtil.Write_Trace("Parameters - Username: " + username + " Password: ***** MailBox: " + sMailBox + " Filename: "
                        + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName);

                    // Success is cleared to an empty value before the run. A run that ends without
                    // writing a result then shows neither true nor false in backup.ini.
                    objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                             "Backup", "Success", string.Empty);

                    // The tenant ID is restored into password before each mailbox. The engine
                    // therefore gets the tenant ID here, not the access token that may have been
                    // stored for the mailbox listing.
                    password = sTenantID;
                    bsuccess = false;
                    // The engine runs on its own thread so this thread can keep sending progress
                    // and watching for cancellation. The lambda writes the result into the
                    // captured bsuccess, which is reset to false just before.
                    var ThreadEws = new Thread(() => { bsuccess = objOffice365.DobackupEWS(username, password, sMailBox, backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName); });
                    ThreadEws.Name = "Office365BackupThread";
                    ThreadEws.Start();
                    // Polls every 2 seconds: it reports progress, then reads the termination file.
                    // A value of "3" stops the wait even though the worker thread may still be
                    // running. Otherwise the wait ends when the thread finishes.
                    do
                    {
                        Thread.Sleep(2000);

                        CalculateOffice365BackupProgress(appUserName, stopWatch, completedMailBoxes,
                               totalMailBoxes, progressType);

                        string sTermCall = string.Empty;
                        objUtil.ReadUTF8file(strLocalPath, termfile, ref strTermMon);
                        if (strTermMon.Trim() == "3")
                        {
                            objUtil.Write_Trace("Office365 backup canceled by user.");
                            break;
                        }
                    }
                    while (ThreadEws.IsAlive);
                    Thread.Sleep(500);

                    totalMailBoxes--;
                    completedMailBoxes++;
                    // A mailbox counts as backed up only if the engine returned true and the .ofl
                    // file exists. Anything else goes to the failure branch.
                    if (bsuccess && File.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName))
                    {
                        objUtil.Write_Trace("Completed Office 365 backup of Mailbox: " + sMailBox + " File Name: " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName);
                        objUtil.Write_Log(strBackupsetLogFilePath, string.Format(LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_COMPLETE"), sMailBox,
                            backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName), LogType.PASS);
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                        "Backup", "Success", "true");
                    }
                    else
                    {
                        string errMsg = string.Empty;
                        if (File.Exists(strLocalPath + IBCOMMON + "\\" + "office365Error.txt"))
                        {
                            errMsg = File.ReadAllText(strLocalPath + IBCOMMON + "\\office365Error.txt");
                        }

                        // Error text left by the engine in office365Error.txt is shortened to a
                        // fixed reason when it contains "(401)", "(403)" or "(404)", checked in
                        // that order. Any other text is passed through after "Reason:".
                        if (!string.IsNullOrEmpty(errMsg))
                        {
                            if (errMsg.Contains("(401)"))
                            {
                                errMsg = "\nReason: The remote server returned an error: (401) Unauthorized.";
                            }
                            else if (errMsg.Contains("(403)"))
                            {
                                errMsg = "\nReason: The remote server returned an error: (403) Forbidden.";
                            }
                            else if (errMsg.Contains("(404)"))
                            {
                                errMsg = "\nReason: The remote server returned an error: (404) Not Found.";
                            }
                            else
                            {
                                errMsg = "\nReason: " + errMsg;
                            }
                        }
                        objUtil.Write_Trace("Office 365 Backup failed for - Mailbox: " + sMailBox + " File Name: " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + sFileName);
                        objUtil.Write_Log(strBackupsetLogFilePath, string.Format(LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_FAIL"), sMailBox, backuppath + " " + errMsg), LogType.ERROR);
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini",
                                        "Backup", "Success", "false");
                    }

                    // The termination file is read again after each mailbox. A "3" found here or
                    // during polling stops all remaining mailboxes and sets the cancellation
                    // result.
                    objUtil.ReadUTF8file(strLocalPath, termfile, ref strTermMon);
                    if (strTermMon.Trim() == "3")
                    {
                        bTermCall = true;
                        break;
                    }
                }
                Thread.Sleep(500);

                // Only the Hours, Minutes and Seconds parts of the elapsed time are shown. A run
                // of 25 h 3 min therefore appears as "01:03:00".
                String strtotaltime = String.Format("{0:00}:{1:00}:{2:00}", stopWatch.Elapsed.Hours, stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds);
                objUtil.WriteUserServerProfile("DISKIMAGETIMEELAPSED", strtotaltime, appUserName);

                // The admin status file gets "3" after a cancellation and "1" otherwise. It is
                // written as Unicode in the common folder.
                if (bTermCall)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode, false);
                }
                else
                {

                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode, false);
                }
                return bTermCall;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartOffice365Backup: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads "first,second" integers from Office365Progress.txt, turns them into a percentage
        /// and an estimated time left, and builds one XML item. The item is sent over TCP as
        /// "&lt;progress type number&gt;::&lt;item&gt;" and also saved to Office365Progress_ui.txt.
        /// A missing, empty or unparseable file only skips this update, and every exception is
        /// traced, so the polling loop that calls it is never interrupted.
        /// </summary>
        private void CalculateOffice365BackupProgress(string appUserName, System.Diagnostics.Stopwatch swStopWatch,
                                               int backedupMailBoxes, int totalMailBoxes,
                                               ProgressType progressType)
        {
            try
            {
                string backedUpInfo = string.Empty;
                try
                {
                    if (!File.Exists(strLocalPath + IBCOMMON + "\\Office365Progress.txt"))
                    {
                        return;
                    }
                    using (StreamReader objStreamReader = new StreamReader(strLocalPath + IBCOMMON + "\\Office365Progress.txt"))
                    {
                        backedUpInfo = objStreamReader.ReadToEnd().Trim();
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
                }
                if (string.IsNullOrEmpty(backedUpInfo))
                {
                    objUtil.Write_Trace("AdvMonitor.CalculateOffice365BackupProgress backedUpInfo is empty.");
                    return;
                }

                try
                {
                    string[] arrBackedUpInfo = backedUpInfo.Split(',');
                    int intPercent = 0;

                    int remainingFileCount = 0;
                    int totalFileCount = 0;
                    // The non-short-circuit & makes both values parse every time. A line with no
                    // comma throws when the second element is read; the inner catch traces that
                    // and skips the update.
                    if (Int32.TryParse(arrBackedUpInfo[0], out remainingFileCount) &
                         Int32.TryParse(arrBackedUpInfo[1], out totalFileCount))
                    {

                        intPercent = CalculateBackupProgress(remainingFileCount, totalFileCount, totalMailBoxes);
                    }
                    else
                    {
                        objUtil.Write_Trace("Error in parsing the data from progress file - CalculateOffice365BackupProgress:");
                        return;
                    }
                    {
                        TimeSpan swElapsedTime = swStopWatch.Elapsed;
                        string strswElapsedTime = String.Format("{0:00}:{1:00}:{2:00}", swElapsedTime.Hours, swElapsedTime.Minutes, swElapsedTime.Seconds);
                        // The estimate comes back as a number of seconds and is shown in hh:mm:ss
                        // form, using the same Hours/Minutes/Seconds parts as the elapsed time.
                        TimeSpan tsEstimatedTimeVMware = TimeSpan.FromSeconds(Convert.ToDouble(CalculateEstimatedTimeVMwareBkp(intPercent, swElapsedTime)));
                        string estimatedTimeVMware = string.Format("{0:00}:{1:00}:{2:00}", tsEstimatedTimeVMware.Hours, tsEstimatedTimeVMware.Minutes, tsEstimatedTimeVMware.Seconds);
                        // completedfiles carries the count of mailboxes already done, and
                        // remainingfiles the caller's count-down value. Both are counts of
                        // mailboxes, not of files.
                        string strFileDetail = string.Format("<item desc=\"{0}\" fname=\"{1}\" totpers=\"{2}\" telapse=\"{3}\" tleft=\"{4}\"" +
                             " completedfiles=\"{5}\" remainingfiles=\"{6}\"/>",
                             "Office365 backup", "NoName", intPercent,
                             strswElapsedTime,
                             estimatedTimeVMware, Convert.ToString(backedupMailBoxes), Convert.ToString(totalMailBoxes));

                        TCPIP.Instance.SendMessage(new ProgressResponse(string.Empty, ((int)progressType).ToString() + "::" + strFileDetail,
                                               OpType.CALC_PROGRESS, appUserName, string.Empty));
                        System.IO.File.WriteAllText(strLocalPath + IBCOMMON + "\\Office365Progress_ui.txt", strFileDetail);
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup - CalculateOffice365BackupProgress: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup - CalculateOffice365BackupProgress: " + ex.ToString());
            }
        }

        /// <summary>
        /// Divides the first count by the product of the second count and the mailbox count, then
        /// scales to a percentage. Example: 50, 200 and 2 mailboxes give 50/400×100 = 12.5, which
        /// Convert.ToInt32 rounds to even, giving 12. A zero product yields Infinity or NaN;
        /// converting that throws OverflowException, and the catch returns 0. The caller lowers the
        /// mailbox count after each mailbox, so the same file counts produce a larger percentage
        /// later in the run.
        /// </summary>
        private int CalculateBackupProgress(int remFileCount, int totalFileCount, int totalMailBoxes)
        {
            try
            {
                return Convert.ToInt32(((float)remFileCount / ((float)(totalFileCount * totalMailBoxes)) * 100));
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.CalculateBackupProgress: " + ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Returns the WMI Index values, as strings, of every disk drive whose MediaType equals
        /// "Fixed hard disk media", ignoring case. Removable and other media types are left out. On
        /// a WMI error it returns the indices gathered so far.
        /// </summary>
        public List<string> GetDiskInformation_old()
        {
            List<string> strDiskIndex = new List<string>(); ;
            try
            {
                objUtil.Write_Trace("Entered into AdvMonitor.GetDiskInformation(): ");

                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, DeviceId, Size, Index, Model, MediaType FROM Win32_DiskDrive");
                foreach (ManagementObject diskInfo in searcher.Get())
                {
                    string Index = Convert.ToString(diskInfo["Index"]);
                    string mediaType = Convert.ToString(diskInfo["MediaType"]);
                    string mediatypetocheck = "Fixed hard disk media";
                    if (string.Equals(mediaType, mediatypetocheck, StringComparison.OrdinalIgnoreCase))
                    {
                        strDiskIndex.Add(Index);
                    }

                }
            }
            catch (Exception e)
            {
                objUtil.Write_Trace("Error in AdvMonitor.GetDiskInformation(): " + e.ToString());

            }
            return strDiskIndex;
        }

        /// <summary>
        /// Returns the first two parts of the OS version as a number, e.g. "10.0.19045" becomes
        /// 10.0. For each Win32_OperatingSystem instance it also adds an OsInfo element, created
        /// from the report document, to the caller's list. Any error is traced, and the value read
        /// so far is returned; it is 0.0 if none was read.
        /// </summary>
        public double GetOsVersion(List<XmlElement> diskXmlelement, XmlDocument report)
        {
            double osVersion = 0.0;
            try
            {
                objUtil.Write_Trace(" enetered GetOsVersion");
                ManagementObjectSearcher mosOsInfo = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
                foreach (ManagementObject moOutput in mosOsInfo.Get())
                {
                    object osVerObj = moOutput.Properties["Version"].Value;
                    if (osVerObj != null)
                    {
                        string osVerString = osVerObj.ToString();
                        objUtil.Write_Trace("AdvMonitor.GetOsVersion: os version is " + osVerString);
                        string osVersionString = osVerString.Substring(0, osVerString.LastIndexOf('.'));
                        try
                        {
                            osVersion = Convert.ToDouble(osVersionString, CultureInfo.InvariantCulture);
                        }
                        catch (Exception ex)
                        {
                            objUtil.Write_Trace("error in converting the os version to double\n " + ex.ToString());
                            int lastindex = osVerString.IndexOf('.', osVerString.IndexOf('.') + 1);
                            osVersionString = osVerString.Substring(0, lastindex);
                            osVersion = Convert.ToDouble(osVersionString, CultureInfo.InvariantCulture);
                        }
                    }
                    string buildNumber = (string)moOutput.Properties["BuildNumber"].Value;
                    string bootdevice = (string)moOutput.Properties["BootDevice"].Value;
                    string caption = (string)moOutput.Properties["Caption"].Value;
                    string systemName = (string)moOutput.Properties["Name"].Value;
                    string osArch = (string)moOutput.Properties["OSArchitecture"].Value;
                    uint osLanguage = (uint)moOutput.Properties["OSLanguage"].Value;
                    uint osProductSuite = (uint)moOutput.Properties["OSProductSuite"].Value;
                    var osType = (ushort)moOutput.Properties["OSType"].Value;
                    var isPortableOs = (bool)moOutput.Properties["PortableOperatingSystem"].Value;
                    var isPrimaryOs = (bool)moOutput.Properties["Primary"].Value;
                    var productType = (uint)moOutput.Properties["ProductType"].Value;
                    string status = (string)moOutput.Properties["Status"].Value;
                    // The element is created from the caller's document but is not added to it
                    // here. It is only collected in diskXmlelement, and attaching it is left to
                    // the caller.
                    XmlElement osInfo = report.CreateElement("OsInfo");
                    osInfo.SetAttribute("Caption", caption);
                    osInfo.SetAttribute("Version", osVerObj.ToString());
                    osInfo.SetAttribute("BuildNumber", buildNumber);
                    osInfo.SetAttribute("OSArchitecture", osArch);
                    osInfo.SetAttribute("OSLanguage", osLanguage.ToString());
                    osInfo.SetAttribute("OSType", osType.ToString());
                    osInfo.SetAttribute("OSProductSuite", osProductSuite.ToString());
                    osInfo.SetAttribute("ProductType", productType.ToString());
                    osInfo.SetAttribute("Primary", isPrimaryOs.ToString());
                    osInfo.SetAttribute("PortableOperatingSystem", isPortableOs.ToString());
                    osInfo.SetAttribute("Status", status);
                    osInfo.SetAttribute("BootDevice", bootdevice);
                    diskXmlelement.Add(osInfo);

                }
                objUtil.Write_Trace("  GetOsVersion successfully completed");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetOsVersion" + ex.ToString());
            }

            return osVersion;
        }

        /// <summary>
        /// Returns "true" when the Storage-namespace MSFT_Disk class reports the given disk number
        /// as a boot disk, and "false" when the query finds no such disk. An empty string comes
        /// back when the index is not an integer or the query throws.
        /// </summary>
        public string isbootFromdisk(string diskIndex)
        {
            string isbootdevice = string.Empty;
            try
            {
                objUtil.Write_Trace("entered isbootFromdisk ");
                int diskNumber;
                // Parsing with the invariant culture and rebuilding the number from the int means
                // only a plain integer reaches the WQL text.
                if (!int.TryParse(diskIndex, NumberStyles.Integer, CultureInfo.InvariantCulture, out diskNumber))
                {
                    objUtil.Write_Trace("error in isbootFromdisk: invalid disk index " + diskIndex);
                    return isbootdevice;
                }
                ManagementObjectSearcher searcheroutput = new ManagementObjectSearcher(@"Root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_Disk WHERE BootFromDisk = TRUE and Number = " + diskNumber.ToString(CultureInfo.InvariantCulture));
                foreach (ManagementObject diskInfo in searcheroutput.Get())
                {
                    string isbootFromDisk = Convert.ToString(diskInfo["BootFromDisk"]);
                    string Number = Convert.ToString(diskInfo["Number"]);
                    isbootdevice = "true";


                }
                // Get() runs the query a second time to count the matches. "false" is set only
                // when no disk matched, so a match found in the loop above keeps "true".
                if (searcheroutput.Get().Count == 0)
                {

                    isbootdevice = "false";

                }
                objUtil.Write_Trace("isbootFromdisk completed successfully");

            }
            catch (Exception e)
            {
                objUtil.Write_Trace("error in isbootFromdisk" + e.ToString());

            }

            return isbootdevice;
        }
    }
}
