/*
 * Runs a "getdbtype" operation through ExecuteThread and turns its output into per-user profile
 * flags. The constructor resolves four resource names and builds the Util instance that every
 * method then depends on. UpdateDBStatus reads the whole output file to set the optimized-DB and
 * compression flags. UpdateFastRestoreStatus runs the same operation, takes the last meaningful
 * output line and a size threshold from the drive INI, and sets the fast-restore search flag. Both
 * share sVerificationCheck, and when it matches the localized encryption-verification failure, a
 * private-key view is raised through Logout.
 */
using IDComponent.Utility;
using System;
using System.Diagnostics;

namespace BriveDor.ViewModels.EVSOperations
{
    internal class EVSDBStatus
    {
        /// <summary>
        /// Created only in the constructor, so every method (including Write_UITrace) relies on the
        /// constructor having completed.
        /// </summary>
        Util objUtil;
        private string strResourceValue = "";
        delegate void valueDelegate();
        delegate void changeLabel();
        /// <summary>
        /// Passed by ref to ThreadInterface in both update methods; it is a field, so its value
        /// carries over between calls rather than being cleared per run.
        /// </summary>
        string sVerificationCheck = "";
        /// <summary>
        /// These hold the values resolved from the resource dictionary, and are used as INI file
        /// and section arguments when reading and writing profile values.
        /// </summary>
        string IBWINSERVERINI = "";
        string IBWINIDRIVEINI = "";
        string ELMERAIDRIVE = "";
        string IBCOMMON = "";
        public EVSDBStatus()
        {
            IBWINSERVERINI   = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI   = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE    = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON         = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            Client.Utility.GlobalOperation objGlobalOp = new Client.Utility.GlobalOperation();
            // The profile name has special characters stripped before Util receives it, together
            // with the log and executable paths.
            objUtil = new Util(objGlobalOp.sLogPath, objGlobalOp.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// This method retrieves the DbType from DB and update the UserProfie properties.
        /// If Error occured during retrieval of DbType, then Exception message is written to the trace log
        /// </summary>
        public void UpdateDBStatus()
        {
            try
            {
                // Reset up front so a failed run, unreadable output or empty output leaves the
                // in-memory flag as not optimized.
                Client.Utility.UserDetails.IsOptimizedDB = false;
                GlobalType.SearchMethods srchMethod = default(GlobalType.SearchMethods);
                GlobalType.RenameDetail Rnm_item = default(GlobalType.RenameDetail);
                Client.ClientEVSOperations.ExecuteThread ExecThread = new Client.ClientEVSOperations.ExecuteThread();
                Client.Utility.GlobalOperation m_GlobalOp = new Client.Utility.GlobalOperation();
                Client.Utility.Parser objParser = new Client.Utility.Parser();

                m_GlobalOp.OpType = "getdbtype";
                string DBTypeArgsFile = "";
                // Each VerifyAndReassignFileName call returns through its out parameter the file
                // name to use for a base name and extension under the app path; the same local is
                // cleared and reused for every file.
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "DBType_Args", ".txt", out DBTypeArgsFile);
                m_GlobalOp.sArgsFile = DBTypeArgsFile;
                m_GlobalOp.nTotRetryCount = 4;
                m_GlobalOp.pWinProcess = Process.GetCurrentProcess();
                DBTypeArgsFile = "";
                // The terminate file name embeds the current user, keeping it distinct per user.
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "DBType_term_" + Util.CurrentUser(m_GlobalOp.sAppPath), ".txt", out DBTypeArgsFile);
                m_GlobalOp.sTerminateFile = DBTypeArgsFile;
                // sLocalTemp is relative; the output file is later located at
                // sAppPath\sLocalTemp\sOutData.
                m_GlobalOp.sLocalTemp = Util.CurrentUser(m_GlobalOp.sAppPath) + "\\IDTEMP";
                DBTypeArgsFile = "";
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "OutputFile_DBType", ".txt", out DBTypeArgsFile);
                m_GlobalOp.sOutputLog = DBTypeArgsFile;
                DBTypeArgsFile = "";
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "ErrorFile_DBType", ".txt", out DBTypeArgsFile);
                m_GlobalOp.sErrorLog = DBTypeArgsFile;

                Write_UITrace("EVSDBStatus.UpdateDBStatus: ");

                // On success the output file is parsed; on failure, only a non-empty verification
                // message triggers the handling below.
                if (ExecThread.ThreadInterface(m_GlobalOp, srchMethod, Rnm_item, ref sVerificationCheck, false, null))
                {
                    string outStr = "";
                    Client.Utility.AttributeDetails attrb = new Client.Utility.AttributeDetails();
                    // Reads the output file as UTF-8 into outStr; if the read fails or returns
                    // empty text, neither profile key is written.
                    if (objUtil.ReadUTF8file(m_GlobalOp.sAppPath + "\\" + m_GlobalOp.sLocalTemp + "\\", ExecThread.sOutData, ref outStr, 0))
                    {
                        if (!string.IsNullOrEmpty(outStr))
                        {
                            bool isNewDB = IsNewDB(m_GlobalOp, objUtil, outStr, ref attrb);

                            Client.Utility.UserDetails.IsOptimizedDB = isNewDB;

                            // Compression is detected by the literal text n_acc="1" anywhere in
                            // the output, so output containing it writes "1" and anything else
                            // (for example n_acc="0") writes "0".
                            bool isCompressionEnabled = (outStr.Contains(@"n_acc=""1""")) ? true : false;

                            objUtil.WriteUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + m_GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IsCompressionEnabled", (isCompressionEnabled) ? "1" : "0");

                            #region added check to avoid reset of IsOptimizeDB while in dedup mode
                            // On a dedup server the IsOptimizedDB profile key is left as it was,
                            // although the in-memory flag above is still updated.
                            if (!IDComponent.Utility.UtilDedup.Instance.IsDedupServer)
                            {
                                objUtil.WriteUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + m_GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IsOptimizedDB", (isNewDB) ? "1" : "0");
                            }
                            #endregion
                        }
                    }
                }
                else if (sVerificationCheck != "")
                {
                    Write_UITrace(sVerificationCheck);
                    // The message is lowercased but the localized string is not, so the match
                    // succeeds only when the localized text is itself lowercase.
                    if (sVerificationCheck.ToLowerInvariant() == IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"))
                    {
                        BriveDor.ViewModels.LoginProcess.Logout objLogout = new BriveDor.ViewModels.LoginProcess.Logout();
                        objLogout.RaiseShowPvtKeyView();
                    }
                    // Falls back to the English text when the localized value is missing or empty.
                    strResourceValue = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_CALC_QUOTA");
                    strResourceValue = string.IsNullOrEmpty(strResourceValue) ? "Click to calculate used quota" : strResourceValue;
                }
            }
            catch (Exception exe)
            {
                Write_UITrace("Error in EVSDBStatus.UpdateDBStatus: " + exe.Message);
            }
        }

        /// <summary>
        /// Verifying whether the output reports a new (optimized) database
        /// </summary>
        private bool IsNewDB(Client.Utility.GlobalOperation m_GlobalOp, Util objUtil, string str, ref Client.Utility.AttributeDetails attribs)
        {
            try
            {
                // A match only counts when "new db" is not at the very start; for "new db ..."
                // IndexOf gives 0 and the result is false, while "x new db" gives 2 and true.
                if (str.ToLower().IndexOf("new db") > 0)
                {
                    return true;
                }
            }
            catch (Exception exe)
            {
                Write_UITrace("Error in EVSDBStatus.XMLParsing: " + exe.Message);
            }
            return false;
        }
        /// <summary>
        /// This method retrieves the Fastrestore search db option status.
        /// If Error occured during retrieval of Fastrestore search db option , then Exception message is written to the trace log
        /// </summary>
        public void UpdateFastRestoreStatus()
        {
            // Declared outside the try so its sLogPath is available for the profile read that
            // starts the method.
            Client.Utility.GlobalOperation m_GlobalOp = new Client.Utility.GlobalOperation();
            try
            {
                string strTempFastRestoreDBSize = string.Empty;
                long ullFastRestoreDBSize = 0;

                // This size threshold is read from the drive INI under the log path, not from the
                // per-user folder used for the output flags.
                objUtil.ReadUserProfile(m_GlobalOp.sLogPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "FAST_RESTORE_DB_SIZE", ref strTempFastRestoreDBSize);
                if(string.IsNullOrWhiteSpace(strTempFastRestoreDBSize))
                {
                    // 1024*1024*1024 = 1073741824, which fits in int; the default is written back
                    // so later calls read a value instead of recomputing it.
                    strTempFastRestoreDBSize = (1024*1024*1024).ToString(); // as per back-end equals to 1 GB
                    objUtil.WriteUserProfile(m_GlobalOp.sLogPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "FAST_RESTORE_DB_SIZE", strTempFastRestoreDBSize);
                }
                // A non-numeric stored value makes Convert.ToInt64 throw; the catch below traces
                // it and no fast-restore flag is written.
                ullFastRestoreDBSize = Convert.ToInt64(strTempFastRestoreDBSize);

                GlobalType.SearchMethods srchMethod = default(GlobalType.SearchMethods);
                GlobalType.RenameDetail Rnm_item = default(GlobalType.RenameDetail);
                Client.Utility.Parser objParser = new Client.Utility.Parser();
                Client.ClientEVSOperations.ExecuteThread ExecThread = new Client.ClientEVSOperations.ExecuteThread();

                m_GlobalOp.OpType = "getdbtype";
                string DBTypeArgsFile = "";
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "DBType_Args", ".txt", out DBTypeArgsFile);
                m_GlobalOp.sArgsFile = DBTypeArgsFile;
                m_GlobalOp.nTotRetryCount = 4;
                m_GlobalOp.pWinProcess = Process.GetCurrentProcess();
                DBTypeArgsFile = "";
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "DBType_term_" + Util.CurrentUser(m_GlobalOp.sAppPath), ".txt", out DBTypeArgsFile);
                m_GlobalOp.sTerminateFile = DBTypeArgsFile;
                m_GlobalOp.sLocalTemp = Util.CurrentUser(m_GlobalOp.sAppPath) + "\\IDTEMP";
                DBTypeArgsFile = "";
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "OutputFile_DBType", ".txt", out DBTypeArgsFile);
                m_GlobalOp.sOutputLog = DBTypeArgsFile;
                DBTypeArgsFile = "";
                objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "ErrorFile_DBType", ".txt", out DBTypeArgsFile);
                m_GlobalOp.sErrorLog = DBTypeArgsFile;

                Write_UITrace("EVSDBStatus.UpdateFastRestoreStatus: ");

                if (ExecThread.ThreadInterface(m_GlobalOp, srchMethod, Rnm_item, ref sVerificationCheck, false, null))
                {
                    string lastDataType = "";
                    string connectionStatus = "connection established";

                    // Keeps the last line that is neither blank nor "connection established"
                    // (compared trimmed and case-insensitively); for lines "Connection
                    // Established", "abc", "" the result is "abc". The kept line is stored
                    // untrimmed.
                    foreach(string line in System.IO.File.ReadLines(m_GlobalOp.sAppPath + "\\" + m_GlobalOp.sLocalTemp + "\\" + ExecThread.sOutData))
                    {
                        if(!string.IsNullOrWhiteSpace(line.Trim()) && line.Trim().ToLowerInvariant() != connectionStatus)
                        {
                            lastDataType = line;
                        }
                    }

                    // When no such line exists, IS_FAST_RESTORE_SEARCH is left unchanged.
                    if(lastDataType != "")
                    {
                        objUtil.Write_UITrace("FastRestore Query Result : " + lastDataType);
                        // The decision is delegated to Util using the username, the last output
                        // line and the size threshold read above.
                        bool isFastRestore = objUtil.IsFastRestoreSearchSupported(m_GlobalOp.sUsername, lastDataType, ullFastRestoreDBSize);
                        objUtil.Write_UITrace("isFastRestore Search Enabled = " + isFastRestore.ToString());

                        objUtil.WriteUserProfile(Util.GetLocalPath() + IBCOMMON + @"\" + m_GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IS_FAST_RESTORE_SEARCH", (isFastRestore) ? "1" : "0");
                    }
                }
                else if (sVerificationCheck != "")
                {
                    Write_UITrace(sVerificationCheck);
                    if (sVerificationCheck.ToLowerInvariant() == IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"))
                    {
                        BriveDor.ViewModels.LoginProcess.Logout objLogout = new BriveDor.ViewModels.LoginProcess.Logout();
                        objLogout.RaiseShowPvtKeyView();
                    }
                }
            }
            catch (Exception exe)
            {
                // Unlike UpdateDBStatus, which logs only the message, this concatenates the whole
                // exception, so the trace includes its type and stack.
                objUtil.Write_UITrace("Error in EVSDBStatus.UpdateFastRestoreStatus() : " + exe);
            }
        }
        /// <summary>
        /// write trace of errors
        /// </summary>
        /// <param name="str"></param>
        public void Write_UITrace(string str)
        {
            // Every exception is swallowed so that tracing can never break the update methods that
            // call it from their own catch blocks.
            try
            {
                Client.Utility.GlobalOperation m_GlobalOp = new Client.Utility.GlobalOperation();
                objUtil.Write_UITrace(str);
            }
            catch { }
        }
    }
}
