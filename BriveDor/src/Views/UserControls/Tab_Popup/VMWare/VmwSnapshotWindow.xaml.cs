/*
 * Dialog window for a VMware snapshot step whose DataContext is used as a VmSnapShotViewModel. The
 * confirm flag tells a submit apart from other ways of closing. Button_Click sets Close and
 * snapshotclose to false and sets confirm. Window_Closing sets both flags to true whenever confirm
 * is still false. The title bar drags the window.
 */
using BriveDor.ViewModels.ServerBackup.VMWare;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    public partial class VmwSnapshotWindow : Window
    {
        /// <summary>
        /// Set true only in Button_Click, and read in Window_Closing to tell a submit from a
        /// cancel.
        /// </summary>
        bool confirm;
        public VmwSnapshotWindow()
        {
            InitializeComponent();
            titleBar.MouseLeftButtonDown += (o, e) => this.DragMove();
            confirm = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    var snapshotViewModel = this.DataContext as VmSnapShotViewModel;
                    // The chained assignment sets both view-model flags to false.
                    snapshotViewModel.snapshotclose = snapshotViewModel.Close = false;
                    confirm = true;

                }
                this.Owner.IsEnabled = true;
                // Close raises Window_Closing, which sees confirm as true and leaves the flags
                // false.
                this.Close();
            }
            catch (Exception ex)
            { }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Every way of closing re-enables the owner that the page disabled before ShowDialog.
                if (this.Owner != null)
                {
                    this.Owner.IsEnabled = true;
                }

                if (!confirm)
                {
                    var snapshotViewModel = this.DataContext as VmSnapShotViewModel;
                    snapshotViewModel.snapshotclose = snapshotViewModel.Close = true;
                }
            }
            catch (Exception ex)
            { }
        }

        private void Window_keydown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    SubmitButton.Focus();
                    // Return only moves focus and subscribes Button_Click to SubmitButton.Click.
                    // The submit logic runs when that button's Click is raised.
                    SubmitButton.Click += new RoutedEventHandler(Button_Click);
                }
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    // Escape closes without setting confirm, so Window_Closing sets both flags to
                    // true.
                    this.Owner.IsEnabled = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            { }
        }

    }
}
