/*
 * A content view that shows a map with one pin at a bound position from the app's own model type.
 * Setting Position converts it to map coordinates, replaces any pin with a single pin and centres
 * the view on it. TypeMap switches the map's display type, with Street as the default. Tapping
 * flips the map between shown and hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using TraceApp.Model;
using System;
using Position = TraceApp.Model.Position;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinnedMap : ContentView
    {
        /// <summary>
        /// Flips the map's visibility on each tap, so the map can be collapsed and shown again.
        /// </summary>
        private void Handle_Tapped(object sender, System.EventArgs e)
        {
            Map.IsVisible = !Map.IsVisible;
        }

        public static readonly BindableProperty PositionProperty =
        BindableProperty.Create("Position",
            typeof(Position),
            typeof(PinnedMap),
            null,
            propertyChanged: OnPositionPropertyChanged);

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set {
                // object.Equals copes with null on either side, so an unchanged value skips both
                // SetValue and the change notification.
                if (object.Equals(this.Position, value)) return;
                SetValue(PositionProperty, value);
                base.OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TypeMapProperty =
        BindableProperty.Create("TypeMap", typeof(MapType), typeof(PinnedMap), MapType.Street, propertyChanged: OnTypeMapPropertyChanged);

        public MapType TypeMap
        {
            get { return ((MapType)GetValue(TypeMapProperty)); }
            set
            {
                if (TypeMap == value) return;
                SetValue(TypeMapProperty, value);
                base.OnPropertyChanged();
            }
        }

        public PinnedMap()
        {
            // Builds the XAML, including the Map element that both property callbacks write to.
            InitializeComponent();
        }

        private static void OnPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (PinnedMap)bindable;
            var pos = (Position)newValue;
            // A null position returns early and leaves the current pin and region as they are.
            if (pos == null) return;
            var mPos = new Xamarin.Forms.Maps.Position(pos.Latitude, pos.Longitude);
            Pin mPin = new Pin
            {
                Label = "",
                Type = PinType.Place,
                Position = mPos
            };

            // Clearing first keeps exactly one pin on the map after every position change.
            map.Map.Pins.Clear();
            map.Map.Pins.Add(mPin);
            // Centres on the pin with a 100 metre radius.
            map.Map.MoveToRegion(MapSpan.FromCenterAndRadius(mPos, Distance.FromMeters(100)));
        }

        private static void OnTypeMapPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (PinnedMap)bindable;
            // A null value falls back to Street, the same as the property's default.
            if (newValue != null)
            {
                var typ = (MapType)newValue;
                map.Map.MapType = typ;
            }
            else map.Map.MapType = MapType.Street;
        }
    }
}
