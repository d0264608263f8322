namespace BriveDor.ViewModels.BaseViewModels
{
    /// <summary>
    /// Base of BriveDor's view models: the shared view-model base (ObjUtil, RaisePropertyChanged,
    /// OnPropertyChanged, SetProperty) under the application's own namespace.
    /// </summary>
    public partial class BaseViewModel : IDUserControlLib.ViewModels.BaseViewModels.BaseViewModel
    {
    }
}
