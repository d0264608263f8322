/*
 * Tests SQLDetails' zip helpers. zipfile packs the dump into master.zip and removes the source
 * file. unzipfile extracts into a folder and writes the extracted name into list, here
 * "#master.bak", a single name preceded by '#'. The restored file keeps its original content.
 */
using System.IO;
using SQLWrapperdll;
using Xunit;

namespace SQLWrapperdll.Tests
{
    public class ZipTests
    {
        [Fact]
        public void BackupFileZipsAndUnzipsWithItsContent()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string dump = Path.Combine(dir, "master.bak");
            File.WriteAllText(dump, "dump content");
            var sql = new SQLDetails();

            Assert.True(sql.zipfile(Path.Combine(dir, "master.zip"), dump));
            // The source dump no longer exists after a successful zip.
            Assert.False(File.Exists(dump));

            string restore = Path.Combine(dir, "restore");
            Directory.CreateDirectory(restore);
            // list starts empty and is passed by reference, so unzipfile's text replaces or
            // extends it.
            string list = "";
            sql.unzipfile(Path.Combine(dir, "master.zip"), restore, ref list);
            Assert.Equal("#master.bak", list);
            Assert.Equal("dump content", File.ReadAllText(Path.Combine(restore, "master.bak")));
        }
    }
}
