using Xamarin.Forms.Maps;

namespace TraceApp.Map
{
    /// <summary>
    /// Asks the map page to centre on a position, showing the given radius.
    /// </summary>
    public class ZoomRequest
    {
        public ZoomRequest(Position position, double zoomInMeters)
        {
            Position = position;
            ZoomInMeters = zoomInMeters;
        }

        public Position Position { get; }

        public double ZoomInMeters { get; }
    }

    /// <summary>
    /// Asks the map page to add a pin, clear its pins or redraw them all.
    /// </summary>
    public class PinRequest
    {
        public PinRequest()
        {
        }

        public PinRequest(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; set; }

        public bool Clear { get; set; }

        public bool RefreshAll { get; set; }
    }
}
