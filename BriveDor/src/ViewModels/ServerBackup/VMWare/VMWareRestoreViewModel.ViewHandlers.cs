/*
 * Declares six public delegate types nested in the restore view model, which also implements
 * ITreeModel. They only fix the signatures that callbacks must match: three take no arguments, one
 * takes a TreeNode and two take a single bool. Nothing in this part creates or invokes them.
 */
#region References
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.Views.UserControls.Restore;
using IDComponent;
using IDComponent.Utility;
using BriveDor.Views.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using TreeControls.Tree;
using Cursors = System.Windows.Input.Cursors;
using View = System.ComponentModel.ICollectionView;
using static BriveDor.ViewModels.ServerBackup.VMWare.VMwareRestoreViewModel;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using Path = System.IO.Path;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
#endregion

namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// When several handlers are combined into one instance of this parameterless delegate,
        /// invoking it runs each one in the order it was added.
        /// </summary>
        public delegate void AddChildrenToTreeViewHandler();

        public delegate void GridViewResetHandler();

        /// <summary>
        /// The signature alone does not rule out a null TreeNode being passed.
        /// </summary>
        public delegate void GridViewColumnWidthHandler(TreeNode t);

        public delegate void SnapShotViewHandler();
        /// <summary>
        /// Outside the class this is referred to as
        /// VMwareRestoreViewModel.IsRestoreTreeLoadComplete, because it is nested.
        /// </summary>
        public delegate void IsRestoreTreeLoadComplete(bool IsRestoreCompleted);
        public delegate void IsRestoreTreeAnyItemIsChecked(bool anyItemChecked);
    }
}
