/*
 * Applies remote-managed lock flags to the scheduler controls, lays the control out in one of two
 * modes, and handles selecting, stopping and deleting entries in the schedule list. On load, and
 * again whenever a list row is chosen, CurrentUserName and CurrentBackupSetName_Lock are set first
 * and UpdateSchedulerLockSettings is called after them, because that method reads both. Lock state
 * is kept in schLockSettings_Instance and mirrored in the visibility of the lock pictures, which
 * IsAnySettingLocked reads back. Layout runs ArrangeComponents to position panels and then
 * SchPanelResize to size them, with _showlistview choosing the list-view branch or the
 * single-settings branch. The list handlers share m_SelectedIndex, m_schstruct, bSettingsChanged
 * and m_LoadFlag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IDComponent;
using IDComponent.Utility;
using System.Linq;
using System.Threading;
using System.Xml.XPath;
using TreeViewControl;
using System.Net.Mail;

using UserControls.Utility;

namespace UserControls
{
	public partial class SchControl : UserControl
	{
		#region Private functions

		/// <summary>
		/// When the box still shows the localized example placeholder, the caret moves to the start
		/// instead of staying where the user clicked; the placeholder text itself is left in place.
		/// </summary>
		private void txtEmailNotification_Click(object sender, EventArgs e)
		{
			if (txtEmailNotification.Text == LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE_EMAIL"))
			{
				txtEmailNotification.SelectionStart = 0;
			}
		}

		#endregion Private functions 

		/// <summary>
		/// Checking the box only clears the placeholder so an address can be typed. Unchecking it
		/// also resets the notification mode and stores MAILNOTI as 0 in the user's profile.
		/// </summary>
		private void ChkEmailNotification_CheckedChanged(object sender, EventArgs e)
		{
			IDComponent.Utility.Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);

			if (ChkEmailNotification_schctrl.Checked)
			{
				if (txtEmailNotification.Text == LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE_EMAIL"))
				{
					txtEmailNotification.Text = "";
				}
			}
			else
			{
				// Both radios are cleared as well as disabled, so no notify mode stays selected
				// while email notification is off.
				rbnNotifyAlways_schctrl.Checked = rbnNotifyFailure_schctrl.Checked = false;

				rbnNotifyAlways_schctrl.Enabled = rbnNotifyFailure_schctrl.Enabled = false;

				objUtil.WriteUserProfile(
					m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + m_GlobalOp.sUsername + "\\", IBWINSERVERINI,
					ELMERAIDRIVE, "MAILNOTI", "0");
				// Reuses the leave handler so the text box gets the same treatment it gets when
				// focus leaves it.
				txtEmailNotification_Leave(sender, e);
			}
		}

        #region Scheduler lock settings

        /// <summary>
        /// User whose lock string UpdateSchedulerLockSettings fetches; assign it before calling
        /// that method.
        /// </summary>
        public string CurrentUserName { get; set; }

        /// <summary>
        /// Backup set name that UpdateSchedulerLockSettings uses to choose which block of lock
        /// flags applies; when it is empty, every lock flag is cleared.
        /// </summary>
        public string CurrentBackupSetName_Lock { get; set; }

        /// <summary>
        /// Manages the Lock/Unlock properties of Scheduler options.
        /// </summary>
        public void UpdateSchedulerLockSettings()
        {
            // Unlike the other helpers here, this Util is built from the local path and the
            // startup path rather than from m_GlobalOp.
            IDComponent.Utility.Util objUtil = new Util(Util.GetLocalPath(), Application.StartupPath);
            string strLockSettings = objUtil.GetRemoteManageLockSettings(CurrentUserName);
            bool isBackupOrRestoreset = false;

            // The lock string is read as a row of '0'/'1' characters. Twenty-two characters are
            // needed because the highest block read, 16 to 21, ends there. When the string is
            // shorter or empty, the flags in schLockSettings_Instance are not reset and keep their
            // previous values.
            if (!string.IsNullOrEmpty(strLockSettings) && strLockSettings.Length >= 22)
            {
                // Six consecutive flags are read starting at this index: positions 10 to 15 by
                // default, or 16 to 21 for a VssMsSql set. For a VssMsSql set, for example,
                // character 16 is the time lock and character 21 is the missed-backup lock.
                int index = 10;
                // With no set name, or with a set type other than Backup or VssMsSql,
                // isBackupOrRestoreset stays false, so all six flags below become false
                // (unlocked).
                if (!string.IsNullOrEmpty(CurrentBackupSetName_Lock))
                {
                    BackupSetType? currentBackupsetType = objUtil.GetBackupsetType(CurrentBackupSetName_Lock, CurrentUserName);

                    if(currentBackupsetType == BackupSetType.Backup || currentBackupsetType == BackupSetType.VssMsSql)
                    {
                        isBackupOrRestoreset = true;
                    }

                    if(currentBackupsetType == BackupSetType.VssMsSql)
                    {
                        index = 16;
                    }
                }

                // Each later line advances the index with ++index, in the order time, days,
                // cutoff, email, desktop, missed. When isBackupOrRestoreset is false, &&
                // short-circuits and the index is not advanced, which does not matter because
                // every result is then false.
                schLockSettings_Instance.IsTimeLocked = (isBackupOrRestoreset && strLockSettings[index] == '1') ? true : false; // ManageSchedulerRule (Time)
                schLockSettings_Instance.IsDaysLocked = (isBackupOrRestoreset && strLockSettings[++index] == '1') ? true : false; // ManageSchedulerRule (Days)
                schLockSettings_Instance.IsCutoffTimeLocked = (isBackupOrRestoreset && strLockSettings[++index] == '1') ? true : false; // ManageSchedulerRule (Cutoff)
                schLockSettings_Instance.IsEMailNotificationLocked = (isBackupOrRestoreset && strLockSettings[++index] == '1') ? true : false;
                schLockSettings_Instance.IsNotifyMeOnDesktopLocked = (isBackupOrRestoreset && strLockSettings[++index] == '1') ? true : false; // ShowBackupStatusOnDesktop
                schLockSettings_Instance.IsStartMissedSchBkpLocked = (isBackupOrRestoreset && strLockSettings[++index] == '1') ? true : false;
            }

            // A days lock disables everything inside flowPnlDays except pictures, shows its lock
            // icon, and also disables the Immediate and Hourly options.
            ChangeEnableStatus(flowPnlDays, !schLockSettings_Instance.IsDaysLocked);
            pictSchFreqDis.Visible = schLockSettings_Instance.IsDaysLocked;
            chkImmediate_schctrl.Enabled = !schLockSettings_Instance.IsDaysLocked;
            optHourly_schctrl.Enabled = !schLockSettings_Instance.IsDaysLocked;

            // A frequency counts as chosen when any direct CheckBox child of Panel_DaysCheckBox is
            // fully Checked, or when Hourly or Immediate is checked. An Indeterminate state does
            // not count.
            bool anyDaySelected = false;
            foreach (Control ctrl in this.Panel_DaysCheckBox.Controls)
            {
                if (ctrl is CheckBox && (ctrl as CheckBox).CheckState == CheckState.Checked)
                {
                    anyDaySelected = true;
                    break;
                }
            }

            if (!anyDaySelected)
            {
                if (optHourly_schctrl.Checked || chkImmediate_schctrl.Checked)
                {
                    anyDaySelected = true;
                }
            }

            // ManageSchedulerRule (Time)
            if (!schLockSettings_Instance.IsTimeLocked && anyDaySelected)
            {
                panel4.Enabled = true;
                DTPicker.Enabled = true;
            }
            else
            {
                panel4.Enabled = false;
                DTPicker.Enabled = false;
            }
            pictJobTimeDis.Visible = schLockSettings_Instance.IsTimeLocked;

            // ManageSchedulerRule (Cutoff)
            if (!schLockSettings_Instance.IsCutoffTimeLocked && anyDaySelected)
            {
                chkCutoffTime_schctrl.Enabled = true;
                DTPCutoffTime.Enabled = true;
                pictCutOffDis.Visible = schLockSettings_Instance.IsCutoffTimeLocked;
            }
            else
            {
                chkCutoffTime_schctrl.Enabled = false;
                DTPCutoffTime.Enabled = false;
                pictCutOffDis.Visible = schLockSettings_Instance.IsCutoffTimeLocked;
            }

            // ManageSchedulerEmail
            if (!schLockSettings_Instance.IsEMailNotificationLocked && anyDaySelected)
            {
                ChangeEnableStatus(pnlEmailNotification, true);

                if (ChkEmailNotification_schctrl.Checked)
                {
                    if (txtEmailNotification.Text == LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE_EMAIL"))
                    {
                        txtEmailNotification.Text = "";
                    }
                }
                else
                {
                    rbnNotifyAlways_schctrl.Checked = rbnNotifyFailure_schctrl.Checked = false;
                    rbnNotifyAlways_schctrl.Enabled = rbnNotifyFailure_schctrl.Enabled = false;
                    // Called with null arguments, so the leave handler has to work without sender
                    // or event args.
                    txtEmailNotification_Leave(null, null);
                }
            }
            else
            {
                // Whether the panel is locked or has no frequency chosen, only its child controls
                // are disabled; the checkbox value is left as it is.
                ChangeEnableStatus(pnlEmailNotification, false);
            }
            pictEmailDis.Visible = schLockSettings_Instance.IsEMailNotificationLocked;

            if (!schLockSettings_Instance.IsNotifyMeOnDesktopLocked && anyDaySelected)
            {
                chkdesktop_schctrl.Enabled = true;
            }
            else
            {
                chkdesktop_schctrl.Enabled = false;
            }
            pictDeskNotiDis.Visible = schLockSettings_Instance.IsNotifyMeOnDesktopLocked;

            /* added for settings Run a scheduled backup set as soon as possible after a scheduled occurrence is missed */
            if (!schLockSettings_Instance.IsStartMissedSchBkpLocked && anyDaySelected)
            {
                chkMissedBackup_schctrl.Enabled = true;
            }
            else
            {
                chkMissedBackup_schctrl.Enabled = false;
            }
            pictMissedSchDis.Visible = schLockSettings_Instance.IsStartMissedSchBkpLocked;

            // Hides the stop label if any setting has been locked.
            if (IsAnySettingLocked())
            {
                lbl_SchDelete_schctrl.Visible = false;
            }
        }

        /// <summary>
        /// Checks if any setting has been locked.
        /// </summary>
        /// <returns>True, if any setting has been locked.</returns>
        private bool IsAnySettingLocked()
        {
            // Visible on a WinForms control reads false while any parent is hidden, so this
            // reflects lock state only once the pictures' parents are shown.
            if (pictJobTimeDis.Visible || pictSchFreqDis.Visible || pictCutOffDis.Visible || pictEmailDis.Visible || pictDeskNotiDis.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables / disables the content of control, including any nested controls.
        /// </summary>
        /// <param name="panel">The control of which the content is to be manipulated</param>
        /// <param name="isEnable">If set to true, enables the content; otherwise disables it.</param>
        private void ChangeEnableStatus(Control panel, bool isEnable)
        {
            // Recurses into nested panels instead of toggling them, so each container stays
            // enabled and only its leaf controls change. PictureBoxes are skipped so the lock
            // icons are not greyed out.
            try
            {
                for (int x = 0; x < panel.Controls.Count; x++)
                {
                    Control ctrl = panel.Controls[x];

                    if (ctrl is BufferedFlowLayoutPanel)
                    {
                        ChangeEnableStatus((BufferedFlowLayoutPanel)ctrl, isEnable);
                    }
                    else if (ctrl is Panel)
                    {
                        ChangeEnableStatus((Panel)ctrl, isEnable);
                    }
                    else if (ctrl is PictureBox)
                    {
                        // Ignores the PictureBox.
                    }
                    else
                    {
                        // The EnabledChanged handler is detached so it does not fire during this
                        // change, then attached again. Because removing a handler that is not
                        // attached does nothing, each leaf control ends up with exactly one
                        // subscription.
                        ctrl.EnabledChanged -= SchedulerEmailNotificationEnabledChanged;
                        ctrl.Enabled = isEnable;
                        ctrl.EnabledChanged += SchedulerEmailNotificationEnabledChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so controls after the failing one keep their old
                // Enabled state; the error is only traced.
                Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
                objUtil.Write_Trace(string.Format("Exception in ChangeEnableStatus() : {0}", ex.Message));
            }
        }

        #endregion Scheduler lock settings

        /// <summary>
        /// Builds the layout for the mode chosen by _showlistview, then applies the lock settings
        /// for the current user and set last.
        /// </summary>
        private void SchControl_Load(object sender, EventArgs e)
        {
            // The English word "Example" is replaced with its localized form, but only when the
            // text box is disabled.
            if (txtEmailNotification.Text.Contains("Example"))
            {
                if (!txtEmailNotification.Enabled)
                {
                    txtEmailNotification.Text = txtEmailNotification.Text.Replace("Example",
                        LocalizationUtility.GetLocalizedMessage("MSG_EXAMPLE"));
                }
            }

            // To display backupset name dropdown based on conditional parameter : ShowScheduleType(1) & ShowMBS(1)
            if (ShowMultiBkpset && ShowBackupsetCmbBox)
            {
                pnl_BackupsetName.Show();
            }

            if (_showlistview)
            {
                // To display scheduler list panel if conditional parameter : shch(1)
                flowLayoutPanel1.Size = this.Size;
                flowLayoutPanel1.Height = 540;
                flowLayoutPanel1.Width -= 2;
                panelSch6.Show();
                if (flowLayoutPanel1.Controls.Contains(panelSch5_schctrl))
                {
                    // In list mode panelSch5_schctrl is taken out of the flow panel, so it is not
                    // laid out there.
                    flowLayoutPanel1.Controls.Remove(panelSch5_schctrl);
                }
                
                flowLayoutPanel4.Margin = new System.Windows.Forms.Padding(flowLayoutPanel4.Margin.Left, 0,
                    flowLayoutPanel4.Margin.Right, flowLayoutPanel4.Margin.Bottom);
                pnl_SchOperations_schctrl.Show();

                ArrangeComponents();
                DrawPanelBorder();

                lbl_ManageAllSch_schctrl.Visible = false;
                lbl_SchStop_schctrl.Visible = false;
                lbl_SchDelete_schctrl.Visible = false;

                // Settings panels get 15 px side margins and a 3 px top margin; panelSch1 gets a
                // top margin of 1.
                int top = 3, bottom = 0, left = 15, right = 15;
                panelSch1.Margin = new Padding(left, 1, right, bottom);
                flowPnlDays.Margin = new Padding(left, top, right, bottom);

                panelSch3_schctrl.Margin = new Padding(left, top, right, bottom);

                pnlEmailNotification.Margin = new Padding(left, top, right, bottom);

                int maxWidth = 0;

                int pad2 = panelSch1.Left;
                // The usable width is the client width minus panelSch1's left offset on both
                // sides. For example, a client width of 700 with panelSch1.Left of 16 gives 668.
                maxWidth = flowLayoutPanel1.ClientSize.Width - pad2 * 2;

                panelSch1.MinimumSize = new Size(maxWidth, panelSch1.Height);
                panelSch1.Width = maxWidth;

                flowPnlDays.MinimumSize = new Size(maxWidth, flowPnlDays.Height);
                flowPnlDays.Width = maxWidth - right;

                panelSch3_schctrl.MinimumSize = new Size(maxWidth, panelSch3_schctrl.Height);
                panelSch3_schctrl.Width = maxWidth;

                pnlEmailNotification.MinimumSize = new Size(maxWidth, pnlEmailNotification.Height);
                pnlEmailNotification.Width = maxWidth;
            }
            else
            {
                // To display scheduler settings panel
                flowLayoutPanel4.Margin = new System.Windows.Forms.Padding(flowLayoutPanel4.Margin.Left, 45,
                    flowLayoutPanel4.Margin.Right, flowLayoutPanel4.Margin.Bottom);
                pnl_SchOperations_schctrl.Hide();
                lbl_ManageAllSch_schctrl.Visible = true;

                ArrangeComponents();
            }

            // These two values must be assigned before UpdateSchedulerLockSettings, which reads
            // them to fetch and index the lock string.
            CurrentUserName = m_GlobalOp.sUsername;
            CurrentBackupSetName_Lock = _currentBkpSet;

            UpdateSchedulerLockSettings();
        }

        /// <summary>
        /// Arranges the controls of the form based on the aspect ratio and the client resolution.
        /// </summary>
        private void ArrangeComponents()
        {
            // In list mode the header is hidden, the schedule list panel sits on top, and the
            // settings panels are stacked 3 px apart starting 20 px below it. The operations panel
            // is aligned to the right edge of panelSch6.
            if (_showlistview)
            {
                MainHeader.Visible = false;
                flowLayoutPanel1.Margin = new Padding(0, 0, 0, 0);
                flowLayoutPanel1.Location = new Point(1, panelSch6.Bottom + 1);
                panelSch6.BackColor = System.Drawing.Color.FromArgb(234, 241, 247);
                panelSch6.Width = flowLayoutPanel1.Width;
                pnl_SchOperations_schctrl.Location = new Point((panelSch6.Right - pnl_SchOperations_schctrl.Width) + 5,
                    panelSch6.Bottom);

                panelSch1.Location = new Point(1, panelSch6.Bottom + 20);
                flowPnlDays.Location = new Point(1, panelSch1.Bottom + 3);
                panelSch3_schctrl.Location = new Point(1, flowPnlDays.Bottom + 3);
                pnlEmailNotification.Location = new Point(1, panelSch3_schctrl.Bottom + 3);

                SchPanelResize();
            }
            else
            {
                // In settings mode the panels are stacked 30 px apart under the header, the
                // manage-all label is right-aligned under panelSch5_schctrl, and the control's
                // height is fitted to 10 px below that label.
                MainHeader.Visible = true;
                MainHeader.Location = new Point(28, 0);
                flowLayoutPanel1.Location = new Point(30, MainHeader.Bottom + 1);

                panelSch1.Location = new Point(0, 0);
                flowPnlDays.Location = new Point(1, panelSch1.Bottom + 30);
                panelSch3_schctrl.Location = new Point(1, flowPnlDays.Bottom + 30);
                pnlEmailNotification.Location = new Point(1, panelSch3_schctrl.Bottom + 30);
                panelSch5_schctrl.Location = new Point(1, pnlEmailNotification.Bottom + 30);
                lbl_ManageAllSch_schctrl.Location = new Point(panelSch5_schctrl.Right - lbl_ManageAllSch_schctrl.Width, panelSch5_schctrl.Bottom + 10);
                flowLayoutPanel4.Location = new Point(15, panelSch5_schctrl.Bottom + 13);
                this.Height = lbl_ManageAllSch_schctrl.Bottom + 10;

                MainHeader.Width = panelSch1.Width + 4;

                // Both branches finish with SchPanelResize, so the widths always follow the new
                // positions.
                SchPanelResize();
            }
        }

        private void DrawPanelBorder()
        {
        }

        /// <summary>
        /// Returns the control's own list instance rather than a copy, so any change a caller makes
        /// affects the schedules held here.
        /// </summary>
        public List<GlobalType.Scheduledval> GetSchList()
		{
			return m_schlist;
		}

		#region Protected functions

		/// <summary>
		/// Trace output is dropped while m_GlobalOp is null.
		/// </summary>
		private void Write_Trace(string str)
		{
			if (m_GlobalOp != null)
			{
				Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
				objUtil.Write_Trace(str);
			}
		}

		#endregion Private functions

		#region Events

		/// <summary>
		/// Checked day boxes are drawn bold and unchecked ones regular, both at 12 px, with a new
		/// Font created on every toggle.
		/// </summary>
		private void ChkBoxWeeks_CheckedChanged(object sender, EventArgs e)
		{
			if ((sender as CheckBox).Checked)
				(sender as CheckBox).Font = new Font(strFontName, 12F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
			else
				(sender as CheckBox).Font = new Font(strFontName, 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
		}

		#region Sch control Resiz

		/// <summary>
		/// Layout is suspended while sizes are changed and resumed at the end, so the flow panel
		/// rearranges once.
		/// </summary>
		private void SchPanelResize()
		{
			this.flowLayoutPanel1.SuspendLayout();

			if (_showlistview)
			{
				// In list mode the flow panel's height is forced to 300, the control's height is
				// set to 40 px below it, and the bottom bar is fixed at 35 px with a 28 px save
				// button. Because the height is fixed, a repeated pass computes the same control
				// height.
				flowLayoutPanel1.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height - this.bufferedFlowLayoutPanel1.Height);
				bufferedFlowLayoutPanel1.BackColor = System.Drawing.Color.White;
				bufferedFlowLayoutPanel1.Top = flowLayoutPanel1.Height;
				bufferedFlowLayoutPanel1.Size = new System.Drawing.Size(this.Width, this.bufferedFlowLayoutPanel1.Size.Height);

				flowLayoutPanel1.Height = 300;

				this.Height = flowLayoutPanel1.Bottom + 40;
				bufferedFlowLayoutPanel1.Width = flowLayoutPanel1.Width - 2;
				cstbtnSaveChanges.Height = 28;
				bufferedFlowLayoutPanel1.Height = 35;
			}
			else
			{
				// In settings mode the flow panel fills the control minus 50 px of width and minus
				// the bar, the header and 5 px of height, and the bar is placed directly under it.
				flowLayoutPanel1.Size = new Size(this.Size.Width - 50, this.Size.Height - this.bufferedFlowLayoutPanel1.Height - MainHeader.Height - 5);
				bufferedFlowLayoutPanel1.BackColor = System.Drawing.Color.White;
				bufferedFlowLayoutPanel1.Top = MainHeader.Height + flowLayoutPanel1.Height + 5;
				bufferedFlowLayoutPanel1.Size = new Size(this.Width - 5, this.bufferedFlowLayoutPanel1.Size.Height);
			}

			flowLayoutPanel1.Width -= 2;

			int maxWidth = 0;

			int pad2 = panelSch1.Left;
			// The same width rule as in SchControl_Load. Both the minimum and the maximum width
			// are set to it, so each panel is held at exactly that width while its height limits
			// are kept.
			maxWidth = flowLayoutPanel1.ClientSize.Width - pad2 * 2;


			panelSch1.MinimumSize = new Size(maxWidth, panelSch1.MinimumSize.Height);
			panelSch1.MaximumSize = new Size(maxWidth, panelSch1.MaximumSize.Height);
			panelSch1.Width = maxWidth;

			flowPnlDays.MinimumSize = new Size(maxWidth, flowPnlDays.MinimumSize.Height);
			flowPnlDays.MaximumSize = new Size(maxWidth, flowPnlDays.MaximumSize.Height);
			flowPnlDays.Width = maxWidth;

			panelSch3_schctrl.MinimumSize = new Size(maxWidth, panelSch3_schctrl.MinimumSize.Height);
			panelSch3_schctrl.MaximumSize = new Size(maxWidth, panelSch3_schctrl.MaximumSize.Height);
			panelSch3_schctrl.Width = maxWidth;

			pnlEmailNotification.MinimumSize = new Size(maxWidth, pnlEmailNotification.MinimumSize.Height);
			pnlEmailNotification.MaximumSize = new Size(maxWidth, pnlEmailNotification.MaximumSize.Height);
			pnlEmailNotification.Width = maxWidth;

			panelSch5_schctrl.MinimumSize = new Size(maxWidth, panelSch5_schctrl.MinimumSize.Height);
			panelSch5_schctrl.MaximumSize = new Size(maxWidth, panelSch5_schctrl.MaximumSize.Height);
			panelSch5_schctrl.Width = maxWidth;

			flowLayoutPanel4.MinimumSize = new Size(maxWidth, flowLayoutPanel4.MinimumSize.Height);
			flowLayoutPanel4.MaximumSize = new Size(maxWidth, flowLayoutPanel4.MaximumSize.Height);
			flowLayoutPanel4.Width = maxWidth;

			if (_showlistview)
			{
				// The save button's left margin pushes it to the right edge. For example, with a
				// width of 668 and a 100 px button, the margin is 668 - 100 - 25 = 543. In
				// settings mode the manage-all label's width and 30 px are taken off instead.
				cstbtnSaveChanges.Margin = new Padding(flowLayoutPanel4.Width - (cstbtnSaveChanges.Width) - 25,
							   cstbtnSaveChanges.Margin.Top, cstbtnSaveChanges.Margin.Right, cstbtnSaveChanges.Margin.Bottom);
				panelSch6.Width = (flowLayoutPanel1.Width) + 10;
				panelSch6.Height = 120;
				Sch_list_lv.Columns[0].Width = 160;
			}
			else
			{
				cstbtnSaveChanges.Margin = new Padding(flowLayoutPanel4.Width - (cstbtnSaveChanges.Width + lbl_ManageAllSch_schctrl.Width) - 30,
							   cstbtnSaveChanges.Margin.Top, cstbtnSaveChanges.Margin.Right, cstbtnSaveChanges.Margin.Bottom);
				lbl_ManageAllSch_schctrl.Location = new Point(panelSch5_schctrl.Right - lbl_ManageAllSch_schctrl.Width, panelSch5_schctrl.Bottom + 10);
			}


			// The lock icons are moved toward the right of their panels. For example, with a panel
			// width of 668 the cutoff icon's left margin is 73 and the email icon's is 623.
			pictCutOffDis.Margin = new Padding(panelSch3_schctrl.Width - 595, pictCutOffDis.Margin.Top,
				pictCutOffDis.Margin.Right, pictCutOffDis.Margin.Bottom);
			pictEmailDis.Margin = new Padding(pnlEmailNotification.Width - 45, pictEmailDis.Margin.Top,
				pictEmailDis.Margin.Right, pictEmailDis.Margin.Bottom);

			// Backupset dropdown is repositioned
			pnl_BackupsetName.Location = new Point(MainHeader.Width - pnl_BackupsetName.Width - 20, 10);

			this.flowLayoutPanel1.ResumeLayout();
		}

		/// <summary>
		/// Every resize reruns the full size calculation for the current mode.
		/// </summary>
		private void SchControl_Resize(object sender, EventArgs e)
		{
			SchPanelResize();
		}

		#endregion Sch control Resiz

		/// <summary>
		/// Handles a change of selection in the schedule list. Clicking the row that is already
		/// selected only rechecks the locks. If there are unsaved changes, the user is asked
		/// whether to save them to the previously selected record before the new one is shown.
		/// </summary>
		private void Sch_list_lv_Click(object sender, EventArgs e)
		{
            ListView schview = sender as ListView;
            try
			{
				if ((schview as ListView).SelectedItems.Count > 0)
				{
					if (m_SelectedIndex == (schview as ListView).SelectedItems[0].Index)
					{
                        if (IsAnySettingLocked())
                        {
                            lbl_SchDelete_schctrl.Visible = false;
                        }
                        return;
					}

					if (bSettingsChanged)
					{
						// Asks if need to save changes
						if (MessageBoxForm.Show(
								LocalizationUtility.GetLocalizedMessage("MSG_SETTINGS_CHANGED"), Util.ProductName,
								MessageBoxFormButtons.YesNo) == DialogResult.Yes)
						{
							// A previously selected row still marked "Not Scheduled" is written
							// out with WriteSchData and then removed from the list.
							if (schview.Items[m_SelectedIndex].SubItems[0].Text == "Not Scheduled")
							{
								// Case 294, 708
								WriteSchData(m_schstruct);

								Sch_list_lv.Items.RemoveAt(m_SelectedIndex);
							}
							else
							{
								try
								{
                                    // Asking user to provide user-email id to accept scheduler report mail.
                                    if (!IfEmailValid())
                                    {
                                        // When the email address is invalid, the selection goes
                                        // back to the previous row and the switch is abandoned, so
                                        // the unsaved changes stay on screen.
                                        schview.SelectedItems.Clear();
                                        schview.Items[m_SelectedIndex].Selected = true;
                                        return;
                                    }

									bool sLftFlag = m_LoadFlag;
									// m_LoadFlag is held true while the record is filled and
									// saved, which stops DTPicker_Update from refreshing the list
									// view during this programmatic save. The finally block
									// restores the old value even if the save throws.
									m_LoadFlag = true;
									try
									{
										Sch_Filldata(ref m_schstruct);
										cstbtnSaveChanges_Click(null, null);
									}
									finally
									{
										m_LoadFlag = sLftFlag;
									}
								}
								catch (Exception ex)
								{
									Write_Trace("Sch_list_lv_Click: " + ex.Message);
								}
							}
						}
						else
						{
							// Discards the changes
							mnu_Refresh_Click(null, null);
						}
					}

					// Sceheduler list type (Backup set/Restore set) is being checked here.
					// Changes panel setting according to backup set / restore set.

					DispalySelectedSchedulersetings(schview);
				}
				else
				{
					lbl_SchStop_schctrl.Visible = false;
					lbl_SchDelete_schctrl.Visible = false;
				}
			}
			catch (Exception ex)
			{
				Write_Trace("Sch_list_lv_Click: " + ex.Message);
			}
		}

		/// <summary>
		/// This function updates the UI of the controls every time when a new Scheduler item is selected.
		/// </summary>
		/// <param name="schview">ListView of scheduler items.</param>
		/// <returns>Returns username.</returns>
		private string DispalySelectedSchedulersetings(ListView schview)
		{
			lbl_SchDelete_schctrl.Visible = true;
			m_SelectedIndex = SelListIndex = schview.SelectedItems[0].Index;
			
            string sUsername = schview.SelectedItems[0].SubItems[2].Text;
			
            // When AppID is "1" and the row's tag contains the backup-now set name (compared
            // case-insensitively), the schedule fields are made read-only.
            if (SchControl.AppID == "1" && schview.SelectedItems[0].Tag != null && schview.SelectedItems[0].Tag.ToString().ToLowerInvariant().Contains(sBackupnowsetName.ToLowerInvariant()))
			{
				panelSch1.Enabled = panelSch3_schctrl.Enabled = false;
				ChangeEnableStatus(pnlEmailNotification, false);
				ChangeEnableStatus(flowPnlDays, false);
				lbl_SchStop_schctrl.Visible = false;
			}
			else
			{
				panelSch1.Enabled = panelSch3_schctrl.Enabled = true;
				ChangeEnableStatus(pnlEmailNotification, true);
				ChangeEnableStatus(flowPnlDays, true);
				lbl_SchStop_schctrl.Visible = false;
			}

			if (schview.SelectedItems[0].SubItems[3].Text == RESTORE_SET)
			{
				ChangeScheduleType(true);
			}
			else
			{
				ChangeScheduleType(false);
			}
			// DisplaySelectedItem re-enables the panels, so the lock update has to come after it
			// to disable the locked parts again.
			DisplaySelectedItem(sUsername, schview.SelectedItems[0].SubItems[3].Text);

            CurrentUserName = sUsername;
            this.CurrentBackupSetName_Lock = schview.SelectedItems[0].SubItems[3].Text;
            UpdateSchedulerLockSettings();

			return sUsername;
		}


		/// <summary>
		/// Function just shows the selected setting in dialog
		/// </summary>
		/// <param name="sUsername">Username to be shown in dialog</param>
		/// <returns>True if valid selection else false</returns>
		public bool DisplaySelectedItem(string sUsername, string backupsetname)
		{
			bool flag;
			string curr_rec;

			try
			{
				flag = false;

				for (int index = 0; index < m_schlist.Count; index++)
				{
					if ((m_schlist[index].username == sUsername) &&
						(m_schlist[index].BackupsetName.ToLowerInvariant() == backupsetname.ToLowerInvariant()))
					{
						m_schstruct = m_schlist[index];

						Sch_ShowSelectedRecord(m_schstruct);
						flag = true;
						break;
					}
				}
				

				if (SchControl.AppID == "1" && backupsetname.ToLowerInvariant().Contains(sBackupnowsetName.ToLowerInvariant()))
				{
					panelSch1.Enabled = panelSch3_schctrl.Enabled = false;
					ChangeEnableStatus(pnlEmailNotification, false);
					ChangeEnableStatus(flowPnlDays, false);
				}
				else
				{
					panelSch1.Enabled = panelSch3_schctrl.Enabled = true;
					ChangeEnableStatus(pnlEmailNotification, true);
					ChangeEnableStatus(flowPnlDays, true);
				}
			
				Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
				// Reads the cur_rec tag from the schedule data file under sAppPath\IBCOMMON\.
				// _blockkupdate becomes true only when it equals the current record number after
				// trimming; for example, " 3 " matches record "3". An empty tag clears the flag.
				curr_rec = objUtil.CustomXMLReadTagValue(m_GlobalOp.sAppPath +
					"\\" + IBCOMMON + "\\", SCHDATAFILE, "cur_rec");
				if (!string.IsNullOrEmpty(curr_rec))
				{
					if (m_schstruct.recordno == curr_rec.Trim())
					{
						_blockkupdate = true;
					}
					else
					{
						_blockkupdate = false;
					}
				}
				else
				{
					_blockkupdate = false;
				}

				return flag;
			}
			catch (Exception ex)
			{
				Write_Trace("DisplaySelectedItem: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Function used to add new backupset to backupset drop down in SCH panel.
		/// </summary>
		/// <param name="bkpsetname">New backup / restore set name</param>
		/// <returns>Returns true if id is sucessfully added in scheduler, otherwise returns false.</returns>
		public bool AddBackupsetToSchCmbbox(string bkpsetname)
		{
			try
			{
				if (cmbbox_Backupsetname.Items.Cast<string>().ToList().Any(s => s.ToLowerInvariant() == bkpsetname.Trim().ToLowerInvariant()))
				{
					cmbbox_Backupsetname.Text = bkpsetname;
				}
				else
				{
					cmbbox_Backupsetname.SelectedIndex = cmbbox_Backupsetname.Items.Add(bkpsetname);
				}

				pnl_BackupsetName.Visible = true;

				return true;
			}
			catch (Exception ex)
			{
				Write_Trace("AddBackupsetToSchCmbbox: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Only list mode draws a border, starting at the bottom of panelSch6 and running the width
		/// of the flow panel. Drawing errors are swallowed.
		/// </summary>
		private void SchControl_Paint(object sender, PaintEventArgs e)
		{
			if (_showlistview)
			{
				try
				{
					Graphics dc = e.Graphics;

					Pen p = new Pen(System.Drawing.Color.FromArgb(255, 171, 180, 197)); // Border line bluish.
					Rectangle rectBoundaries = new Rectangle(panelSch1.Location.X - 2, panelSch1.Location.Y - 2, panelSch5_schctrl.Width + 2, panelSch5_schctrl.Bottom + 2);

					dc.DrawRectangle(p, 0, panelSch6.Bottom, flowLayoutPanel1.Width,
						flowLayoutPanel1.Height - bufferedFlowLayoutPanel1.Height + 5);
				}
				catch (Exception)
				{
				}
			}
		}

		private void DTPicker_KeyPress(object sender, KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// Refreshes the list view and clears bNeedUpdate only when not inside a programmatic load,
		/// as marked by m_LoadFlag.
		/// </summary>
		private void DTPicker_Update(object sender)
		{
			try
			{
				// Value notification only when its latest updated
				if (!m_LoadFlag)
				{
					UpdateSchListView();
					bNeedUpdate = false;
				}
			}
			catch (Exception)
			{
			}
		}

		private void DTPicker_MouseUp(object sender, MouseEventArgs e)
		{
		}

		private void DTPicker_ValueChanged(object sender, EventArgs e)
		{
		}

		private void DTPicker_KeyUp(object sender, KeyEventArgs e)
		{
		}

		#endregion Events

		/// <summary>
		/// A row whose status reads "In Progress..." can only be stopped, and any other row can
		/// only be deleted. With no selection, the menu items keep their previous state.
		/// </summary>
		private void Menu_ManageSchList_Opening(object sender, CancelEventArgs e)
		{
			try
			{
				if (Sch_list_lv.SelectedItems.Count > 0)
				{
					if (Sch_list_lv.SelectedItems[0].SubItems[1].Text == "In Progress...")
					{
						mnu_Stop.Enabled = true;
						mnu_Delete.Enabled = false;
					}
					else
					{
						mnu_Stop.Enabled = false;
						mnu_Delete.Enabled = true;
					}
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Goes through the menu handler, so the user sees the same confirmation before anything is
		/// stopped.
		/// </summary>
		public void StopSchBackup()
		{
			try
			{
				Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
				mnu_Stop_Click(null, null);
			}
			catch (Exception ex)
			{
				Write_Trace("StopSchBackup: " + ex.Message);
			}
		}

		/// <summary>
		/// Asks for confirmation, naming the job as a restore or a backup according to the row at
		/// m_SelectedIndex. It then writes "3" to the matching termination file under sAppPath and
		/// marks the row as stopping. The selection count is checked again after the dialog, so
		/// nothing is written when no row is selected.
		/// </summary>
		private void mnu_Stop_Click(object sender, EventArgs e)
		{
			string bksetname = "";
			try
			{
				Util objUtil = new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath);
				if (Sch_list_lv.SelectedItems.Count > 0)
				{
					bksetname = Sch_list_lv.SelectedItems[0].SubItems[3].Text;
				}

                if (MessageBoxForm.Show(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_STOPSCHEDULEDBKP"), (Sch_list_lv.Items[m_SelectedIndex].SubItems[3].Text == RESTORE_SET ? "restore" : "backup")), "",
                   MessageBoxFormButtons.YesNo) == DialogResult.Yes &&

                   Sch_list_lv.SelectedItems.Count > 0)
				{
					// This comparison ignores case, while the message text above compares the set
					// name to RESTORE_SET exactly.
					if (bksetname.ToLowerInvariant() != RESTORE_SET.ToLowerInvariant())
					{
						objUtil.WriteintoUTF8file(m_GlobalOp.sAppPath, SCH_TERM_FILE, "3", true);
					}
					else
					{
						objUtil.WriteintoUTF8file(m_GlobalOp.sAppPath, SCH_RESTORE_TERM_FILE, "3", true);
					}


					Sch_list_lv.Items[m_SelectedIndex].SubItems[1].Text = LocalizationUtility.GetLocalizedMessage("MSG_STOPNG");
					lbl_SchStop_schctrl.Visible = false;
				}
			}
			catch (Exception ex)
			{
				Write_Trace("mnu_Stop_Click: " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes the selected schedule by clearing all frequency options and writing the record
		/// back as unscheduled. The list is then refreshed and its first row selected.
		/// </summary>
		private void mnu_Delete_Click(object sender, EventArgs e)
		{
			try
			{
				if (Sch_list_lv.SelectedItems.Count > 0)
				{
					// Rows with an empty user name cannot be deleted.
					if (string.IsNullOrEmpty(Sch_list_lv.SelectedItems[0].SubItems[2].Text))
					{
						return;
					}

					if (MessageBoxForm.Show(
							LocalizationUtility.GetLocalizedMessage("MSG_DELETE_RECORD_CONFIRM"), "", MessageBoxFormButtons.YesNo) == DialogResult.No)
					{
						return;
					}

					// Clearing Daily, Immediate and Hourly means the written record has no
					// frequency left.
					if (chkDaily_schctrl.Checked == true)
					{
						chkDaily_schctrl.CheckState = CheckState.Unchecked;
					}

					if (chkImmediate_schctrl.Checked == true)
					{
						chkImmediate_schctrl.CheckState = CheckState.Unchecked;
					}

					if (optHourly_schctrl.Checked == true)
					{
						optHourly_schctrl.CheckState = CheckState.Unchecked;
					}

					UpdateSchListView();
					// m_NoSchFlag is set before WriteData, so that call writes the record as
					// having no schedule.
					m_NoSchFlag = true;
					WriteData(m_schstruct);
					mnu_Refresh_Click(sender, e);
					if (Sch_list_lv.Items.Count > 0)
					{
						bSettingsChanged = false;
						// Resetting m_SelectedIndex to -1 and bSettingsChanged to false makes the
						// simulated click below skip both the same-row early return and the save
						// prompt.
						m_SelectedIndex = -1;
						Sch_list_lv.Items[0].Selected = true;

						Sch_list_lv_Click(Sch_list_lv, null);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
