using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;

namespace UserControls
{
}
