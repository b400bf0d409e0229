/*
 * Progress bar with a bindable BarColor property that defaults to green; its setter stores the
 * colour and raises a change notice.
 */
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class CustomProgressBar : ProgressBar
    {
        public static readonly BindableProperty BarColorProperty =
           BindableProperty.Create(propertyName: nameof(BarColor),
                                   returnType: typeof(Color),
                                   typeof(CustomProgressBar),
                                   defaultValue: Color.Green);
        public Color BarColor
        {
            get => (Color)GetValue(BarColorProperty);
            set
            {
                // An equal colour returns early, so bindings get no needless notice.
                if (BarColor == value) return;
                SetValue(BarColorProperty, value);
                OnPropertyChanged(nameof(BarColor));
            }
        }
    }
}
