// Stand-in for SharpGIS.NmeaParser (not served here): GnssMonitor keeps the receiver's current fix from the device's
// GGA, RMC, GSA and GST sentences and raises LocationChanged on each new position fix.
using System;
using NmeaParser.Messages;

namespace NmeaParser.Gnss
{
    public class GnssMonitor
    {
        private readonly object _lock = new object();

        public GnssMonitor(NmeaDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            device.MessageReceived += OnMessageReceived;
        }

        public event EventHandler LocationChanged;

        public bool IsFixValid { get; private set; }

        /// <summary>Degrees, NaN while there is no fix.</summary>
        public double Latitude { get; private set; } = double.NaN;

        /// <summary>Degrees, NaN while there is no fix.</summary>
        public double Longitude { get; private set; } = double.NaN;

        /// <summary>Meters above mean sea level (GGA), NaN while unknown.</summary>
        public double Altitude { get; private set; } = double.NaN;

        /// <summary>Meters, from GST's latitude and longitude errors: sqrt(σlat² + σlon²); NaN until a GST arrives.</summary>
        public double HorizontalError { get; private set; } = double.NaN;

        public double Hdop { get; private set; } = double.NaN;

        public double Pdop { get; private set; } = double.NaN;

        public double Vdop { get; private set; } = double.NaN;

        private void OnMessageReceived(object sender, NmeaMessageReceivedEventArgs e)
        {
            var positionChanged = false;
            lock (_lock)
            {
                switch (e.Message)
                {
                    case Gga gga:
                        positionChanged = SetFix(gga.Quality > 0, gga.Latitude, gga.Longitude);
                        Altitude = gga.Quality > 0 ? gga.Altitude : double.NaN;
                        Hdop = gga.Hdop;
                        break;
                    case Rmc rmc:
                        positionChanged = SetFix(rmc.Active, rmc.Latitude, rmc.Longitude);
                        break;
                    case Gsa gsa:
                        Pdop = gsa.Pdop;
                        Hdop = gsa.Hdop;
                        Vdop = gsa.Vdop;
                        break;
                    case Gst gst:
                        HorizontalError = Math.Sqrt(gst.SigmaLatitudeError * gst.SigmaLatitudeError + gst.SigmaLongitudeError * gst.SigmaLongitudeError);
                        break;
                }
            }
            if (positionChanged)
            {
                LocationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool SetFix(bool valid, double latitude, double longitude)
        {
            valid = valid && !double.IsNaN(latitude) && !double.IsNaN(longitude);
            IsFixValid = valid;
            Latitude = valid ? latitude : double.NaN;
            Longitude = valid ? longitude : double.NaN;
            return valid;
        }
    }
}
