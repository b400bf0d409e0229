/*
 * Reads one bound out of a torque-limit dictionary for a binding, chosen by a string converter
 * parameter. A parameter that contains "valid" selects the valid level, and anything else selects
 * the error level. If it also contains "min", the method returns MinValue, otherwise MaxValue. A
 * null value, a null parameter or a missing level all give 0.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter
{
    public class NMTorqueRangeToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            var values = (LanriVex.ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit>) value;
            if (values == null)
            {
                return 0;
            }
            
            // A parameter that is not a string makes this cast throw, while a null parameter falls
            // through to 0.
            var valueType = ((string)parameter)?.ToLower();
            if (valueType == null)
            {
                return 0;
            }
            
            // Example: the parameter "ValidMax" lowercases to "validmax", which selects
            // VALID_LEVEL, and because it lacks "min" the method returns that level's MaxValue.
            var limitLevel = valueType.ToLower().Contains("valid")? TorqueMeasurement.LimitLevel.VALID_LEVEL : TorqueMeasurement.LimitLevel.ERROR_LEVEL;
            if (!values.ContainsKey(limitLevel))
            {
                return 0;    
            }

            if (valueType.ToLower().Contains("min"))
            {
                return values[limitLevel].MinValue;
            }
  
            return values[limitLevel].MaxValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
