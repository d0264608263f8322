namespace IDComponent.Utility
{
    /// <summary>Where the programs find their files: the local app-data path and the exe folder.</summary>
    public class FileReadWrite
    {
        /// <summary>Both paths end with a separator, so names can be appended.</summary>
        public void GetLocalandAppDataPath(ref string localPath, ref string exePath)
        {
            localPath = Util.GetLocalPath();
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            exePath = dir.EndsWith("\\") || dir.EndsWith("/") ? dir : dir + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
