using BRIRETO.TT.ABD.Common.DTO.Common;

namespace TraceApp.Extensions
{
    /// <summary>
    /// Checks on surveyed positions.
    /// </summary>
    public static class PositionExtensions
    {
        /// <summary>
        /// True for a set position on the globe: latitude in [-90, 90], longitude in [-180, 180],
        /// and not the unset (0, 0).
        /// </summary>
        public static bool IsValid(this LatitudeLongitudeAltitude position)
        {
            return position != null
                && position.Latitude >= -90 && position.Latitude <= 90
                && position.Longitude >= -180 && position.Longitude <= 180
                && !(position.Latitude == 0 && position.Longitude == 0);
        }
    }
}
