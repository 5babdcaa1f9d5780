/*
 * Gives derived classes the INotifyPropertyChanged event and a protected OnPropertyChanged helper
 * that raises it for a given property name.
 */
using System.ComponentModel;

namespace WelneTro
{
    /// <summary>
    /// 基础属性更改通知类
    /// </summary>
    public abstract class BasePropertyChangedNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribed handler the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
