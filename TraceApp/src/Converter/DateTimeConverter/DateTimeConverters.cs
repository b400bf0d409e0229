using System;
using System.Globalization;

namespace TraceApp.Converter.DateTimeConverter
{
    /// <summary>
    /// The local date of a stored time.
    /// </summary>
    public class DateTimeDateOnlyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is DateTime date ? date.ToLocalTime().ToString("d", culture) : string.Empty;
    }

    /// <summary>
    /// The local time of day of a stored time.
    /// </summary>
    public class DateTimeTimeOnlyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is DateTime date ? date.ToLocalTime().ToString("t", culture) : string.Empty;
    }

    /// <summary>
    /// A stored time as local date and time.
    /// </summary>
    public class DateTimeToStringLocalTimeConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is DateTime date ? date.ToLocalTime().ToString("g", culture) : string.Empty;
    }
}
