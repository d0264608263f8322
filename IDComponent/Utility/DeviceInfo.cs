namespace IDComponent.Utility
{
    /// <summary>The cloud device of a user: its id and its root folder on the server.</summary>
    public class DeviceInfo
    {
        public string DeviceID { get; set; } = string.Empty;
        public string ServerRoot { get; set; } = string.Empty;
    }
}
