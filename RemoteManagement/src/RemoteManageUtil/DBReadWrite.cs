/*
 * Turns a content request into a JSON message for a server-side table and sends it, trying a
 * websocket first and an HTTP post second. The public ProcessRequest maps the channel type to a
 * table and copies the content details into a request object. The private overload then serializes
 * that object and runs the retry loop. A "4009" reply raises UpdateWebsockServerToken once to get
 * a fresh token. All callers share one instance obtained through Instance.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WebSocket4Net;
using IDComponent.Connect;
using IDComponent.Utility;

namespace RemoteManagement.RemoteManageUtil
{
    internal class DBReadWrite
    {
        #region local variable

        #region singleton instance 

        /// <summary>
        /// Single shared instance; it is created lazily by Instance and never replaced.
        /// </summary>
        private static DBReadWrite instance = null;
        private static object lockinstance = new object();

        #endregion

        #region path variables

        private string APPPATH = string.Empty;
        private string EXEPATH = string.Empty;
        private string IBCOMMON = string.Empty;
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;

        #endregion

        private Queue<DBReadWriteRequest> qReadWriteRequest;
        private readonly AutoResetEvent RequsetProcessStartSignal;

        Util objUtil;      
        #endregion      
                
        /// <summary>
        /// The handler is told whether the websocket or the REST call got the auth failure, and it
        /// returns the new token to put on the request.
        /// </summary>
        public delegate string websockservertokenupdate(UpdateServerTimeisCalledFrom updateServerTimeisCalledFrom);

        public event websockservertokenupdate UpdateWebsockServerToken;
        
        private DBReadWrite()
        {
            // EXEPATH is given a trailing backslash so it can be joined directly with a file name;
            // both paths are handed to Util.
            APPPATH = Util.GetLocalPath();
            EXEPATH = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            if (!EXEPATH.EndsWith("\\"))
            {
                EXEPATH = EXEPATH + "\\";
            }

            qReadWriteRequest = new Queue<DBReadWriteRequest>();
            RequsetProcessStartSignal = new AutoResetEvent(true);           
            objUtil = new Util(APPPATH, EXEPATH);
        }

        /// <summary>
        /// Double-checked locking: the second null test inside the lock stops two threads that both
        /// saw null from each building an instance.
        /// </summary>
        public static DBReadWrite Instance
       {
            get
            {
                if (instance == null)
                {
                    lock (lockinstance)
                    {
                        if (instance == null)
                        {
                            instance = new DBReadWrite();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// The channel type decides the target table. For example, scheduler and schedulerdelete
        /// both write to the scheduler table, while adoption, register, startstop and backupstatus
        /// share userinformation. The DB channel defaults to insert.
        /// </summary>
        public DBResult ProcessRequest(string ip, string portno, string dbpath, ContentDetails contentdetails, object content, ChannelType channelType, string token, DBChannelType dBChannelType = DBChannelType.insert)
        {
            DBReadWriteRequest request = new DBReadWriteRequest();
            try
            {
                request.channeltype = dBChannelType;
                request.cname = contentdetails.cname;
                request.aname = contentdetails.aname;
                request.pname = contentdetails.pname;
                request.mid = contentdetails.mid;
                request.content = content;
                request.token = token;
                switch (channelType)
                {
                    case ChannelType.backupstatus:
                    case ChannelType.startstop:
                    case ChannelType.register:
                        request.table = DBTableNames.userinformation;
                        break;
                    case ChannelType.backupset:
                    case ChannelType.defaultbackupset:
                    case ChannelType.localbackupset:
                        request.table = DBTableNames.backupset;
                        break;
                    case ChannelType.scheduler:
                    case ChannelType.schedulerdelete:
                        request.table = DBTableNames.scheduler;
                        break;
                    case ChannelType.settings:
                        request.table = DBTableNames.settings;
                        break;
                    case ChannelType.log:
                        request.table = DBTableNames.logs;
                        break;
                    case ChannelType.archivecleanup:
                        request.table = DBTableNames.config;
                        break;
                    case ChannelType.adoption:
                        request.table = DBTableNames.userinformation;
                        break;
                    case ChannelType.all:
                        request.table = DBTableNames.all;
                        break;
                    // An unmapped channel type is only logged. The request still goes out with
                    // table left at the enum's default value.
                    default:
                        RemoteLog.Write_Trace("ProcessRequest no type found :" + channelType.ToString());
                        break;
                }
                return ProcessRequest(ip, portno, dbpath, request);
            }
            catch (Exception ex)
            {
                // A null contentdetails or any other exception lands here and yields a result with
                // Status false and Data null.
                RemoteLog.Write_Trace("ProcessRequestDB with content: " + ex.Message);
                return new DBResult();
            }
        }

        private DBResult ProcessRequest(string ip, string portno, string dbpath, DBReadWriteRequest request)
        {           
            int retrycount = 3;           
            try
            {
                DBJsonFormat obj = new DBJsonFormat
                {
                    channeltype = request.channeltype.ToString(),
                    table = request.table.ToString(),
                    cname = request.cname,
                    aname = request.aname,
                    pname = request.pname,
                    mid = request.mid,
                    content = request.content
                };
                // Only operation requests carry an operation field: custom for the all table, pkey
                // for any single table.
                if (request.channeltype == DBChannelType.operation)
                {
                    if (request.table == DBTableNames.all)
                        obj.operation = DBOperationType.custom.ToString();
                    else
                        obj.operation = DBOperationType.pkey.ToString();
                }               
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
                string uid = Guid.NewGuid().ToString();
                // The GUID only tags this log line and is not sent. The same base64 form of the
                // JSON is what both transports send.
                RemoteLog.Write_Trace("DB request: " + uid + "   ::   " + Util.ConvertToBase64(data));

                DBResult result;
                bool tokenrefreshed = false;
                UpdateServerTimeisCalledFrom calledfrom = UpdateServerTimeisCalledFrom.DBWebsock;
                // Up to three attempts, each websocket first and REST second. After every failed
                // attempt, including the last, the loop waits 5 seconds. Three plain failures
                // therefore take three attempts and 15 seconds of sleep.
                do
                {
                    //Websocket
                    DBWebsock web = new DBWebsock();
                    result = web.StartWebsock("wss://" + ip + ":" + portno + "/" + WebManageConstants.EVSNOTIFY_WS + WebManageConstants.EVSNOTIFYDB + dbpath, Util.ConvertToBase64(data), request.token);
                    calledfrom = UpdateServerTimeisCalledFrom.DBWebsock;
                    // A websocket "4009" skips the REST fallback, because a new token is needed
                    // first; any other websocket failure, including a null Data, tries REST.
                    if (!result.Status && (result.Data == null || result.Data.ToString() != "4009"))
                    {
                        //REST fallback when the socket fails
                        result = new DBHttpCall().PostHttpCall(ip, portno, dbpath, request.channeltype == DBChannelType.read, Util.ConvertToBase64(data));
                        calledfrom = UpdateServerTimeisCalledFrom.DBRestAPI;
                    }
                    // The refresh runs at most once per request and only when a handler is
                    // attached. Because of the reset, even a "4009" on the third attempt still
                    // earns one more try.
                    if (result.Data != null && result.Data.ToString() == "4009" && UpdateWebsockServerToken != null && !tokenrefreshed)
                    {
                        RemoteLog.Write_Trace("Retry call from  DBWrite: " + request.table.ToString());
                        request.token = UpdateWebsockServerToken(calledfrom);
                        tokenrefreshed = true;
                        // Set to 2 so the decrement below brings it to 1. The loop then sends the
                        // request once more, with the new token stored on the request.
                        retrycount = 2;
                    }
                    retrycount--;
                    // Only failures sleep, so a success exits the loop straight away.
                    if (!result.Status)
                    {                        
                        RemoteLog.Write_Trace("DBRetry " + retrycount.ToString());
                        Thread.Sleep(5000);
                    }

                } while (!result.Status && retrycount > 0);

                // On exit the result is either the first success or the last failure seen.
                RemoteLog.Write_Trace("DB response is " + result.Status + " and value is " + result.Data);
                return result;
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("ProcessRequestDB: " + ex.Message);
                return new DBResult();
            }
        }
    }
}
