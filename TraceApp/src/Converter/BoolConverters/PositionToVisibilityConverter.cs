/*
 * Returns a bool telling whether a position is usable. A LatitudeLongitudeAltitude uses its
 * IsValid result, a Vector3 must have X in [-90, 90] and Y in [-180, 180], and any other value,
 * including null, gives false.
 */
using BRIRETO.TT.ABD.Common.DTO.Common;
using System;
using System.Globalization;
using TraceApp.Extensions;
using Xamarin.Forms;

namespace TraceApp.Converter.BoolConverters
{
    public class PositionToVisibilityConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LatitudeLongitudeAltitude latLonAlt)
                return latLonAlt.IsValid();
            else if (value is Vector3 vector3)
            {
                // Both bounds are inclusive, and Z is never checked.
                if (vector3.X < -90 || vector3.X > 90)
                    return false;
                if (vector3.Y < -180 || vector3.Y > 180)
                    return false;
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only, so a TwoWay binding that writes back will throw.
            throw new NotImplementedException();
        }
    }
}
