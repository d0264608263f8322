namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>Asks the shell to show the private encryption key view (raised by Logout, DeviceRegistration).</summary>
    public delegate void ShowPvtEncViewHandler();
}
