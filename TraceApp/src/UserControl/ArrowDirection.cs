/*
 * Image that turns to face a bindable integer heading. Setting Heading stores it through the
 * bindable property, and that property's change callback animates the image's rotation to the new
 * value.
 */
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class ArrowDirection : Image
    {
        public static readonly BindableProperty HeadingProperty = BindableProperty.Create("Heading", typeof(int), typeof(ArrowDirection), null, BindingMode.TwoWay, propertyChanged: OnHeadingPropertyChanged);
        public int Heading
        {
            get { return (int)GetValue(HeadingProperty); }
            set { 
                if ((int)Heading == value)
                    return;
                SetValue(HeadingProperty, value); 
                OnPropertyChanged(nameof(Heading));
            }
        }

        private static void OnHeadingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            Image control = (Image)bindable;
            var value = (int)newValue;
            // The rotation is absolute, not relative, so a heading of 90 ends at 90 degrees from
            // any prior angle. It runs over 1000 ms with sine easing.
            control.RotateTo(value, 1000, Easing.SinInOut);
        }
    }
}
