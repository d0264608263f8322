// Stands in for the Oracle library's restore list row (OracleLib.Models).
namespace OracleLib.Models
{
    public class OracleRestoreDatabaseDetail
    {
        public string Name { get; set; }
        public string LogMode { get; set; }
        public string DBID { get; set; }
        public string Backup_Date { get; set; }
        public string Backup_Time { get; set; }
    }
}
