using IDComponent.AppResource;

namespace BriveDor.ViewModels.BaseViewModels
{
    // Members the login and adopt-PC view models read from their base.
    public partial class BaseViewModel
    {
        /// <summary>Name of the per-account settings INI.</summary>
        public string IBWINSERVERINI { get; set; } = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
    }
}
