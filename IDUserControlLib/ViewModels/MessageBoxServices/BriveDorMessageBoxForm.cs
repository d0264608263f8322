/*
 * Shows the application's message boxes as Windows Forms dialogs built fresh for each call. Each
 * public method picks its button texts and hands them to Run, which lays out the message, an
 * optional check box and a row of buttons, shows the form modally and returns the index of the
 * button clicked. The public methods read index 0 as confirmation and map the other indexes to
 * their own results. Show also raises PopupWithOkButton's closed event, but only for boxes that
 * have nothing but an OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.Views.UserControls.Message_Popup;

namespace IDUserControlLib.ViewModels.MessageBoxServices
{
    /// <summary>
    /// The application's message boxes. Built on Windows Forms so that the console tools can show
    /// them too (they run where WPF does not load).
    /// </summary>
    public static class BriveDorMessageBoxForm
    {
        /// <summary>
        /// Used only for WindowType.AutoClose, where the timer picks button 0 after five seconds.
        /// </summary>
        private const int AutoCloseMilliseconds = 5000;

        /// <summary>Shows a message; true when the user confirms (OK / Yes / the first custom button).</summary>
        public static bool Show(string message, PopupType popupType = PopupType.Information, WindowType windowType = WindowType.Default,
            bool topMost = false, string okText = null, string cancelText = null)
        {
            // Passing any cancelText makes this a two-button question even for an Information box.
            // ThreeButton still gets only two buttons here, unlike in ShowYesNoDialog.
            bool question = popupType == PopupType.Question || popupType == PopupType.ThreeButton || cancelText != null;
            string[] buttons = question ? new[] { okText ?? "Yes", cancelText ?? "No" } : new[] { okText ?? "OK" };
            // Button 0 is the confirming one. A box closed without a button returns -1, which
            // counts as not confirmed.
            bool confirmed = Run(message, popupType, windowType, topMost, buttons, null, out _) == 0;
            // This runs after ShowDialog has returned, so listeners see the box already closed.
            if (!question)
                PopupWithOkButton.RaisePopupClosed();
            return confirmed;
        }

        /// <summary>Asks a yes/no question (Yes / No / Cancel for ThreeButton); true for Yes.</summary>
        public static bool ShowYesNoDialog(string message, PopupType popupType = PopupType.Question, WindowType windowType = WindowType.Default)
        {
            // With ThreeButton, Cancel is index 2, so both No and Cancel give false.
            string[] buttons = popupType == PopupType.ThreeButton ? new[] { "Yes", "No", "Cancel" } : new[] { "Yes", "No" };
            return Run(message, popupType, windowType, false, buttons, null, out _) == 0;
        }

        /// <summary>Yes/no question with a "Do not show again" box; its state comes back as "1" or "0".</summary>
        public static bool ShowYesNoCheckBoxDialog(string message, PopupType popupType, WindowType windowType, ref string doNotShowAgain)
        {
            int choice = Run(message, popupType, windowType, false, new[] { "Yes", "No" }, "Do not show this again", out bool isChecked);
            // The state is returned as the text "1" or "0", not as a bool.
            doNotShowAgain = isChecked ? "1" : "0";
            return choice == 0;
        }

        /// <summary>Shows an operation summary with OK and View log; View log gives <see cref="PopupResult.ViewLog"/>.</summary>
        public static PopupResult ShowRestoreSummary(string message, PopupType popupType, WindowType windowType = WindowType.Default,
            bool topMost = false, bool autoClose = false)
        {
            // When autoClose is true it replaces the caller's windowType, and a timeout then
            // counts as OK.
            int choice = Run(message, popupType, autoClose ? WindowType.AutoClose : windowType, topMost, new[] { "OK", "View log" }, null, out _);
            // Index 1 is View log and index 0 is OK. The -1 from a box closed another way becomes
            // None.
            return choice == 1 ? PopupResult.ViewLog : (choice == 0 ? PopupResult.Ok : PopupResult.None);
        }

        /// <summary>Asks before restoring while the Cline assistant is running; true to go on.</summary>
        public static bool ShowClineRestorePopup(WindowType windowType)
        {
            return Run(LocalizationUtility.GetLocalizedMessage("AI_MSG_RESTORE_CLINE"), PopupType.Question, windowType, false,
                new[] { "Yes", "No" }, null, out _) == 0;
        }

        /// <summary>
        /// Run skips this caption for Alert_NoTitle.
        /// </summary>
        private static string Caption(PopupType popupType)
        {
            switch (popupType)
            {
                case PopupType.Warning: return "Warning";
                case PopupType.Error: return "Error";
                case PopupType.Question:
                case PopupType.ThreeButton: return "Confirm";
                default: return "Information";
            }
        }

        /// <summary>Builds and shows the box; returns the index of the clicked button, -1 when closed otherwise.</summary>
        private static int Run(string message, PopupType popupType, WindowType windowType, bool topMost, string[] buttons,
            string checkBoxText, out bool isChecked)
        {
            // This stays -1 unless a button or the timer sets it, for example when the user closes
            // the box from the title bar.
            int choice = -1;
            // The using block disposes the form and its controls once the dialog is done, so
            // everything read from them happens inside it.
            using (var form = new Form())
            {
                form.Text = windowType == WindowType.Alert_NoTitle ? string.Empty : Caption(popupType);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.TopMost = topMost;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                // A maximum height of 0 leaves the height free, so a long message wraps at 420
                // pixels and grows downwards.
                layout.Controls.Add(new Label { Text = message ?? string.Empty, AutoSize = true, MaximumSize = new Size(420, 0) });
                CheckBox checkBox = null;
                if (checkBoxText != null)
                {
                    checkBox = new CheckBox { Text = checkBoxText, AutoSize = true };
                    layout.Controls.Add(checkBox);
                }
                var buttonRow = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
                for (int i = 0; i < buttons.Length; i++)
                {
                    // This copies the loop variable so each handler captures its own index. The
                    // for loop's single i would be buttons.Length by the time any button is
                    // clicked.
                    int index = i;
                    var button = new Button { Text = buttons[i].Trim(), AutoSize = true };
                    button.Click += (s, e) => { choice = index; form.Close(); };
                    buttonRow.Controls.Add(button);
                    // Enter presses the first button.
                    if (i == 0)
                        form.AcceptButton = button;
                }
                layout.Controls.Add(buttonRow);
                form.Controls.Add(layout);

                if (windowType == WindowType.AutoClose)
                {
                    // This is the Windows Forms timer, so Tick runs on the dialog's UI thread.
                    var timer = new Timer { Interval = AutoCloseMilliseconds };
                    // The timer stops before the form closes so it cannot tick a second time.
                    timer.Tick += (s, e) => { timer.Stop(); choice = 0; form.Close(); };
                    // Starting on Shown makes the five seconds count from when the box appears.
                    form.Shown += (s, e) => timer.Start();
                    form.FormClosed += (s, e) => timer.Dispose();
                }

                form.ShowDialog();
                // This must be read before the using block disposes the check box.
                isChecked = checkBox != null && checkBox.Checked;
            }
            return choice;
        }
    }
}
