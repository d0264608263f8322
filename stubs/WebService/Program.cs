// Stands in for the product's web service on 127.0.0.1:8081: the login CGI and account check,
// e-mail to user-name lookup, tokens, account (encryption) configuration, device/bucket
// creation, adoption and renaming, and the update check. Accounts, buckets and app versions are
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
                    string answer = service.Answer(context.Request.Url.AbsolutePath, context.Request.Url.Query, body, out int status);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>Answers one call in the form its callers parse.</summary>
        public string Answer(string path, string query, string body, out int status)
        {
            status = 200;
            NameValueCollection form = HttpUtility.ParseQueryString(query.TrimStart('?'));
            string formBody = body.StartsWith("login?") ? body.Substring("login?".Length) : body;
            if (!formBody.TrimStart().StartsWith("{"))
            {
                form.Add(HttpUtility.ParseQueryString(formBody));
            }
            lock (data)
            {
                if (path.EndsWith("/evs/validateAccount"))
                    return ValidateAccount(form);
                if (path.EndsWith("/evs/configureAccount"))
                    return ConfigureAccount(form);
                if (path.EndsWith("/evs/createBucket"))
                    return CreateBucket(form);
                if (path.EndsWith("/evs/adoptBucket"))
                    return AdoptBucket(form);
                if (path.EndsWith("/evs/updateBucketName"))
                    return RenameBucket(form);
                if (path.StartsWith("/cgi-bin/"))
                    return form["pwd"] != null ? LoginCgi(form) : LookupEmail(form["username"]);
                if (path == "/api/token" || path == "/api/admintoken")
                    return Token(form);
                if (path.EndsWith("/app/getAppVersionAndSetup"))
                    return AppVersion(form["appname"]);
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

        /// <summary>The account when user and password match, else null.</summary>
        private JObject SignedIn(NameValueCollection form)
        {
            JObject account = Account(form["uid"] ?? form["username"]);
            return account != null && (string)account["password"] == form["pwd"] ? account : null;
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
            JObject account = Account(form["uid"]);
            if (account == null || (string)account["password"] != form["pwd"])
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

        private string AdoptBucket(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "IDPWDNotMatch", new KeyValuePair<string, string>[0]);
            JObject bucket = OwnBucket(account, form["device_id"]);
            if (bucket == null)
                return Item("ERROR", "OperationFailed", new KeyValuePair<string, string>[0]);
            bucket["nick_name"] = (form["nick_name"] ?? (string)bucket["nick_name"]).Trim().ToUpperInvariant();
            bucket["os"] = form["os"] ?? (string)bucket["os"];
            bucket["uid"] = form["uid_local"] ?? (string)bucket["uid"];
            Save();
            return Item("SUCCESS", "bucket adopted", BucketAttributes(bucket));
        }

        private string RenameBucket(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            if (account == null)
                return Item("ERROR", "IDPWDNotMatch", new KeyValuePair<string, string>[0]);
            JObject bucket = OwnBucket(account, form["device_id"]);
            if (bucket == null)
                return Item("ERROR", "OperationFailed", new KeyValuePair<string, string>[0]);
            bucket["nick_name"] = (form["nick_name"] ?? string.Empty).Trim().ToUpperInvariant();
            Save();
            return Item("SUCCESS", "bucket renamed", BucketAttributes(bucket));
        }

        /// <summary>The login CGI: "SUCCESS:token" for a valid user and password.</summary>
        private string LoginCgi(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            return account == null ? "ERROR: invalid username or password" : "SUCCESS:" + NewToken((string)account["username"]);
        }

        /// <summary>User names registered with an e-mail address, space separated.</summary>
        private string LookupEmail(string email)
        {
            List<string> users = data["accounts"].Children<JObject>()
                .Where(a => string.Equals((string)a["email"], email, StringComparison.OrdinalIgnoreCase))
                .Select(a => (string)a["username"]).ToList();
            return users.Count == 0 ? "error: not found" : string.Join(" ", users);
        }

        private string Token(NameValueCollection form)
        {
            JObject account = SignedIn(form);
            return account == null ? "invalid login" : JsonConvert.SerializeObject(new { token = NewToken((string)account["username"]) });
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

        private void Save()
        {
            File.WriteAllText(dataFile, data.ToString(Formatting.Indented));
        }
    }
}
