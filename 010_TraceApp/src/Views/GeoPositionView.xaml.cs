using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utilities;
using TraceApp.Utils;
using TraceApp.Utils.NMEA;
using TraceApp.ViewModels;
using TraceStatus;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(GeoPositionViewModel), typeof(GeoPositionView), FlowKey.GeoPosition, true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeoPositionView : TypedContentPageBase<GeoPositionViewModel>
    {
        public GeoPositionView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Adds nothing beyond the base call, so appearing alone does not refresh data.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
