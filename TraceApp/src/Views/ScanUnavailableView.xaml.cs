/*
 * Code-behind for a XAML page typed to ScanUnavailableViewModel through its base class; its
 * constructor just loads the compiled markup.
 */
using TraceApp.Model;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using TraceApp.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanriVex;
using InterApp;
using SkiaSharp;
using TraceApp.Resx;
using GF_Ui;

namespace TraceApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanUnavailableView : TypedContentPageBase<ScanUnavailableViewModel>
	{
		public ScanUnavailableView()
		{
			// Builds the page's elements from its XAML, so none of them exist before this call.
			InitializeComponent();
		}
	}
}
