namespace IDComponent.Utility
{
    public partial class ComboBoxItemDeviceID
    {
        /// <summary>A separate device entry with the same values (a screen may rename its own).</summary>
        public ComboBoxItemDeviceID Copy()
        {
            return (ComboBoxItemDeviceID)MemberwiseClone();
        }
    }
}
