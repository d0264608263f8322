using System.Windows.Forms;

namespace IDComponent.Message
{
    /// <summary>A plain message box for code that runs before the program's own windows exist.</summary>
    public static class MessageBoxHelper
    {
        public static DialogResult Show(string title, string message)
        {
            return MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
