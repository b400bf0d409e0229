/*
 * Plain data holder for a geographic position: latitude, longitude and altitude, each a double.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Common
{
    public class LatitudeLongitudeAltitude
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }
    }
}
