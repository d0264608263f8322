/*
 * Keeps a running estimate of the server's clock and turns it into a time-based token.
 * StartServerTime posts the user's stored password to a token endpoint, decodes the reply into
 * Unix seconds and stores them as a UTC DateTime. A timer then adds one minute every 60 seconds,
 * and Token and GetServerTime read that running value. WebsockCertValidation separately installs
 * one process-wide certificate check that defers to HttpConnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Utility;
using System.Web;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Threading;

namespace RemoteManagement.RemoteManageUtil
{
    /// <summary>
    /// Registers a certificate validation callback that delegates to HttpConnect and logs failures.
    /// </summary>

    internal static class WebsockCertValidation
    {
        /// <summary>
        /// The handler this class last installed, kept so a later Register can remove it;
        /// ServicePointManager's callback is global to the process.
        /// </summary>
        private static RemoteCertificateValidationCallback current = null;

        /// <summary>
        /// Just register once!
        /// </summary>
        public static void Register(HttpConnect httpConnect, string host)
        {
            // Removing the earlier handler first means repeated calls replace the check instead of
            // stacking handlers.
            if (current != null)
            {
                ServicePointManager.ServerCertificateValidationCallback -= current;
            }

            // The lambda captures httpConnect and host, so every validation passes the host name
            // given to the latest Register. A rejection is logged before the verdict is returned.
            current = (sender, cert, chain, sslPolicyErrors) =>
            {
                var verdict = httpConnect.ValidateServerCertificate(host, cert, chain, sslPolicyErrors, false);
                if (!verdict) RemoteLog.Write_Trace("WebsockCertValidation: certificate failed validation for "+host);
                return verdict;
            };

            ServicePointManager.ServerCertificateValidationCallback += current;
        }
    }

    public class ServerTime
    {        
        string AppPath = string.Empty, ExePath = string.Empty, APPID = string.Empty, username = string.Empty;
        String IBCOMMON = String.Empty;
        string tokenjsp = string.Empty;
        string admintokenjsp = string.Empty;
        HttpConnect httpcall;
        Util objUtil;
        private System.Threading.Timer timer_servertime = null;
        /// <summary>
        /// Estimated server time in UTC. It holds default(DateTime) until StartServerTime succeeds,
        /// so Token and GetServerTime work from that default before then.
        /// </summary>
        DateTime serverdatetime;

        public ServerTime(string apppath, string exepath, string username)
        {
            AppPath = apppath;
            ExePath = exepath;
            this.username = username;
            APPID = ResourceDictionary.Resources.GetResource("Id");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");            
            tokenjsp = ResourceDictionary.Resources.GetResource("Gettoken");
            admintokenjsp = ResourceDictionary.Resources.GetResource("GetAdmintoken");
            httpcall = new HttpConnect(AppPath, ExePath);
            objUtil = new Util(AppPath, ExePath);

        }

        /// <summary>
        /// Runs on a thread-pool thread and adds exactly one minute, so between fetches the
        /// estimate advances in one-minute steps.
        /// </summary>
        private void timer_servertime_Elapsed(object state)
        {            
            try
            {
                serverdatetime = serverdatetime.AddMinutes(1);                
            }
            catch (Exception e)
            {                
                RemoteLog.Write_Trace("Exception in Timer, " + e.Message);
            }            
        }

        public string Token
        {
            get
            {                
                // The token changes only when the timer ticks or StartServerTime refreshes the
                // time.
                return EncryptTime(Convert.ToInt64(Util.DatetimeToLong(serverdatetime)));
            }
        }

        public string GetServerTime()
        {
            try
            {
                long longtime = Convert.ToInt64(Util.DatetimeToLong(serverdatetime));           
                return longtime.ToString();
            }
            catch (Exception)
            {
                
            }
            return string.Empty;
        }

        /// <summary>
        /// Disposing and clearing the timer lets a later StartServerTime create a fresh one; the
        /// stored time stays but no longer advances.
        /// </summary>
        public void stop()
        {
            if (timer_servertime != null)
            {
                timer_servertime.Dispose();
                timer_servertime = null;
            }
        }

        public bool StartServerTime(string serverIP, string portno, bool IsWebsock=false)
        {
            return StartServerTime(serverIP, portno, string.Empty, IsWebsock);
        }

        public bool StartServerTime(string serverIP, string portno, string parentname, bool IsWebsock=false)
        {
            try
            {                
                string token = GetServerToken(serverIP, portno, parentname, IsWebsock);                
                if (string.IsNullOrEmpty(token))
                    return false;
                // The decoded token is ten digits of Unix seconds, so "1234567890" becomes that
                // many seconds after the epoch. A non-numeric token throws, and the method reports
                // false.
                long timestamp = Convert.ToInt64(token);
                serverdatetime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);

                // The timer is created only once; it first ticks 60000 ms after creation and then
                // every 60000 ms. Later calls only reset the time it advances.
                if (timer_servertime == null)
                {
                    RemoteLog.Write_Trace("Timer is Initializing...");
                    AutoResetEvent autoTimerEvent = new AutoResetEvent(false);
                    timer_servertime = new System.Threading.Timer(timer_servertime_Elapsed, autoTimerEvent, 60000, 60000);                    
                }
                return true;
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("StartServerTime: " + ex.Message);
                return false;
            }
        }

        private string GetServerToken(string serverIP, string portno, string parentusername, bool IsWebsock)
        {
            string pwd = string.Empty;
            string responseString = string.Empty;
            string token = string.Empty;
            try
            {
                try
                {
                    // The password file is read as UTF-16 from the user's folder. If the first
                    // read throws, the method waits five seconds and tries once more, and only the
                    // second failure is logged.
                    pwd = File.ReadAllText("" + AppPath + IBCOMMON + "\\" + username.Trim() + "\\" + username.Trim() + ".txt", Encoding.Unicode);
                }
                catch (Exception e)
                {
                    Thread.Sleep(5000);
                    try
                    {
                        pwd = File.ReadAllText("" + AppPath + IBCOMMON + "\\" + username.Trim() + "\\" + username.Trim() + ".txt", Encoding.Unicode);
                    }
                    catch (Exception ee)
                    {
                        RemoteLog.Write_Trace("GetServerToken read: " + ee.Message);
                    }
                }

                pwd = Util.DecryptPwd(pwd);

                if (string.IsNullOrEmpty(pwd))
                {
                    RemoteLog.Write_Trace("GetServerToken pwd is null");
                    return string.Empty;
                }
                string enginename = ResourceDictionary.Resources.GetResource("TomcatServerName");
                // With a parent user name, the admin token endpoint is called and the parent is
                // sent along with uid and pwd. All values are URL-encoded because they form a
                // form-urlencoded body.
                if (string.IsNullOrEmpty(parentusername))
                {
                    httpcall.ExecutePost(
                    enginename,
                    tokenjsp + "?",
                    "uid=" + HttpUtility.UrlEncode(username) + "&pwd=" + HttpUtility.UrlEncode(pwd),
                    objUtil.GetProxyStatus(),
                    "POST",
                    out responseString ,
                    "application/x-www-form-urlencoded",
                    IsWebsock);
                }
                else
                {
                    httpcall.ExecutePost(
                    enginename,
                    admintokenjsp + "?",
                    "parent=" + HttpUtility.UrlEncode(parentusername) + "&uid=" + HttpUtility.UrlEncode(username) + "&pwd=" + HttpUtility.UrlEncode(pwd),
                    objUtil.GetProxyStatus(),
                    "POST",
                    out responseString,
                    "application/x-www-form-urlencoded",
                    IsWebsock);
                }


                responseString = responseString.TrimStart(new char[] { '\n', '\r' }).TrimEnd(new char[] { '\n', '\r' });

                if (string.IsNullOrEmpty(responseString))
                {
                    RemoteLog.Write_Trace("GetServerToken outparam is null");
                    return string.Empty;
                }

                // The match ignores case, so any casing of "invalid login" in the reply returns an
                // empty token.
                if (responseString.ToLowerInvariant().Contains("invalid login"))
                {
                    RemoteLog.Write_Trace("GetServerToken in invalid");
                    return token;
                }

                token = Util.GetJsonAttribValue("token", responseString);
                RemoteLog.Write_Trace("Rm_string : " + token);
                token = DecryptTime(long.Parse(token));
            }
            catch (Exception e)
            {
                RemoteLog.Write_Trace("Exception in GetServerToken : " + e.Message);
            }
            return token;
        }

        /// <summary>
        /// Formats the number as four zero-padded groups of four digits, reverses the shuffle in
        /// each group with decrypt and keeps the first ten characters. For example,
        /// 3412785600900000 gives 3412, 7856, 0090, 0000, which become 1234, 5678, 9000, 0000, and
        /// the result is "1234567890".
        /// </summary>
        string DecryptTime(long input)
        {
            string[] splitsrc = input.ToString("0000-0000-0000-0000").Split('-');
            string[] splitstr = new string[4];
            int i = 0;

            for (i = 0; i < splitsrc.Length; i++)
            {
                splitstr[i] = decrypt(splitsrc[i]);
            }
            return (string.Join("", splitstr)).Remove(10);
        }

        /// <summary>
        /// Right-pads the digits with zeros to sixteen, splits them into groups of four and
        /// shuffles each group with encrypt. For example, 1234567890 becomes 1234567890000000, and
        /// its groups turn into 3412, 7856, 0090, 0000.
        /// </summary>
        string EncryptTime(long input)
        {
            long tmime = long.Parse(input.ToString().PadRight(16, '0'));
            string[] splitstr = tmime.ToString("0000-0000-0000-0000").Split('-');
            string[] splitstr1 = new string[4];
            int i = 0;

            for (i = 0; i < splitstr.Length; i++)
            {
                splitstr1[i] = encrypt(splitstr[i]);
            }
            return string.Join("", splitstr1);
        }

        /// <summary>
        /// Swaps the two halves of a four-digit group by reversing each pair and then the whole
        /// string: "1234" becomes "21" + "43", which reverses to "3412".
        /// </summary>
        string encrypt(string strtime)
        {
            string encstr = string.Empty;
            char[] temp = strtime.Substring(0, 2).ToCharArray();
            Array.Reverse(temp);
            char[] temp1 = strtime.Substring(2, 2).ToCharArray();
            Array.Reverse(temp1);
            char[] temp2 = (new string(temp) + new string(temp1)).ToCharArray();
            Array.Reverse(temp2);            
            return new string(temp2);
        }

        /// <summary>
        /// Inverse of encrypt: reversing "3412" gives "2143", and reversing each pair back gives
        /// "12" + "34", that is "1234".
        /// </summary>
        string decrypt(string strtime)
        {            
            string decstr = string.Empty;
            char[] temp = strtime.ToCharArray();            
            Array.Reverse(temp);
            string tempstr = new string(temp);
            char[] tempchr1 = tempstr.Substring(0, 2).ToCharArray();            
            Array.Reverse(tempchr1);
            char[] tempchr2 = tempstr.Substring(2, 2).ToCharArray();            
            Array.Reverse(tempchr2);            
            return (new string(tempchr1) + new string(tempchr2));
        }
        
    }
}
