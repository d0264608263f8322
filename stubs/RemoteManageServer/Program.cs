// Stands in for the web management (remote-management) server on 127.0.0.1 (port from the
// WebSocketServer setting, 8082): one port serves the client's TLS websockets
// (/evsnotify_ws/notify/... the channel, /evsnotify_ws/db/... one database request each) and the
// plain-HTTP REST fallback (/evsnotify_rest/push and /sub). Messages are base64 JSON as the client
// writes them. Console: "send <channeltype> <json content>" pushes a channel message to every open
// channel; what the clients answer is printed and kept in received.log; database rows are kept in
// db.json. The TLS certificate is made once with openssl (server.pfx) unless a .pfx path is given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteManageServer
{
    public class Server
    {
        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private readonly string dataFolder;
        private readonly JObject db;
        private readonly List<Channel> channels = new List<Channel>();

        /// <summary>Decoded messages the clients sent on their channels, oldest first.</summary>
        public List<JObject> Received { get; } = new List<JObject>();
        /// <summary>Header values of each channel as it opened (cname, aname, pname, mid, st ...).</summary>
        public List<Dictionary<string, string>> Connections { get; } = new List<Dictionary<string, string>>();
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public X509Certificate2 Certificate { get { return certificate; } }

        public Server(int port, string dataFolder, string pfxPath = null)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            certificate = LoadCertificate(pfxPath ?? Path.Combine(dataFolder, "server.pfx"));
            string dbFile = Path.Combine(dataFolder, "db.json");
            db = File.Exists(dbFile) ? JObject.Parse(File.ReadAllText(dbFile)) : new JObject();
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1:8082";
            Server server = new Server(int.Parse(host.Split(':').Last()), args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory, args.Length > 2 ? args[2] : null);
            server.Start();
            Console.WriteLine("Remote management stand-in on 127.0.0.1:" + server.Port + ", certificate " + server.Certificate.Thumbprint);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 3);
                if (parts[0] == "send" && parts.Length > 1)
                    Console.WriteLine("sent to " + server.Send(parts[1], parts.Length > 2 ? JToken.Parse(parts[2]) : null, null) + " channel(s)");
                else if (parts[0] == "quit")
                    break;
                else
                    Console.WriteLine("commands: send <channeltype> <json content> | quit");
            }
            server.Stop();
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (channels)
                foreach (Channel c in channels)
                    c.Client.Close();
        }

        /// <summary>Pushes one channel message to every open channel; returns how many got it.</summary>
        public int Send(string channeltype, JToken content, string bid)
        {
            string frame = Encode(new JObject { ["channeltype"] = channeltype, ["content"] = content, ["bid"] = bid ?? Guid.NewGuid().ToString("N") });
            int count = 0;
            lock (channels)
                foreach (Channel c in channels.Where(c => c.Client.Connected))
                {
                    try { WriteFrame(c.Stream, 1, Encoding.UTF8.GetBytes(frame)); count++; }
                    catch (IOException) { }
                }
            return count;
        }

        private static X509Certificate2 LoadCertificate(string pfx)
        {
            if (!File.Exists(pfx))
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(pfx));
                string key = Path.Combine(dir, "server.key"), crt = Path.Combine(dir, "server.crt");
                Run("req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -keyout \"" + key + "\" -out \"" + crt + "\"");
                // 3DES/SHA1 so that Mono can read the file.
                Run("pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass: -inkey \"" + key + "\" -in \"" + crt + "\" -out \"" + pfx + "\"");
            }
            return new X509Certificate2(pfx, string.Empty, X509KeyStorageFlags.Exportable);
        }

        private static void Run(string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("openssl " + arguments + " failed");
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                byte[] first = new byte[1];
                client.Client.Receive(first, SocketFlags.Peek);
                Stream stream = client.GetStream();
                // TLS and plain HTTP share the one port. A TLS connection opens with a handshake
                // record of type 0x16, so any other first byte is read as plain HTTP.
                if (first[0] == 0x16)
                {
                    // A TLS handshake: the websockets.
                    SslStream ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                    stream = ssl;
                }
                string head = ReadHead(stream);
                string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                string path = lines[0].Split(' ')[1];
                Dictionary<string, string> headers = lines.Skip(1).Where(l => l.Contains(":"))
                    .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim().ToLowerInvariant())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                if (headers.ContainsKey("sec-websocket-key"))
                    ServeWebsocket(client, stream, path, headers);
                else
                    ServeRest(stream, path, headers);
            }
            catch (Exception ex) when (ex is IOException || ex is AuthenticationException || ex is SocketException || ex is ObjectDisposedException)
            {
                Console.WriteLine("connection ended: " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }

        private void ServeWebsocket(TcpClient client, Stream stream, string path, Dictionary<string, string> headers)
        {
            string accept;
            using (SHA1 sha = SHA1.Create())
                accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(headers["sec-websocket-key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(reply, 0, reply.Length);
            if (!headers.TryGetValue("st", out string token) || string.IsNullOrEmpty(token))
            {
                // No server token: refused as the client expects it (code 4009).
                WriteFrame(stream, 8, new byte[] { 0x0F, 0xA9 }.Concat(Encoding.UTF8.GetBytes("user authentication failed")).ToArray());
                return;
            }
            bool isDb = path.Contains("/db/");
            Channel channel = new Channel { Client = client, Stream = stream };
            if (isDb)
            {
                // The database socket sends its request once it is told the ping time.
                WriteFrame(stream, 1, Encoding.UTF8.GetBytes(Encode(new JObject { ["channeltype"] = "timeout", ["content"] = "30" })));
            }
            else
            {
                lock (channels) channels.Add(channel);
                lock (Connections) Connections.Add(headers);
            }
            try
            {
                while (true)
                {
                    int opcode = ReadFrame(stream, out byte[] payload);
                    if (opcode == 8)
                    {
                        WriteFrame(stream, 8, payload.Take(2).ToArray());
                        return;
                    }
                    if (opcode == 9)
                    {
                        WriteFrame(stream, 10, payload);
                        continue;
                    }
                    // The FIN bit is never read, and continuation and binary frames are dropped. A
                    // text message sent in fragments keeps only its first frame, whereas RFC 6455
                    // requires the fragments to be joined.
                    if (opcode != 1)
                        continue;
                    string text = Encoding.UTF8.GetString(payload);
                    if (isDb)
                    {
                        WriteFrame(stream, 1, Encoding.UTF8.GetBytes(Base64(Database(Decode(text)))));
                    }
                    else
                    {
                        JObject message = JObject.Parse(Decode(text));
                        lock (Received) Received.Add(message);
                        File.AppendAllText(Path.Combine(dataFolder, "received.log"), message.ToString(Formatting.None) + Environment.NewLine);
                        Console.WriteLine("received: " + message.ToString(Formatting.None));
                    }
                }
            }
            finally
            {
                lock (channels) channels.Remove(channel);
            }
        }

        /// <summary>The REST fallback: form fields endpoint and data (the base64 request), answer in base64.</summary>
        private void ServeRest(Stream stream, string path, Dictionary<string, string> headers)
        {
            // The body is read only by Content-Length. A chunked body counts as empty, although
            // HTTP/1.1 servers must accept chunked transfer coding.
            int length = headers.TryGetValue("content-length", out string l) ? int.Parse(l) : 0;
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n == 0) break;
                read += n;
            }
            Dictionary<string, string> form = Encoding.UTF8.GetString(body).Split('&').Where(p => p.Contains("="))
                .ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1));
            string status = "200 OK", answer;
            if (!path.StartsWith("/evsnotify_rest/") || !form.ContainsKey("data"))
            {
                status = "404 Not Found";
                answer = string.Empty;
            }
            else
            {
                // Base64 is sent unescaped: a '+' may arrive as itself or escaped.
                answer = Base64(Database(Decode(Uri.UnescapeDataString(form["data"]))));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// One database request {channeltype, table, cname, aname, pname, mid, content, operation}:
        /// insert keeps content under table/account/profile/machine, read returns it, delete drops it;
        /// an operation on table "all" returns every table of that machine.
        /// </summary>
        private string Database(string requestJson)
        {
            JObject request = JObject.Parse(requestJson);
            string table = (string)request["table"], kind = (string)request["channeltype"];
            string row = (string)request["aname"] + "/" + (string)request["cname"] + "/" + (string)request["pname"] + "/" + (string)request["mid"];
            lock (db)
            {
                JObject rows = db[table] as JObject ?? (JObject)(db[table] = new JObject());
                JToken answer;
                switch (kind)
                {
                    case "insert":
                        rows[row] = request["content"];
                        answer = new JObject { ["content"] = "success" };
                        break;
                    case "delete":
                        answer = new JObject { ["content"] = rows.Remove(row) ? "success" : "not found" };
                        break;
                    case "operation" when table == "all":
                        answer = new JObject(db.Properties().Where(p => p.Value[row] != null).Select(p => new JProperty(p.Name, p.Value[row])));
                        break;
                    default:
                        answer = rows[row] ?? new JObject();
                        break;
                }
                File.WriteAllText(Path.Combine(dataFolder, "db.json"), db.ToString());
                return answer.ToString(Formatting.None);
            }
        }

        private static string Encode(JObject message)
        {
            return Base64(message.ToString(Formatting.None));
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64.Trim()));
        }

        private static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new IOException("connection closed in the request head");
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static int ReadFrame(Stream stream, out byte[] payload)
        {
            byte[] h = ReadExactly(stream, 2);
            int opcode = h[0] & 0x0F;
            long length = h[1] & 0x7F;
            if (length == 126) { byte[] e = ReadExactly(stream, 2); length = (e[0] << 8) | e[1]; }
            else if (length == 127) { byte[] e = ReadExactly(stream, 8); length = 0; foreach (byte b in e) length = (length << 8) | b; }
            // Unmasked client frames are accepted as they are, whereas RFC 6455 requires a server
            // to close the connection on them.
            byte[] mask = (h[1] & 0x80) != 0 ? ReadExactly(stream, 4) : null;
            payload = ReadExactly(stream, (int)length);
            if (mask != null)
                for (int i = 0; i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];
            return opcode;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new IOException("connection closed");
                read += n;
            }
            return buffer;
        }

        private static void WriteFrame(Stream stream, int opcode, byte[] payload)
        {
            List<byte> frame = new List<byte> { (byte)(0x80 | opcode) };
            if (payload.Length < 126)
                frame.Add((byte)payload.Length);
            else if (payload.Length < 65536)
                frame.AddRange(new byte[] { 126, (byte)(payload.Length >> 8), (byte)payload.Length });
            else
            {
                frame.Add(127);
                for (int i = 7; i >= 0; i--) frame.Add((byte)((long)payload.Length >> (8 * i)));
            }
            frame.AddRange(payload);
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, frame.Count);
                stream.Flush();
            }
        }

        private class Channel
        {
            public TcpClient Client;
            public Stream Stream;
        }
    }
}
