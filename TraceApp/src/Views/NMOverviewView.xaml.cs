/*
 * Page that binds itself to its view model and turns a tapped chart point into navigation to that
 * point's bolt, by looking the point up in its series' item collection and passing its BoltId to
 * the view model's GoToBolt.
 */
using System.Collections.ObjectModel;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;

namespace TraceApp.Views
{
	[FlowSequenceInfo(typeof(NMOverviewViewModel), typeof(NMOverviewView), FlowKey.NMOverview, false)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NMOverviewView : TypedContentPageBase<NMOverviewViewModel>
	{
		private NMOverviewViewModel nMOverviewViewModel;
		/// <summary>
		/// Raises a change notification only when a different instance is assigned.
		/// </summary>
		public NMOverviewViewModel NMOverviewViewModel { get => nMOverviewViewModel; set { if (Equals(nMOverviewViewModel, value)) { return; } nMOverviewViewModel = value; this.OnPropertyChanged(nameof(NMOverviewViewModel)); } }

		public NMOverviewView()
		{
			this.InitializeComponent();

			// The base class supplies Model; the property and the binding context then refer to
			// the same instance.
			this.BindingContext = NMOverviewViewModel = Model;
		}

		private void SfChart_SelectionChanged(object sender, ChartSelectionEventArgs e)
		{
			// A negative index means no point is selected, so nothing navigates.
			if (e.SelectedDataPointIndex >= 0)
			{
				// This lookup relies on the series being bound to an ObservableCollection of
				// BoltItem.
				ObservableCollection<BoltItem> boltData = e.SelectedSeries.ItemsSource as ObservableCollection<BoltItem>;
				BoltItem boltSelected = boltData[e.SelectedDataPointIndex];

				(BindingContext as NMOverviewViewModel)?.GoToBolt(boltSelected.BoltId);
			}
		}
	}
}
