/*
 * A Xamarin.Forms map that exposes bindable properties for a view model. Setting Position replaces
 * every pin with one pin at that spot and zooms to it. TypeMap is copied into the map's own
 * MapType, and OnTap turns a tapped coordinate into a model Position and passes it to Command. On
 * construction the map centres on a broad region chosen from the local time zone name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TraceApp.UserControl
{
    public class CustomMapABD : Xamarin.Forms.Maps.Map
    {
        /// <summary>
        /// Backing field for ForceRefresh, which is a plain property rather than a bindable one, so
        /// it cannot be the target of a binding.
        /// </summary>
        bool _forceRefresh;
        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// Binds two-way by default. The change callback only acts on a non-null value, so setting
        /// null leaves the current pins and region as they are.
        /// </summary>
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(
                nameof(Position),
                typeof(TraceApp.Model.Position),
                typeof(CustomMapABD),
                null,
                propertyChanged: OnPositionPropertyChanged,
                defaultBindingMode: BindingMode.TwoWay);

       public static readonly BindableProperty CanSetManualGPSProperty =
            BindableProperty.Create(
                nameof(CanSetManualGPS),
                typeof(bool),
                typeof(CustomMapABD),
                false,
                defaultBindingMode: BindingMode.TwoWay);

        public TraceApp.Model.Position Position
        {
            get => (TraceApp.Model.Position)GetValue(PositionProperty);
            set
            {
                // Assigning a value equal to the current one returns early, so no change
                // notification is raised.
                if (Equals(Position, value)) return;

                SetValue(PositionProperty, value);
                OnPropertyChanged();
            }
        }
        public bool CanSetManualGPS
        {
            get => (bool)GetValue(CanSetManualGPSProperty);
            set
            {
                if (CanSetManualGPS == value) return;

                SetValue(CanSetManualGPSProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TypeMapProperty =
            BindableProperty.Create(
                nameof(TypeMap),
                typeof(MapType),
                typeof(CustomMapABD),
                MapType.Street,
                propertyChanged: OnTypeMapPropertyChanged,
                defaultBindingMode: BindingMode.TwoWay);

        public MapType TypeMap
        {
            get => (MapType)GetValue(TypeMapProperty);
            set
            {
                if (TypeMap == value) return;

                SetValue(TypeMapProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This property has no change callback, so assigning a list does not add or remove
        /// anything on the map in this class.
        /// </summary>
        public static BindableProperty CustomPinsProperty = BindableProperty.Create(
             nameof(CustomPins),
             typeof(List<CustomPin>),
             typeof(List<CustomPin>),
            default(List<CustomPin>),
             BindingMode.TwoWay);

        public List<CustomPin> CustomPins
        {
            get => (List<CustomPin>)GetValue(CustomPinsProperty);
            set
            {
                if (object.Equals(CustomPins, value))
                    return;

                SetValue(CustomPinsProperty, value);
                OnPropertyChanged(nameof(CustomPins));
            }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
         nameof(CommandParameter),
         typeof(object),
         typeof(CustomMapABD),
         default(object),
         BindingMode.TwoWay);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
           nameof(Command),
           typeof(ICommand),
           typeof(CustomMapABD),
           default(ICommand),
           BindingMode.TwoWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                if (object.Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        /// <summary>
        /// Builds the model Position with longitude first, then latitude, then null for the third
        /// argument. Command must be set before any tap, because Execute is called on it without a
        /// null check.
        /// </summary>
        public void OnTap(Position position)
        {
            var p = new TraceApp.Model.Position(position.Longitude,position.Latitude,null);
            // The parameter is stored before Execute, so anything bound to CommandParameter
            // already holds the tapped point when the command runs.
            CommandParameter = p;
            Command.Execute(CommandParameter);
        }

        /// <summary>
        /// Raises PropertyChanged only when the flag actually flips. Setting true twice in a row
        /// notifies once.
        /// </summary>
        public bool ForceRefresh
        {
            get => _forceRefresh;

            set
            {
                if (_forceRefresh == value) return;

                _forceRefresh = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts zoomed out to a 1000 km radius around the region picked from the time zone. A
        /// later Position change zooms in to 100 m.
        /// </summary>
        public CustomMapABD()
        {
            var defaultRegion = GetDefaultRegion();

            MoveToRegion(MapSpan.FromCenterAndRadius(defaultRegion, Distance.FromKilometers(1000)));
        }

        #endregion

        #region Events

        static void OnPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var customMap = (CustomMapABD)bindable;
            var position = (TraceApp.Model.Position)newValue;

            if (position != null)
            {
              // Reads the model's Latitude and Longitude and passes them to the Xamarin Position
              // constructor in latitude, longitude order.
              var p = new Position(position.Latitude, position.Longitude);

              var pin = new Pin()
              {
                 Label = string.Empty,
                 Type = PinType.Place,
                 Position = p,
              };

              // Clearing first means this path always leaves exactly one pin. Any other pins on
              // the map are removed as well.
              customMap.Pins.Clear();
              customMap.Pins.Add(pin);
              customMap.MoveToRegion(MapSpan.FromCenterAndRadius(p, Distance.FromMeters(100)));
            }
        }

        /// <summary>
        /// Copies the bound value into the base map's MapType. For example, binding Satellite sets
        /// MapType.Satellite, while a null value falls back to Street.
        /// </summary>
        static void OnTypeMapPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var customMap = (CustomMapABD)bindable;

            if (newValue != null)
            {
                var position = (MapType)newValue;
                customMap.MapType = position;
            }
            else
                customMap.MapType = MapType.Street;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares the start of TimeZoneInfo.Local.DisplayName against five continent names, using
        /// an ordinal, case-sensitive check. For example, a name beginning "Europe" yields
        /// (47.761091, 9.968321). If none of the five matches, the result is (0, 0). The prefixes
        /// do not overlap, so the order of the checks does not change the result.
        /// </summary>
        Position GetDefaultRegion()
        {
            var strCompare = StringComparison.Ordinal;

            var zone = TimeZoneInfo.Local.DisplayName;

            Position  position;

            if (zone.StartsWith("Africa", strCompare))
                position = new Position(2.259922, 22.247019);
            else if (zone.StartsWith("America", strCompare))
                position = new Position(24.230278, -87.377305);
            else if (zone.StartsWith("Asia", strCompare))
                position = new Position(36.49499, 96.853384);
            else if (zone.StartsWith("Europe", strCompare))
                position = new Position(47.761091, 9.968321);
            else if (zone.StartsWith("Australia", strCompare))
                position = new Position(-23.295112, 133.265553);
            else
                position = new Position(0, 0);

            return position;
        }

        #endregion
    }
}
