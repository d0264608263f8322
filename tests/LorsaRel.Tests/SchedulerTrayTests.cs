/*
 * Starts the TCPIP server on a free port once, in the static constructor, and drives the tray's
 * scheduler logic through the singleton TrayViewModelService's SchedulerHelper and a
 * TrayViewModel. The first test toggles pause twice. The first call sends UPDATE_SCH_PAUSESTATUS
 * with contents "1" and records PauseStatus "1", and the second records "0" and leaves
 * UpdateSchPauseEnable true. The second test has the server send a scheduled job's progress, then
 * checks that opening the context menu shows and enables the pause item.
 */
using IDComponent;
using IDComponent.TCP;
using LorsaRel.ViewModels.Utility;
using LorsaRel.View_Models;
using Xunit;
using static Poll;

namespace LorsaRel.Tests
{
    /// <summary>The WPF tray's scheduler logic (no WPF needed) against the service's TCP server on this machine.</summary>
    public class SchedulerTrayTests
    {
        /// <summary>
        /// The static constructor runs once before the first test, so both tests share one server
        /// and port.
        /// </summary>
        static SchedulerTrayTests()
        {
            TCPServer.Port = Loopback.FreePort();
            TCPIP.Instance.Start();
        }

        [Fact]
        public void PauseThenResumeOfTheScheduledJobReachTheService()
        {
            SchedulerTrayHelper helper = TrayViewModelService.Instance.SchedulerHelper;
            LorsaRel.ViewModels.TrayViewModel tray = new LorsaRel.ViewModels.TrayViewModel("tester");
            TCPCommand received = null;
            // Only the pause-status command is kept, and any other TCPCommand is ignored.
            MessageReceivedEventHandler handler = (s, m) => { if (m is TCPCommand c && c.Command == Commands.UPDATE_SCH_PAUSESTATUS) received = c; };
            TCPIP.Instance.MessageReceived += handler;
            try
            {
                // The toggle sends over the client, so the test waits until the client reports a
                // connection.
                Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
                // Both flags are set true before the toggle, so the menu item is shown and usable
                // when the pause is requested.
                TrayViewModelService.Instance.UpdateScheduledPauseVisible = true;
                TrayViewModelService.Instance.UpdateSchPauseEnable = true;
                helper.PauseResumeScheduledJobs();
                Assert.NotNull(Await(() => received));
                Assert.Equal("1", received.Contents);
                Assert.Equal("1", helper.IniParams["PauseStatus"]);
                // paused: Pause off, Resume on, and the one menu item stays enabled to resume
                Assert.True(tray.SchPauseResumeEnabled && !tray.SchPauseEnabled);

                helper.PauseResumeScheduledJobs();
                Assert.Equal("0", helper.IniParams["PauseStatus"]);
                Assert.True(TrayViewModelService.Instance.UpdateSchPauseEnable);
            }
            finally
            {
                // The handler is removed in finally so it does not stay on the shared server.
                TCPIP.Instance.MessageReceived -= handler;
            }
        }

        [Fact]
        public void PauseIsEnabledInTheMenuWhileAScheduledJobRuns()
        {
            TrayViewModelService service = TrayViewModelService.Instance;
            LorsaRel.ViewModels.TrayViewModel tray = new LorsaRel.ViewModels.TrayViewModel("tester");
            // as at the tray's start: the pause item not shown yet
            service.UpdateScheduledPauseVisible = false;
            Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
            // a transfer of a running scheduled job, as the service sends the engine's records
            TCPIP.Instance.SendMessage(new ProgressResponse(string.Empty, (int)ProgressType.Backup + "::<item desc=\"\" fname=\"a.txt\" type=\"F\" size=\"5\" cumsize=\"5\" totrfsize=\"10\" totpers=\"50\" username=\"tester\" bkpSetName=\"Default BackupSet_prof\"/>", OpType.OPBKP, "tester", string.Empty));
            // This waits up to ten seconds for the helper to record SCHJOBSTARTED "1", which shows
            // the progress was handled before the menu opens.
            Assert.NotNull(Await(() => service.SchedulerHelper.IniParams.TryGetValue("SCHJOBSTARTED", out string v) && v == "1" ? v : null));

            tray.ContextMenuOpen.Execute(null);
            // Both flags were false or unset beforehand, so opening the menu while the job runs is
            // what makes them true.
            Assert.True(service.UpdateScheduledPauseVisible && service.UpdateSchPauseEnable);
        }
    }
}
