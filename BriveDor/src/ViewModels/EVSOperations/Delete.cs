using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BriveDor.ViewModels.EVSOperations
{
	/// <summary>What a delete removes: items of a restore tree (they go to the trash) or items of the trash.</summary>
	public enum DeleteType
	{
		RestoreDelete,
		TrashDelete
	}

	/// <summary>
	/// Deletes account items through the engine and tells the outcome through
	/// RestoreDeleteSuccessEvent.
	/// </summary>
	public class Delete
	{
		public delegate void RestoreDeleteSuccess(bool isSuccess);

		public event RestoreDeleteSuccess RestoreDeleteSuccessEvent;

		private ComboBoxItemDeviceID machine;

		private AuthListType listType;

		private Util objUtil;

		public Delete(ComboBoxItemDeviceID selectedMachine, AuthListType restoreType)
		{
			machine = selectedMachine;
			listType = restoreType;
			GlobalOperation globalOperation = new GlobalOperation();
			objUtil = new Util(globalOperation.sLogPath, globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		}

		/// <summary>
		/// The items, account paths (a restore set may add ":size..." to them), go to the engine
		/// through a files-from list.
		/// </summary>
		public async Task Delete_Function(List<string> items, DeleteType deleteType)
		{
			bool isSuccess = false;
			try
			{
				GlobalOperation globalOp = new GlobalOperation();
				globalOp.PrepareOperation(objUtil, "delete", "Delete");
				globalOp.deviceID = (machine == null) ? string.Empty : machine.DeviceID;
				objUtil.VerifyAndReassignFileName(globalOp.sAppPath, "DeleteList", ".txt", out var sFile);
				globalOp.sFilesFrom = sFile;
				globalOp.sSourcePath = "/";
				globalOp.bIsLocalBackup = listType == AuthListType.LocalTreeview || listType == AuthListType.WimlibLocalTreeview;
				globalOp.bIsWimlibBackup = listType == AuthListType.WimlibLocalTreeview;
				List<string> paths = items.ConvertAll(item => item.Split(':')[0]);
				objUtil.WriteintoUTF8file(globalOp.sAppPath + globalOp.sLocalTemp + "\\", sFile, string.Join("\n", paths), true);
				GlobalType.SearchMethods strucSearch = default(GlobalType.SearchMethods);
				strucSearch.Trash = deleteType == DeleteType.TrashDelete;
				TaskResults results = await new ExecuteThread().ThreadInterfaceAsync(globalOp, strucSearch, default(GlobalType.RenameDetail));
				isSuccess = results.isExecuted && string.IsNullOrEmpty(results.errors);
				if (!isSuccess)
				{
					objUtil.Write_UITrace("Delete.Delete_Function: " + results.errors);
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Delete.Delete_Function: " + ex.Message);
			}
			RestoreDeleteSuccessEvent?.Invoke(isSuccess);
		}
	}
}
