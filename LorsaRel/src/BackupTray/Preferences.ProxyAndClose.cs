/*
 * Drives the proxy section of the Preferences form and how the form hides, reappears and exits.
 * The proxy radio buttons enable or clear the server, port and credential fields, store the chosen
 * mode as ProxyType in the user profile INI and then call SaveProxyDetailsForSync.
 * LoadProxyDetails reads the mode, server, port, user and a separate encrypted password file back
 * into the controls. When the user closes the window or clicks the close picture, the current
 * server, port and user name are merged into comma-separated history lists in AutoComp.ini, the
 * autocomplete sources are rebuilt and the form hides to the tray. ApplicationClose shuts the TCP
 * listener, hook and mutex down before ending the process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using Microsoft.Win32;
using UserControls;
using UserControls.Utility;
using System.Diagnostics;

namespace BackupTray
{
	public partial class Preferences : Form
	{
		/// <summary>
		/// Only the transition to checked does work, so the unchecking of this button when another
		/// mode is picked leaves the fields alone.
		/// </summary>
		private void rbNoProxy_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.rbNoProxy.Checked)
				{
					this.lblServer.Enabled = false;
					this.lblPort.Enabled = false;
					this.lblProxyUsername.Enabled = false;
					this.lblProxyPassword.Enabled = false;
					this.chkProxyAuthenticate.Enabled = false;
					this.txtProxyServer.Enabled = false;
					this.txtProxyPort.Enabled = false;
					this.txtProxyUsername.Enabled = false;
					this.txtProxyPassword.Enabled = false;
					// Clearing the credentials as well as the server and port means a later switch
					// to Manual starts from empty fields.
					this.chkProxyAuthenticate.Checked = false;
					this.txtProxyServer.Text = "";
					this.txtProxyPort.Text = "";
					this.txtProxyUsername.Text = "";
					this.txtProxyPassword.Text = "";
					// LoadProxyDetails treats any stored value other than auto or manual as no
					// proxy, so this exact text matters only for readers outside this form.
					this.objUtil.WriteUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyType", "No Proxy");
					this.SaveProxyDetailsForSync();
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.rbNoProxy_CheckedChanged: " + message);
			}
		}

		/// <summary>
		/// Wired as a Click rather than a CheckedChanged handler. It asks ClsCommon.GetProxyFromIE
		/// for a server and port and falls back to Manual mode when that lookup fails.
		/// </summary>
		private void rbAuto_Click(object sender, EventArgs e)
		{
			// Both strings are passed by ref and receive the server and port when the lookup
			// succeeds.
			string empty = string.Empty;
			string empty2 = string.Empty;
			try
			{
				if (this.rbAuto.Checked)
				{
					if (ClsCommon.GetProxyFromIE(ref empty, ref empty2))
					{
						this.txtProxyServer.Text = empty;
						this.txtProxyPort.Text = empty2;
						this.lblServer.Enabled = true;
						this.lblPort.Enabled = true;
						this.txtProxyServer.Enabled = true;
						this.txtProxyPort.Enabled = true;
						// Authentication stays available in Auto mode, but it is unchecked and the
						// credential fields are emptied and disabled until the user opts in again.
						this.chkProxyAuthenticate.Enabled = true;
						this.chkProxyAuthenticate.Checked = false;
						this.lblProxyUsername.Enabled = false;
						this.lblProxyPassword.Enabled = false;
						this.txtProxyUsername.Enabled = false;
						this.txtProxyPassword.Enabled = false;
						this.txtProxyUsername.Text = "";
						this.txtProxyPassword.Text = "";
						// The looked-up server and port are shown read-only so they cannot be
						// edited in Auto mode. rbManual_CheckedChanged clears ReadOnly again.
						this.txtProxyServer.ReadOnly = true;
						this.txtProxyPort.ReadOnly = true;
						this.objUtil.WriteUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyType", "Auto");
					}
					else
					{
						MessageBoxForm.Show(TextMessages.ShowMessage(5L), "", MessageBoxFormButtons.OK);
						// Falls back to Manual and records Manual explicitly, so the stored mode
						// never says Auto when no server and port were found.
						this.rbManual.Checked = true;
						this.objUtil.WriteUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyType", "Manual");
					}
					// Runs on both branches, so the sync step sees the same mode that was just
					// written to the INI.
					this.SaveProxyDetailsForSync();
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.rbAuto_Click: " + message);
			}
		}

		/// <summary>
		/// Enables the server, port and authenticate controls and makes the server and port
		/// editable. It leaves existing text in place, so values from Auto mode stay as a starting
		/// point.
		/// </summary>
		private void rbManual_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.rbManual.Checked)
				{
					this.lblServer.Enabled = true;
					this.lblPort.Enabled = true;
					this.txtProxyServer.Enabled = true;
					this.txtProxyPort.Enabled = true;
					this.chkProxyAuthenticate.Enabled = true;
					this.txtProxyServer.ReadOnly = false;
					this.txtProxyPort.ReadOnly = false;
					this.objUtil.WriteUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyType", "Manual");
					this.SaveProxyDetailsForSync();
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.rbManual_CheckedChanged: " + message);
			}
		}

		/// <summary>
		/// Restores the proxy controls from the INI in a fixed order. The mode comes first, then
		/// server and port, then credentials, and a final pass adjusts the fields for the chosen
		/// mode.
		/// </summary>
		private void LoadProxyDetails()
		{
			string empty = string.Empty;
			try
			{
				this.objUtil.ReadUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyType", ref empty);
				// An empty read and any unrecognised value both end in No Proxy. The comparison is
				// case-insensitive, so "AUTO" and "Auto" both select Auto mode.
				if (empty != "")
				{
					if (empty.ToLowerInvariant() == "auto")
					{
						this.rbAuto.Checked = true;
					}
					else if (empty.ToLowerInvariant() == "manual")
					{
						this.rbManual.Checked = true;
					}
					else
					{
						this.rbNoProxy.Checked = true;
					}
				}
				else
				{
					this.rbNoProxy.Checked = true;
				}
				// The buffer is reset before each read so that a key missing from the INI cannot
				// inherit the previous key's value.
				empty = string.Empty;
				this.objUtil.ReadUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyName", ref empty);
				this.txtProxyServer.Text = empty;
				empty = string.Empty;
				this.objUtil.ReadUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyPort", ref empty);
				this.txtProxyPort.Text = empty;
				// A stored server enables the server and port fields no matter which mode was
				// selected above.
				if (this.txtProxyServer.Text != "")
				{
					this.txtProxyServer.Enabled = true;
					this.txtProxyPort.Enabled = true;
					this.lblServer.Enabled = true;
					this.lblPort.Enabled = true;
					this.chkProxyAuthenticate.Enabled = true;
				}
				empty = string.Empty;
				this.objUtil.ReadUserProfile(this.LOCALPATH + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, "Proxy", "ProxyUser", ref empty);
				this.txtProxyUsername.Text = empty;
				// A stored user name is the only signal that authentication was on. The password
				// is read from the ibpwtemptxt file and decrypted only in that case.
				if (this.txtProxyUsername.Text != "")
				{
					this.chkProxyAuthenticate.Checked = true;
					empty = string.Empty;
					this.objUtil.Read_File(this.LOCALPATH + this.IBCOMMON + "\\", "ibpwtemptxt", ref empty);
					this.txtProxyPassword.Text = Util.DecryptPwd(empty);
					this.txtProxyUsername.Enabled = true;
					this.txtProxyPassword.Enabled = true;
					this.lblProxyUsername.Enabled = true;
					this.lblProxyPassword.Enabled = true;
				}
				empty = string.Empty;
				// Auto mode locks the loaded server and port against editing. In No Proxy mode
				// they are emptied, so any stale values stored under ProxyName and ProxyPort are
				// not shown.
				if (this.rbAuto.Checked)
				{
					this.rbAuto.Checked = true;
					this.txtProxyServer.ReadOnly = true;
					this.txtProxyPort.ReadOnly = true;
				}
				else if (this.rbManual.Checked)
				{
					if (this.txtProxyServer.Text != "")
					{
						this.rbManual.Checked = true;
					}
				}
				else
				{
					this.txtProxyServer.Text = string.Empty;
					this.txtProxyPort.Text = string.Empty;
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.LoadProxyDetails: " + message);
			}
		}

		/// <summary>
		/// Right-clicking sets the localized tooltip text on demand rather than when the form is
		/// built. The two handlers that follow do the same for their own controls.
		/// </summary>
		private void rbManual_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right)
				{
					this.toolTip1.SetToolTip(this.rbManual, TextMessages.ToolTipMessage("Preferences.rbManual"));
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.rbManual_MouseUp: " + message);
			}
		}

		private void rbAuto_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right)
				{
					this.toolTip1.SetToolTip(this.rbAuto, TextMessages.ToolTipMessage("Preferences.rbAuto"));
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.rbAuto_MouseUp: " + message);
			}
		}

		private void chkProxyAuthenticate_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right)
				{
					this.toolTip1.SetToolTip(this.chkProxyAuthenticate, TextMessages.ToolTipMessage("Preferences.chkProxyAuthenticate"));
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.chkProxyAuthenticate_MouseUp: " + message);
			}
		}

		/// <summary>
		/// A logged-in user is sent through CallBriveDorWebLinks with the current user name.
		/// Otherwise the UpgradeLink resource is opened directly, and nothing happens when that
		/// resource is empty.
		/// </summary>
		private void mnuUpgradeAccount_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.CheckforAppLogin())
				{
					this.CallBriveDorWebLinks("upgrade", this.sUserName);
				}
				else if (ResourceDictionary.Resources.GetResource("UpgradeLink").Length > 0)
				{
					Process.Start(ResourceDictionary.Resources.GetResource("UpgradeLink"));
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.mnuUpgradeAccount_Click: " + message);
			}
		}

		private void mnuProxySettings_Click(object sender, EventArgs e)
		{
			try
			{
				this.OpenSelectedTab(0);
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.mnuPreferences_Click: " + message);
			}
		}

		/// <summary>
		/// Reloads preferences and proxy details from storage each time the form is shown, so edits
		/// that were never saved are replaced by the stored values. It then restores and raises the
		/// window.
		/// </summary>
		private void OpenSelectedTab(int index)
		{
			try
			{
				LocalizationUtility.RenderControls(this);
				this.WindowState = FormWindowState.Normal;
				this.LoadPreferences();
				this.LoadProxyDetails();
				ShowWindow((int)this.Handle, 5);
				SetForegroundWindow((int)this.Handle);
				this.Focus();
				this.BringToFront();
				// Pumps pending messages so the window is repainted and activated before the
				// handler returns.
				Application.DoEvents();
			}
			catch
			{
			}
		}

		private void mnuShutdownIndicator_Click(object sender, EventArgs e)
		{
			try
			{
				this.ApplicationClose();
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.mnuShutdownIndicator_Click: " + message);
			}
		}

		/// <summary>
		/// Shuts down in this order: stop the TCP listener, unhook, release the static mutex,
		/// detach the TimeChanged handler, then exit and kill the process. Releasing the mutex
		/// before the kill keeps it from being left abandoned.
		/// </summary>
		private void ApplicationClose()
		{
			if (TCPClientWrapper.Instance != null)
			{
				TCPClientWrapper.Instance.StopListening();
			}
			this.pUnHook();
			// The mutex release is guarded only by a null check, so this runs on every call while
			// the mutex field is set.
			if (Preferences.m_AppMutex != null)
			{
				Preferences.m_AppMutex.ReleaseMutex();
			}
			// SystemEvents holds static event references, so the handler is detached explicitly
			// before the process ends.
			SystemEvents.TimeChanged -= new EventHandler(this.SystemEvents_TimeChanged);
			Application.Exit();
			Process.GetCurrentProcess().Kill();
		}

		/// <summary>
		/// Only a user-initiated close is intercepted. Cancel is set before the try block, so the
		/// form stays open even if saving the history fails. Other close reasons, such as
		/// Application.Exit, proceed normally.
		/// </summary>
		private void Preferences_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				try
				{
					string text = string.Empty;
					this.objUtil.ReadFromIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Server", ref text);
					// Splitting with RemoveEmptyEntries drops the blanks left by leading or
					// doubled commas. For example, ",a,,b" becomes [a, b].
					List<string> list = new List<string>(text.Split(new string[]
					{
						","
					}, StringSplitOptions.RemoveEmptyEntries));
					// The match is case-sensitive, so "Proxy" and "proxy" are stored as separate
					// entries. An empty text box never matches, because empty entries were
					// removed, so it appends only a trailing comma that the Trim below strips
					// again.
					if (!list.Contains(this.txtProxyServer.Text))
					{
						// Worked example: stored "p1,p2" plus text "p3" gives "p1,p2,p3". Stored
						// "" plus "p3" gives ",p3", which is written as "p3".
						text = text + "," + this.txtProxyServer.Text;
						this.objUtil.WriteIntoIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Server", text.Trim(new char[]
						{
							','
						}));
					}
					this.txtProxyServer.Invalidate();
					// The in-memory text may still carry stray commas. The split below drops them,
					// so the autocomplete list holds only non-empty entries.
					if (!string.IsNullOrEmpty(text.Trim(new char[]
					{
						','
					})))
					{
						string[] array = text.Split(new string[]
						{
							","
						}, StringSplitOptions.RemoveEmptyEntries);
						// A fresh collection replaces the old custom source, so the suggestions
						// always match the stored history.
						AutoCompleteStringCollection autoCompleteStringCollection = new AutoCompleteStringCollection();
						autoCompleteStringCollection.AddRange(array);
						this.txtProxyServer.AutoCompleteCustomSource = autoCompleteStringCollection;
					}
					list.Clear();
					text = string.Empty;
					// Same merge as for the server, applied to the port history under the Port
					// key.
					this.objUtil.ReadFromIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Port", ref text);
					list = new List<string>(text.Split(new string[]
					{
						","
					}, StringSplitOptions.RemoveEmptyEntries));
					if (!list.Contains(this.txtProxyPort.Text))
					{
						text = text + "," + this.txtProxyPort.Text;
						this.objUtil.WriteIntoIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Port", text.Trim(new char[]
						{
							','
						}));
					}
					this.txtProxyPort.Invalidate();
					if (!string.IsNullOrEmpty(text.Trim(new char[]
					{
						','
					})))
					{
						string[] array2 = text.Split(new string[]
						{
							","
						}, StringSplitOptions.RemoveEmptyEntries);
						AutoCompleteStringCollection autoCompleteStringCollection2 = new AutoCompleteStringCollection();
						autoCompleteStringCollection2.AddRange(array2);
						this.txtProxyPort.AutoCompleteCustomSource = autoCompleteStringCollection2;
					}
					list.Clear();
					text = string.Empty;
					// Same merge applied to the user name history. Passwords are never added to
					// AutoComp.ini.
					this.objUtil.ReadFromIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Username", ref text);
					list = new List<string>(text.Split(new string[]
					{
						","
					}, StringSplitOptions.RemoveEmptyEntries));
					if (!list.Contains(this.txtProxyUsername.Text))
					{
						text = text + "," + this.txtProxyUsername.Text;
						this.objUtil.WriteIntoIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Username", text.Trim(new char[]
						{
							','
						}));
					}
					this.txtProxyUsername.Invalidate();
					if (!string.IsNullOrEmpty(text.Trim(new char[]
					{
						','
					})))
					{
						string[] array3 = text.Split(new string[]
						{
							","
						}, StringSplitOptions.RemoveEmptyEntries);
						AutoCompleteStringCollection autoCompleteStringCollection3 = new AutoCompleteStringCollection();
						autoCompleteStringCollection3.AddRange(array3);
						this.txtProxyUsername.AutoCompleteCustomSource = autoCompleteStringCollection3;
					}
					list.Clear();
					// The tray icon is made visible before the form hides, so the application can
					// still be reached from the tray.
					this.notifyIconTray.Visible = true;
					base.Hide();
				}
				catch (Exception ex)
				{
					string message = ex.Message;
					this.objUtil.Write_Trace("Error in Preferences.pic_Close_MouseUp: " + message);
				}
			}
		}

		/// <summary>
		/// Right-click only sets the tooltip. Any other button runs the same history merge and
		/// hide-to-tray as Preferences_FormClosing, so changes to one sequence should be made in
		/// both.
		/// </summary>
		private void pic_Close_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right)
				{
					this.toolTip1.SetToolTip(this.pic_Close, ToolTips.GetLocalizationString("TT_MINTOTRAY"));
				}
				else
				{
					string text = string.Empty;
					this.objUtil.ReadFromIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Server", ref text);
					List<string> list = new List<string>(text.Split(new string[]
					{
						","
					}, StringSplitOptions.RemoveEmptyEntries));
					if (!list.Contains(this.txtProxyServer.Text))
					{
						text = text + "," + this.txtProxyServer.Text;
						this.objUtil.WriteIntoIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Server", text.Trim(new char[]
						{
							','
						}));
					}
					this.txtProxyServer.Invalidate();
					if (!string.IsNullOrEmpty(text.Trim(new char[]
					{
						','
					})))
					{
						string[] array = text.Split(new string[]
						{
							","
						}, StringSplitOptions.RemoveEmptyEntries);
						AutoCompleteStringCollection autoCompleteStringCollection = new AutoCompleteStringCollection();
						autoCompleteStringCollection.AddRange(array);
						this.txtProxyServer.AutoCompleteCustomSource = autoCompleteStringCollection;
					}
					list.Clear();
					text = string.Empty;
					this.objUtil.ReadFromIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Port", ref text);
					list = new List<string>(text.Split(new string[]
					{
						","
					}, StringSplitOptions.RemoveEmptyEntries));
					if (!list.Contains(this.txtProxyPort.Text))
					{
						text = text + "," + this.txtProxyPort.Text;
						this.objUtil.WriteIntoIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Port", text.Trim(new char[]
						{
							','
						}));
					}
					this.txtProxyPort.Invalidate();
					if (!string.IsNullOrEmpty(text.Trim(new char[]
					{
						','
					})))
					{
						string[] array2 = text.Split(new string[]
						{
							","
						}, StringSplitOptions.RemoveEmptyEntries);
						AutoCompleteStringCollection autoCompleteStringCollection2 = new AutoCompleteStringCollection();
						autoCompleteStringCollection2.AddRange(array2);
						this.txtProxyPort.AutoCompleteCustomSource = autoCompleteStringCollection2;
					}
					list.Clear();
					text = string.Empty;
					this.objUtil.ReadFromIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Username", ref text);
					list = new List<string>(text.Split(new string[]
					{
						","
					}, StringSplitOptions.RemoveEmptyEntries));
					if (!list.Contains(this.txtProxyUsername.Text))
					{
						text = text + "," + this.txtProxyUsername.Text;
						this.objUtil.WriteIntoIni(this.LOCALPATH + this.IBCOMMON + "\\", "AutoComp.ini", "ProxySettings", "Username", text.Trim(new char[]
						{
							','
						}));
					}
					this.txtProxyUsername.Invalidate();
					if (!string.IsNullOrEmpty(text.Trim(new char[]
					{
						','
					})))
					{
						string[] array3 = text.Split(new string[]
						{
							","
						}, StringSplitOptions.RemoveEmptyEntries);
						AutoCompleteStringCollection autoCompleteStringCollection3 = new AutoCompleteStringCollection();
						autoCompleteStringCollection3.AddRange(array3);
						this.txtProxyUsername.AutoCompleteCustomSource = autoCompleteStringCollection3;
					}
					list.Clear();
					this.notifyIconTray.Visible = true;
					base.Hide();
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.pic_Close_MouseUp: " + message);
			}
		}

		/// <summary>
		/// Only the left button minimizes. Other buttons are ignored.
		/// </summary>
		private void pic_Minimize_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Left)
				{
					this.WindowState = FormWindowState.Minimized;
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.pic_Minimize_MouseUp: " + message);
			}
		}

		/// <summary>
		/// Switches the form's cursor, not only the label's, to a hand.
		/// </summary>
		private void lblMPCSettings_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				this.Cursor = Cursors.Hand;
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.lblMPCSettings_MouseMove: " + message);
			}
		}

		/// <summary>
		/// Setting Handled suppresses the keystroke. Digits, control keys such as Backspace, and
		/// '.' reach the box, and every other character is dropped.
		/// </summary>
		private void txtProxyPort_KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
				e.Handled = (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.');
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				this.objUtil.Write_Trace("Error in Preferences.txtProxyPort_KeyPress: " + message);
			}
		}
	}
}
