/*
 * Renders a bubble chart series whose bubble colour follows a bindable ItemColor. Any change to
 * ItemColor, whether made through binding or through the property setter, recomputes BubbleColor
 * as the same colour with its alpha scaled by 0.7. ChartData is a one-way bindable list that
 * starts out null. BubbleColor raises PropertyChanged only when its value really changes.
 */
using System.Collections.Generic;
using Syncfusion.Licensing;
using System.Runtime.CompilerServices;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Utils;

namespace TraceApp.UserControl
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class BubbleSeriesTemplate : BubbleSeries
  {
    private Color bubbleColor;

    public Color BubbleColor
    {
      get => bubbleColor;
      set
      {
        // The equality guard matters because setting ItemColor through its setter runs
        // OnItemColorChanged twice: once directly and once from the bindable callback. The second
        // run assigns an equal colour and returns here without raising a second notification.
        if (bubbleColor == value) return;
        bubbleColor = value;
        OnPropertyChanged();
      }

    }

    public static readonly BindableProperty ChartDataProperty = BindableProperty.Create("ChartData", typeof(IList<ChartData>), typeof(BubbleSeriesTemplate), default(IList<ChartData>), BindingMode.OneWay, null, null, null, null);
    
    public IList<ChartData> ChartData {
      get => (IList<ChartData>)GetValue(BubbleSeriesTemplate.ChartDataProperty);
      set
      {
        if (Equals(ChartData, value)) return;
        SetValue(BubbleSeriesTemplate.ChartDataProperty, value);
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The change callback keeps BubbleColor in step even when a binding sets the value through
    /// SetValue and the CLR setter is never called.
    /// </summary>
    public static readonly BindableProperty ItemColorProperty = BindableProperty.Create("ItemColor", typeof(Color), typeof(BubbleSeriesTemplate), Color.Default, BindingMode.OneWay, null, OnItemColorChangedCallBack, null, null);
    public Color ItemColor
    {
      get => (Color)GetValue(
          ItemColorProperty);
      set
      {
        if (ItemColor == value)
          return;

        SetValue(ItemColorProperty, value);
        OnItemColorChanged();
        OnPropertyChanged();
      }
    }

    private static void OnItemColorChangedCallBack(BindableObject bindable, object oldvalue, object newvalue) {
      var thisObj = (BubbleSeriesTemplate)bindable;
      thisObj.OnItemColorChanged();
    }

    private void OnItemColorChanged() {
      // For example, an opaque colour with alpha 1.0 gives a bubble with alpha 0.7, and an alpha
      // of 0.5 becomes 0.35.
      BubbleColor = ItemColor.MultiplyAlpha(0.7);
    }



    public BubbleSeriesTemplate() {
      InitializeComponent();

    }
  }
}
