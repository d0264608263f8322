/*
 * Defines enumerations that name database tables, database channel kinds, operation match modes,
 * the source of a server-time update, and message channel types, each member pinned to an explicit
 * integer so the number behind a name stays fixed.
 */
namespace RemoteManagement.RemoteManageUtil
{
    public enum DBTableNames
    {
        /// <summary>
        /// all is zero, so an unassigned DBTableNames field or default(DBTableNames) reads as all.
        /// </summary>
        all = 0,
        userinformation = 1,
        backupset = 2,
        scheduler = 3,
        settings = 4,
        logs = 5,
        config = 6
    }

    public enum DBChannelType
    {
        read = 0,
        insert = 1,
        delete = 2,
        operation = 3
    }

    public enum UpdateServerTimeisCalledFrom
    {
        /// <summary>
        /// DBWebsock is zero and is therefore the default value of this enum.
        /// </summary>
        DBWebsock = 0,
        DBRestAPI = 1,
        Websock = 2
    }

    public enum DBOperationType
    {
        /// <summary>
        /// exact is zero, so it is the default value of this enum.
        /// </summary>
        exact = 0,
        pkey = 1,
        custom = 2
    }

    /// <summary>
    /// Values run without gaps from 0 to 57; a new channel should take the next free number so that
    /// existing names keep their integers.
    /// </summary>
    public enum ChannelType
    {
        all = 0,
        scheduler = 1,
        backupset = 2,
        settings = 3,
        treeview = 4,
        log = 5,
        backupstatus = 6,
        restore = 7,
        progress = 8,
        startstop = 9,
        bkpsetnames = 10,
        register = 11,
        archivecleanup = 12,
        adoption = 13,
        adopt = 14,
        defaultbackupset = 15,
        localbackupset = 16,
        accstatus = 17,
        backup = 18,
        list = 19,
        connected = 20,
        closed = 21,
        getdefaultbkpset = 22,
        getlocalbkpset = 23,
        getarchivecleanup = 24,
        getscheduler = 25,
        getsettings = 26,
        getlog = 27,
        info = 28,
        logdetail = 29,
        logdelete = 30,
        errorreport = 31,
        bkplocsize = 32,
        setdrive = 33,
        systime = 34,
        getpath = 35,
        setpath = 36,
        localrestore = 37,
        restorestop = 38,
        restoreset = 39,
        update_groups = 40,
        rename_group = 41,
        delete_group = 42,
        lockinfo = 43,
        heartbeat = 44,
        policy = 45,
        timeout = 46,
        read = 47,
        schedulerdelete = 48,
        deletecomputer = 49,
        get_backup_events = 50,
        getdrive = 51,
        // Restore requests as the service's restore handler names them; the channel's restore,
        // getpath, setpath, localrestore, restorestop and restoreset messages map onto them.
        Restore_Run = 52,
        Restore_SetDestination = 53,
        Restore_SetDestination_In = 54,
        LocalRestore = 55,
        Restore_StopRestore = 56,
        Restore_GetRestoreset = 57
    }
}
