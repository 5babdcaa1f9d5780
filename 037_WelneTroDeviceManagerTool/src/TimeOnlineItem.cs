/*
 * A begin/end time pair with bindable "HH:mm" text versions of each time. Each setter also raises
 * the matching text property name so bound text refreshes. IsEmpty reports a range whose end is
 * not after its begin.
 */
using System;
namespace WelneTro.DeviceManagerTool
{
    public class TimeOnlineItem : BasePropertyChangedNotifier
    {
        public string BeginTimeText
        {
            get
            {
                // The text shows only hours and minutes, but IsEmpty compares the full DateTime,
                // including the date.
                return BeginTime.ToString("HH:mm");
            }
        }
        public string EndTimeText
        {
            get
            {
                return EndTime.ToString("HH:mm");
            }
        }
        private DateTime m_BeginTime;
        public DateTime BeginTime
        {
            get
            {
                return m_BeginTime;
            }
            set
            {
                if (m_BeginTime != value)
                {
                    m_BeginTime = value;
                    this.OnPropertyChanged("BeginTime");
                    this.OnPropertyChanged("BeginTimeText");
                }
            }
        }
        private DateTime m_EndTime;
        public DateTime EndTime
        {
            get
            {
                return m_EndTime;
            }
            set
            {
                if (m_EndTime != value)
                {
                    m_EndTime = value;
                    this.OnPropertyChanged("EndTime");
                    this.OnPropertyChanged("EndTimeText");
                }
            }
        }

        public bool IsEmpty()
        {
            // For example, 08:00–08:00 counts as empty. So does 22:00–06:00 on the same date,
            // because the range does not wrap past midnight.
            return this.EndTime <= this.BeginTime;
        }
    }
}
