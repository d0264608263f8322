using System;

namespace IDComponent.Utility
{
    /// <summary>A backup destination drive: its display name, path and how it is attached.</summary>
    public class DriveDetails
    {
        public string DisplayName { get; set; }
        public string Path { get; set; }
        public DriveConnectionType DriveConnectionType { get; set; }

        public DriveDetails(string displayName, string path, DriveConnectionType connectionType)
        {
            DisplayName = displayName;
            Path = path;
            DriveConnectionType = connectionType;
        }

        /// <summary>
        /// Builds the drive from the profile INI values: the path, and "name U+0008 type" as written when
        /// the location was picked. A missing or unknown type counts as a local drive.
        /// </summary>
        public static DriveDetails ParseDriveString(string path, string nameAndType)
        {
            string[] parts = (nameAndType ?? string.Empty).Split(new[] { '\u0008' }, StringSplitOptions.RemoveEmptyEntries);
            string name = parts.Length > 0 ? parts[0] : path;
            DriveConnectionType type = DriveConnectionType.Local;
            if (parts.Length > 1)
                Enum.TryParse(parts[1].Trim(), true, out type);
            return new DriveDetails(name, path, type);
        }
    }
}
