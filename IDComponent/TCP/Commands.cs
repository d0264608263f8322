/*
 * Fixed names for TCPCommand messages; sender and receiver meet only through these strings. Each
 * value is the exact text of its constant's identifier, casing included, and no two values are
 * equal even when case is ignored. Because matching is on the text, changing a value stops it
 * matching any peer that still sends or expects the old string.
 */
namespace IDComponent.TCP
{
    /// <summary>
    /// Names of the commands that a <see cref="TCPCommand"/> carries between the service, the
    /// main application, the tray and the console tools. Receivers compare
    /// <see cref="TCPCommand.Command"/> with these names.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Constants are kept in ordinal character order, which puts upper-case letters and
        /// underscores before lower-case ones: C_S_ADDLOCATIONFORLOCALBKUPSET sorts after
        /// CLOSE_UI_NOTIFICATIONS but before ChangeApplicationLanuage. A new constant placed by
        /// that rule sits beside any name it could be confused with.
        /// </summary>
        public const string BusyIndicator = "BusyIndicator";
        public const string CHECKINTERACTIVETIME = "CHECKINTERACTIVETIME";
        public const string CHECKSCHTIME = "CHECKSCHTIME";
        public const string CLOSE_UI_NOTIFICATIONS = "CLOSE_UI_NOTIFICATIONS";
        public const string C_S_ADDLOCATIONFORLOCALBKUPSET = "C_S_ADDLOCATIONFORLOCALBKUPSET";
        public const string C_S_UPDATELOCALDESTINATIONINFO = "C_S_UPDATELOCALDESTINATIONINFO";
        public const string ChangeApplicationLanuage = "ChangeApplicationLanuage";
        public const string DISABLE_SYNC_COPY = "DISABLE_SYNC_COPY";
        public const string ExecCommand = "ExecCommand";
        public const string GETACTIVESTATUS = "GETACTIVESTATUS";
        public const string GET_SYNC_SETTINGS = "GET_SYNC_SETTINGS";
        public const string GuiSessionChange = "GuiSessionChange";
        public const string LOAD_SCH_BACKUP_STATUS = "LOAD_SCH_BACKUP_STATUS";
        public const string LOAD_USER_DETAILS = "LOAD_USER_DETAILS";
        public const string MINIMIZE_UI = "MINIMIZE_UI";
        public const string NOTIFY_EXCLUDE_LIST_UPDATED = "NOTIFY_EXCLUDE_LIST_UPDATED";
        public const string OpenSettings = "OpenSettings";
        public const string OpeningRestore = "OpeningRestore";
        public const string RELEASE_RESOURCE = "RELEASE_RESOURCE";
        public const string RM = "RM";
        public const string ResOpenFileAvail = "ResOpenFileAvail";
        public const string RestartSyncService = "RestartSyncService";
        public const string SCHEDULER_DEACTIVATION = "SCHEDULER_DEACTIVATION";
        public const string SCHEDULE_NOTIFICATION = "SCHEDULE_NOTIFICATION";
        public const string SENDREGISTEREDCLIENT = "SENDREGISTEREDCLIENT";
        public const string SET_CDP = "SET_CDP";
        public const string SQL_TIMEELAPSED = "SQL_TIMEELAPSED";
        public const string STOP_SCHEDULER = "STOP_SCHEDULER";
        public const string SYNC_ENABLED = "SYNC_ENABLED";
        public const string SYNC_PASSWORD_RESET = "SYNC_PASSWORD_RESET";
        public const string SYNC_SERVICE_RESTART = "SYNC_SERVICE_RESTART";
        public const string SYNC_WEBUNLINK = "SYNC_WEBUNLINK";
        /// <summary>
        /// This name follows SYNC_WEBUNLINK because the underscore sorts after every upper-case
        /// letter.
        /// </summary>
        public const string S_C_ENBL_DSBL_SCHDLRS = "S_C_ENBL_DSBL_SCHDLRS";
        public const string ScheduleSync = "ScheduleSync";
        public const string SchedulerStatus = "SchedulerStatus";
        public const string StopRemPrevSer = "StopRemPrevSer";
        public const string TestServerActive = "TestServerActive";
        public const string TrayCommand = "TrayCommand";
        public const string UPDATE_ENABLE_DISABLEALL_SCH = "UPDATE_ENABLE_DISABLEALL_SCH";
        public const string UPDATE_SCH_PAUSESTATUS = "UPDATE_SCH_PAUSESTATUS";
        /// <summary>
        /// This is the only constant whose value starts in lower case, so a case-sensitive
        /// comparison against any other casing of this text will not match.
        /// </summary>
        public const string updateManager = "updateManager";
    }
}
