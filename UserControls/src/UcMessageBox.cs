/*
 * Lists sixteen button combinations numbered 0 to 15, and declares a callback that receives a
 * LinkLabel's link-click arguments.
 */
using System.Windows.Forms;
using System;
using System.Media;

namespace UserControls
{
    #region Enum
    /// <summary>
    /// Each value is set explicitly and the values run consecutively, so every name keeps a fixed
    /// integer.
    /// </summary>
    public enum MessageBoxFormButtons
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
        Close = 6,
        UpgradeContinue = 7,
        LocateLogOpenClose = 8,
        LogOpenClose = 9,
        UpgradeClose = 10,
        RunStopExitCancel = 11,
        LogOpenCloseRTO = 12,
        ContinueCancel = 13,
        LocateClose = 14,
        Modifyandtryagain = 15
    }
    #endregion

    public delegate void MessageBoxLinkClickedHandler(LinkLabelLinkClickedEventArgs linkData);
}
