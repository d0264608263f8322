/*
 * A user popup with a bindable IsSyncTabHidden flag, a button handler that closes the host Shell
 * window's popupUser popup, and a double-click handler that copies the shown user name. Each
 * handler catches and ignores every exception, so a failure leaves the UI as it was instead of
 * crashing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for UserPopup.xaml
    /// </summary>
    public partial class UserPopup : UserControl
    {
        /// <summary>
        /// Has no explicit default, so it starts false, and every change is passed to
        /// OnSourcePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsSyncTabHiddenProperty = DependencyProperty.Register(
            nameof(IsSyncTabHidden), typeof(bool), typeof(UserPopup), new PropertyMetadata(OnSourcePropertyChanged));
        
        public bool IsSyncTabHidden
        {
            get => (bool)GetValue(IsSyncTabHiddenProperty);
            set => SetValue(IsSyncTabHiddenProperty, value);
        }

        /// <summary>
        /// Parameterless constructor to be used in XAML
        /// </summary>
        public UserPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets code that builds the popup directly set the sync tab flag right after the XAML is
        /// loaded.
        /// </summary>
        public UserPopup(bool isSyncTabHidden) : this()
        {
            IsSyncTabHidden = isSyncTabHidden;
        }


        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Writes the new value back onto the instance; a sender that is not a UserPopup
                // ends in the empty catch.
                if (e.NewValue != null)
                {
                    (d as UserPopup).IsSyncTabHidden = (bool)e.NewValue;
                }
            }
            catch
            {
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Fails silently if the control is not inside a Shell window, for example before it is
            // attached to one.
            try
            {
                ((Shell)Window.GetWindow(this)).popupUser.IsOpen = false;
            }
            catch { }
        }
        private void OnClickCopy(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a left-button double click copies the text; single clicks and other buttons
                // do nothing.
                if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
                {
                    Clipboard.SetText(UserName.Text);
                }
            }
            catch
            { }

        }
    }
}
