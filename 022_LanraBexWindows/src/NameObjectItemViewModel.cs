using System.ComponentModel;

namespace LanraBex.Windows
{
    /// <summary>
    /// One row of a ListBoxWithCheckBox: the object shown (its columns bind under DataItem) and
    /// whether its box is ticked.
    /// </summary>
    public class NameObjectItemViewModel : INotifyPropertyChanged
    {
        private bool m_isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public NameObjectItemViewModel(object dataItem, bool isChecked)
        {
            DataItem = dataItem;
            m_isChecked = isChecked;
        }

        public object DataItem { get; private set; }

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                if (m_isChecked != value)
                {
                    m_isChecked = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }
        }
    }
}
