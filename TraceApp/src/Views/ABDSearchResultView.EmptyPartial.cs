using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.ViewModels;
using TraceApp.Abstract;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using TraceApp.Model;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDSearchResultView : ContentPageBase
    {

    }
}
