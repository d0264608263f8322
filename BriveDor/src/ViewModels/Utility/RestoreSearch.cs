/*
 * Runs a restore-side search for m_SearchTxt under m_Path and fills SearchList with
 * SearchResultModel items whose selection events go to the handlers given at construction.
 * cont_Search sets up a GlobalOperation and SearchMethods (search, trash or snapshot mode, start
 * offset, 1000-item limit), resets the terminate files, and runs the search through ExecuteThread.
 * It then takes one of three result paths: reading the rsync output log line by line with its own
 * pattern matching, running a wimlib search command, or reading the engine's output file. Each
 * path parses lines that look like self-closing XML elements into AttributeDetails and turns them
 * into SearchResultModel items. A terminate file holding "3" stops the readers at the checks
 * spread through their loops.
 */
#undef TRACE
#define DEBUG
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using IDComponent;
using IDComponent.Utility;
using AppResource = IDComponent.AppResource;
using BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.ViewModelServices;
using IxteZo.RestoreModel;
using IDUserControlLib.ViewModels.Utility;
using SearchMethods = IDComponent.Utility.GlobalType.SearchMethods;
using RenameDetail = IDComponent.Utility.GlobalType.RenameDetail;

namespace BriveDor.ViewModels.Utility
{
    public class RestoreSearch
    {
        #region Variable and Property

        const int GWL_WNDPROC = (-4);
        const int WM_COPYDATA = 0x4A;//74;

        bool IsOptimizedDb = false;
       
        string strResourceValue;
        /// <summary>
        /// m_FrwdBckButtton comes from the constructor. The rsync fallback in cont_Search runs only
        /// while it is below 2, and a non-zero value lets the readers set m_IsLastPage.
        /// </summary>
        int m_FrwdBckButtton, m_PrvItemCount, m_ItemCount;
        /// <summary>
        /// When true, cont_Search asks for a trash or snapshot listing instead of a normal search.
        /// The constructor forces it to false on a dedup server or an optimized database.
        /// </summary>
        bool m_TrashSearch;
        /// <summary>
        /// Only read in trash mode, where it chooses a snapshot listing over a trash listing.
        /// </summary>
        bool isSnapShotSearch = false;

        public string ServerRoot { get; set; }

        /// <summary>
        /// Each reader replaces this collection rather than clearing it, so callers must read the
        /// property again after every search. In the wimlib and engine paths a stop signal ("3")
        /// leaves the previous results in place.
        /// </summary>
        public ObservableCollection<SearchResultModel> SearchList { get; set; }

        private string m_StartPage = "";
        private string m_SearchTxt = "";
        private string m_Path = "";
        bool m_IsLastPage = false;

        /// <summary>
        /// These hold resource names for the profile INI location that cont_Search reads the
        /// ReCalculate entry from.
        /// </summary>
        string IBWINIDRIVEINI = "";
        string ELMERAIDRIVE = "";
        string IBCOMMON = "";
        public Util objUtil;
        private EVSGlobals objGlobal = null;
        /// <summary>
        /// Attached to the ItemSelected and ItemDeSelected events of every SearchResultModel that
        /// CreateSearchObj builds.
        /// </summary>
        private ItemSelectedEventHandler Add, Remove;

        /// <summary>
        /// Set by the caller before cont_Search. It sends the search down the wimlib branch and
        /// picks the Wimlib portable path.
        /// </summary>
        public bool IsWimlibSearch { get; set; } = false;

        /// <summary>
        /// Passed to GetSelectedWimFileInfo and GetRefWims to choose the wim file and its reference
        /// wims.
        /// </summary>
        public string SelectedWimVersion { get; set; } = null;

        #endregion

        #region Constructors

        public RestoreSearch(string searchtxt, string path, string start, int button, bool trashSearch,
            EVSGlobals objGlbParam, ItemSelectedEventHandler add, ItemSelectedEventHandler remove)
        {
            // Stores the search inputs and resolves the three resource names used later to read
            // the profile INI.
            objGlobal = objGlbParam;
            m_SearchTxt = searchtxt;
            m_Path = path;
            m_StartPage = start;
            m_FrwdBckButtton = button;
            m_PrvItemCount = 0;
            IBWINIDRIVEINI = AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");

            // This GlobalOperation supplies the log path, exe path and username used for the Util
            // instance and the optimized-DB check.
            var globOp = new Client.Utility.GlobalOperation();

            objUtil = new Util(globOp.sLogPath, globOp.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));

            // Trash mode is kept only when the server is not dedup and the user's database is not
            // optimized; otherwise a normal search is forced.
            if (!UtilDedup.Instance.IsDedupServer && !objUtil.IsOptimizedDB(globOp.sUsername))
            {
                m_TrashSearch = trashSearch;
            }
            else
            {
                m_TrashSearch = false;
            }
            Add = add;
            Remove = remove;
        }
        #endregion


        #region Search

        /// <summary>
        /// Callers await it and then read SearchList.
        /// </summary>
        public async System.Threading.Tasks.Task cont_Search(bool IsLocalSearch, string start = "0", string frestype = "", bool FromPrevButton = false)
        {
            Client.ClientEVSOperations.ExecuteThread threadExecute = new Client.ClientEVSOperations.ExecuteThread();
            var GlobalOp = new Client.Utility.GlobalOperation();
            SearchMethods strucSearch = new SearchMethods();
            RenameDetail attributDetails = new RenameDetail();
            Client.Utility.Parser objXmlparser = new Client.Utility.Parser();
            string searchArgsFile = string.Empty;
            string RecontentList = "";
            string strData = string.Empty;
            string exitVal = string.Empty;
            String strUpdArgsFiles = string.Empty;
            string strTemp = string.Empty;
            bool isValidDB = false;
            try
            {
                // Marks the shared operation status as not complete before any work starts.
                ViewModelServices.ViewModelService.GetOperationStatus.IsSearchComplete = false;
                GlobalOp.OpType = "search";
                // VerifyAndReassignFileName returns a file name under sAppPath through its out
                // parameter. The same variable is reused below for the output, error and terminate
                // files, so it is reset to empty before each call.
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "Search_Args", ".txt", out searchArgsFile);
                GlobalOp.sArgsFile = searchArgsFile;
                GlobalOp.nTotRetryCount = 4;
                // A local search identifies the device by its ServerRoot, an online search by its
                // DeviceID. Online searches then fall back to the logged-in user's device id, and
                // finally to a device lookup by username.
                if (ViewModelServices.ViewModelService.Instance.SelectedDeviceInRestore is not null)
                {
                    if (IsLocalSearch)
                    {
                        GlobalOp.deviceID = ViewModelServices.ViewModelService.Instance.SelectedDeviceInRestore.ServerRoot;

                    }
                    else
                    {
                        GlobalOp.deviceID = ViewModelServices.ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                    }
                }
                if (string.IsNullOrEmpty(GlobalOp.deviceID) && !IsLocalSearch)
                {
                    GlobalOp.deviceID = CurrentUserData.DeviceId;
                }
                if (string.IsNullOrEmpty(GlobalOp.deviceID) && !IsLocalSearch)
                {
                    GlobalOp.deviceID = objUtil.GetDeviceInfo(CurrentUserData.Username).DeviceID;
                }
                // Normal search unless in trash mode; in trash mode isSnapShotSearch chooses
                // Snapshot over Trash.
                if (!m_TrashSearch)
                {
                    strucSearch.search = true;
                }
                else
                {
                    if (isSnapShotSearch)
                    {
                        strucSearch.Snapshot = true;
                    }
                    else
                    {
                        strucSearch.Trash = true;
                    }
                }

                // start is the paging offset as text, "0" by default. Convert.ToInt32 throws on
                // non-numeric text, which ends the search in the catch below.
                strucSearch.nStartVal = Convert.ToInt32(start);
                strucSearch.Limit = true;


                strucSearch.nMaxLimit = 1000;
                strucSearch.frestype = frestype;

                searchArgsFile = "";
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "OutputFile_Search", ".txt", out searchArgsFile);
                GlobalOp.sOutputLog = searchArgsFile;
                searchArgsFile = "";
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "ErrortFile_Search", ".txt", out searchArgsFile);
                GlobalOp.sErrorLog = searchArgsFile;
                if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser && !m_Path.EndsWith("/"))
                {
                    GlobalOp.sSourcePath = m_Path + "/" + m_SearchTxt;
                }
                else
                {
                    GlobalOp.sSourcePath = m_Path + m_SearchTxt;
                }
                // The per-user IDTEMP folder; the engine and rsync branches later locate their
                // output files relative to it.
                GlobalOp.sLocalTemp = Util.CurrentUser(GlobalOp.sAppPath) + "\\IDTEMP";
                searchArgsFile = "";
                objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "search_term_" + Util.CurrentUser(GlobalOp.sAppPath),
                    ".txt", out searchArgsFile);
                GlobalOp.sTerminateFile = searchArgsFile;
                // Portable settings apply to application types 2 and 3 and to local or wimlib
                // searches. The portable path ends with the username and a backslash, which the
                // wimlib branch relies on when it takes the parent folder.
                if (Client.Utility.UserDetails.IDRIVEAPPLICATION == 2 ||
                    Client.Utility.UserDetails.IDRIVEAPPLICATION == 3
                    || IsLocalSearch || IsWimlibSearch)
                {
                    GlobalOp.nPortable = Client.Utility.UserDetails.IDRIVEAPPLICATION;

                    if (IsWimlibSearch)
                    {
                        GlobalOp.sPortablePath = objUtil.GetPortablePath(objUtil.APPDATA_PATH, BackupSetType.Wimlib) + GlobalOp.sUsername + "\\";
                    }
                    else
                    {
                        GlobalOp.sPortablePath = objUtil.GetPortablePath(objUtil.APPDATA_PATH, BackupSetType.Backup) + GlobalOp.sUsername + "\\";
                    }
                    if (IsLocalSearch)
                    {
                        GlobalOp.bIsLocalBackup = true;
                    }
                }

                // While numbered files search_term_<user>1.txt, 2.txt and so on exist, each gets
                // "3", as do the unnumbered file and this search's own terminate file, so earlier
                // searches polling them stop. After a one-second pause the own file is reset to
                // "0" so this search's loops keep running.
                int num = 1;
                while (File.Exists("search_term_" + Util.CurrentUser(GlobalOp.sAppPath) + num + ".txt"))
                {
                    WriteTerminateFile("search_term_" + Util.CurrentUser(GlobalOp.sAppPath) + num++ + ".txt", "3");
                }

                WriteTerminateFile("search_term_" + Util.CurrentUser(GlobalOp.sAppPath) + ".txt", "3");
                WriteTerminateFile(GlobalOp.sTerminateFile, "3");
                System.Threading.Thread.Sleep(1000);
                WriteTerminateFile(GlobalOp.sTerminateFile, "0");
                strTemp = "Search done for '" + m_SearchTxt + "'.\r\n";

                // The database counts as valid only when the first "<<"-separated field of the
                // ReCalculate_<user> entry is "1". An empty entry leaves it invalid, which sends
                // rsync users to the line-by-line reader.
                objUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ReCalculate_" + GlobalOp.sUsername, ref RecontentList);
                var args = RecontentList.Split(new string[] { "<<" }, StringSplitOptions.RemoveEmptyEntries);
                if (args != null && args.Length > 0 && args[0].Equals("1"))
                    isValidDB = true;

                // Rsync users run the SSLRST executable; the name is cleared again before the
                // rsync reader runs.
                if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    GlobalOp.sSSLExeName = AppResource.ResourceDictionary.Resources.GetResource("SSLRST");
                }
                else
                {
                    GlobalOp.sSSLExeName = "";
                }
                GlobalOp.OpType = "search";
                this.Write_UITrace("RestoreSearch.cont_Search :  ");
                // The engine result is only consulted if neither the rsync fallback nor the wimlib
                // branch is taken first.
                var result_ = await threadExecute.ThreadInterfaceAsync(GlobalOp, strucSearch, attributDetails, false);

                if (!isValidDB && Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser && m_FrwdBckButtton < 2)
                {
                    GlobalOp.sSSLExeName = "";
                    AddtoListViewForRSync(strUpdArgsFiles, objXmlparser, GlobalOp, strucSearch, threadExecute);
                }
                else if (IsWimlibSearch)
                {
                    // Trimming the trailing backslash from sPortablePath and taking its parent
                    // gives the Wimlib portable root. Local config lives under
                    // <root>\Local\<user>\<ServerRoot>, using the device's ServerRoot on a dedup
                    // server and its DeviceID otherwise.
                    var parentPath = Directory.GetParent(GlobalOp.sPortablePath.TrimEnd('\\')).FullName;
                    string ServerRoot = string.Empty;
                    if (ViewModelServices.ViewModelService.Instance.SelectedDeviceInRestore is not null)
                    {
                        if (UtilDedup.Instance.IsDedupServer)
                        {
                            ServerRoot = ViewModelServices.ViewModelService.Instance.SelectedDeviceInRestore.ServerRoot;
                        }
                        else
                        {
                            ServerRoot = ViewModelServices.ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                        }
                    }    
                    var localConfigPath = Path.Combine(parentPath, "Local", GlobalOp.sUsername, ServerRoot);
                    // This folder receives the temporary private key file used by both the hash
                    // check and the search command.
                    string FolderToWritePvtKeyTempFile = Path.Combine(GlobalOp.sAppPath, objUtil.IBCOMMON, GlobalOp.sUsername, "idwtemp");
                    var wimlibCommand = new IDComponent.Wimlib.WimlibConfigHelper(localConfigPath, objUtil, ViewModels.ViewModelServices.RestoreViewModelService.Instance.SelectedWimRestoreOption);
                    // If the encryption key hash check fails, the method returns with SearchList
                    // untouched.
                    if (!wimlibCommand.VerifyHashForEncKey(FolderToWritePvtKeyTempFile))
                    {
                        return;
                    }
                    var selectedWimFileInfo = wimlibCommand.GetSelectedWimFileInfo(SelectedWimVersion);

                    var wimListCheckCmdFilePaths = Path.Combine(GlobalOp.sAppPath, "Local", "Search", "Output");
                    var SelectedWims = wimlibCommand.GetRefWims(SelectedWimVersion);
                    // With more than one reference wim, the order from GetRefWims is reversed
                    // before it is handed to the search command.
                    if (SelectedWims.Count > 1)
                    {
                        SelectedWims.Reverse();
                    }
                    var searchCommand = new IDComponent.Wimlib.WimlibSearchCommand(selectedWimFileInfo.WimFilePath, selectedWimFileInfo.LastIndex, m_SearchTxt, m_Path, FolderToWritePvtKeyTempFile, strucSearch.nStartVal, strucSearch.nMaxLimit, SelectedWims, FromPrevButton, GlobalOp.sTerminateFile);
                    searchCommand.Execute();
                    // On success, OpType "wimsearch" makes AddtoListView number each item's fRefId
                    // from the start offset. A failed command leaves an empty list.
                    if (searchCommand.IsExecutionSuccess)
                    {
                        GlobalOp.OpType = "wimsearch";
                        strData = "";
                        bool IsRetr = objUtil.ReadUTF8file(searchCommand.OutputPath, "SearchResults.txt", ref strData, 0);
                        objUtil.ReadUTF8file(GlobalOp.sAppPath, GlobalOp.sTerminateFile, ref exitVal);
                        // Results are parsed only if the file was read and no stop was requested.
                        // A failed read without a stop gives an empty list, while a stop keeps the
                        // previous SearchList.
                        if (IsRetr && !exitVal.Equals("3"))
                        {
                            AddtoListView(strData, objXmlparser, GlobalOp, strucSearch);
                        }
                        else
                        {
                            if (!exitVal.Equals("3"))
                            {
                                SearchList = new ObservableCollection<SearchResultModel>();
                            }
                        }
                    }
                    else
                    {
                        SearchList = new ObservableCollection<SearchResultModel>();
                    }
                }
                else if (result_.isExecuted)
                {
                    // Even when the engine ran, a normal search by an rsync user with an invalid
                    // database is read line by line from the output log.
                    if (!isValidDB && Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser && strucSearch.search)
                    {
                        AddtoListViewForRSync(strUpdArgsFiles, objXmlparser, GlobalOp, strucSearch, threadExecute);

                    }
                    else
                    {
                        // The engine names its output file in sOutData, found under sAppPath and
                        // the local temp folder.
                        bool IsRetr1 = objUtil.ReadUTF8file(GlobalOp.sAppPath + "\\" + GlobalOp.sLocalTemp + "\\",
                            threadExecute.sOutData, ref strData, 0);
                        objUtil.ReadUTF8file(GlobalOp.sAppPath, GlobalOp.sTerminateFile, ref exitVal);
                        if (IsRetr1 && !exitVal.Equals("3"))
                        {
                            AddtoListView(strData, objXmlparser, GlobalOp, strucSearch);
                        }
                        else
                        {
                            if (!exitVal.Equals("3"))
                            {
                                SearchList = new ObservableCollection<SearchResultModel>();
                            }
                        }
                    }
                }
                else if (result_.errors != "")
                {
                    // Engine errors are traced. An error equal to the localized
                    // EVS_LOGIN_ERR_ENC_V_FAILED text raises the private key view through Logout.
                    this.Write_UITrace(result_.errors);

                    if (result_.errors.ToLowerInvariant() == LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"))
                    {
                        var logout = new Logout();
                        logout.RaiseShowPvtKeyView();
                    }
                }
                // Runs after every rsync search, whichever branch produced the results.
                if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    Util.IsExeRunning(AppResource.ResourceDictionary.Resources.GetResource("SSLRST"), true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed, so the awaiting caller sees a completed
                // task and reads whatever SearchList holds.
                this.Write_UITrace("Error in RestoreSearch.cont_Search :  " + ex.Message);
                this.strResourceValue = LocalizationUtility.GetLocalizationString("MSG_TRASH_LIST_GEN");
                this.strResourceValue = string.IsNullOrEmpty(this.strResourceValue) ? "Generating trash list" : this.strResourceValue;
            }
        }

        #endregion

        #region WritetoFile

        /// <summary>
        /// Writes data into a file under the app path. "3" tells polling readers to stop and "0"
        /// lets them run; write failures are only traced.
        /// </summary>
        public void WriteTerminateFile(string file, string data)
        {
            var GlobalOp = new Client.Utility.GlobalOperation();
            try
            {
                objUtil.WriteintoUTF8file(GlobalOp.sAppPath, file, data, true);
            }
            catch (Exception ex)
            {
                this.Write_UITrace("Error in RestoreSearch.StopWrite :  " + ex.Message);
            }
        }

        #endregion

        #region RSync

        /// <summary>
        /// Reads the output log line by line from offset nStartVal and keeps at most nMaxLimit
        /// matching entries. It returns true only if at least one entry was added.
        /// </summary>
        private bool AddtoListViewForRSync(string strData, Client.Utility.Parser objXmlparser, Client.Utility.GlobalOperation GlobalOp, SearchMethods strucSearch, Client.ClientEVSOperations.ExecuteThread threadExecute)
        {
            Client.Utility.AttributeDetails objAttrib = new Client.Utility.AttributeDetails();
            string strBuffer = "";
            long pos = 25;
            string exit = string.Empty;
            bool isEOF = false;
            long count = 0, limit = 0;
            int ch = 1;
            bool flag = true;
            string strOpOutputFile = string.Empty;
            try
            {
                SearchList = new ObservableCollection<SearchResultModel>();
                strOpOutputFile = GlobalOp.sAppPath + GlobalOp.sLocalTemp + "\\" + GlobalOp.sOutputLog;
                limit = strucSearch.nMaxLimit;
                pos = strucSearch.nStartVal;
                // The leading slash is dropped so the pattern lines up with entry names, which
                // SearchPatternMatching compares after removing their first character.
                if (GlobalOp.sSourcePath.StartsWith("/"))
                    GlobalOp.sSourcePath = GlobalOp.sSourcePath.Substring(1);
                // The loop ends at end of file, after nMaxLimit matches, on a stop signal, or when
                // the error log has content.
                while (isEOF == false && count < limit)
                {
                    // count grows only on matches, so the stop check runs at the start and then on
                    // every line while count sits at a multiple of 100. For example, at count 100
                    // it runs on each line until the next match.
                    if (count % 100 == 0)
                    {
                        objUtil.ReadUTF8file(GlobalOp.sAppPath, GlobalOp.sTerminateFile, ref exit);
                        if (exit.Equals("3"))
                            break;
                        System.Threading.Thread.Sleep(10);
                    }
                    // After a failed line read, a non-empty error log is traced and ends the loop.
                    // Otherwise reading continues unless end of file was reached.
                    if (!objUtil.ReadUTF8FileLine(strOpOutputFile, ref pos, ref strBuffer, ref isEOF))
                    {
                        string sErrors = "";
                        objUtil.ReadUTF8file(GlobalOp.sAppPath + Util.CurrentUser(GlobalOp.sAppPath) + "\\IDTEMP\\", GlobalOp.sErrorLog, ref sErrors);
                        if(!string.IsNullOrEmpty(sErrors))
                        {
                            objUtil.Write_UITrace(sErrors);
                            break;
                        }
                        if (isEOF)
                            break;
                    }

                    else
                    {
                        if (strBuffer != "")
                        {
                            // Any text before the first '<' is dropped, and only self-closing
                            // elements ending in "/>" are parsed.
                            int offset = strBuffer.IndexOf('<');
                            if (offset > 0)
                                strBuffer = strBuffer.Substring(offset);
                            if (strBuffer.StartsWith("<") && strBuffer.EndsWith("/>"))
                            {
                                objXmlparser.XMLParser(GlobalOp, strBuffer, ref objAttrib, "");
                                // Entries are kept when they have a name, match the pattern, and
                                // are not inside backup_restore_logs_do_not_delete.
                                if ((!string.IsNullOrEmpty(objAttrib.fName) && SearchPatternMatching(objAttrib, GlobalOp.sSourcePath, GlobalOp.sUsername) && !objAttrib.fName.Contains("/backup_restore_logs_do_not_delete/")))
                                {
                                    if (flag)
                                        flag = false;
                                    // Prefixes '/' to non-directory names before the model is
                                    // built.
                                    AddingItemsToListView(objAttrib, objUtil);
                                    var searchObj = CreateSearchObj(objAttrib);
                                    if (searchObj != null)
                                        SearchList.Add(searchObj);
                                    count = count + 1;
                                }
                            }
                        }
                    }
                    // The loop pauses 2 ms every 20 iterations. ch drops to 0 and is incremented
                    // to 1, so the next pause comes 20 lines later.
                    if (ch % 20 == 0)
                    {
                        ch = 0;
                        System.Threading.Thread.Sleep(2);
                    }

                    ch++;
                }
                m_ItemCount = 0;
                // SearchList has already been replaced, so a search with no matches leaves it
                // empty and returns false.
                if (count == 0)
                {
                    return false;
                }
                if ((m_ItemCount = 0) < strucSearch.nMaxLimit && m_FrwdBckButtton != 0)
                    m_IsLastPage = true;
            }
            catch (Exception ex)
            {
                this.Write_UITrace("Error in RestoreSearch.AddtoListView: " + ex.Message);
                return false;
            }
            return true;
        }

        private bool SearchPatternMatching(Client.Utility.AttributeDetails xmlAttrib, string searchPattern, string sUserName)
        {
            try
            {
                // Drops the first character of the entry name and lowercases it. An empty name
                // throws here, and the catch returns false.
                string fileFolderPath = xmlAttrib.fName.Substring(1).ToLowerInvariant();
                string path = string.Empty;
                int indexBrivedor = -1;

                // Only file entries ("F") can match, and the two ldb list files are excluded. "*"
                // and "*.*" match every remaining file.
                if (!string.IsNullOrEmpty(xmlAttrib.fName) && xmlAttrib.frestype.Equals("F")
                            && !fileFolderPath.Equals("filelist_final.ldb") && !fileFolderPath.Equals("filelist.ldb"))
                {
                    if (searchPattern.Equals("*") || searchPattern.Equals("*.*"))
                        return true;
                    // The pattern's folder part (up to its last '/') must prefix the entry path,
                    // after which both are cut down to the name part. For "docs/rep*.txt" against
                    // "/docs/report1.txt", the folder "docs/" prefixes "docs/report1.txt", leaving
                    // "/report1.txt" and "rep*.txt".
                    if (fileFolderPath.LastIndexOf("/") >= 0)
                    {
                        path = searchPattern.Substring(0, searchPattern.LastIndexOf("/") + 1);
                        // When the folder names a snapshot, its BackUp_nightly.<n>_<user>/ segment
                        // is removed from both folder and pattern before comparing.
                        string snapNumber = Util.ParseSnapShotFoldersIndex("/" + path, sUserName);
                        if (!string.IsNullOrEmpty(snapNumber))
                        {
                            path = path.Replace("BackUp_nightly." + snapNumber + "_" + sUserName + "/", "");
                            searchPattern = searchPattern.Replace("BackUp_nightly." + snapNumber + "_" + sUserName + "/", "");
                        }
                        path = path.ToLowerInvariant();
                        if (!fileFolderPath.StartsWith(path))
                            return false;
                        fileFolderPath = fileFolderPath.Substring(fileFolderPath.LastIndexOf("/"));
                        searchPattern = searchPattern.Substring(path.Length);
                    }
                    // Each '*'-separated piece must appear in order, searching after the previous
                    // hit. "rep" is found in "/report1.txt", leaving "ort1.txt", and then ".txt"
                    // is found, so it matches. Pieces are not tied to the start or end of the
                    // name.
                    foreach (var item in searchPattern.Split(new char[] { '*' }))
                    {
                        if ((indexBrivedor = fileFolderPath.IndexOf(item.ToLowerInvariant())) == -1)
                            return false;
                        fileFolderPath = fileFolderPath.Substring(indexBrivedor + item.Length);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.Write_UITrace("Error in RestoreSearch.SearchPatternMatching: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Splits the text on CR and LF and builds one model per self-closing element. It returns
        /// true when there was at least one line and the application type is 1 to 4, otherwise
        /// false.
        /// </summary>
        private bool AddtoListView(string strData, Client.Utility.Parser objXmlparser, Client.Utility.GlobalOperation GlobalOp, SearchMethods strucSearch)
        {
            Client.Utility.AttributeDetails objAttrib = new Client.Utility.AttributeDetails();
            string[] arrNames = null;
            string strBuffer = "";
            string exit = string.Empty;
            SearchList = new ObservableCollection<SearchResultModel>();
            try
            {
                arrNames = strData.Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                if (((arrNames != null && arrNames.Length > 0) && (Client.Utility.UserDetails.IDRIVEAPPLICATION == 1 || Client.Utility.UserDetails.IDRIVEAPPLICATION == 4))
                    || ((arrNames != null && arrNames.Length > 0) && (Client.Utility.UserDetails.IDRIVEAPPLICATION == 2 || Client.Utility.UserDetails.IDRIVEAPPLICATION == 3)))
                {
                    bool flag = true;
                    int length = 0;
                    length = arrNames.Length;
                    for (long i = 0; i < length; i++)
                    {
                        // The stop signal is checked on the first line and every 100th line after
                        // it.
                        if (i % 100 == 0)
                        {
                            objUtil.ReadUTF8file(GlobalOp.sAppPath, GlobalOp.sTerminateFile, ref exit);
                            if (exit.Equals("3"))
                                break;
                        }
                        if (arrNames[i] != "")
                        {
                            strBuffer = arrNames[i];
                            int offset = strBuffer.IndexOf('<');
                            if (offset > 0)
                                strBuffer = strBuffer.Substring(offset);
                            if (strBuffer.StartsWith("<") && strBuffer.EndsWith("/>"))
                            {
                                objXmlparser.XMLParser(GlobalOp, strBuffer, ref objAttrib, "");
                                if (objAttrib.fName != "")
                                {
                                    if (flag)
                                        flag = false;
                                    // For wimlib results fRefId is the 1-based position after the
                                    // offset. With nStartVal 1000 the third line (i = 2) gets
                                    // "1003", and skipped lines still count.
                                    if (GlobalOp.OpType == "wimsearch")
                                        objAttrib.fRefId = (strucSearch.nStartVal + (i + 1)).ToString();
                                    // Entries whose model has a null Name are left out.
                                    if (!(CreateSearchObj(objAttrib).Name is null))
                                    {
                                        SearchList.Add(CreateSearchObj(objAttrib));
                                    }
                                }
                            }
                        }
                    }
                    m_ItemCount = 0;
                    if ((m_ItemCount = 0) < strucSearch.nMaxLimit && m_FrwdBckButtton != 0)
                        m_IsLastPage = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                this.Write_UITrace("Error in RestoreSearch.AddtoListView: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a model from parsed attributes and wires Add and Remove to its selection events;
        /// it returns null if construction throws.
        /// </summary>
        private IxteZo.RestoreModel.SearchResultModel CreateSearchObj(Client.Utility.AttributeDetails XmlAttrib)
        {
            try
            {
                // A missing type is inferred from the name and written back into the attributes:
                // "notes.txt" becomes "F" and "photos" becomes "D".
                if (XmlAttrib.frestype == "")
                {
                    if (XmlAttrib.fName.Contains("."))
                    {
                        XmlAttrib.frestype = "F";
                    }
                    else
                    {
                        XmlAttrib.frestype = "D";
                    }
                }
                SearchResultModel searchResultData = new SearchResultModel(XmlAttrib.fName, XmlAttrib.fVersion, XmlAttrib.fSize, XmlAttrib.fMod_Time, XmlAttrib.fRefId, XmlAttrib.frestype);
                if (!string.IsNullOrWhiteSpace(XmlAttrib.WimIndexes))
                {
                    searchResultData.WimIndexes = XmlAttrib.WimIndexes;
                }
                searchResultData.Wlib = XmlAttrib.wlib;
                // Removing each handler before adding it keeps any one handler attached only once
                // to a model.
                searchResultData.ItemSelected -= Add;
                searchResultData.ItemSelected += Add;
                searchResultData.ItemDeSelected -= Remove;
                searchResultData.ItemDeSelected += Remove;
                return searchResultData;
            }
            catch (Exception ex)
            {
                this.Write_UITrace("Error in RestoreSearch.CreateSearchObj: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Changes the attributes in place. Non-directory names gain a leading '/', for example
        /// "docs/a.txt" becomes "/docs/a.txt", while directories keep their names.
        /// </summary>
        public void AddingItemsToListView(Client.Utility.AttributeDetails arrItem, Util objUtil)
        {
            try
            {
                if (arrItem.frestype.ToUpper() != "D" && !arrItem.fName.StartsWith("/"))
                    arrItem.fName = "/" + arrItem.fName;
            }
            catch (Exception ex)
            {
                this.Write_UITrace("Error in RestoreSearch.AddingItemsToListView: " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards to objUtil's tracer and swallows any failure, so tracing cannot throw out of
        /// the catch blocks that call it.
        /// </summary>
        public void Write_UITrace(string str)
        {
            try
            {
                var globopr = new Client.Utility.GlobalOperation();
                this.objUtil.Write_UITrace(str);
            }
            catch
            {

            }
        }
        #endregion

        #region COPYDATASTRUCT

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public nint dwData;
            public int cbData;
            public nint lpData;
        }

        #endregion
    }
}
