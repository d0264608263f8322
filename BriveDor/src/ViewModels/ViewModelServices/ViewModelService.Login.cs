namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>What the start/login views need from the shared state.</summary>
    public sealed partial class ViewModelService
    {
        /// <summary>Raised when a screen's settings were saved: the number boxes keep the shown value as the one to go back to.</summary>
        public event System.Action ShowSavedMessage;

        /// <summary>Tells the views that the settings shown were saved.</summary>
        public void AnnounceSaved()
        {
            ShowSavedMessage?.Invoke();
        }
    }
}
