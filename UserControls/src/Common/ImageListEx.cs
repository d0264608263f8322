using System.Windows.Forms;

namespace UserControls.Common
{
}
