/*
 * Map renderer that, when the element allows manual GPS, turns a tap on the map into a single
 * marker and reports the tapped position to the element.
 */
using Android.App;
using TraceApp.UserControl;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Color = Android.Graphics.Color;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Maps.Android;
using TraceApp.Services;
using TraceApp.Model;

namespace TraceApp.Droid.ControlRenderer
{
    public class CustomMapRenderer : MapRenderer
    {
        public CustomMapRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.MapClick += NativeMap_Click;
        }

        private void NativeMap_Click(object sender, Android.Gms.Maps.GoogleMap.MapClickEventArgs e)
        {

            // Taps are ignored unless CanSetManualGPS is true.
            if (((CustomMap)Element).CanSetManualGPS)
            {
                MarkerOptions marker = new MarkerOptions();
                marker.SetPosition(new LatLng(e.Point.Latitude, e.Point.Longitude));

                // Clear removes every marker and shape from the native map, so after each tap only
                // the new marker remains.
                NativeMap.Clear();
                NativeMap.AddMarker(marker);

                ((CustomMap)Element).OnTap(new Xamarin.Forms.Maps.Position(e.Point.Latitude, e.Point.Longitude));
                
            }
        }       
    }
}
