using System;
using WelneTro;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace LanraBex.Windows.UiDataGridViewControl
{
    /// <summary>
    /// Class	: ValueConverter
    /// From	: IValueConverter
    /// 值转换器。
    /// </summary>
    public class ValueConverter : IValueConverter
    {
        #region [0] IValueConverter 成员

        /// <summary>
        /// IValueConverter.Convert。
        /// </summary>
        /// <param name="value">将转换的值。</param>
        /// <param name="targetType">目标类型。</param>
        /// <param name="parameter">不处理。</param>
        /// <param name="culture">无关。</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }

        /// <summary>
        /// IValueConverter.ConvertBack.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue tells the binding that there is no value to write back.
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
