/*
 * Maps a WeldingStatus to an embedded image for bindings. Torque, welding and electrofusion each
 * get an orange icon while in progress and a plain icon for their finished, failed, forced or
 * timed-out states. The chosen name is loaded with ImageSource.FromResource.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter
{
    public class WeldingStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This name stays empty when the value is not a WeldingStatus or the status has no
            // case, and the empty name is still passed to FromResource.
            var imageForValue = string.Empty;

            if (value is WeldingStatus state)
            {
                switch (state)
                {
                    // The orange variant marks a running operation; for example,
                    // TORQUE_IN_PROGRESS gives icon_pda_wm_orange.png, while TORQUE_SUCCESS gives
                    // icon_pda_wm.png.
                    case WeldingStatus.TORQUE_IN_PROGRESS:
                        imageForValue = "TraceApp.Assets.icon_pda_wm_orange.png";
                        break;

                    case WeldingStatus.TORQUE_SUCCESS:
                    case WeldingStatus.TORQUE_FORCED_FINISH:
                    case WeldingStatus.TORQUE_FAILED:
                    case WeldingStatus.TORQUE_FINISH:
                    // ZERO_TORQUE_TIMEOUT counts as a torque end state and shares the plain torque
                    // icon.
                    case WeldingStatus.ZERO_TORQUE_TIMEOUT:
                        imageForValue = "TraceApp.Assets.icon_pda_wm.png";
                        break;

                    case WeldingStatus.WELDING_IN_PROGRESS:
                        imageForValue = "TraceApp.Assets.icon_welding_orange.png";
                        break;

                    case WeldingStatus.WELDING_SUCCESS:
                    case WeldingStatus.WELDING_FAILED:
                    // SCAN_FAILED_TIMEOUT is grouped with the welding end states, so it shows the
                    // plain welding icon.
                    case WeldingStatus.SCAN_FAILED_TIMEOUT:
                    case WeldingStatus.WELDING_TIMEOUT:
                        imageForValue = "TraceApp.Assets.icon_welding.png";
                        break;

                    case WeldingStatus.ELECTROFUSION_IN_PROGESS:
                        imageForValue = "TraceApp.Assets.icon_electrofusion_orange.png";
                        break;

                    case WeldingStatus.ELECTROFUSION_SUCCESS:
                    case WeldingStatus.ELECTROFUSION_FORCED_FINISH:
                    case WeldingStatus.ELECTROFUSION_FAILED:
                    case WeldingStatus.ELECTROFUSION_FINISH:
                    case WeldingStatus.ELECTROFUSION_TIMEOUT:
                        imageForValue = "TraceApp.Assets.icon_electrofusion.png";
                        break;

                    default:
                        break;
                }
            }

            // These names are looked up as embedded resource identifiers, so they must keep the
            // exact TraceApp.Assets path form used above.
            return ImageSource.FromResource(imageForValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
