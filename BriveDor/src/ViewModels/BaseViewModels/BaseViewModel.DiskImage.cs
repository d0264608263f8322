using Client.Utility;
using IDComponent.AppResource;

namespace BriveDor.ViewModels.BaseViewModels
{
    // Members the clone/disk image view models (and other screens) read from their base.
    public partial class BaseViewModel
    {
        private GlobalOperation globalOp;

        /// <summary>The program's paths (app data, log folder) for the operations, made on first use.</summary>
        public GlobalOperation GlobalOp
        {
            get { return globalOp ?? (globalOp = new GlobalOperation()); }
        }

        /// <summary>Common folder, INI name and section of the settings the screens read and write.</summary>
        public string IBCOMMON { get; set; } = ResourceDictionary.Resources.GetResource("IBCOMMON");
        public string IBWINIDRIVEINI { get; set; } = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
        public string ELMERAIDRIVE { get; set; } = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
    }
}
