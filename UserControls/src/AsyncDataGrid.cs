using System.Windows.Forms;
using System.Security.Permissions;

namespace UserControls
{
}
