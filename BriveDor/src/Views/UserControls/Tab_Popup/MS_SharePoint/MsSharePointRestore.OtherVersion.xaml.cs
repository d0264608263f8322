/*
 * Hosts the SharePoint restore view, bound to the restore view model exposed through
 * MSSharePointControlViewModel.GetInstance. When that view model raises its source-tree event, the
 * handler copies the items currently selected in the source and destination trees back into it.
 */
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using IDUserControlLib.ViewModels.BaseViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.MS_SharePoint
{
    public partial class MsSharePointRestore : UserControl
    {
        public MSSharePointServerRestoreViewModel ServerRestore { get; set; }
        public MsSharePointRestore()
        {
            InitializeComponent();
            this.DataContext = MSSharePointControlViewModel.GetInstance.MSSharePointServerRestoreVM;
            ServerRestore = MSSharePointControlViewModel.GetInstance.MSSharePointServerRestoreVM;
            // The view model pulls the current tree selections on demand by raising this event.
            ServerRestore.SharePointRestoreSourceTreeContent += MSSharePointServerRestoreVM_SharePointRestoreSourceTreeContent;
        }

        private void MSSharePointServerRestoreVM_SharePointRestoreSourceTreeContent(object sender, EventArgs e)
        {
            try
            {
                // The 'as' cast gives null when nothing is selected or the item is not an
                // MSSharePointModel, so the property is set to null instead of throwing.
                ServerRestore.LocalSelectedSharePointWebsite = sourceNodetree.SelectedItem as MSSharePointModel;
                ServerRestore.OnlineSelectedSharePointWebsite = destNodetree.SelectedItem as MSSharePointModel;
            }
            catch(Exception eobj)
            {
                ((CommonProperties)ServerRestore).ObjUtil.Write_UITrace("Error in MsSharePointRestore.MSSharePointServerRestoreVM_SharePointRestoreSourceTreeContent" + eobj.ToString());
            }
        }
    }
}
