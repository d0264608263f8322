/*
 * Fetches the account's storage quota for the tray. It runs the backup engine on a worker thread,
 * parses the engine's output file and records the figures in per-user profile INI files.
 * cont_GetQuota picks a file-based or a live quota query based on the minutes since the last
 * file-based query. It also loads the password and private key into fields before starting
 * EVSExecute. EVSExecute resolves fresh argument, terminate, output and error file names and keeps
 * the output name in sOutFile_GetQuota, which cont_GetQuota reads only after the worker ends.
 * XMLParsing extracts the quota values from that output, and WriteQuotaToINI stores them as bytes
 * and megabytes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Net.NetworkInformation;

using IDComponent;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDComponent.Scheduler;
using IDComponent.BackupRestore;
using IDComponent.Localization;
using UserControls;
using UserControls.Utility;

namespace BackupTray.Forms
{
    class EVSGetTrayQuota
    {
        /// <summary>
        /// Set to true by XMLParsing once a reply with the expected markers is found; nothing in
        /// this class sets it back to false.
        /// </summary>
        bool bQuotaSuccess = false;
        /// <summary>
        /// Holds the localized status text chosen by QuatoFromFile, with an English fallback when
        /// the lookup returns nothing.
        /// </summary>
        string strResourceValue = string.Empty ;
        string sVerificationCheck = string.Empty;

        #region Mehtods

        /// <summary>
        /// These four resource values are read in the constructor and combined as sAppPath +
        /// IBCOMMON + "\\" to locate the common and per-user profile INI files.
        /// </summary>
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;

        private string sAppPath = string.Empty;
        private string sExePath = string.Empty;
        private string sUserName = string.Empty;
        /// <summary>
        /// sPassword and sPvtKey are filled by cont_GetQuota before the worker starts; EVSExecute
        /// and IsRsyncUser read them, so they stay empty if those methods run before that load.
        /// </summary>
        private string sPassword = string.Empty;
        private string sPvtKey = string.Empty;

        /// <summary>
        /// Compared against "4" in IsRsyncUser.
        /// </summary>
        private string IDRIVEAPPLICATION = string.Empty;
        /// <summary>The output file EVSExecute named for the engine (OutputFile_GetQuota, _1, _2, ... when taken).</summary>
        private string sOutFile_GetQuota = string.Empty;

        /// <summary>
        /// Created in the constructor from the same paths; cont_GetQuota declares its own local
        /// Util, so the trace and profile calls made there go through that instance instead.
        /// </summary>
        Util objUtil;
        public EVSGetTrayQuota(string sUser_Name, string sApp_Path, string sExe_Path)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(LocalizationResourceManager.Instance.UserChosenLanguage);
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");

            IDRIVEAPPLICATION = ResourceDictionary.Resources.GetResource("Id");

            sUserName = sUser_Name;
            sAppPath = sApp_Path;
            sExePath = sExe_Path;
            objUtil = new Util(sAppPath, sExePath);
        }

        /// <summary>
        /// When bQuotaFrom is false on entry, neither getquotasizefrom nor getquotasize is assigned
        /// here, so strucOptType keeps the values from its constructor.
        /// </summary>
        public void cont_GetQuota(bool bQuotaFrom)
        {
            GlobalType.OperationTypes strucOptType;
            GlobalType.SearchMethods strucSearch;
            GlobalType.RenameDetail strucRename;
            Thread t = null;
            EVSGlobals objGlobal = new EVSGlobals();
            strucSearch = new GlobalType.SearchMethods();
            strucRename = new GlobalType.RenameDetail();
            strucOptType = new GlobalType.OperationTypes();

            Parser objParse = new Parser();
            Util objUtil = new Util(sAppPath, sExePath);

            AttributeDetails attribs = new AttributeDetails();
            if (bQuotaFrom)
            {
                // Example: a stamp 3 minutes old gives 3, which is below 5, so the live
                // --get-quota runs and bQuotaFrom becomes false. A 7-minute-old stamp, or a result
                // of 0, runs the file-based query and refreshes the stamp.
                double dLastUpdatedTimeDifferent = -1;
                dLastUpdatedTimeDifferent = GetQutoafromTimeDifferent(sUserName, objUtil);
                if (dLastUpdatedTimeDifferent >= 5 || dLastUpdatedTimeDifferent == 0)
                {
                    objUtil.Write_Trace("--quota-fromfile will be executed from Tray");
                    // Stamp layout is month and day as two digits, a four-digit year, then hour,
                    // minute and second without padding, all slash separated;
                    // GetQutoafromTimeDifferent splits it back in that order.
                    objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, sUserName + "_QuotaFrom", DateTime.Now.Month.ToString("00") + "/" + DateTime.Now.Day.ToString("00") + "/" + DateTime.Now.Year.ToString("0000") + "/" + DateTime.Now.Hour + "/" + DateTime.Now.Minute + "/" + DateTime.Now.Second);
                    strucOptType.getquotasizefrom = true;
                    strucOptType.getquotasize = false;
                }
                else
                {
                    // Resetting the flag matters because it is passed on to XMLParsing, which
                    // picks the get-quota reply format when it is false.
                    bQuotaFrom = false;
                    strucOptType.getquotasizefrom = false;
                    strucOptType.getquotasize = true;
                    objUtil.Write_Trace("--get-quota will be executed from Tray");
                }
            }
            string sCrypt = String.Empty;
            // The encrypted password is read from <app><IBCOMMON>\<user>\<user>.txt; only the
            // folder part uses the trimmed user name.
            objUtil.Read_File(sAppPath + IBCOMMON + "\\" + sUserName.Trim() + "\\", sUserName + ".txt", ref sCrypt);
            sPassword = Util.DecryptPwd(sCrypt);
            objUtil.GetPvtKey(sUserName, ref sPvtKey);

            try
            {
                // The engine call runs off the calling thread. Its only result is the output file
                // it writes, named in sOutFile_GetQuota.
                t = new Thread(() =>
                {
                    EVSExecute(objGlobal, strucOptType, strucSearch, strucRename);
                });
                t.Start();

                // Polls every 2 ms and pumps window messages with DoEvents, so the tray keeps
                // handling messages while the worker is alive; a plain Join would block the
                // message loop.
                do
                {
                    System.Threading.Thread.Sleep(2);
                    Application.DoEvents();
                }
                while (t.IsAlive);

                string sOutput = String.Empty;
                // This is read only after the worker has finished, from the output file name
                // that EVSExecute resolved.
                if (objUtil.ReadUTF8file(sAppPath + (Util.CurrentUser(sAppPath) + "\\IDTEMP\\"), sOutFile_GetQuota, ref sOutput, 0))
                {
                    // Empty output skips parsing, so the INI quota values keep whatever they held
                    // before.
                    if (sOutput != "")
                    {
                        XMLParsing(objUtil, sOutput, ref attribs, bQuotaFrom);
                    }
                }
                // Clears the PTRY_ and PTRYTIME_ entries for this user after every attempt that
                // reaches this point, including one with empty output; an exception thrown earlier
                // skips both writes.
                objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, ("PTRY_" + sUserName), "0");
                objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, ("PTRYTIME_" + sUserName), "");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("cont_GetQuota (Tray): " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the engine parameters and runs the engine synchronously on the worker thread.
        /// Errors are traced with ex.ToString(), so the stack trace is kept.
        /// </summary>
        private void EVSExecute(EVSGlobals objGlobal, GlobalType.OperationTypes strucOptType, GlobalType.SearchMethods strucSearch, GlobalType.RenameDetail strucRename)
        {
            string sFileName__Quota = string.Empty;
            try
            {
                // Each name comes back from VerifyAndReassignFileName and may differ from the base
                // name. The returned value is what has to be handed to the engine and read back
                // later.
                objUtil.VerifyAndReassignFileName(sAppPath, "Quota_Args", ".txt", out sFileName__Quota);
                string sFile1_Quota = sFileName__Quota;

                sFileName__Quota = "";
                objUtil.VerifyAndReassignFileName(sAppPath, ("GetQuota_term_" + Util.CurrentUser(sAppPath)), ".txt", out sFileName__Quota);
                string sFile2_GetQuota = sFileName__Quota;

                string sJobPath_GetQuota = (Util.CurrentUser(sAppPath) + "\\IDTEMP");

                sFileName__Quota = "";
                objUtil.VerifyAndReassignFileName(sAppPath, "OutputFile_GetQuota", ".txt", out sFileName__Quota);
                // Stored in a field instead of a local because cont_GetQuota needs this resolved
                // name after the thread finishes.
                sOutFile_GetQuota = sFileName__Quota;

                sFileName__Quota = "";
                objUtil.VerifyAndReassignFileName(sAppPath, "ErrorFile_GetQuota", ".txt", out sFileName__Quota);
                string sErrFile_GetQaouta = sFileName__Quota;

                EVSOperations objEvsProcess_Quota = new EVSOperations(sAppPath, sExePath, false);
                GlobalType.SearchMethods strucSrchMethods = new GlobalType.SearchMethods();
                GlobalType.RenameDetail strucRename_Quota = new GlobalType.RenameDetail();

                EVSAPIParameters objAPIParamtrs_Quota = new EVSAPIParameters();
                // All arguments are positional, so any change must follow the parameter order of
                // IntialiseEVSAPIParameters. The search and rename structs passed here are the
                // fresh ones built just above, not the caller's.
                objAPIParamtrs_Quota.IntialiseEVSAPIParameters(objGlobal, strucOptType, strucSrchMethods, strucRename_Quota, sUserName, sPassword, sFile2_GetQuota, "", "", sOutFile_GetQuota, sErrFile_GetQaouta, "", sFile1_Quota, "", sJobPath_GetQuota, "", "", sPvtKey, 1, false, 0, true, "", "", "mdt-check", false, "443", "", false, "", "", 0, false, Util.CurrentUser(sAppPath), false, UtilDedup.Instance.IsDedupServerUser(sUserName), UtilDedup.Instance.IsDedupServerEnabledUser(sUserName), false, false, "", false, false, false);

                objEvsProcess_Quota.EVS_API_EXECUTE(objAPIParamtrs_Quota, false, null);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("EVSExecute (Tray): " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns true only when IDRIVEAPPLICATION is "4" and reading ACCTYPE from the server
        /// profile succeeds with the value "IBWIN". A failed read, another value or an exception
        /// all give false. It needs sPassword already loaded.
        /// </summary>
        bool IsRsyncUser()
        {
            string sPlanType = string.Empty;

            try
            {
                if ((IDRIVEAPPLICATION == "4") && objUtil.ReadServerProfile(sAppPath + IBCOMMON + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", sUserName, sPassword, ref sPlanType))
                {
                    if (sPlanType != "" && sPlanType == "IBWIN")
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("IsRsyncUser (Tray): " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns true only when both ProxyName and ProxyPort in the Proxy section of
        /// IBWINIDRIVEINI are non-empty; any exception counts as no proxy.
        /// </summary>
        public bool GetProxyStatus()
        {
            string sValue = "";
            string sPort = "";
            try
            {
                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyName", ref sValue);
                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyPort", ref sPort);
                if (sValue != "" && sPort != "")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Handles two reply formats chosen by bQuotafrom. Each value is cut from just after its
        /// attribute prefix up to the next double quote. Any exception, such as a missing closing
        /// quote, is traced and stops the parsing.
        /// </summary>
        void XMLParsing(Util objUtil, string str, ref AttributeDetails attribs, bool bQuotafrom)
        {
            string sTempUsedQuota = "";
            try
            {
                if (!bQuotafrom)
                {
                    if ((str.IndexOf("SUCCESS") > 0))
                    {
                        bQuotaSuccess = true;
                        int indxTotQt = 0;
                        // Example: in totalquota="1073741824" the index moves past the
                        // 12-character prefix, the next quote marks the end, and the substring
                        // "1073741824" is stored as TQUOTA.
                        indxTotQt = str.IndexOf("totalquota=\"");
                        if (indxTotQt >= 0)
                        {
                            indxTotQt += "totalquota=\"".Length;
                            int indxEnd = str.IndexOf("\"", indxTotQt);
                            string sTotalQuota = str.Substring(indxTotQt, (indxEnd - indxTotQt));
                            if (sTotalQuota != "")
                            {
                                attribs.fTotalQuota = sTotalQuota;
                                objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", sTotalQuota);
                            }
                        }
                        indxTotQt = 0;
                        indxTotQt = str.IndexOf("usedquota=\"");
                        if (indxTotQt >= 0)
                        {
                            indxTotQt += "usedquota=\"".Length;
                            int indxEnd = str.IndexOf("\"", indxTotQt);
                            string sTotalQuota = str.Substring(indxTotQt, (indxEnd - indxTotQt));
                            if (sTotalQuota != "")
                            {
                                attribs.fUsedQuota = sTotalQuota;
                            }
                        }
                        // A stored EVSUSEDQUOTA that is non-empty and not "0" replaces the used
                        // quota parsed from the reply before it is written.
                        objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "EVSUSEDQUOTA", ref sTempUsedQuota);
                        if (sTempUsedQuota != "" && sTempUsedQuota != "0")
                        {
                            attribs.fUsedQuota = sTempUsedQuota;
                        }
                        WriteQuotaToINI(attribs.fUsedQuota);
                    }
                }
                else
                {
                    // The file-based reply is accepted only when both quota_used and files_count
                    // appear in it.
                    if ((str.IndexOf("quota_used") > 0) && (str.IndexOf("files_count") > 0))
                    {
                        bQuotaSuccess = true;
                        int indxTotQt = 0;
                        indxTotQt = str.IndexOf("quota_used=\"");
                        if (indxTotQt >= 0)
                        {
                            indxTotQt += "quota_used=\"".Length;
                            int indxEnd = str.IndexOf("\"", indxTotQt);
                            string sTotalQuota = str.Substring(indxTotQt, (indxEnd - indxTotQt));
                            // Text after the last space is dropped, e.g. "52428800 B" becomes
                            // "52428800"; a value without a space makes Substring throw, which the
                            // catch block traces.
                            sTotalQuota = sTotalQuota.Substring(0, sTotalQuota.LastIndexOf(" "));
                            sTotalQuota = sTotalQuota.Trim();
                            if (sTotalQuota != "")
                            {
                                attribs.fUsedQuota = sTotalQuota;
                            }
                        }
                        string sTempTotalQouta = "";
                        objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref sTempTotalQouta);
                        objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "EVSUSEDQUOTA", ref sTempUsedQuota);
                        // Written before the stored values are applied, so the INI gets the parsed
                        // used quota while attribs ends up with the stored TQUOTA and EVSUSEDQUOTA
                        // values when those are present.
                        WriteQuotaToINI(attribs.fUsedQuota);
                        if (sTempTotalQouta != "")
                        {
                            attribs.fTotalQuota = sTempTotalQouta;
                        }
                        if (sTempUsedQuota != "" && sTempUsedQuota != "0")
                        {
                            attribs.fUsedQuota = sTempUsedQuota;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("XMLParsing (Tray): " + ex.Message);
            }
        }

        /// <summary>
        /// Reads TQUOTA, QUOTALIMIT and USPACEBYTES from the user's server INI. It fills attribs
        /// only when both used and total are present. Otherwise it picks a status text for
        /// strResourceValue depending on IsRsyncUser.
        /// </summary>
        private void QuatoFromFile()
        {
            string sTempUsedQuota = "";
            string ALLOWANCE = "";
            string sTempTotalQouta = "";
            AttributeDetails attribs = new AttributeDetails();

            try
            {
                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref sTempTotalQouta);
                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "QUOTALIMIT", ref ALLOWANCE);
                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref sTempUsedQuota);

                if (sTempUsedQuota != "" && sTempTotalQouta != "")
                {
                    attribs.fTotalQuota = sTempTotalQouta;
                    attribs.fUsedQuota = sTempUsedQuota;
                }
                else if (IsRsyncUser())
                {
                    // An empty stored total leaves strResourceValue unchanged for this branch.
                    if (!String.IsNullOrEmpty(sTempTotalQouta))
                    {
                        strResourceValue = LocalizationUtility.GetLocalizationString("MSG_OF");
                        strResourceValue = String.IsNullOrEmpty(strResourceValue) ? " of " : strResourceValue;
                    }
                }
                else
                {
                    strResourceValue = LocalizationUtility.GetLocalizationString("MSG_CALC_QUOTA");
                    strResourceValue = String.IsNullOrEmpty(strResourceValue) ? "Click to calculate used quota" : strResourceValue;
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("QuatoFromFile (Tray): " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the raw used bytes in USPACEBYTES, then the used and total sizes in megabytes as
        /// UsedSpace and TotalSpace. A value that fails to parse throws and skips the remaining
        /// writes.
        /// </summary>
        private void WriteQuotaToINI(string usedQuota)
        {
            string sTempTotalQouta = "";

            try
            {
                objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", usedQuota);
                long dUsedSpaceMB = long.Parse(Util.ConvertToType("int64", usedQuota));
                if (dUsedSpaceMB != 0)
                {
                    // Integer division truncates: 52428800 / 1024 / 1024 gives 50, and 1500000
                    // gives 1.
                    dUsedSpaceMB = dUsedSpaceMB / 1024 / 1024;
                }
                objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "UsedSpace", dUsedSpaceMB.ToString());

                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref sTempTotalQouta);
                // The total is re-read from TQUOTA instead of being passed in, so it reflects
                // whatever XMLParsing last wrote there.
                long dTotalSpaceMB = long.Parse(Util.ConvertToType("int64", sTempTotalQouta));
                if (dTotalSpaceMB != 0)
                {
                    dTotalSpaceMB = dTotalSpaceMB / 1024 / 1024;
                }
                objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\" + sUserName, IBWINSERVERINI, ELMERAIDRIVE, "TotalSpace", dTotalSpaceMB.ToString());
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("WriteQuotaToINI (Tray): " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the minutes since the stored _QuotaFrom stamp. When the stamp is missing or too
        /// short it writes the current time and returns 0, and any exception also returns 0, so
        /// callers treat 0 as a due query.
        /// </summary>
        public double GetQutoafromTimeDifferent(string sUserName, Util objUtil)
        {
            TimeSpan dtDiff;
            string sLastDateTime = "";
            DateTime dtStart;
            string[] sLastDateTime_Splite = null;
            try
            {
                objUtil.ReadUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, sUserName + "_QuotaFrom", ref sLastDateTime);
                if (sLastDateTime != "")
                {
                    sLastDateTime_Splite = sLastDateTime.Split("/".ToCharArray());
                    if (sLastDateTime_Splite.Length >= 5)
                    {
                        // Split fields are month, day, year, hour, minute, second, rearranged into
                        // the DateTime(year, month, day, hour, minute, second) order.
                        dtStart = new DateTime(int.Parse(Util.ConvertToType("Int32", sLastDateTime_Splite[2])), int.Parse(Util.ConvertToType("Int32", sLastDateTime_Splite[0])), int.Parse(Util.ConvertToType("Int32", sLastDateTime_Splite[1])), int.Parse(Util.ConvertToType("Int32", sLastDateTime_Splite[3])), int.Parse(Util.ConvertToType("Int32", sLastDateTime_Splite[4])), int.Parse(Util.ConvertToType("Int32", sLastDateTime_Splite[5])));

                        // The current time is rebuilt without milliseconds, so the difference
                        // counts whole seconds; e.g. 7 minutes 30 seconds gives 7.5.
                        dtDiff = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second) - dtStart;
                        return dtDiff.TotalMinutes;
                    }
                    else
                    {
                        objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, sUserName + "_QuotaFrom", DateTime.Now.Month.ToString("00") + "/" + DateTime.Now.Day.ToString("00") + "/" + DateTime.Now.Year.ToString("0000") + "/" + DateTime.Now.Hour + "/" + DateTime.Now.Minute + "/" + DateTime.Now.Second);
                        return 0;
                    }
                }
                else
                {
                    objUtil.WriteUserProfile(sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, sUserName + "_QuotaFrom", DateTime.Now.Month.ToString("00") + "/" + DateTime.Now.Day.ToString("00") + "/" + DateTime.Now.Year.ToString("0000") + "/" + DateTime.Now.Hour + "/" + DateTime.Now.Minute + "/" + DateTime.Now.Second);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("GetQutoafromTimeDifferent (Tray): " + ex.Message);
                return 0;
            }
        }

        public void RSyncQuotaDisplay(string method, string usedQuota)
        {
        }
        #endregion
    }

}
