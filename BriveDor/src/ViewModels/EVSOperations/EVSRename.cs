using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent.Utility;
using System;
using TreeControls.Tree;

namespace BriveDor.ViewModels.EVSOperations
{
	/// <summary>
	/// Renames one item of a non-dedup account (online or local backup) through the engine:
	/// the old path is the node's, the new one the same folder with the new name.
	/// </summary>
	public class EVSRename
	{
		private string newName;

		private bool isLocal;

		private Util objUtil;

		public EVSRename(ref TreeList tree, string name, bool bIsLocal)
		{
			newName = name;
			isLocal = bIsLocal;
			GlobalOperation globalOperation = new GlobalOperation();
			objUtil = new Util(globalOperation.sLogPath, globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		}

		/// <summary>True when the engine renamed the node's item.</summary>
		public bool cont_Rename(TreeNode node)
		{
			try
			{
				if (node == null || node.Tag == null)
				{
					return false;
				}
				string oldPath = node.Tag.FullPath;
				int slash = oldPath.TrimEnd('/').LastIndexOf('/');
				GlobalType.RenameDetail strucRename = default(GlobalType.RenameDetail);
				strucRename.sOldName = oldPath;
				strucRename.sNewName = (slash >= 0 ? oldPath.Substring(0, slash + 1) : "/") + newName;
				GlobalOperation globalOp = new GlobalOperation();
				globalOp.PrepareOperation(objUtil, "rename", "Rename");
				globalOp.sSourcePath = oldPath;
				globalOp.bIsLocalBackup = isLocal;
				TaskResults results = new ExecuteThread().ThreadInterfaceAsync(globalOp, default(GlobalType.SearchMethods), strucRename).GetAwaiter().GetResult();
				if (!results.isExecuted || !string.IsNullOrEmpty(results.errors))
				{
					objUtil.Write_UITrace("EVSRename.cont_Rename: " + results.errors);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in EVSRename.cont_Rename: " + ex.Message);
				return false;
			}
		}
	}
}
