using System.IO;

namespace IDComponent.Utility
{
    /// <summary>
    /// The callers join paths with backslashes; on a system whose separator is '/' they are
    /// turned into that separator before the file system is touched.
    /// </summary>
    internal static class EnginePath
    {
        internal static string Fix(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A rooted name is taken as is, any other is placed under the folder.
        /// </summary>
        internal static string Under(string folder, string name)
        {
            name = Fix(name);
            if (string.IsNullOrEmpty(name) || Path.IsPathRooted(name))
                return name;
            return Path.Combine(Fix(folder ?? string.Empty), name);
        }
    }
}
