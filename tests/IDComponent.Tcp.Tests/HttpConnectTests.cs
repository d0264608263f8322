/*
 * Checks HttpConnect.ExecutePost against a real loopback endpoint. The first test runs an
 * HttpListener on a free port. Its background handler echoes "SUCCESS:" followed by the request
 * method, the path with its query, and the body, so the reply shows exactly what the client sent.
 * The second test posts to a port where nothing listens and expects false with the reply
 * "sendfailure".
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IDComponent.Connect;
using Xunit;

namespace IDComponent.Tcp.Tests
{
    public class HttpConnectTests
    {
        [Fact]
        public async Task PostReachesLocalListenerAndReturnsItsAnswer()
        {
            int port = Loopback.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // GetContext blocks until one request arrives, so this task serves exactly one request
            // and then completes.
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes("SUCCESS:" + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            try
            {
                string reply;
                bool ok = new HttpConnect(Path.GetTempPath(), Path.GetTempPath())
                    .ExecutePost("127.0.0.1:" + port, "/cgi-bin/login?", "username=demo", false, "POST", out reply, "application/x-www-form-urlencoded");
                // Awaiting the serve task before asserting ensures the handler has written and
                // closed the response, and rethrows any exception raised on the handler thread.
                await serve;
                Assert.True(ok);
                Assert.Equal("SUCCESS:POST /cgi-bin/login? username=demo", reply);
            }
            finally
            {
                // Stop sits in finally so the prefix is released even when the post or an
                // assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void NoServerGivesFalseAndSendFailure()
        {
            string reply;
            // The port comes from FreePort and no listener is started on it, so the connection
            // cannot be made.
            bool ok = new HttpConnect(Path.GetTempPath(), Path.GetTempPath())
                .ExecutePost("127.0.0.1:" + Loopback.FreePort(), "/evs/validateAccount?", "uid=demo", false, "POST", out reply, "application/x-www-form-urlencoded", false);
            Assert.False(ok);
            Assert.Equal("sendfailure", reply);
        }
    }
}
