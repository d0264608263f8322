namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>
    /// Parser response for restore. It contains the dmp filename and the status.
    /// </summary>
    public class SQLParserResponseRestore
    {
         /// <summary>
         /// Holds the dump file name reported by the restore parser; no format is checked here.
         /// </summary>
         public string mDmpName { get; set; }
         public string sStatus { get; set; }
    }
}
