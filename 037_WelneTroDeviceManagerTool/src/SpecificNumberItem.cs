/*
 * Holds one number string that raises a change notification only when the value actually changes.
 * IsEmpty treats null, empty and whitespace-only text as empty.
 */
using WelneTro;
namespace WelneTro.DeviceManagerTool
{
    public class SpecificNumberItem:BasePropertyChangedNotifier
    {
        private string m_Number;
        public string Number
        {
            get
            {
                return m_Number;
            }
            set
            {
                if (m_Number!=value)
                {
                    m_Number = value;
                    OnPropertyChanged("Number");
                }
            }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Number);
        }
    }
}
