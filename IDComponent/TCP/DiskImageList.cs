namespace IDComponent.TCP
{
    /// <summary>Asks the service for the drive list of a disk-image backup (answered by GET_DRIVE_LIST).</summary>
    public class DiskImageList : TCPMessage
    {
    }
}
