using System;
using System.Globalization;

namespace TraceApp.Converter.NumberConverters
{
    /// <summary>
    /// The corner radius that makes a square of the given size a circle.
    /// </summary>
    public class CircleBorderSizeConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible size ? System.Convert.ToDouble(size, culture) / 2 : 0d;
        }
    }

    /// <summary>
    /// A number as text and back; text that is no number gives no value.
    /// </summary>
    public class DoubleToStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double number ? number.ToString(culture) : string.Empty;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (double.TryParse(value as string, NumberStyles.Float, culture, out var number))
            {
                return number;
            }

            return Nullable.GetUnderlyingType(targetType) != null || !targetType.IsValueType ? null : (object)0d;
        }
    }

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
