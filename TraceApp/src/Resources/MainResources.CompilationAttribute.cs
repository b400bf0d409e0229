using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TraceApp.Resources {
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class MainResources : global::Xamarin.Forms.ResourceDictionary {
	}
}
