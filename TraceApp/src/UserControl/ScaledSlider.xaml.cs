/*
 * Converts between a real torque value and a 0-to-1 slider position, using the error and valid
 * limits of the ScaledSlider's current measurement. The converter gets the slider through its
 * parameter and looks up both limit levels. It then maps the span from error minimum to error
 * maximum piecewise, so the valid band gets its own share of the slider. ConvertBack applies the
 * inverse mapping and rounds the result.
 */
using TraceApp.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScaledSlider : ContentView
    {
        public static BindableProperty CurrentMeasurementProperty =
            BindableProperty.Create(
                nameof(CurrentMeasurement),
                typeof(TorqueMeasurement),
                typeof(ScaledSlider), null,
                BindingMode.TwoWay);

        public ScaledSlider()
        {
            InitializeComponent();
        }

        public virtual TorqueMeasurement CurrentMeasurement
        {
            get => (TorqueMeasurement)GetValue(CurrentMeasurementProperty);
        }
    }

    /// <summary>
    /// With the default ScaleFactor of 3, positions 0 to 1/3 cover error minimum to valid minimum,
    /// 1/3 to 2/3 cover the valid band, and 2/3 to 1 cover valid maximum to error maximum.
    /// </summary>
    public class NMScaledTorqueRangeConverter : IValueConverter
    {
        public double ScaleFactor { get; set; } = 3;

        #region IValueConverter implementation
        /// <summary>
        /// Converts a slider position back to torque. For example, with limits 0, 10, 20 and 30,
        /// position 0.5 gives 3 * 0.5 = 1.5, which takes the middle branch: (20 - 10) * 0.5 + 10 =
        /// 15. Missing input, a parameter that is not a ScaledSlider, or an absent limit level
        /// returns a boxed int 0 rather than a double.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return 0;

            ScaledSlider scaledSlider = parameter as ScaledSlider;
            if (scaledSlider?.CurrentMeasurement?.TorqueRequiredInfo == null)
                return 0;
            double scaled_value = (double)value;
            scaledSlider.CurrentMeasurement.TorqueRequiredInfo.TryGetValue(TorqueMeasurement.LimitLevel.ERROR_LEVEL, out TorqueLimit error);
            scaledSlider.CurrentMeasurement.TorqueRequiredInfo.TryGetValue(TorqueMeasurement.LimitLevel.VALID_LEVEL, out TorqueLimit valid);

            if (error == null || valid == null)
                return 0;

            double EMin = error.MinValue;
            double EMax = error.MaxValue;
            double VMin = valid.MinValue;
            double VMax = valid.MaxValue;

            double rt;

            if (ScaleFactor * scaled_value < 1)
                rt = (VMin - EMin) * (ScaleFactor * scaled_value - 0) + EMin;
            else if (ScaleFactor * scaled_value > (ScaleFactor-1))
                rt = (EMax - VMax) * (ScaleFactor * scaled_value - (ScaleFactor - 1)) + VMax;
            else
                rt = (VMax - VMin) * (ScaleFactor * scaled_value - 1) + VMin;
            // Rounds to one decimal with halves away from zero, so 14.25 becomes 14.3.
            rt = Math.Round(rt, 1, MidpointRounding.AwayFromZero);
            return rt;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return 0;

            ScaledSlider scaledSlider = parameter as ScaledSlider;
            if (scaledSlider?.CurrentMeasurement?.TorqueRequiredInfo == null)
                return 0;
            double real_value = (double)value;
            scaledSlider.CurrentMeasurement.TorqueRequiredInfo.TryGetValue(TorqueMeasurement.LimitLevel.ERROR_LEVEL, out TorqueLimit error);
            scaledSlider.CurrentMeasurement.TorqueRequiredInfo.TryGetValue(TorqueMeasurement.LimitLevel.VALID_LEVEL, out TorqueLimit valid);

            if (error == null || valid == null)
                return 0;

            double EMin = error.MinValue;
            double EMax = error.MaxValue;
            double VMin = valid.MinValue;
            double VMax = valid.MaxValue;

            double rt;

            // Values are not clamped. With limits 0, 10, 20 and 30, a torque of 25 gives (0.5 + 2)
            // / 3, about 0.833. A torque of 30 gives exactly 1, and 40 gives 4 / 3.
            if (real_value < VMin)
                rt = ((real_value - EMin) / (VMin - EMin) + 0) / ScaleFactor;
            else if (real_value > VMax)
                rt = ((real_value - VMax) / (EMax - VMax) + (ScaleFactor-1)) / ScaleFactor;
            else
                rt = ((real_value - VMin) / (VMax - VMin) + 1) / ScaleFactor;

            return (double)rt;
        }
        #endregion
    }
}
