/*
 * Code-behind for a XAML page whose base class is typed with ScanEANViewModel.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace TraceApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanEANView : TypedContentPageBase<ScanEANViewModel>
	{
		public ScanEANView()
		{
			// Builds the controls declared in the compiled XAML.
			InitializeComponent();
		}
	}
}
