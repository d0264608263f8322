/*
 * Hosts the settings view with its own SettingsViewModel and checks the General tab at startup.
 * When the view model raises SetFocusEvent, it puts the last row of the exclusion grid into edit
 * mode.
 */
using BriveDor.ViewModels.Settings;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Settings
{
    public partial class SettingsMainControl : UserControl
    {
        SettingsViewModel vm;

        public bool IsMappedDrivesRequired
        {
            get { return (bool)this.GetValue(IsMappedDrivesRequiredProperty); }
            set { this.SetValue(IsMappedDrivesRequiredProperty, value); }
        }
        public static readonly DependencyProperty IsMappedDrivesRequiredProperty = DependencyProperty.Register(
      "IsMappedDrivesRequired", typeof(bool), typeof(SettingsMainControl), new FrameworkPropertyMetadata(false));

        public SettingsMainControl()
        {
            InitializeComponent();
            vm = new SettingsViewModel();
            this.DataContext = vm;
            this.GeneralTab.IsChecked = true;
            vm.SetFocusEvent += Vm_SetFocusEvent;
        }

        private void Vm_SetFocusEvent()
        {
            DataGrid grid = exclusionControl.excludeGridControl;
            // Cell selection is on only long enough to set CurrentCell and begin editing, then
            // full-row selection is restored.
            grid.SelectionUnit = DataGridSelectionUnit.Cell;
            // Expects at least one item and one column: with 3 rows, item index 2 in column 0 is
            // edited.
            grid.CurrentCell = new DataGridCellInfo(grid.Items[grid.Items.Count - 1], grid.Columns[0]);
            grid.BeginEdit();
            grid.SelectionUnit = DataGridSelectionUnit.FullRow;
        }
    }
}
