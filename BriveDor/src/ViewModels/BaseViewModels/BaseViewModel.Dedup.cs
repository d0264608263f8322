using IDComponent.Utility;

namespace BriveDor.ViewModels.BaseViewModels
{
    public partial class BaseViewModel
    {
        /// <summary>The signed-in account's user name, as the common settings hold it (empty when none).</summary>
        protected string SignedInUserName
        {
            get
            {
                string userName = string.Empty;
                ObjUtil.ReadUserProfile(Util.JoinPath(ObjUtil.APPDATA_PATH, ObjUtil.IBCOMMON), ObjUtil.IBWINIDRIVEINI, ObjUtil.ELMERAIDRIVE, "UserName", ref userName);
                return userName;
            }
        }
    }
}
