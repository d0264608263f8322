using System.ComponentModel;
using System.Runtime.CompilerServices;
using IDComponent.Utility;

namespace IDUserControlLib.ViewModels.BaseViewModels
{
    /// <summary>
    /// What every view model shares: the utility object for traces and profile access, and
    /// property change notification.
    /// </summary>
    public partial class CommonProperties : INotifyPropertyChanged
    {
        public CommonProperties()
        {
            ObjUtil = new Util();
        }

        public Util ObjUtil { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
