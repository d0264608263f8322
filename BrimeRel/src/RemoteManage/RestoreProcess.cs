/*
 * Handles remote-management restore requests for one user. Requests arrive either as
 * attribute-style XML text through ProcessRestoreRequest or as JSON channel messages through
 * ProcessJsonRestoreRequest. Both entry points offer the same actions: read or store the restore
 * destination in RestoreDestination.txt under APPPATH + IBCOMMON, write term-marker files to stop
 * running jobs, list the online and local restore sets with their sizes stripped, and start a
 * restore. Starting a restore goes through ParseRestoresetData, which saves the requested item
 * list to a per-user set file, fills a StructParams, turns it into a command line with
 * CommandBuilder and hands that to TCPIP on a background thread. After a destination change or a
 * restore start, a RemoteManageRestoreCommand is sent through TCPIP for the request's profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using IDComponent;
using IDComponent.Utility;
using IDComponent.AppResource;
using IDComponent.TCP;

namespace BrimeRel.RemoteManage
{
    /// <summary>
    /// Case-insensitive comparer for hash-based collections. Equals compares the
    /// invariant-lowercased forms, and GetHashCode uses only the length, so all strings of one
    /// length share a hash and Equals decides between them. For example, "ABC" and "abc" both hash
    /// to 3 and compare equal.
    /// </summary>
    public class HashsetStringComparer : IEqualityComparer<string>
    {
        #region IEqualityComparer<string> Members

        /// <summary>
        /// Neither argument may be null, because ToLowerInvariant is called on both and would throw
        /// NullReferenceException.
        /// </summary>
        public bool Equals(string x, string y)
        {
            return x.ToLowerInvariant() == y.ToLowerInvariant();
        }

        /// <summary>
        /// Returns the raw length, which is the same for "Data" and "DATA", so strings that differ
        /// only in case land in the same bucket. Passing null throws.
        /// </summary>
        public int GetHashCode(string str)
        {
            return str.Length;
        }

        #endregion
    }

    /// <summary>
    /// Holder for an attribute's name, ID, type, value and backup set name. Every property starts
    /// as an empty string rather than null, so readers can concatenate or compare without null
    /// checks.
    /// </summary>
    public class MasterPropInfo
    {
        public MasterPropInfo()
        {
            this.AttributeName = string.Empty;
            this.ID = string.Empty;
            this.Type = string.Empty;
            this.Value = string.Empty;
            this.BkpsetName = string.Empty;
        }
        public string AttributeName { get; set; }
        public string ID { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string BkpsetName { get; set; }
    }

    /// <summary>
    /// Keeps paths and a Util instance that are built once in the constructor. Every handler builds
    /// file paths from APPPATH + IBCOMMON, and per-user files sit in a subfolder named after the
    /// username.
    /// </summary>
    class RestoreProcess
    {
        /// <summary>
        /// Application data root; the destination file, the term files and the per-user folders all
        /// live under it.
        /// </summary>
        string APPPATH = string.Empty;
        string EXEPATH = string.Empty;
        string IBCOMMON = string.Empty;
        /// <summary>
        /// File name of the private key file inside a user's folder, read only for local restores.
        /// </summary>
        string PVT_KEY = string.Empty;
        IDComponent.Utility.Util objUtil;
        /// <summary>
        /// Resource values are read once here and kept in fields, so an instance does not see later
        /// changes to IBCOMMON or PvtKeyFile.
        /// </summary>
        public RestoreProcess(string apppath, string exepath)
        {
            this.APPPATH = apppath;
            this.EXEPATH = exepath;
            this.IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            this.PVT_KEY = ResourceDictionary.Resources.GetResource("PvtKeyFile");
            this.objUtil = new IDComponent.Utility.Util(apppath, this.EXEPATH);
        }

        /// <summary>
        /// Reads the cmd attribute and dispatches on it case-insensitively, returning an XML item
        /// string. An empty or unknown cmd, or any exception, yields an empty string. This includes
        /// the exception ParseRestoresetData rethrows, so a failed restore returns "" and sends no
        /// TCPIP message. IsWebsock is only passed on, to choose where restore parameters are read
        /// from.
        /// </summary>
        public string ProcessRestoreRequest(RemoteManagement.RemoteManageUtil.WebsockRequest requestdetails, bool IsWebsock)
        {
            string returnmsg = string.Empty;
            string strcmd = string.Empty;
            try
            {
                strcmd = Util.GetAttributeValue("cmd=\"", requestdetails.request);

                if (!string.IsNullOrEmpty(strcmd))
                {
                    string path = string.Empty;

                    switch (strcmd.ToLowerInvariant())
                    {
                        case "getpath":
                            {
                                // The stored destination is echoed back in a setpath item,
                                // inserted as is into the attribute value.
                                this.objUtil.Read_File(this.APPPATH + this.IBCOMMON + "\\", "RestoreDestination.txt", ref path);
                                returnmsg = "<item cmd=\"setpath\" path=\"" + path + "\"/>";
                                break;
                            }
                        case "setpath":
                            {
                                // An empty path leaves the stored destination unchanged, but the
                                // reply is still ok and the command is still sent, with false.
                                path = Util.GetAttributeValue("path=\"", requestdetails.request);
                                if (!string.IsNullOrEmpty(path))
                                {
                                    this.objUtil.WriteFile(this.APPPATH + this.IBCOMMON + "\\", "RestoreDestination.txt", path, Encoding.Unicode, false);
                                }
                                returnmsg = "<item cmd=\"ok\"/>";
                                TCPIP.Instance.SendMessage(new RemoteManageRestoreCommand(requestdetails.username, requestdetails.profilename, false, "restorecmd") { ProfileName = requestdetails.profilename, IsProfileSpecific = true });
                                break;
                            }
                        // Both commands share one handler; "lrestore" sets islocalrestore, so the
                        // local set file and the locally stored credentials are used.
                        case "restore":
                        case "lrestore":
                            {
                                this.ParseRestoresetData(requestdetails, strcmd.ToLowerInvariant() == "lrestore", IsWebsock);
                                returnmsg = "<item cmd=\"ok\"/>";
                                // This notification is sent only after ParseRestoresetData returns
                                // without throwing, so it carries true only when the restore
                                // thread was started or the request was dropped for a missing
                                // device id.
                                TCPIP.Instance.SendMessage(new RemoteManageRestoreCommand(requestdetails.username, requestdetails.profilename, true, "restorecmd") { ProfileName = requestdetails.profilename, IsProfileSpecific = true });
                                break;
                            }
                        // prgtype selects which term files receive "3": 1 writes both per-user
                        // backup files, 2 the file named by scheduletermfile, 3 the per-user
                        // restore file and 4 the file named by schedulerestoretermfile. Any other
                        // value writes nothing but still replies ok.
                        case "stop":
                            string scheduletermfile = ResourceDictionary.Resources.GetResource("scheduletermfile");
                            string schedulerestoretermfile = ResourceDictionary.Resources.GetResource("schedulerestoretermfile");
                            string prgtype = Util.GetAttributeValue("prgtype=\"", requestdetails.request);
                            string username = requestdetails.username;
                            switch (prgtype)
                            {
                                case "1":
                                    this.objUtil.WriteintoUTF8file(this.APPPATH, "Localbackup_term_" + username + ".txt", "3", true);
                                    this.objUtil.WriteintoUTF8file(this.APPPATH, "backup_term_" + username + ".txt", "3", true);
                                    break;
                                case "2":
                                    this.objUtil.WriteintoUTF8file(this.APPPATH, scheduletermfile, "3", true);
                                    break;
                                case "3":
                                    // This is the same file that ParseRestoresetData resets to "0"
                                    // and passes as sCLUCloseFile, so writing here targets the
                                    // restore it started.
                                    this.objUtil.WriteintoUTF8file(this.APPPATH, "restore_term_" + username + ".txt", "3", true);
                                    break;
                                case "4":
                                    this.objUtil.WriteintoUTF8file(this.APPPATH, schedulerestoretermfile, "3", true);
                                    break;
                            }
                            returnmsg = "<item cmd=\"ok\"/>";
                            break;

                        // The reply is two item lines, online then local, built from the user's
                        // RestoresetData.txt and LocalRestoreSet.txt.
                        case "getrestoreset":
                            returnmsg = this.GetRestoreSetContent(requestdetails.username);
                            break;
                    }
                }
            }
            catch (Exception ex) { }
            return returnmsg;
        }

        /// <summary>
        /// JSON counterpart of ProcessRestoreRequest. It dispatches on channeltype instead of a cmd
        /// attribute and returns a JObject, the string "success" or a JToken. Unknown channels and
        /// any exception give null. Restores always read their parameters from JObjectContent here,
        /// because true is passed as IsWebSock.
        /// </summary>
        public object ProcessJsonRestoreRequest(RemoteManagement.RemoteManageUtil.WebsockRequest requestdetails)
        {
            object returnmsg = null;
            IDictionary<string, string> objNode = new Dictionary<string, string>();
            try
            {
                string path = string.Empty;
                switch (requestdetails.channeltype)
                {
                    // This case reads the stored destination and returns it as {"path": ...}; the
                    // Restore_SetDestination_In channel is the one that stores a new value.
                    case RemoteManagement.RemoteManageUtil.ChannelType.Restore_SetDestination:
                        {
                            this.objUtil.Read_File(this.APPPATH + this.IBCOMMON + "\\", "RestoreDestination.txt", ref path);
                            objNode.Add("path", path);
                            returnmsg = Newtonsoft.Json.Linq.JObject.FromObject(objNode);
                            break;
                        }
                    case RemoteManagement.RemoteManageUtil.ChannelType.Restore_SetDestination_In:
                        {
                            objNode = RemoteManagement.RemoteManageUtil.RemoteUtil.ConvertFromJObject(requestdetails.JObjectContent);
                            path = objNode["path"];
                            // As in setpath, an empty value keeps the old destination but still
                            // reports success and sends the command with false.
                            if (!string.IsNullOrEmpty(path))
                            {
                                this.objUtil.WriteFile(this.APPPATH + this.IBCOMMON + "\\", "RestoreDestination.txt", path, Encoding.Unicode, false);
                            }
                            returnmsg = "success";
                            TCPIP.Instance.SendMessage(new RemoteManageRestoreCommand(requestdetails.username, requestdetails.profilename, false, "restorecmd") { ProfileName = requestdetails.profilename, IsProfileSpecific = true });
                            break;
                        }
                    case RemoteManagement.RemoteManageUtil.ChannelType.Restore_Run:
                    case RemoteManagement.RemoteManageUtil.ChannelType.LocalRestore:
                        {
                            this.ParseRestoresetData(requestdetails, requestdetails.channeltype == RemoteManagement.RemoteManageUtil.ChannelType.LocalRestore, true);
                            returnmsg = "success";
                            TCPIP.Instance.SendMessage(new RemoteManageRestoreCommand(requestdetails.username, requestdetails.profilename, true, "restorecmd") { ProfileName = requestdetails.profilename, IsProfileSpecific = true });
                            break;
                        }
                    case RemoteManagement.RemoteManageUtil.ChannelType.Restore_StopRestore:
                        string scheduletermfile = ResourceDictionary.Resources.GetResource("scheduletermfile");
                        string schedulerestoretermfile = ResourceDictionary.Resources.GetResource("schedulerestoretermfile");
                        objNode = RemoteManagement.RemoteManageUtil.RemoteUtil.ConvertFromJObject(requestdetails.JObjectContent);
                        // Uses the same prgtype-to-term-file mapping as the "stop" command in
                        // ProcessRestoreRequest.
                        string prgtype = objNode["prgtype"];
                        string username = requestdetails.username;
                        switch (prgtype)
                        {
                            case "1":
                                this.objUtil.WriteintoUTF8file(this.APPPATH, "Localbackup_term_" + username + ".txt", "3", true);
                                this.objUtil.WriteintoUTF8file(this.APPPATH, "backup_term_" + username + ".txt", "3", true);
                                break;
                            case "2":
                                this.objUtil.WriteintoUTF8file(this.APPPATH, scheduletermfile, "3", true);
                                break;
                            case "3":
                                this.objUtil.WriteintoUTF8file(this.APPPATH, "restore_term_" + username + ".txt", "3", true);
                                break;
                            case "4":
                                this.objUtil.WriteintoUTF8file(this.APPPATH, schedulerestoretermfile, "3", true);
                                break;
                        }
                        returnmsg = "success";
                        break;

                    case RemoteManagement.RemoteManageUtil.ChannelType.Restore_GetRestoreset:
                        returnmsg = this.GetJsonRestoreSetContent(requestdetails.username);
                        break;
                }
            }
            catch (Exception ex) { }
            return returnmsg;
        }

        /// <summary>
        /// Builds two item lines separated by a newline. Each content attribute takes the
        /// multi-line list from GetRestoreitemswithoutFilesize unchanged. On an error, whatever was
        /// built so far is returned.
        /// </summary>
        private string GetRestoreSetContent(string username)
        {
            string returnstring = string.Empty;
            try
            {
                returnstring += string.Format("<item type=\"{0}\" content=\"{1}\"/>", "online", this.GetRestoreitemswithoutFilesize(this.APPPATH + this.IBCOMMON + "\\" + username + "\\", "RestoresetData.txt")) + Environment.NewLine;
                returnstring += string.Format("<item type=\"{0}\" content=\"{1}\"/>", "local", this.GetRestoreitemswithoutFilesize(this.APPPATH + this.IBCOMMON + "\\" + username + "\\", "LocalRestoreSet.txt"));
            }
            catch { }
            return returnstring;
        }
        
        /// <summary>
        /// Returns a JSON array of two objects,
        /// [{"type":"online","content":...},{"type":"local","content":...}], or null if building it
        /// fails.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken GetJsonRestoreSetContent(string username)
        {
            Newtonsoft.Json.Linq.JToken returnmsg = null;
            try
            {
                List<IDictionary<string, string>> list = new List<IDictionary<string, string>>();

                IDictionary<string, string> newNode = new Dictionary<string, string>();
                newNode.Add("type", "online");
                newNode.Add("content", this.GetRestoreitemswithoutFilesize(this.APPPATH + this.IBCOMMON + "\\" + username + "\\", "RestoresetData.txt"));
                list.Add(newNode);
                IDictionary<string, string> newNode2 = new Dictionary<string, string>();
                newNode2.Add("type", "local");
                newNode2.Add("content", this.GetRestoreitemswithoutFilesize(this.APPPATH + this.IBCOMMON + "\\" + username + "\\", "LocalRestoreSet.txt"));
                list.Add(newNode2);
                returnmsg = Newtonsoft.Json.Linq.JToken.FromObject(list);
            }
            catch { }
            return returnmsg;
        }

        /// <summary>
        /// Reads the whole set file and returns its lines, each ending with a newline, with
        /// everything from the last colon onward removed. Splitting on the '\r' and '\n' characters
        /// with RemoveEmptyEntries drops blank lines. Example: "C:\docs\a.txt:2048" becomes
        /// "C:\docs\a.txt", because LastIndexOf skips the drive colon. A line with no colon is kept
        /// whole.
        /// </summary>
        private string GetRestoreitemswithoutFilesize(string path, string filename)
        {
            string bksetcontent = string.Empty;
            string returncontent = string.Empty;
            try
            {
                this.objUtil.File_ReadLineAll(path, filename, false, Encoding.Unicode, 0, ref bksetcontent);
                List<string> contentlist = bksetcontent.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                foreach (string data in contentlist)
                {
                    if (data.Contains(":"))//remove the file size
                    {
                        returncontent = returncontent + data.Substring(0, data.LastIndexOf(":")) + Environment.NewLine;
                    }
                    else
                    {
                        returncontent = returncontent + data + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex) { }
            return returncontent;
        }

        /// <summary>
        /// Turns a restore request into a running restore. It takes the item list, destination and
        /// snapshot flag from JSON when IsWebSock is set, or else from request attributes. It then
        /// saves the list and destination, fills StructParams with credentials, paths and fixed
        /// options, and starts the restore through TCPIP on a new thread. Errors are logged and
        /// rethrown.
        /// </summary>
        public void ParseRestoresetData(RemoteManagement.RemoteManageUtil.WebsockRequest requestdetails, bool islocalrestore, bool IsWebSock)
        {
            GlobalType.StructParams objSParam = new GlobalType.StructParams();
            string CommandLine;

            string filename = string.Empty;
            IDictionary<string, string> objNode = new Dictionary<string, string>();

            try
            {
                string request = requestdetails.request;

                string scontent = string.Empty;
                string destination = string.Empty;
                string deviceid = string.Empty;
                bool IsSnapshotrestore = false;

                if (IsWebSock)
                {
                    objNode = RemoteManagement.RemoteManageUtil.RemoteUtil.ConvertFromJObject(requestdetails.JObjectContent);
                    scontent = objNode["content"];
                    destination = objNode["path"];
                    deviceid = string.Empty;
                    IsSnapshotrestore = objNode["IsSnapShotRestore"] == "1" ? true : false;
                }
                else
                {
                    scontent = Util.GetAttributeValue("content=\"", request);
                    // Thin-client senders send the content compressed, so it is decompressed here;
                    // the JSON branch has no such step.
                    if (Util.IsThinClient)
                    {
                        scontent = Util.DecompressString(scontent);
                    }
                    destination = Util.GetAttributeValue("path=\"", request);
                    IsSnapshotrestore = Util.GetAttributeValue("IsSnapShotRestore=\"", request) == "1" ? true : false;
                }
                objSParam.sUsername = requestdetails.username;
                // Dedup-server users must supply a device id. Without one, the request is logged
                // and dropped without throwing, so the callers still reply ok or success and send
                // the restore notification.
                objSParam.IsDedupServer = UtilDedup.Instance.IsDedupServerUser(requestdetails.username);
                if (objSParam.IsDedupServer)
                {
                    deviceid = IsWebSock ? objNode["device_id"] : Util.GetAttributeValue("device_id=\"", request);
                    if (string.IsNullOrEmpty(deviceid) || deviceid == "null")
                    {
                        RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("Device id error for RM restore");
                        return;
                    }
                    // Wraps the id in a fixed prefix and suffix, so "abc" becomes "5c0babc4b5z".
                    // For other users deviceid stays empty.
                    deviceid = "5c0b" + deviceid + "4b5z";
                }
                // Snapshot takes precedence over local: a snapshot request always writes
                // ListViewRestoreSet.txt, whatever islocalrestore is.
                if (IsSnapshotrestore) { filename = "ListViewRestoreSet.txt"; }
                else if (islocalrestore) { filename = "LocalRestoreSet.txt"; }
                else filename = "RestoresetData.txt";

                // Only a non-empty destination overwrites the stored one.
                if (!string.IsNullOrEmpty(destination))
                {
                    this.objUtil.WriteFile(this.APPPATH + this.IBCOMMON + "\\", "RestoreDestination.txt", destination, Encoding.Unicode, false);
                }

                //write the received content to local restore file
                if (IsSnapshotrestore)
                {
                    List<string> restorefiles = new List<string>();
                    // Each line containing a colon is split on ':' and rewritten as the first part
                    // + "_IBVER" + padding + the last part + ":" + the second part. The padding is
                    // "00" when the second part has one character and "0" otherwise. Example:
                    // "a.txt:3:5" becomes "a.txt_IBVER005:3", and "a.txt:12" becomes
                    // "a.txt_IBVER012:12". Empty lines are kept here.
                    foreach (string data in scontent.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
                    {
                        if (data.Contains(":"))
                        {
                            string[] datevalues = data.Split(new char[] { ':' });
                            string count = (datevalues[1].Length == 1) ? "00" : "0";
                            restorefiles.Add(datevalues.FirstOrDefault() + "_IBVER" + count + datevalues.LastOrDefault() + ":" + datevalues[1]);
                        }
                        else
                            restorefiles.Add(data);
                    }
                    scontent = string.Join(Environment.NewLine, restorefiles);
                }
                // The set file is overwritten, not appended, and its full path is passed on as
                // sBksetFile, so the started restore reads the list saved here.
                this.objUtil.WriteFile(this.APPPATH + this.IBCOMMON + "\\" + objSParam.sUsername + "\\", filename, scontent, Encoding.Unicode, false);
                objSParam.sUsername = requestdetails.username;
                objSParam.sDestination = destination;
                objSParam.nRetryCnt = 26;
                objSParam.sOpType = "Restore";
                objSParam.OpName = "restore";
                objSParam.bProxy = this.objUtil.GetProxyStatus();

                objSParam.deviceId = deviceid;

                if (!islocalrestore)
                {
                    string multiengine = string.Empty;
                    string regkeypath = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
                    string appdir = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
                    this.objUtil.ReadUserProfile(this.APPPATH + this.IBCOMMON + "\\", regkeypath, appdir, "MULTIENGINE", ref multiengine);
                    // Multi-engine is on when the MULTIENGINE profile value is empty or "1"; any
                    // other value turns it off.
                    objSParam.bMultiEngine = String.IsNullOrEmpty(multiengine) || multiengine == "1";

                    objSParam.bIsLocalBackup = false;
                    // Online restores get the password and private key through
                    // ReadEvsEncPswdPvtKey; local restores decrypt them from files in the user's
                    // folder below.
                    this.objUtil.ReadEvsEncPswdPvtKey(requestdetails.username, false, ref objSParam.sPassword, ref objSParam.sPvtKey);
                }
                else
                {
                    string encstring = string.Empty;
                    string readstring = string.Empty;
                    objSParam.bIsLocalBackup = true;
                    objSParam.sPortablePath = this.objUtil.GetPortablePath(this.APPPATH, BackupSetType.NEW_BACKUPSET) + requestdetails.username + "\\";
                    // The password file is named after the trimmed username and read from that
                    // user's folder before DecryptPwd.
                    this.objUtil.Read_File(this.APPPATH + this.IBCOMMON + "\\" + requestdetails.username.Trim() + "\\", requestdetails.username.Trim() + ".txt", ref encstring);
                    objSParam.sPassword = Util.DecryptPwd(encstring);
                    this.objUtil.Read_File(this.APPPATH + this.IBCOMMON + "\\" + requestdetails.username + "\\", PVT_KEY, ref readstring);
                    readstring = Util.DecryptPwd(readstring);
                    objSParam.sPvtKey = readstring;
                }
                // The close file is the same per-user restore_term file that the stop command
                // writes "3" into.
                objSParam.sCLUCloseFile = "restore_term_" + requestdetails.username + ".txt";
                objSParam.sCLUTempPath = requestdetails.profilename + "\\" + @"RestoreTemp";
                objSParam.bNoMirrorTrf = true;
                objSParam.sNoMirrorPath = string.Empty;
                objSParam.sAppDataPath = this.APPPATH;
                objSParam.sExePath = this.EXEPATH;
                objSParam.sBWFile = string.Empty;
                objSParam.nAppID = Int16.Parse(Util.ConvertToType("int16", ResourceDictionary.Resources.GetResource("Id")));
                objSParam.bRsync = false;
                objSParam.sPortNum = "443";
                objSParam.sBksetFile = this.APPPATH + this.IBCOMMON + "\\" + requestdetails.username + "\\" + filename;
                objSParam.sCuttoffTime = "";
                objSParam.sRestoreVersion = "0";

                objSParam.sProfileUser = requestdetails.profilename;
                objSParam.org_loc_restore = false;
                objSParam.bRsyncEncStorage = false;

                if (IsSnapshotrestore)
                {
                    objSParam.IsSnapshotRestore = IsSnapshotrestore;
                    // A snapshot restore runs from 1980-01-01, converted with DatetimeToLong, up
                    // to SnapShotEndDate, which is taken from the request as is.
                    objSParam.StartDate = Util.DatetimeToLong(new DateTime(1980, 1, 1)).ToString();

                    var enddate = IsWebSock ? objNode["SnapShotEndDate"] : Util.GetAttributeValue("SnapShotEndDate=\"", request);
                    objSParam.EndDate = enddate;
                }

                // The term file is set to "0" before the command is built and started, so a "3"
                // left by an earlier stop is cleared first.
                this.objUtil.WriteintoUTF8file(this.APPPATH, "restore_term_" + requestdetails.username + ".txt", "0", true);
                CommandBuilder objCommand = new CommandBuilder(objSParam);
                CommandLine = objCommand.ToString();

                // Runs on a separate thread so this method returns without waiting for
                // ProcessApplicationCommands. The lambda captures CommandLine and objSParam, and
                // the command carries the current process id.
                Thread thread = new Thread(() =>
                {
                    TCPIP.Instance.ProcessApplicationCommands(requestdetails.profilename, new ApplicationCommand("MAINUI", ApplicationCommands.START, CommandLine, System.Diagnostics.Process.GetCurrentProcess().Id, objSParam.sBksetName));
                }
               );
                thread.Start();
            }
            catch (Exception ex)
            {
                // After logging, the exception is rethrown. Both callers catch it and return no ok
                // or success reply and send no restore notification.
                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("RM restore error: " + ex.Message);
                throw;
            }
        }
    }
}
