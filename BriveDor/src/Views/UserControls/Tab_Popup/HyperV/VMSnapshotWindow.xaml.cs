/*
 * Modal picker for a snapshot date, opened by VMRestoreSnapShotPage with the page's
 * VmSnapShotViewModel as its DataContext. It reports its outcome only through that view model's
 * Close and snapshotclose flags. The submit button sets confirm and clears both flags.
 * Window_Closing sets both flags to true whenever confirm is false, so Escape, the close box or
 * any other close counts as a dismissal.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for vmsnapshotwindow.xaml
    /// </summary>
    public partial class VMSnapshotWindow : Window
    {
        /// <summary>
        /// Only Button_Click sets this. Window_Closing reads it during the Close call that
        /// Button_Click makes.
        /// </summary>
        bool confirm;
        public VMSnapshotWindow()
        {
            this.InitializeComponent();
            // Pressing the left mouse button on titleBar starts DragMove, so the window can be
            // dragged by that element.
            titleBar.MouseLeftButtonDown += (o, e) => DragMove();
            confirm = false;
        }

        /// <summary>
        /// Button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With a null DataContext, confirm stays false, and Window_Closing then treats the
                // close as a dismissal.
                if (DataContext != null)
                {
                    (this.DataContext as VmSnapShotViewModel).snapshotclose = (this.DataContext as VmSnapShotViewModel).Close = false;
                    confirm = true;
                }

                // Close raises Closing. There, confirm being true leaves the flags cleared above
                // as they are.
                this.Owner.IsEnabled = true;
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Window closing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
                    (this.DataContext as VmSnapShotViewModel).snapshotclose = (this.DataContext as VmSnapShotViewModel).Close = true;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // ReSharper disable once InconsistentNaming
        private void Window_keydown(object sender, KeyEventArgs e)
        {
            try
            {
                // Return does not close the window here. It focuses SubmitButton and adds
                // Button_Click to that button's Click handlers, so confirmation happens when the
                // button is clicked.
                if (e.Key == Key.Return)
                {
                    SubmitButton.Focus();
                    SubmitButton.Click += this.Button_Click;
                }

                // Escape closes without setting confirm, so Window_Closing marks the dialog as
                // dismissed.
                if (e.Key == Key.Escape)
                {
                    this.Owner.IsEnabled = true;
                    this.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
