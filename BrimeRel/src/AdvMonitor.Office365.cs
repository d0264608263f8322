/*
 * Runs Microsoft 365 mailbox backups and answers a few WMI queries about disks and the operating
 * system. StartOffice365Backup splits a packed command string, maps a UNC backup target to a drive
 * letter, and can swap the mailbox list for the tenant's full list. It then backs up each mailbox
 * on a worker thread and keeps per-mailbox state in a backup.ini file. While each worker runs, the
 * caller polls every two seconds: CalculateOffice365BackupProgress reads a progress file, turns it
 * into a percentage through CalculateBackupProgress, and sends an XML progress item over the TCP
 * channel. A term file is read on each poll and after each mailbox, and the value "3" stops the
 * run. The remaining methods query Win32_DiskDrive, Win32_OperatingSystem and MSFT_Disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Xml;

using IDComponent;
using IDComponent.Connect;
using IDComponent.TCP;
using IDComponent.Utility;
using System.Reflection;

using office365lib;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        /// <summary>
        /// Returns true only when a cancel was seen. A normal finish and every early failure both
        /// return false, so callers tell success from failure through the status file and the logs,
        /// not through this value. The session log name, the mapped drive letter and the access
        /// token are set up before the mailbox loop and used inside it.
        /// </summary>
        public bool StartOffice365Backup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            try
            {
                string username = string.Empty;
                string password = string.Empty;
                string backuppath = string.Empty;
                string sDomainName = string.Empty;
                string m365MailBox = string.Empty;


                string fileName = string.Empty;
                string sMailboxDir = string.Empty;

                string sNewTermFile = string.Empty;
                string strStatus = string.Empty;
                string mailboxListError = string.Empty;
                bool bsuccess = false;
                bool bCancelOccured = false;
                ulong availableFreeSpace = 0;

                string userFilePath = string.Empty;
                Stopwatch stopWatch = null;
                int backupCount_int = 0;

                string jobStatusSection = string.Empty;
                string storageServer = string.Empty;
                string driveLetter = string.Empty;

                // One library instance serves both the mailbox listing and every per-mailbox
                // DobackupEWS call in the loop below.
                office365lib.office365bkp objOffice365 = new office365lib.office365bkp();

                strStatus = string.Empty;

                string[] arrStrings = { };
                // The command is two "||"-separated halves: fixed parameters, then the mailbox
                // list. If the command has fewer than two non-empty halves, the index below throws
                // and the outer catch returns false.
                arrStrings = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

                // The parameters are '\b'-separated in a fixed order: status, user name, a
                // "tenant=" value, backup path, mailbox selector, job status section and storage
                // server.
                string[] arrCmdParams = arrStrings[0].Split('\b');
                // Empty entries are dropped, so a trailing '\b' adds no blank mailbox.
                List<string> o365AccList = arrStrings[1].Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // A short parameter list throws partway through, and the values not yet read stay
                // empty strings, so later checks see empty values instead of the method stopping
                // here.
                try
                {
                    strStatus = arrCmdParams[0].ToString();
                    username = arrCmdParams[1].ToString();
                    password = arrCmdParams[2].ToString();
                    backuppath = arrCmdParams[3].ToString();
                    m365MailBox = arrCmdParams[4].ToString();
                    jobStatusSection = arrCmdParams[5].ToString();
                    storageServer = arrCmdParams[6].ToString();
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

                string strSessionFile_1 = string.Empty;
                // With no session file from the caller, a new timestamped one is created. Either
                // way the name is stored on the instance so other methods log to the same session.
                if (string.IsNullOrEmpty(sSessionFile))
                {
                    Util.CreateTimeStampFile(ref strSessionFile_1);
                }
                else
                {
                    strSessionFile_1 = sSessionFile;
                }

                this.strSessionFile = strSessionFile_1;

                objUtil.Write_Log(strSessionFile_1, "[HEADER:]", 0);

                //Check and map the UNC path if backup path is in UNC format
                if (backuppath.StartsWith("\\\\"))
                {
                    // Two lookups can supply the mapping: the map information read by
                    // ReadMapInformation, and then the mapped drive details list. These flags
                    // record which one matched, and the run fails only when neither did.
                    bool bStorageOnMapdrive = false;
                    bool bStorageInMapDetails = false;
                    // The trailing backslash is trimmed so the name can be matched against the
                    // stored map entries and passed to the toggle helper.
                    string machineName = (storageServer.TrimEnd('\\'));

                    // First try to get the map information from the first file
                    MapDriveUNCInfo info = objUtil.ReadMapInformation(string.Empty, machineName, false, false);

                    // If nothing is stored under the name as given, the lookup is retried with
                    // ToggleIPAddressHostName, which lets a mapping stored by IP address match a
                    // server given by host name, and the reverse.
                    if (string.IsNullOrEmpty(info.UNCPath))
                    {
                        string toggledMachineName = objUtil.ToggleIPAddressHostName(machineName);
                        // Now take the toggled name
                        info = objUtil.ReadMapInformation(string.Empty, toggledMachineName, false, false);
                    }

                    // The first source counts only when it supplies a drive letter.
                    // CheckNetUseCommand_upload then fills driveLetter through its ref argument,
                    // and that letter is the one used from here on.
                    if (info != null && !string.IsNullOrEmpty(info.DriveLetter))
                    {
                        bStorageOnMapdrive = true;

                        List<string> results = new List<string>();

                        if (!objUtil.CheckNetUseCommand_upload(machineName, info.UserName, info.Password, ref results, ref driveLetter, ""))
                        {
                            string error = objUtil.GetErrorByPriority(results);
                            string log = string.Format(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_FAIL_NETDRV"), "Microsoft 365 backup", driveLetter)
                                            + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("LBLERRORADV") + error;
                            objUtil.Write_Trace(log + " Because of Net Use error.");
                            objUtil.Write_Log(strSessionFile_1, log, (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                            // map_perm.txt records a numeric failure code for this connection
                            // failure. Other codes are written below when no mapping is found or
                            // write access is denied.
                            File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");

                            return false;
                        }

                        // Util.nUncPaths is a shared list of drive connections. The letter is
                        // added once, so repeated runs against the same server do not add
                        // duplicates.
                        if (!Util.nUncPaths.Contains(driveLetter))
                        {
                            objUtil.Write_Trace("(2)Adding new connection to list 'Util.nUncPath'. Connection:" + driveLetter);
                            Util.nUncPaths.Add(driveLetter);
                        }
                        // The server prefix of the UNC path is replaced by the drive letter and a
                        // single trailing backslash is forced. For example, "\\srv\share" with
                        // server "\\srv" and drive "Z:" becomes "Z:\share\".
                        backuppath = backuppath.Replace(storageServer, driveLetter);
                        backuppath = backuppath.TrimEnd('\\') + "\\";
                    }

                    // Each map detail's remote path is compared with the server name, ignoring
                    // case and a trailing backslash, first as given and then in its toggled
                    // IP/host form.
                    if (!bStorageOnMapdrive)
                    {
                        objUtil.Write_Trace("[StartOffice365Backup] : Did not find map data in First file. Trying in second file.");

                        // Read the mapped drive details file
                        List<MapDetails> mapDetailsLst = objUtil.GetMapDriveDetails();

                        // Scratchpad server hostname
                        string scratchPadServer = storageServer.TrimEnd('\\');

                        // Loop thro each mapdetails and check is there remote path entry similar to scratchpad server entry
                        foreach (MapDetails mapDetail in mapDetailsLst)
                        {
                            string remotePath = mapDetail.RemotePath;
                            remotePath = remotePath.TrimEnd('\\');

                            string matchedPath = scratchPadServer;
                            if (matchedPath.ToLowerInvariant() != remotePath.ToLowerInvariant())
                            {
                                matchedPath = objUtil.ToggleIPAddressHostName(scratchPadServer);
                            }

                            // Remote path matched
                            if (matchedPath.ToLowerInvariant() == remotePath.ToLowerInvariant())
                            {
                                bStorageInMapDetails = true;

                                List<string> results = new List<string>();
                                // This branch connects with CheckNetUseCommand and the credentials
                                // stored in the map detail, not with the upload variant used for
                                // the first source.
                                if (!objUtil.CheckNetUseCommand(scratchPadServer, mapDetail.UserName, mapDetail.Password, ref results, ref driveLetter, "", false))
                                {
                                    string error = objUtil.GetErrorByPriority(results);
                                    string log = string.Format(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_FAIL_NETDRV"),
                                                                "Microsoft 365 backup", driveLetter) + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("LBLERRORADV") + error;
                                    objUtil.Write_Trace(log + " Because of Net Use error.");
                                    objUtil.Write_Log(strSessionFile_1, log, (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                                    File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");

                                    return false;
                                }
                                backuppath = backuppath.Replace(storageServer, driveLetter);
                                backuppath = backuppath.TrimEnd('\\') + "\\";
                            }
                        }
                    }
                    // Neither source matched, so the run cannot reach the UNC target and stops
                    // before any mailbox is touched.
                    if (!bStorageOnMapdrive && !bStorageInMapDetails)
                    {
                        string log = string.Format(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_FAIL_NETDRV"),
                                                                "Microsoft 365 backup", storageServer);
                        objUtil.Write_Trace(log + " Because Mapped drive details file not found.");
                        objUtil.Write_Log(strSessionFile_1, log, (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "2");
                        return false;
                    }

                    // Check the Mailbox directory existence
                    if (!Directory.Exists(backuppath))
                    {
                        try
                        {
                            Directory.CreateDirectory(backuppath);
                        }
                        catch (Exception e)
                        {
                            objUtil.Write_Log(strSessionFile_1, "Microsoft 365 Backup:" + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_ERR_CREATE_DIR")
                                + backuppath + "\\ " + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_EMAIL_REASON") + e.Message.ToString(), (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                            objUtil.Write_Trace("AdvMonitor.StartOffice365Backup - Error in CreateDirectory:  " + backuppath + " Reason: " + e.ToString());
                            return false;
                        }
                    }

                    if (!Directory.Exists(backuppath))
                    {
                        objUtil.Write_Log(strSessionFile_1, "Microsoft 365 Backup:" + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_ERR_CREATE_DIR_2")
                            + backuppath, (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                        objUtil.Write_Trace("AdvMonitor.StartOffice365Backup: Microsoft 365 Backup: Unable to create the directory: " + backuppath);
                        return false;
                    }
                    else
                    {
                        // The folder is checked again after creation because CreateDirectory can
                        // return without the folder being visible on a mapped share. Only then is
                        // write access tested, and a refusal stops the run.
                        if (!objUtil.ChkforWriteAccess_Folder(backuppath, true).Result)
                        {
                            objUtil.Write_Log(strSessionFile_1, "Microsoft 365 Backup:" + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_PERMISSION_DENIED")
                                + backuppath, (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                            objUtil.Write_Trace("AdvMonitor.StartOffice365Backup: Microsoft 365 Backup: Unable to continue backup. Reason: Permission denied to the path: " + backuppath);
                            File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "1");
                            return false;
                        }
                    }
                }

                //Tenant ID - extraction
                if (password.StartsWith("tenant="))
                {
                    // The third parameter must carry the tenant as "tenant=value". Replace removes
                    // the marker, so "tenant=X" becomes "X", and pwd below keeps that tenant value
                    // for every mailbox.
                    password = password.Replace("tenant=", string.Empty);
                }
                else
                {
                    // Without the marker no tenant is known, so a login failure is logged and no
                    // mailbox is processed.
                    objUtil.Write_Log(strSessionFile_1, IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_LGNFAIL"), (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                    return false;
                }
                string pwd = password;

                try
                {
                    // A missing identity client library stops the run. An exception from the check
                    // is only traced, and the run goes on.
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

                //list mailboxes if select all is checked.
                if (m365MailBox.Trim().ToLower().Equals(Constants.SELECTALLTRUE))
                {
                    // The mailbox selector equals the select-all constant, ignoring case and
                    // spaces, so the tenant's full mailbox list is fetched and replaces the list
                    // from the command.
                    objUtil.Write_Trace("Office365Backup: Select all check box is checked. Getting mailbox list and do the backup of all mail boxes.");
                    List<string> azureMailbox = new List<string>();
                    // officecred2.txt is looked up beside the running assembly and handed to the
                    // listing call.
                    string officeCredFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\officecred2.txt";
                    string tokenResponse = string.Empty;

                    // Acquire an access token for the tenant
                    try
                    {
                        // The token is requested with the client-credentials grant at the tenant's
                        // token endpoint, using the application id and client credential from
                        // Constants and the Outlook scope. A false result only writes an empty
                        // trace line, and parsing goes ahead with whatever response came back.
                        if (!new HttpConnect(objUtil.APPDATA_PATH, objUtil.EXEPATH).HttpPost("login.microsoftonline.com", "/" + pwd + "/oauth2/v2.0/token?",
                                "grant_type=client_credentials&client_id=" + Constants.office365AppID + "&client_secret=" + Constants.office365ClientSecret + "&scope=https://outlook.office.com/.default",
                                false, "https://", "POST", out tokenResponse, "application/x-www-form-urlencoded", true))
                        {
                            objUtil.Write_Trace("");
                        }
                        // From here password holds the access token rather than the tenant. It is
                        // set back to pwd before each mailbox backup.
                        password = Util.GetJsonAttribValue("access_token", tokenResponse);
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_Trace("StartOffice365Backup:selectAll exception in token generation:" + ex.Message.ToString());
                    }

                    // An empty token is only traced. The listing call still runs, and it is
                    // expected to come back empty or fail, so the list from the command is kept.
                    if (string.IsNullOrEmpty(password))
                    {
                        objUtil.Write_Trace("StartOffice365Backup:selectAll token generation failed");
                    }

                    azureMailbox = objOffice365.ListMailboxSMTP(username, username, password, ref mailboxListError, officeCredFile);
                    if (azureMailbox.Count > 0)
                    {
                        // The fetched list replaces the command list, and it is saved to
                        // ALLMAILBOXFILE after the old copy is deleted, so the file holds only
                        // this run's mailboxes.
                        o365AccList.Clear();
                        o365AccList = azureMailbox;

                        Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\" + Constants.ALLMAILBOXFILE);
                        System.IO.File.WriteAllLines(strLocalPath + IBCOMMON + "\\" + Constants.ALLMAILBOXFILE, azureMailbox);
                    }
                    else
                    {
                        objUtil.Write_Trace("Office365Backup: Select all checked and cannot get mail box list. Error: " + mailboxListError);
                    }
                }

                // Calculate the percentage of backup
                try
                {
                    // userFilePath is read from the user profile ini. It is the user name passed
                    // with each progress message and the target of the elapsed-time entry at the
                    // end.
                    objUtil.ReadUserProfile(objUtil.APPDATA_PATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userFilePath);

                    // Progress files from an earlier run are deleted so the first poll does not
                    // report stale values.
                    Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\Office365Progress_ui.txt");
                    Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\Office365Progress.txt");

                    // Calculate the elapsed time (Part 01)
                    stopWatch = new Stopwatch();
                    // A single stopwatch covers the whole run, so both the elapsed time in
                    // progress messages and the final elapsed time count all mailboxes.
                    stopWatch.Reset();
                    stopWatch.Start();
                }
                catch { }
                // remainingMailBoxes counts down and parsedBackupCount counts up as each mailbox
                // finishes. Both are passed to the progress calculation on every poll.
                int remainingMailBoxes = o365AccList.Count;


                int parsedBackupCount = 0;
                IDComponent.TCP.ProgressType eProgressType = ProgressType.Progress_1;

                // The job status section's suffix picks the progress channel, ignoring case:
                // "[Local]" gives Local_Progress, "[Express]" gives EV_Progress, and anything else
                // keeps Progress_1.
                if (jobStatusSection.ToLowerInvariant().EndsWith("[Local]".ToLowerInvariant()))
                {
                    eProgressType = ProgressType.Local_Progress;
                }
                else if (jobStatusSection.ToLowerInvariant().EndsWith("[Express]".ToLowerInvariant()))
                {
                    eProgressType = ProgressType.EV_Progress;
                }

                // totalMailBox is an instance field, so the mailbox count stays visible outside
                // this method.
                totalMailBox = o365AccList.Count;
                foreach (string sMailBox in o365AccList)
                {
                    // Once the folder gets created the backupset folder deletion will not be triggered
                    // To resolve the above <issue> setting flag to TRUE
                    bool isRequiredToDoBkpSetFolderDel = true;

                    //spilt MailBox name
                    if (sMailBox.Contains("@"))
                    {
                        sMailboxDir = sMailBox.Substring(0, sMailBox.IndexOf("@"));
                        sDomainName = sMailBox.Substring(sMailBox.IndexOf('@') + 1);
                        fileName = sMailboxDir + ".ofl";
                    }
                    else
                    {
                        // A name without '@' serves as both the domain folder and the mailbox
                        // folder, giving backuppath\name\name\name.ofl.
                        sMailboxDir = sMailBox;
                        fileName = sMailboxDir + ".ofl";
                        sDomainName = sMailBox;
                    }

                    try
                    {
                        //check Mailbox is backed up or not
                        string strbackupCount = string.Empty;

                        //get backop count and success from backup log
                        objUtil.ReadUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Count", ref strbackupCount);

                        // No stored Count means no earlier backup set, so the backup set folder is
                        // cleared.
                        if (string.IsNullOrEmpty(strbackupCount))
                        {
                            isRequiredToDoBkpSetFolderDel = true;
                        }
                        else
                        {
                            isRequiredToDoBkpSetFolderDel = false;
                            // A Count that is not a number throws here. The empty catch below then
                            // skips the remaining checks, the flag stays false, and the folder is
                            // kept.
                            backupCount_int = Convert.ToInt32(strbackupCount);

                            // Just to reduce the number of files that needs to be transfered
                            if (backupCount_int <= 0 || backupCount_int >= 15)
                            {
                                // A Count of zero or less, or of 15 or more, starts a fresh backup
                                // set. For example, Count=7 keeps the set and Count=15 clears it.
                                isRequiredToDoBkpSetFolderDel = true;
                            }
                        }

                        strbackupCount = string.Empty;
                        objUtil.ReadUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", ref strbackupCount);

                        //check previous backup success or not
                        if (strbackupCount.Trim().ToLowerInvariant() != "true")
                        {
                            // Anything other than Success=true, including an empty value left by
                            // an interrupted run, forces the set to be cleared.
                            isRequiredToDoBkpSetFolderDel = true;
                        }

                        // Backup set file may get deleted. Need to delete backup set folder
                        if (!File.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName))
                        {
                            // A missing .ofl file means the set cannot be extended, so its folder
                            // is cleared as well.
                            isRequiredToDoBkpSetFolderDel = true;
                        }

                        // Delete backup set file history and the total content if needed only
                        if (isRequiredToDoBkpSetFolderDel)
                        {
                            // Deletion happens only when one of the checks above asked for it, so
                            // a healthy recent set is extended rather than rewritten.
                            Util.DeleteBackupsetfolder(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\");
                        }
                    }
                    catch { }

                    // The per-mailbox folder may have been removed by the clearing step, or may
                    // never have existed, so it is created here.
                    if (!Directory.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\"))
                    {
                        try
                        {
                            Directory.CreateDirectory(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\");
                        }
                        catch (Exception e)
                        {

                            objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", "false");
                            objUtil.Write_Trace("Error in Office 365 backup - CreateDirectory: " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\ Reason: " + e.Message.ToString());
                            objUtil.Write_Log(strSessionFile_1, IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_ERR_CREATE_DIR_2")
                                + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\ " + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_EMAIL_REASON") + e.Message.ToString(), (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                            // A folder that cannot be created ends the whole loop, not just this
                            // mailbox. Later mailboxes are not attempted, and the run still ends
                            // by writing a completed status.
                            break;
                        }
                    }

                    // The folder is checked again in case creation returned without it appearing.
                    // As above, this stops the loop.
                    if (!Directory.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\"))
                    {
                        objUtil.Write_Trace("Unable to create the directory - " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\ Hence skip the backup.");
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", "false");
                        break;
                    }

                    //Check free space in backuppath drive
                    availableFreeSpace = Util.GetDriveFreeSpace(backuppath);
                    // Free space is measured before every mailbox, because earlier mailboxes in
                    // the same run use up the drive.
                    objUtil.Write_Trace("Office 365 Backup. Free Space: " + availableFreeSpace.ToString() + " Path: " + backuppath);

                    // The threshold is 256000 × 1024 = 262,144,000 bytes, which is 250 MiB. At or
                    // below it the mailbox is marked failed and the loop stops.
                    if (availableFreeSpace <= /*250 */ 256000 * 1024)
                    {
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", "false");
                        objUtil.Write_Trace("Office 365 Backup: There is no enough space in the drive " + backuppath + " Free Space: " + availableFreeSpace.ToString());
                        break;
                    }

                    objUtil.Write_Log(strSessionFile_1, string.Format(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_START_OF"),
                                                        sMailBox, backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName), (int)IDComponent.TCP.LogVerbosity.BKUPSTART);
                    objUtil.Write_Trace("Started Office 365 backup of Mailbox: '" + sMailBox + "' to '" + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName + "' ");
                    objUtil.Write_Trace("Parameters - Username: " + username + " Password: ***** MailBox: " + sMailBox + " Filename: "
                                        + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName);


                    // Success is cleared before the backup starts, so a run that is interrupted
                    // leaves an empty value. The next run then treats that as not "true" and
                    // clears the set.
                    objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", string.Empty);

                    // The tenant value is restored because the select-all branch may have left an
                    // access token in password, and the lambda reads password when the thread
                    // runs.
                    password = pwd;
                    bsuccess = false;
                    // The backup runs on its own thread so this method can poll progress and the
                    // term file. The thread writes its result into the captured bsuccess.
                    Thread office365BackupThread = new Thread(() =>
                    {

                        bsuccess = objOffice365.DobackupEWS(username, password, sMailBox, backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName);

                    }
                    );

                    office365BackupThread.Name = "Office365BackupThread";
                    office365BackupThread.Start();
                    // Each poll waits two seconds first, sends a progress update, then reads the
                    // term file. The loop ends when the worker finishes or the term file reads
                    // "3".
                    do
                    {
                        Thread.Sleep(2000);

                        // parsedBackupCount is passed as the completed count and
                        // remainingMailBoxes as the mailbox count that the percentage is divided
                        // by.
                        CalculateOffice365BackupProgress(userFilePath,
                                                           stopWatch, parsedBackupCount, remainingMailBoxes, eProgressType);

                        string stat = string.Empty;
                        // The term file is read again on every poll, so a cancel written during a
                        // long mailbox stops the waiting within about two seconds.
                        objUtil.ReadUTF8file(strLocalPath, termfile, ref stat, -1);
                        if (stat.Trim() == "3")
                        {
                            objUtil.Write_Trace("Office365 backup canceled by user.");
                            break;
                        }


                    } while (office365BackupThread.IsAlive);

                    // The short pause lets the worker's final writes land before the result and
                    // the output file are checked.
                    Thread.Sleep(500);

                    //decrement the backup count
                    remainingMailBoxes--;
                    // Both counters move whether the mailbox succeeded or failed, so the progress
                    // shown counts attempts.
                    parsedBackupCount++;

                    //output file
                    if (bsuccess == true && File.Exists(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName))
                    {
                        // A mailbox counts as done only when the worker reported success and the
                        // .ofl file exists. Only then is Success set to true, which lets the next
                        // run extend the set.
                        objUtil.Write_Trace("Completed Office 365 backup of Mailbox: " + sMailBox + " File Name: " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName);
                        objUtil.Write_Log(strSessionFile_1, string.Format(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_COMPLETE"),
                                                        sMailBox, backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName), (int)IDComponent.TCP.LogVerbosity.COMPLTSUCC);
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", "true");
                    }
                    else
                    {
                        string exceptionMessage = string.Empty;
                        // office365Error.txt in the common folder supplies the failure reason.
                        // Messages containing 401, 403 or 404 are reduced to a fixed HTTP wording,
                        // and any other message is appended as it is.
                        if (File.Exists(strLocalPath + IBCOMMON + "\\office365Error.txt"))
                        {
                            exceptionMessage = File.ReadAllText(strLocalPath + IBCOMMON + "\\office365Error.txt");
                        }

                        if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            if (exceptionMessage.Contains("(401)"))
                            {
                                exceptionMessage = "\nReason: The remote server returned an error: (401) Unauthorized.";
                            }
                            else if (exceptionMessage.Contains("(403)"))
                            {
                                exceptionMessage = "\nReason: The remote server returned an error: (403) Forbidden.";
                            }
                            else if (exceptionMessage.Contains("(404)"))
                            {
                                exceptionMessage = "\nReason: The remote server returned an error: (404) Not Found.";
                            }
                            else
                            {
                                exceptionMessage = "\nReason: " + exceptionMessage;
                            }
                        }
                        objUtil.Write_Trace("Office 365 Backup failed for - Mailbox: " + sMailBox + " File Name: " + backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\" + fileName);
                        objUtil.Write_Log(strSessionFile_1, string.Format(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_ADV_BACKUP_M365_FAIL"),
                                                        sMailBox, backuppath + " " + exceptionMessage), (int)IDComponent.TCP.LogVerbosity.ERRORMSG);
                        objUtil.WriteUserProfile(backuppath + "\\" + sDomainName + "\\" + sMailboxDir + "\\", "backup.ini", "Backup", "Success", "false");
                    }

                    // The term file is read once more after each mailbox, and "3" marks the run as
                    // cancelled and skips the remaining mailboxes.
                    objUtil.ReadUTF8file(strLocalPath, termfile, ref sNewTermFile, -1);

                    if (sNewTermFile.Trim() == "3")
                    {
                        bCancelOccured = true;
                        break;
                    }


                }

                // The final elapsed time is hours:minutes:seconds from the TimeSpan parts. Days
                // are dropped, so 1 h 5 min 9 s gives "01:05:09".
                Thread.Sleep(500);

                // Calculate the elapsed time (Part 02)
                string ElapsedTime = String.Format("{0:00}:{1:00}:{2:00}", stopWatch.Elapsed.Hours, stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds);
                objUtil.WriteUserServerProfile("DISKIMAGETIMEELAPSED", ElapsedTime, userFilePath);

                // The admin status file gets "3" after a cancel and "1" otherwise. "1" is written
                // even when the loop stopped early on a folder or free-space failure.
                if (bCancelOccured)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode, false);
                }
                else
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode, false);
                }

                return bCancelOccured;
            }
            catch (Exception e)
            {
                // Any unexpected exception, such as a command string without the "||" separator,
                // ends the run here with false, and no status file is written.
                objUtil.Write_Trace("Error in StartOffice365Backup: " + e.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// The progress file must hold "current,max". If the file is missing, empty or does not
        /// parse, nothing is sent for this poll. Otherwise the percentage is built from the two
        /// numbers and the mailbox count, and it is sent and saved as one XML item.
        /// </summary>
        void CalculateOffice365BackupProgress(string appUserName,
                                            Stopwatch stopWatch,
                                            int backedupMailBoxes,
                                            int totalMailBoxes,
                                            IDComponent.TCP.ProgressType progressType)
        {
            try
            {
                string backedUpInfo = string.Empty;
                TimeSpan ElapsedTime = TimeSpan.Zero;
                TimeSpan TotalTime1 = TimeSpan.Zero;
                string progressXml = string.Empty;
                OpType msgOpType = OpType.BKPPROGRESS;

                try
                {
                    // A missing progress file is normal before the worker writes its first update,
                    // so the method returns without a trace.
                    if (File.Exists(strLocalPath + IBCOMMON + "\\Office365Progress.txt"))
                    {
                        using (StreamReader sr = new StreamReader(strLocalPath + IBCOMMON + "\\Office365Progress.txt"))
                        {
                            backedUpInfo = sr.ReadToEnd().Trim();
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    objUtil.Write_Trace(objUtil.FormatExceptionData(e));
                }

                // An empty read, or an exception while reading, leaves backedUpInfo empty, and
                // this poll is skipped with a trace.
                if (string.IsNullOrEmpty(backedUpInfo))
                {
                    objUtil.Write_Trace("AdvMonitor.CalculateOffice365BackupProgress backedUpInfo is empty.");
                    return;
                }

                try
                {
                    // A value without a comma makes backedUpInfoArr[1] throw. The inner catch
                    // traces it, and no message is sent.
                    string[] backedUpInfoArr = backedUpInfo.Split(',');
                    int progressValue = 0;

                    bool isParsedRemainingFileCnt;
                    int currentProgress;
                    isParsedRemainingFileCnt = int.TryParse(backedUpInfoArr[0], out currentProgress);

                    bool isParsedTotalFileCnt;
                    int maxProgress;
                    isParsedTotalFileCnt = int.TryParse(backedUpInfoArr[1], out maxProgress);

                    // The non-short-circuit & means both fields are always parsed. A failure in
                    // either one skips the message.
                    if (isParsedRemainingFileCnt & isParsedTotalFileCnt)
                    {
                        progressValue = CalculateBackupProgress(currentProgress, maxProgress, totalMailBoxes);
                    }
                    else
                    {
                        objUtil.Write_Trace("Error in parsing the data from progress file - CalculateOffice365BackupProgress:");
                        return;
                    }


                    // The stopwatch is shared with the caller and still running, so this is the
                    // elapsed time of the whole run so far.
                    ElapsedTime = stopWatch.Elapsed;
                    string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ElapsedTime.Hours, ElapsedTime.Minutes, ElapsedTime.Seconds);

                    // Add estimated time if more time consuming process
                    TotalTime1 = TimeSpan.FromSeconds(Convert.ToDouble(CalculateEstimatedTimeVMwareBkp(progressValue, ElapsedTime)));
                    // The estimate comes from CalculateEstimatedTimeVMwareBkp as a number of
                    // seconds and is shown as hh:mm:ss like the elapsed time.
                    string estimatedTime = String.Format("{0:00}:{1:00}:{2:00}", TotalTime1.Hours, TotalTime1.Minutes, TotalTime1.Seconds);

                    // The attribute values are joined without XML escaping. The completedfiles
                    // attribute gets the completed mailbox count, and remainingfiles gets the
                    // mailbox count passed in.
                    progressXml = "<item desc=\"" + "Office365 backup" + "\" fname=\""
                                                        + "NoName" + "\" totpers=\"" + progressValue
                                                        + "\" telapse=\"" + elapsedTime + "\" tleft=\"" + estimatedTime +
                                                        "\" completedfiles=\"" + Convert.ToString(backedupMailBoxes)
                                                        + "\" remainingfiles=\"" + Convert.ToString(totalMailBoxes) + "\"/>";

                    // The message text is the numeric ProgressType, then "::", then the XML item.
                    // The receiver uses the prefix to pick the progress channel.
                    TCPIP.Instance.SendMessage(new IDComponent.TCP.ProgressResponse("",
                                                                                         Convert.ToString((int)progressType) + "::" + progressXml,
                                                                                         msgOpType,
                                                                                         appUserName,
                                                                                         string.Empty,
                                                                                         null));

                    // The same XML is also written to Office365Progress_ui.txt, which is deleted
                    // at the start of each run.
                    File.WriteAllText(strLocalPath + IBCOMMON + "\\Office365Progress_ui.txt", progressXml);

                }
                catch (Exception e)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup - CalculateOffice365BackupProgress: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup - CalculateOffice365BackupProgress: " + e.ToString());
            }
        }

        /// <summary>
        /// The percentage is current / (max × mailboxes) × 100, rounded. For example, "40,200" with
        /// 2 mailboxes gives 40 / 400 × 100 = 10.
        /// </summary>
        private int CalculateBackupProgress(int remFileCount, int totalFileCount, int totalMailBoxes)
        {
            try
            {
                // A zero divisor gives Infinity or NaN in float, and Convert.ToInt32 throws
                // OverflowException for both. The catch then returns 0.
                return Convert.ToInt32((((float)remFileCount) / ((float)(totalFileCount * totalMailBoxes))) * 100);
            }
            catch (Exception e)
            {
                objUtil.Write_Trace("Error in AdvMonitor.CalculateBackupProgress: " + e.ToString());
                return 0;
            }
        }

        //GetDiskInformation ()
        public List<string> GetDiskInformation_old()
        {
            // Returns the WMI Index, as a string, of each drive whose MediaType is fixed hard disk
            // media. On error it returns what was collected so far, possibly an empty list.
            List<string> deviceIndexes = new List<string>();

            try
            {
                objUtil.Write_Trace("Entered into AdvMonitor.GetDiskInformation(): ");

                ManagementObjectSearcher searcher =
                 new ManagementObjectSearcher("SELECT Name, DeviceId, Size, Index, Model, MediaType FROM Win32_DiskDrive");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string index = Convert.ToString(queryObj["Index"]);
                    string mediaType = Convert.ToString(queryObj["MediaType"]);

                    const string fixedHardRelatedMediaType = "Fixed hard disk media";

                    // The match ignores case. Removable media and drives with a null MediaType,
                    // which Convert turns into an empty string, are left out.
                    if (mediaType.ToLower() == fixedHardRelatedMediaType.ToLower())
                    {
                        deviceIndexes.Add(index);
                    }
                }
            }
            catch (Exception exception)
            {
                objUtil.Write_Trace("Error in AdvMonitor.GetDiskInformation(): " + exception.ToString());
            }

            return deviceIndexes;
        }

        //GetOsVersion()
        public double GetOsVersion(List<XmlElement> diskXmlelement, XmlDocument report)
        {
            // Returns the version as major.minor, or 0 if WMI fails before a version is parsed.
            // For each OS object it also adds an OsInfo element, created from report but not
            // attached to it, to diskXmlelement.
            double oSVersion = 0;

            try
            {
                objUtil.Write_Trace(" enetered GetOsVersion");

                ManagementObjectSearcher searcher =
           new ManagementObjectSearcher("select * from Win32_OperatingSystem");

                //operating system
                foreach (ManagementObject osObject in searcher.Get())
                {
                    object ver = osObject.Properties["Version"].Value;
                    if (ver != null)
                    {
                        string winOsVersion = ver.ToString();
                        objUtil.Write_Trace("AdvMonitor.GetOsVersion: os version is " + winOsVersion);

                        // Everything after the last dot is dropped, so "10.0.19045" becomes
                        // "10.0", which parses as 10.0 in the invariant culture.
                        string temp = winOsVersion.Substring(0, winOsVersion.LastIndexOf('.'));
                        try
                        {
                            oSVersion = Convert.ToDouble(temp, CultureInfo.InvariantCulture);
                        }
                        catch (Exception ex)
                        {
                            objUtil.Write_Trace("error in converting the os version to double\n " + ex.ToString());
                            int ind = winOsVersion.IndexOf('.', winOsVersion.IndexOf('.') + 1);
                            temp = winOsVersion.Substring(0, ind);
                            oSVersion = Convert.ToDouble(temp, CultureInfo.InvariantCulture);
                        }
                    }
                    // These casts assume WMI returns each property with that type. A null or
                    // differently typed value throws, and the outer catch returns the version
                    // already parsed without adding this element.
                    string OSBuildNumber = (string)osObject.Properties["BuildNumber"].Value;
                    string OSBootDevice = (string)osObject.Properties["BootDevice"].Value;
                    string OSCaption = (string)osObject.Properties["Caption"].Value;
                    string OSName = (string)osObject.Properties["Name"].Value;
                    string OSArchitecture = (string)osObject.Properties["OSArchitecture"].Value;
                    uint OSLanguage = (uint)osObject.Properties["OSLanguage"].Value;
                    uint OSProductSuite = (uint)osObject.Properties["OSProductSuite"].Value;
                    ushort OSType = (ushort)osObject.Properties["OSType"].Value;
                    bool OSPortableOperatingSystem = (bool)osObject.Properties["PortableOperatingSystem"].Value;
                    bool OSPrimary = (bool)osObject.Properties["Primary"].Value;
                    uint OSProductType = (uint)osObject.Properties["ProductType"].Value;
                    string OSStatus = (string)osObject.Properties["Status"].Value;

                    XmlElement OSInfoXml = report.CreateElement("OsInfo");
                    OSInfoXml.SetAttribute("Caption", OSCaption);
                    OSInfoXml.SetAttribute("Version", ver.ToString());

                    OSInfoXml.SetAttribute("BuildNumber", OSBuildNumber);
                    OSInfoXml.SetAttribute("OSArchitecture", OSArchitecture);
                    OSInfoXml.SetAttribute("OSLanguage", OSLanguage.ToString());

                    OSInfoXml.SetAttribute("OSType", OSType.ToString());
                    OSInfoXml.SetAttribute("OSProductSuite", OSProductSuite.ToString());
                    OSInfoXml.SetAttribute("ProductType", OSProductType.ToString());
                    OSInfoXml.SetAttribute("Primary", OSPrimary.ToString());
                    OSInfoXml.SetAttribute("PortableOperatingSystem", OSPortableOperatingSystem.ToString());
                    OSInfoXml.SetAttribute("Status", OSStatus);
                    OSInfoXml.SetAttribute("BootDevice", OSBootDevice);
                    // Elements are added to the caller's list, so the caller decides where they go
                    // in the report.
                    diskXmlelement.Add(OSInfoXml);
                }

                objUtil.Write_Trace("  GetOsVersion successfully completed");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in GetOsVersion" + ex.ToString());
            }

            // Returns the version parsed from the last OS object seen. With one OS instance that
            // is the running system.
            return oSVersion;
        }

        //isbootFromdisk ()
        public string isbootFromdisk(string diskIndex)
        {
            // Returns "true" if the numbered disk boots, "false" if it does not, and an empty
            // string for a non-numeric index or a WMI error. Callers must treat the empty string
            // as unknown.
            string bootDiskFlag = string.Empty;

            try
            {
                objUtil.Write_Trace("entered isbootFromdisk ");

                int diskIndexValue;
                // Parsing to int first means only a number is put into the query text below.
                if (!int.TryParse(diskIndex, out diskIndexValue))
                {
                    objUtil.Write_Trace("error in isbootFromdisk: invalid disk index " + diskIndex);
                    return bootDiskFlag;
                }

                // MSFT_Disk lives in the Storage namespace, not the default one, and the filter
                // returns rows only for the requested disk when it is the boot disk.
                ManagementObjectSearcher searcher =
                 new ManagementObjectSearcher(@"Root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_Disk WHERE BootFromDisk = TRUE and Number = " + diskIndexValue);

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string isBootDisk = Convert.ToString(queryObj["BootFromDisk"]);
                    string diskNumber = Convert.ToString(queryObj["Number"]);

                    bootDiskFlag = "true";
                }
                // Count runs the query a second time, and zero rows mark the disk as not the boot
                // disk.
                if (searcher.Get().Count == 0)
                {
                    bootDiskFlag = "false";
                }
                objUtil.Write_Trace("isbootFromdisk completed successfully");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("error in isbootFromdisk" + ex.ToString());
            }

            return bootDiskFlag;
        }

        /// <summary>
        /// Returns true as soon as the disk with the given WMI index has a partition that holds at
        /// least one logical drive. It returns false if no disk matches, no logical drive is found,
        /// or WMI throws.
        /// </summary>
        public bool physicaldiskinclude(string tempdiskindex)
        {
            bool isphysicaldiskpresent = false;
            try
            {
                ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher("select * from Win32_DiskDrive");
                foreach (ManagementObject diskObject in searcher.Get())
                {
                    // The index is compared as text, so the caller must pass the plain decimal
                    // index, for example "0".
                    uint ind = (uint)diskObject.Properties["Index"].Value;
                    if (tempdiskindex == ind.ToString())
                    {
                        // The WMI associator query walks from the disk to its partitions by the
                        // disk's relative path.
                        ManagementObjectSearcher searcher1 =
                        new ManagementObjectSearcher(String.Format(
                        "associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition", diskObject.Path.RelativePath));

                        foreach (ManagementObject partition in searcher1.Get())
                        {
                            // Each partition is then mapped to its logical drives, and one drive
                            // is enough for a true result.
                            ManagementObjectSearcher searcher2 =
                            new ManagementObjectSearcher(String.Format
                            ("associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition",
                            partition.Path.RelativePath));
                            if (searcher2.Get().Count > 0)
                            {
                                foreach (ManagementObject drive in searcher2.Get())
                                {
                                    isphysicaldiskpresent = true;
                                    return isphysicaldiskpresent;
                                }
                            }



                        }
                    }
                }
            }
            catch (Exception e)
            {

                objUtil.Write_Trace("error in  physicaldiskinclude " + e.ToString());
            }

            // Reached only when no matching disk had a partition with a logical drive, or after a
            // caught WMI error.
            return isphysicaldiskpresent;
        }
    }
}
