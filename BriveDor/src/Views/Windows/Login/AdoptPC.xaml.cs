using System.Windows;

namespace BriveDor.Views.Windows.Login
{
    /// <summary>The adopt-PC window: shows the current step of its AdoptPCWindowViewModel (the DataContext).</summary>
    public partial class AdoptPC : Window
    {
        public AdoptPC()
        {
            InitializeComponent();
        }
    }
}
