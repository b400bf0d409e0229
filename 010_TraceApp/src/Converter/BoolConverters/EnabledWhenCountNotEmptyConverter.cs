using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace TraceApp.Converter.BoolConverters
{
    /// <summary>
    /// true when a count is above 0 or a list holds something.
    /// </summary>
    public class EnabledWhenCountNotEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count ? count > 0 : (value as IEnumerable)?.Cast<object>().Any() ?? false;
        }
    }
}
