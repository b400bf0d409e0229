using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using TraceApp.Model;

namespace TraceApp.Converter.BoolConverters
{
    /// <summary>
    /// true when the bound enum value holds the flag named by the parameter.
    /// </summary>
    public class EnumFlagVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum flags && parameter != null && Enum.TryParse(flags.GetType(), parameter.ToString(), out var flag) && flags.HasFlag((Enum)flag);
        }
    }

    /// <summary>
    /// true when the value is set (a string also non-empty).
    /// </summary>
    public class DisplayWhenNotNullorEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is string text ? text.Length > 0 : value != null;
    }

    /// <summary>
    /// true when the list is missing or holds nothing.
    /// </summary>
    public class DisplayWhenListEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !((value as IEnumerable)?.Cast<object>().Any() ?? false);
    }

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

    /// <summary>
    /// true when the value is missing.
    /// </summary>
    public class IsNullConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;
    }

    /// <summary>
    /// true when the value is set: what it shows is visible.
    /// </summary>
    public class NullToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
    }

    /// <summary>
    /// true when the string is null or empty.
    /// </summary>
    public class StringEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.IsNullOrEmpty(value as string);
    }

    /// <summary>
    /// Whether a torque measurement is locked.
    /// </summary>
    public class NMIsLockedToBool : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TorqueMeasurement measurement && measurement.IsLocked;
    }

    /// <summary>
    /// Whether a torque measurement can still be edited (not locked).
    /// </summary>
    public class NMIsLockedToOppositeBool : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is TorqueMeasurement measurement && measurement.IsLocked);
    }

    /// <summary>
    /// Whether a list cell's context is a torque measurement.
    /// </summary>
    public class NMItemToIsCellContextConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TorqueMeasurement;
    }
}
