/*
 * Keeps the latest position fix and receiver status in static properties that all callers share,
 * and converts degree-and-minute readings into signed decimal degrees. Most properties simply
 * store and return their backing field. The two Fixed setters format the incoming number to a
 * fixed digit count and pass the text to a private converter. The converter splits degrees from
 * minutes and applies the hemisphere sign. Both the digit count and the sign are read from other
 * properties, so Longitude or Latitude and the matching hemisphere must be set before the Fixed
 * value.
 */
using System;

public static class LeicaControllerTest
{
    private static double _longitude;
    private static double _Latitude;
    private static double _horizontalAccuracy;
    private static double _LongitudeFixed;
    private static double _latitudeFixed;
    private static double _verticalAccuracy;
    private static double _altitude;
    private static bool _foundCompatibleMessage;
    private static bool _isConnected;
    private static bool _LeicaOrPhone; // False == phone  - if True == Leica
    private static bool _AntennaOrNot; // False == Antenna
    public static char _hemisphereLongitude;
    public static char _hemisphereLatitude;
    public static string _tempContentString;

    public static double Longitude
    {
        set { _longitude = value; }
        get { return _longitude; }
    }
    public static double Latitude
    {
        set { _Latitude = value; }
        get { return _Latitude; }
    }

    public static double HorizontalAccuracy
    {
        set { _horizontalAccuracy = value; }
        get { return _horizontalAccuracy; }
    }

    public static double LongitudeFixed
    {
        // The format pads the integer part to four digits, or to five when Longitude is 100 or
        // more, so the leading characters always hold whole degrees; for example 807.5 becomes
        // "0807.5".
        set { _LongitudeFixed = ConvertToMapDataLongitude(value.ToString(Longitude < 100 ? "0000.###############" : "00000.###############")); }
        get { return _LongitudeFixed; }
    }

    public static double LatitudeFixed
    {
        // Uses the same padding as LongitudeFixed, with Latitude choosing between four and five
        // integer digits.
        set { _latitudeFixed = ConvertToMapDataLatitude(value.ToString(Latitude < 100 ? "0000.###############" : "00000.###############")); }
        get { return _latitudeFixed; }
    }

    public static double VerticalAccuracy
    {
        set { _verticalAccuracy = value; }
        get { return _verticalAccuracy; }
    }

    public static double Altitude
    {
        set { _altitude = value; }
        get { return _altitude; }
    }

    public static bool FoundCompatibleMessage
    {
        set { _foundCompatibleMessage = value; }
        get { return _foundCompatibleMessage; }
    }

    public static bool IsConnected
    {
        set { _isConnected = value; }
        get { return _isConnected; }
    }

    public static bool LeicaOrPhone
    {
        set { _LeicaOrPhone = value; }
        get { return _LeicaOrPhone; }
    }

    public static bool AntennaOrNot
    {
        set { _AntennaOrNot = value; }
        get { return _AntennaOrNot; }
    }

    public static char HemisphereLongitude
    {
        set { _hemisphereLongitude = value; }
        get { return _hemisphereLongitude; }
    }

    public static char HemisphereLatitude
    {
        set { _hemisphereLatitude = value; }
        get { return _hemisphereLatitude; }
    }

    public static string TempContentString
    {
        set { _tempContentString = value; }
        get { return _tempContentString; }
    }
    /// <summary>
    /// Returns whole degrees plus minutes divided by 60; for example "4807.038" with Longitude
    /// below 100 gives 48 + 7.038/60 ≈ 48.1173.
    /// </summary>
    private static double ConvertToMapDataLongitude(string degree)
    {
        double minutesAndDegrees, result;
        int degreeLength;
        // The degree digit count comes from the current Longitude, not from the string passed in:
        // below 100 the first two characters are degrees, otherwise three; the setters pad the
        // value to that many digits.
        if (Longitude < 100)
        {
            degreeLength = 2;
            minutesAndDegrees = Convert.ToDouble(degree.Substring(0, 2));
        }
        else
        {
            degreeLength = 3;
            minutesAndDegrees = Convert.ToDouble(degree.Substring(0, 3));
        }

        // Everything after the degree digits, including the decimal part, is read as minutes.
        double minutesOnly = Convert.ToDouble(degree.Substring(degreeLength, degree.Length - degreeLength)) / 60;
        result = minutesOnly + minutesAndDegrees;

        // Only 'W' negates the result; any other hemisphere character, including the default '\0',
        // leaves it positive.
        if (HemisphereLongitude.Equals('W'))
        {
            result = result * -1;
        }
        return result;
    }

    /// <summary>
    /// Works like the longitude converter, except that Latitude chooses the digit count and 'S'
    /// makes the result negative.
    /// </summary>
    private static double ConvertToMapDataLatitude(string degree)
    {
        double minutesAndDegrees, result;
        int degreeLength;
        if (Latitude < 100)
        {
            degreeLength = 2;
            minutesAndDegrees = Convert.ToDouble(degree.Substring(0, 2));
        }
        else
        {
            degreeLength = 3;
            minutesAndDegrees = Convert.ToDouble(degree.Substring(0, 3));
        }

        double minutesOnly = Convert.ToDouble(degree.Substring(degreeLength, degree.Length - degreeLength)) / 60;
        result = minutesOnly + minutesAndDegrees;

        if (HemisphereLatitude.Equals('S'))
        {
            result = result * -1;
        }
        return result;
    }
}
