using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TreeControls.Tree;

namespace BriveDor.ViewModels.EVSOperations
{
	/// <summary>
	/// Lists one folder of the account (online, local, wimlib, snapshot or trash) through the
	/// engine and hands the items, sorted by the caller, to the restore tree under the parent node.
	/// </summary>
	public class AuthList
	{
		public delegate void AuthlistCompletedHandler();

		public delegate void TreeClearEvent();

		public delegate List<TreeDetails> SortRestoreTreeItems(List<TreeDetails> items);

		public event AuthlistCompletedHandler AuthlistCompleted;

		public event TreeClearEvent TreeClearEventRaise;

		public event SortRestoreTreeItems SortRestoreTreeItemsEvent;

		/// <summary>Set for the snapshot tree: the listing is of the account on that date.</summary>
		public EVSSnapshot snapShotDetails;

		/// <summary>The items of the last listing.</summary>
		public List<TreeDetails> lstfileitems = new List<TreeDetails>();

		private ComboBoxItemDeviceID machine;

		private TreeList treeList;

		private TreeNode parentNode;

		private string timestamp;

		private BackupSetType wimRestoreOption;

		private Util objUtil;

		/// <summary>
		/// A null tree or parent lists only: the items then reach the caller through
		/// SortRestoreTreeItemsEvent alone.
		/// </summary>
		public AuthList(ComboBoxItemDeviceID selectedMachine, TreeList tree, TreeNode parent, string wimTimestamp, BackupSetType wimOption = default(BackupSetType))
		{
			machine = selectedMachine;
			treeList = tree;
			parentNode = parent;
			timestamp = wimTimestamp;
			wimRestoreOption = wimOption;
			GlobalOperation globalOperation = new GlobalOperation();
			objUtil = new Util(globalOperation.sLogPath, globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		}

		/// <summary>
		/// Runs the engine's listing of path and then raises AuthlistCompleted, also when the
		/// listing fails.
		/// </summary>
		public async void GetAuthlistData(AuthListType restoreType, string path)
		{
			GlobalOperation globalOp = new GlobalOperation();
			GlobalType.SearchMethods strucSearch = default(GlobalType.SearchMethods);
			ExecuteThread executeThread = new ExecuteThread();
			List<TreeDetails> items = new List<TreeDetails>();
			try
			{
				globalOp.PrepareOperation(objUtil, "authlist", "Authlist");
				globalOp.deviceID = (machine == null) ? string.Empty : machine.DeviceID;
				objUtil.VerifyAndReassignFileName(globalOp.sAppPath, "authlist_term_" + Util.CurrentUser(globalOp.sAppPath), ".txt", out globalOp.sTerminateFile);
				globalOp.sSourcePath = path;
				globalOp.bIsLocalBackup = restoreType == AuthListType.LocalTreeview || restoreType == AuthListType.WimlibLocalTreeview;
				globalOp.bIsWimlibBackup = restoreType == AuthListType.WimlibLocalTreeview;
				globalOp.Wim_Version = timestamp;
				globalOp.WimRestoreType = wimRestoreOption;
				strucSearch.Trash = restoreType == AuthListType.TrashTreeview;
				strucSearch.Snapshot = snapShotDetails != null;
				globalOp.IsSnapShotRestore = strucSearch.Snapshot;
				string folder = path.EndsWith("/") ? path : path + "/";
				executeThread.AuthListOutputReceived += record =>
				{
					TreeDetails item = ToTreeDetails(record, folder);
					if (item != null)
					{
						items.Add(item);
					}
				};
				TaskResults results = await Task.Run(() => executeThread.ThreadInterfaceAsync(globalOp, strucSearch, default(GlobalType.RenameDetail)));
				if (!string.IsNullOrEmpty(results.errors))
				{
					objUtil.Write_UITrace("AuthList.GetAuthlistData: " + results.errors);
				}
				SetChildren(items);
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in AuthList.GetAuthlistData: " + ex.Message);
			}
			AuthlistCompleted?.Invoke();
		}

		/// <summary>
		/// One engine record ("restype" D or F, "fname", "size", "mod_time", "ver") as a tree item;
		/// records of other kinds give null.
		/// </summary>
		private static TreeDetails ToTreeDetails(string record, string folder)
		{
			string resType = Util.GetAttributeValue(" restype=\"", record);
			string name = Util.GetAttributeValue(" fname=\"", record);
			if (string.IsNullOrEmpty(name) || (resType != "D" && resType != "F"))
			{
				return null;
			}
			name = System.Net.WebUtility.HtmlDecode(name);
			string size = Util.GetAttributeValue(" size=\"", record);
			long bytes;
			return new TreeDetails
			{
				Name = name,
				FullPath = folder + name,
				ResType = resType == "D" ? TreeDetails.ResourceType.Directory : TreeDetails.ResourceType.File,
				Size = size,
				FormattedSize = long.TryParse(size, NumberStyles.Integer, CultureInfo.InvariantCulture, out bytes) ? Util.FormatSize(bytes).ToString() : string.Empty,
				ModifiedDate = Util.GetAttributeValue(" mod_time=\"", record),
				Version = Util.GetAttributeValue(" ver=\"", record),
				Wlib = Util.GetAttributeValue(" wlib=\"", record)
			};
		}

		/// <summary>
		/// Hands the items through the caller's sort and puts them under the parent node.
		/// </summary>
		public void SetChildren(List<TreeDetails> items)
		{
			if (SortRestoreTreeItemsEvent != null)
			{
				items = SortRestoreTreeItemsEvent(items);
			}
			lstfileitems.Clear();
			lstfileitems.AddRange(items);
			if (treeList != null && parentNode != null)
			{
				treeList.Dispatcher.Invoke(() => treeList.SetChildren(parentNode, items, !string.IsNullOrEmpty(timestamp)));
			}
		}

		/// <summary>
		/// Drops the listed items and lets the tree clear itself.
		/// </summary>
		public void ClearAll()
		{
			lstfileitems.Clear();
			TreeClearEventRaise?.Invoke();
		}
	}
}
