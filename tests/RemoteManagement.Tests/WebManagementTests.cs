/*
 * Tests the service's web management channel against a local management server and a small HTTP
 * listener that answers token requests. The constructor starts the server on the port from the
 * WebSocketServer setting and registers only that server's certificate thumbprint with
 * ApiTrustCache in the service role. Each test then does one of two things. It either sends
 * channel messages and polls the server's recorded connections and received messages, or it calls
 * DBReadWrite directly over the socket and REST paths. Dispose stops the server before the base
 * folder cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using BrimeRel;
using BrimeRel.RemoteManage;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Scheduler;
using IDComponent.TCP;
using IDComponent.Utility;
using Newtonsoft.Json.Linq;
using RemoteManageServer;
using RemoteManagement.RemoteManageUtil;
using Xunit;

namespace RemoteManagement.Tests
{
    /// <summary>
    /// The service's web management against the management-server stand-in on the port the
    /// WebSocketServer setting names, its certificate pinned as the service pins trusted ones.
    /// </summary>
    public class WebManagementTests : ServiceAppFolder
    {
        private readonly Server server;
        private readonly string port;

        public WebManagementTests() : base("webmanage-tests-")
        {
            // The port is the text after the first colon, so "host:8443" gives "8443". A value
            // with no colon throws here. It stays a string because ProcessRequest takes the port
            // as text, and only the server needs it parsed.
            port = ResourceDictionary.Resources.GetResource("WebSocketServer").Split(':')[1];
            // One certificate for all runs: made once by the stand-in in the test output folder.
            server = new Server(int.Parse(port), Path.Combine(root, "server"), Path.Combine(exePath, "server.pfx"));
            server.Start();
            ApiTrustCache.Initialize(ProcessRole.Service, true, new[] { server.Certificate.Thumbprint });
        }

        public override void Dispose()
        {
            // The server's folder lies under root, so the server is stopped before the base class
            // disposes.
            server.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Polls up to 200 times at 100 ms, about 20 seconds. The final assert re-evaluates the
        /// condition, so a timeout fails the test instead of throwing.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>
        /// The account's token call on the web-service host, answering the server time in the
        /// form ServerTime reads (each four-digit group of the padded seconds swapped in halves).
        /// </summary>
        private static HttpListener TokenService()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + ResourceDictionary.Resources.GetResource("TomcatServerName") + "/api/");
            listener.Start();
            // A background thread, so a listener that is still blocked never keeps the test
            // process alive.
            new Thread(() =>
            {
                try
                {
                    // Stopping or disposing the listener makes GetContext throw
                    // HttpListenerException or ObjectDisposedException. Both are caught, which
                    // ends the loop quietly.
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        // The seconds are right-padded with zeros to 16 digits, and each
                        // four-digit group has its halves swapped. For example, 1234567890 pads to
                        // 1234567890000000 and yields 3412 7856 0090 0000, that is,
                        // "3412785600900000".
                        string padded = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString().PadRight(16, '0');
                        string token = string.Concat(Enumerable.Range(0, 4).Select(i => padded.Substring(i * 4 + 2, 2) + padded.Substring(i * 4, 2)));
                        byte[] body = Encoding.UTF8.GetBytes("{\"token\":\"" + token + "\"}");
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ChannelMessagesAreCarriedOutAndAnswered()
        {
            // Disposing the listener at the end of the using block stops its serving thread.
            using (HttpListener tokens = TokenService())
            {
                CloudManagement cloud = new CloudManagement(appPath, exePath);
                cloud.StartWebManagement();
                // Exactly one connection must appear, and its cname must be the account user.
                WaitFor(() => server.Connections.Count == 1);
                Assert.Equal(User, server.Connections[0]["cname"]);

                // A settings write from the web changes the service's INI; the settings read answers with it.
                server.Send("settings", JObject.FromObject(new Dictionary<string, string> { { "chk_cdp", "1" } }), null);
                WaitFor(() =>
                {
                    string value = string.Empty;
                    util.ReadUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "CDPCHECKED", ref value);
                    return value == "1";
                });
                // A message sent with an id gets a reply carrying the same value in bid. That
                // value is how the reply is picked out of Received.
                server.Send("getsettings", null, "b1");
                // Received is locked because the server's thread appends to it while the test
                // reads.
                WaitFor(() => { lock (server.Received) return server.Received.Any(m => (string)m["bid"] == "b1"); });
                JObject answer;
                lock (server.Received) answer = server.Received.First(m => (string)m["bid"] == "b1");
                Assert.Equal("settings", (string)answer["channeltype"]);
                Assert.Equal("1", (string)answer["content"]["chk_cdp"]);

                // A schedule read answers with the profile's schedule records.
                new SchBackup(appPath, exePath).WriteSchData(new GlobalType.Scheduledval { ProfileUser = Profile, BackupsetName = "Default BackupSet_" + Profile, ScheduledForDay = SchBackup.DAILY, Nexttransfer = DateTime.Now.AddHours(1).ToString(SchBackup.SCH_TIME_FORMAT) }, User, false, false, true);
                server.Send("getscheduler", null, "b2");
                WaitFor(() => { lock (server.Received) return server.Received.Any(m => (string)m["bid"] == "b2"); });
                lock (server.Received) answer = server.Received.First(m => (string)m["bid"] == "b2");
                Assert.Equal("scheduler", (string)answer["channeltype"]);
                Assert.Equal("Default BackupSet_" + Profile, (string)answer["content"][0]["BackupsetName"]);

                // A backup request becomes the backup command for the service's job runner.
                ApplicationCommand received = null;
                using (ManualResetEvent got = new ManualResetEvent(false))
                {
                    // Replaces the process-wide command hook to capture the command. The finally
                    // block clears it, so later tests do not hit this capture.
                    IDComponent.TCPIP.Instance.ApplicationCommandProcessor = (profile, command) => { received = command; got.Set(); return null; };
                    try
                    {
                        server.Send("backup", "Default BackupSet_" + Profile, null);
                        Assert.True(got.WaitOne(20000));
                    }
                    finally
                    {
                        IDComponent.TCPIP.Instance.ApplicationCommandProcessor = null;
                    }
                }
                Assert.Equal(ApplicationCommands.Backup, received.Command);
                // Parsing the captured command line back must yield the requested backup set name.
                Assert.Equal("Default BackupSet_" + Profile, CommandBuilder.Parse(received.CommandLine).sBksetName);
            }
        }

        [Fact]
        public void DatabaseRowsAreWrittenAndReadOverTheSocket()
        {
            ContentDetails who = new ContentDetails { cname = User, aname = User, pname = Profile, mid = "m1" };
            // Goes straight to the server's socket with the token "token": a write, followed by a
            // read through DBChannelType.read.
            DBResult write = DBReadWrite.Instance.ProcessRequest("127.0.0.1", port, "settings", who, new { chk_cdp = "1" }, ChannelType.settings, "token");
            Assert.True(write.Status);
            DBResult read = DBReadWrite.Instance.ProcessRequest("127.0.0.1", port, "settings", who, null, ChannelType.settings, "token", DBChannelType.read);
            Assert.Equal("1", (string)JObject.Parse((string)read.Data)["chk_cdp"]);

            // a refused (stale) token is renewed through the handler and the request sent again with the new one
            DBReadWrite.websockservertokenupdate renew = from => "token";
            DBReadWrite.Instance.UpdateWebsockServerToken += renew;
            try
            {
                Assert.True(DBReadWrite.Instance.ProcessRequest("127.0.0.1", port, "settings", who, new { chk_cdp = "2" }, ChannelType.settings, "").Status);
            }
            finally
            {
                // Unsubscribing in finally keeps the singleton from calling this handler in other
                // tests.
                DBReadWrite.Instance.UpdateWebsockServerToken -= renew;
            }
        }

        [Fact]
        public void RestFallbackIsTakenWhenTheSocketFails()
        {
            ContentDetails who = new ContentDetails { cname = User, aname = User, pname = Profile, mid = "m2" };
            // Nothing listens on port 1: the websocket fails, the REST call reaches the stand-in.
            DBResult write = DBReadWrite.Instance.ProcessRequest("127.0.0.1", "1", "scheduler", who, new { sch = "daily" }, ChannelType.scheduler, "token");
            Assert.True(write.Status);
            // The read goes over the working socket yet sees the value the REST fallback wrote, so
            // both paths reach the same store.
            DBResult read = DBReadWrite.Instance.ProcessRequest("127.0.0.1", port, "scheduler", who, null, ChannelType.scheduler, "token", DBChannelType.read);
            Assert.Equal("daily", (string)JObject.Parse((string)read.Data)["sch"]);
        }
    }
}
