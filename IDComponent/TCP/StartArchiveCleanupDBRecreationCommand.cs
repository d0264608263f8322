/*
 * Names the backup set to rebuild by its path, along with its user and profile; the constructor
 * copies all four arguments, storing ProfileName and Contents in inherited properties.
 */
namespace IDComponent.TCP
{
    /// <summary>Asks the service to rebuild the archive-cleanup database of a backup set.</summary>
    public class StartArchiveCleanupDBRecreationCommand : TCPMessage
    {
        public StartArchiveCleanupDBRecreationCommand()
        {
        }

        public StartArchiveCleanupDBRecreationCommand(string userName, string profileName, string backupSetPath, string contents)
        {
            UserName = userName;
            ProfileName = profileName;
            BackupSetPath = backupSetPath;
            Contents = contents;
        }

        public string UserName { get; set; }

        public string BackupSetPath { get; set; }
    }
}
