using System.Windows.Forms;

namespace UserControls
{
}
