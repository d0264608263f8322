/*
 * Drives the SchControl schedule panel against a temporary app folder for user alice. Each test
 * first stores a schedule record with SchBackup.WriteSchData. It then builds the control over the
 * same folder through SchGlobalOperation, toggles day check boxes through a reflected OnClick, and
 * saves with SaveScheduleData. The result is read back the way the scheduler reads it: a SchBackup
 * constructor that fills the list passed by reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IDComponent.Scheduler;
using IDComponent.Utility;
using Xunit;

namespace UserControls.Tests
{
    public class SchControlTests
    {
        /// <summary>
        /// The record and the control must name the same backup set for the control to load that
        /// record.
        /// </summary>
        private const string Set = "Default BackupSet";

        private static string NewAppPath()
        {
            string appPath = Path.Combine(Path.GetTempPath(), "schtest_" + Guid.NewGuid().ToString("N"));
            // The user's folder under IBCOMMON exists before any schedule is written for alice.
            Directory.CreateDirectory(Path.Combine(appPath, "IBCOMMON", "alice"));
            return appPath;
        }

        // A user's click on a check box of the panel (the click toggles it).
        private static void Click(SchControl control, string name)
        {
            var box = (CheckBox)control.Controls.Find(name, true).Single();
            // OnClick is protected, so it is called through reflection; a CheckBox with AutoCheck
            // flips Checked inside OnClick, as a real click would.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
        }

        private static List<GlobalType.Scheduledval> ScheduleAsSchedulerReadsIt(string appPath)
        {
            var list = new List<GlobalType.Scheduledval>();
            // Only the filled list matters; the SchBackup object itself is discarded.
            new SchBackup(appPath, appPath, ref list);
            return list;
        }

        [Fact]
        public void LoadsScheduleEditedDaysAreSavedForTheScheduler()
        {
            string appPath = NewAppPath();
            // Tomorrow at 21:30, so the stored next transfer lies in the future.
            DateTime next = DateTime.Today.AddDays(1).AddHours(21).AddMinutes(30);
            // The assertions below show the day numbering: "2,4" ticks Monday and Wednesday, and
            // Friday adds 6.
            var record = new GlobalType.Scheduledval { BackupsetName = Set, ScheduledForDay = "2,4", Nexttransfer = next.ToString("MM-dd-yyyy H:mm:ss", CultureInfo.InvariantCulture), mailnoti = "0" };
            new SchBackup(appPath, appPath).WriteSchData(record, "alice", false, false, true);

            using (var control = new SchControl(new SchGlobalOperation(appPath, appPath, "alice"), "1", Set, false))
            {
                Assert.Equal("2,4", control.CurrentSchedule.ScheduledForDay);
                Assert.True(((CheckBox)control.Controls.Find("ChkBox_Monday_schctrl", true).Single()).Checked);

                // Ticking Friday should turn "2,4" into "2,4,6".
                Click(control, "ChkBox_Friday_schctrl");
                control.SaveScheduleData();
            }

            GlobalType.Scheduledval saved = ScheduleAsSchedulerReadsIt(appPath).Single();
            Assert.Equal("alice", saved.username);
            Assert.Equal("2,4,6", saved.ScheduledForDay);
            DateTime savedNext = DateTime.ParseExact(saved.Nexttransfer, "MM-dd-yyyy H:mm:ss", CultureInfo.InvariantCulture);
            // The saved next transfer is recomputed: later than now, on a ticked day, and still at
            // 21:30.
            Assert.True(savedNext > DateTime.Now);
            Assert.Contains(savedNext.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Wednesday, DayOfWeek.Friday });
            Assert.Equal(new TimeSpan(21, 30, 0), savedNext.TimeOfDay);
        }

        [Fact]
        public void UntickingEveryDayRemovesTheSchedule()
        {
            string appPath = NewAppPath();
            // "3" is Tuesday alone.
            var record = new GlobalType.Scheduledval { BackupsetName = Set, ScheduledForDay = "3", Nexttransfer = DateTime.Now.AddDays(2).ToString("MM-dd-yyyy H:mm:ss", CultureInfo.InvariantCulture), mailnoti = "0" };
            new SchBackup(appPath, appPath).WriteSchData(record, "alice", false, false, true);

            using (var control = new SchControl(new SchGlobalOperation(appPath, appPath, "alice"), "1", Set, false))
            {
                // Unticking the only ticked day leaves no days, so saving must drop the record
                // rather than store an empty schedule.
                Click(control, "ChkBox_Tuesday_schctrl");
                control.SaveScheduleData();
            }

            Assert.Empty(ScheduleAsSchedulerReadsIt(appPath));
        }
    }
}
