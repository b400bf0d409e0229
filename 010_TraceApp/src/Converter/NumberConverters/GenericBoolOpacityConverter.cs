using System;
using System.Globalization;

namespace TraceApp.Converter.NumberConverters
{
    /// <summary>
    /// OpacityTrue or OpacityFalse from a bool.
    /// </summary>
    public class GenericBoolOpacityConverter : OneWayConverter
    {
        public double OpacityTrue { get; set; } = 1;

        public double OpacityFalse { get; set; } = 1;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? OpacityTrue : OpacityFalse;
    }
}
