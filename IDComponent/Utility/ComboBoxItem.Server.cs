namespace IDComponent.Utility
{
    /// <summary>
    /// One entry of a plain text combo box (a SQL Server instance, a VMware host address).
    /// </summary>
    public partial class ComboBoxItem
    {
        public string item { get; set; }
    }
}
