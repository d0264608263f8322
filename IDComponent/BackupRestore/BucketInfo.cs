namespace IDComponent.BackupRestore
{
    /// <summary>A backup location (bucket) of the account, as the web service describes it.</summary>
    public class BucketInfo
    {
        public string NickName { get; set; }

        public string DeviceId { get; set; }

        public string ServerRoot { get; set; }

        public string OS { get; set; }

        public string CreationTime { get; set; }

        public string IPAddress { get; set; }

        public string Location { get; set; }

        public string UID { get; set; }
    }
}
