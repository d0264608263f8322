/*
 * Names the operation that a progress message or a result belongs to; no member has an explicit
 * number, so each value is its position, starting with Backup at zero.
 */
namespace IDComponent.TCP
{
    /// <summary>Operation that a <see cref="ProgressResponse"/> or a result belongs to.</summary>
    public enum OpType
    {
        /// <summary>
        /// Inserting or reordering members shifts the number of every member after it.
        /// </summary>
        Backup,
        ArchiveBackup,
        BkpBriveDor,
        BkpScheduled,
        RestoreBrivedor,
        BackupStatus,
        OPBKP,
        OPVMW,
        OPHYPERV,
        NEWPROGRESSMSG,
        BKPPROGRESS,
        CALC_PROGRESS,
        ExchBrickLevelBkpProgress,
        ImageBackup,
        CopyMethodBackUp,
        DiskBackup,
        DiskBackup_VOLUME,
        Request,
        Response,
        Main,
        Folder,
        File,
        Exit
    }
}
