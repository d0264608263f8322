using System;

namespace IDComponent.AdvanceBackup.SQLUserDefinedTypes
{
    /// <summary>
    /// One SQL Server dump file picked for restore: the dump, the database it restores to and
    /// where its data and log files go. A value type, filled field by field.
    /// </summary>
    [Serializable]
    public struct DMPDetails
    {
        public string sDMPName;
        public string sDMPDataPath;
        public string sDMPLogPath;
        public string sRstDataBaseName;
        public string sRstDataPath;
        public string sRstLogPath;
    }
}
