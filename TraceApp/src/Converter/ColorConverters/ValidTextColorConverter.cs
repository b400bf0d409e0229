/*
 * Turns a validity bool into a text Color from the application resources. True gives "black_white"
 * and false gives "error_color".
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    public class ValidTextColorConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isValid = (bool)value;

            // Both lookups run on every call, so both keys must be present in the application
            // resources.
            var errorOutput = (Color)Application.Current.Resources["error_color"];
            var normalOutput = (Color)Application.Current.Resources["black_white"];
            return isValid ? normalOutput : errorOutput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
