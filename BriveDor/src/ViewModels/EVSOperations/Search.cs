/*
 * Finds the VM backups under one folder of the online account or the local backup, either live or
 * in a snapshot, through the engine. The constructor fixes the target kind and machine.
 * SearchSelectedVms fills a GlobalOperation with its own args, output, error and terminate files
 * and collects each engine record into a list. It runs the engine off the calling thread and then
 * raises OnsearchTaskCompletedEvent with that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using TreeControls.Tree;

namespace BriveDor.ViewModels.EVSOperations
{
	/// <summary>
	/// Searches a folder of the account (or of its snapshot) through the engine and hands the
	/// items found to OnsearchTaskCompletedEvent once per search.
	/// </summary>
	public class Search
	{
		/// <summary>Where the search runs: the online account or the local (express) backup.</summary>
		public enum SearchType
		{
			Account,
			Local
		}

		public delegate void SearchTaskCompletedHandler(List<TreeDetails> details);

		public event SearchTaskCompletedHandler OnsearchTaskCompletedEvent;

		private readonly SearchType type;

		private readonly ComboBoxItemDeviceID machine;

		private readonly Util objUtil;

		public Search(SearchType searchType, ComboBoxItemDeviceID selectedMachine)
		{
			type = searchType;
			machine = selectedMachine;
			GlobalOperation globalOperation = new GlobalOperation();
			objUtil = new Util(globalOperation.sLogPath, globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		}

		/// <summary>
		/// Finds the VM backups (their backup.ini) under path; the items found, with their full
		/// paths, go to OnsearchTaskCompletedEvent, also an empty list when the search fails.
		/// </summary>
		public async Task SearchSelectedVms(string path, bool isSnapshot)
		{
			List<TreeDetails> found = new List<TreeDetails>();
			try
			{
				GlobalOperation globalOp = new GlobalOperation();
				GlobalType.SearchMethods strucSearch = default(GlobalType.SearchMethods);
				ExecuteThread executeThread = new ExecuteThread();
				globalOp.OpType = "search";
				globalOp.sLocalTemp = Util.CurrentUser(globalOp.sAppPath) + "\\IDTEMP";
				// A local search passes the machine's ServerRoot as the device ID, an online
				// search its DeviceID, and no machine gives an empty ID.
				globalOp.deviceID = machine == null ? string.Empty : (type == SearchType.Local ? machine.ServerRoot : machine.DeviceID);
				globalOp.bIsLocalBackup = type == SearchType.Local;
				objUtil.VerifyAndReassignFileName(globalOp.sAppPath, "Search_Args", ".txt", out var sFile);
				globalOp.sArgsFile = sFile;
				objUtil.VerifyAndReassignFileName(globalOp.sAppPath, "OutputFile_Search", ".txt", out sFile);
				globalOp.sOutputLog = sFile;
				objUtil.VerifyAndReassignFileName(globalOp.sAppPath, "ErrortFile_Search", ".txt", out sFile);
				globalOp.sErrorLog = sFile;
				objUtil.VerifyAndReassignFileName(globalOp.sAppPath, "search_term_" + Util.CurrentUser(globalOp.sAppPath), ".txt", out sFile);
				globalOp.sTerminateFile = sFile;
				globalOp.nTotRetryCount = 4;
				// Trailing slashes are trimmed first, so "/VMs/" gives "/VMs/backup.ini" and "/"
				// gives "/backup.ini".
				globalOp.sSourcePath = path.TrimEnd('/') + "/backup.ini";
				// Exactly one of the two modes is set: a snapshot search uses the snapshot mode
				// instead of the plain search.
				strucSearch.search = !isSnapshot;
				strucSearch.Snapshot = isSnapshot;
				globalOp.IsSnapShotRestore = isSnapshot;
				// Records without an fname attribute are skipped; the list filled here is the one
				// handed to the event at the end.
				executeThread.AuthListOutputReceived += record =>
				{
					string name = Util.GetAttributeValue(" fname=\"", record);
					if (!string.IsNullOrEmpty(name))
					{
						name = System.Net.WebUtility.HtmlDecode(name);
						// For example, "/VMs/web01/backup.ini" gives the Name "backup.ini". A name
						// with no slash stays whole, because LastIndexOf returns -1.
						found.Add(new TreeDetails { Name = name.Substring(name.LastIndexOf('/') + 1), FullPath = name, ResType = TreeDetails.ResourceType.File });
					}
				};
				// Engine errors are only logged, and the items collected so far are still
				// delivered.
				TaskResults results = await Task.Run(() => executeThread.ThreadInterfaceAsync(globalOp, strucSearch, default(GlobalType.RenameDetail)));
				if (!string.IsNullOrEmpty(results.errors))
				{
					objUtil.Write_UITrace("Search.SearchSelectedVms: " + results.errors);
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Search.SearchSelectedVms: " + ex.Message);
			}
			// Also raised after an exception, with an empty or partial list.
			OnsearchTaskCompletedEvent?.Invoke(found);
		}
	}
}
