// Stand-in for Xamarin.Forms.Maps (not served here): Position, Distance and MapSpan, the map's
// geographic values.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            // Stored as given; Xamarin.Forms.Maps clamps latitude to -90..90 and longitude to
            // -180..180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString() => FormattableString.Invariant($"{Latitude}, {Longitude}");
    }

    public struct Distance : IEquatable<Distance>
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        public bool Equals(Distance other) => Meters == other.Meters;

        public override bool Equals(object obj) => obj is Distance other && Equals(other);

        public override int GetHashCode() => Meters.GetHashCode();

        public static bool operator ==(Distance left, Distance right) => left.Equals(right);

        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);
    }

    /// <summary>A region: a centre and the degrees of latitude and longitude it spans.</summary>
    public class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            // Spans are floored at 0 here; Xamarin.Forms.Maps floors them at a small positive
            // minimum instead.
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0), 90);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0), 180);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>Half the north-south extent of the span.</summary>
        public Distance Radius => Distance.FromKilometers(LatitudeDegrees / 2 * Math.PI / 180 * EarthRadiusKm);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
            var cosLatitude = Math.Cos(center.Latitude * Math.PI / 180);
            var longitudeDegrees = cosLatitude > 1e-9 ? latitudeDegrees / cosLatitude : 180;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
