using System.Collections.Generic;

namespace IDComponent.Utility
{
    /// <summary>Service part of Util: the members the background service calls that no other part holds.</summary>
    public partial class Util
    {
        /// <summary>Re-checks the items of every signed-in profile's default backup set.</summary>
        public void StartEnumerationForAllBkpSets()
        {
            foreach (KeyValuePair<string, string> user in GetLoggedInProfileUsers())
            {
                MFTEnumeration.BackupSetVerifier.Instance.VerifySelection(new MFTEnumeration.EnumReqeuestData { UserName = user.Value, ProfileName = user.Key, BackupSetName = "Default BackupSet_" + user.Key, AppPath = APPDATA_PATH }, false);
            }
        }
    }
}
