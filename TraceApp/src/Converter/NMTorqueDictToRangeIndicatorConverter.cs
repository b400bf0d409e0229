/*
 * Turns a dictionary of torque limits keyed by limit level into a dictionary that maps each
 * limit's min-max Range to a flag, for a range indicator in the UI. Only the valid level is
 * flagged true, and every other level is flagged false. The conversion runs one way only, and
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using TraceApp.UserControl;
using Xamarin.Forms;
using Range = TraceApp.UserControl.Range;

namespace TraceApp.Converter
{
    public class NMTorqueDictToRangeIndicatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The bound value must be this exact dictionary type, because the direct cast throws
            // for any other type.
            var values = (LanriVex.ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit>) value;
            if (values == null)
            {
                return null;
            }

            var result = new LanriVex.ObservableDictionary<Range, bool>();
            foreach (var limit in values)
            {
                switch (limit.Key)
                {
                    // Each entry becomes one Range built from MinValue and MaxValue; for example,
                    // a VALID_LEVEL limit of 10 to 20 yields Range(10, 20) mapped to true.
                    case TorqueMeasurement.LimitLevel.VALID_LEVEL:
                        result.Add(new Range(limit.Value.MinValue, limit.Value.MaxValue), true);
                        break;
                    case TorqueMeasurement.LimitLevel.ERROR_LEVEL:
                        result.Add(new Range(limit.Value.MinValue, limit.Value.MaxValue), false);
                        break;
                    // Levels other than valid and error are treated the same as errors.
                    default:
                        result.Add(new Range(limit.Value.MinValue, limit.Value.MaxValue), false);
                        break;
                }
            }
            
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
