/*
 * Decides and shows the tray notification that follows a scheduled backup or restore run.
 * ShowBackupNotificationScreen reads the last scheduled set name and the pending ErrMsg code from
 * one shared INI section through objUtil, then puts an error text on the passed notify form. It
 * sets the upgrade flag through IsShowUpgrade, and where no code applies it takes the quota
 * outcome from CheckforQuotaExceed. Every path except a MISSEDBACKUP code on a zero-count run ends
 * in exactly one InitialPanelSettings call. Order matters here: the set name is read before any
 * branch because it shapes both the wording and the quota rule, and the form is shown only after
 * the profile has been cleared.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Security.Principal;
using System.Timers;
using Microsoft.Win32;
using System.Security.Cryptography;
using IDComponent;
using UserControls.Utility;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDComponent.Localization;
using System.Collections.Concurrent;

namespace BackupTray
{
    public partial class Preferences : System.Windows.Forms.Form
    {
#region Methods

/// <summary>
/// Shows the post-run tray notification for one scheduled backup or restore. Which panel appears
/// depends on two things: whether all four counts are zero, and the "ErrMsg" value stored in the
/// user profile. Each recognised code sets an error text and calls InitialPanelSettings with
/// "errornotification". Anything unrecognised, or no code at all, falls through to the quota check.
/// The stored code is cleared afterwards, so each one is reported only once.
/// </summary>
private void ShowBackupNotificationScreen(ref DesktopNotify frmNotify, string strUserName, long nTotCnt, long nTotSyncCnt, long nTotErrCnt, long nTotBkdCnt, string strNextTransferTime, string OpType, bool bQuotaExceededMessage)
{
    try
    {
        // A missing user name, or the literal "0", means there is no account to report for. The
        // method then returns before anything is read, so a pending ErrMsg stays in the profile
        // for a later call.
        if (string.IsNullOrEmpty(strUserName) || strUserName == "0")
        {
            // Returning here also skips frmNotifyBackupStatus.Show, so nothing appears on screen
            // for such a call.
            return;
        }

        // If the profile read leaves the name empty, it cannot end in "[local]", so only
        // GetBackupsetType can still mark the set as local.
        string strBkpsetName = string.Empty;
        // Starts false and can change only in the test just below; every later branch reads that
        // same value.
        bool isLocalBackupset = false;
        // The name of the last scheduled backup set decides whether backup messages use the
        // MSG_LOG_OPTYPE_16 wording or the MSG_LOG_OPTYPE_1 wording. It also decides whether the
        // quota check applies at all.
        this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strBkpsetName);
        // A set counts as local if its type is IDMachineBkset or if its name ends in "[local]" in
        // any letter case. For example, "IDDiskImageBkset[Local]" matches on the suffix alone.
        if (this.objUtil.GetBackupsetType(strBkpsetName, strUserName.Trim()) == IDComponent.Utility.BackupSetType.IDMachineBkset || strBkpsetName.ToLowerInvariant().EndsWith("[local]"))
        {
            // Several messages ignore this flag anyway. Restore texts, UNEXPECTEDERR and the
            // OPRCANCEL_ reasons with a suffix always use the restore or MSG_LOG_OPTYPE_1 wording.
            isLocalBackupset = true;
        }

        // The user name is set first, before any branch, so every panel variant below carries it.
        frmNotify.SetUserName(strUserName);

        // All four counts at zero means the run transferred and failed nothing. Here an error code
        // explains why nothing happened. The else branch handles runs that did some work and
        // recognises a different set of codes.
        if (nTotCnt == 0 && nTotSyncCnt == 0 && nTotErrCnt == 0 && nTotBkdCnt == 0)
        {
            // Starts empty, so a read that supplies nothing takes the no-code path in the matching
            // else below.
            string strErrMsg = "";
            // This read and the clears further down use the same folder, INI file, section and
            // key. If they ever differ, the clear would empty a different entry, and the same code
            // would be read and shown again on every later run.
            this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrMsg);

            // An empty ErrMsg skips every code comparison and goes straight to the quota check in
            // the else branch.
            if (strErrMsg != "")
            {
                // Codes are compared after ToUpper, so "advError" matches here too.
                if (strErrMsg.ToUpper() == "ADVERROR")
                {
                    // Every branch keeps this order: set the message, settle the upgrade flag,
                    // then call InitialPanelSettings, so the text is already on the form when the
                    // panel is laid out. This text is literal English, not a resource.
                    frmNotify.SetErrorMessage("Failed to continue the backup operation. Reason: There are no files to backup.");

                    // In every branch, bQuotaExceededMessage is overwritten with the result of
                    // IsShowUpgrade. The value passed in by the caller is therefore never used.
                    // The only exceptions are LOGINFAILED_CANCEL and LOGINFAILED_EXPIRE, which
                    // force it to false.
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    // All four counts passed on are zero on this path. The ninth argument is false
                    // in every InitialPanelSettings call in this method.
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "NOBACUPSETDATA")
                {
                    // NOBACUPSETDATA is matched exactly as spelled. The writer of ErrMsg must use
                    // the same spelling, or the code falls through to the quota check.
                    if (isLocalBackupset)
                        frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_BKP_ERR_NO_FILES"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                    else
                        frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_BKP_ERR_NO_FILES"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));


                    // IsShowUpgrade receives strUserName untrimmed, while GetBackupsetType above
                    // received the trimmed name. A name with outer spaces therefore reaches the
                    // two calls in different forms. The second argument is false in every
                    // IsShowUpgrade call here.
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    // NOBACUPSETDATA reports the empty-selection case through the same
                    // errornotification panel as ADVERROR, but with a localized text whose wording
                    // follows the set kind.
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMsg.ToUpper() == "NORESTORESETDATA")
                {
                    // A restore failure has no local or online wording, so one resource is used
                    // and isLocalBackupset is not read.
                    frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_RST_ERR_NO_FILES"));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMsg.ToUpper() == "PVTKEYMISMATCH" || strErrMsg.ToUpper() == "PVTKEYMISMATCH_RST")
                {
                    // One branch covers both the backup and restore variants. Only the backup
                    // variant looks at isLocalBackupset; the restore text is the same for local
                    // and online sets.
                    if (strErrMsg.ToUpper() == "PVTKEYMISMATCH")
                    {
                        // The backup reason template and the operation wording are passed to
                        // Util.GetMsg as two arguments: MSG_LOG_OPTYPE_16 for a local set,
                        // MSG_LOG_OPTYPE_1 otherwise. The cancel and credential branches below
                        // repeat the same pair of calls.
                        if (isLocalBackupset)
                            frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_PVTENC_FAIL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                        else
                            frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_PVTENC_FAIL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));
                    }
                    else if (strErrMsg.ToUpper() == "PVTKEYMISMATCH_RST")
                    {
                        // The restore variant uses its own resource directly, with no GetMsg step
                        // and no operation wording.
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_PVTENC_FAIL"));
                    }

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "OPRCANCEL" || strErrMsg.ToUpper() == "OPRCANCEL_RST")
                {
                    // In this zero-count branch both cancel codes are compared after ToUpper, so
                    // any letter case matches.
                    if (strErrMsg.ToUpper() == "OPRCANCEL")
                    {
                        if (isLocalBackupset)
                            frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                        else
                            frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));

                    }
                    else if (strErrMsg.ToUpper() == "OPRCANCEL_RST")
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_OP_CANCEL"));
                    }

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "UNAMEPSWMISMATCH" || strErrMsg.ToUpper() == "UNAMEPSWMISMATCH_RST")
                {
                    // Credential mismatches follow the cancel pattern: the backup code picks its
                    // wording by set kind, and the _RST code uses a fixed restore resource.
                    if (strErrMsg.ToUpper() == "UNAMEPSWMISMATCH")
                    {
                        if (isLocalBackupset)
                            frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                        else
                            frmNotify.SetErrorMessage(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));
                    }
                    else if (strErrMsg.ToUpper() == "UNAMEPSWMISMATCH_RST")
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_UIDPWD_MISMATCH"));
                    }

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "LOGINFAILED_CANCEL")
                {
                    // OpType is lower-cased and placed into the localized template. A null OpType
                    // throws here, the exception is caught below, and no notification is shown.
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_CANC"), OpType.ToLowerInvariant()));
                    // A cancelled account never gets the upgrade prompt, whatever IsShowUpgrade
                    // would say.
                    bQuotaExceededMessage = false;
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "LOGINFAILED_MAINTENANCE")
                {
                    // For maintenance, blocked and password-reset failures the upgrade flag still
                    // follows IsShowUpgrade; only the cancel and expire codes force it off.
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_MNTC"), OpType.ToLowerInvariant()));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "LOGINFAILED_BLOCKED")
                {
                    // OpType is lower-cased before formatting. For example, an OpType of "Backup"
                    // appears as "backup" inside the MSG_SCHBKPRST_ERR_ACC_BLOCKED sentence.
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_BLOCKED"), OpType.ToLowerInvariant()));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "LOGINFAILED_PWD_RESET")
                {
                    // The format string is built by joining three resources, so a {0} placeholder
                    // in any of them receives OpType.
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET") + Environment.NewLine + Environment.NewLine + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE"), OpType.ToLowerInvariant()));
                    // The message just set has two Environment.NewLine values between the reset
                    // text and its note, which leaves one blank line between them.
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMsg.ToUpper() == "LOGINFAILED_EXPIRE")
                {
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_EXP"), OpType.ToLowerInvariant()));
                    // An expired account, like a cancelled one, always suppresses the upgrade
                    // prompt.
                    bQuotaExceededMessage = false;
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "LOGINFAILED")
                {
                    // The generic login failure message ends with a literal period appended after
                    // the localized text.
                    string strlogMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR"), OpType.ToLowerInvariant()) + LocalizationUtility.GetLocalizedMessage("MSG_SCH_LOGIN_FAILED_GENERIC_MSG") + ".";
                    // The generic login text follows the formatted MSG_SCHBKP_ERR text with no
                    // separator, so any space between them must come from the resources. Only the
                    // trailing period is added here.
                    frmNotify.SetErrorMessage(strlogMessage);
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMsg.ToUpper() == "SCH_DISABLED")
                {
                    // Here Util.GetMsg, not string.Format, receives the lower-cased OpType for
                    // MSG_DISABLE_SCH_JOB. A null OpType fails here too, at ToLowerInvariant,
                    // before GetMsg runs.
                    frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_DISABLE_SCH_JOB"), OpType.ToLowerInvariant()));

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "LOCALPERMISSIONDENIED")
                {
                    // If PortableDrive is empty, the path in the message starts with ":\" and has
                    // no drive letter.
                    string strDriveLetter = string.Empty;
                    // The message shows a path of the form "<letter>:\<StrPortablePath>\'". For
                    // example, drive "E" produces E:\…\'. The drive letter comes from the
                    // PortableDrive profile key.
                    this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strDriveLetter);
                    frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_PERM") + strDriveLetter + @":\" + ResourceDictionary.Resources.GetResource("StrPortablePath") + @"\'.");

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "DRIVENOTCONNECTED")
                {
                    // strTmp receives whichever path key fits the set name. Each of the three
                    // branches below assigns strErr, so strErr is always reassigned before it is
                    // used.
                    string strTmp = string.Empty; string strErr = string.Empty;
                    // These set-name comparisons are exact and case-sensitive, unlike the
                    // "[local]" test above. A set named "IDMachineBkset[local]" therefore falls to
                    // the PortableDrive branch.
                    if (strBkpsetName == "IDMachineBkset[Local]")
                    {
                        // The machine-set and disk-image paths are read from a per-user INI under
                        // a subfolder named after the user. PortableDrive is read from the shared
                        // profile.
                        this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\" + strUserName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "EMBLOCALBACKUPPATH", ref strTmp);
                        // The stored value is used as a bare drive letter and formatted as "X:\".
                        // If the key is empty, the message shows ":\".
                        strErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strTmp));
                    }
                    else if (strBkpsetName == "IDDiskImageBkset[Local]" || strBkpsetName == "IDSystemImageBkset[Local]")
                    {
                        // Disk-image and system-image sets read the same DISKIMGLOCALBACKUPPATH
                        // key, so both report the same drive.
                        this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\" + strUserName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "DISKIMGLOCALBACKUPPATH", ref strTmp);
                        strErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strTmp));
                    }
                    else
                    {
                        // Online sets also arrive here, as does any set whose name differs in case
                        // from the two literals above, and they report the portable drive.
                        this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strTmp);
                        // The format receives two arguments: {0} is the localized
                        // MSG_UNABLE_TO_CONTINUE_SCH text and {1} is the drive. For example, a
                        // stored value of "F" becomes "F:\" in the message.
                        strErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strTmp));
                    }
                    // The three drive cases share this SetErrorMessage call and the upgrade and
                    // panel steps after it.
                    frmNotify.SetErrorMessage(strErr);
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "DEVICENOTCONNECTED")
                {
                    // Despite its name, this variable receives the whole PortableNameAndType
                    // value, not a drive letter.
                    string strDriveLetter = string.Empty;
                    this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref strDriveLetter);
                    // PortableNameAndType holds fields separated by the backspace character
                    // U+0008. The first field is used only when at least two fields are present,
                    // so a single field leaves the device name empty in the message.
                    string[] data = strDriveLetter.Split(new char[] { '\u0008' }, StringSplitOptions.RemoveEmptyEntries);
                    string strDriveLt = string.Empty;
                    if (data.Length > 1)
                    {
                        // Example: a value of name, U+0008, type splits into two fields, and the
                        // name is used. RemoveEmptyEntries drops empty fields, so doubled
                        // separators still give two fields. A value with no separator gives one
                        // field and leaves the name empty.
                        strDriveLt = data[0];
                    }

                    // {0} is the MSG_UNABLE_TO_CONTINUE_SCH text and {1} is the device name, which
                    // may be empty.
                    string strErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DEVICE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), strDriveLt);
                    frmNotify.SetErrorMessage(strErr);
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMsg.ToUpper() == "MOBILEONLY")
                {
                    // No OpType goes into this text, so backup and restore runs show the same
                    // wording.
                    frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY"));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    // MOBILEONLY, and every code in the block below, passes true as the eighth
                    // InitialPanelSettings argument. The earlier codes pass false.
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else if (strErrMsg.ToUpper() != "MISSEDBACKUP")
                {
                    // Reached only when the code is not MISSEDBACKUP. A MISSEDBACKUP code skips
                    // this whole block: no message is set and InitialPanelSettings is not called,
                    // yet the code is still cleared and frmNotifyBackupStatus is still shown.
                    if (strErrMsg.ToUpper() == "SERVICENOTRUNNING")
                    {
                        // Util.ProductName fills the MSG_SERVICE_STOPPED placeholder. The restart
                        // steps are literal English joined with "\n", and the service's display
                        // name comes from ResourceDictionary.
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), IDComponent.Utility.Util.ProductName) + "\n\nTo restart, follow the steps:\n\n" + "1. Open the Service Control Manager (SCM) " + "\n2. Locate '" + ResourceDictionary.Resources.GetResource("ServiceDisplayName") + "' in SCM " + "\n3. Right-click and choose 'Start'");


                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "EVS_ERR_DEVICEID_INVALID")
                    {
                        // This text and the EVS_ texts below are literal English appended to a
                        // localized prefix, so they are not translated.
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "failed to get the device information");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "EVS_ERR_DEVICEID_DELETED")
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "Device deleted from account.");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "DRIVE_NOT_CONNECTED")
                    {
                        // DRIVE_NOT_CONNECTED, with underscores, is a different code from
                        // DRIVENOTCONNECTED above. It shows a fixed note and reads no drive
                        // letter.
                        frmNotify.SetErrorMessage("Note: Files / folders may not be considered for backup if the selected drives are disconnected");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "EVS_LOGIN_ERR_UNAUTH_USER")
                    {
                        // This prefix comes from LocalizationResourceManager, while most other
                        // texts in this method come from LocalizationUtility.
                        frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "Unexpected error.");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "EVS_ERR_DEVICEID_NOT_FOUND")
                    {
                        frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "This computer has been replaced by another computer.");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "SHUTDOWN_INTERRUPTED_BKP")
                    {
                        frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has shut down unexpectedly.");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "LOGOFF_INTERRUPTED_BKP")
                    {
                        frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has logged off unexpectedly.");
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else if (strErrMsg.ToUpper() == "IDMACHINEBKSETERR")
                    {
                        // IDMACHINEBKSETERR sets no error message of its own. The panel shows
                        // whatever text, if any, the notify form already holds.
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else
                    {
                        // A non-empty code that matched none of the comparisons is handled exactly
                        // like an empty code: upgrade flag, quota check, then either the quota
                        // error or the plain panel.
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        // Local backup sets are never reported as quota-exceeded, because the
                        // check is skipped when isLocalBackupset is true.
                        if (CheckforQuotaExceed(strUserName) && !isLocalBackupset)
                        {
                            frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA"));
                            frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                        }
                        else
                        {
                            // No SetErrorMessage call comes before this panel. desktopnotification
                            // is the outcome when no code applies and the quota check does not
                            // fire.
                            frmNotify.InitialPanelSettings("desktopnotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                        }
                    }
                }
                // The code is cleared here and again after the outer if. The second write covers
                // the empty-code path as well.
                this.objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
            }
            else
            {
                // The empty-code path repeats the steps for an unmatched code. A change to the
                // quota rule has to be made here, in the unmatched-code branch above, and in both
                // matching places in the worked-count branch.
                if (!IsShowUpgrade(strUserName, false))
                {
                    bQuotaExceededMessage = false;
                }
                else
                {
                    bQuotaExceededMessage = true;
                }

                // CheckforQuotaExceed is the left operand, so it is called even for local sets;
                // its answer is then discarded by the !isLocalBackupset test.
                if (CheckforQuotaExceed(strUserName) && !isLocalBackupset)
                {
                    frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA"));
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else
                {
                    frmNotify.InitialPanelSettings("desktopnotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
            }
        }
        else
        {
            // This branch handles runs that moved or failed at least one file. It recognises a
            // different set of codes: UNEXPECTEDERR and the OPRCANCEL_* reasons appear here, and
            // some codes handled above do not.
            string strErrMessage = "";
            // Only one of the two outer branches runs per call, so ErrMsg is read exactly once per
            // call.
            this.objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrMessage);
            if (strErrMessage != "")
            {
                // UNEXPECTEDERR always uses the MSG_LOG_OPTYPE_1 wording, even for local sets.
                if (strErrMessage.ToUpper() == "UNEXPECTEDERR")
                {
                    frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_LOG_BKP_UNEXP_ERR"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    // UNEXPECTEDERR has no case in the zero-count branch. When all counts are
                    // zero, it ends in the quota check instead.
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "PVTKEYMISMATCH" || strErrMessage.ToUpper() == "PVTKEYMISMATCH_RST")
                {
                    if (strErrMessage.ToUpper() == "PVTKEYMISMATCH")
                    {
                        if (isLocalBackupset)
                            frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_PVTENC_FAIL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                        else
                            frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_PVTENC_FAIL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));
                    }
                    else if (strErrMessage.ToUpper() == "PVTKEYMISMATCH_RST")
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_PVTENC_FAIL"));
                    }

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMessage == "OPRCANCEL" || strErrMessage == "OPRCANCEL_RST")
                {
                    // Here OPRCANCEL and OPRCANCEL_RST are compared without ToUpper, so a code
                    // such as "OprCancel" matches neither and ends in the quota check. The
                    // zero-count branch accepts any case for the same codes.
                    if (strErrMessage == "OPRCANCEL")
                    {
                        if (isLocalBackupset)
                            frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                        else
                            frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));
                    }
                    else if (strErrMessage == "OPRCANCEL_RST")
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_OP_CANCEL"));
                    }

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMessage.ToUpper() == "OPRCANCEL_VERIFYBACKUPSETNOW")
                {
                    // The suffixed OPRCANCEL_ reasons always use the MSG_LOG_OPTYPE_1 wording,
                    // whatever isLocalBackupset holds.
                    frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_BACKUPSETVERIFYNOWCLICKED"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "OPRCANCEL_EXCLUDELISTCHANGED")
                {
                    frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_EXCLUDELISTCHANGED"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "OPRCANCEL_FORCERESTART")
                {
                    frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_FORCERESTART"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "OPRCANCEL_DEVICEID_NOT_FOUND")
                {
                    // This localized template is separate from EVS_ERR_DEVICEID_NOT_FOUND further
                    // down, which appends a fixed English sentence instead.
                    frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_DEVICEID_NOT_FOUND"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage == "UNAMEPSWMISMATCH" || strErrMessage == "UNAMEPSWMISMATCH_RST")
                {
                    // As with OPRCANCEL, this pair must match with its exact case, in this branch
                    // only.
                    if (strErrMessage == "UNAMEPSWMISMATCH")
                    {
                        if (isLocalBackupset)
                            frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16")));
                        else
                            frmNotify.SetErrorMessage(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1")));
                    }
                    else if (strErrMessage == "UNAMEPSWMISMATCH_RST")
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_UIDPWD_MISMATCH"));
                    }

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMessage.ToUpper() == "LOGINFAILED_CANCEL")
                {
                    // Cancelled and expired accounts force the upgrade flag off here as well, just
                    // as in the zero-count branch.
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_CANC"), OpType.ToLowerInvariant()));
                    bQuotaExceededMessage = false;
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "LOGINFAILED_MAINTENANCE")
                {
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_MNTC"), OpType.ToLowerInvariant()));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "LOGINFAILED_EXPIRE")
                {
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_EXP"), OpType.ToLowerInvariant()));
                    bQuotaExceededMessage = false;
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);

                }
                else if (strErrMessage.ToUpper() == "LOGINFAILED_BLOCKED")
                {
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_BLOCKED"), OpType.ToLowerInvariant()));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMessage.ToUpper() == "LOGINFAILED_PWD_RESET")
                {
                    frmNotify.SetErrorMessage(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET") + Environment.NewLine + Environment.NewLine + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE"), OpType.ToLowerInvariant()));
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMessage.ToUpper() == "SERVICENOTRUNNING")
                {
                    frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), IDComponent.Utility.Util.ProductName) + "\n\nTo restart, follow the steps:\n\n" + "1. Open the Service Control Manager (SCM) " + "\n2. Locate '" + ResourceDictionary.Resources.GetResource("ServiceDisplayName") + "' in SCM " + "\n3. Right-click and choose 'Start'");

                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    // In this branch SERVICENOTRUNNING passes false as the eighth argument, while
                    // the zero-count branch passes true for the same code.
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
                else if (strErrMessage.ToUpper() == "DRIVE_NOT_CONNECTED")
                {
                    // At least one count is non-zero on this path, so the panel shows those counts
                    // alongside this fixed note.
                    frmNotify.SetErrorMessage("Note: Files / folders may not be considered for backup if the selected drives are disconnected");
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else if (strErrMessage.ToUpper() == "EVS_LOGIN_ERR_UNAUTH_USER")
                {
                    frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "Unexpected error.");
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else if (strErrMessage.ToUpper() == "EVS_ERR_DEVICEID_NOT_FOUND")
                {
                    frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "This computer has been replaced by another computer.");
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else if (strErrMessage.ToUpper() == "SHUTDOWN_INTERRUPTED_BKP")
                {
                    frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has shut down unexpectedly.");
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else if (strErrMessage.ToUpper() == "LOGOFF_INTERRUPTED_BKP")
                {
                    frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has logged off unexpectedly.");
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else if (strErrMessage.ToUpper() == "EVS_ERR_DEVICEID_DELETED")
                {
                    // For this code the worked-count branch uses the MSG_UNABLE_TO_CONTINUE_SCH
                    // prefix, while the zero-count branch uses MSG_SCHBKP_ERR.
                    frmNotify.SetErrorMessage(LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "Device deleted from account.");
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else
                {
                    // Codes handled only in the zero-count branch land here when any count is
                    // non-zero, and they get the quota check instead of their own message.
                    // Examples are ADVERROR, NOBACUPSETDATA, LOGINFAILED, MOBILEONLY,
                    // DRIVENOTCONNECTED and MISSEDBACKUP. MISSEDBACKUP therefore gets a panel on
                    // this path but none on the zero-count one.
                    if (!IsShowUpgrade(strUserName, false))
                    {
                        bQuotaExceededMessage = false;
                    }
                    else
                    {
                        bQuotaExceededMessage = true;
                    }

                    // Example: an online set that CheckforQuotaExceed reports as over quota, after
                    // a run with nTotBkdCnt at 5, still gets the error panel carrying the quota
                    // message and those counts.
                    if (CheckforQuotaExceed(strUserName) && !isLocalBackupset)
                    {
                        frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA"));
                        frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else
                    {
                        frmNotify.InitialPanelSettings("desktopnotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                    }
                }
                this.objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
            }
            else
            {
                // With a non-zero count and no stored code, this is the usual end of a normal run.
                if (!IsShowUpgrade(strUserName, false))
                {
                    bQuotaExceededMessage = false;
                }
                else
                {
                    bQuotaExceededMessage = true;
                }
                if (CheckforQuotaExceed(strUserName) && !isLocalBackupset)
                {
                    frmNotify.SetErrorMessage(LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA"));
                    frmNotify.InitialPanelSettings("errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                }
                else
                {
                    // Every desktopnotification call passes false as the eighth argument, and
                    // every quota-error call passes true.
                    frmNotify.InitialPanelSettings("desktopnotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                }
            }
        }
        // ErrMsg is always cleared before the form is shown, on every path that gets this far. A
        // code is reported at most once, even if no branch matched it.
        this.objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
        // Setting TopMost to true, then Show, then DoEvents brings the form in front of other
        // windows. Setting it back to false afterwards lets other windows cover it again. This
        // uses the frmNotifyBackupStatus field, not the frmNotify parameter that was just
        // configured.
        frmNotifyBackupStatus.TopMost = true;
        frmNotifyBackupStatus.Show();
        // Windows Forms controls must be used from the thread that created them, so this method
        // has to run on the UI thread that owns frmNotifyBackupStatus. DoEvents lets pending paint
        // messages run before TopMost is reset.
        Application.DoEvents();
        frmNotifyBackupStatus.TopMost = false;
    }
    catch (Exception ex)
    {
        // Any failure is only traced, never rethrown. If it happens before the clear above, the
        // stored ErrMsg is left in place and will be read again on the next call.
        objUtil.Write_Trace("Error in ShowBackupNotificationScreen, Reason: " + ex.ToString());
    }
}

#endregion
    }
}
