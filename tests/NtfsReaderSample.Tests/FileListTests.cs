/*
 * Runs NtfsReaderSample.exe under mono as a separate process and checks the status files and
 * tab-separated records it writes. The constructor copies the built program into a private bin
 * folder, leaving out test and xunit assemblies, and writes IBLocalAppPath.txt there. It creates
 * db, g and log folders and a 16 MiB NTFS image holding docs\a.txt and b.txt. Run writes
 * globalpath.txt and starts the program with the database path, the g folder, the log folder and a
 * mode. Each test then reads the status file named for its mode and, where records are expected,
 * the database from the IDMetadata.dat zip archive or the loose copy in db.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DiscUtils;
using DiscUtils.Ntfs;
using Xunit;

namespace NtfsReaderSample.Tests
{
    public class FileListTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own program copy, image and
        /// data folders under a GUID-named root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ntfsreader-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin;
        private readonly string _image;

        public FileListTests()
        {
            // NtfsReaderSample runs from its own folder, as installed, with its data kept here
            _bin = Path.Combine(_root, "bin");
            Directory.CreateDirectory(_bin);
            // CodeBase is a file URI; LocalPath turns it into the folder the test assembly was
            // built into.
            var built = Path.GetDirectoryName(new Uri(typeof(FileListTests).Assembly.CodeBase).LocalPath);
            foreach (var file in Directory.GetFiles(built).Where(f => !Path.GetFileName(f).Contains("Tests") && !Path.GetFileName(f).StartsWith("xunit")))
            {
                File.Copy(file, Path.Combine(_bin, Path.GetFileName(file)));
            }

            // IBLocalAppPath.txt names <root>/data.
            File.WriteAllText(Path.Combine(_bin, "IBLocalAppPath.txt"), Path.Combine(_root, "data"));
            foreach (var folder in new[] { "db", "g", "log" })
            {
                Directory.CreateDirectory(Path.Combine(_root, folder));
            }

            // a small NTFS volume image holding two files
            _image = Path.Combine(_root, "volume.img");
            using (var stream = File.Create(_image))
            {
                // 16 × 1024 × 1024 bytes; the stream is sized first, and size / 512 gives the
                // 32768-sector count passed to Format.
                const long size = 16 * 1024 * 1024;
                stream.SetLength(size);
                using (var ntfs = NtfsFileSystem.Format(stream, "DATA", Geometry.FromCapacity(size), 0, size / 512))
                {
                    ntfs.CreateDirectory("docs");
                    using (var file = ntfs.OpenFile(@"docs\a.txt", FileMode.Create))
                    {
                        // a.txt gets the 5 bytes of "hello", which later shows as size 5 in the
                        // records; b.txt stays empty.
                        file.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
                    }

                    using (ntfs.OpenFile("b.txt", FileMode.Create))
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private void Run(string mode, string globalLine, string letter)
        {
            // globalpath.txt holds a single "<volume path>#<drive letter>" line.
            File.WriteAllText(Path.Combine(_root, "g", "globalpath.txt"), globalLine + "\n");
            // Each argument is quoted so paths containing spaces stay one argument; the log folder
            // is passed with a trailing separator.
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[]
            {
                Path.Combine(_bin, "NtfsReaderSample.exe"), Path.Combine(_root, "db", "IDMetadata_db.dat"),
                Path.Combine(_root, "g"), Path.Combine(_root, "log") + Path.DirectorySeparatorChar, mode
            }.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            // the program builds its paths with backslashes; the drive letter names the image here
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["BRIVEDOR_DRIVE_" + letter] = _image;
            // The status files are read only after the process has exited.
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        [Fact]
        public void UpdateWritesTheVolumeFileListIntoTheMetadataArchive()
        {
            var archive = Path.Combine(_root, "db", "IDMetadata.dat");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // An empty archive is saved first so UPDATE has an archive to write its entry
                // into.
                zip.Save(archive);
            }

            Run("UPDATE", _image + "#X", "X");

            Assert.Equal("SUCCESS", File.ReadAllText(Path.Combine(_root, "log", "ntfsReaderSync.txt")));
            using (var zip = Ionic.Zip.ZipFile.Read(archive))
            using (var reader = new StreamReader(zip["IDMetadata_db.dat_NTFS"].OpenReader()))
            {
                // Records are split on newline and then on tab: field 0 is D or F, field 1 is the
                // full path, and field 5 is the size ("5" for a.txt).
                var records = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToList();
                Assert.Contains(records, r => r[0] == "D" && r[1] == @"X:\docs");
                Assert.Contains(records, r => r[0] == "F" && r[1] == @"X:\docs\a.txt" && r[5] == "5");
                Assert.Contains(records, r => r[0] == "F" && r[1] == @"X:\b.txt");
            }
        }

        [Fact]
        public void UnknownVolumeIsReportedAsMissingBitmapData()
        {
            // The snapshot path in globalpath.txt does not exist, so Y has no bitmap data even
            // though its drive variable names the image.
            Run("PROCESSBITMAPERROR", Path.Combine(_root, "no-such-snapshot") + "#Y", "Y");

            var status = Path.Combine(_root, "log", "ntfsReaderProcessError.txt");
            Assert.Equal("FAILURE", File.ReadAllText(status));
            // The error text goes to a second file named after the status file plus "_error.txt".
            Assert.StartsWith("No bitmap data available for the drive:Y.", File.ReadAllText(status + "_error.txt"));
        }

        [Fact]
        public void UpdateAclWithoutTheDatabaseInTheArchiveReportsFailure()
        {
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // The archive holds only the _NTFS entry and no IDMetadata_db.dat, which UPDATEACL
                // needs.
                zip.AddEntry("IDMetadata_db.dat_NTFS", string.Empty);
                zip.Save(Path.Combine(_root, "db", "IDMetadata.dat"));
            }

            Run("UPDATEACL", _image + "#X", "X");

            Assert.Equal("FAILURE", File.ReadAllText(Path.Combine(_root, "log", "ntfsReaderSyncComplete.txt")));
        }

        [Theory]
        [InlineData("PROCESSBITMAPERROR", "ntfsReaderProcessError.txt", null, new string[0])]
        [InlineData("UPDATEACL", "ntfsReaderSyncComplete.txt", "IDMetadata_db.dat", new[] { @"X:\ D 1", @"X:\docs D 1", @"X:\docs\a.txt F 1 5", @"X:\gone.txt F 1 3" })]
        [InlineData("UPDATENTFS", "ntfsReaderSync.txt", "db/IDMetadata_db.dat", new[] { @"X:\docs\a.txt F 1 5", @"X:\gone.txt F 0 3" })]
        // the changed paths go into _NTFS as read from the live drive X:, which is not there on this machine
        [InlineData("UPDATEACLNTFS", "ntfsReaderSyncComplete.txt", "IDMetadata_db.dat_NTFS", new[] { @"X:\", @"X:\docs", @"X:\docs\a.txt" })]
        public void EachModeWritesItsFileListOrAclRecords(string mode, string statusFile, string database, string[] expected)
        {
            // the volume's snapshot as a folder (globalpath names it, the drive letter is the NTFS image),
            // the change journal's paths under <log>\X, and the databases in the archive and loose beside it
            var snapshot = Path.Combine(_root, "snap") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(snapshot, "docs"));
            File.WriteAllText(Path.Combine(snapshot, "docs", "a.txt"), "hello");
            Directory.CreateDirectory(Path.Combine(_root, "log", "X"));
            File.WriteAllText(Path.Combine(_root, "log", "X", "usn.txt"), "X:\\docs\nX:\\docs\\a.txt\n");
            var archive = Path.Combine(_root, "db", "IDMetadata.dat");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // Two seed records: gone.txt (field 4 = 1, size 3), which is not in the snapshot,
                // and docs\a.txt (field 4 = 0, size 5). After UPDATENTFS the expected values are
                // gone.txt with 0 and a.txt with 1.
                zip.AddEntry("IDMetadata_db.dat", "F\tX:\\gone.txt\tgone.txt\t1\t1\t3\t0\t\nF\tX:\\docs\\a.txt\ta.txt\t1\t0\t5\t0\t\n");
                zip.AddEntry("IDMetadata_db.dat_NTFS", string.Empty);
                zip.Save(archive);
                // ExtractAll also puts the databases loose in db, so db/IDMetadata_db.dat exists
                // for modes checked against the file on disk.
                zip.ExtractAll(Path.Combine(_root, "db"));
            }

            // PROCESSBITMAPERROR gets the image itself; every other mode gets the snapshot folder.
            Run(mode, (mode == "PROCESSBITMAPERROR" ? _image : snapshot) + "#X", "X");

            var status = Path.Combine(_root, "log", statusFile);
            Assert.Equal("SUCCESS", File.ReadAllText(status));
            Assert.False(File.Exists(status + "_error.txt"));
            // A null database means the mode is checked only through its status file.
            if (database == null)
            {
                return;
            }

            // db/<name> is the database the mode leaves on disk, <name> its entry in the archive
            string text;
            using (var zip = Ionic.Zip.ZipFile.Read(archive))
            using (var reader = database.StartsWith("db/") ? new StreamReader(Path.Combine(_root, database)) : new StreamReader(zip[database].OpenReader()))
            {
                text = reader.ReadToEnd();
            }

            var records = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToList();
            foreach (var record in expected.Select(e => e.Split(' ')))
            {
                // Each expected string is compared field by field against path, type, field 4 and
                // size, for only as many fields as it has. "X:\docs\a.txt F 1 5" needs r[1], r[0],
                // r[4] and r[5] to match, while "X:\" checks the path alone.
                Assert.Contains(records, r => new[] { r[1], r[0], r[4], r[5] }.Take(record.Length).SequenceEqual(record));
            }
        }
    }
}
