namespace IxteZo.DiskImage
{
    /// <summary>A physical disk as the disk list reports it (Win32_DiskDrive's Index, DeviceID, Size in bytes, MediaType).</summary>
    public class DiskData
    {
        public string Index { get; set; }
        public string DeviceID { get; set; }
        public string Size { get; set; }
        public string MediaType { get; set; }
    }
}
