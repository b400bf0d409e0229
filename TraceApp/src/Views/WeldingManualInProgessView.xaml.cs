/*
 * Code-behind whose attribute ties this page to its view model under FlowKey.WeldingManual; it
 * only loads its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.Utils;
using TraceApp.Model.SQLTableModel;
using TraceApp.ViewModels;

using TraceApp.Resx;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(WeldingManualInProgessViewModel), typeof(WeldingManualInProgessView), FlowKey.WeldingManual, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WeldingManualInProgessView
	{
		public WeldingManualInProgessView ()
		{
			// Builds the page from its compiled XAML, so named elements exist only after this
			// call.
			InitializeComponent ();
		}
	}
}
