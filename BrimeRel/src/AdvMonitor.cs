using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.AccessControl;
using System.IO;
using System.Management;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Data.SqlClient;

using System.Security.Cryptography;
using System.Runtime.InteropServices.ComTypes;
using System.Web.Script.Serialization;

namespace BrimeRel
{
    internal partial class AdvMonitor
    {
        #region Constructor

        public AdvMonitor(string localPath, string sAppPath)
        {
            // Every path used by the backup methods is built from strLocalPath plus IBCOMMON, so
            // both must be set here before any backup method is called.
            strLocalPath = localPath;
            APPPATH = sAppPath;
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            OPEN_FILE_STATUS_LAUNCH_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("OpenFileLaunchStatus");
            ADMIN_ADV_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("admadv");
            ADMSTATUS = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("admstatus");
            ADMIN_ADV_FILE_DISKIMG = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ADMIN_ADV_FILE_DISKIMG");
            ADMSTATUS_DISKIMG = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ADMSTATUS_DISKIMG");

            IBID_DISKIMAGEBACKUPEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBID_DISKIMAGEEXE");
            IBIDDISKIMAGEDATA = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA");
            IBWININI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");

            objUtil = new IDComponent.Utility.Util(strLocalPath, APPPATH);
        }

        public bool StartExchangeBackup(string exchBackupFile, string tempLocation, string termfile, string strAdmStatus)
        {
            try
            {
                string strAdmVal = string.Empty;
                bool bStatus = false;
                objUtil.Write_Trace("StartExchangeBackup - Parameters: exchBackupFile: " + exchBackupFile + " tempLocation: " + tempLocation);

                ExchDBBkp.Exch_db objdb = new ExchDBBkp.Exch_db();
                if (objdb == null)
                {
                    objUtil.Write_Trace("Error in AdvanceBackupInterface.StartExchangeBackup: Cannot initialize object.");
                    return (false);
                }

                objUtil.Write_Trace("Before calling objdb.ExchangeDatabaseBackup");
                objdb.ExchangeDatabaseBackup(exchBackupFile, tempLocation);
                objUtil.Write_Trace("After calling objdb.ExchangeDatabaseBackup");

                //Stop backup if backup is cancelled
                objUtil.ReadUTF8file(strLocalPath, termfile, ref strAdmVal, -1);
                // The cancel flag is read only after the Exchange backup call returns, so setting
                // it cannot stop a backup that is running. It only changes the status written.
                if (strAdmVal.Trim() == "3")
                {
                    bStatus = true;
                }
                Thread.Sleep(500);
                if (bStatus)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                }
                else
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                }

                // True means the job was cancelled; it does not report success. Exceptions return
                // false without writing the status file.
                return (bStatus);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartExchangeBackup: " + ex.Message.ToString());
                return false;
            }
        }
#if OLDER_VERSIONS // older versions of StartOffice365Backup (AdvMonitor.Office365) and StartDiskImageBackup (AdvMonitor.StartDiskImageBackup): those are built
        public bool StartOffice365Backup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            try
            {
                string strErrMsg = string.Empty;
                string strAdmVal = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
                string strBackupPath = string.Empty;
                string strDomain = string.Empty;
                string strMailUser = string.Empty;
                string strExportFile = string.Empty;
                string strMailBoxList = string.Empty;
                bool bTerminate = false;
                string strTenantId = string.Empty;
                string strCountVal = string.Empty;
                bool bBackupAgain = false;
                office365lib.office365bkp objEWSMail = new office365lib.office365bkp();
                // The "||" separator splits credentials from the mailbox list; the code expects at
                // least two segments, and with fewer the index throws and the outer catch returns
                // false without writing the status file.
                string[] cmdDetails = sCmdArgs.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                // Fields inside each segment are separated by the backspace character (char 8).
                // Index 0 of the credential segment is never read; indexes 1 to 4 are user name,
                // tenant marker, backup path and the select-all flag.
                string[] credential = cmdDetails[0].Split(new char[] { (char)8 }, StringSplitOptions.None);
                // Empty entries are removed here, so a blank mailbox segment gives an empty list
                // and the loop below backs up nothing unless select-all fills it.
                List<string> mailBoxList = cmdDetails[1].Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries).ToList();

                strUserName = credential[1].ToString();
                strPassword = credential[2].ToString();
                strBackupPath = credential[3].ToString();
                strMailBoxList = credential[4].ToString();

                if (objEWSMail == null)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup: Cannot initialize object.");
                    return false;
                }

                #region Create Session File
                string sessionFilePath = string.Empty;
                if (string.IsNullOrEmpty(sSessionFile))
                    IDComponent.Utility.Util.CreateTimeStampFile(ref sessionFilePath);
                else
                    sessionFilePath = sSessionFile;

                strSessionFile = sessionFilePath;
                objUtil.Write_Log(sessionFilePath, "[HEADER:]", (int)IDComponent.Utility.Constants.LogLevel.End);
                #endregion Create Session File

                // The password field must hold "tenant=" followed by the tenant id. Any other
                // value stops the job before any mailbox is touched, and in that case the status
                // file is not written.
                if (strPassword.StartsWith("tenant="))
                {
                    strPassword = strPassword.Replace("tenant=", string.Empty);
                }
                else
                {
                    objUtil.Write_Log(sessionFilePath, "Unable to continue Microsoft 365 Backup. Login to Microsoft 365 from ElmeRa application and schedule again.", (int)IDComponent.Utility.Constants.LogLevel.Error);
                    return false;
                }
                // The tenant id is kept apart because strPassword is reused for the access token
                // in the select-all branch and is reset to the tenant id before every mailbox
                // backup.
                strTenantId = strPassword; // TenantID


                // A failure to check for the identity client library is only traced and the job
                // goes on. Only a definite "not present" answer stops it.
                try
                {
                    if (!this.objUtil.CheckIdentityClientDLLExist())
                    {
                        objUtil.Write_Trace("AdvMonitor.StartOffice365Backup: Error in CheckIdentityClientDLLExist()");
                        return false;
                    }
                }
                catch (Exception ex1)
                {
                    objUtil.Write_Trace("Error in AdvMonitor.StartOffice365Backup Check for IdentityClient: " + ex1.ToString());
                }

                // Select-all replaces the mailbox list from the command line with the list
                // reported by the service. If that lookup returns nothing, the mailboxes given on
                // the command line are still backed up.
                if (strMailBoxList.Trim().ToLower().Equals(IDComponent.Utility.Constants.SELECTALLTRUE))
                {
                    objUtil.Write_Trace("Office365Backup: Select all check box is checked. Getting mailbox list and do the backup of all mail boxes.");
                    List<string> lstAllMailbox = new List<string>(); ;
                    string exportJsonAuthPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\officecred2.txt";
                    string strErrorLog = string.Empty;
                    string strResponse = string.Empty;
                    string pathlocation = objUtil.APPDATA_PATH + objUtil.IBCOMMON;
                    try
                    {
                        // This is a client-credentials token request for the Outlook resource,
                        // sent to the tenant's Microsoft identity platform v2.0 token endpoint.
                        // The token is used only for listing mailboxes.
                        var Requestparams = "grant_type=client_credentials&client_id=" + IDComponent.Utility.Constants.office365AppID + "&client_secret=" + IDComponent.Utility.Constants.office365ClientSecret + "&scope=https://outlook.office.com/.default";
                        IDComponent.Connect.HttpConnect objHttp = new IDComponent.Connect.HttpConnect(objUtil.APPDATA_PATH, objUtil.EXEPATH);
                        if (objHttp.HttpPost("login.microsoftonline.com", "/" + strTenantId + "/oauth2/v2.0/token?", Requestparams, false, "https://", "POST", out strResponse
                                , "application/x-www-form-urlencoded", true))
                        {
                            objUtil.Write_Trace("");
                        }
                        // The response is parsed whether or not the POST reported success. A
                        // failed request therefore leaves an empty token, which is only traced
                        // below before the listing is still tried.
                        strPassword = IDComponent.Utility.Util.GetJsonAttribValue("access_token", strResponse);
                    }
                    catch (Exception tex1)
                    {
                        objUtil.Write_Trace("StartOffice365Backup:selectAll exception in token generation:" + tex1.Message.ToString());
                    }

                    if (string.IsNullOrEmpty(strPassword))
                    {
                        objUtil.Write_Trace("StartOffice365Backup:selectAll token generation failed");
                    }
                    lstAllMailbox = objEWSMail.ListMailboxSMTP(strUserName, strUserName, strPassword, ref strErrorLog, exportJsonAuthPath);
                    if (lstAllMailbox.Count > 0)
                    {
                        mailBoxList.Clear();
                        mailBoxList = lstAllMailbox;
                        // The all-mailbox file is deleted before it is rewritten so that it only
                        // lists the mailboxes from this run.
                        IDComponent.Utility.Util.DeleteFileEx(strLocalPath + IBCOMMON + "\\" + IDComponent.Utility.Constants.ALLMAILBOXFILE);
                        System.IO.File.WriteAllLines(strLocalPath + IBCOMMON + "\\" + IDComponent.Utility.Constants.ALLMAILBOXFILE, lstAllMailbox);
                    }
                    else
                    {
                        objUtil.Write_Trace("Office365Backup: Select all checked and cannot get mail box list. Error: " + strErrorLog);
                    }
                }
                // Mailboxes are backed up one at a time. A break on a directory or disk-space
                // failure ends the whole job, not just the current mailbox, and the status is
                // still written as completed ("1").
                foreach (string mailUser in mailBoxList)
                {
                    if (mailUser.Contains("@"))
                    {
                        strMailUser = mailUser.Substring(0, mailUser.IndexOf("@"));
                        strDomain = mailUser.Substring(mailUser.IndexOf('@') + 1);
                        strExportFile = strMailUser + ".ofl";
                    }
                    else
                    {
                        strMailUser = mailUser;
                        strExportFile = strMailUser + ".ofl";
                        strDomain = mailUser;
                    }

                    #region Check for retry
                    // This decides whether the previous backup set can be kept. A missing Count, a
                    // Count of 0 or less, a Count of 15 or more, a Success value other than
                    // "true", or a missing export file each cause the mailbox folder to be deleted
                    // and backed up from scratch.
                    try
                    {
                        strCountVal = string.Empty;
                        objUtil.ReadUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Count", ref strCountVal);
                        if (string.IsNullOrEmpty(strCountVal))
                            bBackupAgain = true;
                        else
                        {
                            bBackupAgain = false;
                            // A Count that is not a number throws here, and the empty catch skips
                            // the rest of the retry check. In that case the folder is left as it
                            // is.
                            int iCount = Convert.ToInt32(strCountVal);
                            if (iCount <= 0 || iCount >= 15)
                                bBackupAgain = true;
                        }
                        strCountVal = string.Empty;
                        objUtil.ReadUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", ref strCountVal);
                        if (strCountVal.Trim().ToLowerInvariant() != "true")
                            bBackupAgain = true;
                        if (!File.Exists(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile))
                            bBackupAgain = true;
                        if (bBackupAgain)
                        {
                            IDComponent.Utility.Util.DeleteBackupsetfolder(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\");
                        }
                    }
                    catch { }
                    #endregion Check for retry

                    // The folder may already be gone because the retry check deleted it, so it is
                    // created again here.
                    if (!Directory.Exists(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\"))
                    {
                        try
                        {
                            Directory.CreateDirectory(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\");
                        }
                        catch (Exception dex1)
                        {
                            objUtil.WriteUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", "false");
                            objUtil.Write_Trace("Error in Microsoft 365 backup - CreateDirectory: " + strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\"
                                + " Reason: " + dex1.Message.ToString());
                            objUtil.Write_Log(sessionFilePath, "Unable to create the directory: " +
                                strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\"
                                + " Reason: " + dex1.Message.ToString(), (int)IDComponent.Utility.Constants.LogLevel.Error);
                            // When the folder cannot be created, the loop stops and the remaining
                            // mailboxes are not backed up in this run.
                            break;
                        }
                    }
                    // Checked again because the create call can succeed without leaving the folder
                    // in place. In that case the mailbox is marked as failed and the loop stops.
                    if (!Directory.Exists(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\"))
                    {
                        objUtil.Write_Trace("Unable to create the directory - " +
                                strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\"
                                + " Hence skip the backup.");
                        objUtil.WriteUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", "false");
                        break;
                    }

                    ulong FreeSpace = IDComponent.Utility.Util.GetDriveFreeSpace(strBackupPath);
                    objUtil.Write_Trace("Microsoft 365 Backup. Free Space: " + FreeSpace + " Path: " + strBackupPath);
                    // The job stops when free space is 262,144,000 bytes (250 MiB) or less. The
                    // check covers the drive of the backup path only and does not depend on the
                    // size of the mailbox.
                    if (FreeSpace <= 262144000)
                    {
                        objUtil.WriteUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", "false");
                        objUtil.Write_Trace("Microsoft 365 Backup: There is no enough space in the drive " + strBackupPath + " Free Space: " + FreeSpace);
                        break;
                    }



                    objUtil.Write_Log(sessionFilePath, "Started Microsoft 365 backup of Mailbox: '" + mailUser + "' to '"
                    + strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile + "' ", (int)IDComponent.Utility.Constants.LogLevel.NoNewLine);

                    objUtil.Write_Trace("Started Microsoft 365 backup of Mailbox: '" + mailUser + "' to '"
                    + strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile + "' ");

                    objUtil.Write_Trace("Parameters - Username: " + strUserName + " Password: ***** " + "MailBox: " +
                    mailUser + " Filename: " + strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile);

                    // Success is cleared before the backup starts, so an interrupted run leaves a
                    // value other than "true". The retry check on the next run then rebuilds this
                    // mailbox.
                    objUtil.WriteUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", string.Empty);
                    // The token obtained for select-all is not passed on. The backup call always
                    // gets the tenant id in the password slot.
                    strPassword = strTenantId;


                    //Call DoBackupEWS
                    bool bResult = objEWSMail.DobackupEWS(strUserName, strPassword, mailUser, strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile);

                    // Success needs both the true return value and the export file on disk. The
                    // short pause comes before the file-existence check.
                    Thread.Sleep(500);
                    if (bResult && File.Exists(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile))
                    {
                        objUtil.Write_Trace("Completed Microsoft 365 backup of Mailbox: " + mailUser + " File Name: "
                            + strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile);
                        objUtil.Write_Log(sessionFilePath, "Completed Microsoft 365 backup of Mailbox: " + mailUser + " File Name: "
                            + strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile + "\n", (int)IDComponent.Utility.Constants.LogLevel.NewLine);
                        objUtil.WriteUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", "true");
                    }
                    else
                    {
                        #region Log failure reason
                        //Log the reason for the failed account
                        string errD = string.Empty;

                        // The error file is shared and is not cleared here, so text left by an
                        // earlier mailbox can appear as the reason for this failure.
                        if (File.Exists(strLocalPath + IBCOMMON + "\\office365Error.txt"))
                        {
                            errD = File.ReadAllText(strLocalPath + IBCOMMON + "\\office365Error.txt");
                        }

                        if (!string.IsNullOrEmpty(errD))
                        {
                            // HTTP 401, 403 and 404 are reduced to fixed messages. Any other error
                            // text is logged exactly as read.
                            if (errD.Contains("(401)"))
                            {
                                errD = "\nReason: The remote server returned an error: (401) Unauthorized.";
                            }
                            else if (errD.Contains("(403)"))
                            {
                                errD = "\nReason: The remote server returned an error: (403) Forbidden.";
                            }
                            else if (errD.Contains("(404)"))
                            {
                                errD = "\nReason: The remote server returned an error: (404) Not Found.";
                            }
                            else
                            {
                                errD = "\nReason: " + errD;
                            }
                        }
                        objUtil.Write_Trace("Microsoft 365 Backup failed for - Mailbox: " + mailUser + " File Name: " +
                            strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\" + strExportFile);

                        objUtil.Write_Log(sessionFilePath, "Microsoft 365 Backup failed for - Mailbox: " + mailUser
                            + " sBackupPath: " + strBackupPath + " " + errD + "\n", (int)IDComponent.Utility.Constants.LogLevel.Error);

                        objUtil.WriteUserProfile(strBackupPath + "\\" + strDomain + "\\" + strMailUser + "\\", "backup.ini", "Backup", "Success", "false");
                        #endregion Log failure reason
                    }

                    //Stop backup if backup is cancelled
                    objUtil.ReadUTF8file(strLocalPath, termfile, ref strAdmVal, -1);
                    // "3" in the terminate file means cancelled. The same value is written to the
                    // status file, and "1" is written otherwise.
                    if (strAdmVal.Trim() == "3")
                    {
                        bTerminate = true;
                        break;
                    }
                }
                Thread.Sleep(500);
                if (bTerminate)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "3", Encoding.Unicode);
                }
                else
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + "\\", strAdmStatus, "1", Encoding.Unicode);
                }

                // The return value is true only when the run was cancelled; it does not mean the
                // backup succeeded. An exception returns false and leaves the status file
                // unwritten.
                return bTerminate;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartOffice365Backup: " + ex.Message.ToString());
                return false;
            }
        }

        public bool StartDiskImageBackup(string sCmdArgs, string termfile, string strAdmStatus, string sSessionFile)
        {
            try
            {
                string strAdmVal = string.Empty;
                bool bStatus = false;
                string strErrMsg = string.Empty;

                string strBackupLoc = string.Empty;
                string strSourceDiveLetter = string.Empty;
                string strDiskId = string.Empty;
                // The fields are backup location, source drive letter and disk id, separated by
                // char 8. Empty entries are removed, so a blank field shifts the fields after it
                // to the wrong index.
                string[] cmdDetails = sCmdArgs.Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries);
                strBackupLoc = cmdDetails[0].ToString();
                strSourceDiveLetter = cmdDetails[1].ToString();
                strDiskId = cmdDetails[2].ToString();
                objUtil.Write_Trace("AdvanceBackupInterfaces.StartDiskImageBackup. strSourceDiveLetter: " + strSourceDiveLetter
                    + " strSourceDiveLetter" + strSourceDiveLetter
                    + " strDiskId" + strDiskId);

                string strClientUserName = "";
                objUtil.ReadUserProfile(objUtil.APPDATA_PATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "UserName", ref strClientUserName);

                // A disk-image failure is only logged. The status written below still depends only
                // on the cancel flag.
                if (!DoDiskImageBackup(strClientUserName, strBackupLoc, strSourceDiveLetter, strDiskId, true
                                                , sSessionFile))
                {
                    objUtil.Write_Log(sSessionFile, "Disk Image Backup of " + strSourceDiveLetter + " drive to " + strBackupLoc + " failed.",
                                        (int)IDComponent.Utility.Constants.LogLevel.Error);

                }
                Thread.Sleep(100);
                // The cancel flag is read once, after the image backup returns, so it decides the
                // recorded status but cannot stop an image that is in progress.
                objUtil.ReadUTF8file(strLocalPath, termfile, ref strAdmVal, -1);
                if (strAdmVal.Trim() == "3")
                {
                    bStatus = true;
                }
                Thread.Sleep(100);
                if (bStatus)
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + @"\", strAdmStatus, "3", Encoding.Unicode);
                }
                else
                {
                    objUtil.WriteFile(strLocalPath + IBCOMMON + @"\", strAdmStatus, "1", Encoding.Unicode);
                }
                return (bStatus);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartDiskImageBackup: " + ex.Message.ToString());
                return false;
            }
        }
#endif

        #endregion

        #region Private Parameters

        private string IBCOMMON = string.Empty;
        private string APPPATH = "";
        private string OPEN_FILE_STATUS_LAUNCH_FILE = string.Empty;
        private string ADMIN_ADV_FILE = string.Empty;
        private string ADMSTATUS = string.Empty;
        private string ADMIN_ADV_FILE_DISKIMG = string.Empty;
        private string ADMSTATUS_DISKIMG = string.Empty;
        private string IBID_DISKIMAGEBACKUPEXE = string.Empty;
        private string IBIDDISKIMAGEDATA = string.Empty;
        private string IBWININI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;

        private string strSessionFile = string.Empty;


        private string strLocalPath;
        public Dictionary<string, DiskInfo> InternalDiskInfo = new Dictionary<string, DiskInfo>();
        private IDComponent.Utility.Util objUtil;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern SafeFileHandle CreateFile(
       string lpFileName,
       uint dwDesiredAccess,
       uint dwShareMode,
       System.IntPtr SecurityAttributes,
       uint dwCreationDisposition,
       uint dwFlagsAndAttributes,
       System.IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(
            SafeHandle hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            [Out] IntPtr lpOutBuffer,
            uint nOutBufferSize,
            ref uint lpBytesReturned,
            IntPtr lpOverlapped);
        #endregion
    }

}
