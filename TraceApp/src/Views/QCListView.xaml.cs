/*
 * Code-behind for a compiled XAML page based on ContentPageBase, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.Abstract;
using TraceApp.ViewModels;
using TraceApp.Utils;

namespace TraceApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QCListView : ContentPageBase
	{ 
		public QCListView ()
		{
			// Builds the page's XAML-defined elements; named controls exist only after this call.
			InitializeComponent ();
		}
	}
}
