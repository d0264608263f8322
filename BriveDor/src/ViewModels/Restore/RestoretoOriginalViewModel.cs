/*
 * Holds one bindable flag, Restore, which starts false and raises a change notification each time
 * it is set, even to the same value.
 */
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.Restore
{
    internal class RestoretoOriginalViewModel : BaseViewModel
    {
        private bool restore;
        public bool Restore
        {
            get
            {
                return restore;
            }
            set
            {
                restore = value;
                RaisePropertyChanged("Restore");
            }
        }
        public RestoretoOriginalViewModel()
        {
            Restore = false;
        }
    }
}
