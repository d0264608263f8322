namespace IDUserControlLib.Views.Windows.NetworkPathBox
{
    /// <summary>
    /// Sign-in window for a network path that is not a mapped drive (e.g. \\server\share\folder).
    /// </summary>
    public class VerifyNetworkPathWindow : MapDriveAuthWindow
    {
        public VerifyNetworkPathWindow(bool mapDriveLetter, string networkPath)
            : base(string.Empty, networkPath, mapDriveLetter)
        {
        }
    }
}
