using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A details list view hosted as a control with a "select all" box above it; callers work
    /// on m_ListViewControl.
    /// </summary>
    public class ListViewControl : UserControl
    {
        public ListView m_ListViewControl;
        public CheckBox chk_Selectall;

        public ListViewControl()
        {
            m_ListViewControl = new ListView { Name = "m_ListViewControl", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            chk_Selectall = new CheckBox { Name = "chk_Selectall", Text = "Select all", Dock = DockStyle.Top, Height = 22, Visible = false };
            chk_Selectall.Click += (s, e) =>
            {
                foreach (ListViewItem item in m_ListViewControl.Items)
                    item.Checked = chk_Selectall.Checked;
            };
            Controls.Add(m_ListViewControl);
            Controls.Add(chk_Selectall);
        }
    }
}
