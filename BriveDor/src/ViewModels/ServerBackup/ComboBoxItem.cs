namespace BriveDor.ViewModels.ServerBackup
{
    /// <summary>
    /// One entry of a plain text combo box of the server screens (a SQL Server instance, a VMware
    /// host address).
    /// </summary>
    public class ComboBoxItem
    {
        public string item { get; set; }
    }
}
