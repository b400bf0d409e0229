// Stand-in for Xamarin.Forms.Maps.Android's MapRenderer: draws a Forms Map on the Google Maps stand-in
// (Android.Gms.Maps): the map view's GoogleMap is NativeMap once ready, each pin a marker made by
// CreateMarker, VisibleRegion the camera, IsShowingUser the my-location layer.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(AContext context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override MapView CreateNativeControl() => new MapView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
            }
            if (e.NewElement != null)
            {
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                if (NativeMap == null)
                {
                    Control.GetMapAsync(this);
                }
                else
                {
                    ShowElement();
                }
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => OnMapReady(googleMap);

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            ShowElement();
        }

        /// <summary>
        /// No link from native marker back to pin is kept, so a tap on a marker raises no
        /// MarkerClicked; Xamarin.Forms' renderer forwards that tap to the pin.
        /// </summary>
        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions()
                .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (NativeMap == null)
            {
                return;
            }
            if (e.PropertyName == nameof(Map.VisibleRegion))
            {
                MoveToRegion(Element.VisibleRegion);
            }
            else if (e.PropertyName == Map.IsShowingUserProperty.PropertyName)
            {
                NativeMap.MyLocationEnabled = Element.IsShowingUser;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                ((INotifyCollectionChanged)Element.Pins).CollectionChanged -= OnPinsChanged;
            }
            if (disposing && NativeMap != null)
            {
                NativeMap.MyLocationEnabled = false;
            }
            base.Dispose(disposing);
        }

        private void ShowElement()
        {
            if (NativeMap == null || Element == null)
            {
                return;
            }
            NativeMap.MyLocationEnabled = Element.IsShowingUser;
            MoveToRegion(Element.VisibleRegion);
            OnPinsChanged(null, null);
        }

        private void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null)
            {
                return;
            }
            NativeMap.Clear();
            foreach (var pin in Element.Pins)
            {
                NativeMap.AddMarker(CreateMarker(pin));
            }
        }

        // The zoom at which the span's latitude degrees fill the map's height.
        private void MoveToRegion(MapSpan span)
        {
            if (span == null)
            {
                return;
            }
            // Zoom comes from latitude degrees alone, e.g. 0.1 degrees gives log2(3600) ≈ 11.8;
            // Xamarin.Forms' renderer moves the camera to the span's bounds instead.
            var zoom = (float)Math.Clamp(Math.Log2(360 / Math.Max(span.LatitudeDegrees, 1e-6)), 2, 21);
            var camera = NativeMap.CameraPosition;
            NativeMap.MoveCamera(CameraUpdateFactory.NewCameraPosition(
                new CameraPosition(new LatLng(span.Center.Latitude, span.Center.Longitude), zoom, camera.Tilt, camera.Bearing)));
        }
    }
}
