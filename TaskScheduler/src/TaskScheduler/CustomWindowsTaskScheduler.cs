/*
 * Creates, replaces and removes hidden tasks in the root folder of the Windows Task Scheduler
 * through its COM interface, and can start a service batch file when a process is not running. A
 * task is built in a fixed order. CreateServiceHealthCheckSchedulerTask connects, then
 * SetTaskDefinition makes a new definition, SetTriggerInfo adds a time trigger and SetActionInfo
 * adds an exec action, before the definition is registered. These steps pass their work along
 * through shared fields rather than return values. Each method catches its exceptions and writes
 * them to the Util trace instead of throwing them to the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IDComponent.Utility;
using Microsoft.Win32;

namespace TaskScheduler
{
    #region TaskScheduler
    //This is a class that helps to access the Task Scheduler of Windows OS.
    public class CustomWindowsTaskScheduler
    {
        /// <summary>
        /// Tasks with this name get their first run 30 minutes after creation in SetTriggerInfo. So
        /// does the auto-update task; every other name starts at once.
        /// </summary>
        public const string BRIMEREL_SCHEDULER_NAME = "BriveDorServiceHealthCheck";
        public const string VALVOTRO_SCHEDULER_NAME = "BriveDorSyncHealthCheck";

        /// <summary>
        /// The scheduler connection and the parts of the task being built. They carry state from
        /// one build step to the next, so calls on one instance must not overlap.
        /// </summary>
        TaskScheduler objScheduler;
        ITaskDefinition objTaskDef;
        ITrigger objTrigger;
        IExecAction objAction;
        Util objUtil;

        /// <summary>
        /// In the code here, the Util instance is used only for trace output.
        /// </summary>
        public CustomWindowsTaskScheduler(Util util)
        {
            objUtil = util;
        }
        /// <summary>
        /// Unpacks the details into the positional arguments of
        /// CreateServiceHealthCheckSchedulerTask, which logs its own failures.
        /// </summary>
        public void CreateWindowsTask(TaskSchedulerDetails taskDetails)
        {
            try
            {
                CreateServiceHealthCheckSchedulerTask(taskDetails.SchedulerName, taskDetails.UserProfile, taskDetails.TaskDescription,
                   taskDetails.ExecutionPath, taskDetails.Arguements, taskDetails.Interval);
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in CreateWindowsTask of " + taskDetails.SchedulerName + ": " + ex.Message);
            }
        }
        public void DeleteWindowsTask(string taskName, string localPath)
        {
            try
            {
                ExecuteDeleteScheduler(taskName, localPath);
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error: " + ex.Message);
            }
        }
        // Delete the scheduler task; if the auto-update task remains, delete its setup file.
        public void ExecuteDeleteScheduler(string schedulerName, string localPath)
        {
            try
            {
                // Each call opens a fresh connection. Connect with every argument missing connects
                // to the local computer as the current user.
                objScheduler = new TaskScheduler();

                // Connect do Scheduler service
                objScheduler.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // Get Root Folder
                var rootFolder = objScheduler.GetFolder(@"\");
                objUtil.Write_TaskScheduler_Trace("task is: " + schedulerName);
                // Up to two passes, each deleting the task if it is registered. A missing task
                // surfaces as a FileNotFoundException from GetTask, which is logged, and the loop
                // goes on. A task still present after the first pass is deleted again on the
                // second.
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        if (rootFolder.GetTask(schedulerName) != null)
                        {
                            rootFolder.DeleteTask(schedulerName, 0);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (FileNotFoundException ex)
                    {
                        // This error is due to unregisterd scheduler
                        objUtil.Write_TaskScheduler_Trace(schedulerName + " task does not exist");
                    }
                }

                try
                {
                    // Only for the auto-update task: if it is still registered after the passes,
                    // its setup executable is deleted instead. localPath is joined by plain
                    // concatenation, so it must end with a backslash, or the folder name runs into
                    // its last segment. If the task is gone, GetTask throws and the surrounding
                    // catch ends the method without a trace.
                    if (schedulerName == "BriveDorAutoUpdateHealthCheck")
                    {
                        if (rootFolder.GetTask(schedulerName) != null)
                        {
                            string setupFilePath = localPath + "IBCOMMON\\BriveDor\\BriveDorWinSetup.exe";
                            try
                            {
                                File.Delete(setupFilePath);
                                objUtil.Write_TaskScheduler_Trace(
                                    "The BriveDorAutoUpdateHealthCheck is not deleted, so deleted the Auto-update setup file successfully.");
                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_TaskScheduler_Trace(
                                    "The BriveDorAutoUpdateHealthCheck is not deleted, failed to delete the autoupdate setup also. Error: " +
                                    ex.Message);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in ExecuteDeleteScheduler: " + ex.Message);
            }

        }
        /// <summary>
        /// Puts a new, empty definition into objTaskDef and fills its registration info and
        /// settings. The trigger and action steps add to this same object, so this step must run
        /// first. The date is local time in sortable form, formatted with the invariant culture so
        /// the digits and separators do not depend on the machine's locale.
        /// </summary>
        private void SetTaskDefinition(string description)
        {

            try
            {
                objTaskDef = objScheduler.NewTask(0);

                objTaskDef.RegistrationInfo.Author = "BriveDor";
                objTaskDef.RegistrationInfo.Description = description;
                objTaskDef.RegistrationInfo.Date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                // Set task cpu_priorty scheduling definitions
                objTaskDef.Settings.Priority = 7;
                objTaskDef.Settings.Enabled = true;

                // Set task settings definitions
                objTaskDef.Settings.Hidden = true;

                // Set exec settings
                objTaskDef.Settings.ExecutionTimeLimit = "PT10M";
                objTaskDef.Settings.RunOnlyIfNetworkAvailable = false;
                // A new start while a run is still going stops the running instance.
                objTaskDef.Settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_STOP_EXISTING;
                // Set exec task as the highest privilaged available to the principal
                objTaskDef.Principal.LogonType = _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;
                objTaskDef.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in SetTaskDefinition: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a time trigger that fires at StartBoundary and then repeats every interval. The
        /// interval string is handed to the scheduler unchanged, so it must be an ISO 8601 duration
        /// such as PT1H.
        /// </summary>
        private void SetTriggerInfo(string SchedulerName, string interval)
        {
            try
            {
                // Create the trigger, in our example a timed trigger
                objTrigger = objTaskDef.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME);

                // Set the trigger ID and repetion information
                objTrigger.Id = SchedulerName + "TaskTrigger";
                objTrigger.Repetition.Interval = interval;
                // Example: for a task created at 09:00, this name or the auto-update name first
                // fires at 09:30, and any other name at 09:00. The string has no offset, so the
                // scheduler reads it as local time.
                if (SchedulerName == BRIMEREL_SCHEDULER_NAME)
                {
                    objTrigger.StartBoundary = DateTime.Now.AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                }
                else if (SchedulerName == "BriveDorAutoUpdateHealthCheck")
                {
                    objTrigger.StartBoundary = DateTime.Now.AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                }
                else
                {
                    objTrigger.StartBoundary = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in SetTriggerInfo of " + SchedulerName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one exec action that runs path. Arguments is set only when args has text, so null
        /// or empty args leave the command line bare.
        /// </summary>
        private void SetActionInfo(string schedulerName, string path, string args)
        {
            try
            {
                // Create the action that launches the given executable
                objAction = (IExecAction)objTaskDef.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);

                // Set the the action information
                objAction.Id = schedulerName + "Action1";
                objAction.Path = path;
                if (!string.IsNullOrEmpty(args))
                {
                    objAction.Arguments = args;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in SetActionInfo of " + schedulerName + ": " + ex.Message);
            }
        }
        /// <summary>
        /// Registers the built definition under SchedulerName in the root folder.
        /// TASK_CREATE_OR_UPDATE replaces a task of the same name, so calling again updates the
        /// task rather than failing. The three Set steps must keep their order, since each one
        /// reads the field the one before it filled.
        /// </summary>
        public void CreateServiceHealthCheckSchedulerTask(string SchedulerName, string profile, string taskDescription, string exePath,
            string args, string interval)
        {
            try
            {
                // RegisterTaskDefinition takes the user as an object (a COM VARIANT), so profile
                // is passed through one.
                object user = null;
                user = profile;
                objScheduler = new TaskScheduler();
                objScheduler.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                SetTaskDefinition(taskDescription);
                SetTriggerInfo(SchedulerName, interval);
                SetActionInfo(SchedulerName, exePath, args);

                // profile is the account the task runs under. No password is given, which the
                // interactive-token logon allows.
                objScheduler.GetFolder(@"\").RegisterTaskDefinition(SchedulerName, objTaskDef, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
                    user, null, _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, "");


                objUtil.Write_TaskScheduler_Trace(SchedulerName + " is created successfully");
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in CreateWindowsSchedulerTask of " + SchedulerName + ": " + ex.Message);
            }
        }
        /// <summary>
        /// Starts startidwservice.bat from the application's startup folder only when no process
        /// with the given name is running. GetProcessesByName matches the name without its .exe
        /// extension. A failure to start the batch file is logged separately from a failure of the
        /// process lookup.
        /// </summary>
        internal void CheckAndRunBrimeRelBatchFile()
        {
            try
            {
                Process[] process = Process.GetProcessesByName("brimerel");
                if (process.Length > 0)
                {
                    objUtil.Write_TaskScheduler_Trace(@"Skipping serviceHealthCheck from BriveDorServiceHealthCheck as BrimeRel is aleady running");
                }
                else
                {
                    objUtil.Write_TaskScheduler_Trace(@"ServiceHealthCheck: BrimeRel isn't running, running the batch file");
                    try
                    {
                        Process.Start(Application.StartupPath + "\\startidwservice.bat");
                    }
                    catch (Exception exx)
                    {
                        objUtil.Write_TaskScheduler_Trace(@"Failed to start the batch file from CheckAndRunBrimeRelBatchFile: " + exx.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TaskScheduler_Trace("Error in CheckAndRunBrimeRelBatchFile: " + ex.Message);
            }
        }
    }
    #endregion
}
