namespace IDComponent.Utility
{
    /// <summary>A mapped drive letter, its UNC path and the credentials saved for it.</summary>
    public class MapDriveUNCInfo
    {
        public string DriveLetter { get; set; } = string.Empty;
        public string UNCPath { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        /// <summary>The share opens without credentials (saved with Autenticate 0).</summary>
        public bool IsOpen { get; set; }
    }
}
