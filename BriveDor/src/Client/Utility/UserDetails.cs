using BriveDor.ViewModels.Utility;
using IDComponent.AppResource;
using IDComponent.Utility;

namespace Client.Utility
{
    /// <summary>
    /// The signed-in account as the application sees it: one object per process
    /// (GetUserDetailsObj), plus the product id this build runs as.
    /// </summary>
    public partial class UserDetails
    {
        /// <summary>Product kinds by their resource "Id".</summary>
        public enum EApplicationType
        {
            BACKUP = 1,
            DR = 3
        }

        /// <summary>Product ids with their own quota rules.</summary>
        public enum briveDorApp
        {
            SMBR = 4
        }

        /// <summary>The product id of this build, from the resource "Id".</summary>
        public static int IDRIVEAPPLICATION = int.Parse(Util.ConvertToType("int32", ResourceDictionary.Resources.GetResource("Id")));

        /// <summary>The tray program's file name, from the resource "StrTrayExeName".</summary>
        public static string strTrayExeName = ResourceDictionary.Resources.GetResource("StrTrayExeName");

        /// <summary>Whether the account's database is the optimized (new) kind, as "getdbtype" reported.</summary>
        public static bool IsOptimizedDB;

        private static readonly UserDetails userDetails = new UserDetails();

        public bool bLogedin;
        public bool bPrivateCloud;
        public bool bRsyncEncStorage;
        public string sSyncUsername = string.Empty;
        public string sSyncPassword = string.Empty;

        private UserDetails()
        {
        }

        public static UserDetails GetUserDetailsObj()
        {
            return userDetails;
        }

        /// <summary>The signed-in account (empty before login).</summary>
        public string sUsername
        {
            get { return CurrentUserData.Username ?? string.Empty; }
        }

        public string sAppPath
        {
            get { return CurrentUserData.AppPath; }
        }

        public string sEXEPath
        {
            get { return CurrentUserData.ExePath; }
        }

        public string sProfilename
        {
            get { return CurrentUserData.ProfileName; }
        }

        /// <summary>True for accounts on the rsync (non-dedup) storage.</summary>
        public bool bIsRsyncUser
        {
            get { return CurrentUserData.IsRsyncUser; }
        }
    }
}
