// Stand-in for SharpGIS.NmeaParser (not served here): NMEA 0183 sentences, checksum checked; GGA, RMC, GSA and GST
// are decoded, other sentences are kept as plain messages.
using System;
using System.Globalization;
using System.Linq;

namespace NmeaParser.Messages
{
    public class NmeaMessage
    {
        protected NmeaMessage(string messageType, string[] fields, string sentence)
        {
            MessageType = messageType;
            Fields = fields;
            Sentence = sentence;
        }

        /// <summary>Talker and sentence id, e.g. "GPGGA".</summary>
        public string MessageType { get; }

        public string[] Fields { get; }

        public string Sentence { get; }

        /// <summary>Parses "$TTSSS,f1,f2,...*hh"; a wrong checksum or a line that is no sentence throws FormatException.</summary>
        public static NmeaMessage Parse(string sentence)
        {
            if (sentence == null)
            {
                throw new ArgumentNullException(nameof(sentence));
            }
            sentence = sentence.Trim();
            if (sentence.Length < 6 || (sentence[0] != '$' && sentence[0] != '!'))
            {
                throw new FormatException("Not an NMEA sentence: " + sentence);
            }
            var star = sentence.IndexOf('*');
            var body = star >= 0 ? sentence.Substring(1, star - 1) : sentence.Substring(1);
            if (star >= 0)
            {
                var expected = body.Aggregate(0, (sum, c) => sum ^ c);
                if (!int.TryParse(sentence.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var given) || given != expected)
                {
                    throw new FormatException("NMEA checksum mismatch: " + sentence);
                }
            }
            var parts = body.Split(',');
            var type = parts[0];
            var fields = parts.Skip(1).ToArray();
            var id = type.Length >= 3 ? type.Substring(type.Length - 3) : type;
            switch (id)
            {
                case "GGA":
                    return new Gga(type, fields, sentence);
                case "RMC":
                    return new Rmc(type, fields, sentence);
                case "GSA":
                    return new Gsa(type, fields, sentence);
                case "GST":
                    return new Gst(type, fields, sentence);
                default:
                    // Any other sentence id gives a plain NmeaMessage here. In SharpGIS.NmeaParser
                    // the base class is abstract, and such sentences give an UnknownMessage.
                    return new NmeaMessage(type, fields, sentence);
            }
        }

        public override string ToString() => Sentence;

        protected string Field(int index) => index < Fields.Length ? Fields[index] : string.Empty;

        protected double Number(int index)
            => double.TryParse(Field(index), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : double.NaN;

        protected int Integer(int index)
            => int.TryParse(Field(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

        /// <summary>"ddmm.mmmm" / "dddmm.mmmm" with its hemisphere letter to signed decimal degrees; NaN when empty.</summary>
        protected double Coordinate(int index, int hemisphereIndex)
        {
            var text = Field(index);
            var dot = text.IndexOf('.');
            var degreeDigits = (dot >= 0 ? dot : text.Length) - 2;
            if (degreeDigits < 1
                || !double.TryParse(text.Substring(0, degreeDigits), NumberStyles.Integer, CultureInfo.InvariantCulture, out var degrees)
                || !double.TryParse(text.Substring(degreeDigits), NumberStyles.Float, CultureInfo.InvariantCulture, out var minutes))
            {
                return double.NaN;
            }
            var value = degrees + minutes / 60.0;
            var hemisphere = Field(hemisphereIndex);
            return hemisphere == "S" || hemisphere == "W" ? -value : value;
        }

        /// <summary>"hhmmss.ss" to a time of day; null when empty.</summary>
        protected TimeSpan? Time(int index)
        {
            var text = Field(index);
            if (text.Length < 6
                || !int.TryParse(text.Substring(0, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out var h)
                || !int.TryParse(text.Substring(2, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out var m)
                || !double.TryParse(text.Substring(4), NumberStyles.Float, CultureInfo.InvariantCulture, out var s))
            {
                return null;
            }
            return new TimeSpan(h, m, 0) + TimeSpan.FromSeconds(s);
        }
    }

    /// <summary>GGA: fix data.</summary>
    public class Gga : NmeaMessage
    {
        internal Gga(string type, string[] fields, string sentence) : base(type, fields, sentence)
        {
        }

        public TimeSpan? FixTime => Time(0);

        public double Latitude => Coordinate(1, 2);

        public double Longitude => Coordinate(3, 4);

        /// <summary>0 = no fix, 1 = GPS, 2 = DGPS, 4 = RTK fixed, 5 = RTK float, ...</summary>
        public int Quality => Integer(5);

        public int NumberOfSatellites => Integer(6);

        public double Hdop => Number(7);

        /// <summary>Altitude above mean sea level, in meters.</summary>
        public double Altitude => Number(8);

        public double GeoidalSeparation => Number(10);
    }

    /// <summary>RMC: recommended minimum data.</summary>
    public class Rmc : NmeaMessage
    {
        internal Rmc(string type, string[] fields, string sentence) : base(type, fields, sentence)
        {
        }

        public TimeSpan? FixTime => Time(0);

        public bool Active => Field(1) == "A";

        public double Latitude => Coordinate(2, 3);

        public double Longitude => Coordinate(4, 5);

        /// <summary>Speed over ground, in knots.</summary>
        public double Speed => Number(6);

        public double Course => Number(7);
    }

    /// <summary>GSA: dilution of precision and active satellites.</summary>
    public class Gsa : NmeaMessage
    {
        internal Gsa(string type, string[] fields, string sentence) : base(type, fields, sentence)
        {
        }

        /// <summary>1 = no fix, 2 = 2D, 3 = 3D.</summary>
        public int Fix => Integer(1);

        public int[] SatelliteIds => Enumerable.Range(2, 12).Select(Integer).Where(id => id > 0).ToArray();

        public double Pdop => Number(14);

        public double Hdop => Number(15);

        public double Vdop => Number(16);
    }

    /// <summary>GST: pseudorange error statistics, errors in meters (1 sigma).</summary>
    public class Gst : NmeaMessage
    {
        internal Gst(string type, string[] fields, string sentence) : base(type, fields, sentence)
        {
        }

        public TimeSpan? FixTime => Time(0);

        public double Rms => Number(1);

        public double SemiMajorError => Number(2);

        public double SemiMinorError => Number(3);

        public double ErrorOrientation => Number(4);

        public double SigmaLatitudeError => Number(5);

        public double SigmaLongitudeError => Number(6);

        public double SigmaHeightError => Number(7);
    }
}
