/*
 * Drives the service's request handler end to end over loopback TCP. Ask loads the resources,
 * starts the TCP server on a free port and hooks an AdvMonitor as the server's message handler. It
 * also hooks a client-side listener, sends one request and polls for a reply of the expected
 * command type. In every case it then unhooks both handlers and calls StopService, which waits for
 * the client to see the link drop so the next Ask starts from a closed connection. The two facts
 * check a refused SQL sign-in with no server listening and a drive list that names the current
 * root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IDComponent;
using IDComponent.AdvanceBackup.DiskImage;
using IDComponent.AppResource;
using IDComponent.TCP;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// Requests of the SQL Server and disk-image screens sent to the service's TCP server (on a
    /// free port) and answered by its AdvMonitor handler.
    /// </summary>
    public class ServiceRepliesTests
    {
        internal static AdvanceBackupResponse Ask(TCPMessage request, AdvanceCommands command, string appPath = null)
        {
            string exePath = AppDomain.CurrentDomain.BaseDirectory;
            ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
            ResourceDictionary.Resources.LoadResources(1);
            TCPServer.Port = Loopback.FreePort();
            TCPIP.Instance.Start();
            MessageReceivedEventHandler service = new AdvMonitor(appPath ?? Path.GetTempPath(), exePath).OnClientRequest;
            AdvanceBackupResponse received = null;
            MessageReceivedEventHandler client = (sender, message) =>
            {
                // Replies for other command types are ignored, so only the one answering this
                // request's command is kept.
                if (message is AdvanceBackupResponse response && response.CommandType == command)
                    received = response;
            };
            TCPIP.Instance.MessageReceived += service;
            TCPClientWrapper.Instance.MessageReceived += client;
            try
            {
                TCPClientWrapper.Instance.SendMessage(request);
                // Polls every 50 ms for up to 600 rounds, about 30 seconds. A null return means no
                // matching reply came in time, and the facts then fail on Assert.NotNull.
                for (int i = 0; i < 600 && received == null; i++)
                    Thread.Sleep(50);
                return received;
            }
            finally
            {
                TCPClientWrapper.Instance.MessageReceived -= client;
                TCPIP.Instance.MessageReceived -= service;
                StopService();
            }
        }

        /// <summary>Stops the service's side and waits until the client has seen its link close, so that the next test's message does not go down the closed link.</summary>
        internal static void StopService()
        {
            TCPIP.Instance.Stop();
            for (int i = 0; i < 100 && TCPClientWrapper.Instance.IsConnected; i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void SqlLoginWithNoReachableServerIsRefused()
        {
            AdvanceBackupResponse response = Ask(new SQLLoginCommand("sa", "wrong", "127.0.0.1,1"), AdvanceCommands.GetDatabaseList);
            Assert.NotNull(response);
            Assert.False(response.IsSuccess);
            Assert.Null(response.Response);
        }

        [Fact]
        public void DriveListRequestIsAnsweredWithTheRootVolume()
        {
            AdvanceBackupResponse response = Ask(new DiskImageList(), AdvanceCommands.GET_DRIVE_LIST);
            Assert.NotNull(response);
            Assert.True(response.IsSuccess);
            string root = Path.GetPathRoot(Environment.CurrentDirectory);
            Assert.Contains((List<DriveInfoDetails>)response.Response, d => d.DriveName == root);
        }
    }
}
