using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A details list view hosted as a control; callers work on m_ListViewControl.
    /// </summary>
    public class ListViewControl : UserControl
    {
        public ListView m_ListViewControl;

        public ListViewControl()
        {
            m_ListViewControl = new ListView { Name = "m_ListViewControl", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            Controls.Add(m_ListViewControl);
        }
    }
}
