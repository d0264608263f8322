namespace Client.Utility
{
    /// <summary>Attributes of one item line of the engine's output (a version, a file), filled by Parser.</summary>
    public partial class AttributeDetails
    {
        public string fName = string.Empty;
        public string fVersion = string.Empty;
        public string fSize = string.Empty;
        public string fMod_Time = string.Empty;
        public string wlib = string.Empty;
        public string frestype = string.Empty;
        public string fRefId = string.Empty;
        public string WimIndexes = string.Empty;
    }
}
