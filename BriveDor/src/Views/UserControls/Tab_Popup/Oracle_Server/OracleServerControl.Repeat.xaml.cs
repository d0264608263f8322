/*
 * Hosts the Oracle tab; DataContext is set before InitializeComponent, so XAML bindings resolve
 * against OracleServerControlViewModel.GetInstance when they are first created.
 */
using BriveDorOnline;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BriveDor.ViewModels.ServerBackup.Oracle_Server;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
	/// <summary>
	/// Interaction logic for OracleServerControl.xaml
	/// </summary>
	public partial class OracleServerControl : UserControl
	{
		public OracleServerControl()
		{
			this.DataContext = OracleServerControlViewModel.GetInstance;
			this.InitializeComponent();
		}
	}
}
