/*
 * Runs one health-check action chosen by the first command-line argument. The constructor loads
 * string resources and resolves the executable and local-data folders. ExecuteHealthCheck then
 * parses the mode and creates or deletes one of two Windows scheduled tasks, or starts the service
 * check. The daily task it creates runs this same executable with start_startidwservice, so later
 * runs come back through this method. Every outcome and error is traced through Util.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IDComponent.AppResource;
using IDComponent.Utility;
using Microsoft.Win32;
using TaskScheduler;

namespace TorlaRio
{
    public class HealthCheck
    {
        public const int TIMEOUT = 30000;

        private const string SERVICE_HEALTHCHECK_TASKNAME = "BriveDorServiceHealthCheck";

        private const string AUTOUPDATE_HEALTHCHECK_TASKNAME = "BriveDorAutoUpdateHealthCheck";

        Util objUtil;
        public string ExePath;
        public string LocalPath;
        public string IBCOMMON = string.Empty;
        public string ELMERAIDRIVE = string.Empty;
        public string IBWINIDRIVEINI = string.Empty;
        public readonly string SERVICE_NAME = "BriveDorService";
        /// <summary>
        /// Resources must be loaded before any GetResource call. SERVICE_NAME is readonly, so its
        /// initial value can only be replaced here, and it is replaced by the resource value.
        /// objUtil is built from the same two folders stored in ExePath and LocalPath.
        /// </summary>
        public HealthCheck()
        {
            ResourceDictionary.Resources.LoadResources(1);
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            SERVICE_NAME = ResourceDictionary.Resources.GetResource("ServiceName");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");

            string exePath = Application.StartupPath;
            ExePath = exePath;
            string localPath = Util.GetLocalPath();
            LocalPath = localPath;
            objUtil = new Util(localPath, exePath);
        }
        /// <summary>
        /// Executes the health check action selected by the first argument.
        /// </summary>
        /// <param name="args">Mode and optional setup file path</param>
        /// <param name="exePath">Folder where the EXE is output</param>
        /// <param name="localPath">Local path of the application data</param>
        public void ExecuteHealthCheck(string[] args, string exePath, string localPath)
        {
            try
            {
                CustomWindowsTaskScheduler objScheduler = new CustomWindowsTaskScheduler(objUtil);

                BriveDorHealthCheckMode mode;
                // Parsing ignores case and also accepts numeric text, so "CREATE_SCHEDULE" and "1"
                // both select create_schedule. A mode without a case below, such as restartService
                // or an undefined number, is traced and nothing else happens. Missing or
                // unparsable arguments do nothing at all.
                if (Enumerable.Count(args) >= 1 && Enum.TryParse(args[0], true, out mode))
                {
                    objUtil.Write_TaskScheduler_Trace("Input arguement for id_healthcheck: " + mode.ToString());
                    switch (mode)
                    {
                        case BriveDorHealthCheckMode.create_schedule:

                            // "P1D" is an ISO 8601 duration of one day. The task runs under SYSTEM
                            // and calls this executable back with the start_startidwservice mode.
                            TaskSchedulerDetails taskDetails = new TaskSchedulerDetails()
                            {
                                SchedulerName = SERVICE_HEALTHCHECK_TASKNAME,
                                TaskDescription = "Starts the BriveDor Service",
                                UserProfile = "SYSTEM",
                                ExecutionPath = Application.StartupPath + @"\id_healthcheck.exe",
                                Arguements = "start_startidwservice",
                                Interval = "P1D"
                            };
                            objScheduler.CreateWindowsTask(taskDetails);
                            break;
                        case BriveDorHealthCheckMode.start_startidwservice:
                            objScheduler.CheckAndRunBrimeRelBatchFile();
                            break;

                        case BriveDorHealthCheckMode.delete_schedule:
                            objScheduler.DeleteWindowsTask(SERVICE_HEALTHCHECK_TASKNAME, localPath);
                            break;

                        case BriveDorHealthCheckMode.create_scheduleforautoupdate:
                            string filePath;
                            // A setup path is taken only when exactly two arguments are given.
                            // Otherwise the default is built from localPath and the literal folder
                            // text "IBCOMMON", not from the IBCOMMON resource field.
                            if (Enumerable.Count(args) == 2)
                            {
                                filePath = args[1];
                            }
                            else
                            {
                                filePath = localPath + "IBCOMMON\\BriveDor\\BriveDorWinSetup.exe";
                            }
                            // exePath and the log path are wrapped in quotes so that folders
                            // containing spaces stay single installer arguments.
                            string execArguements = "/DIR=\"" + exePath + "\" /silent /verysilent /remote /LOG=\"" + localPath + IBCOMMON + "\\InstallLogs.txt\"";
                            TaskSchedulerDetails taskDetailsforautoupdate = new TaskSchedulerDetails()
                            {
                                SchedulerName = AUTOUPDATE_HEALTHCHECK_TASKNAME,
                                TaskDescription = "Installs the latest BriveDor setup",
                                UserProfile = objUtil.ProfileUser,
                                ExecutionPath = filePath,
                                Arguements = execArguements,
                                Interval = "PT15M"
                            };
                            objScheduler.CreateWindowsTask(taskDetailsforautoupdate);
                            break;

                        case BriveDorHealthCheckMode.delete_scheduleforautoupdate:
                            string iniValue = string.Empty;
                            objUtil.ReadUserProfile(localPath + IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE, "REMOTEINSTALL", ref iniValue);
                            // The auto-update task is kept only while REMOTEINSTALL reads exactly
                            // "1". An empty or missing value leads to deletion.
                            if (iniValue != "1")
                            {
                                objScheduler.DeleteWindowsTask(AUTOUPDATE_HEALTHCHECK_TASKNAME, localPath);
                            }
                            else
                            {
                                objUtil.Write_TaskScheduler_Trace("cannot delete the AutoUpdateTask because the REMOTEINSTALL ini is 1");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so the process exits normally whether or not the
                // action succeeded.
                objUtil.Write_TaskScheduler_Trace("Error in ExecuteHealthCheck: " + ex.Message);
            }
        }
    }
}
