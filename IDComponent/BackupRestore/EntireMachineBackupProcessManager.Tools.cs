using System.IO;
using Ionic.Zip;

namespace IDComponent.BackupRestore
{
    // Part for the tools area (NtfsReaderSample): the metadata archive (IDMetadata.dat) that holds the
    // file-list databases, one entry each, named by the database's file name.
    public partial class EntireMachineBackupProcessManager
    {
        /// <summary>Adds the file to the archive (creating it), replacing an entry of the same name.</summary>
        public void DotNetZipFile(string zipFilePath, string filePath)
        {
            using (ZipFile zip = File.Exists(zipFilePath) ? ZipFile.Read(zipFilePath) : new ZipFile(zipFilePath))
            {
                zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                zip.UpdateFile(filePath, string.Empty);
                zip.Save();
            }
        }

        /// <summary>Extracts every entry into the folder; deleteZip removes the archive afterwards.</summary>
        public void DotNetUnZipFile(string zipFilePath, string destinationFolder, bool deleteZip)
        {
            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                zip.ExtractAll(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
            }

            if (deleteZip)
            {
                File.Delete(zipFilePath);
            }
        }

        /// <summary>Extracts one database entry into the folder; false when the archive or the entry is missing.</summary>
        public bool UnzipMainDB(string entryName, string zipFilePath, string destinationFolder)
        {
            if (!File.Exists(zipFilePath))
            {
                return false;
            }

            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                ZipEntry entry = zip[entryName];
                if (entry == null)
                {
                    return false;
                }

                entry.Extract(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
                return true;
            }
        }
    }
}
