using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
namespace UserControls.Common
{
}
