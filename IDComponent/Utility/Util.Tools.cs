using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IDComponent.Utility
{
    // Part for the tools area (NtfsReaderSample): the file system of a drive and the directory test with
    // the file reference number.
    public partial class Util
    {
        /// <summary>
        /// The file system name of a drive ("NTFS", "FAT32", ...). Drive letters exist on Windows only: elsewhere
        /// the environment variable BRIVEDOR_DRIVE_&lt;letter&gt; names the volume behind the letter, an image file
        /// (its boot sector tells NTFS) or a mounted folder.
        /// </summary>
        public string GetDriveFormat(string drive)
        {
            try
            {
                string letter = drive.Substring(0, 1).ToUpperInvariant();
                if (Path.DirectorySeparatorChar == '\\')
                {
                    return new DriveInfo(letter).DriveFormat;
                }

                string volume = Environment.GetEnvironmentVariable("BRIVEDOR_DRIVE_" + letter);
                if (string.IsNullOrEmpty(volume))
                {
                    return string.Empty;
                }

                if (Directory.Exists(volume))
                {
                    return new DriveInfo(volume).DriveFormat;
                }

                byte[] bootSector = new byte[512];
                using (FileStream stream = File.OpenRead(volume))
                {
                    stream.Read(bootSector, 0, bootSector.Length);
                }

                return Encoding.ASCII.GetString(bootSector, 3, 8).Trim();
            }
            catch (Exception ex)
            {
                Write_Trace("GetDriveFormat failed for " + drive + ": " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>True when the path is a directory; fileReference gets its NTFS file reference number (Windows).</summary>
        public bool IsDirectory(string path, bool longPath, out long fileReference)
        {
            fileReference = 0;
            string fullPath = longPath && Path.DirectorySeparatorChar == '\\' && !path.StartsWith(@"\\?\") ? @"\\?\" + path : path;
            bool isDirectory = Directory.Exists(fullPath);
            if (Path.DirectorySeparatorChar == '\\' && (isDirectory || File.Exists(fullPath)))
            {
                IntPtr handle = CreateFile(fullPath, 0, 7, IntPtr.Zero, 3, 0x02000000, IntPtr.Zero);
                if (handle != new IntPtr(-1))
                {
                    BY_HANDLE_FILE_INFORMATION info;
                    if (GetFileInformationByHandle(handle, out info))
                    {
                        fileReference = ((long)info.nFileIndexHigh << 32) | info.nFileIndexLow;
                    }

                    CloseHandle(handle);
                }
            }

            return isDirectory;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint dwVolumeSerialNumber;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint nNumberOfLinks;
            public uint nFileIndexHigh;
            public uint nFileIndexLow;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(string fileName, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFileInformationByHandle(IntPtr handle, out BY_HANDLE_FILE_INFORMATION info);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
