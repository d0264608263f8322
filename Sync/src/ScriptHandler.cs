/*
 * Sends form-encoded HTTPS requests to configured service endpoints and returns the raw response
 * text to the caller. Most methods follow the same path. They bring up certificate pinning through
 * SpkiPinningManager, may install an authenticated default proxy from settings read by
 * UserSettingsReaderWriter, build a UTF-8 form body, attach a client certificate from
 * GetClientCertificate, post, read the whole response, and end the pinned request in a finally
 * block. Proxy and SecurityProtocol assignments are process-wide, so they are state shared by
 * every method here and by any other WebRequest user. Failures are caught and traced, and the
 * method returns an empty string, "ERROR" or text starting with "Error", depending on the method.
 * The status call alone encrypts credentials with AesEncrypt over a GenerateIV vector and hands a
 * GET URL to BriveDorAccountInfo.ExecuteApi.
 */
namespace Sync
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Policy;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;

    #endregion

    #region main class
    /// <summary>
    /// Used for script handling
    /// </summary>
    class ScriptHandler
    {
        #region
        /// <summary>
        /// Posts strInput as the URL-encoded payLoad field of an "action=push" form to the
        /// /pns/broadcast path on the host stored under ConfigurationKey.PNS, and returns the
        /// response body. It returns an empty string when pins are unavailable or any step throws.
        /// Unlike the other posting methods it attaches no client certificate. For example,
        /// strInput "a b" produces the body "action=push&amp;payLoad=a+b", because
        /// HttpUtility.UrlEncode writes a space as "+".
        /// </summary>
        internal string ScriptPostForSetVersionPNS(string strInput, string ConfigPath)
        {
            try
            {
                // PreparePinnedHttps must succeed before any request is built. When it returns
                // false the method returns before entering the inner try, so EndPinnedRequest is
                // never called for a request that was not prepared.
                if (!SpkiPinningManager.PreparePinnedHttps(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "ScriptPostForSetVersionPNS failed: SPKI pins unavailable.");
                    return "";
                }

                try
                {
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    // The default proxy is replaced only when the proxy mode is Manual or
                    // AutoDetect and ProxyrequiresPassword reads exactly "True". In every other
                    // case WebRequest.DefaultWebProxy keeps whatever an earlier call in the
                    // process set. Server and port are joined as "server:port".
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        if (UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword) == "True")
                        {
                            WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                            {
                                Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                            };
                        }
                    }

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PNS) + "/pns/broadcast");
                    request.Method = "POST";
                    // PreAuthenticate lets HttpWebRequest send an Authorization header on later
                    // requests to the same URI once the first one has authenticated.
                    request.PreAuthenticate = true;

                    string postData = "action=push";
                    postData += "&payLoad=";
                    postData += HttpUtility.UrlEncode(strInput);
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                    request.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength is the UTF-8 byte count of the body. It must be set before
                    // GetRequestStream and must match the bytes written, or the request fails.
                    request.ContentLength = byteArray.Length;

                    // The request stream is closed before GetResponse, which completes the upload.
                    // Reversing this order would leave the body unfinished.
                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    // GetResponse throws a WebException for error status codes. That exception
                    // runs the finally block first and then lands in the outer catch, which
                    // returns "".
                    WebResponse res = request.GetResponse();
                    Stream stream = res.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "ScriptPostForSetVersionPNS: " + str);
                    sr.Close();
                    stream.Close();

                    res.Close();
                    return str;
                }
                finally
                {
                    // Runs both on success and on any exception inside the inner try, keeping
                    // every successful PreparePinnedHttps paired with one EndPinnedRequest.
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                // The outer catch also covers exceptions thrown by PreparePinnedHttps itself,
                // which occur before the finally is in scope.
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in ScriptPostForSetVersionPNS ### : " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Posts user credentials and a list of file paths to the VideoConversionUrl resource with
        /// a client certificate, and returns the response or "" on failure. FilePaths is a
        /// "||"-separated list. Each piece becomes its own repeated "p" field after backslashes are
        /// turned into forward slashes. For example, "a\b||c" yields "&amp;p=a%2fb&amp;p=c". A null
        /// FilePaths throws in Replace and ends in the catch.
        /// </summary>
        public string ScriptPostForVideoConversion(string FilePaths, string userId, string password, string ConfigPath)
        {
            try
            {
                if (!SpkiPinningManager.PreparePinnedHttps(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "ScriptPostForVideoConversion failed: SPKI pins unavailable.");
                    return "";
                }

                try
                {
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        if (UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword) == "True")
                        {
                            WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                            {
                                Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                            };
                        }
                    }

                    // The resource value is passed to UriBuilder as the host of an https URI, so
                    // the scheme always comes from this code rather than from the resource.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new UriBuilder("https", Sync.Properties.Resources.VideoConversionUrl).ToString());
                    // A new X509Certificate2 is built from the GetClientCertificate bytes on every
                    // call. If those bytes are not a valid certificate, the constructor throws and
                    // the method returns "".
                    byte[] hddSignature = GetClientCertificate();
                    request.ClientCertificates.Add(new X509Certificate2(hddSignature));
                    request.Method = "POST";
                    request.PreAuthenticate = true;

                    string postData = "username=";
                    postData += HttpUtility.UrlEncode(userId);
                    postData += "&password=";
                    postData += HttpUtility.UrlEncode(password);
                    FilePaths = FilePaths.Replace("\\", "/");
                    // StringSplitOptions.None keeps empty pieces, so a trailing "||" adds an empty
                    // "p=" field to the body.
                    string[] paths = FilePaths.Split(new string[] { "||" }, StringSplitOptions.None);

                    for (int i = 0; i < paths.Length; i++)
                    {
                        postData += "&p=";
                        postData += HttpUtility.UrlEncode(paths[i]);
                    }

                    var privateKey = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.EncryptionKey);
                    // The pvtkey field is sent only when the EncryptionKey setting is anything
                    // other than the literal "DEFAULT". Its value is URL-encoded like the other
                    // fields.
                    if (privateKey != "DEFAULT")
                    {
                        postData += "&pvtkey=";
                        postData += HttpUtility.UrlEncode(privateKey);
                    }

                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    WebResponse res = request.GetResponse();
                    Stream stream = res.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Result of video conversion : " + str);
                    sr.Close();
                    stream.Close();

                    res.Close();
                    return str;
                }
                finally
                {
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in ScriptPostForVideoConversion ### : " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Used for making <see cref="HttpWebRequest"/> to a particular URL to get account info
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="urlToCall"></param>
        /// <param name="accessTokenRequired"></param>
        /// <returns>Returns response string</returns>
        public string ScriptPostAccInfo(string userId, string password, string urlToCall, bool accessTokenRequired, string ConfigPath)
        {
            try
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Entered ScriptPostAccInfo");

                if (!SpkiPinningManager.PreparePinnedHttps(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "ScriptPostAccInfo failed: SPKI pins unavailable.");
                    return "";
                }

                try
                {
                    // flag records whether the combined TLS 1.0/1.1/1.2 assignment succeeded. The
                    // certificate step below uses it: when flag is false the certificate is loaded
                    // with an empty-string password argument. If the TLS 1.0 fallback also throws,
                    // flag stays at its initial true and the SSL 3.0 branch runs.
                    bool flag = true;
                    try
                    {
                        // The SecurityProtocolType values are bit flags combined with OR. The
                        // assignment changes the protocols for every later connection in the
                        // process, not just this request.
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        flag = true;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in  ServicePointManager.SecurityProtocol  Going with TLS1.0");
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                            flag = false;
                        }
                        catch (Exception)
                        {
                            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in  ServicePointManager.SecurityProtocol  Going with SSL3.0");
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                        }
                    }

                    // Dealing with proxy settings
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    // Unlike the other methods, this one recomputes and persists
                    // ProxyrequiresPassword. It writes "False" when either proxy credential equals
                    // the name of ConfigurationKey.NoFileorKey or is empty. Otherwise it writes
                    // "True" and installs the authenticated proxy. The other methods only read
                    // that flag, so their proxy behaviour depends on the value last written here.
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        string strProxyUserId = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy);
                        string strProxyPwd = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy);
                        if (strProxyUserId == ConfigurationKey.NoFileorKey.ToString() || strProxyPwd == ConfigurationKey.NoFileorKey.ToString())
                        {
                            UserSettingsReaderWriter.SetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword, "False");
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(strProxyUserId) || string.IsNullOrEmpty(strProxyPwd))
                            {
                                UserSettingsReaderWriter.SetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword, "False");
                            }
                            else
                            {
                                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Set proxy requires pswd.");
                                UserSettingsReaderWriter.SetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword, "True");
                                WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                                {
                                    Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                                };

                            }
                        }
                    }

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new UriBuilder("https", urlToCall).ToString().TrimEnd('/'));
                    request.Method = "POST";

                    // Adding certificate
                    byte[] byteCertificate = GetClientCertificate();
                    if (flag)
                        request.ClientCertificates.Add(new X509Certificate2(byteCertificate));
                    else
                        request.ClientCertificates.Add(new X509Certificate2(byteCertificate, ""));

                    string postData = "username=" + HttpUtility.UrlEncode(userId);
                    postData += "&password=" + HttpUtility.UrlEncode(password);

                    // access_token=Y is appended only when accessTokenRequired is true. Otherwise
                    // the body carries just username and password.
                    if (accessTokenRequired)
                    {
                        postData += "&access_token=" + HttpUtility.UrlEncode("Y");
                    }

                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    WebResponse res = request.GetResponse();
                    Stream stream = res.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();

                    sr.Close();
                    stream.Close();

                    res.Close();

                    // The body is returned untrimmed and, unlike most methods here, is not written
                    // to the trace.
                    return str;
                }
                finally
                {
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in ScriptPostAccInfo ### : " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Requests a share of one item by posting uid, pwd and the fixed fields op_type=share and
        /// from=sync to the GetTokenUrl resource. That resource is used as a complete URL, not
        /// passed through UriBuilder. Returns the trimmed response, or "" when pins are unavailable
        /// or any step throws. A null filePathToShare throws in EndsWith and ends in the catch.
        /// </summary>
        public string ShareItemOnBrivedor(string userId, string password, string filePathToShare, string ConfigPath)
        {
            try
            {
                if (!SpkiPinningManager.PreparePinnedHttps(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "ShareItemOnBrivedor failed: SPKI pins unavailable.");
                    return "";
                }

                try
                {
                    // Dealing with proxy settings
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        if (UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword) == "True")
                        {
                            WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                            {
                                Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                            };
                        }
                    }

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Sync.Properties.Resources.GetTokenUrl);
                    byte[] byteCertificate = GetClientCertificate();
                    request.ClientCertificates.Add(new X509Certificate2(byteCertificate));
                    request.Method = "POST";
                    request.PreAuthenticate = true;

                    string postData = "uid=";
                    postData += HttpUtility.UrlEncode(userId);
                    postData += "&pwd=";
                    postData += HttpUtility.UrlEncode(password);
                    postData += "&op_type=share&from=sync";

                    // A path ending in "/" is sent as folderPaths and any other path as filePaths.
                    // For example, "docs/" gives "&folderPaths=docs%2f" and "docs/a.txt" gives
                    // "&filePaths=docs%2fa.txt".
                    if (filePathToShare.EndsWith("/"))
                        postData += "&folderPaths=";
                    else
                        postData += "&filePaths=";

                    postData += HttpUtility.UrlEncode(filePathToShare);
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    WebResponse res = request.GetResponse();
                    Stream stream = res.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();
                    sr.Close();
                    stream.Close();

                    res.Close();
                    // This is the only method that trims leading and trailing whitespace from the
                    // response; the others return the body exactly as read.
                    return str.Trim();
                }
                finally
                {
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "### Exception in ShareItemOnBrivedor ### : " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Used for making <see cref="HttpWebRequest"/> to a particular URL to get linking info which is basically a POST call
        /// </summary>
        /// <returns>Returns response string</returns>
        public string CallScriptForLink(string BriveDorUserId, string BriveDorPassword, string ConfigPath)
        {
            try
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "CallScriptForLink: Ensuring SPKI pins before request.");

                // Uses EnsureValidPins and BeginPinnedRequest as two separate steps instead of
                // PreparePinnedHttps. BeginPinnedRequest is called only after validation succeeds
                // and before the try, so the finally's EndPinnedRequest balances exactly one
                // begin. Failure returns "ERROR" rather than "", so callers can tell it apart from
                // an empty server reply.
                if (!SpkiPinningManager.EnsureValidPins(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "CallScriptForLink failed: SPKI pinning validation failed; valid pins are unavailable.");
                    return "ERROR";
                }

                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "CallScriptForLink: SPKI pins available; starting pinned HTTPS request.");
                SpkiPinningManager.BeginPinnedRequest();

                try
                {
                    // Dealing with proxy settings
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        if (UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword) == "True")
                        {
                            WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                            {
                                Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                            };
                        }
                    }

                    // LinkComputer is a resource used directly as the full request URL.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Sync.Properties.Resources.LinkComputer);
                    byte[] byteCertificate = GetClientCertificate();
                    request.ClientCertificates.Add(new X509Certificate2(byteCertificate));

                    request.Method = "POST";
                    request.PreAuthenticate = true;

                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Write Device_ID_Ver : 1");
                    // Device_ID_Ver is written as "1" before the device id is computed and before
                    // the post is sent. The setting therefore stays at "1" even if the request
                    // later fails.
                    UserSettingsReaderWriter.SetConfigurationValue(ConfigPath, ConfigurationKey.Device_ID_Ver, "1");

                    string postData = "username=";
                    postData += HttpUtility.UrlEncode(BriveDorUserId);
                    postData += "&password=";
                    postData += HttpUtility.UrlEncode(BriveDorPassword);
                    postData += "&device_name=";
                    // The body identifies the device by Environment.MachineName and by
                    // EVSAPI.GetHDDSignature for this user and config path. device_type is always
                    // 0 and app_type is always "S".
                    postData += HttpUtility.UrlEncode(Environment.MachineName);
                    postData += "&device_id=";
                    postData += HttpUtility.UrlEncode(EVSAPI.GetHDDSignature(BriveDorUserId, ConfigPath));
                    postData += "&device_type=0";
                    postData += "&app_type=";
                    postData += HttpUtility.UrlEncode("S");

                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();
                    sr.Close();
                    stream.Close();
                    response.Close();

                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Response from CallScriptForLink  : " + str);

                    return str;
                }
                finally
                {
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in CallScriptForLink : " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "ERROR";
            }
        }

        /// <summary>
        /// Posts username, password, device id and app_type to the UnlinkComputerUsername resource,
        /// using the same EnsureValidPins and BeginPinnedRequest sequence as CallScriptForLink.
        /// Returns the response body, or "ERROR" when pins are unavailable or anything throws. The
        /// form body is assembled before the request object exists, which makes no difference to
        /// what is sent.
        /// </summary>
        public string CallScriptForUnLink(string BriveDorUserId, string BriveDorPassword, string ConfigPath)
        {
            try
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "CallScriptForUnLink: Ensuring SPKI pins before request.");

                if (!SpkiPinningManager.EnsureValidPins(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "CallScriptForUnLink failed: SPKI pinning validation failed; valid pins are unavailable.");
                    return "ERROR";
                }

                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "CallScriptForUnLink: SPKI pins available; starting pinned HTTPS request.");
                SpkiPinningManager.BeginPinnedRequest();

                try

                {
                    // Dealing with proxy settings
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        if (UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword) == "True")
                        {
                            WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                            {
                                Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                            };
                        }
                    }

                    string postData = "username=";
                    postData += HttpUtility.UrlEncode(BriveDorUserId);
                    postData += "&password=";
                    postData += HttpUtility.UrlEncode(BriveDorPassword);
                    postData += "&device_id=";
                    postData += HttpUtility.UrlEncode(EVSAPI.GetHDDSignature(BriveDorUserId, ConfigPath));
                    postData += "&app_type=";
                    postData += HttpUtility.UrlEncode("S");

                    string strUrlToCall = Sync.Properties.Resources.UnlinkComputerUsername;
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "idUnlink with username[" + BriveDorUserId + "]");

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrlToCall);
                    byte[] byteCertificate = GetClientCertificate();
                    request.ClientCertificates.Add(new X509Certificate2(byteCertificate));
                    // Every call sends the same x-api-key header value, taken from the literal in
                    // apikey. It is added alongside the client certificate.
                    string apikey = "<API_KEY>";
                    request.Headers.Add("x-api-key", apikey);
                    request.Method = "POST";
                    request.PreAuthenticate = true;

                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();
                    sr.Close();
                    stream.Close();

                    response.Close();

                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Response from CallScriptForUnlink  : " + str);

                    return str;
                }
                finally
                {
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in CallScriptUnlink  : " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "ERROR";
            }
        }

        /// <summary>
        /// Fetches the device's link status with a GET whose query carries the AES-encrypted user
        /// name and password. It never throws to the caller and always returns text. A missing user
        /// id gives "Error : Username or password is missing.", a missing password gives "Error :
        /// password is missing.", and an exception gives "Error occurred: " plus the message. No
        /// SpkiPinningManager call is made in this method; the request is delegated to ExecuteApi.
        /// </summary>
        public string CallScriptForGetComputerStatus(string BriveDorUserId, string BriveDorPassword, string ConfigPath)
        {
            if (string.IsNullOrEmpty(BriveDorUserId))
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Username or password is empty, aborting API call.");
                return ("Error : Username or password is missing.");
            }

            try
            {
                // Restricts the process-wide protocol setting to TLS 1.2 only. This replaces any
                // wider setting that ScriptPostAccInfo applied earlier, for every later
                // connection.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string passWord = BriveDorPassword;
                // By this point the user id is known to be non-empty, so this branch is reached
                // only when the password is null or empty.
                if (string.IsNullOrEmpty(BriveDorUserId) || string.IsNullOrEmpty(passWord))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Username or password is empty, aborting API call.");
                    return ("Error : password is missing.");
                }

                // AesEncrypt converts this key to bytes with UTF-8. Aes accepts only 16, 24 or 32
                // bytes, so a key of any other byte length throws and the catch returns "Error
                // occurred: ...".
                string key = "YOUR_16_BYTE_KEY";
                // One fresh IV is generated per call and used for both the user name and the
                // password. Each encrypted value carries that IV as its first 16 bytes.
                byte[] randomiv = GenerateIV();
                string username = AesEncrypt(BriveDorUserId, key, randomiv);
                string password = AesEncrypt(BriveDorPassword, key, randomiv);
                // The device id is URL-encoded here because it goes into a query string. The two
                // encrypted values need no further encoding, since AesEncrypt already returns them
                // URL-encoded.
                string deviceId = HttpUtility.UrlEncode(EVSAPI.GetHDDSignature(BriveDorUserId, ConfigPath));

                // Construct URL
                string devicesUrl = Sync.Properties.Resources.LinkStatus;
                // The query is built as
                // LinkStatus?PASSWORD=...&USERNAME=...&app_type=S&device_id=...&op_type=xml, with
                // the fields in that order appended directly to the resource value.
                devicesUrl = devicesUrl + "?PASSWORD=" + password + "&USERNAME=" + username + "&app_type=S&device_id=" + deviceId + "&op_type=xml";

                string method = "GET";
                var headers = new Dictionary<string, string>();
                // The GET carries no body and no extra headers. The content type is passed to
                // ExecuteApi anyway.
                string payload = null;
                string contentType = @"application/x-www-form-urlencoded";

                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "CallScriptForGetComputerStatus: starting pinned HTTPS via ExecuteApi.");

                string str = BriveDorAccountInfo.ExecuteApi(devicesUrl, method, headers, payload, contentType);

                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Response from CallScriptForGetComputerStatus  : " + str);
                return str;
            }
            catch (Exception ex)
            {
                //error
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in GetBriveDorAccountInfo: " + ex?.ToString());
                return "Error occurred: " + ex.Message;
            }
        }

        /// <summary>
        /// Posts strInfoToPost verbatim to strURL with the client certificate and returns the
        /// response, or "" on failure. Nothing here encodes the body, so the caller must pass an
        /// already form-encoded string such as "a=1&amp;b=2". A null strInfoToPost makes
        /// Encoding.GetBytes throw, which is caught.
        /// </summary>
        public string CallScriptPost(string strURL, string strInfoToPost, string ConfigPath)
        {
            try
            {
                if (!SpkiPinningManager.PreparePinnedHttps(ConfigPath))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "CallScriptPost failed: SPKI pins unavailable.");
                    return "";
                }

                try
                {
                    // Dealing with proxy settings
                    string strProxySettings = UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxySettings);
                    if (strProxySettings == ConfigurationValue.Manual.ToString() || strProxySettings == ConfigurationValue.AutoDetect.ToString())
                    {
                        if (UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyrequiresPassword) == "True")
                        {
                            WebRequest.DefaultWebProxy = new WebProxy(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyServer) + ":" + UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.ProxyPort))
                            {
                                Credentials = new NetworkCredential(UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.UserIdforProxy), UserSettingsReaderWriter.GetConfigurationValue(ConfigPath, ConfigurationKey.PasswordforProxy))
                            };
                        }
                    }


                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                    byte[] byteCertificate = GetClientCertificate();
                    request.ClientCertificates.Add(new X509Certificate2(byteCertificate));
                    request.Method = "POST";
                    request.PreAuthenticate = true;

                    string postData = strInfoToPost;
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(stream);
                    string str = sr.ReadToEnd();
                    sr.Close();
                    stream.Close();

                    response.Close();
                    return str;
                }
                finally
                {
                    SpkiPinningManager.EndPinnedRequest();
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while posting URL: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Used to get the client certificate
        /// </summary>
        public static byte[] GetClientCertificate()
        {
            // Decrypts the embedded string with EncryptionDecryption.Decrypt, passing the second
            // argument shown, and base64-decodes the result into certificate bytes. The work is
            // repeated on every call with no caching. A result that is not valid base64 throws
            // FormatException. Every caller here makes this call inside its try block, so such a
            // failure becomes that caller's error return.
            return Convert.FromBase64String(EncryptionDecryption.Decrypt("92OMdwV1FKQBdIEqBdW94tkcY6usMaBO94JPBpsKqqhrl0A9+FU6CJUt9afUYD/naExBssEGyDf1sh5dVNxyAI3g6AcQNFHF0wdoaJBexJHVt5c/EE+5XR6USuKyhqsgYR9QiiaMs3uSdCpI1HJFrezKrYnBOMpRQOlv7f+GLUzTm+/QdQql/Z4CQRGWhcl6s9v06CBBBhCCAapStLxBRrWeb8HrCVKrsr/dXlxbUedKg7lVq0o2wWvjr5E3rkkGFKbnkZmFbZGQtcluL9Ki1xrtvNc2fMunXoCCa+XgsT4eaDQ+5icqsSVaAoNGnVq5yzLjGF6yeQztRQwJ6qBbZAEWGP4MeuTvcSOeK4jGsOVJk7BYJMFdAQv/lZG5uDlo9xCEy7OHSSsTBviD0DTT95zHpvUGmpVtAJo1bRydRAPKsZ/UnrjO7iQ+tP8Zq/HxKk1gnDAJEFy5jLTj8n0X2wVW5Px2xKZ7JLTPf8FOnwKnDN5LXmGY7Sgp3y/Z49WNS1jY5HQ7va1ydZOeZt+/gDtx+1sV4nigLorCLmS7jGqmqo3ourGBdfX0mSNWZcWzGOYHI5qYakUFFPJM5wP5tHjrU7GYZ213xABK4+OYoKaFoYgIOjUddvVXnMNuGCbms66cRr2RSQESsaLEyhPBOs57FqbJZZywsr9UimYxqq8NsGDLntlcbYuVtrw7buVPkcPKbTh7iAiNtT10ZiH5ibcqA0d6VsrrAhezUg0myKMs3/luYZ2PE4QjtXtEVFmywBLNcBSUGL/IEo9AgJF7VUoUYcDuZ1h0vvei8POG4Kg5jr2NSL3D2TBb0xn77hS+elQY7umKTRo83DeuPxE0JjhDCnhwhmiSSAieaqrsy+9KrN5V+JseoLxsKtz1XZkgLvBmWf4pcPSWpzRTsTye4OaOB0cU9ZOy3VQjHv4ehQPjfy1krm2Xm+l9neymrvJ+FalhAcNiyPXdF8h+jrvvQJ9oh3Danmx14RkomwC0VW/xu0e3z6vtyfeaC/GG3U/GTF6fQfj6fhKbPa9XytpRrgaM/+XR3PNnQPHTlrbj61avVLHOgEjEIMS922sK0WlQBDsAQ5XINAeRcu+Mq2Kv2d9GV1eF6XLcEN0iDMql8tIkuQEpZn5nDYmHSHmNRPHFbuzXS9vSr9lggY6cp5xbMRK+pzWb+6HXxj6w6mr3FpcdA4GrvaT6avcrmGreTFLOLJz0CuonxzIhJyD2H7CZP79A7F7nKvISHEnHhyR8J26Ex4VFS+yTBJtIGVbc3lCljGVyi5qLvRRlIrmDefWsmmtQpUH70ELBiKbIpiBwrKhRCWkD7UqZXWah36dIL8QxbI9ad/PqT6oLPB/TqP1i/5nrb/n0tv6G8OrGvrgecazQ07WGu2Y8b9tROOuDWNwhn2+E7Xu1P1pOGv25irel4Q9L+b2rW3gy+ML4s54MAPWHJdPoilT8enOl7gD2HKxTAQ7oIr1BqwP3FPcYf6OsLH2mlQRJHDodg5cVwzYot5xhjKvLG7o8bFu6YEpDcaq1L/3Mxs+YR8XDTJyiLNlYcrrSgwGkT9I/+BsjJ7YivJWJJyeI97q0mTbbia2vxHfUwBMX9pxdFA75uWY1ZDFxm7DNRrbxP0eUi3XeXAfSDOAAtlCjiJv9m4WII+g0AjbOoQ56Je5hIMabHIK2ApwT+3rVPN+EK7a2vqQECeMk0Hy/RNHgV6eIzM+AJdDZoVK5liIIuJAobxF/sdQ/oWibRJULixBXSrynZaF6w4kKzVz3zBRBUx6w7LRm2PdNRNjc6jqD+JjBkCKOy9HV8mxajqwbxfL8UxunpkEWs3YMb52IQFY7/RH+9kOKRlVQaIoIRXqeaz9LgQ3sXPzcpneflLVl7ZmcAB+Eq/b37lZCB6aPVgfksnprdsDuGhP3Lp0ezkJIjXwvq3Sh9aJcaFHFpv1yrUlduoihzG4JgMTQJhTD39kgE7i4E2xD+AtgthuvDFUj/jqEG3I7ImjjtGljxVyEUJ9/F2OK6SSjG5dTDi0qWUrYmD7V8axe8gDwBqF0CY/DDVIAHooybF8xFEyB1XPDSN2IdSOSqSk5y4tg45J1QboicLCpKqgdu9hTFClmknQqSNRyRa1c3RzM5WwZJ3pXopk71UFbz+Ux8x6tQ8um65LXrhSK8hbh03oTcw5nLInQnMYwrgGw1/UUwiI/2v03I9LkbBR+aXk+5zi1lU9xIJIrQAoTCvsR8qjcRjsxg1eULQZRG6CevwqYkOazkpEC6l6Tyv80dOEA5tI4DkYE2Az+Ycn2ksjd7JmGdSLTjz3qYGNQ/NYnNgTMNEWiKBEIUOKuhOmMNiKHnPmfhz01SEwcSSn+g6ewPlO7H2D3S63PVOh8pMGHRs6O3Ua9EZk9dbm0bLKZUNgNJD3x0DDT+mATYjrXhAKQFE47Iiqmb7EMLuck3ilWzhSNH8Ic+Gq2w3B5vtG9Q23az/duDhNVzHhqaiGh6Wq550PpQuqfbCULq6so4OmrLtq6uosXF2flz5+1P9UMYJBX+b14SjWvAzmEiCotWm5ifIGE+wCYBPOug9x2g/2v8fAk1vvbWf2W9q9r6knlosKfEB+zdsO6MdChTD43K6kS0Uzwrw5jAKqWPUpW9Wew1JIjFx5JVC9gX0/q7q8mloXxuXbatvovrWRAkHQ3L8EIyXBamXVu99tTYlZoHM3dbDKc7zyn44r3Adb5UoQ/lZCXTA5sigkYJJG1GzcVz8Lv5XzTMN96Rnq3rnWBB/3d1VD1X0/M3wzjCcXBr4y9Z/b2zjU4FMFEQcVTYBjDgiuUA21hGF7m/iAMcSCceEG2IwBiy7SGQueilct8G97molKxb0IJLHeYAf/4V0OR8v6lHmJaIgck8gbytFWO42kSfgh1sfA+VEOdXSW7pS4O+DPQ5V4BHuFp03e6D0a5GFbhA8kulgxG8e7LMtFdyWGOdGKrT4u6VWRYAPOgWEf2sVntRj68dYtCmTSk19oT1V5IiKflSkoG/7IBhG5fxT7AcQV6CaV1bBbhbWDmDWMZdvkloBa555nAj8AXZTOhsSaG0d4Trv14iXtO21Z9kRtiYArqgwZqTQbF0/1qaQGaRQjY1O9U0INR3eiTmliJiv4x6FPxHt1D4etc2lAzBqKuQ4jJS79efMOGaxZfsIyXWIEM4NRhbE0kH1FU52wYQfBpU0Ml9C6K3ML/Bdem4UgKkOjeyNciJZKnfRIkAI92zjnLFyAQo52Fv58PV6eM/2SFRqjUBnEt2rLkbXJT1Mx7qyW0Z2M9Wp3uz8tADBh84KDCUiLXKxVnapAN7DzIbBelAVS9zaxuC/uEzsZCiRuT8Sepaq7Q1uMR4JdN5fSaP2HxzvTzk9WF+xVLPNQ25kXFYdqEiFWavCcBBfQOeGnBRalCgOQzKtbPpMPYF7745qne6EOf/CDXWaszk7lVjpmLjcCF7x6/aUujVElpkPxdhe1KbhI6rp1cbaBHV2yoD22fzIE5HnF5hQ+fpHzmVAWbFbNGUgZI/LRBHWEwmTIUQj+8tea34ZdV5tZU0BdfRHzaAibAu2IGXJscAayxFODWtbDZV32Qek5fW7iZcBJ/SW5OBJWXTnr0bERr/wDY9A3UG92R2n2gG2JtQ5iiQToHeWG/7GxU+/4Ns7JwxuxPXmFUyDGB8zIu/zk561lVf5Ls62K/0lwn7p2nrG3f8qe8jieyeJ/HkIW3R4v+QtEX24UgS1Ylb02Ysk34M7OQTWpm14C9T5uHZwUBx1Ap3MWHiG2r6EsfShadJcOQUfwTsgXSTSqVo5aSJ7dCvn60OEZRsa7ZbJjQD7iaGOXRjGg/0l0/PQWGYB0fiZ26R335eV3qRO5axmEuxGz1HKxBQMMHisnb3seOKKcfrXhn/17c/m1bzFo5KhQQyYKRj3+uaoCn3xOYLUDnCqSDOnZjtYDxBI+k/ZIQrAxw9O+KNQnfc23xMjPMhP50mpjfn5VkZ5RWTy2XBGUOGVira7Be160Vlr3Sd/EgcegncVP9KnxZeN+epbYUB5iZ3OD/HYWnCTcYeXNU7g2fPzicGitpnVQ7v4Gd822b7JQcPL8DufUUM4VYSbOvLzmBuEklnNgQGLj9db2a9Pop2wDJtvcn392HffX3ifLtn7GRzbTAsOEgzGjos5RAE7wb5nqVYSc+RkjYOUIYqvNsjpUweZNULqyPFk6l/bEujsZ8TJVcVIcWbFxA44UTww6r+dpr5yFJdfvbAdwpuRW+bhnmSO6xGzMUVsDmudUvzjJwNJct3FMxwz3CLLAz3qYsykRR60whZ/lw72fT6Ix1B/2z5x5r5nzYtSVBWC3YmiSinA5wL04wM2xNBZFw2Rxjq6wxoE7jSAQLypJPyfItjWfnNK6gHal+9xE/Jrfg1fIchgw0pmL4f9uLPSMCZt9TWsElHtZPsu3LZK+FT3uwinwQfDzBspB6HeLx4ebs6ZAgiOpEXPoIe8Ifb/IGN/qYtS5I9AbZOKun5UHans4NHrAjw516", "TDS_NOHASH"));
        }
        /// <summary>
        /// Used to generate a random IV
        /// </summary>
        public static byte[] GenerateIV()
        {
            // RandomNumberGenerator is the cryptographic generator and is disposed by the using
            // block once the IV is filled. Each call returns an independent 16-byte array.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) // Create instance of rng object
            {
                byte[] iv = new byte[16]; // 16 bytes for block size of AES

                rng.GetBytes(iv); // Fill the 16 bytes iv with random bytes

                return iv;
            }
        }
        /// <summary>
        /// Used to encrypt a string using key and iv
        /// </summary>
        public static string AesEncrypt(string plainText, string key, byte[] iv)
        {

            // Encrypts plainText with AES in CBC mode with PKCS7 padding. It returns the IV
            // followed by the ciphertext, base64-encoded and then URL-encoded, so the result can
            // go straight into a query string. For example, 5 UTF-8 bytes pad to one 16-byte
            // block, and the 16-byte IV plus 16 cipher bytes make 32 bytes. That gives 44 base64
            // characters ending in "=", which UrlEncode writes as "%3d". An input of exactly 16
            // bytes gains a full padding block, giving 32 cipher bytes.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                // The IV setter requires exactly the 16-byte block size. GenerateIV supplies that,
                // but any other length passed in throws here.
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {

                    // Encrypt the plain text
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    // Combine IV and cipherText
                    byte[] combined = new byte[aesAlg.IV.Length + cipherBytes.Length];
                    // Putting the IV before the ciphertext lets the receiver take the first 16
                    // bytes as the IV and decrypt the rest with the shared key.
                    Buffer.BlockCopy(aesAlg.IV, 0, combined, 0, aesAlg.IV.Length);
                    Buffer.BlockCopy(cipherBytes, 0, combined, aesAlg.IV.Length, cipherBytes.Length);

                    // Return the combined IV|Cipher as base64 string
                    return HttpUtility.UrlEncode(Convert.ToBase64String(combined));
                }
            }

        }
        #endregion
    }
    #endregion
}
