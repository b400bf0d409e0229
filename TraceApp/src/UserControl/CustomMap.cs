/*
 * Extends the Xamarin.Forms map with a bound tap command, a bound position shown as a single pin,
 * and a bindable map type. On construction it centers on a region chosen from the local time zone
 * name. A tap handed to OnTap becomes a Model.Position that is stored in CommandParameter and
 * passed to Command. Setting Position replaces all pins with one pin there and zooms to it, and
 * TypeMap is copied into the base MapType.
 */
using System;
using System.Windows.Input;
using TraceApp.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace TraceApp.UserControl
{
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        public CustomMap()
        {
            var region = getDefaultRegion();
            // A 1000 km radius keeps the initial view wide around the chosen center.
            MoveToRegion(MapSpan.FromCenterAndRadius(region, Distance.FromKilometers(1000)));
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(CustomMap), default(object),
            BindingMode.OneWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(CustomMap), default(ICommand), BindingMode.OneWay);

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        /// <summary>
        /// The model position gets longitude first and latitude second, the reverse of the map's
        /// Position, with null as its third argument. Command is called without a null check, so a
        /// command must be bound before taps arrive.
        /// </summary>
        public void OnTap(Position position)
        {
            var pos = new Model.Position(position.Longitude, position.Latitude, null);
            // Storing the point in CommandParameter first also exposes the last tapped position to
            // anything bound to that property.
            CommandParameter = pos;
            Command.Execute(CommandParameter);
        }


        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            nameof(Position), typeof(Model.Position), typeof(CustomMap),
            null, BindingMode.OneWay, null, OnPositionPropertyChanged);

        public Model.Position Position
        {
            get { return (Model.Position) GetValue(PositionProperty); }
            set
            {
                if (Equals(Position, value))
                {
                    return;
                }

                SetValue(PositionProperty, value);
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Registered without a change callback, so changing it does nothing within this class.
        /// </summary>
        public static readonly BindableProperty CanSetManualGPSProperty = BindableProperty.Create(
            nameof(CanSetManualGPS), typeof(bool),
            typeof(CustomMap), null,
            BindingMode.OneWay, null, null
        );

        public bool CanSetManualGPS
        {
            get { return (bool) GetValue(CanSetManualGPSProperty); }
            set
            {
                if (CanSetManualGPS == value)
                {
                    return;
                }

                SetValue(CanSetManualGPSProperty, value);
                OnPropertyChanged(nameof(CanSetManualGPS));
            }
        }


        public static readonly BindableProperty TypeMapProperty = BindableProperty.Create(
            nameof(TypeMap), typeof(MapType), typeof(CustomMap), MapType.Street,
            BindingMode.OneWay, null, OnTypeMapPropertyChanged);

        public MapType TypeMap
        {
            get { return (MapType) GetValue(TypeMapProperty); }
            set
            {
                if (TypeMap == value)
                {
                    return;
                }

                SetValue(TypeMapProperty, value);
                OnPropertyChanged(nameof(TypeMap));
            }
        }

        /// <summary>
        /// A null position is ignored, leaving the existing pins and view as they were.
        /// </summary>
        private static void OnPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (CustomMap) bindable;
            var position = (Model.Position) newValue;

            if (position == null)
            {
                return;
            }

            // The map Position takes latitude first, so the model's fields are put back into that
            // order here.
            var pos = new Position(position.Latitude, position.Longitude);
            var pin = new Pin
            {
                Label = "",
                Type = PinType.Place,
                Position = pos
            };

            // Clearing before adding leaves exactly this one pin, replacing any pins added by
            // other code.
            map.Pins.Clear();
            map.Pins.Add(pin);
            // Zooms to a 100 m radius around the new pin, far closer than the constructor's 1000
            // km view.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMeters(100)));
        }


        /// <summary>
        /// Copies the bindable value into the base MapType, since nothing else in this class links
        /// the two; the Street fallback matches the registered default.
        /// </summary>
        private static void OnTypeMapPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (CustomMap) bindable;
            if (newValue != null)
            {
                var type = (MapType) newValue;
                map.MapType = type;
            }
            else
            {
                map.MapType = MapType.Street;
            }
        }

        /// <summary>
        /// Compares the start of the local time zone's display name, case-sensitively, with five
        /// continent prefixes and returns a fixed center for the first match. A name such as
        /// "Europe/Berlin" returns the Europe center, while "(UTC+01:00) Amsterdam" matches nothing
        /// and falls back to latitude 0, longitude 0.
        /// </summary>
        private Position getDefaultRegion()
        {
            var timeZone = TimeZoneInfo.Local.DisplayName;
            if (timeZone is null)
                return new Position(0.0, 0.0);

            if (timeZone.StartsWith("Africa", StringComparison.Ordinal))
                return new Position(2.259922, 22.247019);
            if (timeZone.StartsWith("America", StringComparison.Ordinal))
                return new Position(24.230278, -87.377305);
            if (timeZone.StartsWith("Asia", StringComparison.Ordinal))
                return new Position(36.49499, 96.853384);
            if (timeZone.StartsWith("Europe", StringComparison.Ordinal))
                return new Position(47.761091, 9.968321);
            if (timeZone.StartsWith("Australia", StringComparison.Ordinal))
                return new Position(-23.295112, 133.265553);
            return new Position(0.0, 0.0);
        }
    }
}
