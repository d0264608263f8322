/*
 * Fetches the user's storage quota through a background worker, parses the reply and turns used
 * and total byte counts into a display string and a percentage. GetQuota fills a GlobalOperation
 * with the current user's credentials and per-user work file names. It picks a plain or a
 * file-based quota request from the minutes elapsed since a stored time stamp, runs the worker on
 * a thread pool task, then reads its output file and passes the text to XMLParsing. XMLParsing
 * extracts the values, saves them into the per-user profile, and calls CalculateandDisplayQuota
 * and WriteQuotaToINI. When the reply lacks the expected markers, QuatoFromFile rebuilds the
 * display from values saved by earlier runs.
 */
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Threading.Tasks;

namespace BriveDor.ViewModels.EVSOperations
{
	/// <summary>
	/// One instance carries a whole GetQuota call, because XMLParsing sets bQuotaSuccess and
	/// CalculateandDisplayQuota later reads it and fills QuotaPercentage on the same object.
	/// </summary>
	public class Quota
	{
		/// <summary>
		/// Set to true only when XMLParsing finds the markers of a good reply; nothing here sets it
		/// back to false, so it stays true for the rest of the instance's life.
		/// </summary>
		private bool bQuotaSuccess;
		private Util objUtil;
		private string IBCOMMON = string.Empty;
		private string IBWINIDRIVEINI = string.Empty;
		private string IBWINSERVERINI = string.Empty;
		private string ELMERAIDRIVE = string.Empty;
		/// <summary>
		/// Rewritten at the end of every CalculateandDisplayQuota pass as a whole number followed
		/// by "%", for example "20%"; it stays empty when no calculation ran, as on QuatoFromFile's
		/// prompt branch.
		/// </summary>
		public string QuotaPercentage = string.Empty;
		/// <summary>
		/// Scratch holder for a localized string before the code swaps in a built-in fallback when
		/// the lookup comes back empty.
		/// </summary>
		private string strResourceValue = string.Empty;

		public Quota()
		{
			IBCOMMON = "IBCOMMON";
			// The ini file names and the section name come from the resource dictionary; every
			// profile read and write below is addressed by these three values.
			IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
			IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
			ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
			// Util is built from the user data present at construction, so a later change of user
			// needs a new Quota instance.
			objUtil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, CurrentUserData.ProfileName);

		}

		/// <summary>
		/// Returns the parsed display string on success, "Refresh Quota" when the worker's error
		/// matches the localized key, and an empty string for any other failure; an exception is
		/// logged and returns whatever tempQuota held by then.
		/// </summary>
		public async Task<string> GetQuota(bool quotafromfile)
		{
			string tempQuota = string.Empty;
			string fileName = string.Empty;
			try
			{
				// The object is not kept; only its construction has any effect here.
				new Client.Utility.Parser();
				Client.ClientEVSOperations.ExecuteThread m_threadExecute = new Client.ClientEVSOperations.ExecuteThread();
				
				Client.Utility.GlobalOperation m_GlobalOp = new Client.Utility.GlobalOperation();

				m_GlobalOp.sUsername = CurrentUserData.Username;
				m_GlobalOp.sPassword = CurrentUserData.Password;
				m_GlobalOp.sPvtKey = CurrentUserData.PrivateKey;
				m_GlobalOp.sAppPath = CurrentUserData.AppPath;
				m_GlobalOp.sEXEPath = CurrentUserData.ExePath;

				#region *** Start SPB thread for quota - temporarily using TTL,need to be developed specifically for quota ***

				// VS1-6390 -- Get Quota Time from win_brivedor.ini file, 
				// if it is qreater than five mimutes and success then change GET QUTA to GET QUOTAFROM
				if (!quotafromfile)
				{
					m_GlobalOp.OpType = "getquota";
				}
				else
				{
					double minetesdfference = -1;
					// A result of 0 means no usable stamp existed (one has just been written) or
					// reading failed, and it forces the file-based request. Example: a stamp of
					// 10:00:00 read at 10:03:30 gives 3.5, so the plain request runs; read at
					// 10:06:00 it gives 6, so the file-based request runs.
					minetesdfference = GetQuotafromTimeDifferent(m_GlobalOp.sUsername, objUtil, m_GlobalOp);
					if (minetesdfference >= 5.0 || minetesdfference == 0)
					{
						// 0+- shows that difference last quotafrom file is 5+ and file doens't exist
						// then use quotafrom
						m_GlobalOp.OpType = "getquotafrom";
						objUtil.Write_UITrace("--quota-fromfile will be executed");

						// The stamp is month/day/year/hour/minute/second, with month and day
						// zero-padded and the time parts unpadded; GetQuotafromTimeDifferent
						// splits on "/" and reads the parts back in this order.
						string tempDateTime = DateTime.Now.Month.ToString("00") + "/" + DateTime.Now.Day.ToString("00") + "/" 
							+ DateTime.Now.Year.ToString("0000") + "/" + DateTime.Now.Hour.ToString() 
							+ "/" + DateTime.Now.Minute.ToString() + "/" + DateTime.Now.Second.ToString();

                        objUtil.WriteUserProfile(m_GlobalOp.sAppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, m_GlobalOp.sUsername + "_QuotaFrom", tempDateTime);
					}
					else
					{
						//Last Quotafrom executed 5 minutes ago so, get-quota will be executed
						quotafromfile = false;
						// quotafromfile is reset so that XMLParsing, which picks its reply format
						// from this flag, parses a plain quota reply.
						m_GlobalOp.OpType = "getquota";
						objUtil.Write_UITrace("--get-quota will be executed");
					}
				}

				// Each work file name is resolved under the app path and stored on the operation;
				// fileName is cleared before each later reuse as an out argument.
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "Quota_Args", ".txt", out fileName);
				m_GlobalOp.sArgsFile = fileName;

				m_GlobalOp.nTotRetryCount = 4;
				m_GlobalOp.pWinProcess = System.Diagnostics.Process.GetCurrentProcess();

				fileName = "";
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "GetQuota_term_" + Util.CurrentUser(m_GlobalOp.sAppPath), ".txt", out fileName);
				m_GlobalOp.sTerminateFile = fileName;

				// sLocalTemp is relative; the output file is later looked up under sAppPath joined
				// with it.
				m_GlobalOp.sLocalTemp = Util.CurrentUser(m_GlobalOp.sAppPath) + "\\IDTEMP";
				fileName = "";
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "OutputFile_GetQuota", ".txt", out fileName);
				m_GlobalOp.sOutputLog = fileName;

				fileName = "";
				objUtil.VerifyAndReassignFileName(m_GlobalOp.sAppPath, "ErrorFile_GetQuota", ".txt", out fileName);
				m_GlobalOp.sErrorLog = fileName;

				objUtil.Write_UITrace("Sent Quota Request to Thread");
				// Task.Run keeps the worker call off the awaiting caller's thread; the search and
				// rename objects passed in are new, default instances.
				var results = await Task.Run(() =>
				{
					IDComponent.Utility.GlobalType.SearchMethods objSearch = new IDComponent.Utility.GlobalType.SearchMethods();
					IDComponent.Utility.GlobalType.RenameDetail objrename = new IDComponent.Utility.GlobalType.RenameDetail();

					return m_threadExecute.ThreadInterfaceAsync(m_GlobalOp, objSearch, objrename, false);
				});

				// Success needs both the executed flag and empty error text; the output file named
				// by the worker's sOutData is then read, and an unreadable or empty file leaves
				// tempQuota empty while the retry keys below are still reset.
				if (results.isExecuted == true && string.IsNullOrEmpty(results.errors))
				{
					objUtil.Write_UITrace("Got Quota Result from thread successfully without errors");
					string sInData = "";
					BriveDor.ViewModels.Utility.AttributeDetails attribs = new BriveDor.ViewModels.Utility.AttributeDetails();
					if (objUtil.ReadUTF8file(m_GlobalOp.sAppPath + "\\" + m_GlobalOp.sLocalTemp + "\\", m_threadExecute.sOutData, ref sInData) && sInData != "")
					{
						 tempQuota = this.XMLParsing(m_GlobalOp, objUtil, sInData, ref attribs, quotafromfile);
						 objUtil.Write_UITrace("GetQuota Parsing output: " + tempQuota);
					}

					// After a successful call the PTRY_ and PTRYTIME_ keys for this user are reset
					// to "0" and empty under the log path.
					objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "PTRY_" + m_GlobalOp.sUsername, "0");
					objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "PTRYTIME_" + m_GlobalOp.sUsername, "");//use to retry for 3 retries per Password
					return tempQuota;
				}
				// VS1-17746: Change used space to 0 in BriveDor 360 and logout when changed private key from preferences->account->change private key
				else if (results.errors.ToLowerInvariant() == LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"))
				{
					// Only the worker's error text is lowercased before the comparison, so a match
					// needs the localized string to be lowercase as well.
					ViewModelService.Instance.IsPrivateKeyAuthenticationFailed = true;
					return "Refresh Quota";
				}
				#endregion *** end ***

			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Quota.GetQuota" + ex.Message);
				return tempQuota;
			}
			// Reached when the worker reports any other error or did not run.
			return string.Empty;
		}

		/// <summary>
		/// Reads one of two reply formats, chosen by bQuotafrom, by plain text search rather than
		/// an XML parser; the profile key TQUOTA written by the plain format is what the file-based
		/// format later uses as its total.
		/// </summary>
		private string XMLParsing(Client.Utility.GlobalOperation m_GlobalOp, Util objUtil, string str, ref BriveDor.ViewModels.Utility.AttributeDetails attribs, bool bQuotafrom)
		{
			string usedquota = "";
			string quotaSize = string.Empty;
			try
			{
				if (bQuotafrom == false)
				{
					// IndexOf must be greater than 0, so "SUCCESS" at the very start of the text
					// does not count as success.
					if (str.IndexOf("SUCCESS") > 0)
					{
						this.bQuotaSuccess = true;
						int intEnd = 0;
						int intStart = str.IndexOf("totalquota=\"");
						if (intStart >= 0)
						{
							// Skips the 12 characters of totalquota=" so that the substring runs
							// up to the closing quote; for example totalquota="10737418240" yields
							// "10737418240".
							intStart += 12;
							intEnd = str.IndexOf("\"", intStart);
							string strTemp = str.Substring(intStart, intEnd - intStart);
							if (strTemp != "")
							{
								attribs.FileTotalQuota = strTemp;
								// Kept as TQUOTA for the file-based reply and QuatoFromFile, which carry no total.
								objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "TQUOTA", strTemp);
							}
						}

						//Calculate the quota
						intStart = 0;
						intStart = str.IndexOf("usedquota=\"");
						if (intStart >= 0)
						{
							// 11 is the length of usedquota=" and moves the start past the opening
							// quote.
							intStart += 11;
							intEnd = str.IndexOf("\"", intStart);
							string strTemp = str.Substring(intStart, intEnd - intStart);
							if (strTemp != "")
							{
								attribs.FileUsedQuota = strTemp;
							}
						}
						// With no used value in the reply, the last stored EVSUSEDQUOTA is used,
						// except for "0" or empty, which leaves the used value empty.
						if (!string.IsNullOrEmpty(attribs.FileUsedQuota))
						{
							objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "EVSUSEDQUOTA", attribs.FileUsedQuota);
							objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "USPACEBYTES", attribs.FileUsedQuota);
						}
						else
						{
							objUtil.ReadUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "EVSUSEDQUOTA", ref usedquota);
							if (usedquota != "" && usedquota != "0")
							{
								attribs.FileUsedQuota = usedquota;
							}
						}
						// The display string is built before WriteQuotaToINI stores the megabyte
						// figures, and CalculateandDisplayQuota also updates QUOTALIMIT.
						quotaSize = this.CalculateandDisplayQuota(attribs, objUtil, m_GlobalOp);
						this.WriteQuotaToINI(attribs.FileUsedQuota, objUtil, m_GlobalOp);
					}
					else
					{
						//no qutoa in got from service provider
						//so, taking quota from files which are written whenever
						//backup or restore operations happned
						quotaSize = this.QuatoFromFile(objUtil, m_GlobalOp);
					}
				}
				else
				{
					// The file-based reply counts only when both quota_used and files_count appear
					// after position 0.
					if (str.IndexOf("quota_used") > 0 && str.IndexOf("files_count") > 0)
					{
						this.bQuotaSuccess = true;
						int intEnd = 0;
						int intStart = str.IndexOf("quota_used=\"");
						if (intStart >= 0)
						{
							// 12 is the length of quota_used=" and moves the start past the
							// opening quote.
							intStart += 12;
							intEnd = str.IndexOf("\"", intStart);
							string strTemp = str.Substring(intStart, intEnd - intStart);
							// The value carries a trailing word after its last space, which is cut
							// off, so "123 abc" becomes "123"; a value with no space makes
							// Substring throw, and the catch below then returns an empty string.
							strTemp = strTemp.Substring(0, strTemp.LastIndexOf(' '));
							strTemp = strTemp.Trim();
							if (strTemp != "")
							{
								attribs.FileUsedQuota = strTemp;
							}
						}

						//Calculate the quota
						string totalquota = "";
						// This reply has no total, so the total saved as TQUOTA by an earlier
						// plain reply is used; when none was saved, the total stays empty and the
						// display takes its no-data branch.
						objUtil.ReadUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "TQUOTA", ref totalquota);
						if (totalquota != "")
						{
							attribs.FileTotalQuota = totalquota;
						}

						if (!string.IsNullOrEmpty(attribs.FileUsedQuota))
						{
							objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "EVSUSEDQUOTA", attribs.FileUsedQuota);
							objUtil.WriteUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "USPACEBYTES", attribs.FileUsedQuota);
						}
						else
						{
							objUtil.ReadUserProfile(m_GlobalOp.sLogPath + this.IBCOMMON + "\\" + m_GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "EVSUSEDQUOTA", ref usedquota);
							if (usedquota != "" && usedquota != "0") // "0" is retreived when we write quota=""
							{
								attribs.FileUsedQuota = usedquota;
							}
						}

						quotaSize = this.CalculateandDisplayQuota(attribs, objUtil, m_GlobalOp);
						this.WriteQuotaToINI(attribs.FileUsedQuota,objUtil, m_GlobalOp);
						
					}
					else
					{
						//no qutoa in got from service provider
						//so, taking quota from files which are written whenever
						//backup or restore operations happned
						quotaSize = this.QuatoFromFile(objUtil, m_GlobalOp);
					}
				}
			}
			catch (Exception ex)
			{
				// Any parsing or profile error is logged, and the method returns whatever
				// quotaSize held by then, which is empty unless a display string was already
				// built.
				objUtil.Write_UITrace("Error in Quota.XMLParsing" + ex.Message);
			}
			return quotaSize;
		}

		/// <summary>
		/// Write Quota to INI, so we can read and use it on QuotaFromFile function, in case of server
		/// provides error.
		/// Stores Quota space in Megabytes
		/// </summary>
		/// <param name="usedQuota">Used Quota space in Bytes</param>
		/// <param name="ObjUtil">Utility object</param>
		/// <param name="GlobalOp">Global object</param>
		private void WriteQuotaToINI(string usedQuota,Util ObjUtil, Client.Utility.GlobalOperation GlobalOp)
		{
			// Filled from TQUOTA, which holds the raw totalquota text from a plain reply, and
			// converted the same way as the used value.
			string spaceTotalKB = "";//TQUOTA
			try
			{
				ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername
										, this.IBWINSERVERINI, this.ELMERAIDRIVE, "USPACEBYTES", usedQuota);

				// Integer division by 1024 twice truncates to whole megabytes: 5242880 becomes 5,
				// and 1048575 becomes 0.
				long usedSpace = Convert.ToInt64(Util.ConvertToType("int64", usedQuota));
				if (usedSpace != 0)
				{
					usedSpace = (usedSpace / 1024) / 1024;
				}

				ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername
					, this.IBWINSERVERINI, this.ELMERAIDRIVE, "UsedSpace", usedSpace.ToString());


				//VS1-6850: SMBR-X: BackupOptions pie chart only displays quota usage related to the last 'Target Storage Selection' not all
				//Get Total Quota Space
				ObjUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername
										, this.IBWINSERVERINI, this.ELMERAIDRIVE, "TQUOTA", ref spaceTotalKB);

				// Same truncating conversion for the total: 10737418240 becomes 10240.
				long totalSpace = Convert.ToInt64(Util.ConvertToType("int64", spaceTotalKB));
				if (totalSpace != 0)
				{
					totalSpace = (totalSpace / 1024) / 1024;
				}

				ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername
										, this.IBWINSERVERINI, this.ELMERAIDRIVE, "TotalSpace", totalSpace.ToString());

			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Quota.WriteQuotaToINI: " + ex.Message);
			}
		}

		/// <summary>
		/// Builds the display string only from profile values saved by earlier runs, with no call
		/// to the server.
		/// </summary>
		private string QuatoFromFile(Util objUtil, Client.Utility.GlobalOperation GlobalOp)
		{
			string qSize = "";
			string backq = "";
			string backquota = "";
			string quotaSize = string.Empty;
			BriveDor.ViewModels.Utility.AttributeDetails attribs = new BriveDor.ViewModels.Utility.AttributeDetails();
			try
			{
				objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "TQUOTA", ref backquota);
				objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", ref backq);
				objUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "USPACEBYTES", ref qSize);

				// When both a stored used size and a stored total exist, the normal calculation
				// runs on them.
				if (qSize != "" && backquota != "") // already did GET_QUOTA or uasge
				{
					attribs.FileTotalQuota = backquota;
					attribs.FileUsedQuota = qSize;

					quotaSize = this.CalculateandDisplayQuota(attribs, objUtil, GlobalOp);
				}
				else
				{
					// Users with the rsync flag get "0 KB of <total>" when a total is stored and
					// an empty string otherwise; all other users get a prompt to calculate the
					// used quota.
					if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
					{
						if(!string.IsNullOrEmpty(backquota))
						{
							strResourceValue = LocalizationUtility.GetLocalizationString("MSG_OF");
							// Falls back to " of " when the localized text is missing, so the
							// result still reads like "0 KB of 10 GB".
							strResourceValue = string.IsNullOrEmpty(strResourceValue) ? " of " : strResourceValue;
							quotaSize = "0 KB" + strResourceValue + this.FormatSize(backquota);
						}
					}
					else //when get_quota failed due to server slow/page bloc
					{
						strResourceValue = LocalizationUtility.GetLocalizationString("MSG_CALC_QUOTA");
						strResourceValue = string.IsNullOrEmpty(strResourceValue) ? "Click to calculate used quota" : strResourceValue;
						quotaSize = strResourceValue;
					}
				}
			 }
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Quota.QuatoFromFile: " + ex.Message);
			}
			return quotaSize;
		}

		/// <summary>
		/// Returns the text to show and, as side effects, sets QuotaPercentage and the QUOTALIMIT
		/// profile flag and may raise the quota upgrade confirmation.
		/// </summary>
		private string CalculateandDisplayQuota(BriveDor.ViewModels.Utility.AttributeDetails sAttribs, Util ObjUtil, Client.Utility.GlobalOperation GlobalOp)
		{
			string strQuotaTotal = "";
			string strQuotaUsed = "";
			int intpercent = 0;
			string strQuota = "";
			string strCDPEnabled = string.Empty;

			try
			{
				strQuotaTotal = sAttribs.FileTotalQuota;
				strQuotaUsed = sAttribs.FileUsedQuota;

				#region CDP mode

				// SUBACC equal to "true" chooses the wording used below for the CDP mode.
				ObjUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "SUBACC", ref strCDPEnabled);

				#endregion

 				// Both values must be non-empty and not "0" before dividing, which keeps the total
 				// from being zero. Example: used 2147483648 of 10737418240 gives 0.2, so
 				// intpercent is 20; the cast truncates, so 0.999 gives 99.
 				if (strQuotaUsed != "" && strQuotaUsed != "0" && strQuotaTotal != "" && strQuotaTotal != "0") // Data Quota
				{
                    // VS1-4228 - BriveDor Android - Getting Quota Error - divide by 0
                    double dquota = Convert.ToDouble(strQuotaTotal);
					double ddivided = Convert.ToDouble(strQuotaUsed) / dquota;
					intpercent = (int)(ddivided * 100);

							// Accounts that CheckforMobileOnlyAcc reports as mobile-only see only
							// the used space, never the total.
							if (!ObjUtil.CheckforMobileOnlyAcc(GlobalOp.sUsername))
							{
								double dUsed = Convert.ToDouble(strQuotaUsed);
								// In CDP mode, rsync users see used of total and other users see
								// only the used size; a used value of zero or below gives an empty
								// string.
								if (strCDPEnabled == "true")
								{
									if (dUsed > 0)
									{
										if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
										{

											strQuota = LocalizationUtility.GetLocalizationString("LBL_SPACE_USED") + this.FormatSize(strQuotaUsed) + " " + LocalizationUtility.GetLocalizationString("MSG_OF") + " " + this.FormatSize(strQuotaTotal);
										}
										else
										{
											strQuota = LocalizationUtility.GetLocalizationString("LBL_SPACE_USED") + this.FormatSize(strQuotaUsed);

										}
									}
									else
									{
										strQuota = "";
									}
								}
								else
								{

									// The localized format, or the MKeys fallback, takes the
									// formatted used size as argument 0 and the formatted total as
									// argument 1.
									if (dUsed > 0)
									{
										strResourceValue = LocalizationUtility.GetLocalizationString("MSG_OF_USED");
										strResourceValue = string.IsNullOrEmpty(strResourceValue) ? MKeys.MSG_OF_USED : strResourceValue;
										strQuota = string.Format(strResourceValue, this.FormatSize(strQuotaUsed), this.FormatSize(strQuotaTotal));
									}
									else
									{
										strQuota = LocalizationUtility.GetLocalizationString("LBL_QUOTA") + this.FormatSize(strQuotaTotal);
									}
								}
							}
							else
							{
								strResourceValue = LocalizationUtility.GetLocalizationString("MSG_USED_SPACE");
								strResourceValue = string.IsNullOrEmpty(strResourceValue) ? MKeys.MSG_USED_SPACE : strResourceValue;
								strQuota = strResourceValue + this.FormatSize(strQuotaUsed);
							}
				}
				else
				{
					// With no usable pair of values the percentage is 0, and the text is a single
					// space for CDP, the quota total for other accounts, or "0 KB" used for
					// mobile-only accounts.
					intpercent = 0;
					if (!ObjUtil.CheckforMobileOnlyAcc(GlobalOp.sUsername))
					{
						if (strCDPEnabled == "true")
						{
							strQuota = " ";
						}
						else
						{
							strQuota = LocalizationUtility.GetLocalizationString("LBL_QUOTA") + this.FormatSize(strQuotaTotal);
						}
					}
					else
					{
						strResourceValue = LocalizationUtility.GetLocalizationString("MSG_USED_SPACE");
						strResourceValue = string.IsNullOrEmpty(strResourceValue) ? MKeys.MSG_USED_SPACE : strResourceValue;
						strQuota = strResourceValue + "0 KB";
					}
				}

				string planType = "";
				ObjUtil.ReadUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "PLAN", ref planType);
				// The plan text is trimmed and compared without regard to case.
				bool _planTypeIsUnpaid = (planType.Trim().ToLower() == "Unpaid".ToLower() ? true : false);
				// QUOTALIMIT becomes "1" only when usage is at least 100%, the plan is unpaid, the
				// application is not SMBR and CDP is not "true"; every other case writes "0".
				if (intpercent >= 100)
				{
                    if (_planTypeIsUnpaid && Client.Utility.UserDetails.IDRIVEAPPLICATION != (int)Client.Utility.UserDetails.briveDorApp.SMBR && strCDPEnabled.ToLower() != "true")
						ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", "1");
					else
						ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", "0");
				}
				else
				{
					ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", "0");
				}			

				// After a good reply, while the exceed flag is set, the same limit rule is applied
				// again, and at 100% or more the upgrade confirmation is requested.
				if (this.bQuotaSuccess == true && ViewModelService.Instance.bShowQuotaExceed == true)
				{
					if (intpercent >= 100)
					{
						if (_planTypeIsUnpaid && Client.Utility.UserDetails.IDRIVEAPPLICATION != (int)Client.Utility.UserDetails.briveDorApp.SMBR && strCDPEnabled.ToLower() != "true")
							ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", "1");
						else
							ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", "0");
						ViewModelService.Instance.ShowQuotaUpgradeConfirmation = true;
					}
					else
					{
						ObjUtil.WriteUserProfile(GlobalOp.sLogPath + this.IBCOMMON + "\\" + GlobalOp.sUsername, this.IBWINSERVERINI, this.ELMERAIDRIVE, "QUOTALIMIT", "0");
					}
				}										
					
                    // The exceed flag is cleared after every completed pass, so the confirmation
                    // is raised at most once until something sets the flag again; an exception
                    // before this point leaves it set.
                    ViewModelService.Instance.bShowQuotaExceed = false;							
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Quota.CalculateandDisplayQuota: " + ex.Message);
			}
			// Runs even after an exception, so the percentage reflects whatever intpercent held
			// when the failure happened, 0 by default.
			QuotaPercentage = intpercent.ToString() + "%";
			return strQuota;
		}

		/// <summary>
		/// Returns the minutes since the stored stamp for this user; when the key is missing or has
		/// fewer than five parts it writes the current time and returns 0, and any exception is
		/// logged and also returns 0.
		/// </summary>
		public double GetQuotafromTimeDifferent(string sUserName,Util objUtil, Client.Utility.GlobalOperation GlobalOp)
		{
			TimeSpan sDifferentDATETIME;
			string backq = "";
			DateTime int_QuotafromLogTime;
			string[] arrSplitQuotamode = null;
			try
			{
				//reading quotafrom start time in win_brivedor.ini file
				objUtil.ReadUserProfile(GlobalOp.sAppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, sUserName + "_QuotaFrom", ref backq);
				if (backq != "")
				{
					arrSplitQuotamode = backq.Split("/".ToCharArray());
					if (arrSplitQuotamode.Length >= 5)
					{
						// Part 2 is the year, parts 0 and 1 are month and day, and parts 3 to 5
						// are hour, minute and second, which mirrors the order GetQuota writes.
						int_QuotafromLogTime = new DateTime(int.Parse(Util.ConvertToType("Int32", arrSplitQuotamode[2])),
						int.Parse(Util.ConvertToType("Int32", arrSplitQuotamode[0])),
						int.Parse(Util.ConvertToType("Int32", arrSplitQuotamode[1])),
						int.Parse(Util.ConvertToType("Int32", arrSplitQuotamode[3])),
						int.Parse(Util.ConvertToType("Int32", arrSplitQuotamode[4])),
						int.Parse(Util.ConvertToType("Int32", arrSplitQuotamode[5])));
						// The current time is rebuilt without milliseconds, so the difference is
						// in whole seconds: 7 minutes 30 seconds returns 7.5. A stamp in the
						// future gives a negative value, which GetQuota treats as under five
						// minutes.
						sDifferentDATETIME = new DateTime(DateTime.Now.Year, 
							DateTime.Now.Month,
							DateTime.Now.Day,
							DateTime.Now.Hour,
							DateTime.Now.Minute,
							DateTime.Now.Second) - int_QuotafromLogTime;
						return sDifferentDATETIME.TotalMinutes;
					}
					else
					{
						objUtil.WriteUserProfile(GlobalOp.sAppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, sUserName + "_QuotaFrom", DateTime.Now.Month.ToString("00") + "/"
						+ DateTime.Now.Day.ToString("00") + "/"
						+ DateTime.Now.Year.ToString("0000") + "/"
						+ DateTime.Now.Hour.ToString() + "/"
						+ DateTime.Now.Minute.ToString() + "/"
						+ DateTime.Now.Second.ToString());
					}
				}
				else //storing quotafrom service starts log time.
				{
					objUtil.WriteUserProfile(GlobalOp.sAppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, sUserName + "_QuotaFrom", DateTime.Now.Month.ToString("00") + "/"
						+ DateTime.Now.Day.ToString("00") + "/"
						+ DateTime.Now.Year.ToString("0000") + "/"
						+ DateTime.Now.Hour.ToString() + "/"
						+ DateTime.Now.Minute.ToString() + "/"
						+ DateTime.Now.Second.ToString());
				}
				return 0;
			}
			catch (Exception ex)
			{
				objUtil.Write_UITrace("Error in Quota.GetQuotafromTimeDifferent: " + ex.Message);
				return 0.0;
			}
		}

        /// <summary>
        /// Formats the size, KB, MB, GB, etc..
        /// </summary>
        /// <param name="bytes">Size in bytes</param>
        /// <returns></returns>
        public string FormatSize(string bytes)
        {
            // The text is converted to Int64 through ConvertToType and then formatted by the
            // library into a size with a unit; any conversion or formatting error is logged and
            // returns "0".
            try
            {
                Client.Utility.GlobalOperation GlobalOp = new Client.Utility.GlobalOperation();
                var tempSize = IDComponent.Utility.Util.ConvertToType("int64", bytes);
                return IDComponent.Utility.Util.FormatSize(Convert.ToInt64(tempSize)).ToString();

            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in Quota.FormatSize: " + ex.Message);
                return "0";
            }
        }
	}
}
