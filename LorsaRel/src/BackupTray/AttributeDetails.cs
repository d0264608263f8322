namespace BackupTray
{
    /// <summary>
    /// Attributes of one progress or quota record (the engine's and the service's item
    /// attributes); fields not present in the record stay empty.
    /// </summary>
    public class AttributeDetails
    {
        public string fName = string.Empty;
        public string fSize = string.Empty;
        public string fType = string.Empty;
        public string fDesc = string.Empty;
        public string fUserName = string.Empty;
        public string fBackUpsetName = string.Empty;
        public string fCumSize = string.Empty;
        public string fTrfrate = string.Empty;
        public string fTottrfrate = string.Empty;
        public string fTotpercentage = string.Empty;
        public string fTotelapse = string.Empty;
        public string fTotleft = string.Empty;
        public string fTotalQuota = string.Empty;
        public string fUsedQuota = string.Empty;
        public string fBkupstart = string.Empty;
    }
}
