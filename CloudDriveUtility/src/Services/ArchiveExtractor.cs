/*
 * Unpacks every entry of a zip archive under a destination folder and logs the extraction once all
 * entries are written. Entries with an empty Name are folder entries and only create a folder.
 * File entries get their parent folder created first and overwrite any file already there.
 */
using System.IO;
using System.IO.Compression;

namespace CloudDriveUtility.Services
{
    public class ArchiveExtractor
    {
        public void Extract(string archivePath, string destinationDirectory)
        {
            Directory.CreateDirectory(destinationDirectory);

            using (var archive = ZipFile.OpenRead(archivePath))
            {
                foreach (var entry in archive.Entries)
                {
                    var targetPath = Path.Combine(destinationDirectory, entry.FullName.Replace('\\', '/'));
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(targetPath);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    entry.ExtractToFile(targetPath, true);
                }
            }

            Log.WriteErrorLog("Extracted [" + archivePath + "] to [" + destinationDirectory + "]");
        }
    }
}
