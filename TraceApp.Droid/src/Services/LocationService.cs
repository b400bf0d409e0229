/*
 * Wraps the LocationManager's GPS provider to give one-shot positions and to republish each fix as
 * a LocationChanged event. GetPosAsync is the shared path. It checks fine-location permission and
 * that GPS is enabled, then registers a new PositionListener for continuous updates. It completes
 * a task with the first fix passed through a caller-supplied converter, and unregisters at that
 * point or when the token is cancelled. Each listener reports fixes back through PushLocation, so
 * LocationChanged subscribers see fixes from every request, including GetLivePosition, which only
 * starts a listener that stops after its first fix.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Locations;
using Plugin.CurrentActivity;
using TraceApp.Droid.Services;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using Android.Hardware;
using Xamarin.Essentials;
using Location = Android.Locations.Location;

namespace TraceApp.Droid.Services
{
    public class LocationService : ILocationService
    {
        private LocationManager _gpsService;

        public event EventHandler<LocationEventArgs> LocationChanged;


        public LocationService()
        {
            _gpsService = (LocationManager)Application.Context.GetSystemService(Android.Content.Context.LocationService);

        }

        public Task<Position> GetPositionAsync(CancellationToken token)
        {
            // Position takes longitude, then latitude, then accuracy; the null location sent when
            // the provider is disabled gives a null result.
            return GetPosAsync(token, (pos) => pos == null ? null : new Position(pos.Longitude, pos.Latitude, pos.Accuracy));
        }

        public float GetDeclination(PrecisePosition position)
        {
            // GeomagneticField takes latitude and longitude in degrees, altitude in metres and
            // time in Unix milliseconds, and returns declination in degrees east of true north.
            var geoField = new GeomagneticField((float)position.Latitude, (float)position.Longitude, (float)position.Altitude, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return geoField.Declination;
        }

        public Task<PrecisePosition> GetPrecisePositionAsync(CancellationToken token)
        {
            return GetPosAsync(token, (Location pos) =>
            {
                if (pos == null) return null;

                return new PrecisePosition(pos.Longitude, pos.Latitude, pos.Altitude, pos.Accuracy, null);
            });
        }

        private Task<T> GetPosAsync<T>(CancellationToken token, Func<Location, T> funcTransformLocationToType)
        {
            // Throws synchronously, before any task exists, when fine location is not granted.
            if (ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessFineLocation) != Permission.Granted) throw new InvalidOperationException("GPS Permission not granted");

            // Continue without waiting the call
            var tcs = new TaskCompletionSource<T>();

            var gpsListener = new PositionListener(this);
            // Cancelling the token unregisters the listener from the location manager.
            token.Register(() => _gpsService.RemoveUpdates(gpsListener));

            if (!_gpsService.IsProviderEnabled(LocationManager.GpsProvider))
            {
                throw new InvalidOperationException("GpsProvider is disabled");
            }
            else
            {
                // A minimum time and distance of 0 ask for every fix the provider produces.
                _gpsService.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, gpsListener);
                // The handler is declared as null first so the lambda can refer to itself and
                // unsubscribe after the first fix, which makes the request one-shot.
                EventHandler<Location> onPositionChanged = null;
                onPositionChanged = (object sender, Location position) =>
                {
                    gpsListener.PositionChanged -= onPositionChanged;
                    _gpsService.RemoveUpdates(gpsListener);

                    // Unsubscribing first matters: a second fix reaching this handler would call
                    // SetResult again, which throws.
                    tcs.SetResult(funcTransformLocationToType(position));
                };
                gpsListener.PositionChanged += onPositionChanged;
            }

            return tcs.Task;
        }

        protected virtual void OnLocationChanged(LocationEventArgs e)
        {
            LocationChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Called by PositionListener for each fix; raises LocationChanged with the converted
        /// Position.
        /// </summary>
        internal void PushLocation(Position position)
        {
            OnLocationChanged(new LocationEventArgs(position));
        }

        /// <summary>
        /// Returns as soon as updates are requested; the fix arrives only through LocationChanged,
        /// and the listener is removed after the first one.
        /// </summary>
        public void GetLivePosition()
        {
            if (ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessFineLocation) != Permission.Granted) throw new InvalidOperationException("GPS Permission not granted");

            // Continue without waiting the call

            var gpsListener = new PositionListener(this);

            if (!_gpsService.IsProviderEnabled(LocationManager.GpsProvider))
            {
                throw new InvalidOperationException("GpsProvider is disabled");
            }
            else
            {
                _gpsService.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, gpsListener);
                EventHandler<Location> onPositionChanged = null;
                onPositionChanged = (object sender, Location position) =>
                {
                    gpsListener.PositionChanged -= onPositionChanged;
                    _gpsService.RemoveUpdates(gpsListener);
                };
                gpsListener.PositionChanged += onPositionChanged;
            }
        }
    }
}
