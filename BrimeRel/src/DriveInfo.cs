using System.IO;
using System.Linq;
using BriveDor.DiskImageBackup;

namespace BrimeRel
{
    /// <summary>
    /// The service's volumes by drive letter, for the disk image code (the members it calls of
    /// System.IO.DriveInfo, whose name this type takes within the service). On Windows it is
    /// System.IO.DriveInfo. Drive letters exist on Windows only: elsewhere a letter that
    /// BRIVEDOR_DRIVE_&lt;letter&gt; maps to a folder is that folder standing for the volume
    /// (DiskBackup.GetVolumeInfo), and the volume list holds these letters too.
    /// </summary>
    internal class DriveInfo
    {
        private readonly System.IO.DriveInfo drive;
        private readonly DiskBackup.VolumeInfo folder;

        public DriveInfo(string driveName)
        {
            if (DiskBackup.MappedFolder(driveName) != null)
                folder = new DiskBackup().GetVolumeInfo(driveName);
            else
                drive = new System.IO.DriveInfo(driveName);
        }

        public static DriveInfo[] GetDrives()
        {
            return System.IO.DriveInfo.GetDrives().Select(d => d.Name).Concat(DiskBackup.MappedVolumes()).Select(n => new DriveInfo(n)).ToArray();
        }

        public string Name { get { return folder != null ? folder.Name : drive.Name; } }
        public bool IsReady { get { return folder != null || drive.IsReady; } }
        public DriveType DriveType { get { return folder != null ? DriveType.Fixed : drive.DriveType; } }
        public string DriveFormat { get { return folder != null ? folder.FileSystem : drive.DriveFormat; } }
        public long TotalSize { get { return folder != null ? (long)folder.Capacity : drive.TotalSize; } }
        public long TotalFreeSpace { get { return folder != null ? (long)folder.FreeSpace : drive.TotalFreeSpace; } }
        public long AvailableFreeSpace { get { return folder != null ? (long)folder.FreeSpace : drive.AvailableFreeSpace; } }
    }
}
