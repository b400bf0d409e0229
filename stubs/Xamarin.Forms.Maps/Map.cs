// Stand-in for Xamarin.Forms.Maps (not served here): Map and Pin as Forms elements. No map is
// drawn: MoveToRegion sets VisibleRegion at once, and SendMarkerClick() is the user's tap on a pin.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult,
    }

    public class PinClickedEventArgs : EventArgs
    {
        /// <summary>Set by a handler to keep the pin's info window closed.</summary>
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>The user taps the pin's marker; returns whether a handler hid the info window.</summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        MapSpan _visibleRegion;

        public Map()
        {
            _pins.CollectionChanged += (s, e) =>
            {
                // Pins with no Label are accepted here; Xamarin.Forms.Maps throws
                // ArgumentException when such a pin is added.
                if (e.NewItems != null)
                {
                    foreach (Pin pin in e.NewItems)
                    {
                        pin.Parent = this;
                    }
                }
            };
        }

        public IList<Pin> Pins => _pins;

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public MapSpan VisibleRegion
        {
            get => _visibleRegion;
            private set
            {
                _visibleRegion = value;
                OnPropertyChanged(nameof(VisibleRegion));
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }
}
