/*
 * Bundles a value converter with the culture and parameter to pass along with it, as three
 * settable properties.
 */
using System.Windows.Data;
using System.Windows.Converters;
using System.Globalization;

namespace LanraBex.Windows
{
    public class ConverterInfo
    {
        public IValueConverter IConverter { get; set; }

        public CultureInfo ConverterCultureInfo { get; set; }

        public object ConverterParameter { get; set; }
    }
}
