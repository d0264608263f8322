/*
 * A WPF user control that exposes a Destination string property and hands each new value to its
 * own view model's drive-size command, with that view model serving as the control's data context.
 */
using BriveDor.ViewModels.UserControls.DriveSizeInfo;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.DriveSizeInfo
{
    /// <summary>
    /// Interaction logic for DriveSizeInfoControl.xaml
    /// </summary>
    public partial class DriveSizeInfoControl : UserControl
    {
        DriveSizeInfoViewModel vm;

        /// <summary>
        /// Defaults to an empty string; WPF calls OnDestinationChanged only when the value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty DestinationProperty =
            DependencyProperty.Register("Destination", typeof(string), typeof(DriveSizeInfoControl), new PropertyMetadata(string.Empty, OnDestinationChanged));


        public string Destination
        {
            get { return (string)GetValue(DestinationProperty); }
            set { SetValue(DestinationProperty, value); }
        }

        /// <summary>
        /// Any exception thrown by the command is caught and discarded.
        /// </summary>
        private static void OnDestinationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (d as DriveSizeInfoControl)?.vm.DriveSizeCommand.Execute(e.NewValue);
            }
            catch {}

        }

        public DriveSizeInfoControl()
        {
            InitializeComponent();
            vm = new DriveSizeInfoViewModel();
            // Bindings in the XAML resolve against this view model.
            this.DataContext = vm;
            vm.IsReady = false;
        }

    }
}
