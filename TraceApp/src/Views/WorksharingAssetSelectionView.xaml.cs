/*
 * Page whose base class is typed to WorksharingAssetSelectionViewModel; its constructor only loads
 * the compiled XAML.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorksharingAssetSelectionView : TypedContentPageBase<WorksharingAssetSelectionViewModel>
    {
        public WorksharingAssetSelectionView()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
