/*
 * Sends one database request by HTTP POST, the fallback DBReadWrite uses when the websocket
 * attempt fails, and wraps the outcome in a DBResult. The read flag picks the sub or push
 * endpoint. The base64 reply is decoded, and an authentication-failure reply becomes the code
 * "4009", which DBReadWrite treats as a prompt to refresh its token.
 */
using System;
using System.Web;
using System.Reflection;
using System.IO;
using IDComponent.Utility;

namespace RemoteManagement.RemoteManageUtil
{
    internal class DBHttpCall
    {
        /// <summary>
        /// Created once per instance and returned by reference; DBReadWrite builds a new DBHttpCall
        /// for each fallback, so results never carry over between requests.
        /// </summary>
        private DBResult dbResult;
        public DBHttpCall()
        {
            dbResult = new DBResult();
        }                       
        
        public DBResult PostHttpCall(string serverip,string portno, string dbpath, bool read, string request)
        {
            string serverResponse = string.Empty;
            try
            {
                Util objutill = new Util(Util.GetLocalPath(), Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location));
                IDComponent.Connect.HttpConnect httpconnect = new IDComponent.Connect.HttpConnect(Util.GetLocalPath(), Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location));
                // Status is true only when HttpWebManagePost returns 0. The server IP is joined
                // with port 443, and the path ends in "sub?" for reads and "push?" otherwise.
                dbResult.Status = httpconnect.HttpWebManagePost(serverip + ":443", "/" + WebManageConstants.EVSNOTIFY_REST + "/" + (read ? "sub" : "push") + "?", "endpoint=" + dbpath + "&data=" + request, objutill.GetProxyStatus(),method:"POST", serverResponse:ref serverResponse) == 0;

                if(!string.IsNullOrEmpty(serverResponse))
                {
                    serverResponse = Util.ConvertFromBase64(serverResponse);
                    // The match ignores case, so any reply containing this phrase is reported as
                    // "4009", the same code the websocket close handler reports.
                    if (serverResponse.ToLowerInvariant().Contains("user authentication failed"))
                    {
                        dbResult.Data = "4009";
                    }
                    else
                    {
                        dbResult.Data = serverResponse;
                    }
                }
                else
                {
                    dbResult.Data = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves Status false and Data null, which DBReadWrite reads as a
                // failure that is not an authentication error.
                RemoteLog.Write_Trace("PostHttpCall: " + ex.Message);
                dbResult.Status = false;
                dbResult.Data = null;
            }
          
            return dbResult;
        }        
    }
}
