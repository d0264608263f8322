using System;
using IDUserControlLib.ViewModels.MessageBoxServices;

namespace IDUserControlLib.Views.UserControls.Message_Popup
{
    /// <summary>
    /// A message with an OK button. <see cref="PopupClosed"/> is raised whenever any OK-only message
    /// box of the application closes, so a view can take the focus back.
    /// </summary>
    public class PopupWithOkButton
    {
        public static event EventHandler PopupClosed;

        public void Show(string message, PopupType popupType = PopupType.Information)
        {
            BriveDorMessageBoxForm.Show(message, popupType);
        }

        internal static void RaisePopupClosed()
        {
            PopupClosed?.Invoke(null, EventArgs.Empty);
        }
    }
}
