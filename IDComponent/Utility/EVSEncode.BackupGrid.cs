using System.IO;
using IDComponent.Crypto;

namespace IDComponent.Utility
{
    /// <summary>
    /// Encodes the account's saved credentials once (through EncodeCredentials) and marks it done with
    /// IBCOMMON\&lt;user&gt;\ibwtempenctxt in the log path.
    /// </summary>
    public partial class EVSEncode
    {
        private readonly string userName;
        private readonly Util util;

        public EVSEncode(string userName, string operation, Util util, int application, bool isBackground)
        {
            this.userName = userName;
            this.util = util ?? new Util();
        }

        public bool cont_EVSEncode()
        {
            if (!new EncodeCredentials().EVSEncode())
                return false;
            return util.WriteintoUTF8file(Path.Combine(util.APPDATA_PATH, util.IBCOMMON, userName), "ibwtempenctxt", "1", true);
        }
    }
}
