using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Utility;
using Newtonsoft.Json.Linq;

namespace IDComponent.Connect
{
    /// <summary>
    /// HTTP(S) calls to the product's web service. Hosts come from the callers (mostly from the
    /// resources); a resource "Host.&lt;host&gt;" (host:port) sends the calls for a host that the
    /// code names to that address instead. Loopback
    /// hosts are called over plain http. A call that reaches no server returns false with the
    /// reply "sendfailure".
    /// </summary>
    public class HttpConnect
    {
        public const string SendFailure = "sendfailure";

        private static int running;
        private readonly string logPath;
        private readonly string exePath;

        public delegate void AuthListOutputHandler(Dictionary<string, string> authlist, bool bNeedDateTimeConversiontoLocal = false);

        /// <summary>Raised by <see cref="ExecuteRESTAPI"/> for every entry of the listing it received.</summary>
        public event AuthListOutputHandler AuthListOutputReceived;

        public HttpConnect(string logPath, string exePath)
        {
            this.logPath = logPath;
            this.exePath = exePath;
        }

        /// <summary>True while any call of this process is waiting for its answer.</summary>
        public static bool InProgress
        {
            get { return running > 0; }
        }

        /// <summary>Set by the login screens; an automatic login retries a failed connection once more.</summary>
        public bool IsAutoLogin { get; set; }

        /// <summary>"1" when the proxy check is to be skipped ("AvoidProxy" under [Proxy] in the common INI).</summary>
        public string AvoidProxy
        {
            get
            {
                Util util = new Util(logPath, exePath);
                string value = string.Empty;
                util.ReadUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, "Proxy", "AvoidProxy", ref value);
                return value;
            }
        }

        /// <summary>Address that a proxy check calls: the web service host.</summary>
        public string ProxyCheckUrl
        {
            get { return ResourceDictionary.Resources.GetResource("ServerName"); }
        }

        /// <summary>Calls https://server + page with postData (body for POST, query for GET).</summary>
        public bool ExecutePost(string server, string page, string postData, bool proxy, string method, out string reply, string contentType, bool retry = true)
        {
            return HttpPost(server, page, postData, proxy, "https://", method, out reply, contentType, retry);
        }

        /// <summary>
        /// Calls scheme + server + page. Returns true on an HTTP success with its body in reply;
        /// on an HTTP error false with the error body; when no server answers false with
        /// "sendfailure". With retry, a failed connection is tried once more.
        /// </summary>
        public bool HttpPost(string server, string page, string postData, bool proxy, string scheme, string method, out string reply, string contentType, bool retry)
        {
            return Send(server, null, page, postData, proxy, scheme, method, contentType, retry || IsAutoLogin, out reply);
        }

        /// <summary>Like ExecutePost, but connects to ip when one is given instead of server.</summary>
        public bool ExecutePostWithIP(string server, string ip, string page, string postData, bool proxy, string method, out string reply, string contentType)
        {
            return Send(server, ip, page, postData, proxy, "https://", method, contentType, true, out reply);
        }

        /// <summary>The remote-management REST call: 0 on success, 1 on failure; the answer goes to serverResponse.</summary>
        public int HttpWebManagePost(string server, string page, string postData, bool proxy, string method, ref string serverResponse)
        {
            string reply;
            bool ok = Send(server, null, page, postData, proxy, "https://", method, "application/x-www-form-urlencoded", true, out reply);
            serverResponse = reply;
            return ok ? 0 : 1;
        }

        /// <summary>
        /// Posts to a JSON API (through serverIP when given) and raises AuthListOutputReceived for
        /// every object of the listing it returns (the top array, or the first array inside the
        /// top object). False when the call fails or the answer is no such listing.
        /// </summary>
        public bool ExecuteRESTAPI(string server, string serverIP, string page, string postData, bool proxy, string profileName, bool bNeedDateTimeConversiontoLocal)
        {
            string reply;
            if (!Send(server, serverIP, page, postData, proxy, "https://", "POST", "application/x-www-form-urlencoded", true, out reply))
            {
                return false;
            }
            JArray listing;
            try
            {
                JToken root = JToken.Parse(reply);
                listing = root as JArray;
                if (listing == null && root is JObject)
                {
                    foreach (JProperty property in ((JObject)root).Properties())
                    {
                        listing = property.Value as JArray;
                        if (listing != null)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace("REST answer of " + server + " is no JSON: " + ex.Message);
                return false;
            }
            if (listing == null)
            {
                return false;
            }
            foreach (JObject item in listing.Children<JObject>())
            {
                Dictionary<string, string> entry = new Dictionary<string, string>();
                foreach (JProperty property in item.Properties())
                {
                    entry[property.Name] = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString();
                }
                AuthListOutputReceived?.Invoke(entry, bNeedDateTimeConversiontoLocal);
            }
            return true;
        }

        /// <summary>
        /// A server certificate is accepted when the platform found no fault in it, or when
        /// <see cref="ApiTrustCache"/> holds it as trusted for the host.
        /// </summary>
        public bool ValidateServerCertificate(string host, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, bool logFailure)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            bool trusted = ApiTrustCache.IsTrusted(host, certificate);
            if (!trusted && logFailure)
            {
                Trace("Certificate of " + host + " rejected: " + sslPolicyErrors);
            }
            return trusted;
        }

        private bool Send(string server, string ip, string page, string postData, bool proxy, string scheme, string method, string contentType, bool retry, out string reply)
        {
            System.Threading.Interlocked.Increment(ref running);
            try
            {
                for (int attempt = 0; ; attempt++)
                {
                    bool reached = TrySend(server, ip, page, postData, proxy, scheme, method, contentType, out reply, out bool ok);
                    if (reached || !retry || attempt > 0)
                    {
                        return ok;
                    }
                }
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref running);
            }
        }

        private bool TrySend(string server, string ip, string page, string postData, bool proxy, string scheme, string method, string contentType, out string reply, out bool ok)
        {
            ok = false;
            string url = BuildAddress(server, ip, page, scheme);
            bool isGet = string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase);
            if (isGet && !string.IsNullOrEmpty(postData))
            {
                url += postData;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = string.IsNullOrEmpty(method) ? "POST" : method.ToUpperInvariant();
                request.Timeout = 60000;
                request.Proxy = proxy ? WebRequest.GetSystemWebProxy() : null;
                if (!isGet)
                {
                    byte[] body = Encoding.UTF8.GetBytes(postData ?? string.Empty);
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    reply = ReadBody(response);
                    ok = true;
                    return true;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    reply = ReadBody(response);
                }
                Trace(url + " answered " + ex.Message);
                return true;
            }
            catch (Exception ex)
            {
                Trace(url + " not reached: " + ex.Message);
                reply = SendFailure;
                return false;
            }
        }

        private static string BuildAddress(string server, string ip, string page, string scheme)
        {
            server = server ?? string.Empty;
            string givenScheme = scheme;
            int schemeEnd = server.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd > 0)
            {
                givenScheme = server.Substring(0, schemeEnd + 3);
                server = server.Substring(schemeEnd + 3);
            }
            int slash = server.IndexOf('/');
            string host = slash < 0 ? server : server.Substring(0, slash);
            string path = slash < 0 ? string.Empty : server.Substring(slash);
            string target = host;
            string over = ResourceDictionary.Resources.GetResource("Host." + host);
            if (!string.IsNullOrEmpty(over))
            {
                target = over;
            }
            else if (!string.IsNullOrEmpty(ip))
            {
                target = ip;
            }
            string targetHost = target.Split(':')[0];
            if (targetHost == "127.0.0.1" || string.Equals(targetHost, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                givenScheme = "http://";
            }
            return (string.IsNullOrEmpty(givenScheme) ? "https://" : givenScheme) + target + path + (page ?? string.Empty);
        }

        private static string ReadBody(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void Trace(string text)
        {
            try
            {
                string folder = !string.IsNullOrEmpty(logPath) && Directory.Exists(logPath) ? logPath
                    : !string.IsNullOrEmpty(exePath) && Directory.Exists(exePath) ? exePath : AppDomain.CurrentDomain.BaseDirectory;
                File.AppendAllText(Path.Combine(folder, "HttpConnectTrace.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
            catch (Exception)
            {
                // Tracing must never stop the call.
            }
        }
    }
}
