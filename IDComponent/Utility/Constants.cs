/*
 * Holds the string and enum constants that other parts compare against or pass on, grouped by use:
 * account keys, file and marker names, backup set names, backup folder names and helper executable
 * names. Changing a value changes what is written to or looked for on disk and in the engine's
 * arguments, so each one must stay as the other parts expect it.
 */
namespace IDComponent.Utility
{
    /// <summary>Names shared by the parts: backup set names, backup folders, helper exes, log levels.</summary>
    public partial class Constants
    {
        // Keys of the product's own formats; the real keys are not in the tree and stay placeholders.
        public const string PWD_KEY = "PWD_KEY_PLACEHOLDER";
        public const string AES_KEY = "<AES_KEY>";
        public const string CONTENT_KEY = "<CONTENT_KEY>";
        public const string office365AppID = "<OFFICE365_APP_ID>";
        public const string office365ClientSecret = "<OFFICE365_CLIENT_SECRET>";
        public const string office365AppIdentifier = "<OFFICE365_APP_IDENTIFIER>";
        public const string office365ClientConnector = "<OFFICE365_CLIENT_CONNECTOR>";

        public const string EMPTY_STRING = "";
        /// <summary>
        /// A whole key=value text, passed and compared as one string rather than built from its two
        /// halves.
        /// </summary>
        public const string SELECTALLTRUE = "selectall=true";
        public const string ALLMAILBOXFILE = "AllMailBoxList.txt";
        public const string MapTerminationFile = "map_term.txt";
        public const string SYNC_EXIT = "SYNC_EXIT";
        public const string SQLServer = "SQLServer";
        /// <summary>
        /// Text shown to the user, while SearchCloudLocation below is the short location name
        /// matched in code.
        /// </summary>
        public const string PlaceHolderCloud = "Search in cloud";
        public const string SearchCloudLocation = "Cloud";

        /// <summary>
        /// Each backup set name has an "ID" prefix and a "Bkset" suffix; the Oracle constant
        /// differs only in its member name, not in that pattern.
        /// </summary>
        public const string SQL_BKPSET = "IDSQLServerBkset";
        public const string ORACLE_BKPSET_NAME = "IDORACLEBkset";
        public const string VMWARE_BKPSET = "IDVMwareBkset";
        public const string SYSTEM_BKPSET = "IDSystemstateBkset";
        public const string DISKIMG_BKPSET = "IDDiskImageBkset";
        public const string EXCH_BKPSET = "IDExchangeBkset";
        public const string EXCH_BRICK_BKPSET = "IDExchangeBrickBkset";
        public const string SHP_BKPSET = "IDSharePointBkset";
        public const string OFFICE365_BKPSET = "IDOffice365Bkset";

        public const string SQL_BKP_FOLDER = "SQLServerBackup";
        public const string ORACLE_BACKUP_FOLDER = "OracleBackup";
        public const string HYPV_BKP_FOLDER = "HyperVBackup";
        /// <summary>
        /// The folder for Hyper-V backups kept on a local drive, kept apart from HYPV_BKP_FOLDER
        /// used otherwise.
        /// </summary>
        public const string HYPV_BKP_LOCAL_FOLDER = "HyperVLocalBackup";
        /// <summary>
        /// Not the same as VMWARE_BKP_FOLDER ("IDVMwareBkp") in Constants.VMware.cs; the restore's
        /// folder check uses that one, so the two must not be swapped.
        /// </summary>
        public const string VMWARE_BKP_FOLDER_BKP = "VMwareBackup";
        public const string VMWARE_BKP_FOLDER_TWO_STEP = "VMwareTwoStepBackup";

        /// <summary>
        /// Helper executables picked by Exchange version, the brick one for brick-level backups
        /// under EXCH_BRICK_BKPSET.
        /// </summary>
        public const string EXCH_2010_EXE = "id_exch2010.exe";
        public const string EXCH_2013_EXE = "id_exch2013.exe";
        public const string EXCH_BRICK_EXE = "id_exchbrick.exe";

        /// <summary>Line kinds of a session log (Util.Write_Log's third argument).</summary>
        public enum LogLevel { Header = 0, Info = 1, Error = 2, NewLine = 3, NoNewLine = 4, End = 5 }

        /// <summary>State of the scheduled backup.</summary>
        public enum BACKUP_SCHEDULER { SCH_NOT_RUNNING = 0, SCH_RUNNING = 1, SCH_PAUSED = 2, SCH_DISABLED = 3 }
    }
}
