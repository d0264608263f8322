namespace IDComponent.BackupRestore
{
    /// <summary>
    /// Outcome of a backup-location (bucket) call to the web service. None, NONE and Success are
    /// the same value: callers test either name for success.
    /// </summary>
    public enum BucketCreationError
    {
        None = 0,
        NONE = 0,
        Success = 0,
        CreateBucketFailed,
        Duplicate,
        EncryptionVerificationFailed,
        IDPWDNotMatch,
        KeyVerificationFailed,
        PvtKeyVerificationFailed,
        NetworkFailure,
        OperationFailed,
        OperationTimeout
    }
}
