/*
 * Map renderer that builds its own markers from pins and fills their info windows from an inflated
 * layout. Markers are matched back to the element's custom pins by exact position, both when an
 * info window is filled and when it is clicked. The click handler, and this renderer as the info
 * window adapter, are attached once the native map is ready. The click handler is detached when an
 * old element is replaced.
 */
using Android.App;
using Android.Gms.Maps.Model;
using Android.Graphics;
using System;
using System.Collections.Generic;
using TraceApp;
using TraceApp.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace TraceApp.Droid.ControlRenderer
{
    public class CustomMapAbdRenderer : MapRenderer, Android.Gms.Maps.GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Falls back to a new empty list when the element is not a CustomMapABD or has no pins, so
        /// lookups find nothing instead of failing on null.
        /// </summary>
        List<CustomPin> CustomPins { get { return (Element as CustomMapABD)?.CustomPins ?? new List<CustomPin>(); } }
        public CustomMapAbdRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            CustomPin customPin = pin as CustomPin;
            // The marker is built from scratch rather than by the base renderer: it carries the
            // position, the label as title, the address as snippet and, for custom pins, an icon
            // tinted with the hue of IconColor.
            MarkerOptions marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            if (customPin != null)
            {
                Color color = Color.ParseColor(customPin.IconColor);
                float hue = color.GetHue();
                marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(hue));
            }
            return marker;
        }

        private void OnInfoWindowClick(object sender, Android.Gms.Maps.GoogleMap.InfoWindowClickEventArgs e)
        {
            CustomPin customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                // A click on a marker with no matching custom pin throws; when a pin does match,
                // nothing more happens.
                throw new Exception("Custom pin not found");
            }
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            Android.Views.LayoutInflater? inflater = Android.App.Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                CustomPin customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    throw new Exception("Custom pin not found");
                }

                Android.Views.View view;

                // The title and subtitle come from the marker itself; the pin found above is used
                // only to check that one exists.
                view = inflater.Inflate(Resource.Layout.MapInfoWindow, null);

                Android.Widget.TextView infoTitle = view.FindViewById<Android.Widget.TextView>(Resource.Id.InfoWindowTitle);
                Android.Widget.TextView infoSubtitle = view.FindViewById<Android.Widget.TextView>(Resource.Id.InfoWindowSubtitle);

                if (infoTitle != null)
                {
                    infoTitle.Text = marker.Title;
                }
                if (infoSubtitle != null)
                {
                    infoSubtitle.Text = marker.Snippet;
                }

                return view;
            }
            // Without a layout inflater, no contents view is supplied.
            return null;
        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            // Returning null keeps the default info window frame, and Google Maps then calls
            // GetInfoContents for what goes inside it.
            return null;
        }

        private CustomPin GetCustomPin(Marker annotation)
        {
            // Matching uses exact equality of latitude and longitude; if several pins share a
            // position, the first one in the list is returned.
            var position = new Xamarin.Forms.Maps.Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in CustomPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }

    }
}
