using Client.Utility;
using IDComponent.Utility;
using System;
using System.Threading.Tasks;

namespace Client.ClientEVSOperations
{
	/// <summary>
	/// Asks the engine for the size and file count of one account folder (online, local, wim
	/// image or snapshot) and hands them to ViewModelService.GetFolderSizeLoadedEvent.
	/// </summary>
	public class EVSGetFolderSize
	{
		private string folderPath;

		private EVSGlobals objGlobal;

		private bool isLocal;

		private bool isSnapshot;

		private Util objUtil;

		/// <summary>Set for a folder inside a wim image; Indexes then names the image's indexes.</summary>
		public bool IsWimFolder { get; set; }

		public string Indexes { get; set; }

		public EVSGetFolderSize(string path, EVSGlobals objGlobalParam, bool bIsLocal = false, bool bIsSnapshot = false)
		{
			folderPath = path;
			objGlobal = objGlobalParam;
			isLocal = bIsLocal;
			isSnapshot = bIsSnapshot;
			GlobalOperation globalOperation = new GlobalOperation();
			objUtil = new Util(globalOperation.sLogPath, globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		}

		/// <summary>With showResult the size is handed on also when the engine reported none ("0").</summary>
		public async Task cont_GetFolderSizeAsync(bool showResult)
		{
			await cont_GetFolderSizeAsync(showResult, null);
		}

		/// <summary>
		/// Returns the formatted size ("" when none is handed on). With a provider (an AI
		/// assistant's restore screen) the size goes back to that caller only, not to the shared
		/// folder-size event of the restore trees.
		/// </summary>
		public async Task<string> cont_GetFolderSizeAsync(bool showResult, string provider)
		{
			string size = string.Empty;
			string filesCount = string.Empty;
			try
			{
				GlobalOperation globalOp = new GlobalOperation();
				globalOp.PrepareOperation(objUtil, "getfoldersize", "FolderSize");
				globalOp.deviceID = objGlobal.DeviceId ?? string.Empty;
				globalOp.sSourcePath = folderPath;
				globalOp.bIsLocalBackup = isLocal;
				globalOp.bIsWimlibBackup = IsWimFolder;
				globalOp.Wim_Version = IsWimFolder ? Indexes : string.Empty;
				globalOp.IsSnapShotRestore = isSnapshot;
				GlobalType.SearchMethods strucSearch = default(GlobalType.SearchMethods);
				strucSearch.Snapshot = isSnapshot;
				ExecuteThread executeThread = new ExecuteThread();
				executeThread.AuthListOutputReceived += record =>
				{
					if (Util.GetAttributeValue(" op=\"", record) == "foldersize")
					{
						size = Util.GetAttributeValue(" size=\"", record);
						filesCount = Util.GetAttributeValue(" files_count=\"", record);
					}
				};
				TaskResults results = await Task.Run(() => executeThread.ThreadInterfaceAsync(globalOp, strucSearch, default(GlobalType.RenameDetail)));
				if (!string.IsNullOrEmpty(results.errors))
				{
					objUtil.Write_UITrace("EVSGetFolderSize.cont_GetFolderSizeAsync: " + results.errors);
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in EVSGetFolderSize.cont_GetFolderSizeAsync: " + ex.Message);
			}
			if (showResult || !string.IsNullOrEmpty(size))
			{
				long bytes;
				string formatted = long.TryParse(size, out bytes) ? Util.FormatSize(bytes) : "0";
				if (provider == null)
					BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.RaiseFolderSizeLoaded(folderPath, formatted, string.IsNullOrEmpty(filesCount) ? "0" : filesCount);
				return formatted;
			}
			return string.Empty;
		}
	}
}
