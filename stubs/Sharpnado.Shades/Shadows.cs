// Stand-in for Sharpnado.Shadows (not served here; namespace Sharpnado.Shades): Shadows, a
// ContentView holding its shades and corner radius, Shade, the ImmutableShades markup extension
// and Initializer; no shadow is drawn.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Shades")]

namespace Sharpnado.Shades
{
    public static class Initializer
    {
        public static bool LoggerEnabled { get; private set; }

        public static bool DebugLogEnabled { get; private set; }

        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
            LoggerEnabled = loggerEnable;
            DebugLogEnabled = debugLogEnable;
        }
    }

    public class Shade : BindableObject
    {
        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(Point), typeof(Shade), Point.Zero);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Shade), Color.Black);

        public static readonly BindableProperty OpacityProperty =
            BindableProperty.Create(nameof(Opacity), typeof(double), typeof(Shade), 0.24);

        public static readonly BindableProperty BlurRadiusProperty =
            BindableProperty.Create(nameof(BlurRadius), typeof(double), typeof(Shade), 12d);

        public Point Offset
        {
            get => (Point)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public double BlurRadius
        {
            get => (double)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }
    }

    /// <summary>A fixed list of shades, shareable between views (e.g. in a Style).</summary>
    [ContentProperty(nameof(Items))]
    public class ImmutableShadesExtension : IMarkupExtension<IReadOnlyCollection<Shade>>
    {
        public List<Shade> Items { get; } = new List<Shade>();

        public IReadOnlyCollection<Shade> ProvideValue(IServiceProvider serviceProvider) => Items.AsReadOnly();

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>
    /// This lays out its content like a plain ContentView and only stores the shades and corner
    /// radius. Sharpnado.Shadows renders the shades as shadows behind the content, and nothing is
    /// drawn here.
    /// </summary>
    public class Shadows : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Shadows), 0);

        public static readonly BindableProperty ShadesProperty =
            BindableProperty.Create(nameof(Shades), typeof(IEnumerable<Shade>), typeof(Shadows), null,
                propertyChanged: (b, o, n) => ((Shadows)b).PassBindingContext());

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public IEnumerable<Shade> Shades
        {
            get => (IEnumerable<Shade>)GetValue(ShadesProperty);
            set => SetValue(ShadesProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassBindingContext();
        }

        void PassBindingContext()
        {
            if (Shades == null)
            {
                return;
            }
            foreach (var shade in Shades)
            {
                SetInheritedBindingContext(shade, BindingContext);
            }
        }
    }
}
