using System;
using System.Collections.Generic;

namespace IDComponent.LDB
{
    /// <summary>
    /// Entries to drop from a backup set's local database, handed to the service with a
    /// DeleteDBEntriesApplicationCommand (WriteLog sends the rsync delete list this way).
    /// </summary>
    [Serializable]
    public partial class DBDelete
    {
        public DBDelete(List<string> deleteList, bool isTrash, string userName, string profileName, DBOpType opType, string keyColumn, bool isSyncUser, string deviceID)
        {
            DeleteList = deleteList;
            IsTrash = isTrash;
            UserName = userName;
            ProfileName = profileName;
            OpType = opType;
            KeyColumn = keyColumn;
            IsSyncUser = isSyncUser;
            DeviceID = deviceID;
        }

        public List<string> DeleteList { get; set; }
        public bool IsTrash { get; set; }
        public string UserName { get; set; }
        public string ProfileName { get; set; }
        public DBOpType OpType { get; set; }
        public string KeyColumn { get; set; }
        public bool IsSyncUser { get; set; }
        public string DeviceID { get; set; }
        public bool IsArchiveCleanup { get; set; }
    }
}
