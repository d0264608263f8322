/*
 * Base class that lets derived objects tell data bindings a property changed, by raising the
 * standard PropertyChanged event through a protected, overridable helper.
 */
using System.ComponentModel;

namespace IxteZo
{
    public class NotifyProperty : INotifyPropertyChanged
    {
        #region 属性更新事件

        /// <summary>
        /// 属性更新事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 当属性变更时触发此方法，通知绑定值变更
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, so in that case no notification is
            // raised.
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
