/*
 * Xamarin.Forms page with build-time-compiled XAML, typed to SettingViewModel through its generic
 * base class.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingView : TypedContentPageBase<SettingViewModel>
    {
        public SettingView()
        {
            // Builds the controls declared in the paired XAML file; named elements are unset
            // before this.
            InitializeComponent();
        }
    }
}
