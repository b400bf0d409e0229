/*
 * Page for the NDT flow step, typed to NDTViewModel through its base class and tagged with
 * FlowSequenceInfo for FlowKey.NDT.
 */
using TraceApp.Abstract;
using TraceApp.Resx;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(NDTViewModel), typeof(NDTView), TraceApp.Model.SQLTableModel.FlowKey.NDT, true)]
    public partial class NDTView : TypedContentPageBase<NDTViewModel>
    {
        public NDTView()
        {
            // Builds the controls declared in the compiled XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
