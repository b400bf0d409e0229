
/*
 * Stores a longitude, latitude and optional accuracy that are fixed at construction and exposed
 * read-only.
 */
namespace TraceApp.Model
{
    public class Position
    {
        private double _longitude;
        private double _latitude;
        private double? _accuracy;

        /// <summary>
        /// Leaves longitude and latitude at 0 and accuracy null.
        /// </summary>
        public Position() { }

        /// <summary>
        /// Longitude comes first, before latitude.
        /// </summary>
        public Position(double longitude, double latitude, double? accuracy = null)
        {
            _longitude = longitude;
            _latitude = latitude;
            _accuracy = accuracy;
        }

        public double Longitude
        {
            get { return _longitude; }
        }

        public double Latitude
        {
            get { return _latitude; }
        }

        public double? Accuracy
        {
            get { return _accuracy; }
        }
    }
}
