// Stand-in for Dranelia_XamarinWidgets (the maker's widget library, not available): the one type
// TraceApp uses from it, IsNotNullToBoolConverter.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dranelia_XamarinWidgets.Converters
{
    /// <summary>true when the value is not null.</summary>
    public class IsNotNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException("IsNotNullToBoolConverter converts one way only.");
    }
}
