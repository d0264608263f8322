using System;

namespace IDComponent.Utility
{
    /// <summary>
    /// Engine part of GlobalType: the operation, search and rename structures handed to the
    /// backup engine, and one scheduled backup record.
    /// </summary>
    public partial class GlobalType
    {
        public struct OperationTypes
        {
            public bool backup;
            public bool restore;
            public bool authlist;
            public bool search;
            public bool versions;
            public bool delete;
            public bool getquotasize;
            public bool getquotasizefrom;
            public bool emptyTrash;
            public bool reindex;
            public bool getdbtype;
            public bool wimsearch;
        }

        public struct SearchMethods
        {
            public bool search;
            public bool delete;
            public bool Trash;
            public bool Snapshot;
            public bool Limit;
            public long nStartVal;
            public long nMaxLimit;
            public string frestype;
        }

        /// <summary>
        /// Rename details of an engine run; no engine operation here renames yet.
        /// </summary>
        public struct RenameDetail
        {
        }

        /// <summary>
        /// One line of the schedule data file.
        /// </summary>
        public struct Scheduledval
        {
            public string recordno;
            public string username;
            public string ProfileUser;
            public string BackupsetName;
            public string ScheduledForDay;
            public string Nexttransfer;
            public string Actualtransfer;
            public string Mailto;
            public string mailnoti;
        }
    }
}
