namespace BriveDor.ViewModels
{
    /// <summary>
    /// The shell's state for the AI-assistant backup: the popup that picks the assistant
    /// (AelmeRaPopup) is shown while IsAIPopupVisible is set; the chosen screen is shown in the
    /// AI grid (IsAElmeRaGridVisible, AElmeRaMainControl).
    /// </summary>
    public partial class ShellViewModel
    {
        private bool isAIPopupVisible;

        public bool IsAIPopupVisible { get { return isAIPopupVisible; } set { SetProperty(ref isAIPopupVisible, value); } }
    }
}
