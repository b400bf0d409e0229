/*
 * Code-behind page deriving from ContentPageBase; its constructor only loads the compiled XAML
 * layout.
 */
using TraceApp.Abstract;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceabilityView : ContentPageBase
    {
        public TraceabilityView()
        {
            InitializeComponent();
        }
    }
}
