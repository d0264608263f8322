using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriveDor.DiskImageBackup
{
    /// <summary>
    /// Volume and partition facts for disk image backups, and the command lines for the image
    /// program. The operating system volume is taken from SystemDrive or the system directory;
    /// volumes are read through DriveInfo. Drive letters exist on Windows only: elsewhere a letter
    /// whose BRIVEDOR_DRIVE_&lt;letter&gt; names a folder is that folder standing for the volume
    /// (its files fill it: size = their bytes, nothing free).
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

        /// <summary>The folder that stands for a drive letter where there are no drive letters; null on Windows or when none is named.</summary>
        public static string MappedFolder(string sDrive)
        {
            string v = (sDrive ?? string.Empty).TrimEnd('\\', '/');
            if (Path.DirectorySeparatorChar == '\\' || v.Length != 2 || v[1] != ':')
                return null;
            string sFolder = Environment.GetEnvironmentVariable("BRIVEDOR_DRIVE_" + char.ToUpperInvariant(v[0]));
            return !string.IsNullOrEmpty(sFolder) && Directory.Exists(sFolder) ? sFolder : null;
        }

        /// <summary>The letters that stand for folders (see MappedFolder), as roots: "V:\".</summary>
        public static List<string> MappedVolumes()
        {
            return Environment.GetEnvironmentVariables().Keys.Cast<string>().Where(k => k.StartsWith("BRIVEDOR_DRIVE_") && k.Length == 16)
                .Select(k => k.Substring(15) + ":\\").Where(v => MappedFolder(v) != null).OrderBy(v => v).ToList();
        }

        public VolumeInfo GetVolumeInfo(string sDriveLetter)
        {
            string sFolder = MappedFolder(sDriveLetter);
            if (sFolder != null)
            {
                ulong nUsed = (ulong)Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                return new VolumeInfo { Name = VolumeRoot(sDriveLetter.TrimEnd('\\')), FileSystem = new DriveInfo(sFolder).DriveFormat, Capacity = nUsed, FreeSpace = 0 };
            }
            DriveInfo di = new DriveInfo(VolumeRoot(sDriveLetter));
            return new VolumeInfo
            {
                Name = di.Name,
                FileSystem = di.IsReady ? di.DriveFormat : string.Empty,
                Capacity = di.IsReady ? (ulong)di.TotalSize : 0,
                FreeSpace = di.IsReady ? (ulong)di.AvailableFreeSpace : 0
            };
        }

        /// <summary>The volume that holds the operating system, e.g. "C:": SystemDrive, else the system directory's root (the root "/" where there are no drive letters).</summary>
        public string GetOSDrive()
        {
            string sSystemDrive = Environment.GetEnvironmentVariable("SystemDrive");
            if (!string.IsNullOrEmpty(sSystemDrive))
                return sSystemDrive.TrimEnd('\\');
            string sSystem = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string sRoot = Path.GetPathRoot(string.IsNullOrEmpty(sSystem) ? Environment.CurrentDirectory : sSystem);
            return sRoot.Length >= 2 && sRoot[1] == ':' ? sRoot.Substring(0, 2) : sRoot;
        }

        /// <summary>Index of the disk that holds the volume: its position among the fixed volumes (then the mapped ones).</summary>
        public string GetDiskIndex(string sDrivePath)
        {
            string sRoot = VolumeRoot(sDrivePath);
            List<string> lstFixed = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).Select(d => d.Name).Concat(MappedVolumes()).ToList();
            int nIndex = lstFixed.FindIndex(d => string.Equals(d, sRoot, StringComparison.OrdinalIgnoreCase));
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
        /// Command line for the image program: source volume, image file and the kind of backup.
        /// ulBackupVal gets the number of bytes to copy (the used space of the volume). The volume
        /// goes without its closing backslash, which would escape the closing quote.
        /// </summary>
        public string PrepareDriveBackupCommand(string sSourceDrive, string sImageFile, out ulong ulBackupVal, bool bIncremental)
        {
            VolumeInfo vi = GetVolumeInfo(sSourceDrive);
            ulBackupVal = vi.Capacity - vi.FreeSpace;
            return string.Format("backup src=\"{0}\" dest=\"{1}\" type={2} size={3}", QuotedPath(VolumeRoot(sSourceDrive)), sImageFile, bIncremental ? "incremental" : "full", ulBackupVal);
        }

        /// <summary>Command line for the image program that writes an image back onto a volume.</summary>
        public string PrepareDriveRestoreCommand(string sImageFile, string sTargetDrive)
        {
            return string.Format("restore src=\"{0}\" dest=\"{1}\"", sImageFile, QuotedPath(VolumeRoot(sTargetDrive)));
        }

        /// <summary>A path to put between quotes: "C:\" becomes "C:" (a root "/" stays).</summary>
        private static string QuotedPath(string sPath)
        {
            return sPath.Length > 1 ? sPath.TrimEnd('\\') : sPath;
        }
    }
}
