using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Custom_Controls
{
    /// <summary>
    /// E-mail recipients of a schedule: Enter in the box adds the address typed to the bound list,
    /// Delete removes the selected one.
    /// </summary>
    public partial class MultiSelectEmailControl : UserControl
    {
        public MultiSelectEmailControl()
        {
            InitializeComponent();
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            IList<string> items = UserList.ItemsSource as IList<string>;
            string text = m_searchTextBox.Text.Trim();
            if (e.Key == Key.Enter && items != null && text.Contains("@") && !items.Contains(text))
            {
                items.Add(text);
                m_searchTextBox.Clear();
                e.Handled = true;
            }
        }

        private void UserList_KeyDown(object sender, KeyEventArgs e)
        {
            IList<string> items = UserList.ItemsSource as IList<string>;
            if (e.Key == Key.Delete && items != null && UserList.SelectedItem is string selected)
                items.Remove(selected);
        }
    }
}
