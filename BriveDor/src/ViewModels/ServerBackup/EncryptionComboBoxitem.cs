namespace BriveDor.ViewModels.ServerBackup
{
    /// <summary>One choice of the backup encryption combo box of a server backup screen.</summary>
    public class EncryptionComboBoxitem
    {
        public string item { get; set; }
    }
}
