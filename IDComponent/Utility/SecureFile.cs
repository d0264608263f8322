/*
 * Wraps System.IO.File calls so that each write first goes through Prepare: the path is fixed by
 * Util.FixPath, its parent folder is created and the attributes of an existing file are reset
 * before writing. Null text becomes empty text, Copy prepares only the destination, and Delete
 * hands off to Util.DeleteFileEx.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IDComponent.Utility
{
    /// <summary>File writes of the app-data files: paths made native, folders created, read-only flags cleared.</summary>
    public static class SecureFile
    {
        /// <summary>
        /// Setting Normal clears the read-only and hidden flags, without which File.WriteAllText
        /// would throw UnauthorizedAccessException on such a file.
        /// </summary>
        private static string Prepare(string path)
        {
            path = Util.FixPath(path);
            string dir = Path.GetDirectoryName(path);
            // A bare file name such as "a.txt" has an empty directory part, so no folder is
            // created and the file is resolved against the current directory.
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            if (File.Exists(path))
                File.SetAttributes(path, FileAttributes.Normal);
            return path;
        }

        public static void WriteAllText(string path, string contents) { File.WriteAllText(Prepare(path), contents ?? string.Empty); }
        public static void WriteAllText(string path, string contents, Encoding encoding) { File.WriteAllText(Prepare(path), contents ?? string.Empty, encoding); }
        public static void AppendAllText(string path, string contents) { File.AppendAllText(Prepare(path), contents ?? string.Empty); }
        public static void AppendAllText(string path, string contents, Encoding encoding) { File.AppendAllText(Prepare(path), contents ?? string.Empty, encoding); }
        public static void WriteAllLines(string path, IEnumerable<string> lines) { File.WriteAllLines(Prepare(path), lines); }
        public static void WriteAllLines(string path, IEnumerable<string> lines, Encoding encoding) { File.WriteAllLines(Prepare(path), lines, encoding); }
        public static void CreateEmptyFile(string path) { File.WriteAllText(Prepare(path), string.Empty); }
        /// <summary>
        /// The source is only path-fixed, so its attributes stay as they are; the destination is
        /// prepared so that an overwrite of a read-only file can succeed.
        /// </summary>
        public static void Copy(string source, string destination, bool overwrite) { File.Copy(Util.FixPath(source), Prepare(destination), overwrite); }
        public static void Delete(string path) { Util.DeleteFileEx(path); }
    }
}
