/*
 * Runs remote management for the signed-in user. It reads that user from the common INI, starts
 * the server-time token and opens one websocket client. It then routes the client's messages to
 * backup, restore, settings and scheduler handlers. Pushed messages arrive through OnDataReceived
 * and get no reply. Requests arrive through OnJsonRequestReceived and return the channel to answer
 * on, paired with the answer. Every handler is built fresh per message from the same two paths, so
 * the only state kept between messages is those paths and the current client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IDComponent.AppResource;
using Newtonsoft.Json.Linq;
using RemoteManagement.Channels;
using RemoteManagement.RemoteManageUtil;
using RemoteManagement.Websock;

namespace BrimeRel.RemoteManage
{
    /// <summary>
    /// Web (remote) management from the service: opens the remote-management channel for the
    /// signed-in user and hands each channel message to the handler written for it (backup,
    /// restore, settings).
    /// </summary>
    class CloudManagement
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static CloudManagement instance;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Set once in the constructor. APPPATH and EXEPATH end in a backslash, because file paths
        /// are built by appending names to them.
        /// </summary>
        private readonly string APPPATH, EXEPATH, IBCOMMON, IBWINIDRIVEINI, IBWINSERVERINI, ELMERAIDRIVE;
        private readonly IDComponent.Utility.Util objUtil;
        /// <summary>
        /// Null until StartWebManagement reaches the point of building a client.
        /// OnJsonRequestReceived reads the user and profile from it.
        /// </summary>
        private WebSocketClient webSockClient;

        public static CloudManagement Instance
        {
            get
            {
                // The lock lets concurrent first callers share a single instance instead of each
                // building one.
                lock (instanceLock)
                {
                    // The service's own folders: common application data under ELMERAIDRIVE, and the exe's folder.
                    if (instance == null)
                        instance = new CloudManagement(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + ResourceDictionary.Resources.GetResource("ELMERAIDRIVE") + "\\",
                            System.IO.Path.GetDirectoryName(typeof(CloudManagement).Assembly.Location) + "\\");
                    return instance;
                }
            }
        }

        /// <summary>
        /// Both paths are expected to end in a backslash, as Instance supplies them.
        /// </summary>
        internal CloudManagement(string apppath, string exepath)
        {
            APPPATH = apppath;
            EXEPATH = exepath;
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            // The helper works from the same two folders, so INI reads resolve under APPPATH.
            objUtil = new IDComponent.Utility.Util(apppath, exepath);
        }

        /// <summary>
        /// Opens the channel for the user in the common INI; the server and port come from that
        /// user's server INI (WSSERVER, WSPORT), else from the WebSocketServer setting. Without a
        /// signed-in user nothing is opened.
        /// </summary>
        public void StartWebManagement()
        {
            try
            {
                string sUserName = string.Empty, sProfile = string.Empty, sServer = string.Empty, sPort = string.Empty;
                // User name and profile come from the shared INI in the common folder, not from
                // any per-user file.
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref sProfile);
                // An empty user name means no one is signed in, so no client is built and
                // webSockClient keeps its previous value.
                if (string.IsNullOrEmpty(sUserName))
                {
                    RemoteLog.Write_Trace("StartWebManagement: no signed-in user, remote management not started.");
                    return;
                }
                // Server settings live in a per-user folder named after the user, under the common
                // folder.
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WSSERVER", ref sServer);
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WSPORT", ref sPort);
                if (string.IsNullOrEmpty(sServer))
                {
                    // No server given to the account yet: the WebSocketServer setting (host:port).
                    string[] arrHost = ResourceDictionary.Resources.GetResource("WebSocketServer").Split(':');
                    // For a setting of "host:8080" the server is "host" and the port "8080". For
                    // "host" alone the port keeps whatever WSPORT held, possibly empty.
                    sServer = arrHost[0];
                    sPort = arrHost.Length > 1 ? arrHost[1] : sPort;
                }
                ChannelParams channelParams = new ChannelParams
                {
                    AppPath = APPPATH,
                    ExePath = EXEPATH,
                    Username = sUserName,
                    UsernameforChannel = sUserName,
                    ProfileName = sProfile,
                    ServerIP = sServer,
                    PortNo = sPort,
                    MachineName = Environment.MachineName,
                    SytemUUID = objUtil.GetUUID(),
                    TokenServerTime = new ServerTime(APPPATH, EXEPATH, sUserName)
                };
                // The channel's token is the server time: fetched before the socket opens.
                channelParams.TokenServerTime.StartServerTime(sServer, sPort, true);
                // The handlers are attached before OpenWebSock, so a message arriving as soon as
                // the socket opens still finds them.
                webSockClient = new WebSocketClient(channelParams);
                webSockClient.DataReceived += OnDataReceived;
                webSockClient.JsonRequestReceived += OnJsonRequestReceived;
                webSockClient.OpenWebSock();
            }
            catch (Exception ex)
            {
                // Any failure, including the server-time fetch, is logged and swallowed, so
                // callers never see an exception from here.
                RemoteLog.Write_Trace("StartWebManagement: " + ex.Message);
            }
        }

        /// <summary>A pushed message: backup start, local restore, settings change.</summary>
        internal void OnDataReceived(WebManageDataDetails webData)
        {
            try
            {
                // Each case builds its own handler, so nothing carries over between messages.
                switch (webData.DataType)
                {
                    case ChannelType.backup:
                        // The channel's backup message names its set in the content.
                        if (string.IsNullOrEmpty(webData.Data))
                            webData.Data = Convert.ToString(webData.content);
                        new BackupProcess(APPPATH, EXEPATH).StartBackup(webData, true);
                        break;
                    case ChannelType.localrestore:
                        // User and profile come from the message itself, unlike requests, which
                        // take them from the open client.
                        new RestoreProcess(APPPATH, EXEPATH).ProcessJsonRestoreRequest(ToRequest(webData.content, ChannelType.LocalRestore, webData.Username, webData.ProfileName));
                        break;
                    case ChannelType.settings:
                        // The content must be a JSON object. Any other shape throws on the cast,
                        // and the catch below logs it. Each property becomes one name/value pair
                        // for the INI writer.
                        Dictionary<string, string> settings = ((JObject)webData.content).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                        new SettingsReadWrite(APPPATH, EXEPATH).WriteJsontoINI(settings, webData.Username, webData.ProfileName, false, false, false);
                        break;
                    default:
                        RemoteLog.Write_Trace("CloudManagement: no handler for channel " + webData.DataType);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, back into the client that raised the event.
                RemoteLog.Write_Trace("CloudManagement.OnDataReceived: " + ex.Message);
            }
        }

        /// <summary>A request that wants an answer: restore listing/start, current settings.</summary>
        internal KeyValuePair<ChannelType, dynamic> OnJsonRequestReceived(dynamic requestcontent, ChannelType channelType)
        {
            // If no client has been built yet, both values are empty strings.
            string sUserName = webSockClient != null ? webSockClient.Username : string.Empty;
            string sProfile = webSockClient != null ? webSockClient.Profilename : string.Empty;
            switch (channelType)
            {
                case ChannelType.restore:
                case ChannelType.restoreset:
                case ChannelType.restorestop:
                case ChannelType.getpath:
                case ChannelType.setpath:
                    // Every channel listed above has an entry in RestoreRequests, so the lookup
                    // always finds one. The restore handler's answer is returned on the same
                    // channel the request came on.
                    object answer = new RestoreProcess(APPPATH, EXEPATH).ProcessJsonRestoreRequest(ToRequest(requestcontent, RestoreRequests[channelType], sUserName, sProfile));
                    return new KeyValuePair<ChannelType, dynamic>(channelType, answer);
                case ChannelType.getsettings:
                    // The reply goes out on the settings channel, not on getsettings, and carries
                    // the INI values as JSON.
                    return new KeyValuePair<ChannelType, dynamic>(ChannelType.settings, new SettingsReadWrite(APPPATH, EXEPATH).ConvertAllINIvalueToJson(sUserName, sProfile));
                case ChannelType.getscheduler:
                    // The signed-in profile's schedule records, as the scheduler keeps them.
                    List<IDComponent.Utility.GlobalType.Scheduledval> schlist = null;
                    // The scheduler fills schlist through the ref argument. Only records whose
                    // user and profile match the client's are returned, on the scheduler channel.
                    new IDComponent.Scheduler.SchBackup(APPPATH, EXEPATH, ref schlist);
                    return new KeyValuePair<ChannelType, dynamic>(ChannelType.scheduler, JArray.FromObject(schlist.Where(s => s.username == sUserName && s.ProfileUser == sProfile)));
                default:
                    RemoteLog.Write_Trace("CloudManagement: no handler for request " + channelType);
                    // An unknown request gets a null answer on its own channel.
                    return new KeyValuePair<ChannelType, dynamic>(channelType, null);
            }
        }

        /// <summary>The restore handler's name for each restore message of the channel.</summary>
        private static readonly Dictionary<ChannelType, ChannelType> RestoreRequests = new Dictionary<ChannelType, ChannelType>
        {
            { ChannelType.restore, ChannelType.Restore_Run },
            { ChannelType.restoreset, ChannelType.Restore_GetRestoreset },
            { ChannelType.restorestop, ChannelType.Restore_StopRestore },
            { ChannelType.getpath, ChannelType.Restore_SetDestination },
            { ChannelType.setpath, ChannelType.Restore_SetDestination_In }
        };

        private static WebsockRequest ToRequest(object content, ChannelType channelType, string sUserName, string sProfile)
        {
            // The content travels twice: as text for handlers that parse strings, and as the
            // original object in JObjectContent.
            return new WebsockRequest { channeltype = channelType, username = sUserName, profilename = sProfile, request = Convert.ToString(content), JObjectContent = content };
        }
    }
}
