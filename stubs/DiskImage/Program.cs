// Stand-in for the disk image program "id_diskimage.exe" (resource IBID_DISKIMAGEEXE), a separate
// program outside this product that the service runs for a disk image backup (AdvMonitor.DoDiskImageBackup
// through ServerOperationsManager.StartDiskImageBackup) and restore (AdvMonitor.DoDiskImageRestore).
// Arguments, as DiskBackup.PrepareDriveBackupCommand / PrepareDriveRestoreCommand build them:
//   backup src="<volume>" dest="<image file>" type=full|incremental size=<bytes in use> srcdrive=<volume>
//   restore src="<image file>" dest="<volume>"
// A volume is a drive letter ("D:" or "D:\"), or a folder. Where there are no drive letters the
// environment variable BRIVEDOR_DRIVE_<letter> names the folder that stands for the volume.
// The image is a zip archive of the volume's files; an incremental backup updates the changed and
// new files in it and drops the deleted ones. After a backup the image's folder holds Backup.ini,
// section [DiskBackup]: BackupStatus (Success / Failure) and DiskSize (the volume's size), which the
// service reads. Exit code 0 on success, 1 on failure with the reason on standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace DiskImageStub
{
    internal static class Program
    {
        private static int Main(string[] argv)
        {
            Dictionary<string, string> opts = argv.Skip(1).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].ToLowerInvariant(), p => p.Length > 1 ? p[1].Trim('"') : string.Empty);
            string sOp = argv.Length > 0 ? argv[0].ToLowerInvariant() : string.Empty;
            string sSrc, sDest;
            if ((sOp != "backup" && sOp != "restore") || !opts.TryGetValue("src", out sSrc) || !opts.TryGetValue("dest", out sDest))
            {
                Console.Error.WriteLine("id_diskimage: usage: backup src=<volume> dest=<image> [type=full|incremental] | restore src=<image> dest=<volume>");
                return 1;
            }
            try
            {
                if (sOp == "backup")
                    return Backup(sSrc, sDest, opts.ContainsKey("type") && opts["type"] == "incremental");
                return Restore(sSrc, sDest);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("id_diskimage: " + ex.Message);
                return 1;
            }
        }

        /// <summary>The folder of a volume: "D:" is the drive root on Windows, elsewhere the folder BRIVEDOR_DRIVE_D names.</summary>
        private static string VolumeFolder(string sVolume)
        {
            string v = sVolume.TrimEnd('\\', '/');
            if (v.Length == 2 && v[1] == ':')
                return Path.DirectorySeparatorChar == '\\' ? v + "\\" : Environment.GetEnvironmentVariable("BRIVEDOR_DRIVE_" + char.ToUpperInvariant(v[0]));
            return sVolume.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string Local(string sPath)
        {
            return Path.DirectorySeparatorChar == '\\' ? sPath : sPath.Replace('\\', '/');
        }

        private static int Backup(string sVolume, string sImage, bool bIncremental)
        {
            string sRoot = VolumeFolder(sVolume);
            sImage = Local(sImage);
            string sIni = Path.Combine(Path.GetDirectoryName(sImage), "Backup.ini");
            if (string.IsNullOrEmpty(sRoot) || !Directory.Exists(sRoot))
            {
                WriteIni(sIni, "BackupStatus", "Failure");
                Console.Error.WriteLine("id_diskimage: Invalid argument reading " + sVolume);
                return 1;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(sImage));
            if (!bIncremental && File.Exists(sImage))
                File.Delete(sImage);
            long nSize = 0;
            int nDone = 0;
            using (ZipArchive zip = ZipFile.Open(sImage, bIncremental && File.Exists(sImage) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                HashSet<string> kept = new HashSet<string>();
                foreach (string sFile in Directory.GetFiles(sRoot, "*", SearchOption.AllDirectories))
                {
                    FileInfo fi = new FileInfo(sFile);
                    nSize += fi.Length;
                    string sName = sFile.Substring(sRoot.TrimEnd('\\', '/').Length + 1).Replace('\\', '/');
                    kept.Add(sName);
                    ZipArchiveEntry old = zip.Mode == ZipArchiveMode.Update ? zip.GetEntry(sName) : null;
                    // Zip keeps times to two seconds: same length and time means unchanged.
                    if (old != null && old.Length == fi.Length && Math.Abs((old.LastWriteTime.DateTime - fi.LastWriteTime).TotalSeconds) < 2)
                        continue;
                    old?.Delete();
                    zip.CreateEntryFromFile(sFile, sName);
                    nDone++;
                }
                if (zip.Mode == ZipArchiveMode.Update)
                    foreach (ZipArchiveEntry gone in zip.Entries.Where(e => !kept.Contains(e.FullName)).ToList())
                        gone.Delete();
            }
            WriteIni(sIni, "DiskSize", nSize.ToString());
            WriteIni(sIni, "BackupStatus", "Success");
            Console.WriteLine("Imaged " + sVolume + " to " + sImage + ": " + nDone + " files written, " + nSize + " bytes");
            return 0;
        }

        private static int Restore(string sImage, string sVolume)
        {
            string sRoot = VolumeFolder(sVolume);
            sImage = Local(sImage);
            if (string.IsNullOrEmpty(sRoot) || !File.Exists(sImage))
            {
                Console.Error.WriteLine("id_diskimage: Invalid argument " + (File.Exists(sImage) ? "writing " + sVolume : "reading " + sImage));
                return 1;
            }
            Directory.CreateDirectory(sRoot);
            int n = 0;
            using (ZipArchive zip = ZipFile.OpenRead(sImage))
            {
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    string sTarget = Path.Combine(sRoot, e.FullName.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                    e.ExtractToFile(sTarget, true);
                    n++;
                }
            }
            Console.WriteLine("Restored " + n + " files of " + sImage + " to " + sVolume);
            return 0;
        }

        /// <summary>Sets a key of the [DiskBackup] section, keeping the rest of the file.</summary>
        private static void WriteIni(string sIni, string sKey, string sValue)
        {
            List<string> lines = File.Exists(sIni) ? File.ReadAllLines(sIni).ToList() : new List<string>();
            int nSection = lines.FindIndex(l => l.Trim().Equals("[DiskBackup]", StringComparison.OrdinalIgnoreCase));
            if (nSection < 0)
            {
                lines.Add("[DiskBackup]");
                nSection = lines.Count - 1;
            }
            int nEnd = lines.FindIndex(nSection + 1, l => l.Trim().StartsWith("["));
            if (nEnd < 0)
                nEnd = lines.Count;
            int nKey = lines.FindIndex(nSection + 1, nEnd - nSection - 1, l => l.Split('=')[0].Trim().Equals(sKey, StringComparison.OrdinalIgnoreCase));
            if (nKey >= 0)
                lines[nKey] = sKey + "=" + sValue;
            else
                lines.Insert(nEnd, sKey + "=" + sValue);
            Directory.CreateDirectory(Path.GetDirectoryName(sIni));
            File.WriteAllLines(sIni, lines, new UTF8Encoding(false));
        }
    }
}
