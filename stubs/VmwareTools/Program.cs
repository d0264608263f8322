// Stand-in for the VMware disk transfer tools (VmwareStreamingClient.exe, and vmdisk.exe for hosts
// before 6.5, built on the VMware disk library) over the local-folder host of stubs/Vim25. It reads
// and writes the host's disk files:
//   backup:  -host H -user U -password P [-ssmoref S] -dumplocal DIR -backup -evsfile NAME -split
//            [-inc] -SplitSize N [-thumb T] -vm moref=M "[ds] vm/disk.vmdk"
//            writes DIR/NAME_<n> for each split n holding data (full) or a changed area (-inc,
//            areas from changefile.txt beside the tool: "\tstart\tlength" lines).
//   restore: -restore -host H -user U -password P -vm moref=M -offset O -size S -SplitSize N
//            [-split] -dumplocal SRC "[ds] vm/disk.vmdk"
//            writes split files (SRC a folder, with -split) at O + n*N, or the file SRC at O.
//   clone:   -clone FILE -host H -user U -password P [-vm moref=M -thumb T] "[ds] vm/disk.vmdk"
//            writes FILE into the disk and, when done, inc_stat.txt beside itself (the restore
//            screen's sign of a restored disk); P may come encrypted (Util.EncryptVmwarePassWord),
//            which IDComponent.dll of the program folder (the tool's parent folder) reads back.
// Also shipped as vmdisk6.5.exe, the name the restore screen runs for hosts 6.5 and later.
// It writes "success" or "failure" to status.txt beside itself and stops when cancelled.txt
// appears there; these files are named the way the callers build them (program folder + "\bin\"
// + name), which on Windows is the plain path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vim25Api;

namespace VmwareTools
{
    public static class Program
    {
        // Files beside the tool, named the way its callers build them: its own path as started
        // (program folder + "\bin\VmwareStreamingClient.exe") with the file name replaced.
        static string WorkFile(string name)
        {
            string self = System.Reflection.Assembly.GetEntryAssembly().Location;
            return self.Substring(0, Math.Max(self.LastIndexOf('\\'), self.LastIndexOf('/')) + 1) + name;
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            File.WriteAllText(WorkFile("status.txt"), "failure: " + message);
            return 1;
        }

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string[] valued = { "-host", "-user", "-password", "-ssmoref", "-initex", "-dumplocal", "-evsfile", "-SplitSize", "-thumb", "-vm", "-dumpSpecifiedSplit", "-offset", "-size", "-clone" };
            string diskPath = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (valued.Contains(args[i], StringComparer.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    options[args[i]] = args[++i];
                }
                else if (args[i].StartsWith("-"))
                {
                    flags.Add(args[i]);
                }
                else
                {
                    diskPath = args[i];
                }
            }
            try
            {
                StandInHost host = new StandInHost(options["-host"]);
                if (options["-user"] != host.Setting("user", "") || options["-password"] != host.Setting("password", "") && Decrypted(options["-password"]) != host.Setting("password", ""))
                {
                    return Fail("Cannot complete login due to an incorrect user name or password.");
                }
                string disk = host.ResolveDatastorePath(diskPath);
                long splitSize = options.ContainsKey("-SplitSize") ? long.Parse(options["-SplitSize"]) : 0;
                int code;
                if (options.ContainsKey("-clone"))
                {
                    code = Restore(disk, options["-clone"], options, splitSize, false);
                }
                else if (flags.Contains("-restore"))
                {
                    // -split with a whole disk file (the main app's restore of a streamed folder) writes that file.
                    code = Restore(disk, options["-dumplocal"], options, splitSize, flags.Contains("-split") && Directory.Exists(options["-dumplocal"]));
                }
                else
                {
                    code = Backup(disk, options, splitSize, flags.Contains("-inc"));
                }
                if (code == 0)
                {
                    File.WriteAllText(WorkFile("status.txt"), "success");
                    if (options.ContainsKey("-clone"))
                    {
                        File.WriteAllText(WorkFile("inc_stat.txt"), "success");
                    }
                }
                return code;
            }
            catch (Exception e)
            {
                return Fail(e.Message);
            }
        }

        /// <summary>The password as the main app encrypts it, read back by its own IDComponent (from the program folder).</summary>
        static string Decrypted(string password)
        {
            string programFolder = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(programFolder, new System.Reflection.AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? System.Reflection.Assembly.LoadFrom(file) : null;
            };
            return DecryptWithIDComponent(password);
        }

        // apart, so that IDComponent is loaded only once the resolver above is in place
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string DecryptWithIDComponent(string password)
        {
            return IDComponent.Utility.Util.DecryptContent(password);
        }

        static bool Cancelled()
        {
            return File.Exists(WorkFile("cancelled.txt"));
        }

        static int Backup(string disk, Dictionary<string, string> options, long splitSize, bool incremental)
        {
            string dumpDir = options["-dumplocal"];
            Directory.CreateDirectory(dumpDir);
            long length = new FileInfo(disk).Length;
            var splits = new SortedSet<long>();
            if (incremental)
            {
                foreach (string line in File.ReadAllLines(WorkFile("changefile.txt")))
                {
                    string[] parts = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2) continue;
                    long start = long.Parse(parts[0]), end = start + long.Parse(parts[1]) - 1;
                    for (long n = start / splitSize; n <= end / splitSize; n++) splits.Add(n);
                }
            }
            else
            {
                for (long n = 0; n * splitSize < length; n++) splits.Add(n);
            }
            byte[] buffer = new byte[1024 * 1024];
            using (FileStream source = File.OpenRead(disk))
            {
                foreach (long n in splits)
                {
                    if (Cancelled())
                    {
                        return Fail("cancelled");
                    }
                    string target = Path.Combine(dumpDir, (options.ContainsKey("-evsfile") ? options["-evsfile"] : Path.GetFileName(disk)) + "_" + n);
                    source.Seek(n * splitSize, SeekOrigin.Begin);
                    long remaining = Math.Min(splitSize, length - n * splitSize);
                    bool hasData = incremental;
                    using (FileStream output = File.Create(target))
                    {
                        while (remaining > 0)
                        {
                            int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                            if (read <= 0) break;
                            hasData = hasData || Array.FindIndex(buffer, 0, read, b => b != 0) >= 0;
                            output.Write(buffer, 0, read);
                            remaining -= read;
                        }
                    }
                    if (!hasData)
                    {
                        File.Delete(target);
                    }
                }
            }
            return 0;
        }

        static int Restore(string disk, string source, Dictionary<string, string> options, long splitSize, bool split)
        {
            long offset = options.ContainsKey("-offset") ? long.Parse(options["-offset"]) : 0;
            long size = options.ContainsKey("-size") ? long.Parse(options["-size"]) : 0;
            using (FileStream target = new FileStream(disk, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                if (target.Length < size)
                {
                    target.SetLength(size);
                }
                var pieces = split
                    ? Directory.GetFiles(source).Select(f => new { File = f, Offset = offset + long.Parse(f.Substring(f.LastIndexOf('_') + 1)) * splitSize })
                    : new[] { new { File = source, Offset = offset } };
                foreach (var piece in pieces)
                {
                    if (Cancelled())
                    {
                        return Fail("cancelled");
                    }
                    target.Seek(piece.Offset, SeekOrigin.Begin);
                    using (FileStream input = File.OpenRead(piece.File))
                    {
                        input.CopyTo(target);
                    }
                }
            }
            return 0;
        }
    }
}
