/*
 * Binds the SharePoint restore view to MSSharePointServerRestoreVM. Whenever that view model
 * raises SharePointRestoreSourceTreeContent, the view copies the current selections of its two
 * trees into the view model.
 */
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.MS_SharePoint
{
    /// <summary>
    /// Interaction logic for MsSharePointRestore.xaml
    /// </summary>
    public partial class MsSharePointRestore : UserControl
    {
        public MSSharePointServerRestoreViewModel ServerRestore { get; set; }

        public MsSharePointRestore()
        {
            InitializeComponent();
            this.DataContext = MSSharePointControlViewModel.GetInstance.MSSharePointServerRestoreVM;
            ServerRestore = MSSharePointControlViewModel.GetInstance.MSSharePointServerRestoreVM;
            ServerRestore.SharePointRestoreSourceTreeContent += MSSharePointServerRestoreVM_SharePointRestoreSourceTreeContent;
        }

        private void MSSharePointServerRestoreVM_SharePointRestoreSourceTreeContent(object sender, EventArgs e)
        {
            try
            {
                // The source tree feeds LocalSelectedSharePointWebsite and the destination tree
                // feeds OnlineSelectedSharePointWebsite. The as cast leaves a property null when
                // nothing is selected or the item is not an MSSharePointModel.
                ServerRestore.LocalSelectedSharePointWebsite = sourceNodetree.SelectedItem as BriveDor.ViewModels.ServerBackup.MSSharePointModel;
                ServerRestore.OnlineSelectedSharePointWebsite = destNodetree.SelectedItem as BriveDor.ViewModels.ServerBackup.MSSharePointModel;
            }
            catch (Exception ex)
            {
                ServerRestore.ObjUtil.Write_UITrace("Error in MsSharePointRestore.MSSharePointServerRestoreVM_SharePointRestoreSourceTreeContent" + ex.ToString());
            }
        }
    }
}
