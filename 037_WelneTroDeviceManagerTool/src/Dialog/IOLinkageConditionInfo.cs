/*
 * Models one linkage condition (point, comparison code, threshold) with change notification, and
 * renders a list of such conditions as one summary string. Condition codes are those of
 * LinkageConditionHelper. The converter looks up each code's label there and joins the entries as
 * bracketed groups.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using WelneTro.DeviceManagerTool.Common;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// 联动条件
    /// </summary>
    public class IOLinkageConditionInfo : BasePropertyChangedNotifier
    {
        IOLinkagePoint m_Point = new IOLinkagePoint();
        public IOLinkagePoint Point
        {
            get { return m_Point; }
            set { 
                m_Point = value; 
                OnPropertyChanged("Point");

                // For a DI point a nonzero threshold is forced to 1, so a digital input compares
                // only against 0 or 1: a Value of 5 becomes 1, while 0 stays 0. Value's own setter
                // raises its notification after Point's.
                if (value != null && value.PointType == IOPointTypeEnum.DI && Value != 0)
                {
                    Value = 1;
                }
            }
        }

        List<KeyValuePair<int, string>> m_ConditionList = new List<KeyValuePair<int, string>>();
        public List<KeyValuePair<int, string>> ConditionList
        {
            get { return m_ConditionList; }
            set { 
                m_ConditionList = value; 
                OnPropertyChanged("ConditionList");
            }
        }

        /// <summary>
        /// Defaults to code 3, the equal comparison in LinkageConditionHelper.
        /// </summary>
        int m_Condition = 3;
        public int Condition
        {
            get { return m_Condition; }
            set { 
                m_Condition = value; 
                OnPropertyChanged("Condition");
            }
        }

        double m_Value;
        public double Value
        {
            get { return m_Value; }
            set { 
                m_Value = value; 
                OnPropertyChanged("Value");
            }
        }

    }

    /// <summary>
    /// 联动条件列表转换器
    /// </summary>
    public class IOLinkageConditionListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string desc = "";

            if (value != null)
            {
                var conditionList = value as List<IOLinkageConditionInfo>;

                if (conditionList != null && conditionList.Count > 0)
                {
                    // Each entry becomes name, label and value with no separators, e.g. point T1,
                    // code 1, value 30 gives "[T1大于30]"; an unknown code adds an empty label.
                    foreach (var condition in conditionList)
                    {
                        // Point has a public setter and may be null; an empty name is used then.
                        desc += string.Format("[{0}{1}{2}]", condition.Point != null ? condition.Point.Name : "", LinkageConditionHelper.Single.GetConditionDesc(condition.Condition), condition.Value);
                    }
                }
            }

            return desc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
