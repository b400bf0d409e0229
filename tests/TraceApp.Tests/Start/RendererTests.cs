/*
 * Builds a CustomMapABD with one pin and gives it to CustomMapAbdRenderer. The test then reads the
 * renderer's non-public NativeMap to check what was drawn. The renderer must be the info window
 * adapter, and the camera must be centred on the map's visible region. The pin must become a
 * single marker whose hue comes from its colour. GetInfoContents must fill the layout's title and
 * subtitle views from the pin's label and address.
 */
using System.Collections.Generic;
using System.Reflection;
using Android.Gms.Maps;
using Android.Widget;
using TraceApp.Droid;
using TraceApp.Droid.ControlRenderer;
using TraceApp.UserControl;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TraceApp.Tests.Start
{
    /// <summary>
    /// A map renderer of TraceApp.Droid on the Maps stand-ins, its info window inflated from the app's layout
    /// resource through the ids aapt made.
    /// </summary>
    [Collection(Business.AppDataFolder.Name)]
    public class RendererTests
    {
        [Fact]
        public void AbdMapDrawsItsPinsAndInflatesTheInfoWindowLayout()
        {
            var pin = new CustomPin { Label = "Valve 7", Address = "North Plant", Position = new Position(47.5, 9.7), IconColor = "#00FF00" };
            var map = new CustomMapABD { CustomPins = new List<CustomPin> { pin } };
            map.Pins.Add(pin);
            var renderer = new CustomMapAbdRenderer(Android.App.Application.Context);
            ((IVisualElementRenderer)renderer).SetElement(map);

            // NativeMap is not public on MapRenderer, so it is read by reflection.
            var native = (GoogleMap)typeof(MapRenderer).GetProperty("NativeMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
            Assert.Same(renderer, native.InfoWindowAdapter);
            Assert.Equal(map.VisibleRegion.Center.Latitude, native.CameraPosition.Target.Latitude);
            var marker = Assert.Single(native.Markers);
            // #00FF00 is pure green, whose hue is 120 degrees.
            Assert.Equal("default marker, hue 120", marker.Icon.Description);
            var window = renderer.GetInfoContents(marker);
            Assert.Equal("Valve 7", window.FindViewById<TextView>(Resource.Id.InfoWindowTitle).Text);
            Assert.Equal("North Plant", window.FindViewById<TextView>(Resource.Id.InfoWindowSubtitle).Text);
        }
    }
}
