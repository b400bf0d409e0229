/*
 * Code-behind for a compiled-XAML Xamarin.Forms page bound to AssetDocViewModel and registered
 * through FlowSequenceInfo under the asset-list flow key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.Abstract;
using TraceApp.Utils;
using TraceApp.Model.SQLTableModel;
using TraceApp.ViewModels;

namespace TraceApp.Views
{
    [FlowSequenceInfo(
        typeof(AssetDocViewModel),
        typeof(AssetDocView),
        FlowKey.FLOW_ASSET_LIST,
        true
    )]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDocView : TypedContentPageBase<AssetDocViewModel>
    {


        public AssetDocView()
        {
            // Builds the XAML-defined controls, so named elements are null until this call has
            // run.
            InitializeComponent();
        }


    }






}
