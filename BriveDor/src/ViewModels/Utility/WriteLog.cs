/*
 * Writes per-job session logs and matching XML log copies for operations reported either by an
 * engine output file or by a list of deleted items, and drives a rebuild of the portable local
 * index. Each writing method makes a timestamped file name and a matching XML file name. It then
 * calls CreateHeader to write the bracketed header into both files, appends one line per item to
 * the session file under Session and to the XML file under logs, and records a summary row with
 * WriteToXMLFile. The foldername field is shared state: OperationWriteLog,
 * WriteDeleteLogForPortable and WriteLogForWimDelete may change it before CreateHeader and the
 * appends read it. DBRecreation routes the engine's output through the private
 * ReindexOutputReceived event into the local database and polls until a record reports completion
 * or the run ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Localization;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using IDUserControlLib.ViewModels.Utility;
using IDComponent.Utility;
using IDComponent.BackupRestore;
using IDComponent.LDB;
using Client.Utility;
using IDComponent.TCP;
using System.Diagnostics;
using System.Linq;

namespace BriveDor.ViewModels.Utility
{
    public class WriteLog
    {
        /// <summary>
        /// Subfolder under Session that receives the session log; starts as Others and is
        /// overwritten with Archive Cleanup or Delete by the writing methods, and nothing here sets
        /// it back, so later calls on the same instance keep the last value.
        /// </summary>
        string foldername = "Others";
        /// <summary>
        /// Path segment read once in the constructor from the resource dictionary; every session
        /// and logs folder path in this class is built from sAppPath plus this value.
        /// </summary>
        private string IBCOMMON = string.Empty;
        public WriteLog()
        {
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
        }
        /// <summary>
        /// Set false by DBRecreation just before the reindex run starts and set true by
        /// ps_ReindexOutputReceived, which runs from the engine's output event while DBRecreation
        /// polls it from its own thread.
        /// </summary>
        private bool IsReindexComplete = true;
        /// <summary>
        /// Returns false when the output log cannot be read or is empty (unless the job failed), when no timestamp file was
        /// made, or when there are fewer than two lines and no delete error file.
        /// </summary>
        public bool OperationWriteLog(Util objUtil, GlobalOperation m_GlobalOp, DateTime strSartTime, Dictionary<string, string> deviceIDList = null, Dictionary<string, string> serverRootIDList = null, string failure = null)
        {
            string sPrgLine = "";
            string section = "";

            Client.Utility.AttributeDetails XmlAttrib = new Client.Utility.AttributeDetails();
            string sPrgCopy = "";
            Client.Utility.Parser objXmlparser = new Client.Utility.Parser();
            string FileName = "";
            string strCompName = "";
            string sXMLFileName = "";
            string[] sPrgsArr = null;
            string nickName;
            string serverRoot;
            long totalcount = 0;
            int count, nErrorCnt;
            bool bStatus = false;
            // A job that failed (failure holds its errors) is logged as failed.
            int stat = failure != null ? (int)IDComponent.Utility.Util.OpertionStatus.ST_FAILURE : (int)IDComponent.Utility.Util.OpertionStatus.ST_SUCCESS;
            // Counts lines handled by the background loop; the loop always works on the head of
            // sPrgsArr, so this counter, not an index, decides when to stop.
            int processedItems;
            try
            {
                // Computer name for the trimmed user name, used as a folder level in every logs
                // path below.
                strCompName = objUtil.GetCompName(m_GlobalOp.sUsername.Trim());
                // Makes the session log name; an empty result leaves bStatus false, which sends
                // the call to the final return false unless the archive cleanup branch below
                // replaces the name.
                Util.CreateTimeStampFile(ref FileName);
                bStatus = FileName != "";
                // Archive cleanup writes under its own folder and takes its name from
                // CreateCDPTimeStampFile, which is treated as made without a check.
                if (m_GlobalOp.OpType.ToLowerInvariant() == "archive cleanup")
                {
                    foldername = "Archive Cleanup";
                    FileName = Util.CreateCDPTimeStampFile();
                    bStatus = true;
                }
                // Reads the engine's output log from the local temp folder into sPrgCopy; a failed
                // read or an empty file skips the whole item pass.
                bool bResult = objUtil.ReadUTF8file((m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\"), m_GlobalOp.sOutputLog, ref sPrgCopy, 0);
                // The XML log name is derived from the session file name, so it has to come after
                // that name is final, which for archive cleanup means after the CDP name above.
                Util.CreateXMLTimeStampFile(FileName, ref sXMLFileName);
                if (bResult && (sPrgCopy != "") && bStatus)
                {

                    // Splitting on both newline characters with RemoveEmptyEntries drops blank
                    // lines and CRLF halves, so "a\r\n\r\nb\r\n" gives exactly two entries and
                    // none empty.
                    sPrgsArr = sPrgCopy.Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    // Fewer than two lines counts as no item output; that case goes to the
                    // error-file branch below.
                    if (sPrgsArr.Length >= 2)
                    {
                        // The header is written synchronously before the task starts, so it always
                        // comes before item lines in both files.
                        CreateHeader(m_GlobalOp, objUtil, FileName, sXMLFileName, strSartTime);
                        section = "[SUCCESS]" + Environment.NewLine;
                        count = sPrgsArr.Length;
                        nErrorCnt = 0;
                        if (m_GlobalOp.OpType.ToLowerInvariant() == "archive cleanup")
                        {
                            // Only archive cleanup reports a total, taken from the engine's delete
                            // count; other types pass 0 to WriteToXMLFile.
                            totalcount = m_GlobalOp.nFileDelCount;
                        }
                        processedItems = 0;
                        serverRoot = string.Empty;
                        // Reads ServerRoot from the user's profile ini so item paths can show the
                        // computer's nickname instead of the raw root.
                        objUtil.ReadUserProfile(m_GlobalOp.sAppPath + IBCOMMON + "\\" + m_GlobalOp.sUsername + "\\", objUtil.IBWINSERVERINI, objUtil.ELMERAIDRIVE, "ServerRoot", ref serverRoot);
                        // The nickname lookup uses the untrimmed user name, unlike strCompName
                        // above.
                        nickName = objUtil.GetCompName(m_GlobalOp.sUsername);
                        // The item pass, the error-file pass and the summary run on the thread
                        // pool, and the method returns true at once, so the log files may still be
                        // growing when the caller continues; exceptions thrown inside the task do
                        // not reach the catch below.
                        _ = Task.Run(() =>
                        {
                            // Consumes the array from the front: each pass handles sPrgsArr[0] and
                            // then rebuilds the array without it, so with three lines the passes
                            // see entries one, two and three and stop when processedItems reaches
                            // 3.
                            while (processedItems < count)
                            {
                                if (sPrgsArr[0] != "")
                                {
                                    sPrgLine = sPrgsArr[0];
                                    // Text before the first '<' is cut off, so "12 <f .../>"
                                    // becomes "<f .../>"; a line with no '<' stays as it is and
                                    // then fails the element check below.
                                    int firstchar = sPrgLine.IndexOf('<');
                                    if (firstchar > 0)
                                    {
                                        sPrgLine = sPrgLine.Substring(firstchar);
                                    }
                                    // Only single self-closing elements are parsed; any other line
                                    // is dropped without being logged.
                                    if (sPrgLine.StartsWith("<") && sPrgLine.EndsWith("/>"))
                                    {
                                        // The parsed attributes land in XmlAttrib, and a line is
                                        // logged only when its fName is non-empty.
                                        objXmlparser.XMLParser(m_GlobalOp, sPrgLine, ref XmlAttrib, "");
                                        if (XmlAttrib.fName != "")
                                        {
                                            if (!string.IsNullOrEmpty(section))
                                            {
                                                section = string.Empty;
                                            }
                                            string dreivecontent = XmlAttrib.fName;
                                            // The device ID inside the path is mapped to a display
                                            // name only when both lookup tables were passed.
                                            if (deviceIDList != null && serverRootIDList != null)
                                            {
                                                dreivecontent = GetFileNameWithMPC(XmlAttrib.fName, deviceIDList, serverRootIDList);
                                            }

                                            // Replaces every occurrence of the raw server root
                                            // with the nickname; skipped when either is empty,
                                            // since string.Replace throws on an empty old value.
                                            if (!string.IsNullOrEmpty(nickName) && !string.IsNullOrEmpty(serverRoot))
                                            {
                                                dreivecontent = dreivecontent.Replace(serverRoot, nickName);
                                            }
                                            if (m_GlobalOp.OpType == "archive cleanup" && deviceIDList != null)
                                            {
                                                // The session copy goes to Session\<foldername>
                                                // under the current profile user and the XML copy to
                                                // logs\<username>\<computer>\log; both are appended
                                                // as Unicode.
                                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, dreivecontent, true, true,
                                                    1, Encoding.Unicode);
                                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + strCompName + "\\log\\",
                                                    sXMLFileName, dreivecontent, true, true, 1, Encoding.Unicode);
                                            }
                                            else
                                            {
                                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, dreivecontent, true, true,
                                                    1, Encoding.Unicode);
                                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + strCompName + "\\log\\",
                                                    sXMLFileName, dreivecontent, true, true, 1, Encoding.Unicode);
                                            }

                                        }
                                    }
                                    // Rebuilds the array without its first entry; List.Remove
                                    // deletes the first equal string, which is the head itself, so
                                    // duplicate lines further on are kept and handled in their own
                                    // turn.
                                    List<string> sPrgsArry;
                                    sPrgsArry = new List<string>(sPrgsArr);
                                    if (sPrgsArry.Contains(sPrgsArr[0]))
                                    {
                                        sPrgsArry.Remove((sPrgsArr[0]));
                                        sPrgsArr = sPrgsArry.ToArray();
                                    }
                                }
                                // Incremented on every pass, so the loop ends after the original
                                // line count even when a line was not logged.
                                processedItems++;
                            }

                            // For archive cleanup, delete errors are read from
                            // ErrorFile_Delete.txt in local temp after all item lines are written.
                            if (m_GlobalOp.OpType.ToLowerInvariant() == "archive cleanup" && File.Exists(m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\ErrorFile_Delete.txt"))
                            {
                                string[] errorLines = File.ReadAllLines(m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\ErrorFile_Delete.txt");
                                if (errorLines != null && errorLines.Count() > 0)
                                {

                                    // Every line of the error file counts as an error in the
                                    // summary, including IOERROR lines that are only cleaned.
                                    nErrorCnt = errorLines.Count();
                                    foreach (string data in errorLines)
                                    {
                                        string dreivecontent = data;
                                        try
                                        {
                                            // IOERROR lines are kept but cleaned; any other line
                                            // marks the whole job failed and is replaced by a
                                            // fixed message.
                                            if (data.Contains("IOERROR"))
                                            {
                                                if (!string.IsNullOrEmpty(nickName) && !string.IsNullOrEmpty(serverRoot))
                                                {
                                                    dreivecontent = dreivecontent.Replace(serverRoot, nickName);

                                                }
                                                // For example "[IOERROR] /docs/a.txt" first loses
                                                // the marker, giving "[] /docs/a.txt", and then both
                                                // brackets, giving " /docs/a.txt".
                                                dreivecontent = dreivecontent.Replace("(in elmera)", "");
                                                dreivecontent = dreivecontent.Replace("IOERROR", "");
                                                dreivecontent = dreivecontent.Replace("[", "");
                                                dreivecontent = dreivecontent.Replace("]", "");
                                            }
                                            else
                                            {
                                                stat = (int)Util.OpertionStatus.ST_FAILURE;
                                                dreivecontent = "Delete Operation Failed with error: Unable to perform operation";
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        finally
                                        {
                                            // Written in finally, so each error line is appended
                                            // even if the cleaning throws, in which case the text
                                            // as far as it was cleaned is used.
                                            objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, dreivecontent.ToString(),
                                               true, true, 2, Encoding.Unicode);
                                            objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + strCompName + "\\log\\",
                                              sXMLFileName, dreivecontent.ToString(), true, true, 2, Encoding.Unicode);
                                        }
                                    }
                                }
                            }
                            // Summary row for the job: start and end time, status, archive total
                            // and error count; nErrorCnt stays 0 when there is no error file or
                            // the operation is not archive cleanup.
                            objUtil.WriteToXMLFile(strSartTime, DateTime.Now, m_GlobalOp.sUsername, FileName, stat, totalcount, 0, 0, nErrorCnt, m_GlobalOp.OpType.ToLowerInvariant(), "string", false, false, objUtil.GetBackupSetName(m_GlobalOp.sUsername, m_GlobalOp.sBkpsetFile));
                            // Passes the session log's relative path to Write_Log only after every
                            // line has been appended.
                            objUtil.Write_Log("\\Session\\" + foldername + "\\" + FileName, "", 5);

                        }
                        );
                        return true;
                    }
                    else
                    {
                        // With fewer than two output lines the job still gets a failed log when
                        // ErrorFile_Delete.txt exists, for any operation type; otherwise the
                        // method returns false and writes no log lines.
                        if (File.Exists(m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\ErrorFile_Delete.txt"))
                        {
                            string[] errorlines = File.ReadAllLines(m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\ErrorFile_Delete.txt");
                            string dreivecontent = string.Empty;
                            stat = (int)Util.OpertionStatus.ST_FAILURE;
                            try
                            {
                                // The header and the fixed failure message are written only when
                                // the error file has lines; with an empty file the appends in
                                // finally still run with an empty string and the row is still
                                // recorded as failed.
                                if (errorlines.Length != 0)
                                {
                                    CreateHeader(m_GlobalOp, objUtil, FileName, sXMLFileName, strSartTime);
                                    dreivecontent = "Delete Operation Failed with error: Unable to perform operation";
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, dreivecontent.ToString(),
                                   true, true, 2, Encoding.Unicode);
                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + strCompName + "\\log\\",
                                  sXMLFileName, dreivecontent.ToString(), true, true, 2, Encoding.Unicode);
                            }
                            // The error count is fixed at 1 here, whatever number of lines the
                            // error file holds.
                            objUtil.WriteToXMLFile(strSartTime, DateTime.Now, m_GlobalOp.sUsername, FileName, stat, totalcount, 0, 0, 1, m_GlobalOp.OpType.ToLowerInvariant(), "string", false, false, objUtil.GetBackupSetName(m_GlobalOp.sUsername, m_GlobalOp.sBkpsetFile));
                            objUtil.Write_Log("\\Session\\" + foldername + "\\" + FileName, "", 5);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else if (failure != null && bStatus)
                {
                    // A job that failed before the engine wrote any output gets its row, with its errors
                    // bracketed as the header lines, so that the row does not count them as files.
                    CreateHeader(m_GlobalOp, objUtil, FileName, sXMLFileName, strSartTime);
                    // For example, a failure of "net down\r\nretry" becomes "[net down]" and
                    // "[retry]" on their own lines; these go only to the session file, not to the
                    // XML log.
                    objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, string.Concat(failure.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => "[" + l + "]" + Environment.NewLine)), true, false, 2, Encoding.Unicode);
                    // Recorded with the failure status chosen at the top from failure and an error
                    // count of 1.
                    objUtil.WriteToXMLFile(strSartTime, DateTime.Now, m_GlobalOp.sUsername, FileName, stat, totalcount, 0, 0, 1, m_GlobalOp.OpType.ToLowerInvariant(), "string", false, false, objUtil.GetBackupSetName(m_GlobalOp.sUsername, m_GlobalOp.sBkpsetFile));
                    objUtil.Write_Log("\\Session\\" + foldername + "\\" + FileName, "", 5);
                    return true;
                }
                else
                {
                    // Reached when the output log is missing or empty and no failure text was
                    // given, or when no timestamp file was made.
                    return false;
                }
            }


            catch (Exception ex)
            {
                // Only exceptions raised on the calling thread arrive here, that is before or
                // while the background task is being started.
                objUtil.Write_Trace("Exception in OperationWriteLog:" + ex.InnerException?.ToString() + ex.Message.ToString() + ex.StackTrace.ToString());
                return false;
            }

        }

        /// <summary>
        /// Maps the second '/'-separated segment of a path, the one after the leading slash, first
        /// through deviceIDList and then through serverRootIDList, dropping a " (this computer)"
        /// suffix. For "/D1/a.txt" with D1 mapped to R1 and R1 mapped to "PC (this computer)" the
        /// result is "/PC/a.txt/", because the rebuild adds '/' after every segment including the
        /// last. The path needs at least one '/', or itemPaths[1] throws.
        /// </summary>
        private string GetFileNameWithMPC(string filename, Dictionary<string, string> deviceIDList, Dictionary<string, string> serverRootIDList)
        {
            char[] delimiters = new[] { '/' };
            string[] itemPaths = filename.Split(delimiters);
            if (deviceIDList.ContainsKey(itemPaths[1]))
            {
                itemPaths[1] = deviceIDList[itemPaths[1]];
            }
            // The lookup uses the value left by the device mapping, so a device ID can chain
            // through to a server-root name.
            if (serverRootIDList != null && serverRootIDList.ContainsKey(itemPaths[1]))
            {
                {
                    itemPaths[1] = serverRootIDList[itemPaths[1]];
                    if (itemPaths[1].Contains(" (this computer)"))
                    {
                        itemPaths[1] = itemPaths[1].Replace(" (this computer)", "");
                    }
                }
            }
            var filename2 = string.Empty;
            foreach (var path in itemPaths)
            {
                filename2 = filename2 + path + "/";
            }
            return filename2;
        }

        /// <summary>
        /// Writes the bracketed header block to both the session file and the XML log, using
        /// foldername as it stands at the time of the call. The start time uses the invariant
        /// culture with month before day, whatever the UI culture. Returns false on any exception;
        /// the callers here ignore the result.
        /// </summary>
        private bool CreateHeader(GlobalOperation GlobalOp, Util objUtil, string filename, string sXMLFileName, DateTime strStartTime)
        {
            string sContent = string.Empty;
            string _comp = string.Empty;
            try
            {
                string _version = "[" + Util.ProductName + " " + LocalizationUtility.GetLocalizationString("MSG_EMAIL_VERSION")
                        + Util.GetAppVersion() + " " + LocalizationUtility.GetLocalizationString("MSG_EMAIL_RELEASEDATE") + Util.GetReleaseDate() + "]";
                string strStartTime1 = strStartTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                sContent = "[HEADER:]" + Environment.NewLine + _version + Environment.NewLine +
                        "[" + LocalizationUtility.GetLocalizationString("USRNAME") + ": " + GlobalOp.sUsername + " ]" + Environment.NewLine +
                        "[" + LocalizationUtility.GetLocalizationString("MSG_LOG_START_TIME") + strStartTime1 + " ]" + Environment.NewLine;
                // Operation-specific lines follow the common header; operation types other than
                // the four matched add nothing.
                if (GlobalOp.OpType.ToLowerInvariant() == "delete" || GlobalOp.OpType.ToLowerInvariant() == "dft")
                {
                    sContent = sContent + LocalizationUtility.GetLocalizationString("LOG_MSG_DELETE_OP") + Environment.NewLine + LocalizationUtility.GetLocalizationString("LOG_MSG_DELETE_CONT");
                }
                else if (GlobalOp.OpType.ToLowerInvariant() == "emptytrash")
                {
                    sContent = sContent + LocalizationUtility.GetLocalizationString("LOG_MSG_EMPTYTRASH_OP") + Environment.NewLine;
                }
                else if (GlobalOp.OpType.ToLowerInvariant() == "mto")
                {
                    sContent = sContent + LocalizationUtility.GetLocalizationString("LOG_MSG_PUTBACK_OP") + Environment.NewLine + LocalizationUtility.GetLocalizationString("LOG_MSG_MOVED_CONT");
                }
                else if (GlobalOp.OpType.ToLowerInvariant().Equals("archive cleanup"))
                {
                    // Archive cleanup replaces the whole header: no version or start time, but the
                    // backup set name and the current time under the end-time label.
                    sContent = "[HEADER:]" + Environment.NewLine +
                        "[" + LocalizationUtility.GetLocalizationString("USRNAME") + ": " + GlobalOp.sUsername + " ]" + Environment.NewLine +
                        "[" + LocalizationUtility.GetLocalizationString("LV_BACKUPSET_NAME") + ": " + ViewModelUtility.DefaultBackupSetName + " ]" + Environment.NewLine +
                      "[" + LocalizationResourceManager.GetLocalizedMessage("MSG_LOG_END_TIME") + " " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " ]" + Environment.NewLine;
                    sContent = sContent + LocalizationUtility.GetLocalizationString("LOG_MSG_ARCHCLEANUP_OP") + Environment.NewLine +
                        LocalizationUtility.GetLocalizationString("LOG_MSG_DELETE_CONT");
                }
                objUtil.File_WriteAppend(GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", filename, sContent, true, true, 0, Encoding.Unicode);
                _comp = objUtil.GetCompName(GlobalOp.sUsername.Trim());
                // The XML copy goes to logs\<username>\<computer>\log, the same folder the callers
                // append their item lines to.
                objUtil.File_WriteAppend(GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + GlobalOp.sUsername + "\\" + _comp + "\\log\\", sXMLFileName, sContent, true, true, 0, Encoding.Unicode);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the Delete session log from a list of items and, for delete operations, marks
        /// each item as deleted in the local index, committing in batches. isDeleteSuccess picks
        /// plain item lines or lines with ErrorLines appended, and is also the status written in
        /// the summary row.
        /// </summary>
        public bool WriteDeleteLogForPortable(Util objUtil, GlobalOperation m_GlobalOp, DateTime strSartTime, List<string> deleteditems, int isDeleteSuccess, string ErrorLines = "")
        {
            string sPrgCopy = "";
            AttributeDetails XmlAttrib = new AttributeDetails();
            string sPrgLine = "";
            Parser objXmlparser = new Parser();
            string FileName = "";
            long count = 0;
            EVSLDBOPerations objIndex = null;
            string _comp = "";
            string sXMLFileName = "";
            string rsyncListFileName = "";

            StringBuilder logMesBuild = new StringBuilder(string.Empty);
            try
            {
                // Set before CreateHeader so the header lands in the Delete folder together with
                // the item lines.
                foldername = "Delete";
                string idevsDbPath = "";
                objUtil.ReadUTF8file((m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\"), m_GlobalOp.sOutputLog, ref sPrgCopy, 0);
                Util.CreateTimeStampFile(ref FileName);
                Util.CreateXMLTimeStampFile(FileName, ref sXMLFileName);
                bool isSyncUser = false;
                objUtil.Write_Trace("Entered in WriteLog");
                // Rsync users get the regular local index object; others get the portable one on
                // the drive found from the app data path.
                if (UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    objIndex = EVSLDBOPerations.GetLDBObject(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath, Util.CurrentUser(m_GlobalOp.sAppPath));
                }
                else
                {
                    objIndex = PortableEVSLDBOPerations.GetPortableLDBObject(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath, Util.CurrentUser(m_GlobalOp.sAppPath), objUtil.GetPortableDrive(objUtil.APPDATA_PATH));
                }

                Util.CreateTimeStampFile(ref rsyncListFileName);
                rsyncListFileName = rsyncListFileName.Replace(" ", "_");

                // Sync-enabled profiles open the index under the sync account name instead of the
                // login name.
                if (objUtil.IsSyncEnabled(m_GlobalOp.sUsername))
                {
                    isSyncUser = true;

                }

                if (isSyncUser)
                {
                    objIndex.DB_InitializeDB(m_GlobalOp.sAppPath, m_GlobalOp.sSyncUsername, 0, idevsDbPath);
                }
                else
                {
                    objIndex.DB_InitializeDB(m_GlobalOp.sAppPath, m_GlobalOp.sUsername, 0, idevsDbPath);
                }
                CreateHeader(m_GlobalOp, objUtil, FileName, sXMLFileName, strSartTime);
                _comp = objUtil.GetCompName(m_GlobalOp.sUsername.Trim());

                for (int i = 0; i < deleteditems.Count; i++)
                {
                    if (deleteditems[i] != "")
                    {

                        // Backslashes become forward slashes, so a folder path then ends in '/',
                        // which the index step below checks.
                        sPrgLine = deleteditems[i].Replace('\\', '/');
                        if (sPrgLine != "")
                        {

                            // Success lines carry only the path; on failure each path is followed
                            // by " - " and the ErrorLines text.
                            if (isDeleteSuccess == (int)Util.OpertionStatus.ST_SUCCESS)
                            {
                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, sPrgLine, true, true, 1, Encoding.Unicode);
                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + _comp + "\\log\\", sXMLFileName, sPrgLine, true, true, 1, Encoding.Unicode);
                            }
                            else
                            {
                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName, sPrgLine + " - " + ErrorLines, true, true, 2, Encoding.Unicode);
                                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + _comp + "\\log\\", sXMLFileName, sPrgLine + " - " + ErrorLines, true, true, 2, Encoding.Unicode);
                            }

                        }
                        if (m_GlobalOp.OpType.ToLowerInvariant() == "delete")
                        {
                            // Commits pending deletes every 1000 marked items: with 2500 items the
                            // commit runs just before items 1001 and 2001 are marked, and the last
                            // 500 are committed after the loop.
                            if (((count % 1000) == 0) && count != 0 && null != objIndex && m_GlobalOp.OpType.ToLowerInvariant() == "delete")
                            {
                                objIndex.DB_DeleteRecordDB("NA", false, (int)Util.UPDATE_COL_TYPE.UCT_COMMITDELETE);
                                count = 0;
                            }
                            if (m_GlobalOp.OpType.ToLowerInvariant() == "delete" && null != objIndex)
                            {
                                if (sPrgLine != "")
                                {
                                    // A trailing '/' is passed to the index as the flag true;
                                    // plain file paths pass false.
                                    if (sPrgLine.EndsWith("/"))
                                    {
                                        objIndex.DB_DeleteRecordDB(sPrgLine, true, (int)Util.UPDATE_COL_TYPE.UCT_ISDELETED);
                                    }
                                    else
                                    {
                                        objIndex.DB_DeleteRecordDB(sPrgLine, false, (int)Util.UPDATE_COL_TYPE.UCT_ISDELETED);
                                    }
                                }
                                count++;
                            }
                        }
                    }
                }
                // The total-items line goes to the Session folder of the current profile name,
                // which is built differently from the CurrentUser folder used for the item lines.
                if (deleteditems.Count != 0)
                {
                    objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + "\\Session\\" + foldername + "\\", FileName, LocalizationUtility.GetLocalizationString("MSG_LOG_TOTL_ITEMS") + deleteditems.Count.ToString(), true, true, 0, Encoding.Unicode);
                    objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + _comp + "\\log\\", sXMLFileName, XmlAttrib.FileName, true, true, 0, Encoding.Unicode);
                }

                // Commits what is left of the last batch, if anything.
                if (count > 0 && null != objIndex)
                {
                    objIndex.DB_DeleteRecordDB("NA", false, (int)Util.UPDATE_COL_TYPE.UCT_COMMITDELETE);
                }
                // Releases the index; for portable app types it is then cleaned, merged and
                // released again.
                if (null != objIndex)
                {
                    if (UserDetails.IDRIVEAPPLICATION == (int)Util.BriveDorAppType.BRIVEDOR_SYNC)
                    {
                        objUtil.SetRestLdbIniUploadListing("BgdLdb", m_GlobalOp.sUsername, false);
                    }
                    objIndex.DB_UnInitializeDB();
                    if (UserDetails.IDRIVEAPPLICATION == (int)Util.BriveDorAppType.BRIVEDOR_PORTABLE || UserDetails.IDRIVEAPPLICATION == (int)Util.BriveDorAppType.SYNC_PORTABLE)
                    {
                        objIndex.DB_CleanupDB(m_GlobalOp.sUsername);
                        objIndex.DB_BackupMerge(m_GlobalOp.sUsername);
                        objIndex.DB_UnInitializeDB();
                    }

                }
                // The summary row uses the item count as the total and the folder name as the
                // type.
                objUtil.WriteToXMLFile(strSartTime, DateTime.Now, m_GlobalOp.sUsername, FileName, isDeleteSuccess, deleteditems.Count, 0, 0, 0, foldername, "string", m_GlobalOp.bIsLocalBackup);
                return true;
            }
            catch (Exception ex)
            {
                // On failure the index is still released and, for BRIVEDOR_SYNC and PORTABLE_SYNC,
                // the upload-listing flag is reset first.
                if (null != objIndex)
                {
                    if (UserDetails.IDRIVEAPPLICATION == (int)Util.BriveDorAppType.BRIVEDOR_SYNC || UserDetails.IDRIVEAPPLICATION == (int)Util.BriveDorAppType.PORTABLE_SYNC)
                    {
                        objUtil.SetRestLdbIniUploadListing("BgdLdb", m_GlobalOp.sUsername, false);
                    }
                    objIndex.DB_UnInitializeDB();
                }
                objUtil.Write_Trace("WriteDeleteLogForPortable: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs after success or failure: for delete operations by rsync users the item
                // paths are sent to the MAINUI side over TCP in a
                // DeleteDBEntriesApplicationCommand tagged with this process ID.
                if (m_GlobalOp.OpType.ToLowerInvariant() == "delete" && UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    var deviceID = "Default BackupSet_" + Util.GetCurrentProfilename();
                    // Reassigns the parameter to a new list, so the caller's list keeps its
                    // original paths.
                    deleteditems = deleteditems.Select(item => Util.ConvertToUnixPath(item)).ToList();
                    DBDelete objDBdelete = new DBDelete(deleteditems, false, m_GlobalOp.sUsername, Util.StripSpecialChars(m_GlobalOp.sprofilename), DBOpType.Open_DB, "id", false, deviceID)
                    {
                        IsArchiveCleanup = true
                    };
                    TCPClientWrapper.Instance.SendMessage(new DeleteDBEntriesApplicationCommand("MAINUI", objDBdelete, ApplicationCommands.NotifyRsyncReadProcessForDelete, "delete",
                                             Process.GetCurrentProcess().Id));
                }
            }
        }

        /// <summary>
        /// Rebuilds the portable local index from a reindex run and returns when that run
        /// reports completion or has ended.
        /// </summary>
        public void DBRecreation(string serverRoot)
        {
            // A fresh GlobalOperation supplies paths, credentials and file names, so nothing here
            // comes from the caller except serverRoot.
            GlobalOperation GlobalOp = new GlobalOperation();
            Util objUtil = new Util(GlobalOp.sAppPath, GlobalOp.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
            IDComponent.BackupRestore.EVSOperations objPS = new IDComponent.BackupRestore.EVSOperations(GlobalOp.sAppPath, GlobalOp.sEXEPath, UserDetails.GetUserDetailsObj().bIsRsyncUser);
            EVSGlobals evsGlobals = new EVSGlobals();
            GlobalType.OperationTypes op = new GlobalType.OperationTypes();
            GlobalType.SearchMethods srchType = new GlobalType.SearchMethods();
            GlobalType.RenameDetail renDetails = new GlobalType.RenameDetail();
            PortableEVSLDBOPerations evsldb = null;
            string OptnArgs = string.Empty;

            string username = string.Empty;
            string pswd = string.Empty;
            try
            {
                // Writes the terminate file that the run below receives as sTerminateFile, before
                // that run is started.
                objUtil.WriteFile(GlobalOp.sAppPath, "reindex_term.txt", "1", System.Text.Encoding.Unicode);
                evsldb = PortableEVSLDBOPerations.GetPortableLDBObject(GlobalOp.sAppPath, GlobalOp.sEXEPath, Util.CurrentUser(GlobalOp.sAppPath), objUtil.GetPortableDrive(objUtil.APPDATA_PATH));

                GlobalOp.sTerminateFile = GlobalOp.sAppPath + "reindex_term.txt";
                GlobalOp.sErrorLog = GlobalOp.sAppPath + GlobalOp.sLocalTemp + "\\ErrorFile_reindex.txt";
                GlobalOp.sArgsFile = "ReindexArgs.txt";
                op.reindex = true;
                evsGlobals.sPortablePath = objUtil.GetPortablePath(GlobalOp.sAppPath);

                // Wires the chain: engine output goes to ps_ReindexOutputReceived, which passes
                // each record to DB_RecreateDatabase through ReindexOutputReceived; both are
                // attached before the run starts so that no record arrives without a handler.
                objPS.AuthListOutputReceived += ps_ReindexOutputReceived;
                ReindexOutputReceived += evsldb.DB_RecreateDatabase;
                // Sync-enabled profiles reindex with the sync account's credentials.
                if (objUtil.IsSyncEnabled(GlobalOp.sUsername))
                {
                    username = GlobalOp.sSyncUsername;
                    pswd = GlobalOp.sSyncPassword;
                }
                else
                {
                    username = GlobalOp.sUsername;
                    pswd = GlobalOp.sPassword;
                }
                // Dedup servers open the reindex database with the given serverRoot; others open
                // it without it.
                if (!UtilDedup.Instance.IsDedupServer)
                {
                    evsldb.DB_InitializeDB(GlobalOp.sAppPath, username, DBOpType.Open_ReindexDB);
                }
                else
                {
                    evsldb.DB_InitializeDB(GlobalOp.sAppPath, username, DBOpType.Open_ReindexDB, serverRoot);
                }
                // Reset just before the run so a completion flag left by an earlier call on this
                // instance cannot end the wait at once.
                IsReindexComplete = false;
                EVSAPIParameters evsAPIParameters = new EVSAPIParameters();
                evsAPIParameters.IntialiseEVSAPIParameters(
                                                evsGlobals, op, srchType, renDetails,
                                                username, pswd, GlobalOp.sTerminateFile, string.Empty,
                                                GlobalOp.sPortablePath, GlobalOp.sOutputLog, GlobalOp.sErrorLog, string.Empty,
                                                GlobalOp.sArgsFile, string.Empty, string.Empty, string.Empty,
                                                OptnArgs, GlobalOp.sPvtKey, 0, false,
                                                0, true, string.Empty, GlobalOp.sAppPath, "reindex", UserDetails.GetUserDetailsObj().bIsRsyncUser,
                                                string.Empty, string.Empty, true, string.Empty, string.Empty, 0, GlobalOp.bIsLocalBackup,
                                                Util.CurrentUser(GlobalOp.sAppPath), false, UtilDedup.Instance.IsDedupServerUser(username), UtilDedup.Instance.IsDedupServerEnabledUser(username),
                                                false, false, string.Empty, false, false, false
                                            );
                // The server root passed to the engine is the portable disk's ID, not the
                // serverRoot argument.
                evsAPIParameters.ServerRoot = evsGlobals.PortableDiskID;
                // The run goes to the thread pool so that this thread can poll both the flag and
                // the task.
                Task<bool> reindexRun = Task.Run(() => objPS.EVS_API_EXECUTE(evsAPIParameters, false));

                // Blocks the calling thread until ps_ReindexOutputReceived sees the handler report
                // completion, or until the run ends (EVS_API_EXECUTE returns once the engine has
                // exited), so a run that fails without a completion record ends the wait too.
                while (!IsReindexComplete && !reindexRun.IsCompleted)
                {
                    // Polls every 20 ms; an exception from the run itself stays inside reindexRun
                    // and is not rethrown here.
                    Task.Delay(20).Wait();
                }
            }
            catch (Exception ex)
            {
                // Setup errors are traced and swallowed, so the caller gets no sign of failure.
                objUtil.Write_UITrace("Error in WriteLog.DbRecreation: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Invoking a multicast delegate returns the last handler's result, so with several
        /// subscribers only the last one decides completion.
        /// </summary>
        private delegate bool ReindexOutputHandler(string sRecord);
        private event ReindexOutputHandler ReindexOutputReceived;

        /// <summary>
        /// Ignores empty records and passes any other record to the subscribed handler; a true
        /// result marks the reindex complete. The event is invoked without a null check, so it
        /// needs a subscriber, which DBRecreation attaches before the run.
        /// </summary>
        private void ps_ReindexOutputReceived(string sRecord)
        {
            if (!string.IsNullOrEmpty(sRecord))
            {
                if (ReindexOutputReceived(sRecord))
                {
                    IsReindexComplete = true;
                }
            }
        }

        /// <summary>
        /// Writes the Delete log for removed backup versions: each item becomes a version line,
        /// with the session copy showing the parsed time from backupVersionInfo and the XML copy
        /// showing the raw item.
        /// </summary>
        public bool WriteLogForWimDelete(IDComponent.Utility.Util objUtil, GlobalOperation m_GlobalOp, DateTime strSartTime, List<string> deleteditems, bool issuccess, Dictionary<string, string> backupVersionInfo)
        {
            try
            {
                // Overwrites the caller's OpType so that CreateHeader adds the delete lines; the
                // change stays on m_GlobalOp after return.
                m_GlobalOp.OpType = "Delete";
                foldername = "Delete";
                string _comp = objUtil.GetCompName(m_GlobalOp.sUsername.Trim());
                string sXMLFileName = "";
                string FileName = "";
                IDComponent.Utility.Util.CreateTimeStampFile(ref FileName);
                IDComponent.Utility.Util.CreateXMLTimeStampFile(FileName, ref sXMLFileName);
                CreateHeader(m_GlobalOp, objUtil, FileName, sXMLFileName, strSartTime);
                foreach (var item in deleteditems)
                {
                    string backupischeduledenabled = string.Empty;
                    string updatedPath = string.Empty;
                    // A found non-empty value is parsed into the version text; a found empty value
                    // falls back to the item; a missing key leaves updatedPath empty, so the
                    // session line ends right after the version label.
                    if (backupVersionInfo.TryGetValue(item, out backupischeduledenabled))
                    {
                        if (!string.IsNullOrEmpty(backupischeduledenabled))
                        {
                            updatedPath = IDComponent.Utility.Util.GetParsedDateTime(backupischeduledenabled);
                        }
                        else
                        {
                            updatedPath = item;
                        }

                    }
                    objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + IDComponent.Utility.Util.CurrentUser(m_GlobalOp.sAppPath) + "\\Session\\" + foldername + "\\", FileName,
                         LocalizationUtility.GetLocalizationString("BACKUPTYPE_BACKUP") + " " + LocalizationUtility.GetLocalizationString("MSG_EMAIL_VERSION") + updatedPath, true, true, 3, Encoding.Unicode);
                    objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\logs\\" + m_GlobalOp.sUsername + "\\" + _comp + "\\log\\",
                        sXMLFileName, LocalizationUtility.GetLocalizationString("BACKUPTYPE_BACKUP") + " " + LocalizationUtility.GetLocalizationString("MSG_EMAIL_VERSION") + item, true, true, 3, Encoding.Unicode);

                }
                // The total line goes under the current profile name's Session folder; the XML log
                // gets no total line.
                objUtil.File_WriteAppend(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + "\\Session\\" + foldername + "\\", FileName,
                    LocalizationUtility.GetLocalizationString("MSG_LOG_TOTL_ITEMS") + deleteditems.Count.ToString(), true, true, 0, Encoding.Unicode);

                // The summary row reports success or failure from issuccess, with the item count
                // as the total.
                objUtil.WriteToXMLFile(strSartTime, DateTime.Now, m_GlobalOp.sUsername, FileName, issuccess ? (int)Util.OpertionStatus.ST_SUCCESS : (int)Util.OpertionStatus.ST_FAILURE
                    , deleteditems.Count, 0, 0, 0, foldername, "string", true, true);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, a null backupVersionInfo among them, is traced and reported as
                // false.
                objUtil.Write_Trace("error in WriteLogForWimDelete : " + ex.Message);
                return false;
            }
        }

    }
}
