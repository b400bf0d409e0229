/*
 * A Xamarin.Forms page typed to GpsMeasurementViewModel and registered for FlowKey.Position via
 * FlowSequenceInfo; its own code only loads its compiled XAML.
 */
using TraceApp.Abstract;
using TraceApp.DAL;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    /// <summary>
    /// Get position measurement view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(GpsMeasurementViewModel), typeof(GpsMeasurementView), FlowKey.Position, false)]
    public partial class GpsMeasurementView : TypedContentPageBase<GpsMeasurementViewModel>
    {
        public GpsMeasurementView()
        {
            // Builds the controls declared in the XAML, so no named element exists before this
            // call.
            InitializeComponent();
        }
    }
}
