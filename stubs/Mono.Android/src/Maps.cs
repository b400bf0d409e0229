// Stand-in for Google Play services' Android.Gms.Maps(.Model): a map with no tiles that keeps its camera
// and markers; with MyLocationEnabled it follows the device's GPS (device/gps.txt) and raises
// MyLocationChange; Click(point) and ClickInfoWindow(marker) are the user tapping.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;

namespace Android.Gms.Maps
{
    public class UiSettings : Java.Lang.Object
    {
        public bool MapToolbarEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; }
        public bool CompassEnabled { get; set; } = true;
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }
    }

    public interface IOnMapReadyCallback : Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    // The map's view: its map is ready at once.
    public class MapView : Views.ViewGroup
    {
        private readonly GoogleMap _map = new GoogleMap();

        public MapView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The callback runs at once, inside this call, whereas Google Play services calls it later
        /// on the main thread, after GetMapAsync has returned.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            callback.OnMapReady(_map);
        }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        private readonly List<Marker> _markers = new List<Marker>();
        private CameraPosition _camera = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
        private MyLocationListener _myLocation;

        public UiSettings UiSettings { get; } = new UiSettings();
        public bool BuildingsEnabled { get; set; }
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<MapClickEventArgs> MapClick;

        // A copy, as the map hands out.
        public CameraPosition CameraPosition => new CameraPosition(_camera.Target, _camera.Zoom, _camera.Tilt, _camera.Bearing);

        public bool MyLocationEnabled
        {
            get => _myLocation != null;
            set
            {
                // No permission is checked here. Turning the layer on while location permission is
                // refused, as CheckSelfPermission reports it, still subscribes to GPS updates,
                // while the real map throws a SecurityException.
                var manager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
                if (value && _myLocation == null)
                {
                    _myLocation = new MyLocationListener(this);
                    manager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 0, _myLocation);
                }
                else if (!value && _myLocation != null)
                {
                    manager.RemoveUpdates(_myLocation);
                    _myLocation = null;
                }
            }
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            InfoWindowAdapter = adapter;
        }

        public void MoveCamera(CameraUpdate update)
        {
            _camera = update.Position;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            _markers.Add(marker);
            return marker;
        }

        public void Clear()
        {
            _markers.Clear();
        }

        public IReadOnlyList<Marker> Markers => _markers.AsReadOnly();

        // The user taps the map at this point.
        public void Click(LatLng point)
        {
            MapClick?.Invoke(this, new MapClickEventArgs(point));
        }

        // The user taps a marker's info window.
        public void ClickInfoWindow(Marker marker)
        {
            InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
        }

        public interface IInfoWindowAdapter : Runtime.IJavaObject
        {
            Views.View GetInfoContents(Marker marker);
            Views.View GetInfoWindow(Marker marker);
        }

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Location location)
            {
                Location = location;
            }

            public Location Location { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }

        private sealed class MyLocationListener : Java.Lang.Object, ILocationListener
        {
            private readonly GoogleMap _map;

            public MyLocationListener(GoogleMap map)
            {
                _map = map;
            }

            public void OnLocationChanged(Location location)
            {
                _map.MyLocationChange?.Invoke(_map, new MyLocationChangeEventArgs(location));
            }

            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, Availability status, Bundle extras)
            {
            }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target { get; set; }
        public float Zoom { get; set; }
        public float Tilt { get; set; }
        public float Bearing { get; set; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor("resource " + resourceId);
        }

        public static BitmapDescriptor DefaultMarker()
        {
            return new BitmapDescriptor("default marker");
        }

        public static BitmapDescriptor DefaultMarker(float hue)
        {
            return new BitmapDescriptor("default marker, hue " + hue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }
}
