namespace BriveDor.Models
{
    /// <summary>The Oracle database row of the backup list, as DatabaseStatus reports it.</summary>
    public class OracleBackupDatabaseDetail
    {
        public string Name { get; set; }
        public string LogMode { get; set; }
        public string DBID { get; set; }
    }
}
