/*
 * Runs two kinds of backup and reports their outcome through logs and status files. StartSQLBackup
 * unpacks a packed argument string and, for a UNC destination, connects the share through stored
 * drive-mapping credentials. It can replace the chosen databases with the server's full list, then
 * backs up each database in turn. After each database it checks the termination file, and it
 * writes a final status file. DoVMwareBackup calls the VM backup library once, then decides
 * success from the destination folder's contents and its backup.ini. Both methods use the class's
 * shared objUtil helper, and both resolve the termination file against the strLocalPath root.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Security;
using SQLWrapperdll;
using System.Diagnostics;
using System.Management;
using System.Linq;
using System.Net;
using IDComponent.Utility;
using IDComponent.Logger;
using System.Data;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        #region Start SQL backup

        /// <summary>
        /// StartSQLBackup() - This function call the single DBBackup to take DataBASE Backup for each database.
        /// </summary>
        public bool StartSQLBackup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            // Declared outside the try so the finally block can read them. CheckNetUseCommand
            // fills sAdmLogfile through ref. That value then replaces sFullPath inside the backup
            // path and is later handed to CheckNetUse_Delete.
            string sBackupPath = string.Empty;
            string sAdmLogfile = string.Empty;
            try
            {
                string sServer = string.Empty;
                string sUser = string.Empty;
                string sPassword = string.Empty;
                string sBackupType = string.Empty;
                string sAppUserName = string.Empty;
                string sBackupsetName = string.Empty;
                string sSelectAll = string.Empty;
                string sFullPath = string.Empty;
                string sInstanceName = string.Empty;
                bool result = false;
                bool isTerminate = false;
                SQLDetails objSQL = new SQLDetails();
                // sCmdArgs holds two sections joined by "||": the settings fields, then the
                // database names. Each section is split on backspace characters. Example:
                // "srv\bsa\bpw\b\\\\nas\\sql\bFull\b\\\\nas\bfalse\bSet1\buser1||db1\bdb2" gives
                // nine fields and the databases db1 and db2. A missing section or too few fields
                // throws, and the outer catch turns that into a false return.
                string[] sArrCmdArgs = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

                //Commandline caaptured from Settings window
                string[] cmdArguments = sArrCmdArgs[0].Split(new char[] { '\b' });
                // RemoveEmptyEntries drops blank names, such as the one a trailing backspace would
                // produce. An entirely empty database section leaves sArrCmdArgs with one element,
                // so indexing [1] throws.
                List<string> databases = sArrCmdArgs[1].Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // The fields sit at fixed positions 0 to 8; any change to their order must match
                // whatever builds the string.
                sServer = cmdArguments[0].ToString();
                sUser = cmdArguments[1].ToString();
                sPassword = cmdArguments[2].ToString();
                sBackupPath = cmdArguments[3].ToString(); //This is Localpath in XML File
                sBackupType = cmdArguments[4].ToString();
                sFullPath = cmdArguments[5].ToString();  //This is Netpath in XML File
                sSelectAll = cmdArguments[6].ToString();
                sBackupsetName = cmdArguments[7].ToString();
                sAppUserName = cmdArguments[8].ToString();
                // The server name becomes a folder name by turning each separator into a space, so
                // "HOST\SQLEXPRESS" becomes "HOST SQLEXPRESS". It is used only in the Sqldb.ini
                // status paths below.
                sInstanceName = sServer.Replace(@"\", " ");
                sInstanceName = sInstanceName.Replace("/", " ");
                if (objSQL == null)
                {
                    objUtil.Write_Trace("SQL backup - Error in AdvMonitor.GetCommandInfoandLunch: Cannot initialize object.");
                    return false;
                }

                string strSQLLogFilePath = string.Empty;
                // Without a session file a new time-stamped log is created; otherwise all database
                // messages go into the caller's session log.
                if (string.IsNullOrEmpty(sSessionFile)) // If progress file is not passed then same session file will create sql logs.
                {
                    Util.CreateTimeStampFile(ref strSQLLogFilePath);
                }
                else
                {
                    strSQLLogFilePath = sSessionFile;
                }

                objUtil.Write_Log(strSQLLogFilePath, "[HEADER:]", LogFormat.AppVersion);
                // Only a UNC destination goes through mapping, connection, creation and write
                // checks. A local path skips straight to the short-path conversion.
                if (sBackupPath.StartsWith("\\\\"))
                {
                    bool IsDirPresent = false; // This will check mapped drive first, then workgroup.
                    bool IsError = false;
                    // The network root without its trailing backslash is the key used to look up
                    // stored mapping credentials.
                    string sIPAddress = sFullPath.TrimEnd('\\');

                    MapDriveUNCInfo oMapInfo;
                    // A first lookup by the given form of the server. If no UNC path is found, the
                    // lookup is retried with the form returned by ToggleIPAddressHostName.
                    oMapInfo = objUtil.ReadMapInformation(string.Empty, sIPAddress);
                    if (string.IsNullOrEmpty(oMapInfo.UNCPath))
                    {
                        string alternateFullpath = objUtil.ToggleIPAddressHostName(sIPAddress);
                        oMapInfo = objUtil.ReadMapInformation(string.Empty, alternateFullpath);
                    }
                    if (oMapInfo != null && !string.IsNullOrEmpty(oMapInfo.DriveLetter))
                    {
                        IsDirPresent = true;
                        string sArgument = string.Empty;
                        List<string> outputList = new List<string>();

                        // Connects the share with the stored user and password. On failure it logs
                        // the highest-priority error from the command output, writes "3" to
                        // map_perm.txt and stops before any database is backed up.
                        if (!objUtil.CheckNetUseCommand(sIPAddress, oMapInfo.UserName, oMapInfo.Password, ref outputList, ref sAdmLogfile, sArgument))
                        {
                            var errMsg = objUtil.GetErrorByPriority(outputList);
                            string strMsgText = "Unable to continue SQL backup. Reason: Unable to connect to network drive : " + sAdmLogfile + " Error: " + errMsg;
                            objUtil.Write_Trace(strMsgText + " Because of Net Use error.");
                            objUtil.Write_Log(strSQLLogFilePath, strMsgText, LogFormat.Error);
                            File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");
                            return false;
                        }

                        // Rewrites the network root into the connected name and forces exactly one
                        // trailing backslash. Example: if sAdmLogfile came back as "Z:", then
                        // "\\\\nas\\sql" with root "\\\\nas" becomes "Z:\\sql\\". Replace is
                        // case-sensitive, so a root that differs only in letter case is left
                        // unchanged.
                        sBackupPath = sBackupPath.Replace(sFullPath, sAdmLogfile);
                        sBackupPath = sBackupPath.TrimEnd('\\') + "\\";
                    }

                    // Falls back to the second mapping source. An entry matches when its remote
                    // path equals the network root, ignoring case and a trailing backslash, either
                    // directly or in its toggled IP/host form.
                    if (!IsDirPresent)
                    {
                        objUtil.Write_Trace("[DoSQLImageBackup] : Did not find map data in First file. Trying in second file.");
                        List<MapDetails> oMapDetails;
                        oMapDetails = objUtil.GetMapDriveDetails();

                        string strRemainUNCPath = sFullPath.TrimEnd('\\');
                        foreach (MapDetails oMapDetail in oMapDetails)
                        {
                            string strNetPath = oMapDetail.RemotePath;
                            strNetPath = strNetPath.TrimEnd('\\');
                            string comparePath = strRemainUNCPath;
                            if (comparePath.ToLowerInvariant() != strNetPath.ToLowerInvariant())
                            {
                                comparePath = objUtil.ToggleIPAddressHostName(strRemainUNCPath);
                            }
                            if (comparePath.ToLowerInvariant() == strNetPath.ToLowerInvariant())
                            {
                                // IsError records that a matching entry was found, which
                                // suppresses the "no map data" failure below. The name does not
                                // mean a failure happened.
                                IsError = true;
                                string sArgument = string.Empty;
                                List<string> outputList = new List<string>();
                                if (!objUtil.CheckNetUseCommand(strRemainUNCPath, oMapDetail.UserName, oMapDetail.Password, ref outputList, ref sAdmLogfile, sArgument))
                                {
                                    var errMsg = objUtil.GetErrorByPriority(outputList);
                                    string strMsgText1 = "Unable to continue SQL backup. Reason: Unable to connect to network drive : " + sAdmLogfile + " Error: " + errMsg;
                                    objUtil.Write_Trace(strMsgText1 + " Because of Net Use error.");
                                    objUtil.Write_Log(strSQLLogFilePath, strMsgText1, LogFormat.Error);
                                    File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "3");
                                    return false;
                                }
                                sBackupPath = sBackupPath.Replace(sFullPath, sAdmLogfile);
                                sBackupPath = sBackupPath.TrimEnd('\\') + "\\";
                            }
                        }
                    }

                    // Neither mapping source knew the share: map_perm.txt gets "2" and the backup
                    // is abandoned.
                    if (!IsDirPresent && !IsError)
                    {
                        string strMsgText = "Unable to continue SQL backup. Reason: Unable to connect to network drive : " + sFullPath;
                        objUtil.Write_Trace(strMsgText + " Because Mapped drive details file not found.");
                        objUtil.Write_Log(strSQLLogFilePath, strMsgText, LogFormat.Error);
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "2");
                        return false;
                    }
                    // Creation errors are logged to both the session log and the trace, and end
                    // the run with false.
                    if (!Directory.Exists(sBackupPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(sBackupPath);
                        }
                        catch (Exception ex)
                        {
                            objUtil.Write_Log(strSQLLogFilePath, "SQL Backup: Error while creating the directory: " + sBackupPath + "\\ Reason: " + ex.Message.ToString(), LogFormat.Error);
                            objUtil.Write_Trace("AdvMonitor.StartSQLBackup - Error in CreateDirectory:  " + sBackupPath + " Reason: " + ex.ToString());
                            return false;
                        }
                    }

                    //if fails to create the directory
                    if (!Directory.Exists(sBackupPath))
                    {
                        objUtil.Write_Log(strSQLLogFilePath, "SQL Backup: Unable to create the directory: " + sBackupPath, LogFormat.Error);
                        objUtil.Write_Trace("AdvMonitor.StartSQLBackup: SQL Backup: Unable to create the directory: " + sBackupPath);
                        return false;
                    }
                    // A folder that exists but cannot be written writes "1" to map_perm.txt, so
                    // callers can tell it apart from the "2" and "3" connection cases.
                    if (!objUtil.ChkforWriteAccess_Folder(sBackupPath))
                    {
                        objUtil.Write_Log(strSQLLogFilePath, "SQL Backup: Unable to continue backup. Reason: Permission denied to the path: " + sBackupPath, LogFormat.Error);
                        objUtil.Write_Trace("AdvMonitor.StartSQLBackup: SQL Backup: Unable to continue backup. Reason: Permission denied to the path: " + sBackupPath);
                        File.WriteAllText(objUtil.APPDATA_PATH + IBCOMMON + "\\map_perm.txt", "1");
                        return false;
                    }
                }

                //convert to short path
                sBackupPath = Util.GetShortPath(sBackupPath).TrimEnd('\\');
                //Commandline done 

                if (sSelectAll.Trim().ToLower().Equals(Constants.SELECTALLTRUE))
                {
                    try
                    {
                        List<string> allDatabases = new List<string>();
                        objUtil.Write_Trace("AdvMonitor.StartSQLBackup: Select all check box is checked. Getting database list and do the backup of all databases.");
                        allDatabases = GetSQLDatabaseList(sServer, sUser, sPassword);
                        if (allDatabases.Count > 0)
                        {
                            // Drops tempdb by an exact, case-sensitive match. The filtered list
                            // then replaces the parsed one and is saved into the backup set.
                            databases = allDatabases.Where(item => !string.Equals(item, "tempdb")).ToList();
                            SaveSQLServerBackupSet(sBackupsetName, sAppUserName, databases);
                        }
                        else
                        {
                            objUtil.Write_Trace("SQLBackup: Select all checked and cannot get database list.");
                        }
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_Trace("Error in AdvMonitor.StartSQLBackup - Check for select all: " + ex.Message.ToString());
                    }
                }

                // Per database, Sqldb.ini in <backupPath>\<instance>\<database>\ has its
                // BackupStatus cleared before the wrapper call and set to Success or Failure after
                // it. Example: "D:\BKP\HOST SQLEXPRESS\db1\Sqldb.ini".
                foreach (string sDatabase in databases)
                {
                    objUtil.Write_Log(strSQLLogFilePath, "Started backup of database '" + sDatabase + "' to '" + Util.GetLongPath(sBackupPath) + "' ", EventBasedLogFormat.Percent_Completion);
                    objUtil.Write_Trace("StartSQLBackup - Parameters: servername: " + sServer + " username: " + sUser + " password: **** database: " + sDatabase + " backuppath: " + Util.GetLongPath(sBackupPath) + " backuptype: " + sBackupType);
                    objUtil.WriteUserProfile(sBackupPath + "\\" + sInstanceName + "\\" + sDatabase + "\\", "Sqldb.ini", "Backup", "BackupStatus", string.Empty);
                    objUtil.Write_Trace("Before calling objSQL.SQLDBbackup() function from SQLWrapperdll for the database: " + sDatabase);
                    // The wrapper reports the outcome only through the ref result flag, which
                    // drives the status and log lines that follow.
                    objSQL.SQLDBbackup(sServer, sUser, sPassword, sDatabase, sBackupPath, sBackupType, ref result);
                    objUtil.Write_Trace("After calling objSQL.SQLDBbackup() function from SQLWrapperdll for the database: " + sDatabase);
                    Thread.Sleep(100);
                    objUtil.WriteUserProfile(sBackupPath + "\\" + sInstanceName + "\\" + sDatabase + "\\", "Sqldb.ini", "Backup", "BackupStatus", result ? "Success" : "Failure");
                    if (result)
                    {
                        objUtil.Write_Trace("Completed SQL backup of database: " + sDatabase + " BackupPath: " + Util.GetLongPath(sBackupPath));
                        objUtil.Write_Log(strSQLLogFilePath, "Completed SQL backup of database: " + sDatabase + " BackupPath: " + Util.GetLongPath(sBackupPath), LogFormat.Info);
                    }
                    else
                    {
                        objUtil.Write_Trace("SQL Backup failed for - database: " + sDatabase + " BackupPath: " + Util.GetLongPath(sBackupPath));
                        objUtil.Write_Log(strSQLLogFilePath, "SQL Backup failed for - database: " + sDatabase + " BackupPath: " + Util.GetLongPath(sBackupPath), LogFormat.Error);
                    }
                    // The termination file is read after each database, never before the first. A
                    // trimmed "3" ends the loop, and the remaining databases are not started.
                    string strReadterminate = string.Empty;
                    objUtil.ReadUTF8file(strLocalPath, termfile, ref strReadterminate);
                    if (strReadterminate.Trim() == "3")
                    {
                        isTerminate = true;
                        break;
                    }
                }

                Thread.Sleep(100);

                //write to file and return.
                if (isTerminate)
                {
                    // Writes the run status into the IBCOMMON folder under strLocalPath as
                    // Unicode: "3" when stopped by the termination file, "1" when the loop ran to
                    // its end.
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3",Encoding.Unicode);
                }
                else
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                }

                // Returns true only when the run was stopped by the termination file. A run that
                // finished, even with failed databases, returns false, as do all error paths.
                return isTerminate;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartSQLBackup: " + ex.Message.ToString());
                return false;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns above. It
                // releases the connection only if sBackupPath still begins with "\\\\" at that
                // point.
                if (sBackupPath.StartsWith("\\\\"))
                {
                    string sArgs = string.Empty;
                    objUtil.CheckNetUse_Delete(sAdmLogfile, ref sArgs, string.Empty);
                }
            }
        }

        /// <summary>
        /// Rebuilds the SQL backup set file after select-all widens the database list. It reads the
        /// stored settings and re-registers the set through WriteBackupSetXML. It then writes the
        /// settings as key=value lines followed by one database per line to
        /// &lt;strLocalPath&gt;\IBCOMMON\&lt;user&gt;\&lt;set file&gt;_bkpdata.txt. Errors are only
        /// traced.
        /// </summary>
        private void SaveSQLServerBackupSet(string backupSetName, string appUserName, List<string> databases)
        {
            try
            {
                Hashtable hshBackupsetDetails = objUtil.GetSQLBackupsetContent(appUserName, backupSetName);
                // The content file is written only when WriteBackupSetXML reports success.
                if (objUtil.WriteBackupSetXML(backupSetName, appUserName, BackupSetType.SQL))
                {
                    string strSQLBackupSetContent = string.Format("Server={0}", hshBackupsetDetails["Server"]);
                    // Username and Password use ToString, so a missing key throws and is caught
                    // below. Server, LocalPath, BackupType and SelectAll are written with an empty
                    // value when missing.
                    strSQLBackupSetContent = string.Format("{0}\r\n{1}", strSQLBackupSetContent, "Username=" + hshBackupsetDetails["Username"].ToString());
                    // The stored password is passed through Util.EncryptPwd before it goes into
                    // the content written to the file.
                    strSQLBackupSetContent = string.Format("{0}\r\n{1}", strSQLBackupSetContent, "Password=" + Util.EncryptPwd(hshBackupsetDetails["Password"].ToString()));
                    strSQLBackupSetContent = string.Format("{0}\r\n{1}", strSQLBackupSetContent, "LocalPath=" + hshBackupsetDetails["LocalPath"]);
                    strSQLBackupSetContent = string.Format("{0}\r\n{1}", strSQLBackupSetContent, "BackupType=" + hshBackupsetDetails["BackupType"]);
                    strSQLBackupSetContent = string.Format("{0}\r\n{1}", strSQLBackupSetContent, "SelectAll=" + hshBackupsetDetails["SelectAll"]);
                    // The databases follow the SelectAll line, one per line. For example, two
                    // databases give the lines "SelectAll=true", "master", "db1".
                    strSQLBackupSetContent = string.Format("{0}\r\n{1}", strSQLBackupSetContent, string.Join(Environment.NewLine, databases.ToArray()));
                    string backupSetFilename = objUtil.GetBackupsetFilename(backupSetName, appUserName, false);
                    //Save to backupset file
                    if (!objUtil.WriteFile(string.Format("{0}\\{1}\\{2}\\", strLocalPath, "IBCOMMON", appUserName), backupSetFilename + "_bkpdata.txt", strSQLBackupSetContent,Encoding.Unicode))
                    {
                        objUtil.Write_Trace("[SaveSQLServerBackupSet]: Error while writing SQL backup set");
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }
        }

        #endregion

        #region DoVMWAREBackup

        /// <summary>
        /// DoVMWAREBackup() - This function call the single VMware backup 
        /// </summary>
        public void DoVMwareBackup(string sIPAddress, string sUsername, string sPassword, string sPort, string vmname, string vmxpath, string vmdkpath, string sDestPath, string sDataCentre, string sVMIP, string sLoginType, string sSessionlog, string termfile)
        {
            // outError is filled by the VM library. Its text is the only detail available when the
            // final status check fails.
            string outError = string.Empty;
            string destVMpath = string.Empty;
            // Set to true only when a lingering .lck directory causes the destination folder to be
            // deleted. A true value blocks the success verdict below.
            bool vmwarebackupSuccess = false; //This is to represent delta/snapshot deletion
            // Set to true when any entry under the destination ends in ".vmdk". Without such an
            // entry the backup is never counted as successful.
            bool blckdircreation = false; //This value shoud be false
            List<string> lstDetails = new List<string>();

            try
            {
                objUtil.Write_Trace("Entered AdvMonitor.DoVMwareBackup()");
                //Check for TLS 1.2
                objUtil.Write_Trace("AdvMonitor.DoVMwareBackup() SecurityProtocol: " + ServicePointManager.SecurityProtocol);

                // ServicePointManager is process-wide, so when TLS 1.2 is missing this replaces
                // the protocol set for every later connection in the process with TLS 1.0, 1.1 and
                // 1.2.
                if (!ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
                {
                    objUtil.Write_Trace("AdvMonitor.DoVMwareBackup(): Security Protocol does not have TLS2 protocol enabled. Adding Tls2");
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    objUtil.Write_Trace("AdvMonitor.DoVMwareBackup() SecurityProtocol updated: " + ServicePointManager.SecurityProtocol);
                }

                VmwareBackup.Vmware objVMware = new VmwareBackup.Vmware();
                if (objVMware == null)
                {
                    objUtil.Write_Trace("Error in AdvanceBackupInterface.DoVMwareBackup: Cannot initialize object.");
                    return;
                }
                objUtil.Write_Trace("VMWare Backup: Before calling objVMware.Vm_backup");
                // The login type is compared trimmed and lower-cased. Only "vcenter" passes the
                // datacentre and VM IP, which also decide the destination folder layout below.
                if (sLoginType.Trim().ToLowerInvariant() == "vcenter")
                {
                    objVMware.Vm_backup(sIPAddress, sUsername, sPassword, sPort, vmname, vmxpath, vmdkpath, sDestPath, string.Empty, out outError, sDataCentre, sVMIP);
                }
                else
                {
                    objVMware.Vm_backup(sIPAddress, sUsername, sPassword, sPort, vmname, vmxpath, vmdkpath, sDestPath, string.Empty, out outError);
                }
                objUtil.Write_Trace("VMWare Backup: After calling objVMware.Vm_backup");

                // Waits five seconds after the library returns before the destination folder is
                // inspected.
                System.Threading.Thread.Sleep(5000);

                //For Plannified vm, we are having lck directory and overriding the snapshots 
                if (sLoginType.Trim().ToLowerInvariant() == "vcenter")
                {
                    destVMpath = sDestPath + sDataCentre + @"\" + sVMIP + @" " + vmname + @"\";
                }
                else
                {
                    destVMpath = sDestPath + sIPAddress + @" " + vmname + @"\";
                }
                if (Directory.Exists(destVMpath))
                {
                    // Only the first matching entry is needed; the scan stops at the first name
                    // ending in ".vmdk", ignoring case.
                    objUtil.GetListofFolders(destVMpath, true, ref lstDetails);
                    foreach (string sfolderPath in lstDetails)
                    {
                        if (sfolderPath.ToLowerInvariant().EndsWith(".vmdk"))
                        {
                            blckdircreation = true;
                            break;
                        }
                    }
                }
                if (Directory.Exists(destVMpath))
                {
                    // For each direct subfolder ending in ".lck", the code waits five seconds and
                    // rechecks, then waits five more and rechecks. Only a folder still present
                    // after about ten seconds counts.
                    foreach (string directory in Directory.GetDirectories(destVMpath))
                    {
                        if (directory.ToLowerInvariant().TrimEnd(Path.DirectorySeparatorChar).EndsWith(".lck"))
                        {
                            System.Threading.Thread.Sleep(5000);
                            if (Directory.Exists(directory))
                            {
                                System.Threading.Thread.Sleep(5000);
                                if (Directory.Exists(directory))
                                {
                                    //Bug 13212 : incremental: VMware VM with lck directory
                                    objUtil.Write_Trace("VMware Backup: Backup completed incorrectly, because .lck directory exists for vmname: " + vmname + " sDestPath: " + sDestPath +
                                        ". Hence deleted folder: " + destVMpath);
                                    string strReadterminate = string.Empty;
                                    objUtil.ReadUTF8file(strLocalPath, termfile, ref strReadterminate);
                                    // A "3" in the termination file only adds a cancellation line
                                    // to the session log. The destination folder is deleted in
                                    // either case.
                                    if (strReadterminate.Trim() == "3")
                                    {
                                        objUtil.Write_Log(sSessionlog, "VMware Backup: Backup cancelled for vmname: " + vmname + " sDestPath: " + sDestPath, EventBasedLogFormat.Percent_Completion);
                                    }
                                    // Deletes the whole VM destination folder and stops scanning,
                                    // so only one lingering lock folder is acted on.
                                    Util.DeleteBackupsetfolder(destVMpath);
                                    vmwarebackupSuccess = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                string sReadBackupStatus = string.Empty;
                //"backup.ini" check for status = Failure
                bool isBackupSuccess = false;
                // Success needs three things: the BackupStatus key in the vmname section of
                // backup.ini reads "success" in any case, a .vmdk was found, and no lock-triggered
                // deletion took place.
                objUtil.ReadUserProfile(destVMpath, "backup.ini", vmname, "BackupStatus", ref sReadBackupStatus);
                if (sReadBackupStatus.ToLowerInvariant() == "success")
                {
                    if (blckdircreation && !vmwarebackupSuccess)
                    {
                        isBackupSuccess = true;
                    }
                }
                if (!isBackupSuccess)
                {
                    // An empty error gets a generic message that is written only to the trace;
                    // this branch adds nothing to the session log.
                    if (string.IsNullOrEmpty(outError.Trim()))
                    {
                        outError = "Unable to perform Backup for vmware, Please check the configuration and network connectivity";
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("snapshot failure"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                     "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("incremental changes for 6.5/6.7 failure"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("incremental changes for 6.0,5.5  failure"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("full backup failure"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("vmware machine not found"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("unable to connect to the remote server"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("unable to perform incremental backup for vmware"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("unable to perform full backup for vmware"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("snapshot creation failed, please check the license of vmware for creation of snapshot"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("snapshot creation failed, please check configuration settings of vmware"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: " + outError, LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else if (outError.ToLowerInvariant().Contains("other snapshots found"))
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: Snapshotd found for the backup, Please delete the snapshot (select VM > Snapshot > Snapshot Manager > delete all) to perform the CBT enabled backup", LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                    else
                    {
                        objUtil.Write_Log(sSessionlog, "VMware Backup failed for - VM Name: " + vmname + " Destination Path: " + sDestPath +
                                                        "\nReason: Unable to perform Backup for vmware, Please check the configuration and network connectivity", LogFormat.Error);
                        objUtil.Write_Trace("VMware Backup failed for - vmname: " + vmname + " sDestPath: " + sDestPath +
                            "vmdk file not found. \nReason: " + outError);
                    }
                }
                else
                {
                    // Success is written to the session log with the percent-completion format,
                    // the same format the SQL path uses for its start lines.
                    objUtil.Write_Trace("Completed VMware backup of vmname: " + vmname + " sDestPath: " + sDestPath);
                    objUtil.Write_Log(sSessionlog, "Completed VMware backup of VM Name: " + vmname + " Destination Path: " + sDestPath, EventBasedLogFormat.Percent_Completion);
                }
                objUtil.Write_Trace("Exited AdvMonitor.DoVMwareBackup()");
            }
            catch (Exception ex)
            {
                // The method returns nothing, so callers learn the outcome only from the logs and
                // from backup.ini. Exceptions, including errors while deleting folders, are traced
                // here and not rethrown.
                objUtil.Write_Trace("Error in AdvMonitor.DoVMwareBackup(). Reason: " + ex.ToString());
            }
        }

        #endregion

    }
}
