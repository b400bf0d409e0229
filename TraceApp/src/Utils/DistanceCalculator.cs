using System;
using TraceApp.Model;

namespace Dranelia.InterApp.Core
{
    /// <summary>
    /// Great-circle direction between two positions.
    /// </summary>
    public static class DistanceCalculator
    {
        /// <summary>
        /// The initial bearing to the first position (the target) from the second (where one
        /// stands), in degrees clockwise from north (0..360).
        /// </summary>
        public static double Bearing(Position to, Position from)
        {
            double lat1 = from.Latitude * Math.PI / 180, lat2 = to.Latitude * Math.PI / 180;
            double deltaLon = (to.Longitude - from.Longitude) * Math.PI / 180;
            double y = Math.Sin(deltaLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(deltaLon);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }
    }
}
