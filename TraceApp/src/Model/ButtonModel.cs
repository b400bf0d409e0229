/*
 * Describes one button for data binding: its text, image source name and size, color, padding,
 * grid column, visibility, and a command with its parameter. Each value lives in a static
 * BindableProperty registered on ButtonModel with TwoWay as its default binding mode, and each CLR
 * property wraps GetValue and SetValue. Setters return early when the new value equals the current
 * one, so an unchanged assignment neither stores nor raises OnPropertyChanged.
 */
using Xamarin.Forms;

namespace TraceApp.Model
{
    public class ButtonModel : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ButtonModel), null, BindingMode.TwoWay);

        /// <summary>
        /// Until set, CustomGridColumnPosition reads -1 rather than 0.
        /// </summary>
        public static readonly BindableProperty CustomGridColumnPositionProperty =
            BindableProperty.Create(nameof(CustomGridColumnPosition), typeof(int), typeof(ButtonModel), -1,
                                    BindingMode.TwoWay);

        /// <summary>
        /// The parameter is typed as object, so any value, boxed or not, can be bound here and
        /// handed along with ClickCommand.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ButtonModel),
                                                                                                   null, BindingMode.TwoWay);

        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(nameof(ClickCommand), typeof(System.Windows.Input.ICommand), typeof(ButtonModel),
                                                                                               null, BindingMode.TwoWay);

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(ButtonModel), null,
                                                                                              BindingMode.TwoWay);

        /// <summary>
        /// ImageSize reads 40.0 until set; ImageSource is declared as a string, not as a
        /// Xamarin.Forms ImageSource.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ButtonModel), defaultValue: 40.0,
                                                                                            BindingMode.TwoWay);

        public static readonly BindableProperty ImageAndTextColorProperty = BindableProperty.Create(nameof(ImageAndTextColor), typeof(Color), typeof(ButtonModel), null,
                                                                                                    BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonModel), null, BindingMode.TwoWay);

        /// <summary>
        /// The two-argument Thickness takes horizontal then vertical, so the default padding is 0
        /// left and right and 15 top and bottom.
        /// </summary>
        public static readonly BindableProperty ContentPaddingProperty = BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(ButtonModel),
                                                                                                 new Thickness(0,
                                                                                                               15),
                                                                                                 BindingMode.TwoWay);

        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);

            set
            {
                // Thickness compares all four sides, so assigning new Thickness(0, 15) to a fresh
                // instance stops here.
                if (ContentPadding == value)
                    return;

                SetValue(ContentPaddingProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            // A bound view that writes back through TwoWay the same value it just received ends at
            // the early return below.
            get => (bool)GetValue(IsVisibleProperty);

            set
            {
                if (IsVisible == value)
                    return;
                SetValue(IsVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public int CustomGridColumnPosition
        {
            get => (int)GetValue(CustomGridColumnPositionProperty);

            set
            {
                if (CustomGridColumnPosition == value)
                    return;
                SetValue(CustomGridColumnPositionProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ImageAndTextColor
        {
            get => (Color)GetValue(ImageAndTextColorProperty);

            set
            {
                if (ImageAndTextColor == value)
                    return;
                SetValue(ImageAndTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);

            set
            {
                // The static string.Equals is ordinal and accepts null, so null over null is
                // skipped while a change in letter case such as "ok" to "OK" is stored.
                if (string.Equals(Text, value))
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
                if (string.Equals(ImageSource, value))
                    return;

                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);

            set
            {
                // A plain double comparison: NaN never equals itself, so assigning NaN always
                // stores and notifies again.
                if (ImageSize == value)
                    return;
                SetValue(ImageSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand ClickCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ClickCommandProperty);

            set
            {
                // The static object.Equals treats two nulls as equal, returns false when only one
                // is null, and otherwise calls the current command's Equals with the new one.
                if (Equals(ClickCommand, value))
                    return;
                SetValue(ClickCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);

            set
            {
                // Boxed parameters compare through their own Equals, so assigning a new boxed 5
                // over a stored 5 is skipped.
                if (Equals(CommandParameter, value))
                    return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
