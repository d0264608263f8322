using System.Windows.Forms;
using UserControls.Custom;

namespace UserControls
{
    partial class SchControl
    {
        private bool FocusTime(Keys keyData)
        {
            if (selectedTime == timeSelector.hour)
            {
                if (keyData == Keys.Right)
                    MinLabel_Click(null, null);
                else if (keyData == Keys.Left)
                    MeridienLabel_Click(null, null);
                return true;
            }
            else if (selectedTime == timeSelector.minute)
            {
                if (keyData == Keys.Right)
                {
                    MeridienLabel_Click(null, null);
                    meridienLabel.Select();
                }
                else if (keyData == Keys.Left)
                    HourLabel_Click(null, null);
                return true;
            }
            else if (selectedTime == timeSelector.meridien)
            {
                if (keyData == Keys.Right)
                    HourLabel_Click(null, null);
                else if (keyData == Keys.Left)
                    MinLabel_Click(null, null);
                return true;
            }
            return false;
        }

        private void DummyKeypressBtn_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
