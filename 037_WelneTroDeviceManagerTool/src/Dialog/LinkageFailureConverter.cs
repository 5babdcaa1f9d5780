/*
 * Multi-binding converter that describes what a linkage does on failure, from point type, failure
 * type and failure value in that order.
 */
using System;
using System.Windows.Data;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// 联动失效文本转换器
    /// </summary>
    public class LinkageFailureConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Fewer than three bound values gives an empty string; any failed cast of the
                // three lands in the catch, which also returns empty.
                if (values != null && values.Length > 2)
                {
                    int pointType = (int)values[0];
                    int failureType = (int)values[1];
                    double failureValue = (double)values[2];

                    // DO points: type 0 means invert (取反) and any other type means keep unchanged.
                    // Other points: type 0 keeps unchanged and any other type outputs the value,
                    // e.g. type 1 with 5.0 gives "输出5".
                    if (pointType == (int)WelneTro.DeviceManagerTool.Common.IOPointTypeEnum.DO)
                    {
                        if (failureType == 0)
                        {
                            return "取反";
                        }
                        else
                        {
                            return "保持不变";
                        }
                    }
                    else
                    {
                        if (failureType == 0)
                        {
                            return "保持不变";
                        }
                        else
                        {
                            return string.Format("输出{0}", failureValue);
                        }
                    }
                }

                return "";
            }
            catch
            {
                return "";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
