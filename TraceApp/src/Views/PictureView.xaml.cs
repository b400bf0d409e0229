/*
 * Defines a compiled-XAML Xamarin.Forms page, its base type TypedContentPageBase<PictureViewModel>
 * given by a second partial declaration.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureView
    {
        public PictureView()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }

    public partial class PictureView : TypedContentPageBase<PictureViewModel>
    {
    }
}
