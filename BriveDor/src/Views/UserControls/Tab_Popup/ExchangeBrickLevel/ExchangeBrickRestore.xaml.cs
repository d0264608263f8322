/*
 * A restore view bound to the BrickExchangeRestoreVM held by
 * BrickExchangeControlViewModel.Instance. A tree view selection handler pushes the chosen node
 * into that view model.
 */
using BriveDor.ViewModels.ServerBackup.BrickExchange;
using BriveDor.ViewModels.ServerBackup;
using System.Windows.Controls;
using System.Windows;
using BriveDor.ViewModels;

namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeBrickLevel
{
    /// <summary>
    /// Interaction logic for ExchangeBrickRestore.xaml
    /// </summary>
    public partial class ExchangeBrickRestore : System.Windows.Controls.UserControl
    {
        public ExchangeBrickRestore()
        {
            InitializeComponent();
            this.DataContext = BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM;
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only ExchangeBrickLevelModel nodes count. Other node types or null leave the
            // selection as it is, and the handler skips assigning an item that is already
            // selected.
            if ((e.NewValue is ExchangeBrickLevelModel) && (e.NewValue as ExchangeBrickLevelModel) != BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM.ExchangeBrickLevelSelectedItem)
            {
                BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM.ExchangeBrickLevelSelectedItem = e.NewValue as ExchangeBrickLevelModel;
            }
        }


    }
}
