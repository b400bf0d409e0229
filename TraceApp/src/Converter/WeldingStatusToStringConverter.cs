/*
 * Turns a WeldingStatus into a localized label from AppResources. The states of the three
 * processes are grouped by outcome rather than by process; for example, TORQUE_FAILED,
 * WELDING_FAILED and ELECTROFUSION_FAILED share one failed label. Non-status values and statuses
 * without a case give an empty string.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;
using TraceApp.Resx;

namespace TraceApp.Converter
{
    public class WeldingStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringForValue = string.Empty;

            if (value is WeldingStatus state)
            {
                switch (state)
                {
                    // All three in-progress states share one label, so the text does not tell the
                    // processes apart.
                    case WeldingStatus.TORQUE_IN_PROGRESS:
                    case WeldingStatus.WELDING_IN_PROGRESS:
                    case WeldingStatus.ELECTROFUSION_IN_PROGESS:
                        stringForValue = AppResources.welding_status_in_progress;
                        break;

                    case WeldingStatus.TORQUE_SUCCESS:
                    case WeldingStatus.WELDING_SUCCESS:
                    case WeldingStatus.ELECTROFUSION_SUCCESS:
                        stringForValue = AppResources.welding_success_label;
                        break;

                    // This switch has no welding case for forced or plain finish, so only torque
                    // and electrofusion map to these two labels.
                    case WeldingStatus.TORQUE_FORCED_FINISH:
                    case WeldingStatus.ELECTROFUSION_FORCED_FINISH:
                        stringForValue = AppResources.welding_forced_finish_label;
                        break;

                    case WeldingStatus.TORQUE_FAILED:
                    case WeldingStatus.WELDING_FAILED:
                    case WeldingStatus.ELECTROFUSION_FAILED:
                        stringForValue = AppResources.welding_failed_label;
                        break;

                    case WeldingStatus.TORQUE_FINISH:
                    case WeldingStatus.ELECTROFUSION_FINISH:
                        stringForValue = AppResources.welding_finish_label;
                        break;

                    // SCAN_FAILED_TIMEOUT gets its own label rather than the timeout label,
                    // although the image converter groups it with the welding states.
                    case WeldingStatus.SCAN_FAILED_TIMEOUT:
                        stringForValue = AppResources.welding_unvalid_label;
                        break;

                    // ZERO_TORQUE_TIMEOUT is the torque member of the timeout group.
                    case WeldingStatus.ZERO_TORQUE_TIMEOUT:
                    case WeldingStatus.WELDING_TIMEOUT:
                    case WeldingStatus.ELECTROFUSION_TIMEOUT:
                        stringForValue = AppResources.welding_timeout_label;
                        break;

                    default:
                        break;

                }
            }

            // The culture argument is not used here, so the label language depends only on how
            // AppResources resolves its strings.
            return stringForValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
