using System;
using System.Drawing;
using System.Windows.Forms;
using BriveDor.IBwin.CommonCode;
using IDComponent.Utility;

namespace UserControls
{
    /// <summary>
    /// Asks for the credentials of a mapped network drive and connects its share, so the
    /// service can reach files on it by UNC path.
    /// </summary>
    public class DiskImageMapDetails : NetworkCredentialsForm
    {
        public event EventHandler<Util.StatusEventArgs> StopServicePolling;

        private readonly string uncPath;

        public DiskImageMapDetails(string driveLetter, string uncPath)
            : base("Mapped drive " + driveLetter, "OK", 100, 220, new Label { Text = driveLetter + ": is " + uncPath, Location = new Point(10, 15), AutoSize = true })
        {
            this.uncPath = uncPath;
        }

        protected override void Connect()
        {
            StopServicePolling?.Invoke(this, new Util.StatusEventArgs("1"));
            bool connected = TryConnect(uncPath, out _);
            StopServicePolling?.Invoke(this, new Util.StatusEventArgs("0"));
            if (!connected)
                return;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
