/*
 * Code-behind for the page tied by its attribute to NMToolPictureViewModel and the NMToolPicture
 * flow key, built on the typed base page for that view model.
 */
using Xamarin.Forms.Xaml;

namespace TraceApp.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::TraceApp.Utils.FlowSequenceInfo(typeof(global::TraceApp.ViewModels.NMToolPictureViewModel), typeof(global::TraceApp.Views.NMToolPictureView), global::TraceApp.Model.SQLTableModel.FlowKey.NMToolPicture, false)]
    public partial class NMToolPictureView : global::TraceApp.Abstract.TypedContentPageBase<global::TraceApp.ViewModels.NMToolPictureViewModel> {
        
        public NMToolPictureView() {
            // Builds the controls declared in the XAML, compiled ahead of time because of the
            // class attribute.
            this.InitializeComponent();
        }
    }
}
