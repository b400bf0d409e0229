// Stand-in for Syncfusion.SfChart.XForms (paid, not served here): SfChart holds its series, axes
// and behaviours and passes its binding context on; nothing is drawn. SelectDataPoint() is the
// user's tap on a data point and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartSelectionEventArgs : EventArgs
    {
        public ChartSelectionEventArgs(ChartSeries selectedSeries, int selectedDataPointIndex, int previousSelectedIndex)
        {
            SelectedSeries = selectedSeries;
            SelectedDataPointIndex = selectedDataPointIndex;
            PreviousSelectedIndex = previousSelectedIndex;
        }

        public ChartSeries SelectedSeries { get; }

        public int SelectedDataPointIndex { get; }

        public int PreviousSelectedIndex { get; }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    public class SfChart : View
    {
        public static readonly BindableProperty ChartPaddingProperty =
            BindableProperty.Create(nameof(ChartPadding), typeof(Thickness), typeof(SfChart), default(Thickness));

        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null);

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null);

        public SfChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (var series in Series.Where(x => x.Parent != this))
                {
                    series.Parent = this;
                    SetInheritedBindingContext(series, BindingContext);
                }
            };
        }

        public event EventHandler<ChartSelectionEventArgs> SelectionChanged;

        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();

        public Thickness ChartPadding
        {
            get => (Thickness)GetValue(ChartPaddingProperty);
            set => SetValue(ChartPaddingProperty, value);
        }

        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        /// <summary>
        /// The user taps data point <paramref name="index"/> of a series of this chart: with
        /// selection enabled it becomes the selected point (tapping the selected point again
        /// clears the selection, index -1) and SelectionChanged is raised. Returns whether it did.
        /// </summary>
        public bool SelectDataPoint(ChartSeries series, int index)
        {
            if (!Series.Contains(series))
            {
                throw new ArgumentException("The series is not in this chart.", nameof(series));
            }
            var count = series.ItemsSource?.Cast<object>().Count() ?? 0;
            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"The series has {count} data points.");
            }
            if (!series.EnableDataPointSelection)
            {
                return false;
            }
            var previous = series.SelectedDataPointIndex;
            var selected = previous == index ? -1 : index;
            series.SelectedDataPointIndex = selected;
            SelectionChanged?.Invoke(this, new ChartSelectionEventArgs(series, selected, previous));
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
            {
                SetInheritedBindingContext(series, BindingContext);
            }
            foreach (var axis in new[] { PrimaryAxis, SecondaryAxis }.Where(x => x != null))
            {
                SetInheritedBindingContext(axis, BindingContext);
            }
        }
    }

    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnableSelectionZooming { get; set; }
    }
}
