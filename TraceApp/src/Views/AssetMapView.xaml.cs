/*
 * Map page that takes its view model from the binding context, subscribes to its pin and zoom
 * events, and applies each request to CustomMapAbd on the main thread. The handlers are detached
 * once the page loses its parent.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AssetMapView : Abstract.ContentPageBase
	{
		private ViewModels.AssetMapViewModel adw;

		public ViewModels.AssetMapViewModel Model
		{
			get => adw;
			set
			{
				// Assigning the same view model again raises no property-change notification.
				if (Equals(adw, value))
				{
					return;
				}

				adw = value;

				OnPropertyChanged();
			}
		}

		public AssetMapView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			Model = BindingContext as ViewModels.AssetMapViewModel;
			if (Model != null)
			{
				Model.OnZoomRequested += ModelOnOnZoomRequested;
				Model.OnPinRequest += ModelOnOnPinRequest;
			}
		}

		private void ModelOnOnPinRequest(object sender, Map.PinRequest e)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Only one action runs per request, in this priority: refresh, then clear, then
				// add.
				if (e.RefreshAll == true)
				{
					// Setting false before true makes the value change even if it was already
					// true.
					CustomMapAbd.ForceRefresh = false;
					CustomMapAbd.ForceRefresh = true;
				}
				else if (e.Clear == true)
				{
					CustomMapAbd.Pins.Clear();
				}
				else if (e.Pin != null)
				{
					CustomMapAbd.Pins.Add(e.Pin);
				}
			});
		}

		private void ModelOnOnZoomRequested(object sender, Map.ZoomRequest e)
		{
			MainThread.BeginInvokeOnMainThread(() =>
				{
					CustomMapAbd.MoveToRegion(
						Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(
							e.Position,
							Xamarin.Forms.Maps.Distance.FromMeters(e.ZoomInMeters)));
				});
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			// A null parent means the page has been removed, so the view model stops calling into
			// it.
			if (this.Parent == null && Model != null)
			{
				Model.OnPinRequest -= ModelOnOnPinRequest;
				Model.OnZoomRequested -= ModelOnOnZoomRequested;
			}
		}
	}
}
