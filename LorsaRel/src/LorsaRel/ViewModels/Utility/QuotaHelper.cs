using System;
using IDComponent.AppResource;
using IDComponent.Utility;

namespace LorsaRel.ViewModels.Utility
{
    /// <summary>
    /// The quota shown in the tray pop-up: the used bytes (USPACEBYTES) and the quota (TQUOTA) that
    /// the quota calls keep in the user's server profile.
    /// </summary>
    public class QuotaHelper
    {
        private readonly Util objUtil = new Util(Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory);

        public void GetQuotaValue(string strUserName, DesktopNotifyViewModel viewModel)
        {
            if (string.IsNullOrEmpty(strUserName) || viewModel == null)
                return;
            string folder = Util.GetAppDataPath() + ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\" + strUserName.Trim() + "\\";
            string serverIni = ResourceDictionary.Resources.GetResource("IBWINSERVERINI"), section = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            string used = string.Empty, total = string.Empty;
            objUtil.ReadUserProfile(folder, serverIni, section, "USPACEBYTES", ref used);
            objUtil.ReadUserProfile(folder, serverIni, section, "TQUOTA", ref total);
            long lUsed, lTotal;
            long.TryParse(Util.ConvertToType("int64", used), out lUsed);
            long.TryParse(Util.ConvertToType("int64", total), out lTotal);
            viewModel.SetQuotaDisplay = lTotal > 0;
            if (lTotal <= 0)
                return;
            viewModel.QuotaUsed = Util.FormatSize(lUsed);
            viewModel.TotalQuota = Util.FormatSize(lTotal);
            viewModel.QuotaPercent = Math.Min(100, lUsed * 100 / lTotal).ToString();
            viewModel.QuotaDetails = string.Format(IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("MSG_OF_USED"), viewModel.QuotaUsed, viewModel.TotalQuota);
            viewModel.QuotaExceeded = lUsed >= lTotal || viewModel.CheckforQuotaExceed(strUserName.Trim());
        }
    }
}
