/*
 * Keeps one secure WebSocket connection to a management server for a user and profile, turns
 * incoming JSON channel messages into events or replies, and reconnects after drops. The
 * constructor copies identity and paths and starts a 10-second restart timer. OpenWebSock builds
 * the URL and headers and opens the socket. Websocket_MessageReceived filters each message by
 * heartbeat, group and client type, then answers inline, raises an event or forwards through
 * ParseData. Websocket_Closed sets isRestartRequired, the timer consumes it through
 * RestartWebsock, and StopWebsock ends the cycle. GroupNames is fetched at most hourly on open and
 * then patched by update, rename and delete messages on background tasks.
 */
using RemoteManagement.Channels;
using RemoteManagement.RemoteManageUtil;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.TCP;
using System.Threading;
using IDComponent.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using WebSocket4Net;
using SuperSocket.ClientEngine;

namespace RemoteManagement.Websock
{
    public class WebSocketClient : ChannelReadWrite
    {
        /// <summary>
        /// Only copies connection identity from channelparams and does not open a socket;
        /// OpenWebSock must be called for that. The restart timer starts at once, but its ticks do
        /// nothing until a Closed event sets isRestartRequired.
        /// </summary>
        public WebSocketClient(ChannelParams channelparams)
            :base(channelparams)
        {
            APPPATH = channelparams.AppPath;
            EXEPATH = channelparams.ExePath;
            objUtil = new Util(APPPATH, EXEPATH);
            RestartWebsockLock = new Object();
            CloseWebsockLock = new Object();
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            getGrpNameUrl = ResourceDictionary.Resources.GetResource("GetGrpName");
            UserName = channelparams.Username;
            UsernameforChannel = channelparams.UsernameforChannel;
            ServerIP = channelparams.ServerIP;
            PortNo = channelparams.PortNo;
            servertoken = channelparams.TokenServerTime;
            computername = channelparams.MachineName;
            macid = channelparams.SytemUUID;
            profName = channelparams.ProfileName;
            GroupNames = new List<string>();
            // new DateTime() is DateTime.MinValue, so the first Websocket_Opened always sees more
            // than one hour elapsed and starts a group-name fetch.
            getGrpNameDt = new DateTime();
            _restartTimer = new System.Timers.Timer();
            _restartTimer.Elapsed += new ElapsedEventHandler(_webSockRestartTimer_Elapsed);
            // 10000 ms means a connection flagged by Websocket_Closed is retried on the next tick,
            // roughly 10 seconds later at most.
            _restartTimer.Interval = 10000;
            _restartTimer.Start();
        }

        #region Vars
        string computername = string.Empty;
        string macid = string.Empty;
        string IBCOMMON = string.Empty;
        string IBWINSERVERINI = string.Empty;
        string IBWINIDRIVEINI = string.Empty;
        string ELMERAIDRIVE = string.Empty;
        string nickname = string.Empty;
        string browserID = string.Empty;
        string getGrpNameUrl = string.Empty;
        RemoteManageUtil.ServerTime servertoken;
        private string UserName;
        public string ServerIP { get; set; }
        public string PortNo { get; set; }
        private WebSocket4Net.WebSocket websocket;
        private string profName;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Set only by StopWebsock; once true, RestartWebsock does nothing and Websocket_Closed no
        /// longer re-arms a restart after its authentication wait.
        /// </summary>
        private bool stop;
        private object RestartWebsockLock;
        /// <summary>
        /// Serializes CloseWebSock, so two concurrent closes cannot both Close and Dispose the same
        /// socket.
        /// </summary>
        private object CloseWebsockLock;
        private System.DateTime getGrpNameDt;
        private System.Timers.Timer _restartTimer;
        /// <summary>
        /// Raised by Websocket_Closed; cleared by Websocket_Opened, by the timer just before it
        /// restarts, and by StopWebsock.
        /// </summary>
        private bool isRestartRequired;
        private Util objUtil;
        #endregion

        #region Events

        /// <summary>
        /// Subscribers return the channel type and payload of the reply, which
        /// Websocket_MessageReceived sends back with the request's bid.
        /// </summary>
        public delegate KeyValuePair<ChannelType, dynamic> WebManageWebsockHandler(dynamic requestcontent, ChannelType channelType);
        public event WebManageWebsockHandler JsonRequestReceived;

        public delegate void WebSockDataRecievedHandler(WebManageDataDetails webData);
        public event WebSockDataRecievedHandler DataReceived;

        /// <summary>
        /// Raised with the message content as text for list, connected and closed notifications.
        /// </summary>
        public delegate void ClientConnetionListChanged(string requestcontent, ChannelType channelType);
        public event ClientConnetionListChanged clientconnectionchanged;

        public delegate void WebsockAdoptMachineDataReceived(string username, string profilename);
        public event WebsockAdoptMachineDataReceived WebscokAdoptMachineReceived;

        /// <summary>
        /// Raised after propagated data is forwarded, and with ChannelType.all after a policy
        /// message.
        /// </summary>
        public delegate void websockpropagationDataReceived(string username, string profilename, ChannelType channelType);
        public event websockpropagationDataReceived WebsockPropagationDataReceived;

        public delegate void websockpolicypropagationDataReceived(string username, string profilename, dynamic content);
        public event websockpolicypropagationDataReceived WebsockPolicyPropagationDataReceived;

        /// <summary>
        /// Raised after an authentication-related close, so subscribers can refresh the server
        /// token before the reconnect is re-armed.
        /// </summary>
        public delegate void websockservertokenupdate(string username, string profilename, UpdateServerTimeisCalledFrom updateServerTimeisCalledFrom);
        public event websockservertokenupdate UpdateWebsockServerToken;
        #endregion

        #region Public Methods

        /// <summary>
        /// True only when a socket exists and its state is Open; Connecting, Closing or a null
        /// socket all give false.
        /// </summary>
        [DefaultValue("false")]
        public bool IsConnected
        {
            get
            {
                if (websocket != null)
                {
                    if (websocket.State == WebSocket4Net.WebSocketState.Open)
                        return true;
                    else
                        return false;
                }
                else
                    return false; 
            }
        }

        /// <summary>
        /// Reads or replaces the servertoken field held for this client.
        /// </summary>
        public RemoteManageUtil.ServerTime SetServerToken
        {
            get
            {
                return servertoken;
            }
            set
            {
                servertoken = value;
            }
        }

        /// <summary>
        /// Read by the group filter in Websocket_MessageReceived. It is replaced wholesale by
        /// GetGroupNames and UpdateGroupNames and edited in place by rename and delete. Matching
        /// uses List.Contains, so it is exact and case-sensitive.
        /// </summary>
        public List<string> GroupNames { get; set; }

        /// <summary>
        /// The flag is cleared before RestartWebsock runs, so one Closed event produces one restart
        /// attempt. A later Closed event re-arms it for the next tick.
        /// </summary>
        private void _webSockRestartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (isRestartRequired)
                {
                    isRestartRequired = false;
                    RemoteLog.Write_Trace("Restarting the Websock Connection from RestartTimer ");
                    RestartWebsock();
                }
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("Exception in _webSockRestartTimer_Elapsed : " + ex);
            }
        }

        /// <summary>
        /// With IsOnlytoSend true, the client header and the Opened and MessageReceived handlers
        /// are left out, so that socket never reacts to incoming messages or fetches group names.
        /// Closed and Error are still wired, and RestartWebsock reopens without the argument, so a
        /// restart always brings back a full connection.
        /// </summary>
        public void OpenWebSock(bool IsOnlytoSend = false)
        {
            try
            {
                // The path is two constants, then the Base64 form of UsernameforChannel, then the
                // Base64 form of UserName only when it differs ignoring case, then the Base64 form
                // of macid + "_" + Profilename, each ending in "/". For example, UserName "Bob"
                // and UsernameforChannel "bob" give no middle segment.
                var wsURL = "wss://" + ServerIP + ":" + PortNo + "/" +
                    WebManageConstants.EVSNOTIFY_WS + WebManageConstants.EVSNOTIFY + Util.ConvertToBase64forWebsockURL(UsernameforChannel) +
                    "/" + ((UserName.ToLowerInvariant() != UsernameforChannel.ToLowerInvariant()) ? Util.ConvertToBase64forWebsockURL(UserName) + "/" : string.Empty) +
                    Util.ConvertToBase64forWebsockURL(macid + "_" + Profilename) + "/";
                List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
                if (!IsOnlytoSend)
                    headers.Add(new KeyValuePair<string, string>("client", WebManageConstants.GID_WIN));
                headers.Add(new KeyValuePair<string, string>("cname", UserName));
                headers.Add(new KeyValuePair<string, string>("aname", UsernameforChannel));
                headers.Add(new KeyValuePair<string, string>("pname", Profilename));
                headers.Add(new KeyValuePair<string, string>("mid", macid));
                headers.Add(new KeyValuePair<string, string>("anameb64", Util.ConvertToBase64forWebsockURL(UsernameforChannel)));
                // The cnameb64 header follows the same case-insensitive test as the optional URL
                // segment, so the two stay consistent.
                if (UserName.ToLowerInvariant() != UsernameforChannel.ToLowerInvariant())
                    headers.Add(new KeyValuePair<string, string>("cnameb64", Util.ConvertToBase64forWebsockURL(UserName)));
                headers.Add(new KeyValuePair<string, string>("st", serverToken.Token));
                // Certificate validation for ServerIP is registered before the socket is created
                // and opened.
                WebsockCertValidation.Register(new HttpConnect(APPPATH, EXEPATH), ServerIP);

                // The subprotocol is empty, and only TLS 1.0, 1.1 and 1.2 are enabled for the wss
                // handshake.
                websocket = new WebSocket4Net.WebSocket(wsURL, string.Empty, null, headers, null, "https://www.brivedor.example", WebSocketVersion.None, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls);
                if (!IsOnlytoSend)
                {
                    websocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(Websocket_MessageReceived);
                    websocket.Opened += new EventHandler(Websocket_Opened);
                }
                websocket.Closed += new EventHandler(Websocket_Closed);
                websocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(Websocket_Error);
                // The ping runs every 10 seconds until a timeout message changes the interval.
                websocket.EnableAutoSendPing = true;
                websocket.AutoSendPingInterval = 10;
                // Open starts the connection without waiting for it; success or failure arrives
                // later through Opened, Closed or Error, so returning from here does not mean
                // connected.
                websocket.Open();
                // The URL and token are logged only after passing through Util.EncryptContent.
                RemoteLog.Write_Trace("websock url : " + Util.EncryptContent(wsURL + "  st=" + serverToken.Token) + ", version : " + websocket.Version.ToString());
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed, and no restart flag is set here, so a
                // failure before the Closed handler is attached is not retried by the timer.
                RemoteLog.Write_Trace("Exception occured in OpenWebSock " + ex.Message);
            }
        }

        /// <summary>
        /// Clearing the flag stops a pending timer tick from tearing down the connection that has
        /// just opened.
        /// </summary>
        private void Websocket_Opened(object sender, EventArgs e)
        {
            try
            {
                isRestartRequired = false;
                // The timestamp is stored when the fetch starts, not when it succeeds, so a failed
                // fetch is not retried for another hour.
                if ((DateTime.Now - getGrpNameDt).TotalHours > 1)
                {
                    Task.Factory.StartNew(GetGroupNames);
                    getGrpNameDt = DateTime.Now;
                }
                RemoteLog.Write_Trace("Connected to Websock");
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("Websocket_Opened: " + ex.Message);
            }
        }

        /// <summary>
        /// ParseDataToWrite formats the payload with its channel type and optional bid. Any
        /// failure, including a socket already set to null by CloseWebSock, is logged together with
        /// the raw string.
        /// </summary>
        public void SendMessage(dynamic msg, ChannelType ctype, string bid = null)
        {
            string str = string.Empty;
            try
            {
                str = RemoteUtil.ParseDataToWrite(msg, ctype, bid);
                websocket.Send(str);
                RemoteLog.Write_Trace("Websock Message sent, content : " + Util.CompressString(str));
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("Exception occured in SendMessage, " + ex.Message + ", content : " + str);
            }
        }

        private void Websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                string str = e.Message;
                if (!string.IsNullOrEmpty(str))
                {
                    // A null result from ParseReadData drops the message without further logging.
                    ReadChannelDetails channelObj = RemoteUtil.ParseReadData(str);
                    RemoteLog.Write_Trace("Websocket message received, content : " + e.Message);
                    if (channelObj != null)
                    {
                        // Heartbeats are dropped before the group and type filters run.
                        if (channelObj.channeltype == ChannelType.heartbeat)
                        {
                            return;
                        }
                        else
                        {
                            // A message passes when grp is empty or "all" in any case; otherwise
                            // at least one comma-separated entry must exactly match an entry in
                            // GroupNames. For example, grp "Sales,HR" with GroupNames ["HR"]
                            // passes, while an empty GroupNames drops every group-targeted
                            // message. Entries are not trimmed, so " HR" does not match "HR".
                            if (!string.IsNullOrEmpty(channelObj.grp) && channelObj.grp.ToLowerInvariant() != "all"
                            && !channelObj.grp.Split(',').Any((string item) => { return GroupNames.Contains(item); }))
                                return;
                        }
                        // Only messages with no type or with type "win" reach this client.
                        if (!string.IsNullOrEmpty(channelObj.type) && channelObj.type != "win")
                            return;
                        // Any non-empty grp, including "all", marks the data as propagated for
                        // ParseData.
                        bool isProp = !string.IsNullOrEmpty(channelObj.grp);
                        switch (channelObj.channeltype)
                        {
                            case ChannelType.timeout: //change ping interval if needed
                                if (channelObj.content != null)
                                {
                                    // Convert.ToInt16 throws for values outside the short range,
                                    // and the outer catch then logs the message.
                                    int timoutvalue = Convert.ToInt16(channelObj.content);
                                    // The ping is set 3 seconds below the timeout so it stays
                                    // inside it. For example, 30 gives 27 seconds, and values
                                    // below 4 are ignored because they would give less than 1
                                    // second.
                                    if (timoutvalue >= 4)
                                    {
                                        websocket.AutoSendPingInterval = timoutvalue - 3;
                                        websocket.ChangeAutoSendPingInterval(websocket.AutoSendPingInterval);
                                        RemoteLog.Write_Trace("Ping time changed to " + websocket.AutoSendPingInterval.ToString() + " secs.");
                                    }
                                }
                                break;
                            // All three types raise clientconnectionchanged, but
                            // SendLastProgressUpdate acts only on connected. Null content throws
                            // in ToString and is caught by the outer handler.
                            case ChannelType.list:
                            case ChannelType.connected:
                            case ChannelType.closed:
                                if (clientconnectionchanged != null)
                                    clientconnectionchanged(channelObj.content.ToString(), channelObj.channeltype);
                                SendLastProgressUpdate(channelObj.channeltype, channelObj.content.ToString());
                                break;
                            case ChannelType.treeview:
                            case ChannelType.log:
                            case ChannelType.restore:
                            case ChannelType.getdefaultbkpset:
                            case ChannelType.getlocalbkpset:
                            case ChannelType.getarchivecleanup:
                            case ChannelType.getscheduler:
                            case ChannelType.getsettings:
                            case ChannelType.getlog:
                            case ChannelType.info:
                            case ChannelType.logdetail:
                            case ChannelType.logdelete:
                            case ChannelType.errorreport:
                            case ChannelType.bkplocsize:
                            case ChannelType.systime:
                            case ChannelType.setdrive:
                            case ChannelType.getpath:
                            case ChannelType.setpath:
                            case ChannelType.restorestop:
                            case ChannelType.restoreset:
                            case ChannelType.get_backup_events:
                                // The handler's reply goes back with the incoming bid so the
                                // requester can match it to this request.
                                KeyValuePair<ChannelType, dynamic> output = JsonRequestReceived(channelObj.content, channelObj.channeltype);
                                SendMessage(output.Value, output.Key, channelObj.bid);
                                    break;
                            // Content is ignored; the event carries only this client's UserName
                            // and Profilename.
                            case ChannelType.adopt:
                            case ChannelType.adoption:
                                RemoteLog.Write_Trace("Adoption request received.");
                                if (WebscokAdoptMachineReceived != null)
                                    WebscokAdoptMachineReceived(UserName, Profilename);
                                break;
                            // Group changes run on background tasks that each sleep 1 second
                            // first, so this handler returns at once. Several such messages may
                            // apply in either order.
                            case ChannelType.update_groups:
                                RemoteLog.Write_Trace("Groupnames change request received.");
                                Task.Factory.StartNew(() => { UpdateGroupNames(channelObj.content); });
                                break;
                            case ChannelType.rename_group:
                                RemoteLog.Write_Trace("Groupnames rename request received.");
                                Task.Factory.StartNew(() => { RenameGroupNames(channelObj.content); });
                                break;
                            case ChannelType.delete_group:
                                RemoteLog.Write_Trace("Groupnames delete request received.");
                                Task.Factory.StartNew(() => { DeleteGroupNames(channelObj.content); });
                                break;
                            // The policy content goes to its own event first, then a general
                            // propagation event is raised with ChannelType.all.
                            case ChannelType.policy:
                                if (WebsockPolicyPropagationDataReceived != null)
                                    WebsockPolicyPropagationDataReceived(UserName, Profilename, channelObj.content);
                                if (WebsockPropagationDataReceived != null)
                                    WebsockPropagationDataReceived(Username, Profilename, ChannelType.all);
                                break;
                            default:
                                // All other channel types go to ParseData with the propagation
                                // flag worked out above.
                                ParseData(channelObj.content, channelObj.channeltype, isProp);
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The full raw message is logged, because the parsed object may not exist at this
                // point.
                RemoteLog.Write_Trace("Error in Websocket_MessageReceived : " + ex.Message + ", content : " + e.Message);
            }
        }

        private void SendLastProgressUpdate(ChannelType channelType, string content)
        {
            if (channelType == ChannelType.connected)
            {
                // Only the first entry of the JSON array is read, and its path is split on '/'.
                string path = JArray.Parse(content)[0].ToObject<ConnectedChannelList>().path;
                string[] pathArray = path.Split('/');
                ProgressResponse resp = null;
                if (pathArray != null)
                {
                    // Seven segments select indices 4 and 5, and any other count selects 3 and 4.
                    // For example, "a/b/c/d/e/f/g" passes "e" and "f". Fewer than five segments
                    // throw, and the caller's catch handles it.
                    if (pathArray.Length == 7)
                        resp = TCPIP.Instance.GetLastInteractiveProgress(pathArray[4], pathArray[5]);
                    else
                        resp = TCPIP.Instance.GetLastInteractiveProgress(pathArray[3], pathArray[4]);

                    if (resp != null)
                    {
                        // Only Update responses are replayed to the newly connected peer.
                        if (resp.Type == MessageType.Update)
                        {
                            // The 500 ms one-shot timer delays the replay so it does not hold up
                            // the message handler.
                            System.Timers.Timer timer = new System.Timers.Timer(500);
                            timer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
                            {
                                // Ready JSON content is preferred; otherwise a payload is built
                                // from the text contents.
                                if (resp.JObjectContent != null)
                                    SendMessage(JObject.FromObject(resp.JObjectContent), ChannelType.progress);
                                else
                                    SendMessage(CreateWebSockRequest(resp), ChannelType.progress);
                                // The timer disables itself after sending, and AutoReset false
                                // also limits it to one firing.
                                timer.Enabled = false;
                            });
                            timer.Enabled = true;
                            timer.AutoReset = false;
                        }
                    }
                }
            }
        }

        private dynamic CreateWebSockRequest(ProgressResponse response)
        {
            string content;
            // Everything before the first "<item" is cut off, or before the first "{" when no
            // "<item" exists. If neither is found, IndexOf returns -1 and Remove throws.
            if (response.Contents.Contains("<item"))
                content = response.Contents.Remove(0, response.Contents.IndexOf("<item"));
            else
                content = response.Contents.Remove(0, response.Contents.IndexOf("{"));

            IDictionary<string, string> responseDict = new Dictionary<string, string>();
            // Both branches set desc to the same value. They differ only in whether bkpSetName
            // comes from the bkpSetName attribute or the desc attribute.
            if (content.Contains("MSG_PREP_FILE_LIST"))
            {
                responseDict.Add("desc", "MSG_PREP_FILE_LIST");
                responseDict.Add("username", Util.GetAttributeValue("username=\"", content));
                responseDict.Add("bkpSetName", Util.GetAttributeValue("bkpSetName=\"", content));
            }
            else
            {
                responseDict.Add("desc", "MSG_PREP_FILE_LIST");
                responseDict.Add("username", Util.GetAttributeValue("username=\"", content));
                responseDict.Add("bkpSetName", Util.GetAttributeValue("desc=\"", content));
            }

            // Main maps to 2, Folder to 1, File to 3 and Exit to 4; any other OpType adds no
            // prgtype key.
            if (response.OpType == OpType.Main)
                responseDict.Add("prgtype", "2");
            else if (response.OpType == OpType.Folder)
                responseDict.Add("prgtype", "1");
            else if (response.OpType == OpType.File)
                responseDict.Add("prgtype", "3");
            else if (response.OpType == OpType.Exit)
                responseDict.Add("prgtype", "4");

            // gid is always "0" in this payload.
            responseDict.Add("gid", "0");

            return JObject.FromObject(responseDict);
        }

        /// <summary>
        /// Wraps the content in WebManageDataDetails and raises DataReceived. Null content raises
        /// nothing at all.
        /// </summary>
        protected void ParseData(dynamic httpcallOutData, ChannelType ctype, bool isPropData)
        {
            try
            {
                RemoteLog.Write_Trace("WebSockDataRecieved: " + Username + ":::" + Profilename + ":::" + (httpcallOutData != null ? httpcallOutData.ToString() : null));
                string data = string.Empty;
                if (httpcallOutData != null)
                {
                    // Both backup-set kinds become backupset, with Data holding the URL-decoded
                    // prefix plus Profilename. For example, a local set for profile "Work" gives
                    // "LocalBackupSet_Work". Every other type keeps Data empty.
                    if (ctype == ChannelType.defaultbackupset || ctype == ChannelType.localbackupset)
                    {
                        string prefix = (ctype == ChannelType.localbackupset) ? "LocalBackupSet_" : "Default BackupSet_";
                        if (string.IsNullOrEmpty(prefix))
                            return;
                        data = HttpUtility.UrlDecode(prefix + Profilename);
                        ctype = ChannelType.backupset;
                    }
                    WebManageDataDetails webManageData = new WebManageDataDetails();
                    webManageData.Username = Username;
                    webManageData.ProfileName = Profilename;
                    webManageData.DataType = ctype;
                    webManageData.Data = data;
                    webManageData.content = httpcallOutData;
                    webManageData.IsPropData = isPropData;
                    DataReceived(webManageData);
                    // The propagation event fires only for group-tagged data and carries the
                    // possibly rewritten channel type.
                    if (isPropData && WebsockPropagationDataReceived != null)
                    {
                        WebsockPropagationDataReceived(Username, Profilename, ctype);
                    }
                }
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("WebSockClient Parsedata: " + ex.Message);
            }
        }

        /// <summary>
        /// Close, Dispose and setting the field to null happen together under the lock. Handlers
        /// stay attached, so any Closed event raised here still sets isRestartRequired, and
        /// StopWebsock clears it afterwards.
        /// </summary>
        private void CloseWebSock()
        {
            try
            {
                lock (CloseWebsockLock)
                {
                    if (websocket != null)
                    {
                        websocket.Close();
                        websocket.Dispose();
                        websocket = null;
                        RemoteLog.Write_Trace("WebsockClosed for " + Username + "::" + Profilename);
                    }
                }
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("Exception occured in CloseWebSock: " + ex.Message);
            }
        }

        private void IsMessageSent(bool obj)
        {

        }

        /// <summary>
        /// Only logs the error and never starts a restart itself; reconnection depends on a Closed
        /// event.
        /// </summary>
        private void Websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            try
            {
                Exception ex = e.Exception;
                int error = 0;
                Win32Exception myEx = null;
                // The Win32 error code is taken from the exception or its direct inner exception;
                // otherwise 0 is logged.
                if (ex is Win32Exception)
                    myEx = ex as Win32Exception;
                else if (ex.InnerException is Win32Exception)
                    myEx = ex.InnerException as Win32Exception;
                if ((ex is Win32Exception || ex.InnerException is Win32Exception) && myEx != null)
                    error = myEx.ErrorCode;
                RemoteLog.Write_Trace("Error occured in connection " + e.Exception.Message + "websocket error code : " + error);
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("Websocket_Error: " + ex.Message);
            }
        }

        private void Websocket_Closed(object sender, EventArgs e)
        {
            // The flag is set before inspecting the close reason, so every close restarts unless a
            // case below clears it.
            isRestartRequired = true;
            try
            {
                if (e is WebSocket4Net.ClosedEventArgs)
                {
                    var er = ((WebSocket4Net.ClosedEventArgs)e);
                    RemoteLog.Write_Trace("Websocket_Closed: " + er.Reason + " ::: " + er.Code.ToString());
                    // Close code 5000 turns the restart off.
                    if (er.Code == 5000)
                        isRestartRequired = false;
                    // An authentication failure (reason text or code 4009) clears the flag for two
                    // minutes so the timer cannot reconnect, then asks for a token refresh. The
                    // flag is then restored only if a restart was wanted before and stop is still
                    // false, so code 5000 combined with this reason stays off.
                    if (er.Reason.ToLowerInvariant().Trim() == "user authentication failed" || er.Code == 4009)
                    {
                        RemoteLog.Write_Trace("Remote failed in websock. Waiting for 2 mins");
                        bool restart = isRestartRequired;
                        isRestartRequired = false;
                        // The sleep blocks the thread that raised the Closed event for the full
                        // two minutes.
                        Thread.Sleep(2 * 60 * 1000);

                        if (UpdateWebsockServerToken != null)
                            UpdateWebsockServerToken(Username, Profilename, UpdateServerTimeisCalledFrom.DBWebsock);       
                        isRestartRequired = restart && !stop;
                    }
                }
                else
                    RemoteLog.Write_Trace("Websock Closed.");
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("Error in closed: " + ex.Message);
            }
        }

        private void RestartWebsock()
        {
            try
            {
                // Nothing is done once StopWebsock has run.
                if (!stop)
                {
                    RemoteLog.Write_Trace("Restarting websock connection.");
                    // A socket that is already Connecting or Open is left alone, which prevents
                    // duplicate connections.
                    if (websocket != null && (websocket.State == WebSocketState.Connecting || websocket.State == WebSocketState.Open))
                    {
                        RemoteLog.Write_Trace("Returning from RestartWebsock() : " + websocket.State.ToString());
                        return;
                    }
                    try
                    {
                        if (websocket != null)
                        {
                            // Handlers are detached before disposal so the old socket can no
                            // longer call into this client. Removing with a new delegate works
                            // because delegates compare by target and method.
                            websocket.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(Websocket_MessageReceived);
                            websocket.Closed -= new EventHandler(Websocket_Closed);
                            websocket.Error -= new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(Websocket_Error);
                            websocket.Opened -= new EventHandler(Websocket_Opened);
                            websocket.Dispose();
                            websocket = null;
                        }
                        // Reopens in full mode, with receive handlers attached.
                        OpenWebSock();
                    }
                    catch(Exception ex)
                    {
                        RemoteLog.Write_Trace("Error in Restarting websocket: " + ex.Message);
                    }
                }
                else
                    RemoteLog.Write_Trace("Stopped so in RestartWebsock()");
                RemoteLog.Write_Trace("Quitting the RestartWebsock()");
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("RestartWebsock: " + ex.Message);
            }
        }

        /// <summary>
        /// stop is set first so a concurrent restart bails out. The timer is then stopped and
        /// disposed, and the flag is cleared last, after CloseWebSock may have set it. Because the
        /// timer is disposed, a later OpenWebSock gets no automatic reconnects.
        /// </summary>
        public void StopWebsock()
        {
            try
            {
                stop = true;
                _restartTimer.Stop();
                _restartTimer.Dispose();
                CloseWebSock();
                isRestartRequired = false;
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("StopWebsock: " + ex.Message);
            }
        }

        private void GetGroupNames()
        {
            HttpConnect httpCon = new HttpConnect(APPPATH, EXEPATH);
            string output = string.Empty;
            List<string> jsonInput = new List<string>();
            string pwd = string.Empty;
            try
            {
                try
                {
                    // The password file is read as Unicode from a per-user folder under APPPATH
                    // and IBCOMMON. On failure it is read once more after 5 seconds, and if that
                    // fails too, pwd stays empty.
                    pwd = File.ReadAllText(APPPATH + IBCOMMON + "\\" + UserName.Trim() + "\\" + UserName.Trim() + ".txt", System.Text.Encoding.Unicode);
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                    try
                    {
                        pwd = File.ReadAllText(APPPATH + IBCOMMON + "\\" + UserName.Trim() + "\\" + UserName.Trim() + ".txt", System.Text.Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        RemoteLog.Write_Trace("GetServerToken read: " + ex.Message);
                    }
                }
                pwd = Util.DecryptPwd(pwd);
                // An empty decrypted password ends the fetch and leaves GroupNames unchanged.
                if (string.IsNullOrEmpty(pwd))
                {
                    RemoteLog.Write_Trace("GetServerToken pwd is null");
                    return;
                }
                // The server is asked only when UserName and UsernameforChannel differ ignoring
                // case; otherwise GroupNames is never filled from here.
                if (Username.ToLowerInvariant() != UsernameforChannel.ToLowerInvariant())
                {
                    string serverName = ResourceDictionary.Resources.GetResource("TomcatServerName");
                    byte[] authbytes = Encoding.UTF8.GetBytes(UserName);
                    byte[] pwdbytes = Encoding.UTF8.GetBytes(pwd);
                    byte[] hashkey = Encoding.UTF8.GetBytes(WebManageConstants.AES_KEY);
                    byte[] IVbytes = null;
                    string url = getGrpNameUrl + "?";
                    // The password and the user name are each AES-encrypted with
                    // WebManageConstants.AES_KEY, then URL-encoded into a form body alongside the
                    // plain user name.
                    string postDataStr = "uname=" + HttpUtility.UrlEncode(Username) + "&pwd=" + HttpUtility.UrlEncode(Util.AESEncrypt(pwdbytes, hashkey, out IVbytes)) +
                        "&auth=" + HttpUtility.UrlEncode(Util.AESEncrypt(authbytes, hashkey, out IVbytes));
                    if (!httpCon.ExecutePost(serverName, url, postDataStr, objUtil.GetProxyStatus(), "POST",
                                out output, "application/x-www-form-urlencoded"))
                    {
                        RemoteLog.Write_Trace("GetGroupNames failed for " + UserName);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(output))
                        {
                            // The response's "grps" field is a comma-separated string that
                            // replaces the whole list. An empty value keeps the previous list.
                            string groupNames = JObject.Parse(output)["grps"].ToObject<string>();
                            if (!string.IsNullOrEmpty(groupNames))
                            {
                                GroupNames = groupNames.Split(',').ToList();
                                RemoteLog.Write_Trace("Group Names: " + output);
                            }
                            else
                                RemoteLog.Write_Trace("Grp output is empty.");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("GetGroupNames: " + ex.Message);
            }
        }

        /// <summary>
        /// Content must be a JObject whose values convert to strings, or the cast throws and is
        /// logged.
        /// </summary>
        private void UpdateGroupNames(dynamic content)
        {
            Thread.Sleep(1000);
            try
            {
                var dict = ((JObject)content).ToObject<Dictionary<string, string>>();
                if (dict != null && dict.Count > 0)
                {
                    if (dict.Keys.Contains("users"))
                    {
                        string[] users = dict["users"].Split(','); //comma separated list
                        // The update applies only when the comma-separated "users" list contains
                        // this exact UserName and "newGroups" is present. For example, users "a,b"
                        // and UserName "b" replace GroupNames with the new list.
                        if (users.Contains(UserName) && dict.Keys.Contains("newGroups"))
                        {
                            GroupNames = dict["newGroups"].Split(',').ToList();
                            RemoteLog.Write_Trace("Group updated to " + string.Join(",", GroupNames));
                        }
                        else
                            RemoteLog.Write_Trace("Username not found for group updation.");
                    }
                }
                else
                    RemoteLog.Write_Trace("UpdateGroupNames is empty.");
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("UpdateGroupNames: " + ex.Message);
            }
        }

        private void RenameGroupNames(dynamic content)
        {
            Thread.Sleep(1000);
            try
            {
                var dict = ((JObject)content).ToObject<Dictionary<string, string>>();
                if (dict != null && dict.Count > 0)
                {
                    if (dict.Keys.Contains("groupname"))
                    {
                        // The rename happens only if the old name is present and a new name is
                        // given; the old name is removed and the new one is appended at the end.
                        if (GroupNames.Contains(dict["groupname"]) && dict.Keys.Contains("groupnewname"))
                        {
                            GroupNames.Remove(dict["groupname"]);
                            GroupNames.Add(dict["groupnewname"]);
                            RemoteLog.Write_Trace("Group renamed from " + dict["groupname"] + " to " + dict["groupnewname"] + " :: "+ string.Join(",", GroupNames));
                        }
                        else
                            RemoteLog.Write_Trace("Groupname not foud for rename :: " + dict["groupname"]);
                    }
                }
                else
                    RemoteLog.Write_Trace("RenameGroupNames is empty.");
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("UpdateGroupNames: " + ex.Message);
            }
        }

        private void DeleteGroupNames(dynamic content)
        {
            Thread.Sleep(1000);
            try
            {
                var dict = ((JObject)content).ToObject<Dictionary<string, string>>();
                if (dict != null && dict.Count > 0)
                {
                    if (dict.Keys.Contains("deleted_group"))
                    {
                        // List.Remove deletes only the first matching entry, so a duplicated group
                        // name would still pass the filter.
                        if (GroupNames.Contains(dict["deleted_group"]))
                        {
                            GroupNames.Remove(dict["deleted_group"]);
                            RemoteLog.Write_Trace(dict["deleted_group"] + " group is deleted. GroupNames: " + string.Join(",", GroupNames));
                        }
                        else
                            RemoteLog.Write_Trace("Groupname not foud for delete :: " + dict["deleted_group"]);
                    }
                }
                else
                    RemoteLog.Write_Trace("DeleteGroupNames is empty.");
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("DeleteGroupNames: " + ex.Message);
            }
        }
        #endregion

    }
}
