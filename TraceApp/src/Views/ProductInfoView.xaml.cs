/*
 * Code-behind for a Xamarin.Forms page, with XAML compiled at build time, typed to
 * ProductInfoViewModel through its generic base.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductInfoView : TypedContentPageBase<ProductInfoViewModel>
    {
        public ProductInfoView()
        {
            // Builds the controls declared in the page's XAML, so they can only be used after this
            // call.
            InitializeComponent();
        }
    }
}
