/*
 * Code-behind for a frameless dialog: holding the left button anywhere on the window drags it, the
 * cancel handler closes it, and the closing handler takes no action.
 */
using LorsaRel.ViewModels.Utility;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRel.Views
{
    /// <summary>
    /// Interaction logic for ActivityLogLaunch.xaml
    /// </summary>
    public partial class ActivityLogLaunch : Window
    {
        public ActivityLogLaunch()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so other buttons are ignored here
            // instead of calling it.
            if (e.ChangedButton == MouseButton.Left)
            this.DragMove();
        }

        private void CancelCommand(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
