using System;
using System.Windows.Forms;

namespace BackupTray
{
    /// <summary>
    /// Wraps a native window handle so that it can own a form (Form.Show(IWin32Window)).
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
