/*
 * Loads the version list of one file into an ObservableCollection that the caller passed in and
 * may be showing. cont_VersionHistory sets up a GlobalOperation for a "versions" request by
 * choosing args, output, error and terminate file names. For portable applications or local
 * backups, it also derives a destination and can resolve the source through a local database
 * search. It then runs ExecuteThread.ThreadInterfaceAsync on the thread pool. On success it raises
 * IsVersionLoadCompleted, then clears the collection and adds one VersionClass for each
 * self-closing XML line of output; otherwise it raises IsVersionLoadCompletedWitherror. Both
 * events are invoked directly, so handlers must be attached before the call.
 */
using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent.LDB;
using IDComponent.Utility;
using AttributeDetails = Client.Utility.AttributeDetails;
using BriveDor.ViewModels.Utility;
using IxteZo.RestoreModel;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BriveDor.ViewModels.EVSOperations
{
	public class VersionHistory
	{
		public delegate void IsVersionLoadComplete(string val);

		public delegate void IsVersionLoadCompleteWitherror();

		/// <summary>
		/// Refers to the caller's collection object, so Clear and Add here change the list the
		/// caller holds.
		/// </summary>
		private ObservableCollection<VersionClass> _versions;

		private string m_VersionPath;

		private EVSGlobals objGlobal;

		private Util objUtil;

		public event IsVersionLoadComplete IsVersionLoadCompleted;

		public event IsVersionLoadCompleteWitherror IsVersionLoadCompletedWitherror;

		public VersionHistory(ref ObservableCollection<VersionClass> VersionCollection, string path, EVSGlobals objGlobalParam)
		{
			objGlobal = objGlobalParam;
			_versions = VersionCollection;
			m_VersionPath = path;
			GlobalOperation globalOperation = new GlobalOperation();
			objUtil = new Util(globalOperation.sLogPath, globalOperation.sEXEPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
		}

		/// <summary>
		/// Being async void, the method returns to the caller at the await, and completion is
		/// reported only through the two events. Exceptions on either side of the await end up in
		/// the catch below.
		/// </summary>
		public async void cont_VersionHistory(bool bIsLocalBkp, string deviceID, bool isTrash)
		{
			GlobalType.SearchMethods strucSearch = default(GlobalType.SearchMethods);
			GlobalType.RenameDetail strucRename = default(GlobalType.RenameDetail);
			GlobalOperation m_GlobalOp = new GlobalOperation();
			AttributeDetails m_XMLAttribs = new AttributeDetails();
			Parser parser = new Parser();
			EVSLDBOPerations objLDBOPer = null;
			Thread ThSearch = null;
			string sProData = string.Empty;
			string sAPP_PATH = string.Empty;
			ExecuteThread m_threadExecute = new ExecuteThread();
			try
			{
				objUtil.Write_UITrace("VersionHistory.cont_VersisonHistory: ");
				m_GlobalOp.OpType = "versions";
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "Version_args", ".txt", out var sFile);
				m_GlobalOp.sArgsFile = sFile;
				m_GlobalOp.deviceID = deviceID;
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "OutputFile_Version", ".txt", out sFile);
				m_GlobalOp.sOutputLog = sFile;
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "ErrortFile_Version", ".txt", out sFile);
				m_GlobalOp.sErrorLog = sFile;
				m_GlobalOp.sSourcePath = m_VersionPath;
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "version_term_" + Util.CurrentUser(m_GlobalOp.sAppPath), ".txt", out sFile);
				m_GlobalOp.sTerminateFile = sFile;
				m_GlobalOp.nTotRetryCount = 4;
				if (isTrash)
				{
					strucSearch.Trash = true;
				}
				// Taken when IDRIVEAPPLICATION is 2 or 3, or when the request is for a local
				// backup.
				if (((UserDetails.IDRIVEAPPLICATION == 2) | (UserDetails.IDRIVEAPPLICATION == 3)) || bIsLocalBkp)
				{
					m_VersionPath = m_VersionPath.Replace('/', '\\');
					// The search starts at index 1 so a leading separator is skipped. For
					// "\Docs\a.txt", firstSeparator is 5, sPath is "Docs" and the destination ends
					// in "\Docs\". A path with no later separator uses the whole trimmed path.
					int firstSeparator = m_VersionPath.IndexOf('\\', 1);
					string sPath;
					if (firstSeparator > 0)
					{
						sPath = m_VersionPath.Substring(0, firstSeparator).Trim('\\');
					}
					else
					{
						sPath = m_VersionPath.Trim('\\');
					}
					m_GlobalOp.sDestPath = objUtil.GetPortablePath(m_GlobalOp.sAppPath) + m_GlobalOp.sUsername + "\\" + sPath + "\\";
					m_GlobalOp.nPortable = UserDetails.IDRIVEAPPLICATION;
					objUtil.ReadUserProfile(m_GlobalOp.sAppPath + m_GlobalOp.sUsername + "\\", "", "", "ENCPATH", ref sAPP_PATH);
					// When ENCPATH is empty or "1", the source path is looked up through the local
					// database search below instead of being used as given.
					if (string.IsNullOrEmpty(sAPP_PATH) || sAPP_PATH.Equals("1"))
					{
						int lastSeparator = -1;
						objLDBOPer = PortableEVSLDBOPerations.GetPortableLDBObject(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath, Util.CurrentUser(m_GlobalOp.sAppPath), objUtil.GetPortableDrive(objUtil.APPDATA_PATH));
						strucSearch.delete = true;
						strucSearch.nMaxLimit = 3L;
						// Splits the path into the last segment and its parent folder. For
						// "\Docs\a.txt", the segment is "a.txt" and the parent "\Docs\" is
						// converted with ConvertToUnixPath.
						lastSeparator = m_VersionPath.LastIndexOf("\\");
						if (lastSeparator >= 0)
						{
							sProData = m_VersionPath.Substring(lastSeparator + 1);
							sAPP_PATH = m_VersionPath.Substring(0, lastSeparator + 1);
							sAPP_PATH = Util.ConvertToUnixPath(sAPP_PATH);
						}
						// The search runs on its own thread while this thread pumps window
						// messages every 2 ms, so the search result file is read only after the
						// search has finished.
						ThSearch = new Thread(delegate()
						{
							objLDBOPer.DB_GetDatabaseOperations(m_GlobalOp.sAppPath, m_GlobalOp.sUsername, sAPP_PATH, "search_term.txt", m_GlobalOp.sLocalTemp, m_GlobalOp.sAppPath + m_GlobalOp.sLocalTemp + "\\OutFile_Search.txt", "\"'" + sProData + "'\"", "search", m_GlobalOp.sPortablePath, strucSearch);
						});
						ThSearch.Start();
						while (ThSearch.IsAlive)
						{
							Thread.Sleep(2);
							Application.DoEvents();
						}
						objUtil.Read_File(m_GlobalOp.sAppPath + Util.CurrentUser(m_GlobalOp.sAppPath) + "\\IDTEMP\\", "OutFile_Search.txt", ref sProData);
						SecureFile.Delete(m_GlobalOp.sAppPath + Util.CurrentUser(m_GlobalOp.sAppPath) + "\\IDTEMP\\OutFile_Search.txt");
						m_GlobalOp.sPortablePath = objUtil.GetPortablePath(m_GlobalOp.sAppPath) + m_GlobalOp.sUsername + "\\";
						if (!string.IsNullOrEmpty(sProData))
						{
							// The first character of the search result is dropped before appending
							// it to the portable path; an empty result leaves sSourcePath as the
							// original path.
							m_GlobalOp.sSourcePath = m_GlobalOp.sPortablePath + sProData.Substring(1);
						}
						// The search flags are reset so the version request that follows does not
						// carry the delete flag and the limit of 3 set for the search.
						sProData = string.Empty;
						strucSearch.delete = false;
						strucSearch.nMaxLimit = 0L;
					}
					m_GlobalOp.bIsLocalBackup = bIsLocalBkp;
				}
				TaskResults results = await Task.Run(() => m_threadExecute.ThreadInterfaceAsync(m_GlobalOp, strucSearch, strucRename));
				// Success needs both the executed flag and an empty error text; anything else is
				// logged when errors is non-empty and then reported through the error event.
				if (results.isExecuted && string.IsNullOrEmpty(results.errors))
				{
					// Handlers run before the output is read, so at that moment the collection
					// still holds the previous entries.
					IsVersionLoadCompleted(m_VersionPath);
					string strOutput = "";
					objUtil.ReadUTF8file(m_GlobalOp.sAppPath + "\\" + m_GlobalOp.sLocalTemp + "\\", m_threadExecute.sOutData, ref strOutput, 0);
					// The list is cleared even when the output is empty, which leaves it empty.
					ClearItemsFromListView();
					if (strOutput != "")
					{
						AddtoListView(strOutput, parser, m_XMLAttribs, m_GlobalOp);
					}
					return;
				}
				if (results.errors != "")
				{
					objUtil.Write_UITrace(results.errors);
				}
				IsVersionLoadCompletedWitherror();
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in VersionHistory.cont_VersisonHistory: " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// Splitting on both '\n' and '\r' yields empty entries for CRLF line ends, and those are
		/// skipped. Output with no line break gives one entry, fails the length check, and adds
		/// nothing. Only lines that start with "&lt;" and end with "/&gt;" are parsed.
		/// </summary>
		private bool AddtoListView(string strData, Parser xmlparser, AttributeDetails m_XMLAttribs, GlobalOperation m_GlobalOp)
		{
			string[] array = null;
			string text = "";
			try
			{
				array = strData.Split('\n', '\r');
				if (array.Length >= 2)
				{
					for (long num = 0L; num < array.Length; num++)
					{
						if (array[num] != "")
						{
							text = array[num];
							if (text.StartsWith("<") && text.EndsWith("/>"))
							{
								// The same attribute object is refilled by reference for each
								// line, and its values are copied into a new row right away.
								xmlparser.XMLParser(m_GlobalOp, text, ref m_XMLAttribs, "");
								AddingItemsToListView(m_XMLAttribs);
							}
						}
					}
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in VersionHistory.AddtoListView: " + ex.Message);
				return false;
			}
		}

		public void ClearItemsFromListView()
		{
			try
			{
				_versions.Clear();
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in VersionHistory.ClearItemsFromListView: " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// A conversion failure, such as a non-numeric version, is logged and skips only that row;
		/// the other rows are still added.
		/// </summary>
		public void AddingItemsToListView(AttributeDetails arrItem)
		{
			try
			{
				VersionClass item = new VersionClass
				{
					Version = Convert.ToInt32(arrItem.fVersion),
					Size = FormatSize(arrItem.fSize),
					dttime = arrItem.fMod_Time,
					Wlib = arrItem.wlib
				};
				_versions.Add(item);
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in VersionHistory.AddingItemsToListView: " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// The size text is converted with ConvertToType, parsed as a long and formatted; any
		/// failure is logged and "0" is returned.
		/// </summary>
		private string FormatSize(string bytes)
		{
			try
			{
				GlobalOperation globalOperation = new GlobalOperation();
				return Util.FormatSize(long.Parse(Util.ConvertToType("int64", bytes))).ToString();
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in VersionHistory.FormatSize: " + ex.Message.ToString());
				return "0";
			}
		}
	}
}
