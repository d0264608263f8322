// Stands in for the product's web service on 127.0.0.1:8081: the login CGI and account check,
// e-mail to user-name lookup, tokens, account (encryption) configuration, device/bucket
// creation, adoption and renaming, the update check, two-step verification codes (sent to the
// account's "mails" list instead of a mailbox), SSO sign-in and Google/Apple/Microsoft sign-in
// (their provider pages are plain pages here: opening the sign-in link signs in), and the download of the setup
// that the update check names (/brivedor/app/<setupname>, a small text file). Accounts, buckets and app versions are
// kept in accounts.json (next to the program, or the path given as first argument); changes are
// written back. Plans are what the data file says; nothing here grants a licence.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService
{
    public class Program
    {
        private readonly string dataFile;
        private readonly JObject data;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Pending SSO / social sign-ins by session id: the account once its sign-in page was opened.
        private readonly Dictionary<string, string> signIns = new Dictionary<string, string>();
        // One-time passwords handed out by SSO and social sign-in, accepted by the login calls.
        private readonly Dictionary<string, string> secrets = new Dictionary<string, string>();

        public Program(string dataFile)
        {
            this.dataFile = dataFile;
            data = JObject.Parse(File.ReadAllText(dataFile));
        }

        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8081/";
            Program service = new Program(file);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Web service stand-in listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string answer = service.Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query, body, out int status);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // The listener may already have answered (e.g. 411 for a POST without length), or the
                    // headers went out before the client closed the connection mid-answer.
                    try { context.Response.StatusCode = 500; } catch (InvalidOperationException) { }
                }
                try { context.Response.Close(); } catch (ObjectDisposedException) { }
            }
        }

        /// <summary>Answers one call in the form its callers parse.</summary>
        public string Answer(string method, string path, string query, string body, out int status)
        {
            status = 200;
            NameValueCollection form = HttpUtility.ParseQueryString(query.TrimStart('?'));
            string formBody = body.StartsWith("login?") ? body.Substring("login?".Length) : body;
            JObject json = null;
            if (!formBody.TrimStart().StartsWith("{"))
            {
                form.Add(HttpUtility.ParseQueryString(formBody));
            }
            else
            {
                json = JObject.Parse(formBody);
            }
            lock (data)
            {
                if (path.EndsWith("/evs/sendTwoFACode"))
                    return SendTwoFACode(form);
                if (path.EndsWith("/evs/verifyTwoFACode"))
                    return VerifyTwoFACode(form);
                if (path == "/sso/token")
                    return SsoToken(form["username"]);
                if (path.StartsWith("/sso/signin/"))
                    return SsoSignIn(path.Substring("/sso/signin/".Length), method == "GET");
                if (path == "/account/login/social/client_token")
                    return SocialToken(json);
                if (path.StartsWith("/account/login/social/session/"))
                    return SocialSession(path.Substring("/account/login/social/session/".Length), method == "GET" ? form["username"] : null, json);
                if (path.EndsWith("/evs/validateAccount"))
                    return ValidateAccount(form);
                if (path.EndsWith("/evs/configureAccount"))
                    return ConfigureAccount(form);
                if (path.EndsWith("/evs/createBucket"))
                    return CreateBucket(form);
                if (path.EndsWith("/evs/adoptBucket"))
                    return AdoptBucket(form, false);
                if (path.EndsWith("/evs/updateBucketName"))
                    return AdoptBucket(form, true);
                if (path.StartsWith("/cgi-bin/"))
                    return form["pwd"] != null ? LoginCgi(form) : LookupEmail(form["username"]);
                if (path == "/api/token" || path == "/api/admintoken")
                    return Token(form);
                if (path.EndsWith("/app/getAppVersionAndSetup"))
                    return AppVersion(form["appname"]);
                if (path.StartsWith("/brivedor/app/"))
                {
                    string setup = Setup(Uri.UnescapeDataString(path.Substring("/brivedor/app/".Length)));
                    if (setup != null)
                        return setup;
                }
                if (path == "/")
                    return "web service stand-in";
            }
            status = 404;
            return "not found";
        }

        private JObject Account(string user)
        {
            return data["accounts"].Children<JObject>().FirstOrDefault(a => string.Equals((string)a["username"], user, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The account when user and password (or a one-time sign-in secret) match, else null.</summary>
        private JObject SignedIn(NameValueCollection form)
        {
            JObject account = Account(form["uid"] ?? form["username"]);
            if (account == null || form["pwd"] == null)
                return null;
            string secretOwner;
            bool secretMatches = secrets.TryGetValue(form["pwd"], out secretOwner) && string.Equals(secretOwner, (string)account["username"], StringComparison.OrdinalIgnoreCase);
            return (string)account["password"] == form["pwd"] || secretMatches ? account : null;
        }

        private static string Item(string message, string desc, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            StringBuilder item = new StringBuilder("<tree message=\"" + message + "\" desc=\"" + HttpUtility.HtmlAttributeEncode(desc) + "\"");
            foreach (KeyValuePair<string, string> pair in attributes)
            {
                item.Append(" " + pair.Key + "=\"" + HttpUtility.HtmlAttributeEncode(pair.Value ?? string.Empty) + "\"");
            }
            return item.Append("/>").ToString();
        }

        private static IEnumerable<KeyValuePair<string, string>> Details(JObject account)
        {
            foreach (JProperty property in ((JObject)account["details"]).Properties())
            {
                yield return new KeyValuePair<string, string>(property.Name, (string)property.Value);
            }
        }

        private string ValidateAccount(NameValueCollection form)
        {
            // The password, or the one-time secret that SSO and social sign-in hand out.
            JObject account = SignedIn(form);
            if (account == null)
            {
                return Item("ERROR", "MSG_EVS_LOGIN_ERR_INVALID_UID_PWD", new KeyValuePair<string, string>[0]);
            }
            string configType = (string)account["configtype"] ?? string.Empty;
            List<KeyValuePair<string, string>> attributes = Details(account).ToList();
            attributes.Add(new KeyValuePair<string, string>("quotaserver", "127.0.0.1:8081"));
            // Whether the account's encryption is configured, and how (read by the login as
            // KEYSTATUS and KEYTYPE).
            attributes.Add(new KeyValuePair<string, string>("keystatus", configType.Length > 0 ? "set" : "not set"));
            attributes.Add(new KeyValuePair<string, string>("keytype", configType.ToLowerInvariant()));
            // Cancelled, expired and maintenance accounts are refused with their status, which the
            // client turns into its message.
            string accountStatus = (string)account["details"]["accstatus"];
            if (accountStatus != "A")
            {
                return Item("ERROR", string.Empty, attributes);
            }
            return Item("SUCCESS", "Login successful", attributes);
        }

        private string ConfigureAccount(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "invalid username or password", new KeyValuePair<string, string>[0]);
            if (!string.IsNullOrEmpty((string)account["configtype"]))
                return Item("ERROR", "account already configured", new KeyValuePair<string, string>[0]);
            string type = form["enctype"] == "private" ? "PRIVATE" : "DEFAULT";
            if (type == "PRIVATE" && string.IsNullOrEmpty(form["pvtkey"]))
                return Item("ERROR", "private key missing", new KeyValuePair<string, string>[0]);
            account["configtype"] = type;
            Save();
            return Item("SUCCESS", "Account configured", new[]
            {
                new KeyValuePair<string, string>("configstatus", "SET"),
                new KeyValuePair<string, string>("configtype", type),
                new KeyValuePair<string, string>("webserver", "127.0.0.1:8081"),
                new KeyValuePair<string, string>("appserver", "127.0.0.1:8081")
            });
        }

        private static IEnumerable<KeyValuePair<string, string>> BucketAttributes(JObject bucket)
        {
            return bucket.Properties().Where(p => p.Name != "owner").Select(p => new KeyValuePair<string, string>(p.Name, (string)p.Value));
        }

        private string CreateBucket(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "IDPWDNotMatch", new KeyValuePair<string, string>[0]);
            string nick = (form["nick_name"] ?? string.Empty).Trim().ToUpperInvariant();
            JArray buckets = (JArray)data["buckets"];
            if (buckets.Children<JObject>().Any(b => (string)b["owner"] == (string)account["username"] && (string)b["nick_name"] == nick))
                return Item("ERROR", "Duplicate", new KeyValuePair<string, string>[0]);
            int id = buckets.Count + 1;
            JObject bucket = new JObject
            {
                ["owner"] = (string)account["username"],
                ["device_id"] = id.ToString(),
                ["nick_name"] = nick,
                ["server_root"] = "/" + account["username"] + "/" + id,
                ["os"] = form["os"] ?? string.Empty,
                ["uid"] = form["uid_local"] ?? string.Empty,
                ["location"] = "local",
                // Created by the desktop application: a desktop bucket.
                ["bucket_type"] = "D",
                ["ip"] = "127.0.0.1",
                ["bucket_ctime"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
            };
            buckets.Add(bucket);
            Save();
            return Item("SUCCESS", "bucket created", BucketAttributes(bucket));
        }

        private JObject OwnBucket(JObject account, string deviceId)
        {
            string id = deviceId ?? string.Empty;
            // The client may send the device id wrapped in its four-character markers.
            if (id.StartsWith("5c0b") && id.EndsWith("4b5z") && id.Length > 8)
                id = id.Substring(4, id.Length - 8);
            return data["buckets"].Children<JObject>().FirstOrDefault(b => (string)b["owner"] == (string)account["username"] && (string)b["device_id"] == id);
        }

        /// <summary>Adopts a bucket (new nick name, os and uid) or, with rename, only renames it.</summary>
        private string AdoptBucket(NameValueCollection form, bool rename)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "IDPWDNotMatch", new KeyValuePair<string, string>[0]);
            JObject bucket = OwnBucket(account, form["device_id"]);
            if (bucket == null)
                return Item("ERROR", "OperationFailed", new KeyValuePair<string, string>[0]);
            bucket["nick_name"] = (form["nick_name"] ?? (rename ? string.Empty : (string)bucket["nick_name"])).Trim().ToUpperInvariant();
            if (!rename)
            {
                bucket["os"] = form["os"] ?? (string)bucket["os"];
                bucket["uid"] = form["uid_local"] ?? (string)bucket["uid"];
            }
            Save();
            return Item("SUCCESS", rename ? "bucket renamed" : "bucket adopted", BucketAttributes(bucket));
        }

        /// <summary>The login CGI: "SUCCESS:token" for a valid user and password.</summary>
        private string LoginCgi(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            return account == null ? "ERROR: invalid username or password" : "SUCCESS:" + NewToken((string)account["username"]);
        }

        /// <summary>
        /// The accounts registered with an e-mail address: "Success:" and "user:Active" (or
        /// ":Cancel" for a cancelled account), space separated.
        /// </summary>
        private string LookupEmail(string email)
        {
            List<string> users = data["accounts"].Children<JObject>()
                .Where(a => string.Equals((string)a["email"], email, StringComparison.OrdinalIgnoreCase))
                .Select(a => (string)a["username"] + ((string)a["details"]["accstatus"] == "C" ? ":Cancel" : ":Active")).ToList();
            return users.Count == 0 ? "error: not found" : "Success:" + string.Join(" ", users);
        }

        /// <summary>
        /// Two-step verification: for an account with "twofa" on, a new six-digit code is "sent"
        /// (kept in the account and added to the data file's "mails").
        /// </summary>
        private string SendTwoFACode(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "invalid username or password", new KeyValuePair<string, string>[0]);
            bool on = (bool?)account["twofa"] ?? false;
            if (on)
            {
                string code = new Random().Next(0, 1000000).ToString("000000");
                account["twofa_code"] = code;
                account["twofa_attempts"] = 0;
                if (data["mails"] == null)
                    data["mails"] = new JArray();
                ((JArray)data["mails"]).Add(new JObject { ["to"] = (string)account["email"], ["code"] = code });
                Save();
            }
            return Item("SUCCESS", string.Empty, new[]
            {
                new KeyValuePair<string, string>("twofa", on ? "on" : "off"),
                new KeyValuePair<string, string>("email", (string)account["email"]),
                new KeyValuePair<string, string>("otptype", "1")
            });
        }

        /// <summary>Checks a verification code; after five wrong codes the account is refused until a new code is sent.</summary>
        private string VerifyTwoFACode(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "invalid username or password", new KeyValuePair<string, string>[0]);
            int attempts = (int?)account["twofa_attempts"] ?? 0;
            if (attempts >= 5)
                return Item("ERROR", "You have exceeded the number of attempts. Please try again later.", new KeyValuePair<string, string>[0]);
            string code = (string)account["twofa_code"];
            if (string.IsNullOrEmpty(code) || code != (form["code"] ?? string.Empty).Trim())
            {
                account["twofa_attempts"] = attempts + 1;
                Save();
                return Item("ERROR", "invalid code", new KeyValuePair<string, string>[0]);
            }
            account.Remove("twofa_code");
            account["twofa_attempts"] = 0;
            Save();
            return Item("SUCCESS", "verified", new KeyValuePair<string, string>[0]);
        }

        /// <summary>SSO: a sign-in link for an account with "sso" on; the client opens it and then polls it for the secret.</summary>
        private string SsoToken(string user)
        {
            JObject account = Account(user);
            if (account == null || !((bool?)account["sso"] ?? false))
                return JsonConvert.SerializeObject(new { error_code = 404, message = "SSO is not enabled for this account" });
            string id = Guid.NewGuid().ToString("N");
            signIns[id] = null;
            signIns["sso:" + id] = (string)account["username"];
            return JsonConvert.SerializeObject(new { result = new { token_url = "https://www.sso-backup.example/sso/signin/" + id } });
        }

        /// <summary>
        /// The sign-in link: opening it (GET) stands for signing in at the identity provider;
        /// polling it (POST) gives the one-time secret once signed in.
        /// </summary>
        private string SsoSignIn(string id, bool opened)
        {
            if (!signIns.ContainsKey(id))
                return JsonConvert.SerializeObject(new { error_code = 400, message = "unknown sign-in" });
            string user = signIns["sso:" + id];
            if (opened)
            {
                signIns[id] = user;
                return "signed in as " + user + "; return to the application";
            }
            if (signIns[id] == null)
                return JsonConvert.SerializeObject(new { result = new { status = "pending" } });
            signIns.Remove(id);
            signIns.Remove("sso:" + id);
            return JsonConvert.SerializeObject(new { result = new { secret = NewSecret(user) } });
        }

        /// <summary>Google/Apple/Microsoft sign-in: a session link for this machine and provider.</summary>
        private string SocialToken(JObject request)
        {
            string provider = request == null ? null : (string)request["appType"];
            if (string.IsNullOrEmpty(provider) || string.IsNullOrEmpty((string)request["machineId"]))
                return JsonConvert.SerializeObject(new { error = "true", message = "invalid request" });
            string id = Guid.NewGuid().ToString("N");
            signIns[id] = null;
            signIns["social:" + id] = provider;
            return JsonConvert.SerializeObject(new { error = "false", result = new { token = "https://www.backupservice.example/account/login/social/session/" + id } });
        }

        /// <summary>
        /// The provider's page (GET with ?username=, the account that signs in there; it must have
        /// the provider in its "social" list), and the client's exchange (POST) of the session
        /// for the account's user name and a one-time password, or its delete.
        /// </summary>
        private string SocialSession(string id, string user, JObject request)
        {
            if (!signIns.ContainsKey(id))
                return JsonConvert.SerializeObject(new { error = "true", message = "unknown session" });
            string provider = signIns["social:" + id];
            if (user != null)
            {
                JObject account = Account(user);
                JArray social = account == null ? null : account["social"] as JArray;
                if (social == null || !social.Values<string>().Contains(provider, StringComparer.OrdinalIgnoreCase))
                    return "no account linked with " + provider;
                signIns[id] = (string)account["username"];
                return "signed in with " + provider + "; return to the application";
            }
            if (request != null && (string)request["delete"] == "yes")
            {
                signIns.Remove(id);
                signIns.Remove("social:" + id);
                return JsonConvert.SerializeObject(new { error = "false" });
            }
            if (signIns[id] == null)
                return JsonConvert.SerializeObject(new { error = "true", message = "sign-in not completed" });
            // The password goes back AES-encrypted with the key the client shares (it decrypts it).
            string password = IDComponent.Utility.Util.AESEncrypt(Encoding.UTF8.GetBytes(NewSecret(signIns[id])), Encoding.UTF8.GetBytes(IDComponent.Utility.Util.GetAESKey()), out byte[] iv);
            return JsonConvert.SerializeObject(new { error = "false", result = new { username = signIns[id], password } });
        }

        private string NewSecret(string user)
        {
            string secret = Guid.NewGuid().ToString("N");
            secrets[secret] = user;
            return secret;
        }

        private string Token(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return "invalid login";
            // The server time as remote management's ServerTime reads it: the seconds since 1970, padded to
            // 16 digits, with the two digit pairs of each group of four swapped.
            string digits = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString().PadRight(16, '0');
            StringBuilder time = new StringBuilder();
            for (int i = 0; i < 16; i += 4)
                time.Append(digits, i + 2, 2).Append(digits, i, 2);
            return JsonConvert.SerializeObject(new { token = time.ToString() });
        }

        private string NewToken(string user)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[user] = token;
            return token;
        }

        private string AppVersion(string appName)
        {
            JObject app = data["apps"].Children<JObject>().FirstOrDefault(a => string.Equals((string)a["name"], appName, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(appName))
                return JsonConvert.SerializeObject(new { version = "enter application name" });
            return app == null ? JsonConvert.SerializeObject(new { version = "no application with the given name" })
                : JsonConvert.SerializeObject(new { version = (string)app["version"], setupname = (string)app["setupname"] });
        }

        /// <summary>The setup file an app's entry names (a small text file standing for the installer), else null.</summary>
        private string Setup(string setupName)
        {
            JObject app = data["apps"].Children<JObject>().FirstOrDefault(a => string.Equals((string)a["setupname"], setupName, StringComparison.OrdinalIgnoreCase));
            return app == null ? null : "setup stand-in: " + (string)app["name"] + " " + (string)app["version"] + Environment.NewLine;
        }

        private void Save()
        {
            File.WriteAllText(dataFile, data.ToString(Formatting.Indented));
        }
    }
}
