// Stand-in for Xamarin.Essentials' Location: a fix with great-circle distance between two fixes.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        private const double EarthRadiusKm = 6371.0;
        private const double KmPerMile = 1.609344;

        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(double latitude, double longitude, double altitude) : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public bool IsFromMockProvider { get; set; }

        /// <summary>Haversine distance on a sphere of the Earth's mean radius.</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            if (locationStart == null)
            {
                throw new ArgumentNullException(nameof(locationStart));
            }
            if (locationEnd == null)
            {
                throw new ArgumentNullException(nameof(locationEnd));
            }
            var lat1 = ToRadians(locationStart.Latitude);
            var lat2 = ToRadians(locationEnd.Latitude);
            var dLat = lat2 - lat1;
            var dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / KmPerMile : km;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "Latitude: {0}, Longitude: {1}, Altitude: {2}, Accuracy: {3}, Timestamp: {4}", Latitude, Longitude, Altitude, Accuracy, Timestamp);
    }
}
