// Stand-in for Xamarin.CommunityToolkit (not served here): the converters the app uses
// (InvertedBoolConverter, BoolToObjectConverter and BoolToObjectConverter<T>).
using System;
using System.Globalization;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        static bool Invert(object value)
        {
            if (value is bool b)
            {
                return !b;
            }
            throw new ArgumentException("Value is not a valid boolean", nameof(value));
        }
    }

    /// <summary>
    /// true gives TrueObject, false gives FalseObject; back, TrueObject gives true and anything
    /// else false.
    /// </summary>
    public class BoolToObjectConverter<TObject> : IValueConverter
    {
        public TObject TrueObject { get; set; }

        public TObject FalseObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? TrueObject : FalseObject;
            }
            throw new ArgumentException("Value is not a valid boolean", nameof(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TObject result)
            {
                return Equals(result, TrueObject);
            }
            throw new ArgumentException($"Value is not a valid {typeof(TObject).Name}", nameof(value));
        }
    }

    public class BoolToObjectConverter : BoolToObjectConverter<object>
    {
    }
}
