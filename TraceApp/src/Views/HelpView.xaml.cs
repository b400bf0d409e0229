/*
 * Help page code-behind bound to HelpViewModel through its base class; the constructor only builds
 * the XAML-defined layout.
 */
using TraceApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using TraceApp.Abstract;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpView : TypedContentPageBase<HelpViewModel>
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
