/*
 * A reusable content view that exposes bindable properties for an image source, text, shared
 * image-and-text color, image size, content padding, a click command with its parameter, and a
 * display position hint. Each property wrapper reads its BindableProperty and, when the value
 * changes, stores it and raises a change notification. The constructor loads the XAML layout and
 * then pushes any non-default background color into a static converter setting. Every later
 * BackgroundColor change repeats that push and re-announces IsEnabled.
 */
using Xamarin.CommunityToolkit.Effects;
using TraceApp.Converter;
using TraceApp.Converter.ColorConverters;
using TraceApp.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageTextButton : ContentView
    {
        /// <summary>
        /// The default of -1 matches none of the DisplayPositions constants, so a button whose
        /// position is never set carries no column hint.
        /// </summary>
        public static readonly BindableProperty DisplayPositionProperty = 
            BindableProperty.Create(nameof(DisplayPosition), typeof(int), typeof(ImageTextButton), -1, BindingMode.OneWay);

        public static readonly BindableProperty CommandParameterProperty = 
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageTextButton), null, BindingMode.OneWay);
        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.Create(nameof(ClickCommand), typeof(System.Windows.Input.ICommand), typeof(ImageTextButton), null, BindingMode.OneWay);
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(ImageTextButton), null, BindingMode.OneWay);
        /// <summary>
        /// The image defaults to 40.0 units when no size is bound.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ImageTextButton), 40.0, BindingMode.OneWay);
        public static readonly BindableProperty ImageAndTextColorProperty =
            BindableProperty.Create(nameof(ImageAndTextColor), typeof(Color), typeof(ImageTextButton), null, BindingMode.OneWay);
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ImageTextButton), null, BindingMode.OneWay);
        /// <summary>
        /// Thickness(0, 15) gives zero left and right padding and 15 top and bottom.
        /// </summary>
        public static readonly BindableProperty ContentPaddingProperty =
            BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(ImageTextButton),
                new Thickness(0, 15), BindingMode.OneWay);

        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);
            set
            {
                // Equal values return early, so neither SetValue nor the extra notification runs;
                // the other wrappers follow the same pattern.
                if (ContentPadding == value)
                {
                    return;
                }

                SetValue(ContentPaddingProperty, value);
                // This is a second notification on top of the one BindableObject.SetValue raises
                // when the stored value changes.
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Column hints for DisplayPosition (the ButtonGrid lays visible buttons out in order).
        /// </summary>
        public static class DisplayPositions
        {
            public const int Left = 0;
            public const int Center = 1;
            public const int Right = 2;
        }

        public int DisplayPosition
        {
            get => (int) GetValue(DisplayPositionProperty);
            set
            {
                if (DisplayPosition == value) return;
                SetValue(DisplayPositionProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ImageAndTextColor
        {
            get => (Color)GetValue(ImageAndTextColorProperty);
            set
            {
                if (ImageAndTextColor == value)
                {
                    return;
                }

                SetValue(ImageAndTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (Text == value)
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set
            {
                if (ImageSource == value)
                {
                    return;
                }

                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set
            {
                if (ImageSize == value)
                {
                    return;
                }

                SetValue(ImageSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand ClickCommand
        {
            get => (System.Windows.Input.ICommand) GetValue(ClickCommandProperty);
            set
            {
                // The static Equals is used because it handles a null old or new command without
                // throwing.
                if (Equals(ClickCommand, value))
                {
                    return;
                }

                SetValue(ClickCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public ImageTextButton()
        {
            InitializeComponent();

            // At this point BackgroundColor differs from Color.Default only if InitializeComponent
            // set it. Later changes arrive through the OnPropertyChanged override.
            SetBackground();
        }

        private void SetBackground()
        {
            // Color.Default means no background was chosen, so the converter keeps whatever
            // EnabledColor it already holds.
            if (BackgroundColor == Color.Default)
            {
                return;
            }
            
            // EnabledColor is reached through the type name, so it is static and shared. The last
            // instance given a non-default background decides the enabled color for every use of
            // the converter.
            ImageTextButtonBackgroundConverter.EnabledColor = BackgroundColor;
            // IsEnabled is announced even though it did not change, so anything bound to IsEnabled
            // re-evaluates and picks up the new color.
            OnPropertyChanged(nameof(IsEnabled));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call keeps the normal notification for every property. Only BackgroundColor
            // changes re-run SetBackground, which skips Color.Default.
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(BackgroundColor))
            {
                SetBackground();
            }
        }
    }
}
