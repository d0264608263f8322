// Stand-in for NtfsReader (System.IO.Filesystem.Ntfs, not served): reads the files of a volume and writes
// them into the system backup's file-list database. The volume is an NTFS image file, read through
// LTRData.DiscUtils.Ntfs, or a mounted folder, walked through System.IO.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DiscUtils.Core.WindowsSecurity.AccessControl;
using DiscUtils.Ntfs;
using IDComponent.BackupRestore;

namespace System.IO.Filesystem.Ntfs
{
    public enum RetrieveMode
    {
        Minimal,
        StandardInformations,
        All
    }

    public class NtfsReader
    {
        private readonly string driveLetter;
        private readonly string volumePath;
        private readonly RetrieveMode retrieveMode;

        /// <summary>Opens the volume behind the drive letter; readBitmap also reads the volume bitmap.</summary>
        public NtfsReader(string driveLetter, string volumePath, RetrieveMode retrieveMode, bool readBitmap)
        {
            this.driveLetter = driveLetter;
            this.volumePath = volumePath;
            this.retrieveMode = retrieveMode;

            // A mounted folder is only checked by listing its first entry, and readBitmap is
            // ignored for it; the real reader reads the NTFS structures of the volume itself.
            if (Directory.Exists(volumePath))
            {
                Directory.EnumerateFileSystemEntries(volumePath).FirstOrDefault();
                return;
            }

            if (!File.Exists(volumePath))
            {
                throw new IOException("Unable to open the volume " + driveLetter + ": [" + volumePath + "]");
            }

            using (Stream stream = File.OpenRead(volumePath))
            {
                if (!NtfsFileSystem.Detect(stream))
                {
                    throw new InvalidDataException("The volume " + driveLetter + ": is not an NTFS volume [" + volumePath + "]");
                }

                if (readBitmap)
                {
                    using (NtfsFileSystem ntfs = new NtfsFileSystem(stream))
                    using (Stream bitmap = ntfs.OpenFile("$Bitmap", FileMode.Open, FileAccess.Read))
                    {
                        // The bitmap only has to yield data in its first 4096 bytes, and it is
                        // then dropped, so nothing of it is kept for later use.
                        if (bitmap.Length == 0 || bitmap.Read(new byte[Math.Min(bitmap.Length, 4096)], 0, (int)Math.Min(bitmap.Length, 4096)) <= 0)
                        {
                            throw new InvalidDataException("No bitmap data on the volume " + driveLetter + ":");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the volume's files and folders into the database at dbPath as drive-letter paths. A full
        /// insert writes every node; otherwise only the nodes whose size or time changed, and the nodes gone
        /// from the volume are marked as missing.
        /// </summary>
        public void GetNodes(string rootPath, string dbPath, bool fullInsert)
        {
            SystemBackupACL database = SystemBackupACL.GetInstance(dbPath, string.Empty);
            string drivePrefix = driveLetter + @":\";
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int written = 0;

            database.BeginTransaction();
            foreach (Node node in ReadNodes(rootPath))
            {
                string originalPath = drivePrefix + node.RelativePath;
                seen.Add(originalPath);
                if (fullInsert || !database.IsUnchanged(originalPath, node.Size, node.LastWriteUtc))
                {
                    database.AddRecord(node.IsDirectory ? "D" : "F", originalPath, rootPath.TrimEnd('\\', '/') + @"\" + node.RelativePath,
                        1, true, node.Size, node.LastWriteUtc, node.Sddl);
                    written++;
                }
            }

            if (!fullInsert)
            {
                database.MarkMissing(drivePrefix, seen);
            }

            database.CommitAll();
            Trace.WriteLine("NtfsReader: " + seen.Count + " nodes read from " + driveLetter + ":, " + written + " written to " + dbPath);
        }

        private sealed class Node
        {
            public string RelativePath;
            public bool IsDirectory;
            public long Size;
            public DateTime LastWriteUtc;
            public string Sddl;
        }

        private IEnumerable<Node> ReadNodes(string rootPath)
        {
            string root = Directory.Exists(rootPath) || File.Exists(rootPath) ? rootPath : volumePath;
            if (Directory.Exists(root))
            {
                return ReadFolder(root, root);
            }

            List<Node> nodes = new List<Node>();
            using (Stream stream = File.OpenRead(root))
            using (NtfsFileSystem ntfs = new NtfsFileSystem(stream))
            {
                ReadImage(ntfs, string.Empty, nodes);
            }

            return nodes;
        }

        private IEnumerable<Node> ReadFolder(string root, string folder)
        {
            foreach (string entry in Directory.EnumerateFileSystemEntries(folder))
            {
                FileInfo info = new FileInfo(entry);
                bool isDirectory = (info.Attributes & FileAttributes.Directory) != 0;
                yield return new Node
                {
                    RelativePath = entry.Substring(root.TrimEnd('/', '\\').Length + 1).Replace('/', '\\'),
                    IsDirectory = isDirectory,
                    Size = isDirectory ? 0 : info.Length,
                    LastWriteUtc = info.LastWriteTimeUtc,
                    Sddl = string.Empty
                };

                if (isDirectory && (info.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    foreach (Node child in ReadFolder(root, entry))
                    {
                        yield return child;
                    }
                }
            }
        }

        private void ReadImage(NtfsFileSystem ntfs, string folder, List<Node> nodes)
        {
            foreach (string entry in ntfs.GetFileSystemEntries(folder))
            {
                string path = entry.Replace('/', '\\').TrimStart('\\');
                bool isDirectory = ntfs.DirectoryExists(path);
                nodes.Add(new Node
                {
                    RelativePath = path,
                    IsDirectory = isDirectory,
                    Size = isDirectory ? 0 : ntfs.GetFileLength(path),
                    LastWriteUtc = ntfs.GetLastWriteTimeUtc(path),
                    Sddl = retrieveMode == RetrieveMode.Minimal ? string.Empty : ntfs.GetSecurity(path)?.GetSddlForm(AccessControlSections.All)
                });

                if (isDirectory)
                {
                    ReadImage(ntfs, path, nodes);
                }
            }
        }
    }
}
