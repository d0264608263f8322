namespace IDComponent.AdvanceBackup.DiskImage
{
    /// <summary>
    /// A drive of the service's drive list for disk-image backups (the GET_DRIVE_LIST answer): name, sizes
    /// as shown, volume id, drive type, file system and BitLocker state.
    /// </summary>
    public partial class DriveInfoDetails
    {
        public string DriveName { get; set; }
        public string FreeSpace { get; set; }
        public string TotalSpace { get; set; }
        public string DriveID { get; set; }
        public string DriveType { get; set; }
        public string FileSystem { get; set; }
        public bool Bitlocked { get; set; }
        public long BitlockedSize { get; set; }
    }
}
