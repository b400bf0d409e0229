/*
 * A Xamarin.Forms composite view that pairs an editable entry (text) with a read-only label
 * (text_label), plus a title and a restricted-area grid column. Its bindable properties forward
 * their values to those children. Setting IsValid swaps the entry for the label and paints the
 * view with ValidateBackgroundColor. Clearing IsValid restores the recorded background. Text flows
 * both ways: edits in the entry update Text and the label, and a Text set from outside updates
 * both children.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateEntry2 : ContentView
    {
        /// <summary>
        /// Background restored when IsValid turns false; it stays default(Color) until
        /// ValidateEntry_PropertyChanged records a value.
        /// </summary>
        private Color _savedBackgroundColor;

        /// <summary>
        /// Read only inside OnIsValidChanged, so changing it while IsValid is already true does not
        /// repaint the view.
        /// </summary>
        public static readonly BindableProperty ValidateBackgroundColorProperty =
         BindableProperty.Create(
             "ValidateBackgroundColor",
             typeof(Color),
             typeof(ValidateEntry2),
             Color.Green,
             BindingMode.OneWay
           );

        /// <summary>
        /// BindableObject runs OnIsValidChanged only when the stored value changes, so the false
        /// default does not run it at construction.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
         BindableProperty.Create(
             "IsValid",
             typeof(bool),
             typeof(ValidateEntry2),
             false,
             BindingMode.OneWay,
             propertyChanged: OnIsValidChanged
           );

        public Color ValidateBackgroundColor
        {
            get { return (Color)GetValue(ValidateBackgroundColorProperty); }
            set
            {
                if (ValidateBackgroundColor != value)
                {
                    SetValue(ValidateBackgroundColorProperty, value);
                    OnPropertyChanged();
                }
            }
        }
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set
            {
                if (IsValid != value)
                {
                    SetValue(IsValidProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts in the editing state (entry shown, label hidden), which matches the false default
        /// of IsValid. The column stays auto-sized until RestrictedArea gets a positive value.
        /// </summary>
        public ValidateEntry2()
        {
            InitializeComponent();

            text.TextChanged += Text_TextChanged;

            this.PropertyChanged += ValidateEntry_PropertyChanged;

            text.IsVisible = true;
            text_label.IsVisible = false;

            restrictedArea.Width = GridLength.Auto;
        }

        /// <summary>
        /// Keeps only the first BackgroundColor change seen while the saved value is still default.
        /// Example: the page sets White, then IsValid true sets Green; the saved value stays White,
        /// so IsValid false restores White.
        /// </summary>
        private void ValidateEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "BackgroundColor")
            {
                if(_savedBackgroundColor == default(Color))
                    _savedBackgroundColor =this.BackgroundColor;
            }
        }

        /// <summary>
        /// Reads ValidateBackgroundColor and the saved color at the moment IsValid changes.
        /// </summary>
        private static void OnIsValidChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var yourUserControl = (ValidateEntry2)bindable;
            var pressed = (bool)newValue;

            if (pressed)
            {
                yourUserControl.BackgroundColor = yourUserControl.ValidateBackgroundColor;
            }
            else
            {
                yourUserControl.BackgroundColor = yourUserControl._savedBackgroundColor;
            }

            // Exactly one of the entry and the label is visible, chosen by the new IsValid value.
            yourUserControl.text.IsVisible = !pressed;
            yourUserControl.text_label.IsVisible = pressed;
        }

        /// <summary>
        /// The registered name "TitleProperty" differs from the CLR property name Title;
        /// OnTitleChanged copies each new value into the title child.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("TitleProperty", typeof(string), typeof(ValidateEntry2),
                string.Empty, BindingMode.OneWay, propertyChanged: OnTitleChanged);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                if (!String.Equals(Title, value, StringComparison.Ordinal))
                {
                    SetValue(TitleProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        { 
            var uc = (ValidateEntry2)bindable;
            var title = (string)newValue;
            uc.title.Text = title;
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ValidateEntry2),
                string.Empty, BindingMode.TwoWay, propertyChanged: OnTextChanged);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (!String.Equals(Text, value, StringComparison.Ordinal))
                {
                    SetValue(TextProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Both children get the value, so the label already holds the text when IsValid swaps it
        /// in. Writing text.Text raises TextChanged, and Text_TextChanged then sets Text to the
        /// same string; the ordinal equality check in the Text setter ends that round trip.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var uc = (ValidateEntry2)bindable;
            var text = (string)newValue;
            uc.text.Text = text;
            uc.text_label.Text = text;
        }

        /// <summary>
        /// Pushes user edits into Text, which is TwoWay, so a bound source receives them.
        /// OnTextChanged then writes the same string back to the entry.
        /// </summary>
        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = this.text.Text;
            this.Text = text;
            this.text_label.Text = text;
        }

        public static readonly BindableProperty RestrictedAreaProperty =
         BindableProperty.Create(
             "RestrictedArea",
             typeof(double),
             typeof(ValidateEntry2),
             0.0d,
             BindingMode.OneWay,
             propertyChanged: OnRestrictedAreaChanged
           );
        public double RestrictedArea
        {
            get { return (double)GetValue(RestrictedAreaProperty); }
            set
            {
                if (RestrictedArea != value)
                {
                    SetValue(RestrictedAreaProperty, value);
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Zero or negative values are ignored, so the column keeps its previous width. After a
        /// positive width such as 120, setting 0 leaves it at 120 rather than Auto.
        /// </summary>
        private static void OnRestrictedAreaChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var uc = (ValidateEntry2)bindable;
            var value = (double)newValue;
            if (value > 0)
            {
                uc.restrictedArea.Width = value;
            }
        }


        public static readonly BindableProperty KeyboardFlagProperty = BindableProperty.Create(nameof(KeyboardFlag),
           typeof(KeyboardFlags),
           typeof(ValidateEntry2),
           default(KeyboardFlags),
           BindingMode.OneWay,
           propertyChanged: OnKeyboardFlagPropertyChanged);
        public KeyboardFlags KeyboardFlag
        {
            get { return (KeyboardFlags)GetValue(KeyboardFlagProperty); }
            set
            {
                if (KeyboardFlag != value)
                {
                    SetValue(KeyboardFlagProperty, value);
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Applies only to the entry; the label takes no keyboard input.
        /// </summary>
        static void OnKeyboardFlagPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var userControl = (ValidateEntry2)bindable;
            var value = (KeyboardFlags)newValue;
            userControl.text.KeyboardFlag = value;
        }


        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard),
            typeof(Keyboard),
            typeof(ValidateEntry2),
            Keyboard.Default,
            BindingMode.OneWay,
            propertyChanged: OnKeyboardPropertyChanged);
        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set
            {
                if (!Object.Equals(Keyboard, value))
                {
                    SetValue(KeyboardProperty, value);
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Each new Keyboard value replaces the entry's keyboard; the default Keyboard.Default is
        /// not pushed at construction because the property never changed.
        /// </summary>
        static void OnKeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var userControl = (ValidateEntry2)bindable;
            var value = (Keyboard)newValue;
            userControl.text.Keyboard = value;
        }
    }
}
