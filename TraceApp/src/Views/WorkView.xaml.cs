/*
 * XAML page typed to WorkViewModel; once appearing finishes, it tells the flow model from the app
 * container that the flow ended, then runs the base completion.
 */
using Xamarin.Forms.Xaml;
using TraceApp.Abstract;
using System.Threading.Tasks;
using TraceApp.ViewModels;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkView : TypedContentPageBase<WorkViewModel>
    {
        public WorkView()
        {
            InitializeComponent();
        }

        protected override async Task OnAppearingDone()
        {
            // The null-conditional skips FlowEnded when the container returns null.
            App.CurrentApp.Container.Resolve<IFlowModel>()?.FlowEnded();
            await base.OnAppearingDone();
        }
    }
}
