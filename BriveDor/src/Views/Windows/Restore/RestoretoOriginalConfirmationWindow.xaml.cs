namespace BriveDor.Views.Windows.Restore
{
  using BriveDor.ViewModels.Restore;
  using IxteZo;
  using IDUserControlLib.ViewModels.Utility;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Interop;

  /// <summary>
  /// Interaction logic for RestoretoOriginalConfirmationWindow.xaml
  /// </summary>
  public partial class RestoretoOriginalConfirmationWindow : Window
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RestoretoOriginalConfirmationWindow"/> class.
    /// </summary>
    /// <param name="showContinueButton">Set true to show "Continue" text on restore button.</param>
    public RestoretoOriginalConfirmationWindow(bool showContinueButton = false)
    {
      this.InitializeComponent();
      this.Loaded += (s, e) =>
      {
        // Focus the window itself once loaded so the Alt and Return/Escape shortcuts reach
        // Window_KeyUp before any button has focus.
        Keyboard.Focus(this);
      };
      if (showContinueButton)
      {
        this.RestoreText.Visibility = Visibility.Collapsed;
        // With showContinueButton the button shows the localized "Continue" caption; otherwise the
        // text from the XAML stays.
        this.RestoreText.Text = LocalizationUtility.GetLocalizationString("BTNCONTINUE_LGN");
        this.RestoreText.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Click handler for close button.
    /// </summary>
    /// <param name="sender">Object of the sender.</param>
    /// <param name="e">Routed Event Argument</param>
    private void Close_Button_click(object sender, RoutedEventArgs e)
    {
      this.Close();
      // The owner is re-enabled here because it stays disabled while this dialog is open.
      this.Owner.IsEnabled = true;
    }

    /// <summary>
    /// Clic handler for restore button.
    /// </summary>
    /// <param name="sender">Object of the sender.</param>
    /// <param name="e">Routed Event Argument.</param>
    private void Restore_Button_click(object sender, RoutedEventArgs e)
    {
      RestoretoOriginalViewModel viewModel = (RestoretoOriginalViewModel)this.DataContext;
      // Restore is set before Close, so it is already true by the time the window has closed.
      viewModel.Restore = true;
      this.Close();
    }

    /// <summary>
    /// Restore Confirmation Window KeyUp.
    /// </summary>
    /// <param name="sender">Object of the sender.</param>
    /// <param name="e">Routed Event Argument.</param>
    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
      try
      {
        // Restore function can be acheived by pressing Alt+R or Return
        if ((((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.R)) || e.Key == Key.Return))
        {
          RestoretoOriginalViewModel viewModel = (RestoretoOriginalViewModel)this.DataContext;
          viewModel.Restore = true;
          this.Close();
          Keyboard.ClearFocus();
        }
        //Cancel functionlity can be acheived by pressing Alt+C or Escape
        else if ((((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.C)) || e.Key == Key.Escape))
        {
          // Alt+C or Escape closes like the close button, leaving Restore unset.
          this.Close();
          this.Owner.IsEnabled = true;
          Keyboard.ClearFocus();
        }

        // Every key release is marked handled, including keys that match no shortcut.
        e.Handled = true;
      }
      catch (Exception)
      {
      }
    }
  }
}
