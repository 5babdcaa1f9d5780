/*
 * Holds a begin and end time with HH:mm display texts; a change to either time also notifies its
 * text property, so bound views refresh the formatted value. Both times start at DateTime's
 * default, midnight, so a new item shows 00:00 to 00:00 and counts as empty.
 */
using System;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class TimeOnlineItem : WelneTro.BasePropertyChangedNotifier
    {
        private DateTime m_BeginTime = default(DateTime);

        private DateTime m_EndTime = default(DateTime);

        public string BeginTimeText
        {
            get
            {
                return this.BeginTime.ToString("HH:mm");
            }
        }

        public string EndTimeText
        {
            get
            {
                return this.EndTime.ToString("HH:mm");
            }
        }

        public DateTime BeginTime
        {
            get
            {
                return this.m_BeginTime;
            }
            set
            {
                if (this.m_BeginTime != value)
                {
                    this.m_BeginTime = value;
                    this.OnPropertyChanged("BeginTime");
                    this.OnPropertyChanged("BeginTimeText");
                }
            }
        }

        public DateTime EndTime
        {
            get
            {
                return this.m_EndTime;
            }
            set
            {
                if (this.m_EndTime != value)
                {
                    this.m_EndTime = value;
                    this.OnPropertyChanged("EndTime");
                    this.OnPropertyChanged("EndTimeText");
                }
            }
        }

        /// <summary>
        /// Only a strictly later end counts as non-empty: 08:00–17:00 is not empty, while
        /// 08:00–08:00 is. Dates are compared too, so an end on the next day counts as later.
        /// </summary>
        public bool IsEmpty()
        {
            return (this.EndTime > this.BeginTime) ? false : true;
        }
    }
}
