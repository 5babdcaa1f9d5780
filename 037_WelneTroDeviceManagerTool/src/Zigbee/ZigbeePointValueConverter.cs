/*
 * Multi-value converter that turns a raw point value and its PointValueShowType into display text:
 * a plain number, a hex model code, a version string or a formatted timestamp. It is one-way,
 * because ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    public class ZigbeePointValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";

            // Any failure (missing or null values, non-numeric text, a wrong type in values[1]) is
            // swallowed. The result is "" if the failure comes before the number is formatted,
            // otherwise the plain number.
            try
            {
                // Going through ToString accepts a boxed long, int or string alike; text outside
                // the Int32 range throws, and the result is "".
                Int32 value = System.Convert.ToInt32(values[0].ToString());

                PointValueShowType showType = (PointValueShowType)values[1];

                //默认直接返回数值
                if (showType == PointValueShowType.Default)
                {
                    return value.ToString();
                }

                result = value.ToString();

                //型号
                if (showType == PointValueShowType.Model)
                {
                    // X4 pads to at least four upper-case hex digits, for example 4660 gives
                    // 0x1234 and 10 gives 0x000A.
                    result = "0x" + value.ToString("X4");
                }
                //版本
                else if (showType == PointValueShowType.Version)
                {
                    // In the default unchecked context the cast keeps only the low 16 bits, so
                    // 65537 becomes 1.
                    result = DeviceDataParse.UShortToVersionString((ushort)value);
                }
                //时间戳
                else if (showType == PointValueShowType.Timestamp)
                {
                    // Zero is treated as no time and shown blank.
                    if (value != 0)
                    {
                        result = DevicePointValueManager.Single.TimeStampToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else
                    {
                        result = "";
                    }
                }
            }
            catch { }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
