namespace IDComponent.Utility.UNC
{
    /// <summary>UNC paths of mapped drives, from the credentials saved by the app.</summary>
    public class UncUtil
    {
        private readonly Util util;

        public UncUtil(string appPath, string exePath)
        {
            util = new Util(appPath, exePath);
        }

        /// <summary>"X:" (or a path on it) as its \\server\share path; unmapped paths come back unchanged.</summary>
        public string GetUNCPath(string path)
        {
            return util.GetUNCPath(path);
        }
    }
}
