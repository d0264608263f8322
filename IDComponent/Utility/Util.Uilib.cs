using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace IDComponent.Utility
{
    // Members IDUserControlLib needs until the util owner's Util lands; the lead keeps the owner's.
    public partial class Util
    {
        private static readonly Dictionary<string, MapDetails> savedMapDetails = new Dictionary<string, MapDetails>();

        /// <summary>Keeps the credentials of a mapped drive or share, by drive (or share when no drive).</summary>
        public void SaveMapDriveDetails(MapDetails mapDetails)
        {
            lock (savedMapDetails)
                savedMapDetails[string.IsNullOrEmpty(mapDetails.LocalPath) ? mapDetails.RemotePath : mapDetails.LocalPath] = mapDetails;
        }

        /// <summary>Share behind a mapped drive letter ("Z" or "Z:"), or empty.</summary>
        public string LetterToUNCPath(string driveLetter)
        {
            var remote = new StringBuilder(512);
            int length = remote.Capacity;
            try
            {
                return WNetGetConnection(driveLetter.Substring(0, 1) + ":", remote, ref length) == 0 ? remote.ToString() : string.Empty;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
    }
}
