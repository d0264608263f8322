using System;

namespace IDComponent.AdvanceBackup.SQLUserDefinedTypes
{
    /// <summary>
    /// Last known restore status of one dump file (DBName is the dump's path).
    /// </summary>
    [Serializable]
    public class SQLRestoreStatus
    {
        public string DBName { get; set; }
        public string Status { get; set; }
    }
}
