/*
 * Sync page code-behind whose constructor only loads the XAML; typing by SyncViewModel comes from
 * the generic base page.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncView : TypedContentPageBase<SyncViewModel>
    {
        public SyncView()
        {
            InitializeComponent();
        }
    }
}
