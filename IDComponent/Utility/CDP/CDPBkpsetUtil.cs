using System;
using System.Collections.Generic;

namespace IDComponent.Utility.CDP
{
    /// <summary>
    /// The backup sets under continuous protection, per account: the default set of each
    /// signed-in profile while CDP is switched on (CDPCHECKED=1 in the common INI).
    /// </summary>
    public partial class CDPBkpsetUtil
    {
        public static CDPBkpsetUtil Instance { get; } = new CDPBkpsetUtil();

        /// <summary>Account → names of its sets under CDP.</summary>
        public Dictionary<string, List<string>> CDPBackupSets { get; private set; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public void RefreshCDPDictionary()
        {
            Util objUtil = new Util();
            Dictionary<string, List<string>> sets = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            string sCDP = string.Empty;
            objUtil.ReadUserProfile(Util.JoinPath(objUtil.APPDATA_PATH, objUtil.IBCOMMON), objUtil.IBWINIDRIVEINI, objUtil.ELMERAIDRIVE, "CDPCHECKED", ref sCDP);
            if (sCDP == "1")
            {
                foreach (KeyValuePair<string, string> user in objUtil.GetLoggedInProfileUsers())
                {
                    if (!sets.ContainsKey(user.Value))
                        sets[user.Value] = new List<string>();
                    sets[user.Value].Add("Default BackupSet_" + user.Key);
                }
            }
            CDPBackupSets = sets;
        }
    }
}
