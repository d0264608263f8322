namespace IDComponent.Utility
{
    // Fields IDUserControlLib sets until the util owner's MapDetails lands; the lead keeps the owner's.
    public partial class MapDetails
    {
        public int Autenticate { get; set; }
        public string LocalPath { get; set; }
        public string RemotePath { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
