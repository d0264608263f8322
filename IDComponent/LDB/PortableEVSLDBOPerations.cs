/*
 * Places an account's local index on a portable drive instead of the app folder. Overriding
 * DbFolder redirects every base method that finds its folder through it, such as opening, cleanup
 * and backup copies, to that drive.
 */
using IDComponent.Utility;

namespace IDComponent.LDB
{
    /// <summary>
    /// The local index of a portable (local drive) backup: kept on that drive, beside the data.
    /// </summary>
    public class PortableEVSLDBOPerations : EVSLDBOPerations
    {
        private readonly string sPortableDrive;

        private PortableEVSLDBOPerations(string sAppPath, string sExePath, string sProfileName, string sPortableDrive) : base(sAppPath, sExePath, sProfileName)
        {
            this.sPortableDrive = sPortableDrive;
        }

        /// <summary>
        /// The constructor is private, so instances come only from this factory.
        /// </summary>
        public static PortableEVSLDBOPerations GetPortableLDBObject(string sAppPath, string sExePath, string sProfileName, string sPortableDrive)
        {
            return new PortableEVSLDBOPerations(sAppPath, sExePath, sProfileName, sPortableDrive);
        }

        protected override string DbFolder(string sAppPath)
        {
            // With no drive this falls back to the app folder; otherwise sAppPath is ignored and
            // drive "E:\" with profile "P" gives "E:\P\LDBNEW" before FixPath.
            if (string.IsNullOrEmpty(this.sPortableDrive))
                return base.DbFolder(sAppPath);
            return Util.FixPath(this.sPortableDrive.TrimEnd('\\', '/') + "\\" + this.sProfileName + "\\LDBNEW");
        }
    }
}
