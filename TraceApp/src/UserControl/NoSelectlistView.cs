/*
 * A ListView subclass that adds one bindable SelectorColor property, white by default; the class
 * itself does nothing else with the color.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    public class NoSelectListView : ListView
    {
        public static readonly BindableProperty SelectorColorProperty = BindableProperty.Create(
            "SelectorColor",
            typeof(Color),
            typeof(CustomListView),
            Color.White,
            BindingMode.OneWay);

        public Color SelectorColor
        {
            get { return (Color)GetValue(SelectorColorProperty); }
            set
            {
                // Skips equal values, so assigning the current color raises no change
                // notification.
                if (SelectorColor == value)
                    return;

                SetValue(SelectorColorProperty, value);
                OnPropertyChanged("SelectorColor");
            }
        }

        public NoSelectListView() : base()
        { }
    }
}
