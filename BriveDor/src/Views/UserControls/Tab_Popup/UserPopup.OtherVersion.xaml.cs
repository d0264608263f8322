/*
 * Backs a control whose button closes the popupUser popup on the host Shell window and whose left
 * double-click copies the UserName text to the clipboard. IsSyncTabHidden is a bool dependency
 * property that can be set by binding or through the second constructor. Every handler swallows
 * its own exceptions, so a failure leaves the control unchanged instead of reaching the caller.
 */
using IDComponent.Utility;
using IDComponent.Utility.GenaralUtilities;
using BriveDor.Localization;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for UserPopup.xaml
    /// </summary>
    public partial class UserPopup : UserControl
    {
        //Using Dependency property.
        public bool IsSyncTabHidden
        {
            get { return (bool)GetValue(IsSyncTabHiddenProperty); }
            set { SetValue(IsSyncTabHiddenProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsSyncTabHidden.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSyncTabHiddenProperty =
            DependencyProperty.Register("IsSyncTabHidden",
            typeof(bool), typeof(UserPopup),
            new PropertyMetadata(
                new PropertyChangedCallback(OnSourcePropertyChanged)
                ));

        public UserPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent has run before the
        /// property is assigned.
        /// </summary>
        public UserPopup(bool isSyncTabHidden) : this()
        {
            IsSyncTabHidden = isSyncTabHidden;
        }

        /// <summary>
        /// Runs on each change of IsSyncTabHidden and assigns the new value, cast to bool, back
        /// onto the same control; any exception is swallowed.
        /// </summary>
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    UserPopup control = d as UserPopup;
                    control.IsSyncTabHidden = (bool)e.NewValue;
                }
            }
            catch { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The host window is cast to Shell; if the control sits in another window or in none,
            // the cast or member access throws and the click does nothing.
            try
            {
               ((Shell)Window.GetWindow(this)).popupUser.IsOpen = false;
            }
            catch { }
        }
        private void OnClickCopy(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Only a left-button double-click copies: ClickCount is 1 for a single click and 3
                // for a triple click, so both are ignored.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.ClickCount == 2)
                {
                    System.Windows.Clipboard.SetText(UserName.Text);
                }
            }
            catch { }
        }
    }
}
