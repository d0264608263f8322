using System;

namespace IDComponent.AdvanceBackup.SQLUserDefinedTypes
{
    /// <summary>
    /// One database of a SQL Server instance as the service lists it: name and size in bytes.
    /// </summary>
    [Serializable]
    public class DatabaseDetail
    {
        public string Name { get; set; }
        public string Size { get; set; }
    }
}
