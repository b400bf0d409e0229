/*
 * Declares a page whose XAML markup is compiled at build time, typed on ProductPictureViewModel
 * through the generic base page.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductPictureView : TypedContentPageBase<ProductPictureViewModel> 
    {
        public ProductPictureView() 
        {
            // Builds the page from its XAML; named elements from the markup are unset until this
            // call runs.
            InitializeComponent();
        }
    }
}
