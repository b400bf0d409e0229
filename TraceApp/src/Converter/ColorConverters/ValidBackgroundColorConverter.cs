/*
 * Turns a validity bool into a Color taken from the application resources at each call. Both the
 * valid and the invalid outcome read the key "entry_background". A missing key throws, and so does
 * a value that is not a bool.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    public class ValidBackgroundColorConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isValid = (bool)value;

            var errorOutput = (Color)Application.Current.Resources["entry_background"];
            var normalOutput = (Color)Application.Current.Resources["entry_background"];
            return isValid ? normalOutput : errorOutput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
