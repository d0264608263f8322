using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LorsaRel.View_Models;
using LorsaRel.ViewModels;

namespace LorsaRel.Views.Windows
{
    /// <summary>
    /// The tray's pop-up above the notification area: scheduled time, quota and sync status of the
    /// DesktopNotifyViewModel it shows; on load it asks the view model to pick its panels.
    /// </summary>
    public class DesktopNotification : Window
    {
        public DesktopNotification()
        {
            DataContext = new DesktopNotifyViewModel();
            Title = IDComponent.Utility.Util.ProductName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            StackPanel panel = new StackPanel { Margin = new Thickness(12), MinWidth = 300 };
            foreach (string path in new[] { "ScheduledTime", "QuotaDetails", "SyncUpdateStatus" })
            {
                TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
                text.SetBinding(TextBlock.TextProperty, new Binding(path));
                panel.Children.Add(text);
            }
            Button close = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
            close.Click += (s, e) => Close();
            panel.Children.Add(close);
            Content = panel;
            Loaded += (s, e) =>
            {
                Rect area = SystemParameters.WorkArea;
                Left = area.Right - ActualWidth - 10;
                Top = area.Bottom - ActualHeight - 10;
                TrayViewModelService.Instance.InvokeSetGridVisibilityEvent(this);
            };
        }
    }
}
