namespace VmwareBackup
{
    /// <summary>What a restore to an existing VM may do to it.</summary>
    public class StreamingRestoreSettings
    {
        public bool overWriteExistingVM { get; set; }
        public bool powerOffAndContinue { get; set; }
        public bool powerOnAfterRestore { get; set; }
    }
}
