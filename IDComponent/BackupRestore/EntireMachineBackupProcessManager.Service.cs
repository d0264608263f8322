using System.IO;
using Ionic.Zip;

namespace IDComponent.BackupRestore
{
    /// <summary>Service part: packs a folder (the ACL upload folder of a system backup) into folder.zip beside it.</summary>
    public partial class EntireMachineBackupProcessManager
    {
        public void Compress_Directory(string folder)
        {
            string sZip = folder.TrimEnd('\\', '/') + ".zip";
            if (File.Exists(sZip))
                File.Delete(sZip);
            using (ZipFile zip = new ZipFile(sZip))
            {
                zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                zip.AddDirectory(folder, string.Empty);
                zip.Save();
            }
        }
    }
}
