/*
 * Maps a bool to an embedded image exactly as ScanFoundToButtonImageConverter does: false gives
 * action_no_qr.png and true gives icon_next.png, both through ImageSource.FromResource.
 */
using System;
using System.Globalization;
using TraceApp.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 

namespace TraceApp.ViewModels
{
    public class ScanFoundToButtonTitleConverter
    {
        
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

            // Non-bool values, null included, give null; targetType, parameter and culture are not
            // read.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
