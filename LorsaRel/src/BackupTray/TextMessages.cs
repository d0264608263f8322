using IDComponent.AppResource;
using UserControls.Utility;

namespace BackupTray
{
    /// <summary>The tray's numbered messages and per-control tool tips, from the strings files.</summary>
    public static class TextMessages
    {
        public static string ShowMessage(long nMessageId)
        {
            return LocalizationUtility.GetLocalizedMessage("MSG_TRAY_" + nMessageId);
        }

        /// <summary>Tool tip of "Form.control".</summary>
        public static string ToolTipMessage(string strControl)
        {
            return ToolTips.GetLocalizationString(strControl);
        }
    }
}
