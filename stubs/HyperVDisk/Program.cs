// Stand-in for the Hyper-V disk tool hypervdisk.exe (it reads virtual disks and their resilient
// change tracking through the Windows virtual disk API). Here a disk file is read as raw bytes
// and change tracking is a list of 64 KiB block hashes kept beside the tool under an id:
//   GetVirtualDiskInformation "disk" "" "" ""               records the disk's blocks under a new
//                                                          id, written to hyperguid.txt
//   GetVirtualDiskInformation "disk" id capacity "file"    writes the byte ranges changed since
//                                                          id to file, one "start length" a line
//   RawIO "source" "target" blocksize "changefile"         copies the disk, or with a change file
//                                                          only its ranges, into target
// Each run writes "success" or "failure" to hyperop.txt and the bytes copied to hyperprog.txt,
// beside the tool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace HyperVDisk
{
    public static class Program
    {
        const int BlockSize = 64 * 1024;
        static readonly string ToolDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        public static int Main(string[] args)
        {
            try
            {
                bool ok;
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "GetVirtualDiskInformation": ok = DiskInformation(args[1], args[2], args.Length > 4 ? args[4] : ""); break;
                    case "RawIO": ok = RawIO(args[1], args[2], args.Length > 4 ? args[4] : ""); break;
                    default: Console.Error.WriteLine("unknown operation"); ok = false; break;
                }
                File.WriteAllText(Path.Combine(ToolDir, "hyperop.txt"), ok ? "success" : "failure");
                return ok ? 0 : 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                File.WriteAllText(Path.Combine(ToolDir, "hyperop.txt"), "failure");
                return 1;
            }
        }

        static List<string> BlockHashes(string disk)
        {
            var hashes = new List<string>();
            using (var sha = SHA1.Create())
            using (FileStream fs = File.OpenRead(disk))
            {
                byte[] buffer = new byte[BlockSize];
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    hashes.Add(Convert.ToBase64String(sha.ComputeHash(buffer, 0, read)));
                }
            }
            return hashes;
        }

        static string TrackingFile(string id)
        {
            return Path.Combine(ToolDir, "rct", id + ".txt");
        }

        static bool DiskInformation(string disk, string id, string changeFile)
        {
            List<string> now = BlockHashes(disk);
            if (string.IsNullOrEmpty(id))
            {
                string newId = Guid.NewGuid().ToString();
                Directory.CreateDirectory(Path.Combine(ToolDir, "rct"));
                File.WriteAllLines(TrackingFile(newId), now);
                File.WriteAllText(Path.Combine(ToolDir, "hyperguid.txt"), newId);
                return true;
            }
            if (!File.Exists(TrackingFile(id)))
            {
                Console.Error.WriteLine("unknown change tracking id " + id);
                return false;
            }
            string[] before = File.ReadAllLines(TrackingFile(id));
            long length = new FileInfo(disk).Length;
            var lines = new List<string>();
            for (int b = 0; b < now.Count; b++)
            {
                if (b < before.Length && before[b] == now[b]) continue;
                lines.Add((long)b * BlockSize + " " + Math.Min(BlockSize, length - (long)b * BlockSize));
            }
            File.WriteAllLines(changeFile, lines);
            return true;
        }

        static bool RawIO(string source, string target, string changeFile)
        {
            long copied = 0;
            byte[] buffer = new byte[BlockSize];
            var ranges = string.IsNullOrEmpty(changeFile)
                ? new List<long[]> { new[] { 0L, new FileInfo(source).Length } }
                : File.ReadAllLines(changeFile).Select(l => l.Split(' ')).Where(p => p.Length == 2).Select(p => new[] { long.Parse(p[0]), long.Parse(p[1]) }).ToList();
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = new FileStream(target, FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (string.IsNullOrEmpty(changeFile))
                {
                    output.SetLength(input.Length);
                }
                foreach (long[] range in ranges)
                {
                    input.Seek(range[0], SeekOrigin.Begin);
                    output.Seek(range[0], SeekOrigin.Begin);
                    for (long left = range[1]; left > 0;)
                    {
                        int read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                        if (read <= 0) break;
                        output.Write(buffer, 0, read);
                        left -= read;
                        copied += read;
                    }
                }
            }
            File.WriteAllText(Path.Combine(ToolDir, "hyperprog.txt"), copied.ToString());
            return true;
        }
    }
}
