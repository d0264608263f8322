namespace IDComponent.Utility
{
    /// <summary>
    /// One device (backup location) of the account as the device list reports it: the engine's
    /// getdevicelist lines or the bucket calls of the web service.
    /// </summary>
    public partial class ComboBoxItemDeviceID
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string DeviceID { get; set; }
        public string ServerRoot { get; set; }
        public string NickName { get; set; }
        public string OrigName { get; set; }
        public string OperatingSystem { get; set; }
        public string BucketCreationTime { get; set; }
        public string IpAddress { get; set; }
        public string Location { get; set; }
        public string UID { get; set; }
        public bool IsDesktopBucket { get; set; }
    }
}
