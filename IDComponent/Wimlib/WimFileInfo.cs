namespace IDComponent.Wimlib
{
    /// <summary>One version's wim file and its last image index.</summary>
    public class WimFileInfo
    {
        public string WimFilePath = string.Empty;
        public string LastIndex = string.Empty;
    }
}
