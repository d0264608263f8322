using System;
using System.Windows.Forms;

namespace UserControls
{
    public partial class CustomButton
    {
        private ToolTip textToolTip;

        /// <summary>When set, hovering shows the button's text as a tool tip (for texts cut by the button's size).</summary>
        public bool HasToolTip
        {
            get { return textToolTip != null; }
            set
            {
                if (value && textToolTip == null)
                {
                    textToolTip = new ToolTip();
                    MouseHover += ShowTextToolTip;
                }
                else if (!value && textToolTip != null)
                {
                    MouseHover -= ShowTextToolTip;
                    textToolTip.Dispose();
                    textToolTip = null;
                }
            }
        }

        private void ShowTextToolTip(object sender, EventArgs e)
        {
            textToolTip.SetToolTip(this, Text);
        }
    }
}
