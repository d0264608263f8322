/*
 * Carries a job request from a program to the service, naming the job, its arguments, the sending
 * process and the user and backup set it concerns.
 */
namespace IDComponent.TCP
{
    /// <summary>
    /// Asks the service to run a job (<see cref="ApplicationCommands"/>) with the serialized
    /// parameters in CommandLine, on behalf of the process Source/ProcessId.
    /// </summary>
    public class ApplicationCommand : TCPMessage
    {
        /// <summary>
        /// Leaves every property at its default: null strings, ProcessId 0 and Command Backup, the
        /// enum's first member.
        /// </summary>
        public ApplicationCommand()
        {
        }

        /// <summary>
        /// Fills UserName with Environment.UserName, the account the sending process runs under.
        /// </summary>
        public ApplicationCommand(string source, ApplicationCommands command, string commandLine, int processId, string backupSetName)
            : this(source, command, commandLine, processId, System.Environment.UserName, backupSetName)
        {
        }

        public ApplicationCommand(string source, ApplicationCommands command, string commandLine, int processId, string userName, string backupSetName)
        {
            Source = source;
            Command = command;
            CommandLine = commandLine;
            ProcessId = processId;
            UserName = userName;
            BackupSetName = backupSetName;
        }

        public string Source { get; set; }

        public ApplicationCommands Command { get; set; }

        public string CommandLine { get; set; }

        public int ProcessId { get; set; }

        public string UserName { get; set; }

        public string BackupSetName { get; set; }
    }
}
