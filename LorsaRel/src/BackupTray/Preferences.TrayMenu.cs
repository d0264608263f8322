/*
 * Handles the Preferences form's tray-icon menu clicks and tray events, plus a few helpers they
 * call. Most handlers follow one pattern: read a flag from the profile INI files through objUtil,
 * flip it, write it back, update the menu item's caption, check state or image from
 * resourceManager, and notify the service over the shared TCPClientWrapper.Instance client. Other
 * handlers start or bring forward the GUI or web-management executables, open the error-report and
 * status forms, or build tray text. Shared settings live under LOCALPATH + IBCOMMON + "\\", and
 * per-user settings live in a subfolder named after the user. Most failures are written with
 * Write_Trace rather than thrown.
 */
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using UserControls;
using UserControls.Utility;

namespace BackupTray
{
	public partial class Preferences : Form
	{
		/// <summary>
		/// Toggles the DisableAllSchdulers flag. A stored "1" becomes "0", and any other value
		/// becomes "1", including an empty or missing entry. Each branch writes the new value to
		/// the INI, mirrors it through AddToIniParams, sends SCHEDULER_DEACTIVATION with the same
		/// value, and swaps the caption and icon so the item offers the opposite action. If a step
		/// throws, the earlier steps stay applied and the error is only traced.
		/// </summary>
		private void mnuDisableBackupSch_Click(object sender, EventArgs e)
		{
			string path = string.Empty;
			try
			{
				objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref path);
				// Trim lets a stored value with surrounding spaces, such as " 1 ", still count as
				// disabled.
				if (path.Trim() == "1")
				{
					objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", "0");
					AddToIniParams("DisableAllSchdulers", "0");

					TCPClient tcpClient = TCPClientWrapper.Instance;
					TCPCommand tCPCommand = new TCPCommand(Commands.SCHEDULER_DEACTIVATION, "0");
					// The command is marked not profile-specific, matching the flag's place in the
					// shared INI rather than a per-user folder.
					tCPCommand.IsProfileSpecific = false;
					tcpClient.SendMessage(tCPCommand);

					// Schedulers are active again, so the item now offers to disable them.
					mnuDisableBackupSch.Text = LocalizationUtility.GetLocalizedMessage("MSG_DISABLE_JOBS");
					mnuDisableBackupSch.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_DISABLE"))));

					mnuManageAllSchJob.Enabled = true;
				}
				else
				{
					objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", "1");
					AddToIniParams("DisableAllSchdulers", "1");

					TCPClient tcpClient = TCPClientWrapper.Instance;
					TCPCommand tCPCommand = new TCPCommand(Commands.SCHEDULER_DEACTIVATION, "1");
					tCPCommand.IsProfileSpecific = false;
					tcpClient.SendMessage(tCPCommand);

					// Schedulers are now off, so the caption and icon switch to the enable action.
					mnuDisableBackupSch.Text = LocalizationUtility.GetLocalizedMessage("MSG_ENBLE_JOBS");
					mnuDisableBackupSch.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_ENABLE"))));

					mnuManageAllSchJob.Enabled = true;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in mnuDisableBackupSch_Click, reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Resets the schedule file data through ChangeSchFileData and writes the value "3" into
		/// both SCH_TERM_FILE and SCH_RESTORE_TERM_FILE, so the backup and restore paths get the
		/// same value. The pending balloon text is cleared. Nothing here catches exceptions, so an
		/// I/O failure propagates into the menu event.
		/// </summary>
		private void mnuStopSchBackup_Click(object sender, EventArgs e)
		{
			objUtil.ChangeSchFileData("0", "");
			objUtil.WriteintoUTF8file(LOCALPATH, SCH_TERM_FILE, "3", true);
			objUtil.WriteintoUTF8file(LOCALPATH, SCH_RESTORE_TERM_FILE, "3", true);
			strBalloonTipText = "";
		}

		private void mnuEditScheduler_Click(object sender, EventArgs e)
		{
			try
			{
				// If the main window is not found by title, or its executable is not running, the
				// GUI is started with the "scheduler" argument; otherwise the existing window is
				// restored and brought forward instead of starting a second copy.
				int lpWindowName = FindWindow(null, ELMERAIDRIVE + "®");
				if (lpWindowName == 0 || !Util.IsExeRunning(BRIVEDOR_GUI_EXE_NAME, false))
				{
					// A missing executable is skipped silently. The return runs either way, so a
					// new launch never also tries to bring a window forward.
					if (File.Exists(FILEPATHNAME + BRIVEDOR_GUI_EXE_NAME))
					{
						Process.Start(FILEPATHNAME + BRIVEDOR_GUI_EXE_NAME, "scheduler");
					}
					return;
				}
				else
				{
					// The window is shown before SetForegroundWindow so a minimized window comes
					// back to view. DoEvents lets the tray pump the resulting messages.
					ShowWindow(lpWindowName, 1);
					SetForegroundWindow(lpWindowName);
					Application.DoEvents();
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in mnuEditScheduler_Click, reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Toggles the CDP option. Enabling needs ProceedWithOperation to pass and the user to
		/// confirm a message formatted with the CDPLimit resource. It then checks the item, writes
		/// CDPCHECKED=1 and CDPFREQ=Real-time, resets dllstat in WatcherStatus.ini, and sends
		/// SET_CDP "1". Disabling only asks for confirmation, writes CDPCHECKED=0 with an empty
		/// CDPFREQ, and sends SET_CDP "0". Declining a dialog leaves local state unchanged.
		/// </summary>
		private void mnuCDP_Click(object sender, EventArgs e)
		{
			try
			{
				if (!mnuCDP.Checked)
				{
					if (ProceedWithOperation())
					{
						if (MessageBoxForm.Show(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_ENABLECDPOPTION"), ResourceDictionary.Resources.GetResource("CDPLimit")), "", MessageBoxFormButtons.YesNo) == DialogResult.Yes)
						{
							mnuCDP.Checked = true;
							mnuCDP.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_CDP_CLK"))));
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPCHECKED", "1");
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPFREQ", "Real-time");
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", "WatcherStatus.ini", "CDP", "dllstat", "0");
							TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.SET_CDP, "1"));
						}
					}
				}
				else if (MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_DISABLECDPOPTION"), "", MessageBoxFormButtons.YesNo) == DialogResult.Yes)
				{
					mnuCDP.Checked = false;
					mnuCDP.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_CDP_NOR"))));
					objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPCHECKED", "0");
					objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPFREQ", "");
					TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.SET_CDP, "0"));
				}
				// This settings command is sent on every path that does not throw, including
				// declined dialogs. Its ProfileName is overwritten with the Windows user name
				// after construction.
				TCPClient tcpClient = TCPClientWrapper.Instance;
				RemoteManageSettingsCommand remoteManageSettingsCommand = new RemoteManageSettingsCommand(sUserName, Util.GetCurrentProfilename(), string.Empty, string.Empty, string.Empty, false);
				remoteManageSettingsCommand.ProfileName = Environment.UserName;
				tcpClient.SendMessage(remoteManageSettingsCommand);
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in mnuCDP_Click, Reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Toggles remote or web management through one of two flows. If ACCTYPE is anything other
		/// than "ibwin" (compared case-insensitively), the RemoteManage flag is flipped and a
		/// RemoteManageStatusCommand is sent: "0" when enabling, "1" when disabling. An "ibwin"
		/// account with AppID "4" instead flips WebManage and launches the WEBEXE helper. Any other
		/// AppID does nothing. Both flows first require a stored user name and a non-empty
		/// decrypted password.
		/// </summary>
		private void mnuWebManagement_Click(object sender, EventArgs e)
		{
			string UserNameFromFile = "";
			string PasswordStr = "";
			try
			{
				string Account = string.Empty;
				// ACCTYPE is read from sUserName's folder, while the flags below use the folder of
				// the user name stored in the shared INI.
				objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", ref Account);
				if (Account.ToLowerInvariant() != "ibwin")
				{
					objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref UserNameFromFile);
					string PasswordText = "";
					objUtil.Read_File(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", UserNameFromFile + ".txt", ref PasswordText);
					PasswordText = Util.DecryptPwd(PasswordText);
					// An empty user name or a password that decrypts to empty counts as not logged
					// in. The log-in message is shown and nothing changes.
					if (UserNameFromFile == "" || PasswordText == "")
					{
						MessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_LOGINTOIDRIVE"), Util.ProductName), "", MessageBoxFormButtons.OK);
						return;
					}
					else if (!mnuWebManagement.Checked)
					{
						if (ProceedWithOperation())
						{
							string adoptLogout = string.Empty;
							// AdoptLogout "1" blocks enabling with the same log-in message, even
							// after ProceedWithOperation has passed.
							objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", ref adoptLogout);
							if (adoptLogout == "1")
							{
								MessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_LOGINTOIDRIVE"), Util.ProductName), "", MessageBoxFormButtons.OK);
								return;
							}
							mnuWebManagement.Checked = true;
							mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_CLK"))));
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RemoteManage", "1");
							TCPClientWrapper.Instance.SendMessage(new RemoteManageStatusCommand(UserNameFromFile, "0"));
						}
					}
					else if (mnuWebManagement.Checked)
					{
						string RemoteLogout = string.Empty;
						// RemoteLogout "1" blocks disabling with its own message, before any
						// confirmation is asked.
						objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RemoteLogout", ref RemoteLogout);
						if (RemoteLogout == "1")
						{
							MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_REMOTEMANAGE_LOGIN"), "", MessageBoxFormButtons.OK);
							return;
						}

						if (MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_REMOTEMANAGE"), "", MessageBoxFormButtons.YesNo) == DialogResult.Yes)
						{
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RemoteManage", "0");
							mnuWebManagement.Checked = false;
							mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
							TCPClientWrapper.Instance.SendMessage(new RemoteManageStatusCommand(UserNameFromFile, "1"));
						}
					}
				}
				else if (AppID == "4")
				{

					objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref UserNameFromFile);
					string PasswordText = "";
					objUtil.Read_File(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", UserNameFromFile + ".txt", ref PasswordText);
					PasswordText = Util.DecryptPwd(PasswordText);
					if (UserNameFromFile == "" || PasswordText == "")
					{
						MessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_LOGINTOIDRIVE"), Util.ProductName), "", MessageBoxFormButtons.OK);
						return;
					}
					else if (!mnuWebManagement.Checked)
					{
						if (ProceedWithOperation())
						{
							mnuWebManagement.Checked = true;
							mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_CLK"))));
							// ErrVal is set to "0" before the launch. The checks below therefore
							// keep the item enabled unless something rewrites ErrVal during the
							// short waits.
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "OLWA", "ErrVal", "0");
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "1");
							// IsExeRunning is called with true before the start and its result is
							// ignored. Each 100 ms sleep is followed by DoEvents so the tray keeps
							// processing messages between steps.
							Util.IsExeRunning(ResourceDictionary.Resources.GetResource("WEBEXE"), true);
							Thread.Sleep(100);
							Application.DoEvents();
							// The helper runs hidden, without shell execute, with AppID as its
							// only argument. If the file is absent nothing starts.
							ProcessStartInfo proc = new ProcessStartInfo();
							proc.FileName = FILEPATHNAME + ResourceDictionary.Resources.GetResource("WEBEXE");
							proc.Arguments = AppID;
							proc.CreateNoWindow = true;
							proc.UseShellExecute = false;
							proc.WindowStyle = ProcessWindowStyle.Hidden;
							if (File.Exists(proc.FileName))
							{
								Process.Start(proc);
							}
							Thread.Sleep(100);
							Application.DoEvents();

							string pingVal = "";
							// ErrVal is read once, about 100 ms after the launch, not polled. "-1"
							// shows the authentication-failed message and "-2" the
							// account-canceled message. "-3" reverts without a message. Each of
							// these resets WebManage to "0", calls IsExeRunning with true, and
							// unchecks the item. Any other value, including "0", leaves web
							// management enabled.
							objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "OLWA", "ErrVal", ref pingVal);

							if (pingVal == "-1")
							{
								MessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_AUTHENTICATIONFAILED"), Util.ProductName), "", MessageBoxFormButtons.OK);
								objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "0");
								Util.IsExeRunning(ResourceDictionary.Resources.GetResource("WEBEXE"), true);
								mnuWebManagement.Checked = false;
								mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
							}
							else if (pingVal == "-2")
							{
								MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNTCANCELED"), "", MessageBoxFormButtons.OK);
								objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "0");
								Util.IsExeRunning(ResourceDictionary.Resources.GetResource("WEBEXE"), true);
								mnuWebManagement.Checked = false;
								mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
							}
							else if (pingVal == "-3")
							{
								objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "0");
								Util.IsExeRunning(ResourceDictionary.Resources.GetResource("WEBEXE"), true);
								mnuWebManagement.Checked = false;
								mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
							}
						}
						else
						{
							// When ProceedWithOperation refuses, this flow writes WebManage "0"
							// and unchecks the item. The non-ibwin flow leaves state untouched in
							// the same case.
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "0");
							Util.IsExeRunning(ResourceDictionary.Resources.GetResource("WEBEXE"), true);
							mnuWebManagement.Checked = false;
							mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
						}
					}
					else if (mnuWebManagement.Checked)
					{
						// The item is unchecked before the dialog. Answering No re-checks it and
						// writes WebManage "1" back, so only Yes leaves it disabled.
						mnuWebManagement.Checked = false;
						mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
						if (MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_REMOTEMANAGE"), "", MessageBoxFormButtons.YesNo) == DialogResult.Yes)
						{
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "0");
							Util.IsExeRunning(ResourceDictionary.Resources.GetResource("WEBEXE"), true);
							mnuWebManagement.Checked = false;
							mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_NOR"))));
						}
						else
						{
							mnuWebManagement.Image = ((Image)(resourceManager.GetObject(ResourceDictionary.Resources.GetResource("IMG_TRAYMNU_REMOTEMNG_CLK"))));
							mnuWebManagement.Checked = true;
							objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile + "\\", IBWINSERVERINI, ELMERAIDRIVE, "WebManage", "1");
						}
					}
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in mnuWebManagement_Click, Reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Shows and activates frmSendReport and forces it to the foreground by its window handle.
		/// Any exception is swallowed without a trace.
		/// </summary>
		private void OpenSendErrReport()
		{
			try
			{
				frmSendReport.Show();
				frmSendReport.Activate();
				SetForegroundWindow((int)frmSendReport.Handle);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A fresh SendErrorReport with an empty argument is built on every click, after the
		/// previous form is disposed. frmSendReport must already hold a form, because Dispose is
		/// called without a null check.
		/// </summary>
		private void mnuSendErrReport_Click(object sender, EventArgs e)
		{
			frmSendReport.Dispose();
			frmSendReport = new SendErrorReport(string.Empty);
			LocalizationUtility.RenderControls(frmSendReport);
			OpenSendErrReport();
		}

		#region Menu Items on Right Click

		/// <summary>
		/// Builds the tray text for sUsername's next scheduled event, using its own Scheduler and a
		/// local Util that hides the objUtil field. An empty date gives the no-scheduled-jobs
		/// message. A date with bImmediateScheduler set gives the start-immediately message. Any
		/// other date gives the start-on message followed by the date. A parse failure is traced
		/// with the raw date and returns an empty string.
		/// </summary>
		private string GetNextImmediateSchedulerData(string sUsername)
		{
			string SchDate = string.Empty;
			string ImmediateBackupSetName = string.Empty;
			string schType = string.Empty;
			string safeSch = string.Empty;
			bool bImmediateScheduler = false;

			IDComponent.Scheduler.Scheduler objSch = new IDComponent.Scheduler.Scheduler(LOCALPATH);
			IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(LOCALPATH, FILEPATHNAME);
			try
			{
				objSch.GetImmediateSchedulerData(sUsername, objUtil, IBCOMMON, ref SchDate, ref ImmediateBackupSetName, ref schType, ref safeSch, ref bImmediateScheduler);
				if (!string.IsNullOrEmpty(SchDate))
				{
					// The scheduler's date must match MM-dd-yyyy H:mm:ss exactly, with an unpadded
					// 24-hour hour allowed. It is then reformatted with the current culture's
					// default DateTime format.
					SchDate = DateTime.ParseExact(SchDate, "MM-dd-yyyy H:mm:ss", CultureInfo.InvariantCulture).ToString();
				}

				if (!string.IsNullOrEmpty(SchDate))
				{
					if (bImmediateScheduler == true)
					{
						return LocalizationUtility.GetLocalizedMessage("MSG_NXT_SCHD_JOB_START_IMDTLY");
					}
					else
					{
						return LocalizationUtility.GetLocalizedMessage("MSG_NXT_SCHD_JOB_START_ON") + " " + SchDate;
					}
				}
				else
				{
					return LocalizationUtility.GetLocalizedMessage("MSG_YOUR_NXT_SCH_EVENT_NO_SCHJOBS");
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in Preferences.GetNextImmediateSchedulerData: (" + SchDate + ")" + ex.Message);
				return string.Empty;
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Routes update checks through CheckForUpdates and traces any failure rather than letting
		/// it escape the menu event.
		/// </summary>
		private void mnuCheckForUpdate_Click(object sender, EventArgs e)
		{
			try
			{
				CheckForUpdates();
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in Preferences.mnuCheckForUpdate_Click: " + ex.Message);
			}
		}
		/// <summary>
		/// On each tab change, loads the resource dictionary at most once per process using
		/// Program.bLoadResource, clears tooltips, and realigns controls through AlignCtrlDefault.
		/// It also falls back to no proxy when manual proxy is selected but both server and port
		/// boxes are empty.
		/// </summary>
		private void tab_PrefTabCntrl_SelectedIndexChanged(object sender, EventArgs e)
		{
			string UserNameFromFile = "";
			try
			{
				if (!Program.bLoadResource)
				{
					ResourceDictionary.Resources.LoadResources(Program.appId);
					Program.bLoadResource = true;
				}

				objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref UserNameFromFile);
				string PasswordText1 = "";
				toolTip1.RemoveAll();
				if (UserNameFromFile != "")
				{
					objUtil.Read_File(LOCALPATH + IBCOMMON + "\\" + UserNameFromFile.Trim() + "\\", UserNameFromFile.Trim() + ".txt", ref PasswordText1);
					PasswordText1 = Util.DecryptPwd(PasswordText1);
				}

				AlignCtrlDefault();

				//if no proxy server and port settings , by default no proxy will be checked for new user
				if (rbManual.Checked && string.IsNullOrEmpty(txtProxyServer.Text.Trim()) && string.IsNullOrEmpty(txtProxyPort.Text.Trim()))
				{
					rbNoProxy.Checked = true;
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in tab_PrefTabCntrl_SelectedIndexChanged, Reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Records that the tray balloon is no longer shown, so other code reading bBallonVisible
		/// sees it as closed.
		/// </summary>
		private void notifyIconTray_BalloonTipClosed(object sender, EventArgs e)
		{
			try
			{
				bBallonVisible = false;
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in notifyIconTray_BalloonTipClosed, Reason: " + ex.Message);
			}
		}
		/// <summary>
		/// A left click while CheckforSchduleBackupStatus returns true brings up scheduled-backup
		/// progress. This happens only when no GUI process runs under the current profile, or one
		/// does but frmProgress belongs to a user other than sUserName.
		/// </summary>
		private void notifyIconTray_MouseUp(object sender, MouseEventArgs e)
		{
			string BackupMode = string.Empty;
			try
			{
				int iHwnd = 0;
				if ((e.Button == MouseButtons.Left) && CheckforSchduleBackupStatus())
				{
					objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SchBackupMode", ref BackupMode);

					List<string> processOwners = Util.GetProcessOwners(BRIVEDOR_GUI_EXE_NAME);
					if (!processOwners.Contains(Util.GetCurrentProfilename()) || (processOwners.Contains(Util.GetCurrentProfilename()) && frmProgress.UserName != sUserName))
					{
						if (!frmProgress.Visible)
						{
							ShowSchProgress();
						}
						iHwnd = 0;
						// The progress window is found by its title. If no window has that title,
						// FindWindow gives 0 and nothing is brought forward.
						iHwnd = FindWindow(null, "Backup - Progress");
						if (iHwnd != 0)
						{
							SetForegroundWindow(iHwnd);
						}
					}
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in notifyIconTray_MouseUp, Reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Opens the desktop status panel for the user named in the shared INI. BackupNotification
		/// supplies the activity text, while InitialPanelSettings receives zeros rather than the
		/// counts returned. frmStatusNotify is created on first use and reused after that. Any
		/// exception is swallowed silently.
		/// </summary>
		private void mnuStatus_Click(object sender, EventArgs e)
		{
			try
			{
				long lBytesTransferred = 0;
				long lFilesTransfered = 0;

				long lFilesTotal = 0;
				long lBytesTotal = 0;
				string sUsername = "";
				string sActivity = "";
				objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUsername);
				bool bLoginIDMissMatch = true;
				BackupNotification(true, out lBytesTransferred, out lFilesTransfered, out lFilesTotal, out lBytesTotal, out sActivity, out bLoginIDMissMatch);
				if (frmStatusNotify == null)
				{
					frmStatusNotify = new DesktopNotify();
				}
				LocalizationUtility.RenderControls(frmStatusNotify);
				frmStatusNotify.SetUserName(sUsername);
				frmStatusNotify.InitialPanelSettings("status", 0, 0, 0, 0, sActivity, IsShowUpgrade(), CheckforQuotaExceed(sUsername), false);
				string syncEnabled = string.Empty;
				objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUsername + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", ref syncEnabled);
				// SyncEnabled "1" switches the panel to sync progress and passes the cached
				// syncToolTipMessage when one exists. Any other value shows backup progress.
				frmStatusNotify.ProgressType = syncEnabled.Equals("1") ? ProgressType.Sync : ProgressType.Backup;
				if (syncEnabled == "1" && !string.IsNullOrEmpty(syncToolTipMessage))
				{
					frmStatusNotify.UpdateSyncProgress(syncToolTipMessage);
				}
				frmStatusNotify.Show();
				frmStatusNotify.BringToFront();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Shows the hint on Minimize button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pic_Minimize_MouseMove(object sender, MouseEventArgs e)
		{
			toolTips.SetToolTip(pic_Minimize, ToolTips.GetLocalizationString("TT_MINIMIZE"));
		}

		#endregion

		#region Proxy functions

		/// <summary>
		/// Returns true only when both ProxyName and ProxyPort under the Proxy section of the
		/// shared INI are non-empty. For example, a host with an empty port gives false, and any
		/// read exception also gives false. It uses its own Util instance rather than the objUtil
		/// field.
		/// </summary>
		public bool GetProxyStatus()
		{
			IDComponent.Utility.Util proxyUtil = new IDComponent.Utility.Util(LOCALPATH, FILEPATHNAME);
			string sHostName = "";
			string sPort = "";
			try
			{
				proxyUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyName", ref sHostName);
				proxyUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "Proxy", "ProxyPort", ref sPort);
				if (sHostName != "" && sPort != "") return true;
				return false;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region OpenWebLinks

		/// <summary>
		/// Opens the password-change web link for sUserName. RSync users get the "pwd_change" key
		/// and all others get "pwd_chng". Failures are traced with the full exception text,
		/// including the stack.
		/// </summary>
		private void Click_ChangePassword()
		{
			try
			{
				if (bIsRSyncUser)
				{
					CallBriveDorWebLinks("pwd_change", sUserName);
				}
				else
				{
					CallBriveDorWebLinks("pwd_chng", sUserName);
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in Preferences.Click_ChangePassword: " + ex.ToString());
			}
		}
		#endregion

	}
}
