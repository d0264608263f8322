/*
 * Builds a localized text that describes the current user's cloud-drive storage use. The
 * constructor reads three profile flags from the user's INI profile: has a sync account, sync
 * enabled, and sub-account. It also resolves the sync config path and the sync app-data path.
 * SetQuota fetches fresh totals through QuotaCalculation, caches the raw strings in the app-data
 * file and formats them. If the fetch returns empty values or throws, SetQuota falls back to
 * GetQuota, which formats the cached values. Both paths write the shared CloudDriveQuotaData
 * field, mostly through UpdateTotalQuotaUsed, and return it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using IDComponent.AppResource;
using IDComponent.Utility;
using Client.ClientEVSOperations;
using Client.Utility;
using Sync;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.Cloud_Drive
{
    class CloudDriveQuota
    {
        string usedSpace = null;
        string totalSpace = null;
        /// <summary>
        /// Last display text built by GetQuota or UpdateTotalQuotaUsed and returned by both public
        /// methods; it keeps its previous value, possibly null, when a step throws before assigning
        /// it.
        /// </summary>
        private string CloudDriveQuotaData = null;
        public bool bHasSyncAccount = false;
        public bool bIsSyncEnabled = false;
        string strSyncConfigFilePath;
        string syncAppDataFilePath;
        private Util objUtil;
        private string strUserName;
        bool IsSubAccount;
        public CloudDriveQuota()
        {
            string strData = string.Empty;
            objUtil = new Util(Util.GetLocalPath(), Application.StartupPath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
            strUserName = new GlobalOperation().sUsername;
            string strWin = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            string strBriveDor = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            string strCommon = ResourceDictionary.Resources.GetResource("IBCOMMON");
            objUtil.ReadUserProfile(new GlobalOperation().sAppPath + strCommon + "\\" + strUserName + "\\", strWin, "Sync", "HasSyncAccount", ref strData);
            // Only the exact text "1" counts as true, so a missing or differently written value
            // leaves the flag false.
            bHasSyncAccount = strData == "1" ? true : false;
            // Reset before each read so a value from the previous key cannot carry over into the
            // next flag.
            strData = string.Empty;
            objUtil.ReadUserProfile(new GlobalOperation().sAppPath + strCommon + @"\" + strUserName + "\\", strWin, "Sync", "SyncEnabled", ref strData);
            bIsSyncEnabled = strData == "1" ? true : false;
            strSyncConfigFilePath = PathEngine.GetSyncConfigFullFilePath(ViewModels.Utility.CurrentUserData.Username);
            syncAppDataFilePath = PathEngine.GetSyncAppDataFullFilePath(ViewModels.Utility.CurrentUserData.Username);

            strData = string.Empty;
            objUtil.ReadUserProfile(new GlobalOperation().sAppPath + strCommon + @"\" + strUserName + "\\", strWin, strBriveDor, "SUBACC", ref strData);
            // The comparison ignores surrounding spaces and letter case, so " True " also marks a
            // sub-account.
            IsSubAccount = strData.Trim().ToLowerInvariant() == "true" ? true : false;
        }
        public string SetQuota()
        {
            try
            {
                QuotaCalculation.QuotaData quotaData = new QuotaCalculation().GetUsedQuota(strUserName);
                if (!String.IsNullOrEmpty(quotaData.TotalQuota) && !String.IsNullOrEmpty(quotaData.UsedQuota))
                {
                    long lSetTotalQuota;
                    // TryParse leaves 0 for unparseable text, while the raw strings, not the
                    // parsed numbers, are what get cached below.
                    long.TryParse(quotaData.TotalQuota, out lSetTotalQuota);
                    long lSetUsedQuota;
                    long.TryParse(quotaData.UsedQuota, out lSetUsedQuota);
                    // Caching here lets GetQuota show the last known figures later when a fresh
                    // fetch fails.
                    UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.TOTAL_QUOTA, quotaData.TotalQuota);
                    UserSettingsReaderWriter.SetConfigurationValue(syncAppDataFilePath, ConfigurationKey.USED_QUOTA, quotaData.UsedQuota);
                    UpdateTotalQuotaUsed(lSetTotalQuota, lSetUsedQuota);
                }
                else
                {
                    GetQuota();
                }
            }
            catch (Exception ex)
            {
                // Any failure in fetching, caching or formatting falls back to the cached values.
                GetQuota();
            }
            return CloudDriveQuotaData;
        }
        public string GetQuota()
        {
            try
            {
                long lTotalQuota = 0;
                long lUsedQuota = 0;
                // Cached figures are used only when all three conditions hold; otherwise the text
                // is a fixed zero size.
                if (bHasSyncAccount && bIsSyncEnabled && File.Exists(strSyncConfigFilePath))
                {
                    long.TryParse(UserSettingsReaderWriter.GetConfigurationValue(syncAppDataFilePath, ConfigurationKey.TOTAL_QUOTA), out lTotalQuota);
                    long.TryParse(UserSettingsReaderWriter.GetConfigurationValue(syncAppDataFilePath, ConfigurationKey.USED_QUOTA), out lUsedQuota);

                    // Both values zero is taken as "not yet calculated". For example, total 0 and
                    // used 0 gives the calculating message, while total 0 and used 10 goes to
                    // UpdateTotalQuotaUsed and ends in its zero-size branch.
                    if (lTotalQuota != 0 || lUsedQuota != 0)
                        UpdateTotalQuotaUsed(lTotalQuota, lUsedQuota);
                    else
                        CloudDriveQuotaData = LocalizationUtility.GetLocalizationString("MSG_CALCULATING");
                }
                else
                {
                    usedSpace = "0.00 B";
                    CloudDriveQuotaData = usedSpace;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SyncSettings.GetQuota: " + ex.Message.ToString());
            }

            return CloudDriveQuotaData;
        }

        /// <summary>
        /// Picks the display text: a sub-account shows only the used size; a positive total shows
        /// used of total, or just the quota when nothing is used; any other total shows a fixed
        /// zero size.
        /// </summary>
        private void UpdateTotalQuotaUsed(long lTotalQuota, long lUsedQuota)
        {
            try
            {
                if (IsSubAccount)
                {
                    CloudDriveQuotaData = LocalizationUtility.GetLocalizationString("LBL_SPACE_USED") + Util.FormatSize(lUsedQuota);
                }
                else if (lTotalQuota > 0)
                {
                    usedSpace = Util.FormatSize(lUsedQuota);
                    totalSpace = Util.FormatSize(lTotalQuota);
                    // The localized "of used" format receives the used size as the first argument
                    // and the total as the second.
                    CloudDriveQuotaData = lUsedQuota == 0 ? LocalizationUtility.GetLocalizationString("LBL_QUOTA") + totalSpace : String.Format(LocalizationUtility.GetLocalizationString("MSG_OF_USED"), usedSpace, totalSpace);
                }
                else
                {
                    // In this branch the displayed text is fixed to "0.00 B" whatever the used
                    // value is.
                    lTotalQuota = 5;
                    usedSpace = Util.FormatSize(lUsedQuota);
                    totalSpace = Util.FormatSize(lTotalQuota);
                    CloudDriveQuotaData = "0.00 B";
                    return;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in SyncSettings.UpdateQuota: " + ex.Message.ToString());
            }
        }
    }
}
