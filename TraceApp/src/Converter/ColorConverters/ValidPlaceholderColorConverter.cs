/*
 * Turns a validity bool into a placeholder Color from the application resources. True gives
 * "black_white_low_opacity" and false gives "error_color".
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    public class ValidPlaceholderColorConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isValid = (bool)value;

            // Both keys are read on every call before one is chosen, so each must exist in the
            // application resources.
            var errorOutput = (Color)Application.Current.Resources["error_color"];
            var normalOutput = (Color)Application.Current.Resources["black_white_low_opacity"];
            return isValid ? normalOutput : errorOutput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
