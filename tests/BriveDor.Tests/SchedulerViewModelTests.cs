/*
 * Each test works in a fresh temp app folder. It builds a SchedulerViewModel whose ObjUtil is a
 * Util rooted there, with backup sets loaded for the user written to that folder's ini. Saved
 * schedules are read back by constructing SchBackup, which fills a list through its ref argument.
 * The constructor runs TCPClientOperationsTests' static constructor so the TCP server is up to
 * receive the CHECKSCHTIME message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using BriveDor.ViewModels.Scheduler;
using BriveDor.ViewModels.Utility;
using IDComponent;
using IDComponent.Scheduler;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    public class SchedulerViewModelTests : IDisposable
    {
        /// <summary>
        /// The trailing separator is needed because paths are built by concatenation, as in appPath
        /// + "IBCOMMON\\".
        /// </summary>
        private readonly string appPath = Path.Combine(Path.GetTempPath(), "sch_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public SchedulerViewModelTests()
        {
            // The service's TCP server, on the port the other tests of this assembly use.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
        }

        public void Dispose()
        {
            // Only tests that write files create the folder.
            if (Directory.Exists(appPath))
                Directory.Delete(appPath, true);
        }

        private SchedulerViewModel NewViewModel(string userName)
        {
            Util util = new Util(appPath, appPath);
            // UserName is written before the view model is built, so LoadBackupSets reads this
            // user's sets.
            util.WriteUserProfile(appPath + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "UserName", userName);
            SchedulerViewModel vm = new SchedulerViewModel();
            // ObjUtil must be set before LoadBackupSets so loading reads this app folder.
            vm.ObjUtil = util;
            vm.LoadBackupSets();
            return vm;
        }

        [Fact]
        public void SavedScheduleIsWhatTheServiceSchedulerReadsAndTheServiceIsAskedToCheckIt()
        {
            TCPCommand atService = null;
            // Only CHECKSCHTIME commands are kept. Any other message on the shared instance is
            // ignored.
            MessageReceivedEventHandler handler = (s, m) => { if (m is TCPCommand c && c.Command == Commands.CHECKSCHTIME) atService = c; };
            TCPIP.Instance.MessageReceived += handler;
            try
            {
                SchedulerViewModel vm = NewViewModel("dave");
                vm.IsScheduleEnabled = true;
                vm.SchedularItems.First(d => d.Day == DayOfWeek.Monday).IsChecked = true;
                vm.SchedularItems.First(d => d.Day == DayOfWeek.Thursday).IsChecked = true;
                // 21:30 today.
                vm.ScheduleTime = DateTime.Today.AddHours(21).AddMinutes(30);
                Assert.True(vm.SaveChanges());

                List<GlobalType.Scheduledval> schedules = null;
                new SchBackup(appPath, appPath, ref schedules);
                GlobalType.Scheduledval sch = Assert.Single(schedules);
                Assert.Equal("dave", sch.username);
                Assert.Equal(vm.SelectedBackupSet, sch.BackupsetName);
                // Ticked days are stored as short names joined by commas: Monday and Thursday give
                // "Mon,Thu".
                Assert.Equal("Mon,Thu", sch.ScheduledForDay);
                DateTime next = DateTime.ParseExact(sch.Nexttransfer, SchBackup.SCH_TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                // The next run must be in the future, on a Monday or a Thursday. For example, a
                // run on a Tuesday passes only with a later Thursday or Monday.
                Assert.True(next > DateTime.Now && (next.DayOfWeek == DayOfWeek.Monday || next.DayOfWeek == DayOfWeek.Thursday));
                Assert.Equal(new TimeSpan(21, 30, 0), next.TimeOfDay);

                // The message arrives asynchronously, so this polls up to 100 times 50 ms, five
                // seconds in all.
                for (int i = 0; i < 100 && atService == null; i++)
                    Thread.Sleep(50);
                Assert.NotNull(atService);
                // The command's contents are the user whose schedule changed.
                Assert.Equal("dave", atService.Contents);

                // Shown again when the page is reopened.
                SchedulerViewModel reopened = NewViewModel("dave");
                // A new view model for the same user reads back the saved schedule.
                Assert.True(reopened.IsScheduleEnabled);
                Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Thursday }, reopened.SchedularItems.Where(d => d.IsChecked).Select(d => d.Day).ToArray());
            }
            finally
            {
                // TCPIP.Instance outlives the test, so the handler is removed even if an assertion
                // fails.
                TCPIP.Instance.MessageReceived -= handler;
            }
        }

        [Fact]
        public void SetTheOnlineGridSavedIsListedAndKeptAfterRefresh()
        {
            // As the online BackupGridViewModel saves the user's set.
            new Util(appPath, appPath).WriteBackupSetXML("Docs", "fay", BackupSetType.Backup);
            SchedulerViewModel vm = NewViewModel("fay");
            Assert.Equal(new[] { "Docs" }, vm.BackupSets);
            // Refreshing reloads the sets, and the list must be unchanged afterwards.
            vm.RefreshCommand.Execute(null);
            Assert.Equal(new[] { "Docs" }, vm.BackupSets);
            // With one set, it becomes the selected one.
            Assert.Equal("Docs", vm.SelectedBackupSet);
        }

        [Fact]
        public void ScheduleWithoutDayOrEmailNotificationWithoutAddressIsNotSaved()
        {
            SchedulerViewModel vm = NewViewModel("erin");
            vm.IsScheduleEnabled = true;
            // Enabled with no day ticked, the schedule is refused.
            Assert.False(vm.SaveChanges());
            vm.SchedularItems[1].IsChecked = true;
            vm.IsEmailChecked = true;
            // A ticked day with email notification on but no address is also refused.
            Assert.False(vm.SaveChanges());

            List<GlobalType.Scheduledval> schedules = null;
            new SchBackup(appPath, appPath, ref schedules);
            // Neither attempt saved anything, and the list comes back empty rather than null.
            Assert.Empty(schedules);
        }
    }
}
