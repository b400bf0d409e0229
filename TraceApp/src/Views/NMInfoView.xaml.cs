/*
 * Xamarin.Forms page bound to NMInfoViewModel, tagged with FlowSequenceInfo to pair this view,
 * that view model and FlowKey.Info.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.Abstract;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Views
{
    [FlowSequenceInfo( typeof( NMInfoViewModel ), typeof( NMInfoView ), FlowKey.Info )]
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class NMInfoView : TypedContentPageBase<NMInfoViewModel>
    {
        #region CTORS

        public NMInfoView()
        {
            // Builds the controls declared in the matching XAML, which is compiled at build time.
            this.InitializeComponent();
        }

        #endregion
    }
}
