/*
 * Extends the Xamarin.Forms map with bindable properties for a current position, custom pins, a
 * distance, a position, a GNSS flag and find parameters. None of them registers a property-changed
 * callback, so setting them triggers no action inside this class; they only hold values for
 * whatever reads them. The one piece of behavior, OnCurrentPositionChanged, passes a precise
 * position to the bound CurrentPositionChanged command, so a caller of that method pushes location
 * updates out through the binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using TraceApp.Model;
using Position = Xamarin.Forms.Maps.Position;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TraceApp.UserControl
{
    public class CustomFindGPSMap : Xamarin.Forms.Maps.Map
    {
        public static readonly BindableProperty CurrentPositionProperty = BindableProperty.Create(
            nameof(CurrentPosition), typeof(Model.Position), typeof(CustomFindGPSMap), default(Model.Position),
            BindingMode.OneWay, null, null);

        /// <summary>
        /// The equality check runs only on direct assignment; bindings set CurrentPositionProperty
        /// through SetValue and bypass this setter.
        /// </summary>
        public Model.Position CurrentPosition
        {
            get { return (Model.Position) GetValue(CurrentPositionProperty); }
            set
            {
                if (Equals(CurrentPosition, value))
                {
                    return;
                }

                SetValue(CurrentPositionProperty, value);
                OnPropertyChanged(nameof(CurrentPosition));
            }
        }

        /// <summary>
        /// TwoWay, so a new collection assigned on the control is pushed back to the bound source;
        /// adds and removes inside the collection travel through its own ObservableCollection
        /// notifications, not through this property.
        /// </summary>
        public static readonly BindableProperty CustomPinsProperty = BindableProperty.Create(
            nameof(CustomPins), typeof(ObservableCollection<CustomPin>),
            typeof(CustomFindGPSMap), default(ObservableCollection<CustomPin>), BindingMode.TwoWay, null,
            null
        );

        /// <summary>
        /// Also TwoWay, so a value set on the map flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty DistanceProperty = BindableProperty.Create(
            nameof(Distance), typeof(double),
            typeof(CustomFindGPSMap), null, BindingMode.TwoWay, null, null
        );


        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            nameof(Position), typeof(Model.Position), typeof(CustomFindGPSMap), default(Model.Position),
            BindingMode.OneWay, null, null);

        public double Distance
        {
            get { return (double) GetValue(DistanceProperty); }
            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // is stored.
                if (Distance == value)
                {
                    return;
                }

                SetValue(DistanceProperty, value);
                OnPropertyChanged(nameof(Distance));
            }
        }

        public ObservableCollection<CustomPin> CustomPins
        {
            get { return (ObservableCollection<CustomPin>) GetValue(CustomPinsProperty); }
            set
            {
                if (Equals(CustomPins, value))
                {
                    return;
                }

                SetValue(CustomPinsProperty, value);
                OnPropertyChanged(nameof(CustomPins));
            }
        }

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

        public static readonly BindableProperty IsGnssPositionProperty = BindableProperty.Create(
            nameof(IsGnssPosition), typeof(bool),
            typeof(CustomFindGPSMap), null, BindingMode.OneWay, null, null);

        public bool IsGnssPosition
        {
            get { return (bool) GetValue(IsGnssPositionProperty); }
            set
            {
                if (IsGnssPosition == value)
                {
                    return;
                }

                SetValue(IsGnssPositionProperty, value);
                OnPropertyChanged(nameof(IsGnssPosition));
            }
        }


        public static readonly BindableProperty FindParametersProperty = BindableProperty.Create(
            nameof(FindParameters), typeof(FindParameters), typeof(CustomFindGPSMap),
            default(FindParameters), BindingMode.OneWay, null, null);

        public FindParameters FindParameters
        {
            get { return (FindParameters) GetValue(FindParametersProperty); }
            set
            {
                if (Equals(FindParameters, value))
                {
                    return;
                }

                SetValue(FindParametersProperty, value);
                OnPropertyChanged(nameof(FindParameters));
            }
        }


        /// <summary>
        /// Holds the command that OnCurrentPositionChanged runs; while nothing is bound it stays
        /// null and position reports are dropped.
        /// </summary>
        public static readonly BindableProperty CurrentPositionChangedProperty = BindableProperty.Create(
            nameof(CurrentPositionChanged), typeof(ICommand), typeof(CustomFindGPSMap), default(ICommand),
            BindingMode.OneWay, null, null);

        public ICommand CurrentPositionChanged
        {
            get { return (ICommand) GetValue(CurrentPositionChangedProperty); }
            set
            {
                if (Equals(CurrentPositionChanged, value))
                {
                    return;
                }

                SetValue(CurrentPositionChangedProperty, value);
                OnPropertyChanged(nameof(CurrentPositionChanged));
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op while no command is bound; the
        /// PrecisePosition instance itself is the command parameter.
        /// </summary>
        public void OnCurrentPositionChanged(PrecisePosition position)
        {
            CurrentPositionChanged?.Execute(position);
        }
    }
}
