/*
 * Emulates the Win32 file-search, file-attribute and INI-read calls in managed code, and declares
 * the user32 GetWindowRect import. FindFirstFile shortens and fixes the path through Util, opens a
 * directory enumerator and returns the first match. It then stores the still-open enumerator in a
 * shared dictionary under a counter-issued handle. FindNextFile advances that same enumerator and
 * FindClose drops it, so callers go FindFirstFile, then FindNextFile until false, then FindClose.
 * Every dictionary lookup and change is done under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace IDComponent.Utility
{
    /// <summary>
    /// Win32-style declarations used by the parts. File search and INI reads are done in managed code
    /// (they work the same under Mono); GetWindowRect is the user32 call.
    /// </summary>
    public static class UtilDeclare
    {
        /// <summary>
        /// Issued handles start at 1 and only grow, so a real search handle never equals this -1
        /// value.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Filled by GetWindowRect; the sequential layout keeps the native field order Left, Top,
        /// Right, Bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// ToFindData fills only the attributes, the size halves and the names; the three times and
        /// the reserved fields keep their defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// The fixed 260-character size applies only when the struct is marshalled to native
            /// code; managed assignment does not truncate the name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HandleRef hWnd, out RECT lpRect);

        /// <summary>
        /// Maps each issued handle number to its live enumerator; an entry stays until FindClose
        /// removes it, even after the enumerator is exhausted.
        /// </summary>
        private static readonly Dictionary<long, IEnumerator<FileSystemInfo>> searches = new Dictionary<long, IEnumerator<FileSystemInfo>>();
        private static long nextHandle = 1;

        private static WIN32_FIND_DATA ToFindData(FileSystemInfo info)
        {
            // Directories report size 0; a 5 GiB file (0x140000000) splits into high 1 and low
            // 0x40000000.
            long size = info is FileInfo ? ((FileInfo)info).Length : 0;
            return new WIN32_FIND_DATA
            {
                dwFileAttributes = info.Attributes,
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)(size & 0xFFFFFFFF),
                cFileName = info.Name,
                cAlternateFileName = string.Empty
            };
        }

        /// <summary>Starts a search for "folder\pattern"; the handle is INVALID_HANDLE_VALUE when nothing matches.</summary>
        public static IntPtr FindFirstFile(string pattern, out WIN32_FIND_DATA data)
        {
            data = new WIN32_FIND_DATA();
            try
            {
                // Both Util helpers run before the path is split into folder and mask.
                string path = Util.FixPath(Util.GetShortPath(pattern));
                string folder = Path.GetDirectoryName(path), mask = Path.GetFileName(path);
                // A pattern with no folder part searches the current directory, and an empty mask
                // matches everything.
                IEnumerator<FileSystemInfo> e = new DirectoryInfo(string.IsNullOrEmpty(folder) ? "." : folder)
                    .EnumerateFileSystemInfos(string.IsNullOrEmpty(mask) ? "*" : mask).GetEnumerator();
                // With no match, nothing is registered, so no FindClose is needed.
                if (!e.MoveNext()) return INVALID_HANDLE_VALUE;
                data = ToFindData(e.Current);
                lock (searches)
                {
                    long handle = nextHandle++;
                    searches[handle] = e;
                    return new IntPtr(handle);
                }
            }
            catch
            {
                // A missing folder or a bad pattern ends here, with data left at its default.
                return INVALID_HANDLE_VALUE;
            }
        }

        public static bool FindNextFile(IntPtr handle, out WIN32_FIND_DATA data)
        {
            data = new WIN32_FIND_DATA();
            IEnumerator<FileSystemInfo> e;
            lock (searches)
                if (!searches.TryGetValue(handle.ToInt64(), out e)) return false;
            // End of the listing gives false, but the entry stays registered until FindClose.
            if (!e.MoveNext()) return false;
            data = ToFindData(e.Current);
            return true;
        }

        public static bool FindClose(IntPtr handle)
        {
            lock (searches)
                return searches.Remove(handle.ToInt64());
        }

        /// <summary>Attributes of a file or folder; -1 when it does not exist.</summary>
        public static int GetFileAttributes(string path)
        {
            try
            {
                string p = Util.FixPath(Util.GetShortPath(path));
                // Checking existence first turns a missing path into -1 rather than an exception;
                // otherwise the attribute flags are returned as an int.
                return File.Exists(p) || Directory.Exists(p) ? (int)File.GetAttributes(p) : -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>Reads an INI value into the buffer (at most size - 1 characters); returns the characters copied.</summary>
        public static uint GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string file)
        {
            // Fallback order: the INI value, then the supplied default, then an empty string.
            string v = Util.ReadIniValue(file, section, key) ?? defaultValue ?? string.Empty;
            // With size 5, "abcdefg" becomes "abcd" and 4 is returned; a size of 0 or 1 yields an
            // empty string.
            if (v.Length > size - 1) v = v.Substring(0, Math.Max(0, size - 1));
            // Clearing first means the buffer never keeps text from an earlier call.
            value.Clear();
            value.Append(v);
            return (uint)v.Length;
        }
    }
}
