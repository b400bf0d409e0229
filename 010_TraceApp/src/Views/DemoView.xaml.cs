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
        }

        /// <summary>
        /// Calling the base lets ItemsSource and SelectedItem re-resolve against the new binding
        /// context.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
