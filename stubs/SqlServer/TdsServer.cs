// Stands in for SQL Server (a Windows host that can't run here): a small TDS 7.4 server on
// 127.0.0.1 that System.Data.SqlClient signs in to (SQL authentication, no encryption) and sends
// SQL batches and sp_executesql calls to; SqlEngine answers them over its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerHost
{
    public class TdsServer
    {
        private readonly TcpListener listener;
        public SqlEngine Engine { get; private set; }
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private TdsServer(int port, string dataFolder)
        {
            Engine = new SqlEngine(dataFolder);
            // Listens on the loopback address only, so only clients on the same machine can
            // connect.
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Listens on 127.0.0.1:port (0: a free port) over the data folder.</summary>
        public static TdsServer Start(int port, string dataFolder)
        {
            TdsServer server = new TdsServer(port, dataFolder);
            server.listener.Start();
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>SqlServerHost.exe [port] [data folder]; the folder defaults to $SQLSERVER_STANDIN_DIR.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string folder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SqlServerStandIn");
            TdsServer server = Start(port, folder);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + ", data folder " + folder);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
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
            int packetSize = 4096;
            bool signedIn = false;
            try
            {
                using (client)
                using (NetworkStream s = client.GetStream())
                {
                    byte type;
                    byte[] p;
                    while ((p = Read(s, out type)) != null)
                    {
                        Tokens t = new Tokens();
                        // Only pre-login, login, attention, SQL batch and RPC messages are
                        // handled. Any other type, such as a transaction manager request, ends the
                        // connection instead of being answered as SQL Server would.
                        if (type == 0x12)
                            t.PreLogin();
                        else if (type == 0x10)
                        {
                            packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(p, 8)));
                            string user = Field(p, 40);
                            // A login that asks for integrated (Windows) security is refused,
                            // unlike SQL Server, which can accept it.
                            signedIn = (p[25] & 0x80) == 0 && Engine.CheckLogin(user, Password(p));
                            if (signedIn)
                                t.LoginAck(packetSize);
                            else
                            {
                                t.Error(18456, 14, "Login failed for user '" + user + "'.");
                                t.Done(0xFD, 2, 0);
                            }
                        }
                        else if (type == 6)
                            t.Done(0xFD, 0x20, 0);
                        else if (signedIn && (type == 1 || type == 3))
                            Answer(t, type, p);
                        else
                            return;
                        Send(s, t.ToArray(), packetSize);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>A SQL batch, or a call of sp_executesql (statement, declarations, then the parameters).</summary>
        private void Answer(Tokens t, byte type, byte[] p)
        {
            bool rpc = type == 3;
            try
            {
                int pos = BitConverter.ToInt32(p, 0);
                string sql;
                Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (!rpc)
                    sql = Encoding.Unicode.GetString(p, pos, p.Length - pos);
                else
                {
                    int nameLen = BitConverter.ToUInt16(p, pos);
                    string proc = nameLen == 0xFFFF ? (BitConverter.ToUInt16(p, pos + 2) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(p, pos + 2, nameLen * 2);
                    pos += nameLen == 0xFFFF ? 6 : 4 + nameLen * 2;
                    // sp_executesql is the only procedure that can be called; any other gets error
                    // 2812, even a system procedure that SQL Server provides.
                    if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
                    List<object> values = new List<object>();
                    while (pos < p.Length)
                    {
                        string name = Encoding.Unicode.GetString(p, pos + 1, p[pos] * 2);
                        pos += 1 + p[pos] * 2 + 1;
                        object value = Param(p, ref pos);
                        // The first two values, the statement and its declarations, are taken by
                        // position. Declared types are not checked, and no OUTPUT values are sent
                        // back, unlike SQL Server.
                        if (values.Count >= 2)
                            args["@" + name.TrimStart('@')] = value;
                        values.Add(value);
                    }
                    sql = (string)values[0];
                }
                List<Table> results = Engine.Execute(sql, args);
                for (int i = 0; i < results.Count; i++)
                {
                    t.Table(results[i]);
                    t.Done(rpc ? 0xFF : 0xFD, i < results.Count - 1 || rpc ? 0x11 : 0x10, results[i].Rows.Count);
                }
                if (results.Count == 0 && !rpc)
                    t.Done(0xFD, 0, 0);
                if (rpc)
                {
                    t.ReturnStatus(0);
                    t.Done(0xFE, 0, 0);
                }
            }
            catch (SqlError e)
            {
                t.Error(e.Number, 16, e.Message);
                if (rpc)
                    t.ReturnStatus(1);
                t.Done(rpc ? 0xFE : 0xFD, 2, 0);
            }
        }

        /// <summary>One RPC parameter value: NVARCHAR/NCHAR (also max, as PLP) or INT.</summary>
        private static object Param(byte[] p, ref int pos)
        {
            byte type = p[pos++];
            if (type == 0x26)
            {
                int len = p[pos + 1];
                pos += 2 + len;
                return len == 0 ? null : len == 8 ? BitConverter.ToInt64(p, pos - len) : len == 4 ? BitConverter.ToInt32(p, pos - len) : len == 2 ? BitConverter.ToInt16(p, pos - len) : (object)p[pos - len];
            }
            if (type != 0xE7 && type != 0xEF)
                throw new SqlError(8016, "The stand-in takes NVARCHAR, NCHAR and INT parameters only (type 0x" + type.ToString("X2") + ").");
            int max = BitConverter.ToUInt16(p, pos);
            pos += 7;
            if (max != 0xFFFF)
            {
                int len = BitConverter.ToUInt16(p, pos);
                pos += 2 + (len == 0xFFFF ? 0 : len);
                return len == 0xFFFF ? null : Encoding.Unicode.GetString(p, pos - len, len);
            }
            bool isNull = BitConverter.ToUInt64(p, pos) == ulong.MaxValue;
            pos += 8;
            MemoryStream text = new MemoryStream();
            for (int chunk; !isNull && (chunk = BitConverter.ToInt32(p, pos)) != 0; pos += chunk)
            {
                pos += 4;
                text.Write(p, pos, chunk);
            }
            pos += isNull ? 0 : 4;
            return isNull ? null : Encoding.Unicode.GetString(text.ToArray());
        }

        private static string Field(byte[] p, int at)
        {
            return Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        }

        /// <summary>LOGIN7's password: each byte's nibbles swapped and XORed with 0xA5.</summary>
        private static string Password(byte[] p)
        {
            int off = BitConverter.ToUInt16(p, 44), len = BitConverter.ToUInt16(p, 46) * 2;
            byte[] b = new byte[len];
            for (int i = 0; i < len; i++)
            {
                int x = p[off + i] ^ 0xA5;
                b[i] = (byte)((x >> 4) | ((x & 0x0F) << 4));
            }
            return Encoding.Unicode.GetString(b);
        }

        /// <summary>One client message: its packets' payloads up to the one marked end-of-message.</summary>
        private static byte[] Read(Stream s, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] head = new byte[8];
            type = 0;
            do
            {
                if (!Fill(s, head, 8))
                    return null;
                type = head[0];
                byte[] body = new byte[((head[2] << 8) | head[3]) - 8];
                if (!Fill(s, body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
            }
            while ((head[1] & 1) == 0);
            return message.ToArray();
        }

        private static bool Fill(Stream s, byte[] b, int n)
        {
            for (int got = 0, r; got < n; got += r)
                if ((r = s.Read(b, got, n - got)) <= 0)
                    return false;
            return true;
        }

        /// <summary>Sends a tabular-result message (type 4) in packets of the agreed size.</summary>
        private static void Send(Stream s, byte[] data, int packetSize)
        {
            int id = 1;
            for (int at = 0; at < data.Length || at == 0; id++)
            {
                int n = Math.Min(packetSize - 8, data.Length - at);
                bool last = at + n >= data.Length;
                byte[] packet = new byte[n + 8];
                // The header's SPID bytes stay zero, where SQL Server puts the session's id.
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = (byte)id;
                Array.Copy(data, at, packet, 8, n);
                s.Write(packet, 0, packet.Length);
                at += n;
                if (last)
                    break;
            }
            s.Flush();
        }
    }
}
