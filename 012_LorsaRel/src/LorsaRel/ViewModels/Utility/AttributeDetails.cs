namespace LorsaRel.ViewModels.Utility
{
    /// <summary>Attributes of one progress record of the service; missing ones stay empty.</summary>
    public class AttributeDetails
    {
        public string fName = string.Empty;
        public string fDesc = string.Empty;
        public string fUserName = string.Empty;
        public string fBackUpsetName = string.Empty;
        public string fTotpercentage = string.Empty;
        public string fBkupstart = string.Empty;
    }
}
