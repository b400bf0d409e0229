// Stand-in for Syncfusion.Core.XForms (paid, not served here): SfBorder, a ContentView holding the
// border values that TraceApp's styles and XAML set; nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    /// <summary>
    /// This lays out its content as a plain ContentView. Syncfusion's SfBorder draws a border and
    /// rounded corners from these values, and nothing is drawn here.
    /// </summary>
    public class SfBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Black);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(SfBorder), new Thickness(1));

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 1d);

        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(SfBorder), 0d);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public double BorderRadius
        {
            get => (double)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }
    }
}
