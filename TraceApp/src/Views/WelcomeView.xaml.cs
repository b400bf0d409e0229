/*
 * Code-behind for the welcome page that passes root navigation parameters to its model's
 * navigating and navigated hooks, and ends the flow model's flow once appearing completes.
 */
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.UserControl;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WelcomeView
	{
		public WelcomeView()
		{
			InitializeComponent();
		}

		public async void NavigatedToRoot(NavigationParameters parameters)
		{
			// A null argument becomes an empty parameter set, so both model hooks receive an
			// object.
			if (parameters == null)
				parameters = new NavigationParameters();

			if (Model != null)
            {
				// Awaited in sequence, so the navigating hook finishes before the navigated hook
				// starts.
				await Model.OnNavigatingTo(parameters);
				await Model.OnNavigatedTo(parameters);
			}
		}

		protected override async Task OnAppearingDone()
		{
			// Skipped when FlowModel is null; otherwise the flow ends before the base completion
			// runs.
			FlowModel?.FlowEnded();
			await base.OnAppearingDone();
		}
	}
}
