using System;
using IDComponent.Utility;

namespace IDUserControlLib.ViewModels.BaseViewModels
{
    public partial class CommonProperties
    {
        /// <summary>The product's app-data folder (with a trailing separator), where IBCOMMON lives.</summary>
        public string AppPath { get; set; } = Util.GetAppDataPath();

        /// <summary>The folder of the running program.</summary>
        public string ExePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}
