using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace IDUserControlLib.ViewModels.BaseViewModels
{
    /// <summary>
    /// Base of the view models: sets a backing field and tells the view when it changed.
    /// </summary>
    public class BaseViewModel : CommonProperties
    {
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
