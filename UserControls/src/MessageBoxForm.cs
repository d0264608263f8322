/*
 * A modal message dialog whose buttons come from a MessageBoxFormButtons value. ResultsOf maps the
 * set to DialogResult values, and the constructor adds one button per result to a panel that flows
 * right to left. The static Show overloads build, show and dispose the form, and return the result
 * of the button that closed it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// The product's modal message dialog: a text and the buttons of a MessageBoxFormButtons set.
    /// </summary>
    public class MessageBoxForm : Form
    {
        private readonly Label lblMessage;
        private readonly FlowLayoutPanel pnlButtons;

        public string Message
        {
            get { return lblMessage.Text; }
        }

        private MessageBoxForm(string text, string caption, MessageBoxFormButtons buttons)
        {
            Text = caption ?? string.Empty;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 140);
            lblMessage = new Label { Name = "lblMessage", Text = text, Dock = DockStyle.Fill, Padding = new Padding(12), TextAlign = ContentAlignment.MiddleLeft };
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            Controls.Add(lblMessage);
            Controls.Add(pnlButtons);
            foreach (var result in ResultsOf(buttons))
            {
                // The button text is the enum name of its result, such as OK, Cancel or Yes.
                var button = new Button { Text = result.ToString(), DialogResult = result, Name = "btn" + result };
                pnlButtons.Controls.Add(button);
                // Cancel or No becomes the Escape button. When both are present, the later one in
                // the array wins, so for YesNoCancel that is No.
                if (result == DialogResult.Cancel || result == DialogResult.No)
                    CancelButton = button;
            }
            // The last button added becomes the Enter button. Because the panel flows right to
            // left, that is the leftmost button: Yes for YesNo, OK for OKCancel. Every set yields
            // at least one result, so the panel is never empty here.
            AcceptButton = (IButtonControl)pnlButtons.Controls[pnlButtons.Controls.Count - 1];
        }

        /// <summary>
        /// The dialog results of a button set, last first (buttons run right to left).
        /// </summary>
        private static DialogResult[] ResultsOf(MessageBoxFormButtons buttons)
        {
            // Sets with custom names reuse standard results, so callers tell their buttons apart
            // only by DialogResult. For example, UpgradeContinue returns Yes or No, and the Locate
            // or Log sets return OK or Cancel.
            switch (buttons)
            {
                case MessageBoxFormButtons.OKCancel:
                case MessageBoxFormButtons.ContinueCancel:
                    return new[] { DialogResult.Cancel, DialogResult.OK };
                case MessageBoxFormButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort };
                case MessageBoxFormButtons.YesNoCancel:
                case MessageBoxFormButtons.RunStopExitCancel:
                    return new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                case MessageBoxFormButtons.YesNo:
                case MessageBoxFormButtons.UpgradeContinue:
                case MessageBoxFormButtons.UpgradeClose:
                    return new[] { DialogResult.No, DialogResult.Yes };
                case MessageBoxFormButtons.RetryCancel:
                case MessageBoxFormButtons.Modifyandtryagain:
                    return new[] { DialogResult.Cancel, DialogResult.Retry };
                // With a single Cancel button, that button is both the Enter and the Escape
                // button.
                case MessageBoxFormButtons.Close:
                    return new[] { DialogResult.Cancel };
                case MessageBoxFormButtons.LocateLogOpenClose:
                case MessageBoxFormButtons.LogOpenClose:
                case MessageBoxFormButtons.LogOpenCloseRTO:
                case MessageBoxFormButtons.LocateClose:
                    return new[] { DialogResult.Cancel, DialogResult.OK };
                default:
                    return new[] { DialogResult.OK };
            }
        }

        public static DialogResult Show(string text)
        {
            return Show(text, string.Empty, MessageBoxFormButtons.OK);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxFormButtons.OK);
        }

        public static DialogResult Show(string text, string caption, MessageBoxFormButtons buttons)
        {
            // The using block disposes the form after ShowDialog returns. ShowDialog does not do
            // this by itself when the dialog closes.
            using (var form = new MessageBoxForm(text, caption, buttons))
                return form.ShowDialog();
        }
    }
}
