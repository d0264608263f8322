using System.Collections.Generic;
using System.Windows;
using BriveDor.ViewModels.Utility;

namespace BriveDor.Views.Windows
{
    /// <summary>
    /// Asks for the Wi-Fi device's credentials (and share/drive when several shares exist);
    /// _status tells the caller whether the user confirmed.
    /// </summary>
    public partial class WifiLoginWindow : Window
    {
        public bool _status;

        public WifiLoginWindow(string devicePath, bool isSelectionRequired, List<string> shares)
        {
            InitializeComponent();
            DataContext = new WifiLoginWindowViewModel(devicePath, isSelectionRequired, shares);
            Loaded += (s, e) => txtPassword.Password = ((WifiLoginWindowViewModel)DataContext).Password;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            ((WifiLoginWindowViewModel)DataContext).Password = txtPassword.Password;
            _status = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _status = false;
            Close();
        }
    }
}
