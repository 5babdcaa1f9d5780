/*
 * WPF value converter that turns a nullable Boolean into an absolute icon Uri under the
 * application's Images\TreeIcons folder: true gives Lock.ico, false gives KEY.ico and null gives
 * UnLock.ico. An unset input passes straight through as UnsetValue, and ConvertBack never produces
 * a value, so it only serves one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WelneTro.Services;

namespace LanraBex.Windows
{
    public class IsCheckedToImageSource : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                String path = UiServices.Path.AppPath + "Images\\TreeIcons\\";
                Uri u = null;
                // Null falls to the default branch; a value that is neither null nor a Boolean
                // throws InvalidCastException at this cast.
                switch ((Boolean?)value)
                {
                    case true:
                        path += "Lock.ico";
                        break;
                    case false:
                        path += "KEY.ico";
                        break;
                    default:
                        path += "UnLock.ico";
                        break;
                }
                // UriKind.Absolute makes the constructor throw UriFormatException unless AppPath
                // is itself an absolute path.
                u = new Uri(path, UriKind.Absolute);
                return u;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
