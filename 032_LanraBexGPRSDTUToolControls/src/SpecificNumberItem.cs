/*
 * Holds one editable number string and raises a Number change notification only when the value
 * really changes; IsEmpty treats null, empty and whitespace-only text as empty.
 */
namespace LanraBex.GPRSDTUTool.Controls
{
    public class SpecificNumberItem : WelneTro.BasePropertyChangedNotifier
    {
        private string m_Number = null;

        public string Number
        {
            get
            {
                return this.m_Number;
            }
            set
            {
                if (this.m_Number != value)
                {
                    this.m_Number = value;
                    this.OnPropertyChanged("Number");
                }
            }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(this.Number);
        }
    }
}
