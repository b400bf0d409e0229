/*
 * Extends Position with altitude, a position accuracy and a high accuracy, all optional and
 * read-only after construction.
 */
namespace TraceApp.Model
{
    public class PrecisePosition : Position
    {
        private double? _positionAccuracy, _altitude, _highAccuracy;

        /// <summary>
        /// positionAccuracy is passed to the base as Accuracy and also kept here, so Accuracy and
        /// PositionAccuracy always read the same value.
        /// </summary>
        public PrecisePosition(double longitude, double latitude, double? altitude, double? positionAccuracy, double? highAccuracy)
            : base(longitude, latitude, positionAccuracy)
        {
            _altitude = altitude;
            _positionAccuracy = positionAccuracy;
            _highAccuracy = highAccuracy;
        }

        /// <summary>
        /// Altitude and HighAccuracy stay null.
        /// </summary>
        public PrecisePosition(double longitude, double latitude, double? accuracy)
            : base(longitude, latitude, accuracy)
        {
            _positionAccuracy = accuracy;
        }

        public double? Altitude
        {
            get { return _altitude; }
        }

        public double? PositionAccuracy
        {
            get { return _positionAccuracy; }
        }

        public double? HighAccuracy
        {
            get { return _highAccuracy; }
        }
    }
}
