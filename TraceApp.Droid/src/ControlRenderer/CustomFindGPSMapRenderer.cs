/*
 * Map renderer that, when the element first reports a current position, centres the map around it,
 * turns on the native location and compass controls, and from then on feeds device location fixes
 * back to the element and turns the camera with the compass heading. The typed element is stored
 * when it is attached, and the Current property reads its CurrentPosition. The location and
 * compass handlers added on that first position are removed in Dispose. Custom pins get a
 * hue-tinted default marker, or an arrow icon for the current-position pin.
 */
using Android.Gms.Maps.Model;
using System;
using TraceApp.UserControl;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace TraceApp.Droid.ControlRenderer
{
    public class CustomFindGPSMapRenderer : MapRenderer
    {
        public TraceApp.Model.FindParameters FindParameters { get; set; }
        /// <summary>
        /// Set on the first non-null position, so region setup and event subscriptions happen only
        /// once per renderer.
        /// </summary>
        public bool isMovedToregion { get; set; }
        private CustomFindGPSMap _customMap;
        public CustomFindGPSMapRenderer(Android.Content.Context context) : base(context)
        {
            isMovedToregion = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is not null)
            {
                _customMap = e.NewElement as CustomFindGPSMap;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (NativeMap != null)
            {
                NativeMap.MyLocationChange -= NativeMap_MyLocationChange;
            }
            Compass.ReadingChanged -= Compass_ReadingChanged;
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            MarkerOptions marker = base.CreateMarker(pin);
            CustomPin customPin = pin as CustomPin;

            if (customPin != null)
            {
                // The hue of IconColor tints the default marker, while a pin labelled exactly
                // "Current position" gets the filled arrow drawable instead; pins that are not
                // CustomPin keep the marker built by the base renderer.
                Color color = Android.Graphics.Color.ParseColor(customPin.IconColor);
                float hue = color.GetHue();
                if (pin.Label == "Current position")
                {
                    BitmapDescriptor currentPosition = BitmapDescriptorFactory.FromResource(Resource.Drawable.filledarrow);
                    marker.SetIcon(currentPosition);
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(hue));
                }
            }
            return marker;
        }

        private void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {
            var angle = e.Reading.HeadingMagneticNorth;
            // Compass readings are ignored until the native map exists and the element has a
            // current position.
            if (NativeMap != null && Current != null)
            {
                var position = NativeMap.CameraPosition;
                // The heading is truncated to whole degrees, and the camera moves only on even
                // values: 92.7 moves it to bearing 92, while 91.4, giving bearing 91, leaves it
                // where it is.
                position.Bearing = (int)angle;
                if (position.Bearing % 2 == 0)
                {
                    NativeMap.MoveCamera(Android.Gms.Maps.CameraUpdateFactory.NewCameraPosition(position));
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            CustomFindGPSMap map = (CustomFindGPSMap)sender;
            if (e.PropertyName.Equals(CustomFindGPSMap.CurrentPositionProperty.PropertyName))
            {
                // A null Position ends handling before FindParameters is copied or the flag is
                // set, so setup waits for a later change.
                if (map.Position is null)
                {
                    return;
                }
                FindParameters = map.FindParameters;
                if (!isMovedToregion)
                {
                    isMovedToregion = true;
                    // The radius is three times the element's Distance in metres; for example, a
                    // Distance of 50 gives a 150 m radius around the current position.
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(Current.Latitude, Current.Longitude), Distance.FromMeters(_customMap.Distance * 3)));
                    NativeMap.MyLocationEnabled = true;
                    NativeMap.BuildingsEnabled = true;
                    NativeMap.UiSettings.MapToolbarEnabled = false;
                    NativeMap.UiSettings.MyLocationButtonEnabled = true;
                    NativeMap.UiSettings.ZoomControlsEnabled = true;
                    NativeMap.UiSettings.CompassEnabled = true;
                    NativeMap.MyLocationChange += NativeMap_MyLocationChange;

                    Compass.ReadingChanged += Compass_ReadingChanged;                     
                }
            }
        }

        private TraceApp.Model.Position Current {
            get {
                return _customMap?.CurrentPosition;                
            }
        }
        private void NativeMap_MyLocationChange(object sender, Android.Gms.Maps.GoogleMap.MyLocationChangeEventArgs e)
        {

            // PrecisePosition takes longitude before latitude here, and the fix accuracy is passed
            // as the third value.
            var Position = new TraceApp.Model.PrecisePosition(e.Location.Longitude, e.Location.Latitude, e.Location.Accuracy);           

            ((CustomFindGPSMap)Element).OnCurrentPositionChanged(Position);
        }
    }
}
