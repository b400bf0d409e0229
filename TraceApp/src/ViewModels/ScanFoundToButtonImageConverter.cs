/*
 * Maps a bool to an embedded image via ImageSource.FromResource: false gives action_no_qr.png and
 * true gives icon_next.png.
 */
using System;
using System.Globalization;
using TraceApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.ViewModels
{
    public class ScanFoundToButtonImageConverter
    {

        /// <summary>
        /// The target type, the parameter and the culture are not read.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                if (((bool)value) == false)
                {
                    return ImageSource.FromResource("TraceApp.Assets.action_no_qr.png");
                }
                else
                {
                    return ImageSource.FromResource("TraceApp.Assets.icon_next.png");
                }
            }

            // Any value that is not a bool, null included, yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
