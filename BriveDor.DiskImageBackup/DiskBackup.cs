using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriveDor.DiskImageBackup
{
    /// <summary>
    /// Volume and partition facts for disk image backups, and the command line for the image
    /// writer. The operating system volume is taken from the system directory; volumes are read
    /// through DriveInfo.
    /// </summary>
    public class DiskBackup
    {
        /// <summary>Destination folder of the image being written; set before the partition queries.</summary>
        public static string DiskImageDestinationPath = string.Empty;

        public class VolumeInfo
        {
            public string Name { get; set; }
            public string FileSystem { get; set; }
            public ulong Capacity { get; set; }
            public ulong FreeSpace { get; set; }
        }

        public class PartitionInfo
        {
            public string Name { get; set; }
            public ulong StartingBlock { get; set; }
            public ulong NumberOfBlocks { get; set; }
            public ulong BlockSize { get; set; }
        }

        /// <summary>Block size used to express partition sizes.</summary>
        private const ulong BLOCK_SIZE = 512;

        /// <summary>The volume root, "C:" becomes "C:\"; a path without a drive letter is kept as it is.</summary>
        private static string VolumeRoot(string sDrive)
        {
            if (string.IsNullOrEmpty(sDrive))
                return sDrive;
            if (sDrive.Length == 2 && sDrive[1] == ':')
                return sDrive + "\\";
            return sDrive;
        }

        public VolumeInfo GetVolumeInfo(string sDriveLetter)
        {
            DriveInfo di = new DriveInfo(VolumeRoot(sDriveLetter));
            return new VolumeInfo
            {
                Name = di.Name,
                FileSystem = di.IsReady ? di.DriveFormat : string.Empty,
                Capacity = di.IsReady ? (ulong)di.TotalSize : 0,
                FreeSpace = di.IsReady ? (ulong)di.AvailableFreeSpace : 0
            };
        }

        /// <summary>The volume that holds the operating system, e.g. "C:" (the root "/" where there are no drive letters).</summary>
        public string GetOSDrive()
        {
            string sRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            if (string.IsNullOrEmpty(sRoot))
                sRoot = Path.GetPathRoot(Environment.CurrentDirectory);
            return sRoot.Length >= 2 && sRoot[1] == ':' ? sRoot.Substring(0, 2) : sRoot;
        }

        /// <summary>Index of the disk that holds the volume: its position among the fixed volumes.</summary>
        public string GetDiskIndex(string sDrivePath)
        {
            string sRoot = VolumeRoot(sDrivePath);
            List<DriveInfo> lstFixed = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).ToList();
            int nIndex = lstFixed.FindIndex(d => string.Equals(d.Name, sRoot, StringComparison.OrdinalIgnoreCase));
            return nIndex < 0 ? string.Empty : nIndex.ToString();
        }

        /// <summary>
        /// True when the operating system and its boot files share one volume, so no separate
        /// system partition has to be backed up with it.
        /// </summary>
        public bool IsSingleSystemOSPartition()
        {
            return GetBootablePartitionInfo(GetDiskIndex(GetOSDrive())).Count == 0;
        }

        /// <summary>
        /// The boot partitions on the disk other than the OS volume: fixed volumes of that disk
        /// whose file system is FAT (EFI system partition) or that are not ready (hidden).
        /// </summary>
        public List<PartitionInfo> GetBootablePartitionInfo(string sDiskIndex)
        {
            List<PartitionInfo> lstParts = new List<PartitionInfo>();
            string sOSRoot = VolumeRoot(GetOSDrive());
            foreach (DriveInfo d in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed))
            {
                if (string.Equals(d.Name, sOSRoot, StringComparison.OrdinalIgnoreCase) || GetDiskIndex(d.Name) != sDiskIndex)
                    continue;
                if (d.IsReady && d.DriveFormat.StartsWith("FAT", StringComparison.OrdinalIgnoreCase))
                    lstParts.Add(new PartitionInfo { Name = d.Name, NumberOfBlocks = (ulong)d.TotalSize / BLOCK_SIZE, BlockSize = BLOCK_SIZE });
            }
            return lstParts;
        }

        /// <summary>
        /// Command line for the image writer: source volume, image file and the kind of backup.
        /// ulBackupVal gets the number of bytes to copy (the used space of the volume).
        /// </summary>
        public string PrepareDriveBackupCommand(string sSourceDrive, string sImageFile, out ulong ulBackupVal, bool bIncremental)
        {
            VolumeInfo vi = GetVolumeInfo(sSourceDrive);
            ulBackupVal = vi.Capacity - vi.FreeSpace;
            return string.Format("backup src=\"{0}\" dest=\"{1}\" type={2} size={3}", VolumeRoot(sSourceDrive), sImageFile, bIncremental ? "incremental" : "full", ulBackupVal);
        }
    }
}
