/*
 * Sets a bound element's opacity from its status. In-progress and success states of all three
 * processes give full opacity 1. Failed, forced, finished and timeout states, unlisted statuses
 * and non-WeldingStatus input give 0.25.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter
{
    public class WeldingStatusToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is set up front, so a null or non-status value is dimmed to 0.25.
            var opacity = 0.25;

            if (value is WeldingStatus state)
            {
                switch (state)
                {
                    case WeldingStatus.TORQUE_IN_PROGRESS:
                    case WeldingStatus.TORQUE_SUCCESS:
                    case WeldingStatus.WELDING_IN_PROGRESS:
                    case WeldingStatus.WELDING_SUCCESS:
                    case WeldingStatus.ELECTROFUSION_IN_PROGESS:
                    case WeldingStatus.ELECTROFUSION_SUCCESS:
                        opacity = 1d;
                        break;

                    default:
                        opacity = 0.25;
                        break;
                }
            }

            // The result is returned as a boxed double, which matches the double type of an
            // element's Opacity.
            return opacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
