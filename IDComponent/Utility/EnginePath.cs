using System.IO;

namespace IDComponent.Utility
{
    /// <summary>
    /// Where a file named by an engine run lies: a rooted name is taken as is, any other is
    /// placed under the run's folder.
    /// </summary>
    internal static class EnginePath
    {
        internal static string Under(string folder, string name)
        {
            name = Util.FixPath(name);
            if (string.IsNullOrEmpty(name) || Path.IsPathRooted(name))
                return name;
            return Path.Combine(Util.FixPath(folder ?? string.Empty), name);
        }
    }
}
