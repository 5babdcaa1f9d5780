/*
 * Shows an element when the bound value is false and hides it when the value is true, and converts
 * back the same way for two-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace LanraBex.Windows.Converter
{
    /// <summary>
    /// true == Collapsed
    /// false == Visible
    /// </summary>
    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool input, including null, returns UnsetValue, so the binding treats it as
            // having produced no value.
            if (!(value is bool))
            {
                return DependencyProperty.UnsetValue;
            }

            bool b = (bool)value;

            if (b)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Visibility))
            {
                return DependencyProperty.UnsetValue;
            }

            Visibility visibility = (Visibility)value;

            // Only Visible maps back to false; Collapsed and Hidden both map to true.
            if (visibility == Visibility.Visible)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}
