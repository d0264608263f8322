/*
 * Code-behind for the restore header control. It exposes two Visibility dependency properties that
 * XAML can set or bind, and it passes the device combo box's drop-down opening to a shared search
 * helper.
 */
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.Utility;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Restore
{
    /// <summary>
    /// Interaction logic for RestoreHeaderCommonControl.xaml
    /// </summary>
    public partial class RestoreHeaderCommonControl : UserControl
    {
        public RestoreHeaderCommonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a default of Collapsed, so the full-screen expand element stays hidden
        /// unless a host sets or binds this property.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty =
                      DependencyProperty.Register("FullScreenExpandVisibility", typeof(Visibility), typeof(RestoreHeaderCommonControl),
                      new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility FullScreenExpandVisibility
        {
            get
            { return (Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set
            { SetValue(FullScreenExpandVisibilityProperty, value); }
        }

        /// <summary>
        /// Also defaults to Collapsed, so the collapse button is hidden until a host shows it.
        /// </summary>
        public static readonly DependencyProperty CollapseButtonVisibilityProperty =
              DependencyProperty.Register("CollapseButtonVisibility", typeof(Visibility), typeof(RestoreHeaderCommonControl),
              new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility CollapseButtonVisibility
        {
            get
            { return (Visibility)GetValue(CollapseButtonVisibilityProperty); }
            set
            { SetValue(CollapseButtonVisibilityProperty, value); }
        }

        private void DeviceCombo_DropDownOpened(object sender, EventArgs e)
        {
            // The sender is cast with "as", so a sender that is not a ComboBox reaches the helper
            // as null.
            ComboBoxSearchHelper.Combo_DropDownOpened(sender as ComboBox);
        }
    }
}
