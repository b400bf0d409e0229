/*
 * Defines a reusable menu item control that exposes its text, an image path given as a string, an
 * image tint, an image size and a click command as bindable properties. Each property wrapper
 * reads its value with GetValue. Its setter returns early when the value is unchanged, and
 * otherwise stores it with SetValue and raises a change notification under the wrapper's name.
 */
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomMenuItem
    {
        /// <summary>
        /// All five properties are registered with TwoWay as their default binding mode, so a
        /// binding that names no mode also writes changes back to its source.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomMenuItem), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(CustomMenuItem), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty ImageColorProperty = BindableProperty.Create(nameof(ImageColor), typeof(Color), typeof(CustomMenuItem), default(Color), BindingMode.TwoWay);
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(CustomMenuItem), default(double), BindingMode.TwoWay);
        public static readonly BindableProperty OnClickCommandProperty = BindableProperty.Create(nameof(OnClickCommand), typeof(ICommand), typeof(CustomMenuItem), default(ICommand), BindingMode.TwoWay);

        public double ImageSize
        {
            get { return (double)GetValue(ImageSizeProperty); }
            set
            {
                // XAML bindings and styles call SetValue directly, so these setter bodies run only
                // when code assigns the property.
                if (ImageSize == value) return;
                SetValue(ImageSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set
            {
                // string.Equals treats two nulls as equal, so assigning null over the null default
                // returns early.
                if (string.Equals(ImageSource, value)) return;
                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ImageColor
        {
            get { return (Color)GetValue(ImageColorProperty); }
            set
            {
                if (ImageColor == value) return;
                SetValue(ImageColorProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (string.Equals(Text, value)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand OnClickCommand
        {
            get { return (ICommand)GetValue(OnClickCommandProperty); }
            set
            {
                // The static Equals compares commands by reference unless the command type
                // overrides Equals.
                if (Equals(OnClickCommand, value)) return;
                SetValue(OnClickCommandProperty, value);
                OnPropertyChanged();
            }
        }
        public CustomMenuItem()
        {
            // Loads the compiled XAML, so elements it creates cannot be used before this call.
            InitializeComponent();
        }
    }
}
