using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels
{
    /// <summary>Asks the shell to open a window for the given view model (the adopt-PC window).</summary>
    public delegate void LaunchWindowHandler(BaseViewModel windowViewModel);
}
