/*
 * Runs the singleton TCPIP server and the singleton TCPClientWrapper client in one process over a
 * loopback port, and checks that messages flow both ways. TcpServerFixture gives the class a free
 * port and starts the server once. Receive attaches a handler to one side's MessageReceived, sends
 * from the other side, and polls until a matching message arrives. The third test installs an
 * ApplicationCommandProcessor on the shared server and sets it back to null afterwards.
 */
using System;
using System.Threading;
using IDComponent;
using IDComponent.TCP;
using Xunit;
using static Poll;

namespace IDComponent.Tcp.Tests
{
    public class TcpServerFixture
    {
        public TcpServerFixture()
        {
            // The port is assigned before Start, so the server is started on the freshly probed
            // port.
            TCPServer.Port = Loopback.FreePort();
            TCPIP.Instance.Start();
        }
    }

    public class TcpTests : IClassFixture<TcpServerFixture>
    {
        /// <summary>Sends, then waits for the first message of type T that match accepts at the receiving side.</summary>
        private static T Receive<T>(Action<MessageReceivedEventHandler> subscribe, Action<MessageReceivedEventHandler> unsubscribe, Func<T, bool> match, Action send) where T : TCPMessage
        {
            // The handler writes this field on the receiving thread, and Await's polling loop
            // reads it.
            T received = null;
            MessageReceivedEventHandler handler = (sender, message) =>
            {
                // Messages of another type, or those the match predicate rejects, are ignored, so
                // unrelated traffic on the shared singletons cannot end the wait.
                if (message is T typed && match(typed))
                {
                    received = typed;
                }
            };
            // The handler is attached before send runs, so a reply that arrives immediately is not
            // missed.
            subscribe(handler);
            try
            {
                send();
                // Await returns null after 200 polls of 50 ms (ten seconds) with no match, and
                // callers then fail on Assert.NotNull.
                return Await(() => received);
            }
            finally
            {
                // Removing the handler in finally keeps it off the shared singleton after a
                // timeout or an exception.
                unsubscribe(handler);
            }
        }

        [Fact]
        public void CommandFromClientReachesServiceHandlerWithItsFields()
        {
            // The match filters on the user name set in the command, while ProfileName is asserted
            // as Environment.UserName, a value the command was not given.
            PauseCommand received = Receive<PauseCommand>(h => TCPIP.Instance.MessageReceived += h, h => TCPIP.Instance.MessageReceived -= h, pause => pause.UserName == "alice",
                () => TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseSchedulerBackup, "alice", "1")));
            Assert.NotNull(received);
            Assert.Equal(PauseType.PauseSchedulerBackup, received.Pausetype);
            Assert.Equal("1", received.Contents);
            Assert.Equal(Environment.UserName, received.ProfileName);
        }

        [Fact]
        public void ProgressFromServiceReachesClient()
        {
            ProgressResponse received = Receive<ProgressResponse>(h => TCPClientWrapper.Instance.MessageReceived += h, h => TCPClientWrapper.Instance.MessageReceived -= h, progress => progress.UserName == "bob", () =>
            {
                // Waits until the client reports a connection before sending anything.
                Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
                // The server learns the client's profile from its first message.
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.TrayCommand, "TRAY"));
                // 200 ms gives the server time to handle that first message before the progress is
                // sent back.
                Thread.Sleep(200);
                // The contents hold the progress type as an integer, then "::", then an item
                // element.
                TCPIP.Instance.SendMessage(new ProgressResponse("", (int)ProgressType.Backup + "::<item desc=\"x\"/>", OpType.BkpScheduled, "bob", "set1"));
            });
            Assert.NotNull(received);
            Assert.Equal(OpType.BkpScheduled, received.OpType);
            // Enum.Parse accepts the numeric text before "::", turning it back into the
            // ProgressType with that value.
            Assert.Equal(ProgressType.Backup, (ProgressType)Enum.Parse(typeof(ProgressType), received.Contents.Split(new[] { "::" }, StringSplitOptions.None)[0]));
        }

        [Fact]
        public void ApplicationCommandIsRunAndItsResultReachesClient()
        {
            // The processor returns Result false exactly when the command line is "run-set-1",
            // which is what the test sends. That makes Assert.False proof that the processor ran
            // on this command. Passing command.UserName through is what lets the match find the
            // result.
            TCPIP.Instance.ApplicationCommandProcessor = (profile, command) =>
                new BackupRestoreResult(command.CommandLine != "run-set-1", string.Empty, string.Empty, "Backup", false, false, command.UserName, false);
            try
            {
                BackupRestoreResult received = Receive<BackupRestoreResult>(h => TCPClientWrapper.Instance.MessageReceived += h, h => TCPClientWrapper.Instance.MessageReceived -= h, result => result.UserName == "carol",
                    () => TCPClientWrapper.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_BACKUP, "run-set-1", 42, "carol", "set1")));
                Assert.NotNull(received);
                Assert.False(received.Result);
                // "set1" appears only in the ApplicationCommand and not in the processor's
                // constructor call, so this shows the result's set name is taken from the command.
                Assert.Equal("set1", received.BackupSetName);
                Assert.Equal(MessageType.BACKUP_RESTORE_RESULT, received.Type);
            }
            finally
            {
                // Resetting to null keeps this processor from acting on other tests that use the
                // shared server.
                TCPIP.Instance.ApplicationCommandProcessor = null;
            }
        }
    }
}
