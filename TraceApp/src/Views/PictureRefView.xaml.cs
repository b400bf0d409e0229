/*
 * Code-behind for a Xamarin.Forms page, tagged to pair it with PictureRefViewModel under
 * FlowKey.FlowPictureRef.
 */
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(PictureRefViewModel), typeof(PictureRefView), FlowKey.FlowPictureRef, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureRefView
    {
        public PictureRefView()
        {
            // Builds the XAML-compiled content; fields for named XAML elements stay null until
            // this call.
            InitializeComponent();
        }
    }
}
