using System;
using System.Net;
using System.Net.Sockets;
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
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            TCPServer.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TCPIP.Instance.Start();
        }
    }

    public class TcpTests : IClassFixture<TcpServerFixture>
    {
        [Fact]
        public void CommandFromClientReachesServiceHandlerWithItsFields()
        {
            PauseCommand received = null;
            MessageReceivedEventHandler handler = (sender, message) =>
            {
                if (message is PauseCommand pause && pause.UserName == "alice")
                {
                    received = pause;
                }
            };
            TCPIP.Instance.MessageReceived += handler;
            try
            {
                TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.PauseSchedulerBackup, "alice", "1"));
                Assert.NotNull(Await(() => received));
                Assert.Equal(PauseType.PauseSchedulerBackup, received.Pausetype);
                Assert.Equal("1", received.Contents);
                Assert.Equal(Environment.UserName, received.ProfileName);
            }
            finally
            {
                TCPIP.Instance.MessageReceived -= handler;
            }
        }

        [Fact]
        public void ProgressFromServiceReachesClient()
        {
            ProgressResponse received = null;
            MessageReceivedEventHandler handler = (sender, message) =>
            {
                if (message is ProgressResponse progress && progress.UserName == "bob")
                {
                    received = progress;
                }
            };
            TCPClientWrapper.Instance.MessageReceived += handler;
            try
            {
                Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
                // The server learns the client's profile from its first message.
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.TrayCommand, "TRAY"));
                Thread.Sleep(200);
                TCPIP.Instance.SendMessage(new ProgressResponse("", (int)ProgressType.Backup + "::<item desc=\"x\"/>", OpType.BkpScheduled, "bob", "set1"));
                Assert.NotNull(Await(() => received));
                Assert.Equal(OpType.BkpScheduled, received.OpType);
                Assert.Equal(ProgressType.Backup, (ProgressType)Enum.Parse(typeof(ProgressType), received.Contents.Split(new[] { "::" }, StringSplitOptions.None)[0]));
            }
            finally
            {
                TCPClientWrapper.Instance.MessageReceived -= handler;
            }
        }

        [Fact]
        public void ApplicationCommandIsRunAndItsResultReachesClient()
        {
            BackupRestoreResult received = null;
            MessageReceivedEventHandler handler = (sender, message) =>
            {
                if (message is BackupRestoreResult result && result.UserName == "carol")
                {
                    received = result;
                }
            };
            TCPIP.Instance.ApplicationCommandProcessor = (profile, command) =>
                new BackupRestoreResult(command.CommandLine != "run-set-1", string.Empty, string.Empty, "Backup", false, false, command.UserName, false);
            TCPClientWrapper.Instance.MessageReceived += handler;
            try
            {
                TCPClientWrapper.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_BACKUP, "run-set-1", 42, "carol", "set1"));
                Assert.NotNull(Await(() => received));
                Assert.False(received.Result);
                Assert.Equal("set1", received.BackupSetName);
                Assert.Equal(MessageType.BACKUP_RESTORE_RESULT, received.Type);
            }
            finally
            {
                TCPClientWrapper.Instance.MessageReceived -= handler;
                TCPIP.Instance.ApplicationCommandProcessor = null;
            }
        }
    }
}
