/*
 * Entry with two bindable settings: a border flag, which this class stores without reading, and
 * keyboard flags, whose change callback rebuilds the Keyboard.
 */
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class BorderlessEntry : Entry
    {
        public static readonly BindableProperty IsBorderLessProperty = BindableProperty.Create(nameof(IsBorderLess), typeof(bool), typeof(BorderlessEntry), true, BindingMode.TwoWay);
        public bool IsBorderLess
        {
            get { return (bool)GetValue(IsBorderLessProperty); }
            set
            {
                // Returns early on an unchanged value, which skips SetValue and the extra
                // notification.
                if (IsBorderLess == value)
                    return;
                SetValue(IsBorderLessProperty, value);
                OnPropertyChanged(nameof(IsBorderLess));
            }
        }

        public static readonly BindableProperty KeyboardFlagProperty = BindableProperty.Create(propertyName: "KeyboardFlag",
            returnType: typeof(KeyboardFlags),
            declaringType: typeof(BorderlessEntry),
            defaultValue: KeyboardFlags.None,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnKeyboardPropertyChanged);

        public KeyboardFlags KeyboardFlag
        {
            get { return (KeyboardFlags)GetValue(KeyboardFlagProperty); }
            set
            {
                if (KeyboardFlag == value)
                    return;
                SetValue(KeyboardFlagProperty, value);
                OnPropertyChanged(nameof(KeyboardFlag));
            }
        }

        public BorderlessEntry()
        {
            // Sets a keyboard that matches the KeyboardFlag default of None. The change callback
            // never runs for a default value, so without this line the two would not match.
            Keyboard = Keyboard.Create(KeyboardFlags.None);
        }

        private static void OnKeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (BorderlessEntry)bindable;
            var newKeyboardFlag = (KeyboardFlags)newValue;
            // Keyboard.Create builds a custom keyboard from combined flags, for example
            // CapitalizeSentence | Spellcheck. It replaces any keyboard assigned directly.
            entry.Keyboard = Keyboard.Create(newKeyboardFlag);
        }
    }
}
