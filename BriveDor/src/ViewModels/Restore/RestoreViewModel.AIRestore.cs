namespace BriveDor.ViewModels.Restore
{
    using BriveDor.ViewModels.Utility;

    public partial class RestoreViewModel
    {
        /// <summary>
        /// True when the signed-in user marked this computer as trusted at two-step verification
        /// (the user's server profile holds TWOFA "0").
        /// </summary>
        public bool IstrustedDevice()
        {
            string value = string.Empty;
            ObjUtil.ReadUserServerProfile(CurrentUserData.Username, "TWOFA", ref value);
            return value == "0";
        }
    }
}
