/*
 * Holds one parsed progress record. ProgressParser.GetAttributeDetailsFromXml creates an instance,
 * copies attribute values from a progress line into these fields and returns it to its caller.
 * Most string fields start as empty strings, so an attribute the parser does not find or does not
 * read stays empty rather than null.
 */
using System;

namespace BriveDor.ViewModels.Utility
{
    internal class AttributeDetails
    {
        internal String FileName = string.Empty;
        internal String BackupSetName = string.Empty;
        internal String FileSize = string.Empty;
        /// <summary>
        /// Raw byte count parsed from the totrfsize attribute. ProgressParser formats it into
        /// TotalFileSize and subtracts the raw cumsize bytes from it to get FileRemainingSize.
        /// </summary>
        internal long FileTotalTransferRate;
        internal String frestype = string.Empty;
        internal String fMod_Time = string.Empty;
        internal String FileVersion = string.Empty;
        internal String fRefId = string.Empty;
        internal String FileType = string.Empty;
        internal String FileCompletedSize = string.Empty;
        internal String TotalFileSize = string.Empty;
        internal String FileTransferRate = string.Empty;

        internal String FileTotalPercentage = string.Empty;
        internal String FileTotalElapse = string.Empty;
        internal String FileTotalLeft = string.Empty;
        internal String fBkupstart = string.Empty;
        internal String fDesc = string.Empty;
        internal String FileCount = string.Empty;
        internal String FileTotalQuota = string.Empty;
        internal String FileUsedQuota = string.Empty;
        internal String fQuatoError = string.Empty;
        internal String fUserName = string.Empty;
        internal String FileBackupType = string.Empty;
        internal long fTotalItems;
        internal String fBackUpsetName = string.Empty;
        internal long fSyncFilesCount;

        internal String FileRemainingSize = string.Empty;
        internal long fTotalFileCount;
        internal long FileBackedupFilesCount;
        internal long FileRemainingFilesCount;

        public string IsEntireMachineBackupIncremental = "";
        public string SourceDrive = string.Empty;
        public string DestinationDrive = string.Empty;

        /// <summary>
        /// Filled from the remainingfiles and completedfiles attributes as raw text, with no
        /// formatting.
        /// </summary>
        public string DiskImageRemFiles = "";
        public string DiskImageCompFiles = "";
        public bool IsIncrementalDiskImage;
    }
}
