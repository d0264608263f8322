/*
 * Runs one database request over a websocket and blocks the caller until a reply, a close or an
 * error arrives. StartWebsock opens the socket with client and session-token cookies, then waits
 * on RequsetUpdateFinishedSignal. The event handlers fill the shared dbResult and set that signal.
 * A timeout-channel message adjusts the ping interval and resends the stored content; any other
 * message is decoded as the successful reply. Each instance holds one result and one signal, so
 * DBReadWrite creates a new one per attempt.
 */
using System;
using System.Security.Authentication;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using IDComponent.Utility;
using IDComponent.Connect;

namespace RemoteManagement.RemoteManageUtil
{
    internal class DBWebsock
    {
        /// <summary>
        /// Starts unset, so StartWebsock blocks until the MessageReceived, Closed or Error handler
        /// calls Set.
        /// </summary>
        private readonly AutoResetEvent RequsetUpdateFinishedSignal;

        private WebSocket websocket;
        /// <summary>
        /// Kept in a field so the message handler can resend the same payload after a timeout
        /// message.
        /// </summary>
        private string contenttosend = string.Empty;
        private DBResult dbResult;

        public DBWebsock()
        {
            RequsetUpdateFinishedSignal = new AutoResetEvent(false);
            dbResult = new DBResult();
        }

        public DBResult StartWebsock(string endpoint, string content, string token)
        {
            try
            {
                contenttosend = content;
                List<KeyValuePair<string, string>> cookies = new List<KeyValuePair<string, string>>();
                cookies.Add(new KeyValuePair<string, string>("client", WebManageConstants.GID_WIN));
                cookies.Add(new KeyValuePair<string, string>("st", token));
                // Only the host part of the endpoint is used to register certificate validation.
                string Domain = new Uri(endpoint).Host;
                string APPPATH = Util.GetLocalPath();
                string EXEPATH = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

                //Cert authentication register
                WebsockCertValidation.Register(new HttpConnect(APPPATH, EXEPATH), Domain);
               
                websocket = new WebSocket(endpoint, string.Empty, null, cookies, null, "https://www.brivedor.com", WebSocketVersion.None, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12);
                
                websocket.MessageReceived += Websocket_MessageReceived;
                websocket.Closed += Websocket_Closed;
                websocket.Error += Websocket_Error;
                // Pings every 10 seconds until the server's timeout message sets a different
                // interval.
                websocket.EnableAutoSendPing = true;
                websocket.AutoSendPingInterval = 10;

                websocket.Open();
                RemoteLog.Write_Trace("DB url : " + Util.EncryptContent(endpoint + "st = " + token));
                
                // The wait has no timeout. The finally blocks in the Closed and Error handlers
                // release it even when those handlers throw.
                RequsetUpdateFinishedSignal.WaitOne();                
                websocket.Dispose();                
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("Exception occured in StartWebsock " + ex.Message);
                dbResult.Status = false;
                if (websocket != null)
                {
                    try
                    {
                        // The "?stop" reason is what the Closed handler checks so that it does not
                        // log this close.
                        websocket.Close("?stop");
                        websocket.Dispose();
                        
                    }
                    catch
                    {

                    }
                }
               
            }
            finally{
                websocket = null;
            }

            return dbResult;
        }
               
        private void Websocket_Opened(object sender, EventArgs e)
        {
            try
            {
                websocket.Send(contenttosend);
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("DB_Websocket_Opened: " + ex.Message);
            }
        }
                
        private void Websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {   
            try
            {                
                ReadChannelDetails readchanneldetails = RemoteUtil.ParseReadData(e.Message);
                if (readchanneldetails.channeltype == ChannelType.timeout)
                {
                    // For example, a value of 30 sets the ping interval to 27. Values below 4 keep
                    // the current interval, since subtracting 3 would leave less than 1.
                    int _serverpingtime = Convert.ToInt16(readchanneldetails.content);
                    if (_serverpingtime >= 4)
                    {
                        websocket.AutoSendPingInterval = _serverpingtime - 3;
                        websocket.ChangeAutoSendPingInterval(websocket.AutoSendPingInterval);
                    }
                    //get initial response send again
                    websocket.Send(contenttosend);
                }
                else
                {
                    // Any message that is not a timeout counts as success; its base64 body is
                    // decoded before DBReadWrite reads it.
                    dbResult.Status = true;                 
                    dbResult.Data = Util.ConvertFromBase64(e.Message);
                    RequsetUpdateFinishedSignal.Set();
                }
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("DB_Websocket_MessageReceived: " + ex.Message);
            }
        }

        private void Websocket_Closed(object sender, EventArgs e)
        {
            try { 
            if (e is ClosedEventArgs)
            {
                ClosedEventArgs ex = (e as ClosedEventArgs);
                if (ex.Reason.ToLowerInvariant() != "?stop")
                {
                    //close upon instructions are not logged
                    RemoteLog.Write_Trace("DB_Closed with reason: " + ex.Reason);
                }

                // Either the reason text or code 4009 marks an auth failure. Data then holds the
                // close code as text, which DBReadWrite compares with "4009" to choose a token
                // refresh over the REST fallback.
                if(ex.Reason.ToLowerInvariant().Trim() == "user authentication failed" || ex.Code == 4009 )
                {
                        dbResult.Status = false;
                        dbResult.Data = ex.Code.ToString();
                }
            }
           return;
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("DB_Websocket_Closed: " + ex.Message);
                return;
            }
            finally
            {
                // Set even after an exception here, so the close still releases StartWebsock.
                RequsetUpdateFinishedSignal.Set();
            }
        }

        private void Websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            try
            {            
                // Data is left as it was, normally null, so DBReadWrite goes on to the REST
                // fallback.
                dbResult.Status = false;
                RemoteLog.Write_Trace("Received DB_Error: " + e.Exception.Message);
                return;
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("DB_Websocket_Error: " + ex.Message);
                return;
            }
            finally
            {
                RequsetUpdateFinishedSignal.Set();
            }
        }
    }
}
