namespace IDComponent.TCP
{
    /// <summary>
    /// End of a backup or restore job. Result is the error flag: true means the job failed, with
    /// the text in Errors.
    /// </summary>
    public class BackupRestoreResult : TCPMessage
    {
        public BackupRestoreResult()
        {
            Type = MessageType.BACKUP_RESTORE_RESULT;
        }

        public BackupRestoreResult(bool result, string errors, string sessionFile, string opType, bool isSchedule, bool isCDP, string userName, bool isAIOperation)
            : this()
        {
            Result = result;
            Errors = errors;
            SessionFile = sessionFile;
            OpType = opType;
            IsSchedule = isSchedule;
            IsCDP = isCDP;
            UserName = userName;
            IsAIOperation = isAIOperation;
        }

        public bool Result { get; set; }

        public string Errors { get; set; }

        public string SessionFile { get; set; }

        public string OpType { get; set; }

        public bool IsSchedule { get; set; }

        public bool IsCDP { get; set; }

        public string UserName { get; set; }

        public bool IsAIOperation { get; set; }

        public string BackupSetName { get; set; }
    }
}
