/*
 * Sends a command from the client side to the service over a loopback TCP connection, then has the
 * service send back a restore progress message and checks that it is raised only as a restore
 * event, not as a backup one.
 */
using System;
using System.Threading;
using BriveDor.ViewModels.TCP;
using IDComponent;
using IDComponent.TCP;
using Xunit;

namespace BriveDor.Tests
{
    public class TCPClientOperationsTests
    {
        /// <summary>
        /// Runs once for the class, before any test: the server's port is set to a free loopback
        /// port before Start, so the listener uses it.
        /// </summary>
        static TCPClientOperationsTests()
        {
            TCPServer.Port = Loopback.FreePort();
            TCPIP.Instance.Start();
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about five seconds), and returns the condition's
        /// final value, so a timeout shows as a failed assert.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void CommandReachesServiceAndRestoreProgressComesBackAsRestoreEvent()
        {
            TCPCommand atService = null;
            MessageReceivedEventHandler serviceHandler = (s, m) => { if (m is TCPCommand c && c.Command == Commands.LOAD_USER_DETAILS) atService = c; };
            ProgressResponse restoreProgress = null, backupProgress = null;
            TCPClientOperations.Instance.RestoreProgressResponseReceived += (s, e) => restoreProgress = e;
            TCPClientOperations.Instance.BackupProgressResponseReceived += (s, e) => { if (e.UserName == "carol") backupProgress = e; };
            TCPIP.Instance.MessageReceived += serviceHandler;
            try
            {
                TCPClientOperations.Instance.SendMessage(new TCPCommand(Commands.LOAD_USER_DETAILS, "carol"));
                Assert.True(WaitFor(() => atService != null));
                Assert.Equal("carol", atService.Contents);

                TCPIP.Instance.SendMessage(new ProgressResponse("", "50", OpType.RestoreBrivedor, "carol", ""));
                Assert.True(WaitFor(() => restoreProgress != null));
                Assert.Null(backupProgress);
            }
            finally
            {
                // Detached in finally so that later tests on the shared singleton no longer call
                // into this test's locals.
                TCPIP.Instance.MessageReceived -= serviceHandler;
            }
        }
    }
}
