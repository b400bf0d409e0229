/*
 * Xamarin.Forms page that builds its compiled XAML, then binds itself to the base page's Model,
 * also exposed through a property that raises change notification.
 */
using Syncfusion.SfChart.XForms;
using TraceApp.Abstract;
using TraceApp.Extensions;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.Resx;

namespace TraceApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NMHistoryView : TypedContentPageBase<NMHistoryViewModel>
	{
		private NMHistoryViewModel nmHistoryViewModel;

		public NMHistoryViewModel NMHistoryViewModel
		{
			get { return nmHistoryViewModel; }
			set
			{
				// Returns early on an equal value, so no redundant PropertyChanged fires.
				if (Equals(nmHistoryViewModel, value)) return;
				nmHistoryViewModel = value;
				OnPropertyChanged(nameof(NMHistoryViewModel));
			}
		}

		public NMHistoryView()
		{
			InitializeComponent();

			// The chained assignment sets the property first, then gives BindingContext the same
			// object.
			BindingContext = NMHistoryViewModel = Model;
		}
	}
}
