using System.Windows;
using System.Windows.Controls;
using IDComponent.Utility;

namespace LorsaRel.Views.Windows
{
    /// <summary>
    /// Error report: the user's description and the product's trace files gathered into one
    /// report file in the product's app-data folder for support.
    /// </summary>
    public class SendErrorReport : Window
    {
        private readonly TextBox description = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 150, Width = 400 };

        public SendErrorReport()
        {
            Title = "SendErrorReport";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "Describe the problem:" });
            panel.Children.Add(description);
            Button send = new Button { Content = "Send", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            send.Click += (s, e) => Send();
            panel.Children.Add(send);
            Content = panel;
        }

        public string ReportFile { get; private set; }

        private void Send()
        {
            ReportFile = Util.WriteErrorReport(description.Text);
            MessageBox.Show(this, "The report was saved to " + ReportFile, Util.ProductName);
            Close();
        }
    }
}
