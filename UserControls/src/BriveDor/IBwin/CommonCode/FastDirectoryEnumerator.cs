/*
 * Lists the folders and files directly inside one folder, producing one FileData per entry.
 */
using System.Collections.Generic;
using System.IO;
using IDComponent.Utility;

namespace BriveDor.IBwin.CommonCode
{
    /// <summary>
    /// One entry of a folder listing.
    /// </summary>
    public class FileData
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public FileAttributes Attributes { get; set; }
        public long Size { get; set; }
    }

    /// <summary>
    /// Lists the entries (folders and files) directly inside a folder.
    /// </summary>
    public static class FastDirectoryEnumerator
    {
        public static IEnumerable<FileData> EnumerateFiles(string path)
        {
            // The path goes through Util.FixPath before it is opened; entries are read only as the
            // caller iterates, so a missing folder fails then, not at the call.
            var folder = new DirectoryInfo(Util.FixPath(path));
            foreach (FileSystemInfo entry in folder.EnumerateFileSystemInfos())
            {
                // Only files report a Length; folders get Size 0.
                yield return new FileData
                {
                    Name = entry.Name,
                    Path = entry.FullName,
                    Attributes = entry.Attributes,
                    Size = entry is FileInfo file ? file.Length : 0
                };
            }
        }
    }
}
