/*
 * Code-behind for a borderless dialog that lists versions in a tree for deletion. It builds a
 * DeleteVersionsVM from the server root and user name, uses it as both the DataContext and the
 * tree model, and closes when the view model raises WindowCloseReceived. Key presses are routed to
 * the view model's delete or cancel commands, and closing re-enables the owner window if it is
 * disabled.
 */
using BriveDor.ViewModels.Restore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace BriveDor.Views.Windows.Restore
{
    /// <summary>
    /// Interaction logic for DeleteVersionsWindow.xaml
    /// </summary>
    public partial class DeleteVersionsWindow : Window
    {
        private readonly DeleteVersionsVM vm;
        #region Constructor
        public DeleteVersionsWindow(string serverroot, string username)
        {
            InitializeComponent();
            vm = new DeleteVersionsVM(serverroot, username);
            vm.WindowCloseReceived += Vm_CloseRecieved;
            DataContext = vm;
            _tree1.Model = vm;
            // Focus moves to the window once it has loaded, so Window_KeyUp receives Return and
            // Escape without a click first.
            this.Loaded += (s, e) => Keyboard.Focus(this);
        }
        #endregion

        private void Vm_CloseRecieved()
        {
            Close();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            { DragMove(); }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If Owner is null, this line throws and the empty catch ignores it, so the window
            // still closes.
            try { if (Owner.IsEnabled == false) { Owner.IsEnabled = true; } }
            catch (System.Exception) { }
        }

        #region Grid Header actions
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var listItem = (TreeControls.Tree.TreeListItem)sender;
                var node = listItem.DataContext as TreeControls.Tree.TreeNode;
                // Only directory nodes toggle their expansion. A null node or Tag throws, and the
                // empty catch ignores it.
                if (node.Tag.ResType.Equals(TreeControls.Tree.TreeDetails.ResourceType.Directory))
                {
                    node.IsExpanded = !node.IsExpanded;
                }
            }
            catch (Exception) { }
        }

        // Event handler for key press
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Because && binds tighter than ||, either Alt held together with D, or Return on its
            // own, triggers delete.
            if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.D) ||
                (e.Key == Key.Return))
            {
                vm.DeleteCommand.Execute("true");
                Keyboard.ClearFocus();
            }
            else if (e.Key == Key.Escape)
            {
                vm.CancelCommand.Execute("false");
                Keyboard.ClearFocus();
            }
            // Every key release is marked handled, including keys that match no branch.
            e.Handled = true;
        }
        #endregion

        private void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DependencyObject dObj = sender as DependencyObject;
            try
            {
                do
                {
                    // The loop climbs visual parents until it reaches a GridViewColumnHeader. If
                    // there is none, GetParent returns null and GetType throws, which the catch
                    // below ignores.
                    dObj = VisualTreeHelper.GetParent(dObj);
                }
                while (dObj.GetType() != typeof(GridViewColumnHeader));
                GridViewColumnHeader GVCH = dObj as GridViewColumnHeader;

                // For example, with ActualWidth 50, a change of -20 and MinWidth 40, the result 30
                // is below 40, so this drag step is marked handled.
                if ((GVCH.ActualWidth + e.HorizontalChange) < GVCH.MinWidth)
                {
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }
    }
}
