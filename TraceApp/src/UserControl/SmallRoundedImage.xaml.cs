/*
 * A rounded Frame tile whose XAML layout reads five bindable properties: tile size, SVG source,
 * image color, image size and module status. HasAnyData is not stored but derived from
 * ModuleStatus. A change to ModuleStatus raises a HasAnyData notification, whether it comes
 * through the property setter or through a binding. Each property setter compares the new value
 * with the current one before writing it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Model;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallRoundedImage : Frame
    {

        /// <summary>
        /// No default is given, so Size starts at 0 until it is set or bound.
        /// </summary>
        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(
                nameof(Size),
                typeof(double),
                typeof(SmallRoundedImage)
           );

        public static readonly BindableProperty ImageSvgSourceProperty =
            BindableProperty.Create(
                nameof(ImageSvgSource),
                typeof(string),
                typeof(SmallRoundedImage)
           );

        public static readonly BindableProperty ImageColorProperty =
            BindableProperty.Create(
                nameof(ImageColor),
                typeof(Color),
                typeof(SmallRoundedImage)
           );

        /// <summary>
        /// ImageSize starts at 24 when nothing sets or binds it.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(
                nameof(ImageSize),
                typeof(double),
                typeof(SmallRoundedImage),
                24d
           );

        /// <summary>
        /// Default binding mode is OneWay: a binding on ModuleStatus follows later source changes
        /// after the context is set, so the tile always reflects the current status.
        /// </summary>
        public static readonly BindableProperty ModuleStatusProperty =
            BindableProperty.Create(
                nameof(ModuleStatus),
                typeof(ModuleStatus),
                typeof(SmallRoundedImage),
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((SmallRoundedImage)bindable).StatusChanged((ModuleStatus)oldValue, (ModuleStatus)newValue),
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Computed on each read with no backing bindable property, so bindings to it refresh only
        /// when a HasAnyData PropertyChanged is raised, which StatusChanged and the ModuleStatus
        /// setter do.
        /// </summary>
        public bool HasAnyData => ModuleStatus != ModuleStatus.None;

        public double Size
        {
            get
            {
                return (double)GetValue(SizeProperty);
            }

            set
            {
                // Comparing first means assigning the current value skips SetValue and the extra
                // notification; the other setters follow the same pattern.
                if (Size != value)
                {
                    SetValue(SizeProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public ModuleStatus ModuleStatus
        {
            get
            {
                return (ModuleStatus)GetValue(ModuleStatusProperty);
            }

            set
            {
                if (ModuleStatus != value)
                {
                    SetValue(ModuleStatusProperty, value);
                    // Bindings and styles write through SetValue and bypass this setter, which is
                    // why the change callback raises HasAnyData as well.
                    OnPropertyChanged(nameof(HasAnyData));
                    OnPropertyChanged();
                }
            }
        }

        public double ImageSize
        {
            get
            {
                return (double)GetValue(ImageSizeProperty);
            }

            set
            {
                if (ImageSize != value)
                {
                    SetValue(ImageSizeProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public String ImageSvgSource
        {
            get
            {
                return (string)GetValue(ImageSvgSourceProperty);
            }

            set
            {
                // The ordinal comparison is case-sensitive and treats two nulls as equal, so
                // changing "a.svg" to "A.svg" counts as a change.
                if (!String.Equals(ImageSvgSource, value, StringComparison.Ordinal))
                {
                    SetValue(ImageSvgSourceProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public Color ImageColor
        {
            get
            {
                return (Color)GetValue(ImageColorProperty);
            }

            set
            {
                if (ImageColor != value)
                {
                    SetValue(ImageColorProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public SmallRoundedImage()
        {
            // Builds the children declared in the XAML; they do not exist until this call returns.
            InitializeComponent();
        }

        private void StatusChanged(ModuleStatus oldValue, ModuleStatus newValue)
        {
            // Runs on each change of the ModuleStatusProperty value, binding updates included; for
            // example, moving from None to another status flips HasAnyData from false to true.
            OnPropertyChanged(nameof(HasAnyData));
        }
    }
}
