using System.Drawing;
using System.Windows.Forms;

namespace TreeViewControl.Tree
{
    /// <summary>
    /// One entry (drive, folder or file) shown in a selection tree.
    /// </summary>
    public interface IItem
    {
        string Name { get; set; }
        string ItemPath { get; set; }
        Image Icon { get; set; }
        CheckState CheckState { get; set; }
    }
}
