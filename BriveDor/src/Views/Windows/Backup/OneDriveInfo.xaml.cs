namespace BriveDor.Views.Windows.Backup
{
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
    using IDComponent.Utility;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Interaction logic for OneDriveInfo.xaml
    /// </summary>
    public partial class OneDriveInfo : Window
  {
    public event Action<string> HideOneDriveDialogMsgHandler;

    public OneDriveInfo(bool bShowMesg)
    {
      this.InitializeComponent();
      // The constructor argument sets the initial state of the "don't show again" box.
      this.chkDontShow.IsChecked = bShowMesg;
    }

    /// <summary>
    /// Exclude OneDrive Info dialog Closing event.
    /// </summary>
    /// <param name="sender">object of sender.</param>
    /// <param name="e">Event args.</param>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // This runs in Closing, so every way of closing, title bar included, reports the box state
      // to subscribers as "1" or "0".
      this.HideOneDriveDialogMsgHandler?.Invoke(this.chkDontShow.IsChecked.Value ? "1" : "0");

      // Owner may be null when shown without one; it is re-enabled only if it is disabled.
      if (this.Owner != null && !this.Owner.IsEnabled)
      {
        this.Owner.IsEnabled = true;
      }
    }

    /// <summary>
    /// Handles window dragging
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove is called only for the left button, because it throws when that button is not
      // pressed.
      if (e.ChangedButton == MouseButton.Left)
      {
        this.DragMove();
      }
    }

    private void FAQlink_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // If the help link cannot be opened, the dialog stays open and nothing is shown.
        Util.OpenHelpUrl("https://www.help-portal.example/onedrive-backup-faq#onedrive");
      }
      catch
      {
        // Continue.
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
