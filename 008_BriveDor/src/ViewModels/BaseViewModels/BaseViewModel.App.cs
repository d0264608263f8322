using BriveDor.ViewModels.Utility;

namespace BriveDor.ViewModels.BaseViewModels
{
    // Members the application's view models read from their base: the paths of the running
    // application and the names of its settings files and section.
    public partial class BaseViewModel
    {
        protected Client.Utility.GlobalOperation GlobalOp = new Client.Utility.GlobalOperation();
        protected string IBCOMMON = ClientConstants.IBCOMMON;
        protected string IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
        protected string IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
        protected string ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
    }
}
