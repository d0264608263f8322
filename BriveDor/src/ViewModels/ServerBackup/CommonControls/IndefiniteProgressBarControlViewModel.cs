/*
 * Holds two strings for a progress control, a header and a file name, and sends each write through
 * the base class's SetProperty instead of assigning the field directly.
 */
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.ServerBackup.CommonControls
{
    public class IndefiniteProgressBarControlViewModel : BaseViewModel
    {
        private string _headerText;
        public string HeaderText
        {
            get
            {
                return _headerText;
            }

            set
            {
                base.SetProperty(ref _headerText, value);
            }
        }

        private string _fileNameText;
        public string FileNameText
        {
            get
            {
                return _fileNameText;
            }

            set
            {
                base.SetProperty(ref _fileNameText, value);
            }
        }
    }
}
