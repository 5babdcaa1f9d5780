/*
 * Decides whether a device's search button shows, from bound values: device type first, device id
 * second and an optional scan setting third. Fewer than two values leave the button visible.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace WelneTro.DeviceManagerTool.Converter
{
    public class SearchVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility output = Visibility.Visible;
            if(values != null && values.Length > 1)
            {
                DeviceTypeEnum type = (DeviceTypeEnum)values[0];
                // Serial port devices always collapse the button, and the id and third value are
                // not read.
                if(type == DeviceTypeEnum.SerialPortDevice)//串口设备的搜索按钮隐藏  
                {
                    output = Visibility.Collapsed;
                }
                else
                {
                    int deviceId = (int)values[1];
                    DeviceModelInfo info = DeviceModelManager.Single.GetDeviceModelInfo(deviceId);
                    // A model missing the Multi flag collapses the button; an unknown id, giving
                    // null info, leaves it visible.
                    if(info != null && (info.Flag & (int)DeviceFlagEnum.Multi) == 0)
                    {
                        output = Visibility.Collapsed;
                    }
                    if(values.Length > 2)//是否开启了扫描功能  
                    {
                        // Any nonzero third value collapses the button, whatever the model flag
                        // gave.
                        if((SyvoroClass)values[2] != 0)
                        {
                            output = Visibility.Collapsed;
                        }
                    }
                }
            }
            return output;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
