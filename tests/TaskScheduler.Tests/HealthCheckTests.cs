/*
 * Runs the health-check executable as a separate process from a copied install folder, then reads
 * back the scheduled tasks it registered in the task store. The test process and the child find
 * the same store through the TASKSCHEDULER_STANDIN_STORE environment variable. Each test gets its
 * own temporary root holding a store folder and a bin folder, built in the constructor and deleted
 * in Dispose. Most tests connect a TaskScheduler to the root folder "\" to inspect task
 * definitions. The start-mode test instead waits for a marker file written by a script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TaskScheduler;
using TorlaRio;
using Xunit;

namespace TaskScheduler.Tests
{
    public class HealthCheckTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form, 32 hex digits without dashes, keeps repeated or parallel runs from
        /// sharing a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "healthcheck-" + Guid.NewGuid().ToString("N"));
        private readonly string _store;
        private readonly string _exeDir;

        public HealthCheckTests()
        {
            _store = Path.Combine(_root, "store");
            _exeDir = Path.Combine(_root, "bin");
            // Set in the test process so Root() reads the same store the child writes to.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_STORE", _store);

            // id_healthcheck runs from its own folder, as installed
            Directory.CreateDirectory(_exeDir);
            // CodeBase is a URI, so Uri.LocalPath turns it into a file system path; that folder
            // holds the built executable and its dependencies.
            var built = Path.GetDirectoryName(new Uri(typeof(HealthCheck).Assembly.CodeBase).LocalPath);
            // The executable is copied together with the libraries and INI files next to it; if
            // any one is missing, File.Copy throws and the constructor fails.
            foreach (var file in new[] { "id_healthcheck.exe", "IDComponent.dll", "Interop.TaskScheduler.dll", "Newtonsoft.Json.dll", "Resources.ini", "Strings.ini" })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(_exeDir, file));
            }

            // the installer's local-path file keeps the program's data (traces, INI) in the test folder
            File.WriteAllText(Path.Combine(_exeDir, "IBLocalAppPath.txt"), Path.Combine(_root, "data"));
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a folder that is still in use does not fail the
            // run; other exceptions propagate.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private void RunMain(params string[] args)
        {
            // Each argument is wrapped in double quotes so a path containing spaces reaches the
            // child as a single argument.
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(_exeDir, "id_healthcheck.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                // UseShellExecute must be false for the EnvironmentVariables set below to reach
                // the child process.
                UseShellExecute = false
            };
            startInfo.EnvironmentVariables["TASKSCHEDULER_STANDIN_STORE"] = _store;
            using (var process = Process.Start(startInfo))
            {
                // There is no timeout and the exit code is not checked, so each test judges only
                // by the tasks or files left behind.
                process.WaitForExit();
            }
        }

        private static TaskFolder Root()
        {
            var scheduler = new TaskScheduler();
            // Connecting with all four arguments null targets the local scheduler as the current
            // user.
            scheduler.Connect(null, null, null, null);
            return scheduler.GetFolder(@"\");
        }

        [Fact]
        public void CreateScheduleRegistersTheDailyServiceTaskAsSystem()
        {
            RunMain("create_schedule");

            var task = Root().GetTask("BriveDorServiceHealthCheck").Definition;
            var action = (IExecAction)task.Actions.Single();
            Assert.Equal("SYSTEM", task.Principal.UserId);
            // "P1D" is the ISO 8601 duration for one day; "PT15M" in the next test is fifteen
            // minutes.
            Assert.Equal("P1D", task.Triggers.Single().Repetition.Interval);
            // The expected path joins _exeDir and the file name with a backslash, whatever
            // separator the file system uses.
            Assert.Equal(_exeDir + @"\id_healthcheck.exe", action.Path);
            Assert.Equal("start_startidwservice", action.Arguments);
        }

        [Fact]
        public void AutoUpdateTaskRunsTheSetupEveryFifteenMinutes()
        {
            RunMain("create_scheduleforautoupdate", "/setup/BriveDorWinSetup.exe");

            var task = Root().GetTask("BriveDorAutoUpdateHealthCheck").Definition;
            var action = (IExecAction)task.Actions.Single();
            Assert.Equal("PT15M", task.Triggers.Single().Repetition.Interval);
            Assert.Equal("/setup/BriveDorWinSetup.exe", action.Path);
            // The setup is pointed at the test's bin folder and run silently, with its log path
            // ending in the InstallLogs file under IBCOMMON.
            Assert.StartsWith("/DIR=\"" + _exeDir + "\" /silent /verysilent /remote /LOG=\"", action.Arguments);
            Assert.EndsWith("IBCOMMON\\InstallLogs.txt\"", action.Arguments);
        }

        [Fact]
        public void DeleteModesRemoveTheirTasks()
        {
            RunMain("create_schedule");
            RunMain("create_scheduleforautoupdate");
            // Flag 0 lists the root folder's tasks without hidden ones; both create modes must
            // have added exactly one task each.
            Assert.Equal(2, Root().GetTasks(0).Count);

            RunMain("delete_schedule");
            RunMain("delete_scheduleforautoupdate");

            Assert.Empty(Root().GetTasks(0));
        }

        [Fact]
        public void UnknownModeLeavesTheTasksAlone()
        {
            RunMain("create_schedule");

            // Both an unrecognized mode and a run with no arguments must leave the existing task
            // untouched.
            RunMain("remove_everything");
            RunMain();

            Assert.Equal("BriveDorServiceHealthCheck", Root().GetTasks(0).Single().Name);
        }

        [Fact]
        public void StartModeRunsTheStartScriptWhenTheServiceIsDown()
        {
            var marker = Path.Combine(_root, "started");
            var script = Path.Combine(_exeDir, "startidwservice.bat");
            // The start mode is expected to launch startidwservice.bat from the install folder;
            // here that file is a shell script that creates the marker.
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            // Execute permission is needed for the script to be started as a program.
            Process.Start("chmod", "+x '" + script + "'").WaitForExit();

            RunMain("start_startidwservice");

            // The script may still be running after the child exits, so the marker is polled 50
            // times at 100 ms, about 5 seconds in all.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(File.Exists(marker));
        }
    }
}
