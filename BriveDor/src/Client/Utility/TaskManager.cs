using System.Collections.Generic;
using IDComponent.Utility;

namespace Client.Utility
{
    public enum ResponseStatus
    {
        Success,
        Failure
    }

    /// <summary>Answer of a task-manager query: StatusCode is (int)ResponseStatus.</summary>
    public class TaskManagerResponse
    {
        public int StatusCode { get; set; }
        public string DeviceId { get; set; }
        public string AccountUsername { get; set; }
        public int TaskLimit { get; set; }
        public int TaskCount { get; set; }
    }

    /// <summary>
    /// Limits on backup-set tasks of a device: the account's limit is the "BKPSETTASKLIMIT" value of
    /// its server profile (written at sign-in); without it there is no answer.
    /// </summary>
    public class TaskManager
    {
        public static TaskManager Instance { get; } = new TaskManager();

        /// <summary>Success when the user's backup sets already reach the account's task limit.</summary>
        public TaskManagerResponse IsSchBackupsetTaskLimitReached(string deviceId, string accountUsername)
        {
            Util util = new Util();
            GlobalOperation globalOp = new GlobalOperation();
            string userName = globalOp.sUsername;
            string limitValue = string.Empty;
            util.ReadUserProfile(globalOp.sAppPath + util.IBCOMMON + "\\" + userName + "\\", util.IBWINSERVERINI, util.ELMERAIDRIVE, "BKPSETTASKLIMIT", ref limitValue);
            if (!int.TryParse(limitValue, out int limit))
                return null;
            List<string> sets = new List<string>();
            util.ReadXMLBackupset(userName, ref sets, (int)BackupSetType.Backup);
            return new TaskManagerResponse
            {
                DeviceId = deviceId,
                AccountUsername = accountUsername,
                TaskLimit = limit,
                TaskCount = sets.Count,
                StatusCode = (int)(sets.Count >= limit ? ResponseStatus.Success : ResponseStatus.Failure)
            };
        }
    }

    /// <summary>Hands a reached task limit on: the pending answer is kept and traced until the next backup.</summary>
    public class TaskManagerTaskInitiator
    {
        public static TaskManagerTaskInitiator Instance { get; } = new TaskManagerTaskInitiator();

        public TaskManagerResponse PendingTask { get; private set; }

        public void InitiateMaxTaskLimitReachedTask(TaskManagerResponse response)
        {
            PendingTask = response;
            new Util().Write_UITrace("TaskManager: backup-set task limit " + response.TaskLimit + " reached (" + response.TaskCount + " sets) on device " + response.DeviceId);
        }
    }

    /// <summary>The task-manager log: LogStart writes a start line to sam_log.txt in the log path.</summary>
    public class SAMLog
    {
        public static SAMLog Instance { get; } = new SAMLog();

        public void LogStart()
        {
            GlobalOperation globalOp = new GlobalOperation();
            new Util().WriteintoUTF8file(globalOp.sLogPath, "sam_log.txt", System.DateTime.Now.ToString("u") + " START " + globalOp.sUsername + System.Environment.NewLine, false);
        }
    }
}
