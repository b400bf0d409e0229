/*
 * Receives Android location callbacks and passes each fix on twice. It sends a Position to the
 * owning LocationService, which raises LocationChanged, and the raw Location to PositionChanged
 * subscribers. A disabled provider is reported only as a null Location through PositionChanged,
 * which lets a pending one-shot request finish with a null result.
 */
using System;
using Android.Locations;
using Android.OS;
using TraceApp.Model;

namespace TraceApp.Droid.Services
{
    public class PositionListener : Java.Lang.Object, ILocationListener
    {
        public EventHandler<Location> PositionChanged;
        private readonly LocationService _locationService;

        public PositionListener(LocationService locationService)
        {
            _locationService = locationService;
        }


        public void OnLocationChanged(Location location)
        {
            var position = new Position(location.Longitude, location.Latitude, location.Accuracy);

            _locationService.PushLocation(position);
            PositionChanged?.Invoke(this, location);
        }

        public void OnProviderDisabled(string provider)
        {
            PositionChanged?.Invoke(this, null);
        }

        public void OnProviderEnabled(string provider) { }

        public void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras) { }

    }
}
