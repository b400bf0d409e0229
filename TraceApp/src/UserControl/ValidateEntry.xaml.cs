/*
 * Wraps an Entry defined in this class's XAML in a ContentView that exposes bindable properties
 * for text, title, keyboard, colours, a trailing image source and a validity flag. Each CLR
 * property reads through GetValue and writes through SetValue after an equality check. Change
 * callbacks copy Title into the inner Entry's placeholder and copy the colour properties into
 * static members of two converter types. Because those members are static, the colours from
 * whichever ValidateEntry changed last apply to every user of those converters. Text edits in the
 * inner Entry are passed first to the OnTextChanged event and then to TextChangedCommand.
 */
using System;
using System.Windows.Input;
using System.Windows.Markup;
using TraceApp.Business;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ValidateEntry : ContentView
    {
        /// <summary>
        /// Has no change callback; the command is only read when the inner Entry reports a text
        /// change.
        /// </summary>
        public static readonly BindableProperty TextChangedCommandProperty =
            BindableProperty.Create("TextChangedCommand", typeof(ICommand), typeof(ValidateEntry),
                default(ICommand), BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// The default is looked up in the application resources when the static fields are
        /// initialised. Application.Current must therefore exist and hold an "entry_background"
        /// entry by the first use of this type, or type initialisation throws.
        /// </summary>
        public static readonly BindableProperty ErrorBackgroundColorProperty =
            BindableProperty.Create("ErrorBackgroundColor", typeof(Color), typeof(ValidateEntry),
                Application.Current.Resources["entry_background"], propertyChanged: ValidationColorCallBack);

        /// <summary>
        /// Both colour properties share ValidationColorCallBack, which does not run for defaults.
        /// The converters keep their earlier colours until either colour property changes value.
        /// </summary>
        public static readonly BindableProperty ValidateBackgroundColorProperty =
            BindableProperty.Create("ValidateBackgroundColor", typeof(Color), typeof(ValidateEntry), Color.Green,
                propertyChanged: ValidationColorCallBack);
       
        /// <summary>
        /// Starts as true and binds two-way by default, so a bound source sees a valid state until
        /// something sets it false.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
        BindableProperty.Create("IsValid", typeof(bool), typeof(ValidateEntry), true, BindingMode.TwoWay,
            propertyChanged: OnIsValidChanged);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ValidateEntry), string.Empty,
                BindingMode.TwoWay);

        public static readonly BindableProperty RestrictedAreaProperty =
            BindableProperty.Create("RestrictedArea", typeof(double), typeof(ValidateEntry), 0.0,  BindingMode.TwoWay);

        /// <summary>
        /// Changes to this value reach the inner Entry's placeholder through TitleCallBack.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "TitleProperty", typeof(string), typeof(ValidateEntry), string.Empty, BindingMode.OneWay,
            propertyChanged: TitleCallBack);

        /// <summary>
        /// Changes are written to a static member of MaterialDesignEntryPlaceHolderColorConverter
        /// rather than to the inner Entry.
        /// </summary>
        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create("PlaceholderColor", typeof(Color), typeof(ValidateEntry), Color.Default,
                propertyChanged: PlaceholderColorCallBack);

        /// <summary>
        /// Like the error background default, this needs a "black_white" resource to be present
        /// when the type is first initialised.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(ValidateEntry), Application.Current.Resources["black_white"],
                BindingMode.OneWay);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(ValidateEntry), Keyboard.Default,
                BindingMode.TwoWay);

        /// <summary>
        /// Kept as a string rather than an ImageSource; null by default.
        /// </summary>
        public static readonly BindableProperty TailImageSourceProperty =
            BindableProperty.Create(nameof(TailImageSource), typeof(string), typeof(ValidateEntry), null,
                BindingMode.OneWay);

        /// <summary>
        /// Raised with the inner Entry as sender, before TextChangedCommand runs.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> OnTextChanged;

        public ICommand TextChangedCommand
        {
            get => (ICommand) GetValue(TextChangedCommandProperty);
            set
            {
                // The equality guard only affects assignments made through this wrapper, because
                // bindings call SetValue directly. SetValue itself raises no change for an equal
                // value.
                if (Equals(TextChangedCommand, value))
                {
                    return;
                }

                SetValue(TextChangedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public double RestrictedArea
        {
            get => (double)GetValue(RestrictedAreaProperty);
            set 
            {
                // Exact double comparison: assigning 0.1 + 0.2 when the stored value is 0.3 counts
                // as a change and is written.
                if (RestrictedArea == value)
                {
                    return;
                }

                SetValue(RestrictedAreaProperty, value);
                OnPropertyChanged();
            }
        }

        public Color PlaceholderColor
        {
            get => (Color) GetValue(PlaceholderColorProperty);
            set
            {
                if (PlaceholderColor == value)
                {
                    return;
                }

                SetValue(PlaceholderColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ErrorBackgroundColor
        {
            get => (Color) GetValue(ErrorBackgroundColorProperty);
            set
            {
                if (ErrorBackgroundColor == value)
                {
                    return;
                }

                SetValue(ErrorBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color TextColor
        {
            get => (Color) GetValue(TextColorProperty);
            set
            {
                if (TextColor == value)
                {
                    return;
                }

                SetValue(TextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set
            {
                // Ordinal comparison, so changing "Name" to "name" counts as a change and updates
                // the placeholder.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                // A null value differs from the default empty string here, so assigning null is
                // stored and notified.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public string TailImageSource
        {
            get => (string) GetValue(TailImageSourceProperty);
            set
            {
                if (string.Equals(TailImageSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TailImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ValidateBackgroundColor
        {
            get => (Color) GetValue(ValidateBackgroundColorProperty);
            set
            {
                if (ValidateBackgroundColor == value)
                {
                    return;
                }

                SetValue(ValidateBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsValid
        {
            get => (bool) GetValue(IsValidProperty);
            set
            {
                if (IsValid == value)
                {
                    return;
                }

                SetValue(IsValidProperty, value);
                OnPropertyChanged();
            }
        }

        public Keyboard Keyboard
        {
            get => (Keyboard) GetValue(KeyboardProperty);
            set
            {
                if (Equals(Keyboard, value))
                {
                    return;
                }

                SetValue(KeyboardProperty, value);
                OnPropertyChanged();
            }
        }

        public ValidateEntry()
        {
            // Builds the XAML tree and assigns the named Entry field that TitleChanged writes to.
            InitializeComponent();
        }

        private static void TitleCallBack(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The cast holds because every property using this callback is registered with
            // ValidateEntry as its declaring type.
            var validateEntry = (ValidateEntry) bindable;
            validateEntry.TitleChanged();
        }

        private static void PlaceholderColorCallBack(BindableObject bindable, object oldvalue, object newvalue)
        {
            var validateEntry = (ValidateEntry)bindable;
            validateEntry.PlaceholderColorChanged();
        }

        private void PlaceholderColorChanged()
        {
            // This is a static setting, so the last instance to change PlaceholderColor sets it
            // for every binding that uses the converter.
            MaterialDesignEntryPlaceHolderColorConverter.DefaultColor = PlaceholderColor;
        }

        private void TitleChanged()
        {
            // Replaces the placeholder outright; a null Title leaves the Entry with no
            // placeholder.
            Entry.Placeholder = Title;
        }

        private static void ValidationColorCallBack(BindableObject bindable, object oldvalue, object newvalue)
        {
            var validateEntry = (ValidateEntry)bindable;
            validateEntry.ValidationColorChanged();
        }

        private void ValidationColorChanged()
        {
            // Both converter colours are rewritten from the current values, whichever one changed.
            // For example, setting only ErrorBackgroundColor to Red also pushes the current
            // ValidateBackgroundColor (Green by default) as TrueColor.
            BackgroundColorConverter.TrueColor = ValidateBackgroundColor;
            BackgroundColorConverter.FalseColor = ErrorBackgroundColor;
        }
        
        private static void OnIsValidChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Handler for the inner Entry's text changes. Subscribers get the original sender and
            // args.
            OnTextChanged?.Invoke(sender,e);
            // The command receives the TextChangedEventArgs as its parameter and runs without a
            // CanExecute check.
            TextChangedCommand?.Execute(e);
        }

    }
}
