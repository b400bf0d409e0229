/*
 * Reduces a WeldingStatus to one of two welding icons. The orange icon is used for any of the
 * three in-progress states, and the plain icon is used for everything else, including values that
 * are not a status.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter
{
    internal class WeldingStatusToImageProductConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This default is set before the switch, so a null or non-WeldingStatus value still
            // gets the plain welding icon rather than an empty name.
            var imageForValue = "TraceApp.Assets.icon_welding.png";

            if (value is WeldingStatus state)
            {
                switch (state)
                {
                    // Torque and electrofusion in-progress states also get the welding icon here,
                    // unlike in WeldingStatusToImageConverter.
                    case WeldingStatus.TORQUE_IN_PROGRESS:
                    case WeldingStatus.WELDING_IN_PROGRESS:
                    case WeldingStatus.ELECTROFUSION_IN_PROGESS:
                        imageForValue = "TraceApp.Assets.icon_welding_orange.png";
                        break;

                    default:
                        imageForValue = "TraceApp.Assets.icon_welding.png";
                        break;
                }
            }

            return ImageSource.FromResource(imageForValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
