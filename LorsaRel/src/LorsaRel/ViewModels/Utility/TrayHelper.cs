using System.Collections.Generic;
using IDComponent.Utility;

namespace LorsaRel.ViewModels.Utility
{
    /// <summary>
    /// What the tray's helpers (scheduler, sync) share: the utility object, the paths of the app
    /// data and the exe, and the cache of the service's state (IniParams) that the menu reads.
    /// </summary>
    public abstract class TrayHelper
    {
        protected Util objUtil;
        protected string LOCALPATH = Util.GetAppDataPath();
        protected string FILEPATHNAME = System.AppDomain.CurrentDomain.BaseDirectory;

        internal Dictionary<string, string> IniParams = new Dictionary<string, string>();

        internal void AddToIniParams(string key, string value)
        {
            lock (IniParams)
            {
                IniParams[key] = value;
            }
        }
    }
}
