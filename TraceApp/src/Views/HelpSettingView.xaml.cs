/*
 * Code-behind for a page typed to HelpSettingViewModel through its generic base class, with its
 * XAML compiled at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.ViewModels;

namespace TraceApp.Views
{
[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class HelpSettingView : TraceApp.Abstract.TypedContentPageBase<HelpSettingViewModel>
    {
        public HelpSettingView()
        {
            // Builds the controls declared in the XAML, so named elements are only usable after
            // this call.
            InitializeComponent();
        }
	}
}
