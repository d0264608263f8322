namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// One request to enumerate (verify) a backup set of a user and profile.
    /// </summary>
    public class EnumReqeuestData
    {
        public string UserName { get; set; }
        public string ProfileName { get; set; }
        public string BackupSetName { get; set; }
        /// <summary>Product data folder; empty means Util.GetAppDataPath().</summary>
        public string AppPath { get; set; }
    }
}
