using System.Windows.Controls;

namespace IDUserControlLib.Views.UserControls.Tree_View
{
    /// <summary>Half-transparent grey cover laid over a view while it is busy.</summary>
    public partial class BackgroundGreyRectangle : UserControl
    {
        public BackgroundGreyRectangle()
        {
            InitializeComponent();
        }
    }
}
