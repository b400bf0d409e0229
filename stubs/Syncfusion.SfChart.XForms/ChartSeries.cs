// Stand-in for Syncfusion.SfChart.XForms (paid, not served here): the series, colour model, data
// marker and axis types with the properties TraceApp's XAML sets or binds.
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// Only two palettes exist in this stub. Syncfusion's enum has more, such as Metro.
    /// </summary>
    public enum ChartColorPalette
    {
        TomatoSpectrum,
        Custom,
    }

    /// <summary>
    /// Series in this stub only store their settings. No chart is drawn from ItemsSource or the
    /// binding paths, and no tap or selection ever changes SelectedDataPointIndex, unlike in
    /// Syncfusion's SfChart.
    /// </summary>
    public abstract class ChartSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

        public static readonly BindableProperty XBindingPathProperty =
            BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty YBindingPathProperty =
            BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty EnableTooltipProperty =
            BindableProperty.Create(nameof(EnableTooltip), typeof(bool), typeof(ChartSeries), false);

        public static readonly BindableProperty TooltipTemplateProperty =
            BindableProperty.Create(nameof(TooltipTemplate), typeof(DataTemplate), typeof(ChartSeries), null);

        public static readonly BindableProperty EnableDataPointSelectionProperty =
            BindableProperty.Create(nameof(EnableDataPointSelection), typeof(bool), typeof(ChartSeries), false);

        public static readonly BindableProperty SelectedDataPointIndexProperty =
            BindableProperty.Create(nameof(SelectedDataPointIndex), typeof(int), typeof(ChartSeries), -1, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedDataPointColorProperty =
            BindableProperty.Create(nameof(SelectedDataPointColor), typeof(Color), typeof(ChartSeries), Color.Default);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath
        {
            get => (string)GetValue(XBindingPathProperty);
            set => SetValue(XBindingPathProperty, value);
        }

        public string YBindingPath
        {
            get => (string)GetValue(YBindingPathProperty);
            set => SetValue(YBindingPathProperty, value);
        }

        public bool EnableTooltip
        {
            get => (bool)GetValue(EnableTooltipProperty);
            set => SetValue(EnableTooltipProperty, value);
        }

        public DataTemplate TooltipTemplate
        {
            get => (DataTemplate)GetValue(TooltipTemplateProperty);
            set => SetValue(TooltipTemplateProperty, value);
        }

        public bool EnableDataPointSelection
        {
            get => (bool)GetValue(EnableDataPointSelectionProperty);
            set => SetValue(EnableDataPointSelectionProperty, value);
        }

        public int SelectedDataPointIndex
        {
            get => (int)GetValue(SelectedDataPointIndexProperty);
            set => SetValue(SelectedDataPointIndexProperty, value);
        }

        public Color SelectedDataPointColor
        {
            get => (Color)GetValue(SelectedDataPointColorProperty);
            set => SetValue(SelectedDataPointColorProperty, value);
        }
    }

    public class DoughnutSeries : ChartSeries
    {
        public static readonly BindableProperty StartAngleProperty =
            BindableProperty.Create(nameof(StartAngle), typeof(double), typeof(DoughnutSeries), 0d);

        public static readonly BindableProperty EndAngleProperty =
            BindableProperty.Create(nameof(EndAngle), typeof(double), typeof(DoughnutSeries), 360d);

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(DoughnutSeries), Color.Default);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(DoughnutSeries), 0d);

        public static readonly BindableProperty ExplodeIndexProperty =
            BindableProperty.Create(nameof(ExplodeIndex), typeof(int), typeof(DoughnutSeries), -1);

        public static readonly BindableProperty ExplodeRadiusProperty =
            BindableProperty.Create(nameof(ExplodeRadius), typeof(double), typeof(DoughnutSeries), 0d);

        public static readonly BindableProperty ColorModelProperty =
            BindableProperty.Create(nameof(ColorModel), typeof(ChartColorModel), typeof(DoughnutSeries), null,
                propertyChanged: (b, o, n) => { if (n is BindableObject model) SetInheritedBindingContext(model, ((BindableObject)b).BindingContext); });

        public static readonly BindableProperty DataMarkerProperty =
            BindableProperty.Create(nameof(DataMarker), typeof(ChartDataMarker), typeof(DoughnutSeries), null);

        public double StartAngle
        {
            get => (double)GetValue(StartAngleProperty);
            set => SetValue(StartAngleProperty, value);
        }

        public double EndAngle
        {
            get => (double)GetValue(EndAngleProperty);
            set => SetValue(EndAngleProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public double StrokeWidth
        {
            get => (double)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public int ExplodeIndex
        {
            get => (int)GetValue(ExplodeIndexProperty);
            set => SetValue(ExplodeIndexProperty, value);
        }

        public double ExplodeRadius
        {
            get => (double)GetValue(ExplodeRadiusProperty);
            set => SetValue(ExplodeRadiusProperty, value);
        }

        public ChartColorModel ColorModel
        {
            get => (ChartColorModel)GetValue(ColorModelProperty);
            set => SetValue(ColorModelProperty, value);
        }

        public ChartDataMarker DataMarker
        {
            get => (ChartDataMarker)GetValue(DataMarkerProperty);
            set => SetValue(DataMarkerProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ColorModel != null)
            {
                SetInheritedBindingContext(ColorModel, BindingContext);
            }
        }
    }

    public class BubbleSeries : ChartSeries
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(BubbleSeries), Color.Default);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(BubbleSeries), null);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(string), typeof(BubbleSeries), null);

        public static readonly BindableProperty MaximumRadiusProperty =
            BindableProperty.Create(nameof(MaximumRadius), typeof(double), typeof(BubbleSeries), 0d);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>Name of the data property giving each bubble's size.</summary>
        public string Size
        {
            get => (string)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public double MaximumRadius
        {
            get => (double)GetValue(MaximumRadiusProperty);
            set => SetValue(MaximumRadiusProperty, value);
        }
    }

    public class ChartColorModel : BindableObject
    {
        public static readonly BindableProperty PaletteProperty =
            BindableProperty.Create(nameof(Palette), typeof(ChartColorPalette), typeof(ChartColorModel), ChartColorPalette.TomatoSpectrum);

        public static readonly BindableProperty CustomBrushesProperty =
            BindableProperty.Create(nameof(CustomBrushes), typeof(IList<Color>), typeof(ChartColorModel), null);

        public ChartColorPalette Palette
        {
            get => (ChartColorPalette)GetValue(PaletteProperty);
            set => SetValue(PaletteProperty, value);
        }

        public IList<Color> CustomBrushes
        {
            get => (IList<Color>)GetValue(CustomBrushesProperty);
            set => SetValue(CustomBrushesProperty, value);
        }
    }

    public class ChartDataMarker : BindableObject
    {
        public bool ShowMarker { get; set; }

        public DataTemplate LabelTemplate { get; set; }
    }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; }
    }

    public class ChartAxisTickStyle
    {
        public Color StrokeColor { get; set; }
    }

    /// <summary>
    /// The axis, data marker and style members here are plain CLR properties, so XAML can set them
    /// but cannot bind them. In SfChart they are bindable properties.
    /// </summary>
    public abstract class ChartAxis : BindableObject
    {
        public ChartLineStyle AxisLineStyle { get; set; }

        public ChartLineStyle MajorGridLineStyle { get; set; }

        public ChartAxisLabelStyle LabelStyle { get; set; }

        public ChartAxisTickStyle MajorTickStyle { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public double PlotOffset { get; set; }
    }
}
