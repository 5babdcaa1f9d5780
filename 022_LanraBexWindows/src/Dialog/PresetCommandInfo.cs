/*
 * Bindable holder for one command string. Setting Command always raises PropertyChanged, even when
 * the new value equals the old one, so bound controls refresh on every assignment.
 */
using System.ComponentModel;

namespace LanraBex.Windows.Dialog
{
    public class PresetCommandInfo : INotifyPropertyChanged
    {
        private string m_Command = "";

        public string Command
        {
            get { return m_Command; }
            set
            {
                m_Command = value;
                OnPropertyChanged("Command");
            }
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
