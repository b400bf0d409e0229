/*
 * Code-behind for a carousel page that resolves its view model from the app container when it is
 * built. Each time the page appears, the view model is told it was navigated to, with an empty
 * parameter set.
 */
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemoView : CarouselPage
    {
        public DemoView()
        {
            InitializeComponent();
            // A carousel, not a ContentPageBase: the page takes its view model from the container itself.
            BindingContext = App.CurrentApp?.Container.Resolve(typeof(DemoViewModel));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // If no app was current, or the container gave back another type, the pattern fails
            // and no navigation call is made.
            if (BindingContext is DemoViewModel model)
            {
                await model.OnNavigatedTo(new NavigationParameters());
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
