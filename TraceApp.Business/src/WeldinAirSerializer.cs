/*
 * Builds tagged text in which each field is written as <tag>value</tag> in a fixed order. A value
 * that is null, empty or fails its regular expression is emitted as an empty tag rather than
 * dropped. Serialize writes the full set of eleven tags, while SerializeButtFusion writes only the
 * operator and job codes; both log the result before returning it. Numbers use the invariant
 * culture, and coordinates are turned into degrees and decimal minutes with a hemisphere letter.
 */
using System;
using System.Globalization;
using System.Linq;
using TraceApp.DAL;
using static TraceApp.Model.Constant;
using System.Text;
using TraceApp.Model;

namespace TraceApp.Business
{
    public class WeldinAirSerializer : IWeldinAirSerializer
    {
        protected readonly ILoggerService _loggerService;
        private string PATTERN_E
        {
            get
            {
                // A pipe barcode passes if any alternative matches: the qrInfo pattern, exactly 26
                // or 40 digits, or exactly 16 word characters.
                return string.Join("|", Regex.Group.Extract_qrInfo, @"^\d{26}$|^\d{40}$", @"^\w{16}$");
            }
        }

        private const string OC = "oc";
        private const string JC = "jc";
        private const string QR = "qr";
        private const string E1 = "e1";
        private const string E2 = "e2";
        private const string TD = "td";
        private const string WN2 = "2wn";
        private const string LAT = "lat";
        private const string LON = "lon";
        private const string PL = "pl";
        private const string FU = "fu";
        /// <summary>
        /// An operator code is either 13 word or slash characters or exactly 6 word characters.
        /// </summary>
        private const string PATTERN_OC = @"^([\w\/]{13}|[\w]{6})$";
        /// <summary>
        /// Allows up to 16 word characters; the empty match never applies because FormatSimpleInput
        /// rejects empty input first.
        /// </summary>
        private const string PATTERN_JC = @"^([\w]{0,16})$";
        /// <summary>
        /// Four digits, a hyphen and one capital letter, e.g. "1234-A".
        /// </summary>
        private const string PATTERN_2WN = @"^(\d{4}-[A-Z])$";


        public WeldinAirSerializer(ILoggerService loggerService)
        {
            _loggerService = loggerService ?? throw new System.ArgumentNullException(nameof(loggerService));
        }

        public string Serialize(string qrCode, string operatorCode = null, string jobcode = null,
            string pipe1Barcode = null, string pipe2Barcode = null, double?[] pipeLenght = null,
            double? trenchDepth = null, string sketchNumber = null, double? latitude = null, double? longitude = null, string fusionCode = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(AddTag(OC, FormatSimpleInput(operatorCode, PATTERN_OC)));
            sb.Append(AddTag(JC, FormatSimpleInput(jobcode, PATTERN_JC)));
            // The QR code, and the fusion code further down, are written as given, with no pattern
            // check.
            sb.Append(AddTag(QR, qrCode));
            sb.Append(AddTag(E1, FormatSimpleInput(pipe1Barcode, PATTERN_E)));
            sb.Append(AddTag(E2, FormatSimpleInput(pipe2Barcode, PATTERN_E)));
            sb.Append(AddTag(PL, FormatPipeLenght(pipeLenght)));
            sb.Append(AddTag(TD, FormatTrenchDepth(trenchDepth)));
            sb.Append(AddTag(WN2, FormatSimpleInput(sketchNumber, PATTERN_2WN)));
            sb.Append(AddTag(LAT, FormatLatitudeInput(latitude)));
            sb.Append(AddTag(LON, FormatLongitudeInput(longitude)));
            sb.Append(AddTag(FU, fusionCode));

            _loggerService.TraceInfo(sb.ToString());
            return sb.ToString();
        }

        public string SerializeButtFusion(string operatorCode = null, string jobcode = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(AddTag(OC, FormatSimpleInput(operatorCode, PATTERN_OC)));
            sb.Append(AddTag(JC, FormatSimpleInput(jobcode, PATTERN_JC)));

            _loggerService.TraceInfo(sb.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// if tag is a null or empy value throw InvalidOperationException
        /// </summary>
        private string AddTag(string tag, string value)
        {
            if (string.IsNullOrEmpty(tag)) throw new System.InvalidOperationException("tag must not be null or Empty");
            // string.Concat treats a null value as empty, so AddTag("qr", null) yields
            // "<qr></qr>".
            return string.Concat("<", tag, ">", value, "</", tag, ">");
        }

        private string FormatSimpleInput(string intput, string pattern)
        {
            // The input is returned unchanged only if it matches; e.g. a 7-character operator code
            // fits neither length and becomes an empty string.
            if (!string.IsNullOrEmpty(intput) && CheckEntry(intput, pattern))
                return intput;
            return string.Empty;
        }

        private string FormatTrenchDepth(double? trenchDepth)
        {
            if (trenchDepth.HasValue)
                return string.Format(CultureInfo.InvariantCulture, "{0:000.0}", trenchDepth.Value);
            return string.Empty;
        }

        private string FormatLatitudeInput(double? latitude)
        {
            if (latitude.HasValue)
                return ParseCoordinates((double)latitude, latitude > 0 ? Direction.North : Direction.South);
            return string.Empty;
        }

        private string FormatLongitudeInput(double? longitude)
        {
            if (longitude.HasValue)
                return ParseCoordinates((double)longitude, longitude > 0 ? Direction.East : Direction.West);
            return string.Empty;
        }

        private string FormatPipeLenght(double?[] pipeLenghts)
        {
            if (pipeLenghts != null)
            {
                // An array holding only nulls is treated like no array and yields an empty string.
                if (pipeLenghts.Any(x => x != null))
                {
                    var result = string.Empty;
                    foreach (double? item in pipeLenghts)
                    {
                        // Null entries keep their slot as 000.00, so {12.5, null} gives
                        // "012.50/000.00".
                        string value = string.Format(CultureInfo.InvariantCulture, "{0:000.00}", item.GetValueOrDefault());
                        if (!string.IsNullOrEmpty(result))
                            result = string.Join("/", result, value);
                        else result = value;
                    }
                    return result;
                }
            }
            return string.Empty;

        }

        /// <summary>
        /// Check pattern validity;
        /// </summary>
        private bool CheckEntry(string input, string pattern)
        {
            // A new Regex is built on each call; patterns are not cached.
            System.Text.RegularExpressions.Regex match = new System.Text.RegularExpressions.Regex(pattern);
            return match.IsMatch(input);
        }

        private string ParseCoordinates(double value, Direction direction)
        {
            // The sign is dropped and carried by the direction letter instead; e.g. -45.5 as a
            // latitude gives degrees 45 and minutes 30, printed "45°30.00000S".
            var degrees = Math.Truncate(Math.Abs(value));
            var minutes = (Math.Abs(value) - degrees) * 60;
            string prefixe = string.Empty;
            switch (direction)
            {
                case Direction.South:
                    prefixe = "S";
                    break;
                case Direction.North:
                    prefixe = "N";
                    break;
                case Direction.West:
                    prefixe = "W";
                    break;
                case Direction.East:
                    prefixe = "E";
                    break;
                default:
                    break;
            }
            // Degrees take at least two digits, so a longitude of 120 still prints all three.
            return string.Format(CultureInfo.InvariantCulture, "{0:00}\u00b0{1:00.00000}{2}", degrees, minutes, prefixe);
        }

        private enum Direction
        {
            South,
            North,
            West,
            East,
        }


    }
}
